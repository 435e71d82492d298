/*
 * Supplies the shared binding helpers the type-specific resolvers call from their ResolveReference
 * overrides. These helpers bind a column by its ordinal position, or register the current model as
 * a dependency of an index or of another target object.
 */
using System;
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using Devart.DbForge.DbObjectModels.PostgreSql;

namespace ReferenceResolvers
{
  internal class ReferenceResolverBase : Devart.DbForge.Repository.ModelResolver
  {
    public ReferenceResolverBase(IIocContainer container, IObjectRepository repository)
      : base(container, repository)
    {
    }

    /// <summary>
    /// Both the model's parent and that parent's column list must be present; a missing parent
    /// object or an empty or null column list returns false.
    /// </summary>
    protected bool BindColumnByPosition(IDbObjectModel model, IDbObjectReference reference)
    {
      if (model.Parent.Object == null)
        return false;
      var columns = model.Parent.Object.Members.GetMembersOfType(DbObjectType.Column);
      if ((columns == null) || (columns.Count == 0))
        return false;

      int number;
      // Example: a reference named "2" binds to the column whose Position is 2, and the reference
      // is renamed to that column's name, such as "id". A name that does not parse as an integer,
      // or a position no column has, returns false and leaves the reference unchanged.
      if (Int32.TryParse(reference.Name, out number))
      {
        for (var i = 0; i < columns.Count; i++)
        {
          var columnModel = (PgSqlColumnModel)columns[i];
          if (columnModel.Position == number)
          {
            reference.Object = columnModel;
            reference.Name = columnModel.Name;
            return true;
          }
        }
      }

      return false;
    }

    protected bool AddIndexDependency(IDbObjectModel model, IDbObjectReference reference)
    {
      var targetModel = base.Repository.Resolve(reference);
      if (targetModel == null)
        return false;

      // Returns true whenever the repository resolves the reference, even if the result is not a
      // PgSqlIndexModel and no dependency was recorded.
      var indexModel = targetModel as PgSqlIndexModel;
      if (indexModel != null)
        indexModel.AddDependency(model);

      return true;
    }

    protected bool AddTargetDependency(IDbObjectModel model, IDbObjectReference reference)
    {
      // Resolution failure returns false; otherwise the current model is passed to the resolved
      // target's AddDependency whatever the target's type.
      var targetModel = Repository.Resolve(reference);
      if (targetModel == null)
        return false;

      targetModel.AddDependency(model);
      return true;
    }
  }
}

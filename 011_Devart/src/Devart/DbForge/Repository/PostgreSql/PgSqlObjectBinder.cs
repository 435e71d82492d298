/*
 * Binds parsed PostgreSQL object models to their references by sending each model to the resolver
 * registered for its type, with a plain ReferenceResolverBase as the fallback. For a column still
 * unresolved after that pass, it finds the column's user data type and creates that type model
 * under its parent if the reference is unbound. It attaches the column to the type when the
 * column's parent reference names the same container, then runs the column resolver again. Names
 * for these type models are built from the enclosing database, the schema and the reference's own
 * name.
 */
using System;
using System.Linq;
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using ReferenceResolvers;
using ColumnResolvers;
using TriggerResolvers;
using RuleResolvers;
using IndexResolvers;
using UniqueKeyResolvers;
using ForeignKeyResolvers;
using ExclusionConstraintResolvers;
using CheckConstraintResolvers;

namespace Devart.DbForge.Repository.PostgreSql
{
  public class PgSqlObjectBinder : DbObjectBinder
  {
    public PgSqlObjectBinder(IIocContainer container, IObjectRepository repository, IDbObjectModel initialServer)
      : base(container, repository, initialServer)
    {
      // Eight resolvers, one per model type named by their ModelType; all share the binder's
      // container and repository.
      this.RegisterModelResolvers(new IModelResolver[] { new ColumnResolver(container, repository),
        new TriggerResolver(container, repository), new RuleResolver(container, repository),
        new IndexResolver(container, repository), new UniqueKeyResolver(container, repository),
        new ForeignKeyResolver(container, repository), new ExclusionConstraintResolver(container, repository),
        new CheckConstraintResolver(container, repository) });
    }

    /// <summary>
    /// Fallback resolver: ReferenceResolverBase overrides no resolution logic, so it resolves with
    /// the inherited ModelResolver behaviour only.
    /// </summary>
    protected override IModelResolver CreateDefaultResolver()
    {
      return new ReferenceResolverBase(this.Container, this.Repository);
    }

    /// <summary>
    /// Only column models get this extra pass; unresolved references of every other type are left
    /// as they are.
    /// </summary>
    protected override void ProcessUnresolvedReferences(BinderModelInfo modelInfo)
    {
      if (modelInfo.Model.Type == DbObjectType.Column)
      {
        // Only the first user data type reference is handled; any later ones on the same column
        // are ignored.
        var dataTypeReference = modelInfo.References.Where(r => r.Type == DbObjectType.UserDataType).FirstOrDefault();
        if (dataTypeReference != null)
        {
          // When the repository cannot resolve the type's parent, the method does nothing, so the
          // column stays unresolved.
          var parentModel = Repository.Resolve(dataTypeReference.Parent);
          if (parentModel != null)
          {
            PgSqlDataTypeModel dataTypeModel;
            if (dataTypeReference.Object == null)
            {
              // The new type model is added to the parent's members, but it is not assigned to
              // dataTypeReference.Object.
              dataTypeModel = new PgSqlDataTypeModel(CreateModelName(dataTypeReference), dataTypeReference.Type, dataTypeReference.Location);
              parentModel.Members.Add(dataTypeModel);
            }
            else
              dataTypeModel = (PgSqlDataTypeModel)dataTypeReference.Object;

            // The column joins the type's members only when its parent reference builds a name
            // with the same ParentUID, compared ordinally and case-sensitively.
            if (IsParent(modelInfo.ParentReference, dataTypeModel))
            {
              modelInfo.ParentReference.Object = dataTypeModel;
              dataTypeModel.Members.Add(modelInfo.Model);
              // The OR adds the Resolved flag and keeps any status flags already set.
              modelInfo.Status |= BindStatus.Resolved;
            }

            // Runs even when the IsParent test failed, so the column resolver always gets a second
            // attempt once a parent model exists.
            this.GetResolver(DbObjectType.Column).Resolve(modelInfo);
          }
        }
      }
    }

    /// <summary>
    /// A null reference yields false, so a column with no parent reference is never moved under the
    /// data type.
    /// </summary>
    private bool IsParent(IDbObjectReference reference, PgSqlDataTypeModel parentModel)
    {
      if (reference == null)
        return false;

      var name = CreateModelName(reference);
      return String.Equals(name.ParentUID, parentModel.ParentUID, StringComparison.Ordinal);
    }

    /// <summary>
    /// Example: for a reference named "mytype" under schema "public" inside database "db1", the
    /// parts are Database=db1, Schema=public, Name=mytype, in that order.
    /// </summary>
    private ObjectModelName CreateModelName(IDbObjectReference reference)
    {
      var modelName = new ObjectModelName(this.Container.Resolve<ISchemaObjectNameConverter>());
      var current = reference.Parent;
      while (current != null)
      {
        if (current.Type == DbObjectType.Database)
        {
          modelName.Parts.Add("Database", current.Name);
          break;
        }

        current = current.Parent;
      }

      // The second walk starts again from the reference's parent. Each walk stops at the nearest
      // match, and a part whose type never appears in the chain is simply omitted.
      current = reference.Parent;
      while (current != null)
      {
        if (current.Type == DbObjectType.Schema)
        {
          modelName.Parts.Add("Schema", current.Name);
          break;
        }

        current = current.Parent;
      }

      modelName.Parts.Add("Name", reference.Name);
      return modelName;
    }
  }
}

/*
 * Binds references held by index models. A column reference tagged "TargetColumns" is matched by
 * position in the parent table. After each successful match, every already bound column of the
 * index is flagged unique or primary, according to the index's own flags. All other references go
 * to the inherited resolution.
 */
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge.DbObjectModels;
using ReferenceResolvers;

namespace IndexResolvers
{
  internal class IndexResolver : ReferenceResolverBase
  {
    public IndexResolver(IIocContainer container, IObjectRepository repository)
      : base(container, repository)
    {
    }

    public override DbObjectType ModelType
    {
      get
      {
        return DbObjectType.Index;
      }
    }

    protected override bool ResolveReference(BinderModelInfo modelInfo, IDbObjectReference reference)
    {

      if (reference.Object != null)
        return true;

      // Unlike the constraint resolvers, a null Type is not rejected here; it skips this branch
      // and reaches the base resolver.
      if (reference.Type != null && reference.Type.Contains(DbObjectType.Column) && (reference.Description == "TargetColumns"))
      {
        if (BindColumnByPosition(modelInfo.Model, reference))
        {
          // Both updates walk all of the index's columns, not only the one just bound, so columns
          // bound earlier are flagged again; flags are only ever set to true, never cleared.
          UpdateUniqueColumns(modelInfo.Model);
          UpdatePrimaryColumns(modelInfo.Model);
          return true;
        }

        return false;
      }

      return base.ResolveReference(modelInfo, reference);
    }

    private void UpdateUniqueColumns(IDbObjectModel model)
    {
      IIndexModel index = (IIndexModel)model;
      if (index.IsUnique)
      {
        foreach (IDbObjectReference indexColumn in index.Columns)
        {
          // Columns not bound yet, or bound to something other than a ColumnModel, are skipped and
          // get flagged on a later successful bind.
          ColumnModel column = indexColumn.Object as ColumnModel;
          if (column != null)
            column.IsUnique = true;
        }
      }
    }

    private void UpdatePrimaryColumns(IDbObjectModel model)
    {
      // The model is cast to PgSqlIndexModel because IsPrimary is read from it, whereas uniqueness
      // comes from the IIndexModel interface.
      PgSqlIndexModel index = (PgSqlIndexModel)model;
      if (index.IsPrimary)
      {
        foreach (IDbObjectReference indexColumn in index.Columns)
        {
          ColumnModel column = indexColumn.Object as ColumnModel;
          if (column != null)
            column.IsPrimary = true;
        }
      }
    }
  }
}

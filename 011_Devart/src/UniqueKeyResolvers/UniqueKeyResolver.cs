/*
 * Binds references held by unique key models: column references tagged "TargetColumns" are matched
 * to a parent column by position, and index references register the key as a dependency of that
 * index.
 */
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using ReferenceResolvers;

namespace UniqueKeyResolvers
{
  internal class UniqueKeyResolver : ReferenceResolverBase
  {
    public UniqueKeyResolver(IIocContainer container, IObjectRepository repository)
      : base(container, repository)
    {
    }

    public override DbObjectType ModelType
    {
      get
      {
        return DbObjectType.UniqueKey;
      }
    }

    protected override bool ResolveReference(BinderModelInfo modelInfo, IDbObjectReference reference)
    {
      if (reference.Object != null)
        return true;

      // A null Type ends resolution here, so both of the checks below can read Type safely.
      if (reference.Type == null)
        return false;

      if (reference.Type.Contains(DbObjectType.Column) && (reference.Description == "TargetColumns"))
        return this.BindColumnByPosition(modelInfo.Model, reference);

      if (reference.Type == DbObjectType.Index)
        return this.AddIndexDependency(modelInfo.Model, reference);     

      // Any unmatched reference returns false; there is no fallback to the base resolver.
      return false;
    }
  }
}

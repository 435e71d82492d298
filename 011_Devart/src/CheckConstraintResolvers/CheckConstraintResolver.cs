/*
 * Binds references held by check constraint models: a column reference tagged "TargetColumns" is
 * matched to a parent column by position, and an index reference registers the constraint as a
 * dependency of that index.
 */
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using ReferenceResolvers;

namespace CheckConstraintResolvers
{
  internal class CheckConstraintResolver : ReferenceResolverBase
  {
    public CheckConstraintResolver(IIocContainer container, IObjectRepository repository)
      : base(container, repository)
    {
    }

    public override DbObjectType ModelType
    {
      get
      {
        return DbObjectType.CheckConstraint;
      }
    }

    protected override bool ResolveReference(BinderModelInfo modelInfo, IDbObjectReference reference)
    {
      if (reference.Object != null)
        return true;
            
      if (reference.Type == null)
        return false;

      // Column references with any other description fall through to the final false; nothing is
      // handed to the base resolver.
      if (reference.Type.Contains(DbObjectType.Column) && (reference.Description == "TargetColumns"))
        return this.BindColumnByPosition(modelInfo.Model, reference);

      if (reference.Type == DbObjectType.Index)
        return this.AddIndexDependency(modelInfo.Model, reference);

      return false;
    }
  }
}

/*
 * Binds references held by exclusion constraint models: column references tagged "TargetColumns"
 * are matched to a parent column by position, and index references register the constraint as a
 * dependency of that index.
 */
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using ReferenceResolvers;

namespace ExclusionConstraintResolvers
{
  internal class ExclusionConstraintResolver : ReferenceResolverBase
  {
    public ExclusionConstraintResolver(IIocContainer container, IObjectRepository repository)
      : base(container, repository)
    {
    }

    public override DbObjectType ModelType
    {
      get
      {
        return DbObjectType.ExclusionConstraint;
      }
    }

    protected override bool ResolveReference(BinderModelInfo modelInfo, IDbObjectReference reference)
    {
      if (reference.Object != null)
        return true;

      // A null Type ends resolution here, before the description or index checks, so the block
      // below only sees typed references.
      if (reference.Type == null)
        return false;

      if (reference.Type != null) 
      {
        if (reference.Type.Contains(DbObjectType.Column) && (reference.Description == "TargetColumns"))
          return this.BindColumnByPosition(modelInfo.Model, reference);
        
        if (reference.Type == DbObjectType.Index)
          return this.AddIndexDependency(modelInfo.Model, reference);
      }

      // A reference that matches neither rule, such as a column reference with another
      // description, stays unbound and returns false.
      return false;
    }
  }
}

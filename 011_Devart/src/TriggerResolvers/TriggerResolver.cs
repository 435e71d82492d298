/*
 * Binds references held by trigger models: only a reference tagged "TargetObject" is handled, by
 * registering the trigger as a dependency of the resolved object.
 */
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using ReferenceResolvers;

namespace TriggerResolvers
{
  internal class TriggerResolver : ReferenceResolverBase
  {
    public TriggerResolver(IIocContainer container, IObjectRepository repository)
      : base(container, repository)
    {
    }

    public override DbObjectType ModelType
    {
      get
      {
        return DbObjectType.Trigger;
      }
    }

    protected override bool ResolveReference(BinderModelInfo modelInfo, IDbObjectReference reference)
    {
      if (reference.Object != null)
        return true;

      // The reference's type is not checked; any other description returns false without reaching
      // the base resolver.
      if (reference.Description == "TargetObject")
        return this.AddTargetDependency(modelInfo.Model, reference);

      return false;
    }
  }
}

/*
 * Binds references held by rule models: only a reference tagged "TargetObject" is handled, by
 * registering the rule as a dependency of the resolved object.
 */
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using ReferenceResolvers;

namespace RuleResolvers
{
  internal class RuleResolver : ReferenceResolverBase
  {
    public RuleResolver(IIocContainer container, IObjectRepository repository)
      : base(container, repository)
    {
    }

    public override DbObjectType ModelType
    {
      get
      {
        return DbObjectType.Rule;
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

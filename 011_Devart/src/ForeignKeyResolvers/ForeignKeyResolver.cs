/*
 * Binds references held by foreign key models in three ways. Own columns tagged "FK_OwnColumn" are
 * matched by position in the parent table. The object tagged "TargetObject" and any index
 * reference each get the key registered as a dependency.
 */
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using ReferenceResolvers;

namespace ForeignKeyResolvers
{
  internal class ForeignKeyResolver : ReferenceResolverBase
  {
    public ForeignKeyResolver(IIocContainer container, IObjectRepository repository)
      : base(container, repository)
    {
    }

    public override DbObjectType ModelType
    {
      get
      {
        return DbObjectType.ForeignKey;
      }
    }

    protected override bool ResolveReference(BinderModelInfo modelInfo, IDbObjectReference reference)
    {
      if (reference.Object != null)
        return true;

      if (reference.Type == null)
        return false;

      if (reference.Type.Contains(DbObjectType.Column) && (reference.Description == "FK_OwnColumn"))
        return this.BindColumnByPosition(modelInfo.Model, reference);
      
      // This test comes before the index test, so a reference tagged "TargetObject" goes to
      // AddTargetDependency even when its type is Index.
      if (reference.Description == "TargetObject")
        return this.AddTargetDependency(modelInfo.Model, reference);

      if (reference.Type == DbObjectType.Index)
        return this.AddIndexDependency(modelInfo.Model, reference);

      return false;
    }
  }
}

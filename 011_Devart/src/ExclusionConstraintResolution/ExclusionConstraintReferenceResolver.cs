/*
 * Binds references owned by an exclusion constraint model. Column references tagged
 * "TargetColumns" go to BindColumn against the model, Index references go to BindIndex, and any
 * other reference fails unless it already holds an object.
 */
using System.Runtime.CompilerServices;
using Devart.DbForge;
using Devart.DbForge.Repository;
using Devart.Shell;

namespace ExclusionConstraintResolution
{
	internal class ExclusionConstraintReferenceResolver : ReferenceResolverBase
	{
		public override DbObjectType ModelType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return DbObjectType.ExclusionConstraint;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExclusionConstraintReferenceResolver(IIocContainer ioc, IObjectRepository repository)
			: base(ioc, repository)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool ResolveReference(BinderModelInfo mi, IDbObjectReference reference)
		{
			if (reference.Object != null)
			{
				return true;
			}
			// A reference with no type cannot match any of the branches below, so it fails
			// immediately.
			if (reference.Type == null)
			{
				return false;
			}
			if (reference.Type != null && reference.Type.Contains(DbObjectType.Column) && reference.Description == "TargetColumns")
			{
				return BindColumn(mi.Model, reference);
			}
			return reference.Type == DbObjectType.Index && BindIndex(mi.Model, reference);
		}
	}
}

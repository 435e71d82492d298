/*
 * Binds references owned by a trigger model; the only lookup it performs is resolving the
 * trigger's target table against the model.
 */
using System.Runtime.CompilerServices;
using Devart.DbForge;
using Devart.DbForge.Repository;
using Devart.Shell;

namespace TriggerResolution
{
	internal class TriggerReferenceResolver : ReferenceResolverBase
	{
		public override DbObjectType ModelType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return DbObjectType.Trigger;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TriggerReferenceResolver(IIocContainer ioc, IObjectRepository repository)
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
			// A reference without the "TargetObject" tag fails here whatever its type, so this
			// override resolves nothing other than the target table.
			if (reference.Description != "TargetObject")
			{
				return false;
			}
			return BindTargetTable(mi.Model, reference);
		}
	}
}

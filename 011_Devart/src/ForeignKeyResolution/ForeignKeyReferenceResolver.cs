/*
 * Binds references owned by a foreign key model, using each reference's description tag to choose
 * between the key's own columns, its target table and an index.
 */
using System.Runtime.CompilerServices;
using Devart.DbForge;
using Devart.DbForge.Repository;
using Devart.Shell;

namespace ForeignKeyResolution
{
	internal class ForeignKeyReferenceResolver : ReferenceResolverBase
	{
		public override DbObjectType ModelType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return DbObjectType.ForeignKey;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ForeignKeyReferenceResolver(IIocContainer ioc, IObjectRepository repository)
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
			if (reference.Type == null)
			{
				return false;
			}
			// The own-column check needs both the Column type and the "FK_OwnColumn" tag, so a
			// column reference with any other tag falls through to the later checks.
			if (reference.Type.Contains(DbObjectType.Column) && reference.Description == "FK_OwnColumn")
			{
				return BindColumn(mi.Model, reference);
			}
			// Any reference tagged "TargetObject" goes to BindTargetTable whatever its type;
			// references matching no tag fail unless their type is Index.
			if (reference.Description == "TargetObject")
			{
				return BindTargetTable(mi.Model, reference);
			}
			return reference.Type == DbObjectType.Index && BindIndex(mi.Model, reference);
		}
	}
}

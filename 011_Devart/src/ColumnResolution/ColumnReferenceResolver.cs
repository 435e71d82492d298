/*
 * Binds unresolved references owned by column models. Data-type references are resolved by the
 * base resolver and then turned into data type objects by the PostgreSQL type helper, while every
 * other reference type goes straight to the base resolver.
 */
using System;
using System.Runtime.CompilerServices;
using Devart.DbForge;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge.Repository;
using Devart.Shell;

namespace ColumnResolution
{
	internal class ColumnReferenceResolver : ReferenceResolverBase
	{
		private PgSqlDataTypeHelper pgSqlDataTypeHelper;

		public override DbObjectType ModelType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return DbObjectType.Column;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ColumnReferenceResolver(IIocContainer ioc, IObjectRepository repository)
			: base(ioc, repository)
		{
			// The cast expects the container to return a PgSqlDataTypeHelper; any other
			// IDataTypeHelper implementation makes the constructor throw InvalidCastException.
			pgSqlDataTypeHelper = (PgSqlDataTypeHelper)ioc.Resolve<IDataTypeHelper>(new object[0]);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool ResolveReference(BinderModelInfo mi, IDbObjectReference reference)
		{
			if (reference.Object != null)
			{
				return true;
			}
			if (reference.Type.Contains(DbObjectType.SystemDataType) || reference.Type.Contains(DbObjectType.UserDataType) || reference.Type == DbObjectType.Unknown)
			{
				if (base.ResolveReference(mi, reference))
				{
					// When a type reference resolves and still carries data, that data is used to
					// build the data type object and is then cleared.
					if (reference.Data != null)
					{
						reference.Object = pgSqlDataTypeHelper.CreateDataType(reference);
						reference.Data = null;
					}
					return true;
				}
				// A failed system type whose name starts with interval, such as "interval day", is
				// renamed to the bare "interval" and resolved again; the retry's result is
				// discarded, so this call still returns false.
				if (reference.Type == DbObjectType.SystemDataType && reference.Name.StartsWith("interval", StringComparison.OrdinalIgnoreCase))
				{
					reference.Name = "interval";
					ResolveReference(mi, reference);
				}
				return false;
			}
			return base.ResolveReference(mi, reference);
		}
	}
}

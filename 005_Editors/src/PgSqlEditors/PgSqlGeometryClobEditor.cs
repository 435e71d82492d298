/*
 * Read-only CLOB editor item for PostgreSQL geometric values: it shows a value as its ToString
 * text or NullText, refuses editing and conversion back to a provider value, and registers under
 * the "PgSqlClobEdit" type name with the geometry editor class info.
 */
using System;

using Devart.DbForge;
using Devart.DbForge.Utils;
using Devart.DbForge.PostgreSql;

using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;

using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;

namespace PgSqlEditors {
	internal class PgSqlGeometryClobEditor : RepositoryItemClobEdit, IProviderValueConverter
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string GetDisplayText(object editValue)
		{
			// Null values show the repository item's NullText instead of calling ToString.
			if (MiscUtils.IsNull(editValue))
			{
				return NullText;
			}
			return editValue.ToString();
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public object ConvertToProviderValue(object providerValue)
		{
			// Values are never written back through this editor, matching Editable returning
			// false; any call throws.
			throw new NotSupportedException();
		}

		public override bool Editable
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return false;
			}
		}

		public override string EditorTypeName
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return "PgSqlClobEdit";
			}
		}

		protected override EditorClassInfo EditorClassInfo
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// Geometry-specific class info, paired with the "PgSqlClobEdit" type name above.
				return PgSqlLobEditInfo.GeometryInfo;
			}
		}
	}
}

/*
 * Holds a PostgreSQL large-object value and records the format it was detected as when set: a
 * BitArray becomes its string form marked Binary, the seven PgSql geometric types are marked
 * Geometry, and anything else is Text. For Geometry, GetFormattedValue returns the stored content
 * unchanged; other formats go to the base Lob.
 */
using System;
using System.Collections;

using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.Utils;

namespace PgSqlValues {
	internal class PgSqlLobValue : global::Devart.DbForge.Lob
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public PgSqlLobValue(bool isClob) : base(isClob)
		{
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void SetValue(object value)
		{
			BitArray bitArray;
			if ((bitArray = (value as BitArray)) != null)
			{
				// The bit array is stored as its converted string rather than as the BitArray
				// itself.
				base.SetValue(ToStringConverter.ConvertBitArrayToString(bitArray));
				DetectedFormat = LobFormat.Binary;
				return;
			}
			base.SetValue(value);
			// Null and DBNull fail the geometry check, so they end up marked as Text.
			if (IsGeometry(value))
			{
				DetectedFormat = LobFormat.Geometry;
				return;
			}
			DetectedFormat = LobFormat.Text;
		}

		public override Guid Provider
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return Constants.PgSqlProviderId;
			}
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override object GetFormattedValue(LobFormat format)
		{
			if (format == LobFormat.Geometry)
			{
				return Content;
			}
			return base.GetFormattedValue(format);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool IsGeometry(object value)
		{
			return value != null && !Convert.IsDBNull(value) && (value is PgSqlPoint || value is PgSqlLine || value is PgSqlLSeg || value is PgSqlPath || value is PgSqlBox || value is PgSqlPolygon || value is PgSqlCircle);
		}
	}
}

/*
 * Builds the PostgreSQL column expressions used to select rows for data comparison. GenerateSelect
 * sets the DML generator's FROM ONLY flag only for the duration of the base call. CreateDmlColumns
 * post-processes the base column list, wrapping each compared column in rounding, trimming,
 * PostGIS text or cast expressions according to the options and server information.
 * InsertAdditionalColumnInfo appends blob length and interval ordering entries. Every SQL template
 * is an instance string field filled by string.Format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.DbForge.DbObjectModels.Controllers.PostgreSql;
using Devart.Shell;

namespace PostgreSqlDataComparisonHelpers
{
	class PgSqlDataComparisonHelper : Devart.DbForge.Compare.DataComparisonHelper
	{
		/// <summary>
		/// Resolved once from the container. Callers treat a null category list as "no categories"
		/// and skip the category-based rewrites.
		/// </summary>
		IDataTypeHelper dataTypeHelper;

		public PgSqlDataComparisonHelper(IIocContainer container) : base(container)
		{
			this.dataTypeHelper = container.Resolve<IDataTypeHelper>();
		}

		public override string GenerateSelect(DataComparisonObject comparisonObject, bool isSource, IOptionGroup options, out bool[] identifierColumns)
		{
			// The cast requires the inherited DML generator to be a PgSqlDmlGenerator.
			var generator = (PgSqlDmlGenerator)DmlGenerator;

			// The flag is shared generator state, so its previous value is restored right after
			// the base call.
			bool oldUseFromOnly = generator.UseFromOnly;
			IDbTable table = isSource ? comparisonObject.Source : comparisonObject.Target;

			// FROM ONLY is off for Redshift servers and custom queries and on for every other
			// table. The property is unboxed directly, so the server information must supply
			// IsAmazonRedshift.
			if ((bool)table.ServerInformation.GetProperty("IsAmazonRedshift"))
				generator.UseFromOnly = false;
			else if (table.ObjectType == "CustomQuery")
				generator.UseFromOnly = false;			
			else
				generator.UseFromOnly = true;

			string ret = base.GenerateSelect(comparisonObject, isSource, options, out identifierColumns);
			generator.UseFromOnly = oldUseFromOnly;

			return ret;
		}

		public override List<DmlColumnInfo> CreateDmlColumns(bool isSource, DataComparisonObject comparisonObject, IOptionGroup options, out bool[] identifierColumns)
		{
			List<DmlColumnInfo> list = base.CreateDmlColumns(isSource, comparisonObject, options, out identifierColumns);
			// The selected side's server decides whether the PostGIS rewrite applies.
			IServerInformation srvInfo = isSource ? comparisonObject.Source.ServerInformation : comparisonObject.Target.ServerInformation;
			// dmlIndex walks the DML list, compareIndex walks CompareColumns and identifierIndex walks
			// identifierColumns; the decrements cancel the shared increment so each index moves only
			// when its own collection has an entry for this column.
			int dmlIndex = 0;
			int compareIndex = 0;
			int identifierIndex = 0;

			while (dmlIndex < list.Count)
			{
				DmlColumnInfo c = list[dmlIndex];
					
				// For example, with list [a, x (not selectable), b], a uses compare slot 0 and
				// identifier slot 0, x advances only dmlIndex, and b uses slot 1 of both.
				// Identifier columns take an identifier slot but no CompareColumns entry, and they
				// are left unchanged.
				if (!c.IsSelectable)
				{
					compareIndex--;
					identifierIndex--;
				}
				else if (identifierColumns[identifierIndex])
					compareIndex--;
				else
				{
					// Arrays and uncategorized types keep the base expression. Otherwise rounding
					// or trimming is applied first, and the PostGIS rewrite may then replace it.
					if (!c.IsArray() && this.dataTypeHelper.GetCategories(c.ColumnType) != null)
					{
						CorrectExpression(options, c, this.dataTypeHelper.GetCategories(c.ColumnType));
						correctBySrvInfo(srvInfo, c, this.dataTypeHelper.GetCategories(c.ColumnType));
					}

					// A cast is only ever needed on the source side, and it goes to the target
					// column's type.
					if (NeedsCastToTargetType(isSource, comparisonObject.CompareColumns[compareIndex]))
					{
						IDbColumnType dt = comparisonObject.CompareColumns[compareIndex].Target.DataType;
						IEnumerable<string> categories = this.dataTypeHelper.GetCategories(dt.Name);

						// A source bytea compared with a non-array character target is first
						// encoded as escaped text, and the cast then wraps that encoding.
						if (string.Equals(c.ColumnType, "bytea", StringComparison.OrdinalIgnoreCase) && !dt.Model.IsArray && categories != null && categories.Contains("CharacterTypes"))
							correct_char2blob_col(c, dt);
						
						cast2columnType(c, dt, categories, options, comparisonObject.Target.ServerInformation);
					}
				}
				dmlIndex++;
				compareIndex++;
				identifierIndex++;
			}

			return list;
		}

		protected override int InsertAdditionalColumnInfo(IList<DmlColumnInfo> list, bool isSource, ColumnComparisonObject comparisonObject, DmlColumnInfo col)
		{
			// Returns the number of entries appended, which is zero for columns that are neither
			// blobs nor orderable non-array intervals.
			IDbColumn c = isSource ? comparisonObject.Source : comparisonObject.Target;
			Devart.DbForge.DbObjects.PostgreSql.PgSqlColumnType dt = (Devart.DbForge.DbObjects.PostgreSql.PgSqlColumnType)c.DataType;
			int countBefore = list.Count;

			if (dt.IsBlob)
			{
				bool addLengthColumn = true;
				// This is reached only on the source side when the types differ. There the length
				// column stays only if the cast type has FloatCategory; a type with no categories
				// keeps it.
				if (NeedsCastToTargetType(isSource, comparisonObject))
				{
					IEnumerable<string> categories = this.dataTypeHelper.GetCategories(col.ConvertType);

					if (categories != null)
						addLengthColumn = categories.Contains("FloatCategory");

					if (!addLengthColumn && NeedsCastToTargetType(!isSource, comparisonObject))
						addLengthColumn = comparisonObject.Source.DataType.IsBlob;
				}

				if (addLengthColumn)
					list.Add(new DmlColumnInfo()
					{
						IsSelectable = true,
						Expression = GetBlobTypeExpression(c, col)
					});
			}
			else if (dt.IsInterval && !dt.IsArray && col.IsOrderable)
			{
				// Ordering moves from the interval itself to its epoch seconds. For column d, a
				// non-selectable orderable entry EXTRACT(EPOCH FROM d) is added.
				col.IsOrderable = false;
				list.Add(new DmlColumnInfo()
				{
					IsSelectable = false,
					IsOrderable = true,
					ColumnName = string.Format(EXTRACT_EPOCH_FORMAT_STRING, col.ColumnName)
				});
			}

			return list.Count - countBefore;
		}

		private string GetBlobTypeExpression(IDbColumn column, DmlColumnInfo colInfo)
		{
			string convertType = Devart.DbForge.DbObjectModels.PostgreSql.PgSqlDataTypeHelper.ClearDimensions(colInfo.ConvertType);
			string columnName = null;

			// Array and xml columns are measured as text, e.g. LENGTH(CAST(d AS character
			// varying)). Other columns are measured by their valid name directly.
			if (((Devart.DbForge.DbObjects.PostgreSql.PgSqlColumnType)column.DataType).IsArray || convertType == "xml")
				columnName = string.Format(ExprCast2TypeStr, column.Model.ModelName.ValidName, "character varying");
			else
				columnName = column.Model.ModelName.ValidName;

			IEnumerable<string> categories = this.dataTypeHelper.GetCategories(colInfo.ConvertType);
			string lengthFunction;

			// Binary and bit-string convert types use OCTET_LENGTH and all others use LENGTH,
			// giving for example OCTET_LENGTH(data).
			if (categories != null && (categories.Contains("BinaryCategory") || categories.Contains("BitString")))
				lengthFunction = get_length_bin_representation;
			else
				lengthFunction = get_length_str_representation;

			return string.Format(CultureInfo.InvariantCulture, "{0}({1})", lengthFunction, columnName);
		}

		/// <summary>
		/// Only the source side is cast, when its type differs from the target's. Types are
		/// compared by model when both have one, otherwise by the column types themselves.
		/// </summary>
		private static bool NeedsCastToTargetType(bool isSource, ColumnComparisonObject comparisonObject)
		{
			if (isSource)
			{
				IDbColumnType sdt = comparisonObject.Source.DataType;
				IDbColumnType tdt = comparisonObject.Target.DataType;

				if (sdt.Model == null || tdt.Model == null)
					return !((Devart.DbForge.DbObjects.DbColumnType)sdt).IsEqual((Devart.DbForge.DbObjects.DbColumnType)tdt);
				else 
					return !sdt.Model.Equals(tdt.Model);
			}

			return false;
		}

		private void CorrectExpression(IOptionGroup options, DmlColumnInfo d, IEnumerable<string> categories)
		{
			// Float rounding takes precedence and returns early, so a type listed in both
			// categories is never trimmed.
			if (categories.Contains("FloatCategory") && options.IsOptionSupported("RoundFloatTypes") && options.GetValue<bool>("RoundFloatTypes"))
			{
				d.Expression = get_expression_with_rounded_data(options, d);
				return;
			}

			// get_trimmed_expression returns null when neither trim option is on, and that null
			// replaces any earlier expression.
			if (categories.Contains("CharacterTypes"))
				d.Expression = get_trimmed_expression(options, d);
		}

		private void cast2columnType(DmlColumnInfo d, IDbColumnType castType, IEnumerable<string> categories, IOptionGroup options, IServerInformation srvInfo)
		{
			string typeName;

			// When this model property is set, the bare type name is used instead of the full type
			// string; so it is for a serial type, whose serial name is no type to cast to.
			if (castType.Model.Properties.GetProperty<bool>((byte)10) || ((Devart.DbForge.DbObjects.PostgreSql.PgSqlColumnType)castType).PgModel.IsSerial)
				typeName = castType.Name;
			else
				typeName = castType.GetTypeString();

			// The cast wraps any expression built so far or else the bare name. For example,
			// ENCODE(b, 'escape') becomes CAST(ENCODE(b, 'escape') AS text).
			if (string.IsNullOrEmpty(d.Expression))
				d.Expression = string.Format(ExprCast2TypeStr, d.ColumnName, typeName);
			else
				d.Expression = string.Format(ExprCast2TypeStr, d.Expression, typeName);

			// The cast expression is then treated as a column of the convert type, so rounding,
			// trimming or PostGIS apply to the cast value. Their result replaces the expression
			// only when it is non-empty.
			if (categories != null && !castType.Model.IsArray)
			{
				DmlColumnInfo col = new DmlColumnInfo();

				col.ColumnName = d.Expression;
				col.ColumnType = d.ConvertType;
				col.ConvertType = d.ConvertType;

				CorrectExpression(options, col, categories);
				correctBySrvInfo(srvInfo, col, categories);

				if (!(string.IsNullOrEmpty(col.Expression)))
					d.Expression = col.Expression;
			}
		}

		private void correctBySrvInfo(IServerInformation srvInfo, DmlColumnInfo d, IEnumerable<string> categories)
		{
			// Requires the property to be supported and true, and the type to be in the PostGIS
			// category. It wraps the bare column name, dropping any earlier expression, e.g.
			// ST_AsEWKT(geom).
			if (srvInfo.IsPropertySupported("PostGISInstalled") && (bool)srvInfo.GetProperty("PostGISInstalled") && categories.Contains("PostGIS"))
				d.Expression = string.Format(CultureInfo.InvariantCulture, ExprPostGISValue, d.ColumnName);
		}

		private void correct_char2blob_col(DmlColumnInfo d, IDbColumnType dt)
		{
			if (string.IsNullOrEmpty(d.Expression))
				d.Expression = string.Format(ExprConvertBlob, d.ColumnName, dt.GetTypeString());
			else
				d.Expression = string.Format(ExprConvertBlob, d.Expression, dt.GetTypeString());
		}

		/// <summary>
		/// In these templates {0} is the column name or expression. Later slots take the digit
		/// count, target type or wrapped expression.
		/// </summary>
		private string get_length_str_representation = "LENGTH";
		private string get_length_bin_representation = "OCTET_LENGTH";
		private string get_rounded_data = "ROUND({0}, {1})";
		private string get_expression_with_rounded_data_real = "CAST(ROUND(CAST(CAST({0} AS double precision) AS NUMERIC), {1}) AS {2} )";
		private string get_expression_with_rounded_data_other = "CAST(ROUND(CAST({0} AS NUMERIC), {1}) AS {2} )";

		/// <summary>
		/// Each trim removes space, tab, line feed and carriage return characters.
		/// </summary>
		private string get_trimmed_expression_L = "LTRIM({0}, CHR(32) || CHR(9)|| CHR(10) || CHR(13))";
		private string get_trimmed_expression_R = "RTRIM({0}, CHR(32) || CHR(9)|| CHR(10) || CHR(13))";
		private string get_trimmed_expression_L_R = "BTRIM({0}, CHR(32) || CHR(9)|| CHR(10) || CHR(13))";

		private string ExprPostGISValue = "ST_AsEWKT({0})";
		private string ExprCast2TypeStr = "CAST({0} AS {1})";

		private string ExprConvertBlob = "ENCODE({0}, 'escape')";

		/// <summary>
		/// Infinity and -Infinity are returned as they are, and only other values take the rounded
		/// ELSE branch.
		/// </summary>
		private string ExprCheckMinMax = " CASE WHEN {0} IN ('Infinity','-Infinity')\r\n  THEN {0}\r\n  ELSE {1} END";

		private string EXTRACT_EPOCH_FORMAT_STRING = "EXTRACT(EPOCH FROM {0})";

		private string get_trimmed_expression(IOptionGroup options, DmlColumnInfo colInfo)
		{
			// An option that is not supported counts as off. With both options on, BTRIM trims
			// both ends of the column.
			bool ignoreLeadingSpace = (options.IsOptionSupported("IgnoreLeadingSpaces") && options.GetValue<bool>("IgnoreLeadingSpaces"));
			bool ignoreTrailingSpace = (options.IsOptionSupported("IgnoreTrailingSpaces") && options.GetValue<bool>("IgnoreTrailingSpaces"));

			if (ignoreLeadingSpace && ignoreTrailingSpace)
				return string.Format(CultureInfo.InvariantCulture, this.get_trimmed_expression_L_R, colInfo.ColumnName);
			else if (ignoreLeadingSpace)
				return string.Format(CultureInfo.InvariantCulture, this.get_trimmed_expression_L, colInfo.ColumnName);
			else if (ignoreTrailingSpace)
				return string.Format(CultureInfo.InvariantCulture, this.get_trimmed_expression_R, colInfo.ColumnName);
			
			return null;
		}

		
		private string get_expression_with_rounded_data(IOptionGroup options, DmlColumnInfo colInfo)
		{
			// A negative digit count is clamped to zero, so -2 rounds to whole numbers.
			int round_up_to = options.GetValue<int>("RoundFloatTypesUpTo");

			if (round_up_to < 0)
				round_up_to = 0;

			// An unconverted numeric column is rounded in place, e.g. ROUND(price, 2). Other types
			// are cast to NUMERIC, rounded and cast back, with real going through double precision
			// first.
			if (string.Equals(colInfo.ColumnType, colInfo.ConvertType, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(colInfo.ColumnType, "numeric", StringComparison.OrdinalIgnoreCase))
				return string.Format(CultureInfo.InvariantCulture, this.get_rounded_data, colInfo.ColumnName, round_up_to);

			else
			{
				string result = null;

				if (string.Equals(colInfo.ColumnType, "real", StringComparison.OrdinalIgnoreCase))
				{
					result = string.Format(CultureInfo.InvariantCulture, this.get_expression_with_rounded_data_real, colInfo.ColumnName, round_up_to, getColumnType(colInfo));
				}
				else
				{
					result = string.Format(CultureInfo.InvariantCulture, this.get_expression_with_rounded_data_other, colInfo.ColumnName, round_up_to, getColumnType(colInfo));
				}

				// Real and double precision results get the Infinity guard. For x with 2 digits
				// this gives CASE WHEN x IN ('Infinity','-Infinity') THEN x ELSE CAST(ROUND(CAST(x
				// AS NUMERIC), 2) AS double precision ) END.
				if (string.Equals(colInfo.ColumnType, "real", StringComparison.OrdinalIgnoreCase) || string.Equals(colInfo.ColumnType, "double precision", StringComparison.OrdinalIgnoreCase))
					result = string.Format(CultureInfo.InvariantCulture, this.ExprCheckMinMax, colInfo.ColumnName, result);

				return result;
			}
		}

		private string getColumnType(DmlColumnInfo col)
		{
			// Non-numeric types, and numeric with missing or zero precision and scale, return the
			// bare type. Precision 10 with scale 2 rebuilds numeric(10,2).
			if (!string.Equals(col.ColumnType, "numeric", StringComparison.OrdinalIgnoreCase)
				|| (col.ColumnPrecision.GetValueOrDefault() == 0 && col.ColumnScale.GetValueOrDefault() == 0)
				)
				return col.ColumnType;

			StringBuilder result = new StringBuilder();
			result.Append(col.ColumnType);
			result.Append('(').Append(col.ColumnPrecision);
			result.Append(',').Append(col.ColumnScale).Append(')');

			return result.ToString();
		}
	}
}

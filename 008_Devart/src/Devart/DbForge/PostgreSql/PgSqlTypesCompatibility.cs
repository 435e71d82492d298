/*
 * Classifies conversions between PostgreSQL column types: whether one column's type can become
 * another's, which warnings that carries, and how those warnings read. A static constructor fills
 * a name list, a parallel array of category codes and a square matrix indexed by source and target
 * name position, each cell packing conversion flags shifted left 16 bits over warning bits.
 * IsTypesCompatible reads a cell's flags and clears flag A when lengths, precisions or scales show
 * the target can hold the source. GetWarningType rereads that cell's warning bits, narrowing them
 * once A is gone, and GetWarningName and GetWarningDescription render them as lines.
 */
namespace Devart.DbForge.PostgreSql
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using DbForge;
    using DbForge.DbObjectModels.PostgreSql;
    using DbForge.DbObjects;
    using DbForge.DbObjects.PostgreSql;

    /// <summary>
    /// Carries no instance state. The name list, the category codes and the matrix are static,
    /// filled once by the static constructor and shared by every instance. The overrides below only
    /// read these tables, so any two instances give identical answers for the same pair of columns,
    /// and a change to a table entry changes the behaviour of every caller at once.
    /// </summary>
    public class PgSqlTypesCompatibility : TypesCompatibility
    {
        /// <summary>
        /// Each name's position is its row and column in allTypesConversionFlags and its slot in
        /// PRIMITIVE_TYPES, so adding, removing or moving a name needs the matching change in
        /// PRIMITIVE_TYPES and in the matrix entries. Lookups are exact and case-sensitive:
        /// GetTypeIndex(string) uses == and GetTypeIndex(PgSqlDataTypeModel) uses List.IndexOf, so
        /// a model whose name is "Integer" or "int4" finds no position, and IsTypesCompatible then
        /// reports Incompatible for any pair involving it.
        /// </summary>
        private static readonly List<string> AllTypeNames;

        /// <summary>
        /// Category code for the name at the same position. IsNumericPrimitive treats 0, 1, 5 and
        /// 10 as numeric and IsStringPrimitive treats 6 and 13 as string; IsTypesCompatible also
        /// tests 3, 4, 7, 8, 9, 11 and 12 directly, and IsColumnValidForKey rejects 4. Codes 2
        /// (bytea) and 14 (the serial names) match none of those tests, so such sources only ever
        /// reach the last size branch of IsTypesCompatible. The field is not readonly, but nothing
        /// after the static constructor assigns it.
        /// </summary>
        private static int[] PRIMITIVE_TYPES;

        /// <summary>
        /// Square matrix of packed rules, row by source position and column by target position. The
        /// upper part, read back with &gt;&gt; 16, holds ConversionFlags (A, B or Incompatible in
        /// this file); the low bits, read with &amp; 0x7FFF, hold the ColumnWarningTypes that
        /// GetConversionWarningType reports. Every cell gets a default in the loop below and listed
        /// pairs overwrite it, so a pair's rule is whichever assignment to that cell runs last.
        /// </summary>
        private static int[,] allTypesConversionFlags;

        /// <summary>
        /// Runs once, before the first use of the class. The name list must be built first because
        /// GetTypeIndex(string), called for every matrix assignment, scans it. A name passed there
        /// that is not in the list throws ArgumentException, which the runtime wraps in
        /// TypeInitializationException; the class then fails on every later use in the process, so
        /// a misspelt name shows up at the first compatibility check rather than as a wrong cell.
        /// </summary>
        static PgSqlTypesCompatibility()
        {
            // Seventy names, grouped as the inline headings show. Besides real type names the list
            // holds the "enum" and "composite" positions that GetTypeIndex(PgSqlDataTypeModel)
            // folds enum, composite and user data type models onto, and the three serial names
            // that integer models with IsSerial set are redirected to. The quoted char entry keeps
            // its double quotes as part of the string, so only a model name that itself includes
            // the quotes matches it.
            AllTypeNames = new List<string>(new string[] {
                // Integral types
                "smallint",
                "integer",
                "bigint",
                // Floating point types
                "real",
                "double precision",
                // Numeric types
                "numeric",
                "money",
                // Serial types
                "smallserial",
                "serial",
                "bigserial",
                // Character types
                "character",
                "character varying",
                "\"char\"",
                "name",
                "text",
                // TS vector type
                "tsvector",
                // TS query type
                "tsquery",
                // Date/time types
                "timestamp without time zone",
                "timestamp with time zone",
                "time without time zone",
                "time with time zone",
                "date",
                "interval",
                "interval year",
                "interval month",
                "interval day",
                "interval hour",
                "interval minute",
                "interval second",
                "interval year to month",
                "interval day to hour",
                "interval day to minute",
                "interval day to second",
                "interval hour to minute",
                "interval hour to second",
                "interval minute to second",
                // Boolean type
                "boolean",
                // Geometric types
                "point",
                "line",
                "lseg",
                "path",
                "polygon",
                "box",
                "circle",
                // Binary data types
                "bytea",
                "array",
                // XML type
                "xml",
                // Bit string types
                "bit",
                "bit varying",
                // Network addresses types
                "cidr",
                "inet",
                "macaddr",
                // uuid type
                "uuid",
                // json type
                "json",
                "jsonb",
                // pg_lsn type
                "pg_lsn",
                //'int4range'
                "int4range",
                //'int8range'
                "int8range",
                "numrange",
                "tsrange",
                "tstzrange",
                "daterange",
                //'oid'
                "oid",
                //'xid'
                "xid",
                //'cid'
                "cid",
                //'tid'
                "tid",
                // geometry type
                "geometry",
                // geography type
                "geography",
                // enum types
                "enum",
                // user-defined composite
                "composite"
            });

            // Parallel to AllTypeNames, one code per name in the same order, so index 5, numeric,
            // holds 10 and index 7, smallserial, holds 14. Inserting a name without inserting its
            // code here shifts every later code by one slot and gives each later type its
            // neighbour's category; an array shorter than the name list makes
            // PRIMITIVE_TYPES[index] throw IndexOutOfRangeException for the last names.
            PRIMITIVE_TYPES = new int[] {
                //smallint,
                0,
                //integer,
                0,
                //bigint,
                0,
                //real,
                1,
                //double precision,
                1,
                //numeric,
                10,
                //money,
                5,
                // smallserial,
                14,
                //serial,
                14,
                //bigserial,
                14,
                //character,
                6,
                //character varying,
                6,
                // "char",
                6,
                //name,
                6,
                //text,
                6,
                //tsvector,
                6,
                //tsquery,
                6,
                //timestamp without time zone,
                7,
                //timestamp with time zone,
                7,
                //time without time zone,
                7,
                //time with time zone,
                7,
                //date,
                7,
                //interval,
                7,
                //interval year,
                7,
                //interval month,
                7,
                //interval day,
                7,
                //interval hour,
                7,
                //interval minute,
                7,
                //interval second,
                7,
                //interval year to month,
                7,
                //interval day to hour,
                7,
                //interval day to minute,
                7,
                //interval day to second,
                7,
                //interval hour to minute,
                7,
                //interval hour to second,
                7,
                //interval minute to second,
                7,
                //boolean,
                3,
                //point,
                4,
                //line,
                4,
                //lseg,
                4,
                //path,
                4,
                //polygon,
                4,
                //box,
                4,
                //circle,
                4,
                //bytea,
                2,
                //array (Need for identify type),
                8,
                //xml,
                6,
                //bit,
                13,
                //bit varying,
                13,
                //cidr,
                11,
                //inet,
                11,
                //macaddr,
                11,
                //uuid,
                9,
                //json,
                6,
                //jsonb,
                6,
                //pg_lsn,
                6,
                //int4range,
                12,
                //int8range,
                12,
                //numrange,
                12,
                //tsrange,
                12,
                //tstzrange,
                12,
                //daterange,
                12,
                //oid,
                0,
                //xid,
                6,
                //cid,
                6,
                //tid,
                6,
                //geometry,
                4,
                //geography,
                4,
                //enum,
                8,
                //composite
                8
            };

            // Zero, so every cell assigned DIFFER_OVERFLOW << 16 is 0 as well: no A, no B and no
            // warning bits. IsTypesCompatible then returns no flags for that pair, and
            // GetConversionWarningType, seeing neither A nor B, returns
            // ColumnWarningTypes.Default, so such a conversion is accepted without any type
            // warning and without any size check.
            var DIFFER_OVERFLOW = 0;
            // Incompatible moved into the upper half with empty warning bits, the default for
            // every pair of different types; IsTypesCompatible reads it back with >> 16. No
            // warning bits are stored with it, so the matrix itself never supplies a warning text
            // for a pair it rejects.
            var incompatible = (int)ConversionFlags.Incompatible << 16;

            // Sized from the name list, so it is 70 by 70, 4,900 cells, and always matches the
            // names whatever their number.
            allTypesConversionFlags = new int[AllTypeNames.Count, AllTypeNames.Count];
            // Gives every cell a default before the specific rules run: a type to itself is 0,
            // compatible with no warning, and any other pair is Incompatible. A pair that no later
            // assignment names keeps that default, so oid, xid, cid, tid and array as sources
            // convert only to themselves, and smallint to money stays Incompatible even though
            // integer to money is allowed.
            for (var i = 0; i < AllTypeNames.Count; i++)
            {
                for (var j = 0; j < AllTypeNames.Count; j++)
                {
                    // The diagonal 0 holds only until a later assignment replaces it. Numeric,
                    // character, character varying, bit, bit varying, both timestamps, both times,
                    // interval, interval second and interval minute to second get A with a warning
                    // instead, so two columns of the same type still have their declared sizes
                    // compared; the other diagonals, such as integer or interval day, stay plain.
                    if (i == j)
                    {
                        allTypesConversionFlags[i, j] = DIFFER_OVERFLOW;
                    }
                    else
                    {
                        allTypesConversionFlags[i, j] = incompatible;
                    }
                }
            }

            // Specific rules follow, grouped by source row. Each value is (flags << 16) | warning,
            // and DIFFER_OVERFLOW << 16 marks a pair as compatible without warning, as here for
            // smallint widening to integer. GetTypeIndex(string) resolves each literal name when
            // the class loads, so a typo in any of these names fails the static constructor rather
            // than silently writing to the wrong cell.
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("integer")] = DIFFER_OVERFLOW << 16;

            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("serial")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("bigint")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("bigserial")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("real")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("double precision")] = DIFFER_OVERFLOW << 16;
            // A asks IsTypesCompatible to compare sizes; both codes, 0 and 10, are numeric, so the
            // precision and scale branch decides. If the smallint model reported Precision 5 and
            // no Scale, a numeric(10,2) target gives 10-2=8 >= 5-0 and 2 >= 0, A is cleared, and
            // with no B left the pair carries no warning at all; numeric(4,0) gives 4 < 5, keeps A
            // and reports DifferOverflowMaskName.
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            // Numeric source, string target (code 6): IsTypesCompatible clears A when the target
            // has no Length or a Length at least the source Precision. With a source Precision of
            // 5, character(5) clears A and the pair is silent, while character(4) keeps A and
            // DifferSizes is reported.
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallint"), GetTypeIndex("smallserial")] = DIFFER_OVERFLOW << 16;
            // B alone skips every size check, so narrowing integer to smallint always warns. In
            // GetConversionWarningType A is absent and DifferOverflowMaskName is in the group it
            // strips; the remainder is 0, so the method falls back to the full warning and
            // DifferOverflowMaskName is reported whatever the columns' sizes.
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("smallint")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("smallserial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("bigint")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("bigserial")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("real")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("double precision")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            // Integer to money is plain, while the smallint row has no money entry and keeps the
            // Incompatible default from the loop.
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("money")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // A and B together: the size check can lift A but never B. Integer (code 0) to bit
            // (code 13) takes the numeric-to-string branch, where a bit target with no Length, or
            // a Length at least the integer Precision, clears A and leaves B.
            // GetConversionWarningType then strips DifferSizes, which is in its group, while
            // DataLossDecimal is not, so the data-loss warning survives even a large enough
            // target.
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("bit")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("integer"), GetTypeIndex("serial")] = (DIFFER_OVERFLOW << 16);
            // Bigint narrows to every smaller integer and serial type, to both float types and to
            // money with B only, so these always warn regardless of sizes; only numeric, the two
            // character types and bit carry A and can be silenced by large enough targets.
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("smallint")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("smallserial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("integer")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("serial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("real")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("double precision")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("money")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("bit")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("bigint"), GetTypeIndex("bigserial")] = DIFFER_OVERFLOW << 16;
            // Float to any integer or serial type is B with DifferOverflowRoundingFloatInt, so it
            // always warns. That warning is in the stripped group and nothing else is set, so
            // GetConversionWarningType strips it to 0 and then keeps it whole.
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("smallint")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("smallserial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("integer")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("serial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("bigint")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("bigserial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("double precision")] = DIFFER_OVERFLOW << 16;
            // Real (code 1) to numeric (code 10) goes to the precision and scale branch. When that
            // branch clears A the flags hold neither A nor B, GetConversionWarningType returns
            // Default and the DifferRoundingMask stored here is never shown; a numeric target too
            // small for the source keeps A and shows it.
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingMask;
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("real"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("smallint")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("smallserial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("integer")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("serial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("bigint")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("bigserial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingFloatInt;
            // Double to real is B, so the rounding warning always appears, whereas real to double
            // just above is plain.
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("real")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferRoundingMask;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingMask;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("double precision"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Numeric to integer types keep A, so the precision and scale branch can clear it.
            // With numeric(10,2) as source and a target reporting Precision 19 and no Scale, 19-0
            // >= 10-2 holds but 0 >= 2 fails, so A stays and DifferOverflowRoundingDecInt is
            // reported; a numeric(10,0) source gives 19 >= 10 and 0 >= 0 and clears it.
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("smallint")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDecInt;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("smallserial")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDecInt;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("integer")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDecInt;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("serial")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDecInt;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("bigint")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDecInt;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("bigserial")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDecInt;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("real")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingMask;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("double precision")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingMask;
            // Replaces the diagonal so two numeric columns are compared. numeric(8,2) to
            // numeric(6,2) gives 6-2=4 against 8-2=6, so A stays with DifferOverflowMaskMM;
            // numeric(8,2) to numeric(10,3) gives 7 >= 6 and 3 >= 2 and clears it, leaving no
            // warning.
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskMM;
            // Money carries code 5, which IsNumericPrimitive accepts, so numeric to money and
            // money to numeric both use the precision and scale branch. A model with no Precision
            // on either side turns the subtraction into null, the comparison is false and A stays
            // set, so the MM warning is reported.
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("money")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskMM;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("numeric"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("money"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskMM;
            allTypesConversionFlags[GetTypeIndex("money"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("money"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("money"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Smallserial widens to every integer, serial and float type without warning. Serial
            // names have code 14, which neither IsNumericPrimitive nor IsStringPrimitive accepts,
            // so the A entries in this row and the next two rows reach only the last size branch
            // of IsTypesCompatible, not the numeric or string branches.
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("smallint")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("integer")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("serial")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("bigint")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("bigserial")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("real")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("double precision")] = DIFFER_OVERFLOW << 16;
            // Reaches the last branch, which clears A when the source has a Length and the target
            // has none, when the target Length is at least the source Length, or when the target's
            // Precision minus Scale and its Scale both cover the source's. That last test uses
            // Scale as stored, so with either Scale unset it compares null and is false.
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("smallserial"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Serial narrowing to smallint, smallserial and real warns through B; to integer,
            // bigint, bigserial, double precision and money it is plain.
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("smallint")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("smallserial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("integer")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("bigint")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("bigserial")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("real")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("double precision")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("money")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Serial and bigserial to bit use A only, unlike integer and bigint to bit, which also
            // set B. Through the last size branch a cleared A here leaves no flags, so the pair
            // becomes silent rather than keeping a data-loss warning.
            allTypesConversionFlags[GetTypeIndex("serial"), GetTypeIndex("bit")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("smallint")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("smallserial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("integer")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("serial")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("bigint")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("real")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("double precision")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("numeric")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("money")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("bigserial"), GetTypeIndex("bit")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            // Character (code 6) to the numeric types uses the string-to-numeric branch, where A
            // clears when the target Precision is at least the source Length. character(8) to
            // numeric(10,2) gives 10 >= 8, A clears, B stays, and the reported warning narrows to
            // what is left once DifferSizes is stripped; character(12) to numeric(10,2) keeps A
            // and reports both warnings.
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("smallint")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("integer")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("bigint")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("real")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("double precision")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("numeric")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("money")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            // Replaces the diagonal so character columns compare lengths through the
            // string-to-string branch: character(10) to character(20) clears A and reports
            // nothing, while character(20) to character(10) keeps A and reports DifferSizes.
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("\"char\"")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("name")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            // Character to text and to tsvector is plain, with no size check at all.
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("tsvector")] = DIFFER_OVERFLOW << 16;
            // Character to tsquery, the six plain date and time types, boolean, the geometric,
            // binary, array, xml, network, uuid, json, range and spatial types, enum and composite
            // is B with DataLossDecimal. Sizes are never checked, and since that warning is
            // outside the group GetConversionWarningType strips, it is always reported.
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("tsquery")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("timestamp without time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("timestamp with time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("time with time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("date")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("interval")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("boolean")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("point")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("line")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("lseg")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("path")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("polygon")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("box")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("circle")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("bytea")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("array")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("xml")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            // Character to bit and bit varying is A and B. Both codes count as strings, so the
            // string-to-string branch clears A when the bit target has no Length or one at least
            // the character Length, as with character(4) to bit(8); B and its data-loss warning
            // remain either way.
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("bit")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("bit varying")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("cidr")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("inet")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("macaddr")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("uuid")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("json")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("jsonb")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("int4range")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("int8range")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("numrange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("tsrange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("tstzrange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("daterange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("geometry")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("geography")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("enum")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character"), GetTypeIndex("composite")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            // Character varying repeats the character row value for value, including the plain
            // text and tsvector targets and the A-and-B bit targets.
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("smallint")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("integer")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("bigint")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("real")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("double precision")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("numeric")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("money")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("\"char\"")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("name")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("tsvector")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("tsquery")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("timestamp without time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("timestamp with time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("time with time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("date")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("interval")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("boolean")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("point")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("line")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("lseg")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("path")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("polygon")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("box")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("circle")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("bytea")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("array")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("xml")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("bit")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("bit varying")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("cidr")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("inet")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("macaddr")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("uuid")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("json")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("jsonb")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("int4range")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("int8range")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("numrange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("tsrange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("tstzrange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("daterange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("geometry")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("geography")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("enum")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("character varying"), GetTypeIndex("composite")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            // Rules for the quoted char entry, which GetTypeIndex matches only when the model name
            // carries the quotes. It widens to name and text without warning and to the two
            // character types with A, checked by the string-to-string branch since its code is 6.
            allTypesConversionFlags[GetTypeIndex("\"char\""), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("\"char\""), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("\"char\""), GetTypeIndex("name")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("\"char\""), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("name"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("name"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            // Name to the quoted char type is B only, so DifferSizes is stripped to nothing and
            // then restored whole by GetConversionWarningType; it is always reported, whatever the
            // lengths.
            allTypesConversionFlags[GetTypeIndex("name"), GetTypeIndex("\"char\"")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("name"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Text to the numeric types sets B without A, unlike character and character varying,
            // so no target Precision is large enough to lift it. GetConversionWarningType strips
            // DifferSizes, which is in its group, and keeps DataLossDecimal, which is outside it.
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("smallint")] = ((int)ConversionFlags.B << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("integer")] = ((int)ConversionFlags.B << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("bigint")] = ((int)ConversionFlags.B << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("real")] = ((int)ConversionFlags.B << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("double precision")] = ((int)ConversionFlags.B << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("numeric")] = ((int)ConversionFlags.B << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("money")] = ((int)ConversionFlags.B << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            // Text to character is B and always warns, but text to character varying is A, so a
            // varchar target with no Length, or one at least the text column's Length, clears it
            // through the string-to-string branch and the pair becomes silent.
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("character")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("\"char\"")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("name")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Text to tsvector carries B with DataLossDecimal, while character and character
            // varying to tsvector are plain.
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("tsvector")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("tsquery")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("timestamp without time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("timestamp with time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("time with time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("date")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("interval")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("boolean")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("point")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("line")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("lseg")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("path")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("polygon")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("box")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("circle")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("bytea")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("array")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("xml")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            // Text to bit is B only, so it always reports what is left once DifferSizes is
            // stripped. Text to bit varying adds A, so a bit varying target shorter than the text
            // Length keeps A and reports DifferSizes as well.
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("bit")] = ((int)ConversionFlags.B << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("bit varying")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)(ColumnWarningTypes.DataLossDecimal | ColumnWarningTypes.DifferSizes);
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("cidr")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("inet")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("macaddr")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("uuid")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("json")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("jsonb")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("int4range")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("int8range")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("numrange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("tsrange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("tstzrange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("daterange")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("geometry")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("geography")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("enum")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("text"), GetTypeIndex("composite")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            // Timestamp (code 7) to a string target (code 6) reaches the date/time-to-string
            // branch, which clears A only for a target with no Length, 0 or -1. A character
            // varying(30) target therefore keeps A and DifferSizes whatever its length.
            allTypesConversionFlags[GetTypeIndex("timestamp without time zone"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("timestamp without time zone"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("timestamp without time zone"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Timestamp to timestamp, either zone form, is A with DifferRoundingDateTimeMask,
            // checked by the date/time branch: a source without Precision, or a target Precision
            // at least the source's, clears A. timestamp(6) to timestamp(3) keeps the warning;
            // timestamp(3) to timestamp(6) drops it.
            allTypesConversionFlags[GetTypeIndex("timestamp without time zone"), GetTypeIndex("timestamp without time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("timestamp without time zone"), GetTypeIndex("timestamp with time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Timestamp to time or date is B with DifferOverflowRoundingDateTimesMask and always
            // warns; that warning is not among those GetConversionWarningType strips.
            allTypesConversionFlags[GetTypeIndex("timestamp without time zone"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("timestamp without time zone"), GetTypeIndex("date")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("timestamp with time zone"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("timestamp with time zone"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("timestamp with time zone"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("timestamp with time zone"), GetTypeIndex("timestamp without time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("timestamp with time zone"), GetTypeIndex("timestamp with time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("timestamp with time zone"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("timestamp with time zone"), GetTypeIndex("date")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("time with time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Time without time zone to interval is A because interval also has code 7, so the
            // same Precision comparison as timestamp to timestamp applies.
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Time to the interval subtypes splits three ways: B with the overflow warning for
            // hour and day to hour, plain for minute, second, day to minute, day to second, hour
            // to minute, hour to second and minute to second, and B with IncompatibleDataType for
            // year, month, day and year to month.
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval day to hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            // IncompatibleDataType here sits beside B, not the Incompatible flag, so
            // IsTypesCompatible returns B rather than rejecting the pair; the warning is outside
            // the stripped group, so GetWarningName lists the Conversion_Incompatible text for it.
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("time without time zone"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("time with time zone"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("time with time zone"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("time with time zone"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("time with time zone"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("time with time zone"), GetTypeIndex("time with time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Date widens to both timestamps without warning, while the reverse direction is B
            // with the date/time overflow warning.
            allTypesConversionFlags[GetTypeIndex("date"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("date"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("date"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("date"), GetTypeIndex("timestamp without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("date"), GetTypeIndex("timestamp with time zone")] = DIFFER_OVERFLOW << 16;
            // Interval and its subtypes to time: plain for most, A with the date/time Precision
            // check for plain interval and for the subtypes ending in second.
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("time without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("time without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("time without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("time without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("time without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("time without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("time without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("time without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("time without time zone")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("time without time zone")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Every interval form to character and character varying is A with DifferSizes,
            // decided by the date/time-to-string branch that only an unbounded target clears;
            // every interval form to text is plain.
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Replaces the diagonal; two plain interval columns go through the date/time branch,
            // so interval(6) to interval(3) keeps A and reports DifferRoundingDateTimeMask.
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Plain interval to its subtypes: B with the overflow warning for year, month, day,
            // hour, year to month and day to hour; plain for minute, day to minute and hour to
            // minute; A with the Precision check for second, day to second, hour to second and
            // minute to second.
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval day to hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval day to second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval hour to second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval"), GetTypeIndex("interval minute to second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Each subtype to plain interval is plain, except second, day to second, hour to
            // second and minute to second, which are A with the Precision check.
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Interval year and interval month convert to every other subtype without warning, and
            // interval year to month does likewise further down.
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval month")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval day")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval year to month")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval day to hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval year")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval day")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval year to month")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval day to hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval month"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            // Day to year, month and year to month carries IncompatibleDataType under B; day to
            // every other subtype is plain.
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval day to hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            // Hour follows the day pattern and adds day itself to the IncompatibleDataType
            // targets.
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval day to hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            // Minute keeps the four IncompatibleDataType targets and adds B with the overflow
            // warning toward hour and day to hour; its other targets are plain.
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval day to hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval minute"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            // Second marks six targets, hour and day to hour among them, with
            // IncompatibleDataType, and its own diagonal is replaced by A so two interval second
            // columns compare Precision.
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval day to hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval second"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval year")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval month")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval day")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval day to hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval year to month"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            // Day to hour marks year, month and year to month with IncompatibleDataType, day with
            // B and the overflow warning, and every other subtype plain.
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval hour")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to hour"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            // Day to minute adds hour and day to hour to the B targets; its remaining targets
            // match day to hour.
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval day to hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval day to minute"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            // Day to second keeps the B targets of day to minute, but its minute, second, day to
            // minute, hour to minute, hour to second and minute to second targets are A, so only
            // those go through the Precision comparison.
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval minute")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval day to hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval day to minute")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval hour to minute")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval hour to second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval day to second"), GetTypeIndex("interval minute to second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Hour to minute and hour to second also treat day as IncompatibleDataType and warn
            // with B toward hour and day to hour; their other targets are plain.
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval day to hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval hour to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to minute"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval day to hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval day to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval day to second")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval hour to minute")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("interval hour to second"), GetTypeIndex("interval minute to second")] = DIFFER_OVERFLOW << 16;
            // Minute to second mirrors day to second: B toward hour and day to hour, A with the
            // Precision check toward the subtypes ending in minute or second, and its own diagonal
            // replaced by A.
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval year")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval day")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval year to month")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.IncompatibleDataType;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval minute")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval day to hour")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowRoundingDateTimesMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval day to minute")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval day to second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval hour to minute")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval hour to second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            allTypesConversionFlags[GetTypeIndex("interval minute to second"), GetTypeIndex("interval minute to second")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferRoundingDateTimeMask;
            // Point to box is plain. Geometric pairs are listed one by one in the rows that
            // follow, and any geometric pair not listed keeps the Incompatible default from the
            // loop.
            allTypesConversionFlags[GetTypeIndex("point"), GetTypeIndex("box")] = DIFFER_OVERFLOW << 16;
            // Geometric (code 4) to a string target clears A only for a target with no Length, 0
            // or -1, so any bounded character column keeps DifferSizes.
            allTypesConversionFlags[GetTypeIndex("point"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("point"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("point"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("line"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("line"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("line"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // B with DifferOverflowMaskPath; that warning is outside the stripped group, so lseg
            // to point always reports it.
            allTypesConversionFlags[GetTypeIndex("lseg"), GetTypeIndex("point")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("lseg"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("lseg"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("lseg"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Path to polygon uses DataLossDecimal rather than the geometric format warning.
            allTypesConversionFlags[GetTypeIndex("path"), GetTypeIndex("polygon")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DataLossDecimal;
            allTypesConversionFlags[GetTypeIndex("path"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("path"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("path"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Polygon to point, path, box and circle all warn through B.
            allTypesConversionFlags[GetTypeIndex("polygon"), GetTypeIndex("point")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("polygon"), GetTypeIndex("path")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("polygon"), GetTypeIndex("box")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("polygon"), GetTypeIndex("circle")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("polygon"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("polygon"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("polygon"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("box"), GetTypeIndex("point")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            // Box to lseg and to polygon are plain, to point and circle they warn; circle likewise
            // goes to polygon plainly and to point and box with a warning.
            allTypesConversionFlags[GetTypeIndex("box"), GetTypeIndex("lseg")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("box"), GetTypeIndex("polygon")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("box"), GetTypeIndex("circle")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("box"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("box"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("box"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("circle"), GetTypeIndex("point")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("circle"), GetTypeIndex("polygon")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("circle"), GetTypeIndex("box")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("circle"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("circle"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("circle"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Geometry and geography convert both ways with B and the geometric format warning.
            // Both have code 4, so IsColumnValidForKey rejects either type as a key column.
            allTypesConversionFlags[GetTypeIndex("geometry"), GetTypeIndex("geography")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("geometry"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("geometry"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("geometry"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("geography"), GetTypeIndex("geometry")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskPath;
            allTypesConversionFlags[GetTypeIndex("geography"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("geography"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("geography"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Bit (code 13) to integer, serial, bigint and bigserial. Only integer and bigint have
            // numeric codes, so those take the bit-string branch, where A clears when the target
            // Length times 8 reaches the source Length: a target Length of 4 with bit(32) gives 32
            // >= 32 and clears, bit(40) keeps A. Serial targets reach the last size branch
            // instead, and bit to smallint stays Incompatible.
            allTypesConversionFlags[GetTypeIndex("bit"), GetTypeIndex("integer")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bit"), GetTypeIndex("serial")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bit"), GetTypeIndex("bigint")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("bit"), GetTypeIndex("bigserial")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            // Replaces the diagonal; bit and bit varying, both code 13, compare Lengths through
            // the string-to-string branch.
            allTypesConversionFlags[GetTypeIndex("bit"), GetTypeIndex("bit")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bit"), GetTypeIndex("bit varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bit"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bit"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bit"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("bit varying"), GetTypeIndex("bit")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bit varying"), GetTypeIndex("bit varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bit varying"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bit varying"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bit varying"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Cidr and inet convert both ways without warning; macaddr has no such entry.
            allTypesConversionFlags[GetTypeIndex("cidr"), GetTypeIndex("inet")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("inet"), GetTypeIndex("cidr")] = DIFFER_OVERFLOW << 16;
            // Network types to character types use their own branch: an unbounded target clears A,
            // macaddr needs a Length of 17 or more and cidr or inet 43 or more, so inet to
            // varchar(40) keeps DifferSizes and varchar(43) drops it.
            allTypesConversionFlags[GetTypeIndex("cidr"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("cidr"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("cidr"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("inet"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("inet"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("inet"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("macaddr"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("macaddr"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("macaddr"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Boolean to character types: an unbounded target or a Length of 5 or more clears A,
            // so character(1) keeps DifferSizes.
            allTypesConversionFlags[GetTypeIndex("boolean"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("boolean"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("boolean"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Bytea (code 2) reaches only the last size branch. If it clears A, B remains with
            // DifferSizes alone; stripping that leaves 0, so GetConversionWarningType restores it
            // and the warning shows even for a large target.
            allTypesConversionFlags[GetTypeIndex("bytea"), GetTypeIndex("character")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bytea"), GetTypeIndex("character varying")] = ((int)(ConversionFlags.A | ConversionFlags.B) << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("bytea"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Json and jsonb convert both ways without warning. To character they are B and always
            // warn, but to character varying they are A; json has code 6, so the string-to-string
            // branch compares Lengths.
            allTypesConversionFlags[GetTypeIndex("json"), GetTypeIndex("jsonb")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("json"), GetTypeIndex("character")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("json"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("json"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("jsonb"), GetTypeIndex("json")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("jsonb"), GetTypeIndex("character")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("jsonb"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("jsonb"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Tsvector, tsquery and pg_lsn to character types are B with DifferOverflowMaskName;
            // that warning is in the stripped group but is the only bit, so it is restored and
            // always reported.
            allTypesConversionFlags[GetTypeIndex("tsvector"), GetTypeIndex("character")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("tsvector"), GetTypeIndex("character varying")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("tsvector"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("tsquery"), GetTypeIndex("character")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("tsquery"), GetTypeIndex("character varying")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("tsquery"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("pg_lsn"), GetTypeIndex("character")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("pg_lsn"), GetTypeIndex("character varying")] = ((int)ConversionFlags.B << 16) | (int)ColumnWarningTypes.DifferOverflowMaskName;
            allTypesConversionFlags[GetTypeIndex("pg_lsn"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Xml has code 6, so xml to character types compares Lengths like any string pair.
            allTypesConversionFlags[GetTypeIndex("xml"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("xml"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("xml"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Range types (code 12) to character types clear A only for a target with no Length, 0
            // or -1.
            allTypesConversionFlags[GetTypeIndex("int4range"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("int4range"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("int4range"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("int8range"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("int8range"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("int8range"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("numrange"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("numrange"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("numrange"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("daterange"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("daterange"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("daterange"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("tsrange"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("tsrange"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("tsrange"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            allTypesConversionFlags[GetTypeIndex("tstzrange"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("tstzrange"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("tstzrange"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Uuid (code 9) to character types clears A for an unbounded target or a Length of 38
            // or more; 37 keeps DifferSizes.
            allTypesConversionFlags[GetTypeIndex("uuid"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("uuid"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("uuid"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Enum (code 8) to character types takes the array/enum block of IsTypesCompatible: an
            // unbounded target clears A, and otherwise a Length at least the longest enum label
            // does.
            allTypesConversionFlags[GetTypeIndex("enum"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("enum"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("enum"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
            // Composite also has code 8 but is not an enum, so in that block only an unbounded
            // target clears A, after which the chain's last size branch gets its own chance.
            allTypesConversionFlags[GetTypeIndex("composite"), GetTypeIndex("character")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("composite"), GetTypeIndex("character varying")] = ((int)ConversionFlags.A << 16) | (int)ColumnWarningTypes.DifferSizes;
            allTypesConversionFlags[GetTypeIndex("composite"), GetTypeIndex("text")] = DIFFER_OVERFLOW << 16;
        }

        #region Public methods

        /// <summary>
        /// Tests whether types of the specified columns are compatible.
        /// </summary>
        /// <param name="fromColumn">The first column.</param>
        /// <param name="toColumn">The second column.</param>
        /// <returns>A combination of conversion flags, indicating compatibility of types.</returns>
        public override ConversionFlags IsTypesCompatible(IDbColumn fromColumn, IDbColumn toColumn)
        {
            // Both casts assume the columns are DbObject instances whose Model implements
            // IColumnModel; anything else throws InvalidCastException here rather than producing
            // Incompatible.
            var fromModel = (IColumnModel)((DbObject)fromColumn).Model;
            var toModel = (IColumnModel)((DbObject)toColumn).Model;

            // The as casts leave null when a column's data type object is not a
            // PgSqlDataTypeModel.
            var first = fromModel.DataType.Object as PgSqlDataTypeModel;
            var second = toModel.DataType.Object as PgSqlDataTypeModel;

            // Returning here also skips the array checks at the end, so such a column is
            // Incompatible whatever its array status.
            if (first == null || second == null)
                return ConversionFlags.Incompatible;

            // GetTypeIndex(PgSqlDataTypeModel) folds enums, composites, user data types and serial
            // integers onto marker names and returns -1 for any name not in the list.
            var firstIndex = GetTypeIndex(first);
            var secondIndex = GetTypeIndex(second);

            // Guards the matrix and PRIMITIVE_TYPES reads that follow, which would throw
            // IndexOutOfRangeException for -1.
            if (firstIndex < 0 || secondIndex < 0)
                return ConversionFlags.Incompatible;

            // Keeps only the upper half of the cell. The warning bits stay in the matrix and are
            // read again by GetConversionWarningType for the same two positions, so both methods
            // must map a pair to the same cell.
            var flags = (ConversionFlags)(allTypesConversionFlags[firstIndex, secondIndex] >> 16);

            // GetTypeIndex sends user-defined models to a shared enum or composite position, whose
            // diagonal is 0, so two distinct user types would otherwise look identical; differing
            // names replace the result with Incompatible. string.Equals is ordinal, so names
            // differing only in case also count as different.
            if (first.Type.Contains(DbObjectType.UserDataType) && second.Type.Contains(DbObjectType.UserDataType) && !string.Equals(first.Name, second.Name))
            {
                flags = ConversionFlags.Incompatible;
            }
            // A marks pairs whose safety depends on declared sizes. The code that follows inspects
            // the category codes and clears A when the target's Length, Precision or Scale can
            // hold the source; B, when present, is never cleared, and a pair left with neither bit
            // gets no warning from the matrix.
            if ((flags & ConversionFlags.A) == ConversionFlags.A)
            {
                // Check data types
                var primFromType = PRIMITIVE_TYPES[firstIndex];
                // Category codes for the same two positions as the matrix cell. The array/enum
                // test that follows stands alone; after it one else-if chain runs at most one
                // branch.
                var primToType = PRIMITIVE_TYPES[secondIndex];

                // Chars & Strings checks
                if (primFromType == 8 && IsStringPrimitive(primToType))
                {
                    // Array to any string
                    if (!second.Length.HasValue || second.Length == 0 || second.Length == -1)
                    {
                        // Category 8 covers array, enum and composite. A target Length that is
                        // absent, 0 or -1 is treated as unbounded and clears A.
                        flags &= ~ConversionFlags.A;
                    }

                    // For an enum source the longest label decides: labels 'red' and 'green' give
                    // 5, so a target Length of 5 or more clears A and 4 keeps it. Max needs at
                    // least one value; an enum with none throws InvalidOperationException.
                    if (first.IsEnum)
                    {
                        // enum to a string type
                        var lengthEnum = ((PgSqlEnumModel)first).Values.Max(v => v.Name.Length);
                        // A null target Length makes this lifted comparison false, but that case
                        // already cleared A just before.
                        if (second.Length >= lengthEnum)
                        {
                            flags &= ~ConversionFlags.A;
                        }
                    }

                }

                // The chain proper. Numeric to string compares target Length with source
                // Precision. String to numeric compares, for a bit string source (code 13), target
                // Length times 8 with source Length, and for any other string the target Precision
                // with the source Length. String to string clears A for an unbounded target or one
                // at least as long, so varchar(50) to varchar(40) keeps A. A null operand makes
                // these lifted comparisons false and leaves A set.
                if (IsNumericPrimitive(primFromType) && IsStringPrimitive(primToType))
                {
                    // to any string
                    if (!second.Length.HasValue || second.Length >= first.Precision)
                    {
                        // numeric(10,2) to varchar(12) passes since 12 >= 10, while varchar(8)
                        // does not. A source with no Precision compares against null, so only a
                        // target without Length clears A for it.
                        flags &= ~ConversionFlags.A;
                    }
                }
                else if (IsStringPrimitive(primFromType) && IsNumericPrimitive(primToType))
                {
                    // to any numeric
                    if (primFromType == 13)
                    {
                        // from bit string
                        if (second.Length * 8 >= first.Length)
                            flags &= ~ConversionFlags.A;
                    }
                    else
                    {
                        // from any string
                        if (second.Precision >= first.Length)
                            flags &= ~ConversionFlags.A;
                    }
                }
                else if(IsStringPrimitive(primFromType) && IsStringPrimitive(primToType))
                {
                    // from any string to any string
                    if (!second.Length.HasValue || second.Length >= first.Length)
                        flags &= ~ConversionFlags.A;

                }
                // Numeric checks
                else if (IsNumericPrimitive(primFromType) && IsNumericPrimitive(primToType))
                {
                    // toScale is the target's (second) scale and fromScale the source's (first). A
                    // missing scale counts as 0.
                    var toScale = second.Scale ?? 0;
                    var fromScale = first.Scale ?? 0;
                    // Both the integer digits and the scale must fit: numeric(10,2) to
                    // numeric(12,3) gives 12-3=9 >= 10-2=8 and 3 >= 2, clearing A; numeric(10,2)
                    // to numeric(10,3) gives 7 < 8 and keeps it. A missing Precision on either
                    // side yields null and keeps A.
                    if (second.Precision - toScale >= first.Precision - fromScale &&
                        toScale >= fromScale)
                    {
                        flags &= ~ConversionFlags.A;
                    }
                }
                // Date/time checks
                else if (primFromType == 7 && primToType == 7)
                {
                    // A source without Precision always clears A; otherwise the target Precision
                    // must reach it. timestamp(6) to timestamp(3) keeps A, and a target with no
                    // Precision also keeps it because null compares false.
                    if (!first.Precision.HasValue || second.Precision >= first.Precision)
                    {
                        flags &= ~ConversionFlags.A;
                    }
                }
                else if (primFromType == 11 && primToType == 6)
                {
                    // from network address to string
                    if (!second.Length.HasValue || second.Length == 0 || second.Length == -1)
                    {
                        // Network sources treat a target Length that is absent, 0 or -1 as
                        // unbounded. Otherwise macaddr, matched by ordinal name, needs 17 and
                        // every other network name 43: macaddr to varchar(17) clears A, inet to
                        // varchar(42) keeps it.
                        flags &= ~ConversionFlags.A;
                    }
                    else if (string.Equals(first.Name, @"macaddr", StringComparison.Ordinal))
                    {
                        // macaddr
                        if (second.Length >= 17)
                            flags &= ~ConversionFlags.A;
                    }
                    else
                    {
                        // inet/cidr
                        if (second.Length >= 43)
                            flags &= ~ConversionFlags.A;
                    }
                }
                else if (primFromType == 9 && primToType == 6)
                {
                    // from uuid to string
                    if (!second.Length.HasValue || second.Length == 0 || second.Length == -1)
                    {
                        // Uuid to string: besides an unbounded target, a Length of 38 clears A and
                        // 37 keeps it.
                        flags &= ~ConversionFlags.A;
                    }
                    else
                        if (second.Length >= 38)
                        flags &= ~ConversionFlags.A;
                }
                else if (primFromType == 7 && primToType == 6)
                {
                    //from date/time to string
                    if (!second.Length.HasValue || second.Length == 0 || second.Length == -1)
                    {
                        // Date/time to string has no length threshold: any bounded target keeps A,
                        // so timestamp to varchar(100) still reports DifferSizes. Date/time to
                        // date/time never reaches this branch, because the earlier date/time
                        // branch caught it.
                        flags &= ~ConversionFlags.A;
                    }
                }
                else if (primFromType == 12 && primToType == 6)
                {
                    //from range to string
                    if (!second.Length.HasValue || second.Length == 0 || second.Length == -1)
                    {
                        // Range to string follows the date/time rule: only an unbounded target
                        // clears A.
                        flags &= ~ConversionFlags.A;
                    }
                }
                else if (primFromType == 4 && primToType == 6)
                {
                    //from geometric to string
                    if (!second.Length.HasValue || second.Length == 0 || second.Length == -1)
                    {
                        // Geometric to string follows the same unbounded-only rule; point to text
                        // never gets here because its cell carries no A.
                        flags &= ~ConversionFlags.A;
                    }
                }
                else if (primFromType == 3 && primToType == 6)
                {
                    //from boolean to string
                    if (!second.Length.HasValue || second.Length == 0 || second.Length == -1)
                    {
                        // Boolean to string: an unbounded target or a Length of 5 or more clears
                        // A; character(4) keeps it.
                        flags &= ~ConversionFlags.A;
                    }
                    else
                        if (second.Length >= 5)
                        flags &= ~ConversionFlags.A;
                }
                else if ((first.Length.HasValue && !second.Length.HasValue)
                    || second.Length >= first.Length
                    || (second.Precision - second.Scale >= first.Precision - first.Scale && second.Scale >= first.Scale))
                {
                    // Catches every pair the chain did not match, such as serial sources (code
                    // 14), bytea (code 2), category 8 sources and bit to serial. Any of three
                    // tests clears A: a bounded source into an unbounded target; a target Length
                    // at least the source Length; or target Precision minus Scale covering the
                    // source's with a Scale at least as large. Unlike the numeric branch, Scale is
                    // not defaulted here, so a null Scale makes the third test false.
                    flags &= ~ConversionFlags.A;
                }
            }

            // Array status is checked only after everything above: when both models are arrays the
            // flags computed from their type models are returned unchanged.
            if (first.IsArray && second.IsArray)
                return flags;

            // Exactly one side being an array overrides any earlier result, plain or sized, with
            // Incompatible.
            if (first.IsArray || second.IsArray)
                return ConversionFlags.Incompatible;

            // Neither side is an array here: the result is the matrix flags with A removed if the
            // size checks passed, or Incompatible for differing user types.
            return flags;
        }

        /// <summary>
        /// Gets warnings occurring when converting <paramref name="fromColumn"/> to <paramref name="toColumn"/>.
        /// </summary>
        /// <param name="fromColumn">The source column.</param>
        /// <param name="toColumn">The target column.</param>
        /// <param name="flags">Type conversion flags.</param>
        /// <returns>A combination of warnings, indicating problems that may occur on converting <paramref name="fromColumn"/> to the <paramref name="toColumn"/> type.</returns>
        public override ColumnWarningTypes GetWarningType(IDbColumn fromColumn, IDbColumn toColumn, ConversionFlags flags)
        {
            var fromModel = (IColumnModel)((DbObject)fromColumn).Model;
            var toModel = (IColumnModel)((DbObject)toColumn).Model;

            // The flags passed in decide whether the matrix is read at all. The casts to
            // PgSqlColumnModel throw InvalidCastException for any other model type.
            var result = GetConversionWarningType((PgSqlColumnModel)fromModel, (PgSqlColumnModel)toModel, flags);

            // The matrix never stores DM or DA; when the caller sets either, IncompatibleDataType
            // is added on top of the matrix warning.
            if ((flags & (ConversionFlags.DM | ConversionFlags.DA)) != 0)
            {
                result |= ColumnWarningTypes.IncompatibleDataType;
            }

            // Either the caller's Nullability flag or a nullable source going into a non-nullable
            // target adds DifferParameters, which GetWarningName renders with the nullability
            // text. A non-nullable source into a nullable target adds nothing.
            if ((flags & ConversionFlags.Nullability) == ConversionFlags.Nullability || (fromModel.Nullable && !toModel.Nullable))
            {
                result |= ColumnWarningTypes.DifferParameters;
            }

            return result;
        }

        /// <summary>
        /// Reads the warning half of the matrix cell for the pair. It repeats the lookup
        /// IsTypesCompatible performed instead of receiving the positions, so both data types must
        /// resolve to listed names whenever A or B is set; a position of -1 would throw
        /// IndexOutOfRangeException.
        /// </summary>
        static ColumnWarningTypes GetConversionWarningType(PgSqlColumnModel fromModel, PgSqlColumnModel toModel, ConversionFlags flags)
        {
            // Flags with neither A nor B, such as those of a plain pair, have no matrix warning to
            // report and return Default.
            if ((flags & (ConversionFlags.A | ConversionFlags.B)) != 0)
            {
                // The casts to PgSqlDataTypeModel throw if a type object is of another class, a
                // case IsTypesCompatible answers with Incompatible instead.
                var firstIndex = GetTypeIndex((PgSqlDataTypeModel)fromModel.DataType.Object);
                var secondIndex = GetTypeIndex((PgSqlDataTypeModel)toModel.DataType.Object);

                // 0x7FFF keeps bits 0 to 14, the warning half; the flag half shifted by 16 is
                // dropped.
                var warning = (ColumnWarningTypes)(allTypesConversionFlags[firstIndex, secondIndex] & 0x7FFF);
                // A is absent either because IsTypesCompatible's size check cleared it or because
                // the cell set only B; either way the size, rounding, precision and
                // overflow-by-name warnings in this group are removed.
                if ((flags & ConversionFlags.A) == 0)
                {
                    var remainingWarning = warning & ~(ColumnWarningTypes.DifferOverflowRoundingDecInt | ColumnWarningTypes.DifferOverflowRoundingFloatInt
                        | ColumnWarningTypes.DifferSizes | ColumnWarningTypes.DifferOverflowMaskName
                        | ColumnWarningTypes.DifferOverflowRoundingDecimal | ColumnWarningTypes.DifferRoundingMask
                        | ColumnWarningTypes.DifferRoundingDateTimeMask | ColumnWarningTypes.DifferOverflowMaskMM);

                    // If stripping removes everything, the original warning is kept: integer to
                    // smallint, stored as B with DifferOverflowMaskName alone, strips to 0 and
                    // still reports DifferOverflowMaskName, whereas integer to bit keeps only what
                    // is left after DifferSizes is removed.
                    if (remainingWarning != 0)
                        warning = remainingWarning;
                }

                return warning;
            }

            // Default for any flags without A or B; GetWarningType may still add
            // IncompatibleDataType or DifferParameters to it.
            return ColumnWarningTypes.Default;
        }

        /// <summary>
        /// Gets a string value containing a list of warnings.
        /// </summary>
        /// <param name="warningType">Warning type.</param>
        /// <returns>String value containing a list of warnings.</returns>
        /// <remarks>Returns a string containing names of warnings specified by
        /// warning type.</remarks>
        public override string GetWarningName(ColumnWarningTypes warningType)
        {
            // Builds a newline-separated list of short warning names, one per set warning, in the
            // fixed order of the checks that follow rather than in bit order; the capacity of 20
            // is only a starting size.
            var strWarning = new StringBuilder(20);

            if ((warningType & ColumnWarningTypes.IncompatibleDataType) > 0)
            {
                // The first check appends directly: the builder is still empty, so AddWarning
                // would add no separator anyway.
                strWarning.Append(PgSqlSR.Conversion_Incompatible);
            }

            if ((warningType & ColumnWarningTypes.DataLossDecimal) > 0)
            {
                // From here AddWarning inserts a line break before each name once the builder has
                // content, so a warning with DataLossDecimal and DifferSizes gives two lines, the
                // data-dependent name first and the sizes name last.
                AddWarning(strWarning, PgSqlSR.Conversion_DataDependentName);
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowMaskName) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentOverflowName);
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowMaskMM) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentPrecisionScaleName);
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowMaskPath) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentFormatGeometricName);
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowRoundingDecimal) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentOverflowRoundingDecimalName);
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowRoundingDateTimesMask) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentOverflowRoundingDateName);
            }

            if ((warningType & ColumnWarningTypes.DifferRoundingDateTimeMask) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentRoundingDateTimeName);
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowRoundingDecInt) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentOverflowRoundingDecIntName);
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowRoundingFloatInt) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentOverflowRoundingFloatIntName);
            }

            if ((warningType & ColumnWarningTypes.DifferRoundingMask) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentRoundingName);
            }

            if ((warningType & ColumnWarningTypes.DifferSizes) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentSizesName);
            }

            if ((warningType & ColumnWarningTypes.DifferParameters) > 0)
            {
                // DifferParameters is what GetWarningType adds for nullability, which is why this
                // check shows the nullability name.
                AddWarning(strWarning, PgSqlSR.Conversion_IncompatibleNullabilityName);
            }

            // No matrix entry or method in this class sets DifferCollations or DifferEnums; their
            // names appear only when the warning value passed in carries those bits.
            if ((warningType & ColumnWarningTypes.DifferCollations) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentCollationsName);
            }
            if ((warningType & ColumnWarningTypes.DifferEnums) > 0)
            {
                AddWarning(strWarning, PgSqlSR.Conversion_DifferentEnumsName);
            }
            // Empty when none of the tested bits is set.
            return strWarning.ToString();

        }

        /// <summary>
        /// Gets a string value specifying problems that may occur on converting <paramref name="fromColumn"/> to the <paramref name="toColumn"/> type.
        /// </summary>
        /// <param name="warningType">Type of a warning.</param>
        /// <param name="fromColumn">The source column.</param>
        /// <param name="toColumn">The target column.</param>
        /// <returns>String value specifying problems that may occur on converting <paramref name="fromColumn"/> to the <paramref name="toColumn"/> type.</returns>
        public override string GetWarningDescription(ColumnWarningTypes warningType, IDbColumn fromColumn, IDbColumn toColumn)
        {
            // Same bits in the same order as GetWarningName, but each line is a resource format
            // string filled with the two column descriptions under the current culture and joined
            // through AddWarning.
            var strWarning = new StringBuilder(20);
            if ((warningType & ColumnWarningTypes.IncompatibleDataType) != 0)
            {
                // The resource strings take {0} as the source and {1} as the target, each in the
                // form "name <type>" from GetColumnDescription.
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_Incompatible, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            // A source described as "code <character(8)>" and a target as "amount <numeric(10,2)>"
            // fill the two placeholders the same way in every entry, so each line names both
            // columns.
            if ((warningType & ColumnWarningTypes.DataLossDecimal) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DataDependentDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowMaskName) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentOverflowDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowMaskMM) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentPrecisionScaleDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowMaskPath) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentFormatGeometricDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowRoundingDecimal) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentOverflowRoundingDecimalDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowRoundingDateTimesMask) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentOverflowRoundingDateDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferRoundingDateTimeMask) > 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentRoundingDateTimeDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowRoundingDecInt) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentOverflowRoundingDecIntDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferOverflowRoundingFloatInt) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentOverflowRoundingFloatIntDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferRoundingMask) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentRoundingDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferSizes) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentSizesDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferParameters) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_IncompatibleNullabilityDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferCollations) != 0)
            {
                AddWarning(strWarning, string.Format(CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentCollationsDescription, GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            if ((warningType & ColumnWarningTypes.DifferEnums) != 0)
            {
                AddWarning(strWarning, string.Format(
                    CultureInfo.CurrentCulture, PgSqlSR.Conversion_DifferentEnumsDescription,
                    GetColumnDescription(fromColumn), GetColumnDescription(toColumn)));
            }

            // Empty when none of the tested bits is set.
            return strWarning.ToString();
        }

        /// <summary>
        /// Formats a column as its name, a space and its data type in angle brackets, such as
        /// "price &lt;numeric(10,2)&gt;"; the type text is whatever the DataType object's ToString
        /// returns, since StringBuilder.Append(object) calls it.
        /// </summary>
        static string GetColumnDescription(IDbColumn column)
        {
            return new StringBuilder(column.Name).Append(' ').Append('<').Append(column.DataType).Append('>').ToString();
        }

        /// <summary>
        /// Gets a value indicating whether specified column can be a part of a key.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns><c>true</c> if the specified column is valid for key; otherwise, <c>false</c>.</returns>
        public override bool IsColumnValidForKey(IDbColumn column)
        {
            // Casts to DbColumn without a check, so a column of another class throws
            // InvalidCastException.
            var dbColumn = (DbColumn)column;
            // Columns already in a primary or unique key are accepted whatever their type.
            if (dbColumn.IsPrimary || dbColumn.IsUnique)
                return true;

            var columnType = (PgSqlColumnType)column.DataType;
            // The type must not be a blob, xml or json type, must have a PostgreSQL model and must
            // not be a user data type; if any of these fails the method falls through and returns
            // false.
            if (!columnType.IsBlob && !columnType.IsXml && !columnType.IsJson && columnType.PgModel != null
                && columnType.PgModel.Type != DbObjectType.UserDataType)
            {
                // An unknown name (-1) is rejected; a known one is accepted unless its category is
                // 4, the code given to point, line, lseg, path, polygon, box, circle, geometry and
                // geography. So an integer column passes this test and a polygon column does not.
                var index = GetTypeIndex(columnType.PgModel);
                if (index < 0)
                    return false;

                return PRIMITIVE_TYPES[index] != 4;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Turns the static constructor's literal names into positions. The scan is linear over the
        /// list with ordinal, case-sensitive ==, and a missing name throws ArgumentException;
        /// unlike the model overload it never returns -1.
        /// </summary>
        static int GetTypeIndex(string name)
        {
            for (var i = 0; i < AllTypeNames.Count; i++)
            {
                if (AllTypeNames[i] == name)
                    return i;
            }
            throw new ArgumentException(string.Format("The list of type names does not contain '{0}' type.", name));
        }

        /// <summary>
        /// Maps a type model to a matrix position, returning -1 when its name is not listed. Order
        /// matters: IsEnum is tested first, so an enum goes to the enum position even if it is also
        /// a user data type, and every other composite or user data type goes to the composite
        /// position, so all such types share one row and column.
        /// </summary>
        static int GetTypeIndex(PgSqlDataTypeModel model)
        {
            int index;
            if (model.IsEnum)
            {
                index = AllTypeNames.IndexOf(@"enum");
            }
            else if (model.IsComposite || model.Type == DbObjectType.UserDataType)
            {
                index = AllTypeNames.IndexOf(@"composite");
            }
            else
            {
                // Serial columns keep their integer type name; IsSerial redirects smallint,
                // integer and bigint, compared without regard to case, to the serial names. The
                // rows then differ, for example integer to bit carries A and B while serial to bit
                // carries only A.
                if (model.IsSerial)
                {
                    if (string.Equals(model.Name, @"smallint", StringComparison.OrdinalIgnoreCase))
                    {
                        index = AllTypeNames.IndexOf(@"smallserial");
                    }
                    else if (string.Equals(model.Name, @"integer", StringComparison.OrdinalIgnoreCase))
                    {
                        index = AllTypeNames.IndexOf(@"serial");
                    }
                    else if (string.Equals(model.Name, @"bigint", StringComparison.OrdinalIgnoreCase))
                    {
                        index = AllTypeNames.IndexOf(@"bigserial");
                    }
                    else
                    {
                        // A serial model with any other name falls back to a plain lookup of that
                        // name.
                        index = AllTypeNames.IndexOf(model.Name);
                    }
                }
                else
                {
                    // List.IndexOf is case-sensitive, so the name must match the list exactly; a
                    // miss returns -1, which IsTypesCompatible turns into Incompatible and
                    // IsColumnValidForKey into false.
                    index = AllTypeNames.IndexOf(model.Name);
                }
            }

            return index;
        }

        /// <summary>
        /// Adds one entry, preceded by Environment.NewLine through AppendLine when the builder
        /// already holds text, so the result never starts or ends with a line break.
        /// </summary>
        static void AddWarning(StringBuilder builder, string warning)
        {
            if (builder.Length > 0)
                builder.AppendLine();

            builder.Append(warning);
        }

        #region Private methods

        /// <summary>
        /// Numeric categories for the size checks: 0 for the integer types and oid, 1 for the float
        /// types, 5 for money and 10 for numeric. The serial code 14 is not included, so serial
        /// sources and targets skip the numeric branches.
        /// </summary>
        static bool IsNumericPrimitive(int prim)
        {
            return prim == 0 || prim == 1 || prim == 10 || prim == 5 ;
        }

        /// <summary>
        /// String categories: 6 for the character types, text, tsvector, tsquery, xml, json, jsonb,
        /// pg_lsn, xid, cid and tid, and 13 for bit and bit varying. Bit strings count as strings
        /// here, and the string-to-numeric branch tests 13 separately to apply its Length-times-8
        /// rule.
        /// </summary>
        static bool IsStringPrimitive(int prim)
        {
            return prim == 6 || prim == 13;
        }

        #endregion
    }
}

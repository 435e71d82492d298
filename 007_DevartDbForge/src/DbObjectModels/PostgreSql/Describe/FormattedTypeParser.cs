/*
 * Splits a formatted PostgreSQL type string into its name, up to two size numbers and an array
 * marker, and maps single-letter type and category codes to enums. A regex built once in the
 * static constructor does the splitting. Parse copies its groups into a new ServerDataTypeInfo,
 * joining a name that appears both before and after the parentheses. All members are static, and
 * the private constructor keeps the class from being instantiated.
 */
using System;
using System.Text.RegularExpressions;

namespace Devart.DbForge.DbObjectModels.PostgreSql.Describe
{
    /// <summary>
    /// Represents a formatted type parser.
    /// </summary>
    public class FormattedTypeParser
    {
        /// <summary>
        /// typeName takes text up to the first '(' or '['; an optional "(digits non-digits digits)"
        /// fills firstDigit and secondDigit; typeName2 takes further text outside brackets; and
        /// "[]" marks an array.
        /// </summary>
        private static readonly Regex typeRegex;

        static FormattedTypeParser()
        {
            typeRegex = new Regex(@"(?<typeName>[^\(\[]+)(\((?<firstDigit>\d+)\D*(?<secondDigit>\d*)\))*(?<typeName2>[^\(\[]+)*(?<isArray>\[\])*");
        }

        private FormattedTypeParser()
        {

        }

        /// <summary>
        /// Parses a formatted string type.
        /// </summary>
        /// <param name="formattedType">A formatted type.</param>
        /// <returns>Type details information.</returns>
        public static ServerDataTypeInfo Parse(string formattedType)
        {
            // For "numeric(10,2)" this gives name "numeric", digits "10" and "2". "character
            // varying(255)[]" gives "character varying", "255", an empty second digit and IsArray
            // true. "timestamp(3) without time zone" gives the full name "timestamp without time
            // zone".
            Match match = typeRegex.Match(formattedType);
            // The match is not anchored, so it fails only when no character outside '(' and '['
            // exists, for example on an empty string.
            if (!match.Success)
                throw new ApplicationException("Can't parse the type of data: " + formattedType);

            ServerDataTypeInfo type = new ServerDataTypeInfo();
            string typeName = match.Groups["typeName"].Value.Trim();
            string typeName2 = match.Groups["typeName2"].Value.Trim();
            // Both parts are trimmed before joining, so the leading space of " without time zone"
            // does not double the separator.
            type.FullName.Add(String.IsNullOrEmpty(typeName2) ? typeName : String.Format("{0} {1}", typeName, typeName2));
            type.FirstDigit = match.Groups["firstDigit"].Value;
            type.SecondDigit = match.Groups["secondDigit"].Value;
            // Success is true if "[]" matched at least once.
            type.IsArray = match.Groups["isArray"].Success;
            return type;
        }

        /// <summary>
        /// Parses server data type.
        /// </summary>
        /// <param name="type">Type of data.</param>
        /// <returns>Server category type.</returns>
        public static ServerDataTypeTypes ParseType(char type)
        {
            // Lowercase codes only; an uppercase letter or any other character gives Unknown.
            switch (type)
            {
                case 'b':
                    return ServerDataTypeTypes.Base;
                case 'c':
                    return ServerDataTypeTypes.Composite;
                case 'd':
                    return ServerDataTypeTypes.Domain;
                case 'e':
                    return ServerDataTypeTypes.Enum;
                case 'p':
                    return ServerDataTypeTypes.Pseudo;
                case 'r':
                    return ServerDataTypeTypes.Range;
                default:
                    return ServerDataTypeTypes.Unknown;
            }
        }

        /// <summary>
        /// Parses server data type to detect type category.
        /// </summary>
        /// <param name="category">Category of data.</param>
        /// <returns>Server category type.</returns>
        public static ServerDataTypeCategories ParseCategory(char category)
        {
            // Uppercase codes only, in contrast to ParseType; unlisted letters give Unknown.
            switch (category)
            {
                case 'A':
                    return ServerDataTypeCategories.Array;
                case 'B':
                    return ServerDataTypeCategories.Boolean;
                case 'C':
                    return ServerDataTypeCategories.Composite;
                case 'D':
                    return ServerDataTypeCategories.DateTime;
                case 'E':
                    return ServerDataTypeCategories.Enum;
                case 'G':
                    return ServerDataTypeCategories.Geometric;
                case 'I':
                    return ServerDataTypeCategories.NetworkAddress;
                case 'N':
                    return ServerDataTypeCategories.Numeric;
                case 'P':
                    return ServerDataTypeCategories.PseudoTypes;
                case 'R':
                    return ServerDataTypeCategories.Range;
                case 'S':
                    return ServerDataTypeCategories.String;
                case 'T':
                    return ServerDataTypeCategories.Timespan;
                case 'U':
                    return ServerDataTypeCategories.UserDefined;
                case 'V':
                    return ServerDataTypeCategories.BitString;
                default:
                    return ServerDataTypeCategories.Unknown;
            }
        }
    }
}

/*
 * Describes a PostgreSQL column data type and classifies it by matching its Name against fixed
 * type names. This gives the category flags and the default length, precision, scale and default
 * literal for that type. Matching is not uniform: IsBlob, IsXml, DefaultLength and
 * DefaultPrecision ignore case, while IsText, IsInteger, IsString, IsDateTime and the switch in
 * DefaultValue are exact. So a Name of TEXT makes IsBlob true but IsText false. A type can also
 * carry a user-defined name and schema, and its text comes from Model when one is set, otherwise
 * from Name.
 */
namespace Devart.DbForge.DbObjects.PostgreSql
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using Devart.DbForge.DbObjectModels;
    using Devart.DbForge.DbObjectModels.PostgreSql;
    using Devart.DbForge.DbObjects;
    using Devart.Shell;

    public class PgSqlColumnType : DbColumnType
    {
        /// <summary>
        /// Resolves the name converter from the PostgreSQL provider's service container, so that
        /// container must be available.
        /// </summary>
        public PgSqlColumnType()
            : this(ServiceManager.GetContainer(Devart.DbForge.Constants.PgSqlProviderId).Resolve<ISchemaObjectNameConverter>())
        {
        }

        public PgSqlColumnType(ISchemaObjectNameConverter nameConverter)
            : base(nameConverter)
        {
        }

        public PgSqlDataTypeModel PgModel
        {
            // Returns null when Model is null and throws when Model is another model type, which
            // is why IsDateTimeOffset checks for null first.
            get { return (PgSqlDataTypeModel)this.Model; }
        }

        public override bool IsBlob
        {
            get
            {
                return string.Equals(this.Name, "text", StringComparison.OrdinalIgnoreCase);
            }
        }

        public override bool IsFloat
        {
            get { return IsFloatType(Name); }
        }

        public override bool IsBinary
        {
            get { return IsBinaryType(Name); }
        }

        public override bool IsInteger
        {
            get
            {
                string typeName = this.Name;

                // Exact, case-sensitive match on only these three names.
                return typeName == "integer"
                    || typeName == "smallint"
                    || typeName == "bigint";
            }
        }

        public override bool IsString
        {
            get
            {
                string typeName = this.Name;

                return typeName == "character"
                    || typeName == "character varying";
            }
        }

        public override bool IsDateTime
        {
            get
            {
                string typeName = this.Name;

                return (string.Equals(typeName, "timestamp without time zone", StringComparison.Ordinal)
                        || string.Equals(typeName, "timestamp with time zone", StringComparison.Ordinal)
                        || string.Equals(typeName, "time without time zone", StringComparison.Ordinal)
                        || string.Equals(typeName, "time with time zone", StringComparison.Ordinal)
                        || string.Equals(typeName, "date", StringComparison.Ordinal));
            }
        }

        public override bool IsDateTimeOffset
        {
            get { return this.Model == null ? false : this.PgModel.IsDateTimeOffset; }
        }

        public override bool IsText
        {
            get
            {
                return string.Equals(this.Name, "text", StringComparison.Ordinal);
            }
        }

        public bool IsXml
        {
            get
            {
                return string.Equals(this.Name, "xml", StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsApproximateNumeric
        {
            get { return Name == "real"; }
        }

        public bool IsExactNumeric
        {
            get { return Name == "numeric"; }
        }

        public bool IsCharacterBased
        {
            get { return IsString || IsText; }
        }

        public bool IsJson
        {
            get { return Name == "json" || Name == "jsonb"; }
        }

        public bool IsInterval
        {
            // Any name beginning with interval counts, so qualified forms such as interval day to
            // second match too; a null Name would throw.
            get { return Name.StartsWith("interval"); }
        }

        public override int DefaultLength
        {
            get
            {
                if (string.Equals(this.Name, "character", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(this.Name, "bit", StringComparison.OrdinalIgnoreCase))
                {
                    return 1;
                }

                return base.DefaultLength;
            }
        }

        public override int? DefaultPrecision
        {
            get
            {
                // Here interval is matched exactly, so interval day to second falls through to the
                // base value, unlike in IsInterval.
                if (Name.Equals("time without time zone", StringComparison.OrdinalIgnoreCase)
                    || Name.Equals("time with time zone", StringComparison.OrdinalIgnoreCase)
                    || Name.Equals("timestamp without time zone", StringComparison.OrdinalIgnoreCase)
                    || Name.Equals("timestamp with time zone", StringComparison.OrdinalIgnoreCase)
                    || Name.Equals("interval", StringComparison.OrdinalIgnoreCase)
                )
                    return 0;

                // numeric returns a fixed precision instead of the base default.
                if (string.Equals(Name, "numeric", StringComparison.OrdinalIgnoreCase))
                {
                    return 147455;
                }

                return base.DefaultPrecision;
            }
        }

        public override int? DefaultScale
        {
            // Scale defaults to 0 for every type, numeric included.
            get { return 0; }
        }

        public string UserDefinedName { get; internal set; }

        public string SchemaName { get; internal set; }

        public bool IsArray { get; internal set; }

        public override string DefaultValue
        {
            get
            {
                // Numeric type names get the literal 0 as default text. Every other name,
                // including a differently cased one such as BIGINT, gets an empty string.
                switch (Name)
                {
                    case "bigint":
                    case "integer":
                    case "smallint":
                    case "numeric":
                    case "real":
                    case "double precision":
                        return "0";
                    default:
                        return string.Empty;
                }
            }
        }

        public static bool IsFloatType(string typeName)
        {
            return typeName == "real" || typeName == "double precision";
        }

        public static bool IsBinaryType(string typeName)
        {
            return typeName == "bytea";
        }

        /// <summary>
        /// Creates a type with only Name set and no Model, so casting integer gives a type whose
        /// IsInteger is true and whose ToString returns integer.
        /// </summary>
        public static explicit operator PgSqlColumnType(string columnType)
        {
            return new PgSqlColumnType(ServiceManager.GetContainer(Devart.DbForge.Constants.PgSqlProviderId).Resolve<ISchemaObjectNameConverter>()) { Name = columnType };
        }

        public override void InitializeFromReference(IDbObjectReference reference)
        {
            base.InitializeFromReference(reference);
            // A reference that resolves to no object and is not a system data type is treated as
            // user-defined. Its schema is the second-to-last part of the full name: parts db,
            // sales, money_t give SchemaName sales. A single-part name leaves SchemaName unset.
            if (reference.Object == null && !DbObjectType.SystemDataTypes.Contains(reference.Type))
            {
                this.UserDefinedName = base.Name;
                if (reference.GetFullName().Count > 1)
                    this.SchemaName = reference.GetFullName()[reference.GetFullName().Count - 2];
            }
        }

        public override string[] GetNames()
        {
            throw new NotSupportedException();
        }

        public override string GetTypeString(IServerInformation serverInfo)
        {
            return this.GetTypeString(serverInfo, null);
        }

        /// <summary>
        /// The options argument is not consulted, so the text is the same as ToString.
        /// </summary>
        public string GetTypeString(IServerInformation serverInfo, IOptionGroup options)
        {
            return this.ToString();
        }

        public override object Clone()
        {
            // The clone is built with the same name converter and is given the same Model before
            // CopyTo runs.
            PgSqlColumnType type = new PgSqlColumnType(this.nameConverter);
            type.Model = this.Model;
            this.CopyTo(type);
            return type;
        }

        public override string ToString()
        {
            // Model text wins when a model is attached; otherwise the raw Name is returned, which
            // may be null.
            return this.Model == null ? this.Name : this.Model.ToString();
        }

        /// <summary>
        /// The chained constructor sets the name converter before ReadXml fills the state.
        /// </summary>
        public PgSqlColumnType(XmlReader reader, ISchemaObjectNameConverter nameConverter)
            : this(nameConverter)
        {
            this.ReadXml(reader);
        }
    }
}

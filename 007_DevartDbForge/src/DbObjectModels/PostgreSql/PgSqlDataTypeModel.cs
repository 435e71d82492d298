using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql
{
    /// <summary>
    /// Data type model: a system or user type, or a column's use of a type with its parameters.
    /// </summary>
    public class PgSqlDataTypeModel : DataTypeModel
    {
        public PgSqlDataTypeModel(ObjectModelName modelName, DbObjectType type, ILocation location)
            : base(modelName, type, location)
        {
        }

        public PgSqlDataTypeModel(DbObjectType type, ILocation location)
            : base(type, location)
        {
        }

        [SnapshotSerializable]
        public int Dimension { get; set; }

        [SnapshotSerializable]
        public bool IsSerial { get; set; }

        [SnapshotSerializable]
        public bool IsSystemType { get; set; }

        [SnapshotSerializable]
        public bool IsComposite { get; set; }

        [SnapshotSerializable]
        public bool IsEnum { get; set; }

        /// <summary>
        /// A type whose values carry a time zone offset.
        /// </summary>
        public bool IsDateTimeOffset
        {
            get { return Name == PgSqlDataTypeHelper.TimestampWithTimeZone || Name == PgSqlDataTypeHelper.TimeWithTimeZone; }
        }

        /// <summary>
        /// The underlying type of a domain; null for other types.
        /// </summary>
        public IDataTypeModel BaseType { get; set; }

        /// <summary>
        /// The SQL type: the name with its length, or precision and scale, the serial name of a serial
        /// column, user types by name, and "[]" per array dimension.
        /// </summary>
        public override string ToString()
        {
            string text = Type == DbObjectType.UserDataType ? ModelName.ValidName : Name;
            switch (Name)
            {
                case PgSqlDataTypeHelper.SmallInt:
                    text = IsSerial ? PgSqlDataTypeHelper.SmallSerial : text;
                    break;
                case PgSqlDataTypeHelper.Int:
                    text = IsSerial ? PgSqlDataTypeHelper.Serial : text;
                    break;
                case PgSqlDataTypeHelper.BigInt:
                    text = IsSerial ? PgSqlDataTypeHelper.BigSerial : text;
                    break;
                case PgSqlDataTypeHelper.Character:
                case PgSqlDataTypeHelper.VarChar:
                case PgSqlDataTypeHelper.BitString:
                case PgSqlDataTypeHelper.VarBitString:
                    if (Length != null)
                        text += "(" + Length + ")";
                    break;
                case PgSqlDataTypeHelper.Numeric:
                    // 0x23FFF marks a numeric without declared precision.
                    if (Precision != null && Precision != 0x23FFF)
                        text += "(" + Precision + (Scale != null ? "," + Scale : "") + ")";
                    break;
                case PgSqlDataTypeHelper.Timestamp:
                case PgSqlDataTypeHelper.TimestampWithTimeZone:
                case PgSqlDataTypeHelper.Time:
                case PgSqlDataTypeHelper.TimeWithTimeZone:
                    if (Precision != null)
                        text = text.Insert(text.IndexOf(' '), "(" + Precision + ")");
                    break;
                default:
                    if (Precision != null && Name.StartsWith(PgSqlDataTypeHelper.Interval, System.StringComparison.Ordinal))
                        text += "(" + Precision + ")";
                    break;
            }
            for (int i = 0; i < (IsArray ? System.Math.Max(Dimension, 1) : 0); i++)
                text += "[]";
            return text;
        }
    }
}

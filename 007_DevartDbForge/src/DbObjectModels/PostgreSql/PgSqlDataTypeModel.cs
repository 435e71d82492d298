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
    }
}

namespace Devart.DbForge.DbObjectModels.PostgreSql
{
    public enum PgSqlArrayType
    {
        /// <summary>
        /// Values are server array-type identifiers and must match those numbers exactly; entries
        /// are not in numeric order.
        /// </summary>
        Xml = 143,
        Line = 629,
        Network = 651,
        Circle = 719,
        Money = 791,
        Boolean = 1000,
        ByteA = 1001,
        Char = 1002,
        Name = 1003,
        BigInt = 1016,
        SmallInt = 1005,
        Int = 1007,
        Text = 1009,
        Character = 1014,
        CharacterVarying = 1015,
        Point = 1017,
        LineSegment = 1018,
        Path = 1019,
        Box = 1020,
        Real = 1021,
        Double = 1022,
        Polygon = 1027,
        Aclitem = 1034,
        MacAddress = 1040,
        Inet = 1041,
        Timestamp = 1115,
        Date = 1182,
        Time = 1183,
        TimestampWithTimeZone = 1185,
        Interval = 1187,
        Numeric = 1231,
        TimeWithTimeZone = 1270,
        Bit = 1561,
        BitVarying = 1563,
        Uuid = 2951
    }

    /// <summary>
    /// Specifies the rule's event type.
    /// </summary>
    public enum RuleEventType
    {
        /// <summary>
        /// Specifies a select event type.
        /// </summary>
        Select = 0,
        /// <summary>
        /// Specifies an insert event type.
        /// </summary>
        Insert = 1,
        /// <summary>
        /// Specifies an update event type.
        /// </summary>
        Update = 2,
        /// <summary>
        /// Specifies a delete event type.
        /// </summary>
        Delete = 3,
    }

    /// <summary>
    /// Specifies a trigger fire mode.
    /// </summary>
    public enum TriggerFireMode
    {
        /// <summary>
        /// Trigger fires in the origin mode.
        /// </summary>
        OriginMode = 0,
        /// <summary>
        /// Trigger is disabled.
        /// </summary>
        Disabled = 1,
        /// <summary>
        /// Trigger fires in the replica mode.
        /// </summary>
        ReplicaMode = 2,
        /// <summary>
        /// Trigger always fires.
        /// </summary>
        Always = 3,
        Origin = OriginMode,
        Replica = ReplicaMode
    }
}

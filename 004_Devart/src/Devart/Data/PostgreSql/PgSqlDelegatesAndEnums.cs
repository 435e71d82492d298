/*
 * Declares the public callback signatures and enums of the PostgreSQL provider. The delegates are
 * event handlers for alerts, notifications, dependency errors, authentication prompts, loader
 * errors and row updates. The enums cover dump objects, large object open modes, loader format,
 * data types, protocol version, message severity, and SSH and SSL settings.
 */
using System;
namespace Devart.Data.PostgreSql
{
    public delegate void OnChangeEventHandler(object sender, PgSqlTableChangeEventArgs e);
    public delegate void PgSqlAlerterAlertEventHandler(object sender, PgSqlAlerterAlertEventArgs e);
    public delegate void PgSqlAlerterErrorEventHandler(object sender, PgSqlAlerterErrorEventArgs e);
    public delegate void PgSqlAlerterStoppedEventHandler(object sender, PgSqlAlerterStoppedEventArgs e);
    public delegate void PgSqlAuthenticationPromptHandler(object sender, PgSqlAuthenticationPromptEventArgs e);
    public delegate void PgSqlDependencyErrorEventHandler(object sender, PgSqlDependencyErrorEventArgs e);
    [FlagsAttribute]
    public enum PgSqlDumpObjects
    {
        None = 0,
        Aggregates = 0x1,
        Domains = 0x2,
        Indexes = 0x4,
        Languages = 0x8,
        Schemas = 0x10,
        Sequences = 0x20,
        StoredProcs = 0x40,
        Tables = 0x80,
        Triggers = 0x100,
        Types = 0x200,
        Views = 0x400,
        Users = 0x800,
        Constraints = 0x1000,
        /// <summary>
        /// Thirteen single-bit object kinds run from 0x1 to 0x1000, and All = 0x1FFF sets every one
        /// of them.
        /// </summary>
        All = 0x1FFF
    }
    public delegate void PgSqlErrorEventHandler(object sender, PgSqlErrorEventArgs e);
    public delegate void PgSqlInfoMessageEventHandler(object sender, PgSqlInfoMessageEventArgs e);
    [FlagsAttribute]
    public enum PgSqlLargeObjectOpenMode
    {
        /// <summary>
        /// Write | Read gives 0x60000 for opening in both modes; neither member is 0, so
        /// default(PgSqlLargeObjectOpenMode) has no name.
        /// </summary>
        Write = 0x20000,
        Read = 0x40000,
    }
    public delegate void PgSqlLoaderErrorEventHandler(object sender, PgSqlLoaderErrorEventArgs e);
    public enum PgSqlLoaderMode
    {
        Binary = 1,
        Text = 2,
    }
    public delegate void PgSqlNotificationEventHandler(object sender, PgSqlNotificationEventArgs e);
    public delegate void PgSqlRowUpdatedEventHandler(object sender, PgSqlRowUpdatedEventArgs e);
    public delegate void PgSqlRowUpdatingEventHandler(object sender, PgSqlRowUpdatingEventArgs e);
    /// <summary>
    /// Several names share a value, such as CIdr and Cidr at 650 or IntRange and Int4Range at 3904.
    /// Enum.ToString on such a value may return either name, so compare values rather than names.
    /// </summary>
    public enum PgSqlType
    {
        BigInt = 20,
        Bit = 1560,
        Boolean = 16,
        Box = 603,
        ByteA = 17,
        Char = 1042,
        Circle = 718,
        Date = 1082,
        Double = 701,
        Int = 23,
        Interval = 1186,
        Line = 628,
        LSeg = 601,
        Money = 790,
        Numeric = 1700,
        Path = 602,
        Point = 600,
        Polygon = 604,
        Real = 700,
        SmallInt = 21,
        Text = 25,
        Time = 1083,
        TimeStamp = 1114,
        TimeStampTZ = 1184,
        TimeTZ = 1266,
        VarBit = 1562,
        VarChar = 1043,
        Uuid = 2950,
        /// <summary>
        /// Row, Array and LargeObject use the small numbers 1 to 3, which no other member here
        /// uses.
        /// </summary>
        Row = 1,
        Array = 2,
        LargeObject = 3,
        Xml = 142,
        IntRange = 3904,
        BigIntRange = 3926,
        NumericRange = 3906,
        TimeStampRange = 3908,
        TimeStampTZRange = 3910,
        DateRange = 3912,
        CIdr = 650,
        Inet = 869,
        MacAddr = 829,
        Json = 114,
        JsonB = 3802,
        MacAddr8 = 774,
        Oid = 26,
        Cidr = 650,
        Int4Range = 3904,
        Int8Range = 3926,
        NumRange = 3906,
        TsRange = 3908,
        TsTzRange = 3910,
    }
    public enum ProtocolVersion
    {
        /// <summary>
        /// Undefined is 65535 rather than 0, so default(ProtocolVersion) is not a named member.
        /// </summary>
        Undefined = 65535,
        Ver20 = 1,
        Ver30 = 2,
    }
    public enum Severity
    {
        /// <summary>
        /// Fatal is 0, so an uninitialized Severity reads as Fatal.
        /// </summary>
        Fatal = 0,
        Error = 1,
        Panic = 2,
        Warning = 3,
        Notice = 4,
        Debug = 5,
        Info = 6,
        Log = 7,
        Unknown = 8,
    }
    public enum SshAuthenticationType
    {
        PublicKey = 0,
        Password = 1,
        KeyboardInteractive = 2,
    }
    /// <summary>
    /// The handler receives the shared SshHostKeyConfirmationEventArgs, whose Confirmation setter
    /// lets it change the decision.
    /// </summary>
    public delegate void SshHostKeyConfirmationHandler(object sender, Devart.Common.SshHostKeyConfirmationEventArgs e);
    public enum SslMode
    {
        /// <summary>
        /// Allow is 0 and is therefore default(SslMode).
        /// </summary>
        Allow = 0,
        Disable = 1,
        Prefer = 2,
        Require = 3,
    }
    public enum TransactionErrorBehavior
    {
        None = 0,
        RollbackTransaction = 1,
    }
}

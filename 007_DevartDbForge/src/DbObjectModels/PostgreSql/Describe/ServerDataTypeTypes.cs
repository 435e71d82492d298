namespace Devart.DbForge.DbObjectModels.PostgreSql.Describe
{
    /// <summary>
    /// Represents a collection of server data type types.
    /// </summary>
    public enum ServerDataTypeTypes
    {
        /// <summary>
        /// Unknown type.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Base type.
        /// </summary>
        Base = 1,
        /// <summary>
        /// Composite type.
        /// </summary>
        Composite = 2,
        /// <summary>
        /// Domain type.
        /// </summary>
        Domain = 3,
        /// <summary>
        /// Enum type.
        /// </summary>
        Enum = 4,
        /// <summary>
        /// Pseudo type.
        /// </summary>
        Pseudo = 5,
        /// <summary>
        /// Range type.
        /// </summary>
        Range = 6,
        Enumerated = Enum,
        Undefined = Unknown
    }
}

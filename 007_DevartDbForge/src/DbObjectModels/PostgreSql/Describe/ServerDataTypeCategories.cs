namespace Devart.DbForge.DbObjectModels.PostgreSql.Describe
{
    /// <summary>
    /// Represents a collection of server data type categories.
    /// </summary>
    public enum ServerDataTypeCategories
    {
        /// <summary>
        /// Unknown type category.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Array type category.
        /// </summary>
        Array = 1,
        /// <summary>
        /// Boolean type category.
        /// </summary>
        Boolean = 2,
        /// <summary>
        /// Composite type category.
        /// </summary>
        Composite = 3,
        /// <summary>
        /// DateTime type category.
        /// </summary>
        DateTime = 4,
        /// <summary>
        /// Enum type category.
        /// </summary>
        Enum = 5,
        /// <summary>
        /// Geometric type category.
        /// </summary>
        Geometric = 6,
        /// <summary>
        /// Network address type category.
        /// </summary>
        NetworkAddress = 7,
        /// <summary>
        /// Numeric type category.
        /// </summary>
        Numeric = 8,
        /// <summary>
        /// Pseudo type category.
        /// </summary>
        PseudoTypes = 9,
        /// <summary>
        /// Range type category.
        /// </summary>
        Range = 10,
        /// <summary>
        /// String type category.
        /// </summary>
        String = 11,
        /// <summary>
        /// Timespan type category.
        /// </summary>
        Timespan = 12,
        /// <summary>
        /// User defined type category.
        /// </summary>
        UserDefined = 13,
        /// <summary>
        /// BitString type category.
        /// </summary>
        BitString = 14
    }
}

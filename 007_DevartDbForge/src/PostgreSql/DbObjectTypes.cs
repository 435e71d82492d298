namespace Devart.DbForge.PostgreSql
{
    /// <summary>
    /// Specifies how PostgreSQL types will be described.
    /// </summary>
    public enum DbObjectTypes
    {
        /// <summary>
        /// All types will be described.
        /// </summary>
        All = 0,
        /// <summary>
        /// Only system types will be described.
        /// </summary>
        OnlySystem = 1,
        /// <summary>
        /// Only non-system types will be described.
        /// </summary>
        NoSystem = 2
    }
}

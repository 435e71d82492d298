namespace Devart.DbForge.DbObjectModels.PostgreSql
{
    /// <summary>
    /// Represents a PostgreSQL data type category.
    /// </summary>
    public sealed class PgSqlDataTypeCategory : DataTypeCategory
    {
        /// <summary>
        /// Represents a PostGIS category.
        /// </summary>
        public const string PostGis = "PostGIS";

        /// <summary>
        /// Represents a character types category.
        /// </summary>
        public const string CharacterTypes = "CharacterTypes";

        /// <summary>
        /// Specifies a special character types category name.
        /// </summary>
        public const string SpecialCharacterTypes = "SpecialCharacterTypes";

        /// <summary>
        /// Specifies a bit string category name.
        /// </summary>
        public const string BitString = "BitString";
    }
}

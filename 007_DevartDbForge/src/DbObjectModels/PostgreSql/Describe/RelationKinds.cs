using System;

namespace Devart.DbForge.DbObjectModels.PostgreSql.Describe
{
    /// <summary>
    /// Holds information about relations existing in database.
    /// </summary>
    public static class RelationKinds
    {
        /// <summary>
        /// Specifies an ordinary table.
        /// </summary>
        public const char OrdinaryTable = 'r';
        /// <summary>
        /// Specifies an index.
        /// </summary>
        public const char Index = 'i';
        /// <summary>
        /// Specifies a sequence.
        /// </summary>
        public const char Sequence = 'S';
        /// <summary>
        /// Specifies a view.
        /// </summary>
        public const char View = 'v';
        /// <summary>
        /// Specifies a materialized view.
        /// </summary>
        public const char MaterializedView = 'm';
        /// <summary>
        /// Specifies a composite type.
        /// </summary>
        public const char CompositeType = 'c';
        /// <summary>
        /// Specifies a toast table.
        /// </summary>
        public const char ToastTable = 't';
        /// <summary>
        /// Specifies a foreign table.
        /// </summary>
        public const char ForeignTable = 'f';
    }
}

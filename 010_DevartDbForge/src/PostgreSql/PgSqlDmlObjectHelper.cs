using System.Collections.Generic;
using Devart.DbForge;
using Devart.Data.PostgreSql;

namespace Devart.DbForge.PostgreSql
{
    /// <summary>
    /// Adds no statements before or after data changes and allows every column to be inserted and
    /// updated.
    /// </summary>
    internal class PgSqlDmlObjectHelper : IDmlObjectHelper
    {
        /// <summary>
        /// This field is never assigned here, so GetPostDmlStatements returns null, not an empty
        /// list; callers must handle null.
        /// </summary>
        private IList<string> postDmlStatements;

        #region IDmlObjectHelper Members

        /// <summary>
        /// Gets a value indicating whether pre data modification statements actually modified session irreversibly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pre data modification statements actually modified session irreversibly; otherwise, <c>false</c>.
        /// </value>
        public bool PreDmlModifiesSessionIrreversibly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the pre data modification statements.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="usedColumns">The used columns.</param>
        /// <returns>Pre data modification statements.</returns>
        public IList<string> GetPreDmlStatements(IDbTable table, IList<int> usedColumns)
        {
            // A new empty list is returned on each call, so callers may change it.
            return new List<string>();
        }

        /// <summary>
        /// Gets the post data modification statements.
        /// </summary>
        /// <returns>Post data modification statements.</returns>
        public IList<string> GetPostDmlStatements()
        {
            return this.postDmlStatements;
        }

        /// <summary>
        /// Determines whether the specified column can be inserted into.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>
        ///   <c>true</c> if column can be inserted into; otherwise, <c>false</c>.
        /// </returns>
        public bool CanInsertInto(IDbColumn column)
        {
            return true;
        }

        /// <summary>
        /// Determines whether specified column can be updated.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>
        ///   <c>true</c> if column can be updated; otherwise, <c>false</c>.
        /// </returns>
        public bool CanUpdateColumn(IDbColumn column)
        {
            return true;
        }

        #endregion
    }
}

using System;

namespace Devart.DbForge.DbObjectModels.Describe
{
    /// <summary>
    /// A delegate, which read metadata from ADataReader.
    /// </summary>
    /// <param name="reader">An interface to IDataReader.</param>
    /// <param name="serverInformation">An information about the server.</param>
    public delegate void ReadMetaDataDelegate(System.Data.IDataReader reader, IServerInformation serverInformation);

    /// <summary>
    /// Represents a describe objects query.
    /// </summary>
    public class DescribeObjectsQuery
    {
        private string text;
        /// <summary>
        /// Called once for every row the query returns, with the reader positioned on that row.
        /// </summary>
        private ReadMetaDataDelegate readMetaDataMethod;
        private string description;

        /// <summary>
        /// Uses an empty description, so progress for this query is shown with a blank label.
        /// </summary>
        public DescribeObjectsQuery(string text, ReadMetaDataDelegate readMetaDataMethod)
            : this(text, readMetaDataMethod, String.Empty)
        { }

        public DescribeObjectsQuery(string text, ReadMetaDataDelegate readMetaDataMethod, string description)
        {
            this.text = text;
            this.readMetaDataMethod = readMetaDataMethod;
            // Each query's description becomes the progress label while that query's rows are
            // read.
            this.Description = description;
        }

        /// <summary>
        /// Specifies a description.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
            private set
            {
                description = value;
            }
        }

        /// <summary>
        /// Specifies a text.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
        }

        /// <summary>
        /// Specifies a method to read metadata.
        /// </summary>
        public ReadMetaDataDelegate ReadMetaDataMethod
        {
            get { return readMetaDataMethod; }
        }
    }

    /// <summary>
    /// A delegate, which return describe objects queries.
    /// </summary>
    /// <returns>List of selected queries.</returns>
    public delegate System.Collections.Generic.IList<DescribeObjectsQuery> GetQueriesDelagate(IServerInformation serverInformation);
}

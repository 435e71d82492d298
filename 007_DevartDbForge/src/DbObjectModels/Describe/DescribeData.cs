using System;
using System.Collections.Generic;
using Devart.Shell.Common;

namespace Devart.DbForge.DbObjectModels.Describe
{
    /// <summary>
    /// Contains information about describing structure names and elements.
    /// </summary>
    public class DescribeData
    {
        /// <summary>
        /// Holds one root model per object type, for example the database model that DatabaseName
        /// reads.
        /// </summary>
        private Dictionary<BitSet, IDbObjectModel> rootObjects;
        private GetQueriesDelagate getQueriesMethod;

        public DescribeData(GetQueriesDelagate getQueriesMethod)
        {
            this.Objects = new List<IDbObjectModel>();
            this.rootObjects = new Dictionary<BitSet, IDbObjectModel>();
            this.getQueriesMethod = getQueriesMethod;
        }

        /// <summary>
        /// Specifies a method to get queries.
        /// </summary>
        public GetQueriesDelagate GetQueriesMethod
        {
            get
            {
                return getQueriesMethod;
            }
        }

        /// <summary>
        /// Specifies a collection of object models.
        /// </summary>
        public List<IDbObjectModel> Objects
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears the object.
        /// </summary>
        public void Clear()
        {
            // After Clear both collections are null, so any later GetRootObject or SetRootObject
            // call throws.
            this.rootObjects = null;
            this.Objects = null;
        }

        /// <summary>
        /// Gets a root object.
        /// </summary>
        /// <param name="type">Type of the object.</param>
        /// <returns>Object.</returns>
        public IDbObjectModel GetRootObject(BitSet type)
        {
            IDbObjectModel result = null;
            // A type with no root gives null rather than an exception.
            rootObjects.TryGetValue(type, out result);
            return result;
        }

        /// <summary>
        /// Sets a root object for a type.
        /// </summary>
        /// <param name="type">Type of the object.</param>
        /// <param name="root">Object to set as root.</param>
        public void SetRootObject(BitSet type, IDbObjectModel root)
        {
            // Setting a root for a type that already has one replaces it.
            rootObjects[type] = root;
        }
    }
}

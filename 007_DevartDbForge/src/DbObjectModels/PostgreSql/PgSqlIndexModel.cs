using System.Collections.Generic;
using System.Linq;
using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql
{
    /// <summary>
    /// Index model; its columns are references by attribute number until the binder resolves them.
    /// </summary>
    public class PgSqlIndexModel : IndexModel
    {
        public PgSqlIndexModel(ObjectModelName modelName, ILocation location)
            : base(modelName, location)
        {
        }

        [SnapshotSerializable]
        public bool IsPrimary { get; set; }

        /// <summary>
        /// The CREATE INDEX statement read from the server.
        /// </summary>
        [SnapshotSerializable]
        public string DefinitionText { get; set; }

        /// <summary>
        /// Keys and constraints that the index backs.
        /// </summary>
        public IList<IDbObjectModel> RelatedKeys
        {
            get
            {
                return Dependencies.Where(d => d.Type == DbObjectType.UniqueKey || d.Type == DbObjectType.ForeignKey
                    || d.Type == DbObjectType.ExclusionConstraint || d.Type == DbObjectType.CheckConstraint).ToList();
            }
        }
    }
}

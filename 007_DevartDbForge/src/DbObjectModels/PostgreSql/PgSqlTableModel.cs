using System.Collections.Generic;

namespace Devart.DbForge.DbObjectModels.PostgreSql
{
    /// <summary>
    /// Represents PostgreSQL table model.
    /// </summary>
    public class PgSqlTableModel : TableModel
    {
        /// <summary>
        /// Creates a table model with no rules or owner set; both are filled in later through the
        /// dependency and reference collections.
        /// </summary>
        public PgSqlTableModel(ObjectModelName modelName, ILocation location)
            : base(modelName, location)
        {
        }

        /// <summary>
        /// Collection of Table rules.
        /// </summary>
        public IList<IDbObjectModel> Rules
        {
            // Rules are not stored on the table itself but looked up among its dependencies of the
            // rule type.
            get { return GetDependencies(DbObjectType.Rule); }
        }

        /// <summary>
        /// Specifies a table owner.
        /// </summary>
        public IDbObjectReference OwnerObject
        {
            get
            {
                // Owner is kept in the shared references map under the "ObjectOwner" key, the same
                // key the view model uses.
                return references["ObjectOwner"];
            }
            set
            {
                references["ObjectOwner"] = value;
            }
        }
    }
}

namespace Devart.DbForge.DbObjectModels.PostgreSql
{
    /// <summary>
    /// Represents PostgreSQL view model.
    /// </summary>
    public class PgSqlViewModel : ViewModel
    {
        /// <summary>
        /// Creates a view model with no owner set; the owner is assigned later through OwnerObject.
        /// </summary>
        public PgSqlViewModel(ObjectModelName modelName, ILocation location)
            : base(modelName, location)
        {
        }

        /// <summary>
        /// Specifies a view owner.
        /// </summary>
        public IDbObjectReference OwnerObject
        {
            get
            {
                // Same "ObjectOwner" key as the table model, so owner handling works the same for
                // both.
                return references["ObjectOwner"];
            }
            set
            {
                references["ObjectOwner"] = value;
            }
        }
    }
}

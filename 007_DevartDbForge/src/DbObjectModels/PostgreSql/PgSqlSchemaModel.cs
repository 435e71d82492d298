/*
 * Models a PostgreSQL schema as a root object of type Schema, with no members of its own.
 */
using Devart.DbForge.DbObjectModels.Extensions;
using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
    public class PgSqlSchemaModel : RootObjectModel {
        public PgSqlSchemaModel(ObjectModelName modelName, ILocation location) : base(modelName, DbObjectType.Schema, location) { }
    }
}

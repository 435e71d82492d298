/*
 * Registers PostgreSQL model classes and helpers in the IoC container as the implementations of
 * the shared model, helper and mapper interfaces.
 */
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Extensions;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.Shell;

namespace Devart.DbForge.PostgreSql {
    [IocRegistration]
    public class PgSqlModelIocRegistration : IIocModuleRegistration {
		public void Register(IIocContainerBuilder builder) {
			builder.Register<PgSqlTableModel, ITableModel>();
			builder.Register<PgSqlColumnModel, IColumnModel>();
			builder.Register<PgSqlIndexModel, IIndexModel>();
			builder.Register<PgSqlDataTypeModel, IDataTypeModel>();

			// Registers the general DbObjectUIDGenerator, not the static
			// PgSqlDbObjectUIDGenerator.
			builder.Register<DbObjectUIDGenerator, IDbObjectUIDGenerator>();
			// Only the data type helper goes through RegisterSingletone; every other entry here
			// uses Register.
			builder.RegisterSingletone<PgSqlDataTypeHelper, IDataTypeHelper>();
			builder.Register<Devart.DbForge.DbObjectModels.PostgreSql.Describe.PgSqlServerObjectsDescriber, Devart.DbForge.Repository.IObjectMapper>();
		}
	}
}

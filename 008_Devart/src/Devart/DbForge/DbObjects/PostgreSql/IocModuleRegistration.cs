/*
 * Registers PgSqlTypesCompatibility against TypesCompatibility and PgDbObjectTransformer against
 * IDbObjectTransformer as singletons on the container builder passed to Register.
 */
namespace Devart.DbForge.DbObjects.PostgreSql
{
    using Devart.DbForge.DbObjectModels;
    using Devart.DbForge.Interfaces;
    using Devart.DbForge.PostgreSql;
    using Devart.Shell;

    [IocRegistration]
    public class IocModuleRegistration : IIocModuleRegistration
    {
        public void Register(IIocContainerBuilder builder)
        {
            builder.RegisterSingletone<PgSqlTypesCompatibility, TypesCompatibility>();
            builder.RegisterSingletone<PgDbObjectTransformer, IDbObjectTransformer>();
        }
    }
}

/*
 * Registers the PostgreSQL binder with the IoC container builder as the IDbObjectBinder service,
 * and DefaultServerExecutor as the ServerExecutor service.
 */
using Devart.Shell;
using Devart.DbForge.Repository.Describe;
using DefaultExecutors;

namespace Devart.DbForge.Repository.PostgreSql
{
  [IocRegistration]
  public class IocModuleRegistration : IIocModuleRegistration
  {
    public void Register(IIocContainerBuilder builder)
    {
      // DbObjectBinder
      builder.Register<PgSqlObjectBinder, IDbObjectBinder>();

      // ServerExecutor for Repository Server
      builder.Register<DefaultServerExecutor, ServerExecutor>();
    }
  }
}

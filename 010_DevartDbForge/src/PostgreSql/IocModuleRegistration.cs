/*
 * Registers the PostgreSQL provider's services, presenters and controls with the IoC container
 * builder, each implementation under the type it is resolved by. Some go through
 * RegisterSingletone and the rest through Register. The command-line helper is added only when the
 * host reports its feature as available.
 */
using Devart.Shell;
using Devart.DbForge;
using Devart.Data.PostgreSql;
using Devart.DbForge.Controls;
using Devart.DbForge.UI.Interfaces;
using Devart.DbForge.UI.Presenters;

namespace Devart.DbForge.PostgreSql
{
  [IocRegistration]
  public class IocModuleRegistration : IIocModuleRegistration
  {
    #region IModuleRegistration Members

    public void Register(IIocContainerBuilder builder)
    {
      builder.RegisterSingletone<PgSqlDatabaseProvider, IDatabaseProvider>();
      builder.RegisterSingletone<PgSqlProviderObjectFactory, IDatabaseProviderObjectFactory>();
      builder.Register<PgSqlExecutor, ISqlExecutor>();
      builder.Register<PgSqlDataConnectionSupport, IDataConnectionSupport>();
      builder.Register<PgSqlTypesMap, IProviderTypesMap>();
      //general
      builder.Register<DestinationPresenter, IDestinationPresenter>();
      builder.Register<DatabaseComboBoxPresenter, IDatabaseComboBoxPresenter>();
      builder.Register<DatabaseDestinationPresenter, IDatabaseDestinationPresenter>();
      // Registered under its own concrete type, so callers resolve ConnectionsGridControl directly
      // rather than through an interface.
      builder.Register<ConnectionsGridControl, ConnectionsGridControl>();
      builder.RegisterSingletone<PgSqlCategoryProvider, ICategoryProvider>();
      // The parameter grid defined in PgSqlCommandParametersEditor serves as the
      // IParametersControl for this provider.
      builder.Register<PgSqlCommandParametersEditor, IParametersControl>();
      builder.RegisterSingletone<PgSqlWizardFactory, IWizardFactory>();
      // Without the "DataComparerCommandLine" feature, no ConnectableCommandLineHelper is
      // registered by this module.
      if (ServiceManager.Features.IsAvailable("DataComparerCommandLine"))
      {
        builder.Register<PgSqlServerConnectableCommandLineHelper, ConnectableCommandLineHelper>();
      }
    }

    #endregion
  }
}

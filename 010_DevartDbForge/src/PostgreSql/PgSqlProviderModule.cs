/*
 * Plugs the PostgreSQL provider into the shell as a module. The base DatabaseProviderModule is
 * given the provider id at construction. The protected overrides give it the language service,
 * module, provider and editor factory ids, and create the provider's document factory, SQL monitor
 * and error handler. IsCommandAllowed rejects a few commands by name before deferring to the base
 * rules.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Devart.Data.PostgreSql;
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Data;
namespace Devart.DbForge.PostgreSql
{
    /// <summary>
    /// Both attributes carry the same GUID string, and the module attribute also ties the module to
    /// the DataComparer feature.
    /// </summary>
    [ModuleAttribute("EB7F6353-C333-4356-A7CE-EAEB92D870D6", false, Feature = "DataComparer")]
    [System.Runtime.InteropServices.Guid("EB7F6353-C333-4356-A7CE-EAEB92D870D6")]
    public class PgSqlProviderModule : DatabaseProviderModule
    {
        #region Constructor

        /// <summary>
        /// The id passed to the base is the same one ProviderId returns.
        /// </summary>
        public PgSqlProviderModule()
            : base(Constants.PgSqlProviderId)
        {
        }

        #endregion

        #region Base Member Overrides

        protected override Guid LanguageServiceId
        {
            get { return Constants.LanguageServiceIdPgSql; }
        }

        protected override Guid ModuleId
        {
            get { return Modules.PgSqlProviderGuid; }
        }

        protected override Guid ProviderId
        {
            get { return Constants.PgSqlProviderId; }
        }

        protected override Guid EditorFactoryId
        {
            get { return Constants.PgSqlDocumentFactoryGuid; }
        }

        public override void InitializeCommands()
        {
            ICommands commands = ServiceManager.Commands;
            ICommandBars commandBars = ServiceManager.CommandBars;

            base.InitializeCommands();
        }

        protected override IDocumentFactory CreateEditorFactory()
        {
            return new PgSqlDocumentFactory();
        }

        protected override IDbMonitor CreateSqlMonitor()
        {
            return new PgSqlMonitor();
        }

        protected override bool IsCommandAllowed(string commandName, string commandGroup)
        {
            // Matches case-insensitively, so both "NewObjectTable" and "newobjecttable" are
            // rejected here.
            if (commandName.StartsWith("NewObject", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (commandName.Equals("NewProject", StringComparison.OrdinalIgnoreCase)
                || commandName.Equals("BlankProject", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Unlike the checks above, this one uses the default culture-sensitive, case-sensitive
            // comparison, so "generateddl" is not caught here and goes on to the base rules.
            if (commandName.StartsWith("GenerateDDL"))
            {
                return false;
            }

            return base.IsCommandAllowed(commandName, commandGroup);
        }

        protected override void RegisterCommandHandlers()
        {
            base.RegisterCommandHandlers();
        }

        protected override void RegisterHelpKeywords()
        {
            // The base method is not called, so keywords come only from
            // PgSqlHelpKeywordRegistrator.
            PgSqlHelpKeywordRegistrator.Register();
        }

        protected override ProviderErrorHandler CreateErrorHandler()
        {
            return new PgSqlProviderErrorHandler(this);
        }

        #endregion
    }
}

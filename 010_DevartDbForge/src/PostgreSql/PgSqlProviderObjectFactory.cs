/*
 * Builds PostgreSQL-specific service objects on request by name. Each known object type string
 * produces its instance through the base Instantiate helper with a delegate, and any other name
 * falls through to the base factory.
 */
using System;
using Devart.Data.PostgreSql;
using Devart.Shell;
using Devart.DbForge;
namespace Devart.DbForge.PostgreSql
{
    [System.Runtime.InteropServices.Guid("77A9B459-6F15-4675-8E18-CDD88F58E376")]
    public class PgSqlProviderObjectFactory : DatabaseProviderObjectFactory
    {

        public PgSqlProviderObjectFactory()
            : base()
        {
        }

        public override string Name
        {
            get { return "PostgreSql"; }
        }

        public override Guid ObjectEditorFactoryId
        {
            get { return Guid.Empty; }
        }

        public override Guid EditorFactoryId
        {
            get { return Constants.PgSqlDocumentFactoryGuid; }
        }

        public override Guid LanguageServiceId
        {
            get { return Constants.LanguageServiceIdPgSql; }
        }

        /// <summary>
        /// Resolved once, when the factory is constructed, from the container registered under the
        /// PostgreSQL provider id; only the language service is taken from it, and only at the
        /// moment it is requested.
        /// </summary>
        IIocContainer mContainer = ServiceManager.GetContainer(Constants.PgSqlProviderId);

        public override object CreateObject(string objectType)
        {
            // C# string switches compare with ordinal, case-sensitive equality, so
            // "connectionstring" is not matched here and goes to the base factory.
            switch (objectType)
            {
                case "ConnectionString":
                    return Instantiate(delegate { return new PgSqlConnectionStringBuilder(); });
                case "DataConnectionSupport":
                    return Instantiate(delegate { return new PgSqlDataConnectionSupport(); });
                case "LanguageService":
                    return Instantiate(delegate { return mContainer.ResolveDbLanguage(); });
                case "ServerInformation":
                    return Instantiate(delegate { return new PgSqlServerInformation(); });
                case "DataConnectionEditor":
                    return Instantiate(delegate { return new PgSqlDataConnectionEditor(); });
                case "DataConnectionPromptDialog":
                    return Instantiate(delegate { return new PgSqlConnectForm(); });
            }
            return base.CreateObject(objectType);
        }
    }
}

/*
 * Supplies the PostgreSQL wizard factory; it only hands its IoC container to the base
 * WizardFactory and adds nothing of its own.
 */
using System.Data.Common;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.DbForge;
using Devart.DbForge.Wizards;
using Devart.DbForge.Utils;
namespace Devart.DbForge.PostgreSql
{
    internal class PgSqlWizardFactory : WizardFactory
    {
        public PgSqlWizardFactory(IIocContainer container)
            : base(container)
        {
        }
    }
}

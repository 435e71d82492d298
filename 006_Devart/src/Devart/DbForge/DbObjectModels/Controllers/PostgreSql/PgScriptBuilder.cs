/*
 * Registers the PostgreSQL script builder, DML generator, action, DDL and snapshot services with
 * the IoC container, and defines the PostgreSQL script builder. The builder wraps output in BEGIN,
 * COMMIT and ROLLBACK statements and sets a flag that tracks whether a transaction is open. It
 * keeps the ';' separator as state, which ProcessCustomStatement empties for the length of each
 * call and then restores.
 */
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.Data.PostgreSql;
using Devart.Shell;
using Devart.Shell.Common.Utils;

namespace Devart.DbForge.DbObjectModels.Controllers.PostgreSql
{
    [IocRegistration]
    public class IocModuleRegistration : IIocModuleRegistration
    {
        public void Register(IIocContainerBuilder builder)
        {
            // Registered under the name "ScriptBuilder", unlike the other services here.
            builder.Register<PgSqlScriptBuilder, IScriptBuilder>("ScriptBuilder");
            builder.Register<PgSqlDmlGenerator, IDmlGenerator>();
            builder.Register<DmlParameters, DmlParameters>();
            builder.Register<PgSqlActionComposer, IActionProvider>();
            builder.Register<PgSqlDdlProvider, IDdlProvider>();
            builder.Register<Snapshot.PostgreSql.PgSnapshotObjectSerializer, Snapshot.ISnapshotObjectSerializer>();
            builder.Register<SnapshotReaders.SnapshotInfoReader, Snapshot.ISnapshotObjectReader>();
            builder.Register<PgSqlDmlGeneratorHelper, IDmlGeneratorHelper>();
        }
    }
    
    public class PgSqlScriptBuilder : ScriptBuilder
    {
        private readonly string StartTransactionStmt = "BEGIN;";
        private readonly string CommitStmt = "COMMIT;";
        private readonly string RollbackStmt = "ROLLBACK;";
        
        /// <summary>
        /// Returned by SeparatorString, and empty only while ProcessCustomStatement is running.
        /// </summary>
        private string separatorString = ";";

        public PgSqlScriptBuilder(IIocContainer container) : base(container)
        {
        }

        protected override string SeparatorString
        {
            get{ return separatorString; }
        }
        
        public override void StartTransaction()
        {
            ProcessCustomStatement(StartTransactionStmt);
            // When comments are excluded and no record has been processed yet, a new line follows
            // BEGIN to separate it from later statements.
            if (OptionExcludeComments && RecordsProcessed == 0)
            {
                BuildNewLine();
            }

            inTransaction = true;
        }

        public override void Commit()
        {
            // A new line goes before COMMIT only after at least one record has been written.
            if (RecordsProcessed > 0)
            {
                BuildNewLine();
            }

            ProcessCustomStatement(CommitStmt);
            base.Commit();
            inTransaction = false;
        }

        public override void Rollback()
        {
            ProcessCustomStatement(RollbackStmt);
            base.Rollback();

            inTransaction = false;
        }

        public override void ProcessDdlStatement(string statement)
        {
            // Calls the base method directly and skips the override below, so DDL statements are
            // processed while the ';' separator is in effect.
            base.ProcessCustomStatement(statement);
        }

        public override void ProcessCustomStatement(string statement, int providerSpecificOptions = 0)
        {
            // The transaction statements already end in ';', so the separator is empty while they
            // are processed.
            separatorString = string.Empty;
			try
            {
				base.ProcessCustomStatement(statement);
			}
            finally
            {
				// Runs in finally, so the separator is restored even when the base call throws.
				separatorString = ";";
			}
        }
    }
} 

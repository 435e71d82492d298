/*
 * Produces PostgreSQL DDL that switches all triggers on a table on or off. Only the
 * EnableTableTriggers and DisableTableTriggers actions are handled, and any other action type
 * raises ArgumentException.
 */
using System;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge;
using Devart.Shell;

namespace TableDdl
{
	class TableDdlProvider : IDdlProvider
	{
		#region IDdlProvider Members

		public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation serverInfo)
		{
			PgSqlTableModel pgSqlTable = action.Model as PgSqlTableModel;

			switch (action.Type)
			{
				case ActionType.EnableTableTriggers:
					return ScriptModelEnable(pgSqlTable);

				case ActionType.DisableTableTriggers:
					return ScriptModelDisable(pgSqlTable);

				default:
					throw new ArgumentException(string.Format("Action type: {0} is not supported for {1}", action.Type, action.Model.Type));
			}
		}

		#endregion

		private string ScriptModelEnable(PgSqlTableModel model)
		{
			// The literal ALL is passed as the trigger name, so the statement covers every trigger
			// on the table, for example "ALTER TABLE T", a newline, then "  ENABLE TRIGGER ALL".
			return string.Format("ALTER TABLE {0}\r\n  ENABLE TRIGGER {1}", model.ModelName.ValidFullName, "ALL");
		}

		private string ScriptModelDisable(PgSqlTableModel model)
		{
			// This mirrors ScriptModelEnable, with DISABLE in place of ENABLE.
			return string.Format("ALTER TABLE {0}\r\n  DISABLE TRIGGER {1}", model.ModelName.ValidFullName, "ALL");
		}
	}
}

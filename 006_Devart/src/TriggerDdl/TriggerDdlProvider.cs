/*
 * Produces PostgreSQL DDL for a trigger script action, handling Create, Drop, EnableTrigger and
 * DisableTrigger. Creation emits the stored definition unchanged. The other three build their
 * statements from the trigger's bare name and the Target table's full name. Unlike the constraint
 * providers, the table is found through Target, not through Parent.
 */
using System;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge;
using Devart.Shell;

namespace TriggerDdl
{
	class TriggerDdlProvider : IDdlProvider
	{
		#region IDdlProvider Members

		public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation serverInfo)
		{
			PgSqlTriggerModel trigger = action.Model as PgSqlTriggerModel;

			switch (action.Type)
			{
				case ActionType.Create:
					return ScriptModelCreateAs(trigger, options, serverInfo);

				case ActionType.Drop:
					return ScriptModelDrop(trigger, options, serverInfo);

                case ActionType.EnableTrigger:
					return ScriptModelEnable(trigger, options, serverInfo);

                case ActionType.DisableTrigger:
					return ScriptModelDisable(trigger, options, serverInfo);					

				default:
					throw new ArgumentException(string.Format("Action type: {0} is not supported for {1}", action.Type, action.Model.Type));
			}
		}

		#endregion

		private string ScriptModelCreateAs(PgSqlTriggerModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			// The stored definition is returned without a wrapper or any trimming, unlike the rule
			// provider.
			return model.DefinitionText; 
		}

		private string ScriptModelDrop(PgSqlTriggerModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			// DROP TRIGGER needs the ON clause because the trigger name alone is scoped only
			// within its table, so the bare name is paired with the table's full name.
			return string.Format("DROP TRIGGER {0} ON {1}", model.ModelName.ValidName, model.Target.Object.ModelName.ValidFullName);
		}

        /// <summary>
        /// Enable and disable go through ALTER TABLE on the target table, naming the trigger by its
        /// bare name.
        /// </summary>
        private string ScriptModelEnable(PgSqlTriggerModel model, IOptionGroup options, IServerInformation serverInfo)
        {
            // Target.Object must be a DbObjectModel, or this cast throws InvalidCastException.
            DbObjectModel table = (DbObjectModel)model.Target.Object;
            // For trigger t on table T, this gives "ALTER TABLE T", a newline, then "  ENABLE
            // TRIGGER t".
            return string.Format("ALTER TABLE {0}\r\n  ENABLE TRIGGER {1}", table.ModelName.ValidFullName, model.ModelName.ValidName);
        }

        private string ScriptModelDisable(PgSqlTriggerModel model, IOptionGroup options, IServerInformation serverInfo)
        {
            DbObjectModel table = (DbObjectModel)model.Target.Object;
            // This matches ScriptModelEnable except for the DISABLE keyword.
            return string.Format("ALTER TABLE {0}\r\n  DISABLE TRIGGER {1}", table.ModelName.ValidFullName, model.ModelName.ValidName);
        }
	}
}

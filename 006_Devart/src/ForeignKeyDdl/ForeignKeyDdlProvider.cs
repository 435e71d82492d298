/*
 * Produces the PostgreSQL DDL text for a foreign key script action. Create and Drop each build an
 * ALTER TABLE statement on the table that the key's Parent reference points to. Any other action
 * type raises ArgumentException naming the action and the model type.
 */
using System;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge;
using Devart.Shell;

namespace ForeignKeyDdl
{
	class ForeignKeyDdlProvider : IDdlProvider
	{
		#region IDdlProvider Members

		public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation serverInfo)
		{
			PgSqlForeignKeyModel foreignKey = action.Model as PgSqlForeignKeyModel;

			switch (action.Type)
			{
				case ActionType.Create:
					return ScriptModelCreateAs(foreignKey, options, serverInfo);

				case ActionType.Drop:
					return ScriptModelDrop(foreignKey, options, serverInfo);

				default:
					throw new ArgumentException(string.Format("Action type: {0} is not supported for {1}", action.Type, action.Model.Type));
			}
		}

		#endregion

		private string ScriptModelCreateAs(PgSqlForeignKeyModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			// Parent.Object must be a DbObjectModel, the owning table, or this cast throws.
			DbObjectModel table = (DbObjectModel)model.Parent.Object;				
			// The stored definition follows ADD verbatim, so definition D on table T gives "ALTER
			// TABLE T", a newline, then "   ADD D".
			return string.Format("ALTER TABLE {0}\r\n   ADD {1}", table.ModelName.ValidFullName, model.DefinitionText);
		}

		private string ScriptModelDrop(PgSqlForeignKeyModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			DbObjectModel table = (DbObjectModel)model.Parent.Object;				
			// The key is dropped by its unqualified ValidName, since the table name already scopes
			// it.
			return string.Format("ALTER TABLE {0}\r\n  DROP CONSTRAINT {1}", table.ModelName.ValidFullName, model.ModelName.ValidName);
		}
	}
}

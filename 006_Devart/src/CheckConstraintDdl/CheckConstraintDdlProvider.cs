/*
 * Produces the PostgreSQL DDL text for a check-constraint script action. GenerateDdl sends Create
 * and Drop to two builders, and each builds an ALTER TABLE statement on the table that the
 * constraint's Parent reference points to. Any other action type raises ArgumentException naming
 * both the action and the model type.
 */
using System;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge;
using Devart.Shell;

namespace CheckConstraintDdl
{
	class CheckConstraintDdlProvider : IDdlProvider
	{
		#region IDdlProvider Members

		public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation serverInfo)
		{
			PgSqlCheckConstraintModel checkConstraint = action.Model as PgSqlCheckConstraintModel;

			switch (action.Type)
			{
				case ActionType.Create:
					return ScriptModelCreateAs(checkConstraint, options, serverInfo);

				case ActionType.Drop:
					return ScriptModelDrop(checkConstraint, options, serverInfo);					

				default:
					throw new ArgumentException(string.Format("Action type: {0} is not supported for {1}", action.Type, action.Model.Type));
			}
		}

		#endregion

		private string ScriptModelCreateAs(PgSqlCheckConstraintModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			DbObjectModel table = (DbObjectModel)model.Parent.Object;
			// The stored definition goes in verbatim after ADD, so definition D on a table with
			// full name T gives "ALTER TABLE T", a line break, then "   ADD D".
			return string.Format("ALTER TABLE {0}\r\n   ADD {1}", table.ModelName.ValidFullName, model.DefinitionText);
		}

		private string ScriptModelDrop(PgSqlCheckConstraintModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			DbObjectModel table = (DbObjectModel)model.Parent.Object;
			// The constraint is named by ValidName, without qualification, because the ALTER TABLE
			// clause already fixes the table.
			return string.Format("ALTER TABLE {0}\r\n  DROP CONSTRAINT {1}", table.ModelName.ValidFullName, model.ModelName.ValidName);
		}
	}
}

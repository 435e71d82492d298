/*
 * Produces PostgreSQL DDL for an index script action, handling only Create and Drop. Creation
 * emits the model's stored definition as it is. Dropping builds DROP INDEX on the index's full
 * name.
 */
using System;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge;
using Devart.Shell;

namespace IndexDdl
{
	class IndexDdlProvider : IDdlProvider
	{
		#region IDdlProvider Members

		public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation serverInfo)
		{
			PgSqlIndexModel index = action.Model as PgSqlIndexModel;

			switch (action.Type)
			{
				case ActionType.Create:
					return ScriptModelCreateAs(index, options, serverInfo);

				case ActionType.Drop:
					return ScriptModelDrop(index, options, serverInfo);

				default:
					throw new ArgumentException(string.Format("Action type: {0} is not supported for {1}", action.Type, action.Model.Type));
			}
		}

		#endregion

		private string ScriptModelCreateAs(PgSqlIndexModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			// No ALTER TABLE wrapper is added, because the stored definition is emitted as a
			// statement of its own.
			return model.DefinitionText;
		}

		private string ScriptModelDrop(PgSqlIndexModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			// Uses ValidFullName, unlike the constraint providers, because DROP INDEX has no table
			// clause to scope the name.
			return string.Format("DROP INDEX {0}", model.ModelName.ValidFullName);		
		}
	}
}

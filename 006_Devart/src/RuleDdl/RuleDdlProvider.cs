/*
 * Produces PostgreSQL DDL for a rule script action, handling only Create and Drop. Creation emits
 * the stored definition without its trailing semicolons. Dropping names the rule and qualifies it
 * by its Target table.
 */
using System;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge;
using Devart.Shell;

namespace RuleDdl
{
	class RuleDdlProvider : IDdlProvider
	{
		#region IDdlProvider Members

		public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation serverInfo)
		{
			PgSqlRuleModel rule = action.Model as PgSqlRuleModel;

			switch (action.Type)
			{
				case ActionType.Create:
					return ScriptModelCreateAs(rule, options, serverInfo);

				case ActionType.Drop:
					return ScriptModelDrop(rule, options, serverInfo);

				default:
					throw new ArgumentException(string.Format("Action type: {0} is not supported for {1}", action.Type, action.Model.Type));
			}
		}

		#endregion

		private string ScriptModelCreateAs(PgSqlRuleModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			// Only a definition ending exactly in ";" is changed. Text ending in "; " with a
			// trailing space is returned as it is.
			if (!model.DefinitionText.EndsWith(";"))
			{
				return (model.DefinitionText);
			}
			// TrimEnd strips every trailing semicolon, so "...;;" becomes "...".
			return (model.DefinitionText.TrimEnd(';'));
		}

		private string ScriptModelDrop(PgSqlRuleModel model, IOptionGroup options, IServerInformation serverInfo)
		{	
			// The rule takes its bare name and the target table its full name, because the rule is
			// scoped by ON.
			return string.Format("DROP RULE {0} ON {1}", model.ModelName.ValidName, model.Target.Object.ModelName.ValidFullName);
		}
	}
}

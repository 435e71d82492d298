/*
 * Turns requests to enable or disable PostgreSQL rules, triggers, check constraints, unique keys,
 * indexes and foreign keys into DDL strings. Enabling an object generates its create actions and
 * disabling generates its drop actions; the exceptions are non-view triggers, which use dedicated
 * enable and disable actions. Each action is rendered to SQL by the DDL provider resolved from the
 * container. Results are grouped per table. The backup and transaction hooks all produce empty
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.Shell;

namespace Devart.DbForge.Compare.PostgreSql
{
	using System;

	public class PgSqlDatabaseSynchronizationHelper : DatabaseSynchronizationHelper
	{
		private readonly IActionProvider _actionProvider;
		private readonly IDdlProvider _ddlProvider;

		#region Constructors
		public PgSqlDatabaseSynchronizationHelper(IIocContainer container)
			: base(container)
		{
			_ddlProvider = container.Resolve<IDdlProvider>();
			_actionProvider = container.Resolve<IActionProvider>();
		}
		#endregion

		#region GenerateCreateBackupPath
		/// <summary>
		/// Returns an empty script, so no backup path statement is produced for PostgreSQL.
		/// </summary>
		public override string GenerateCreateBackupPath(string path, IOptionGroup options, IServerInformation serverInformation)
		{
			return string.Empty;
		}
		#endregion

		#region GenerateBackup
		/// <summary>
		/// Returns an empty script, so no backup statement is produced.
		/// </summary>
		public override string GenerateBackup(string databaseName, string path, IOptionGroup options, IServerInformation serverInformation)
		{
			return string.Empty;
		}
		#endregion

		/// <summary>
		/// The transaction hooks (begin, end, rollback) all return empty text, so no explicit
		/// transaction statements are emitted from here.
		/// </summary>
		public override string BeginCommit()
		{
			return string.Empty;
		}
		public override string EndCommit()
		{
			return string.Empty;
		}
		public override string Rollback()
		{
			return string.Empty;
		}
		#region EnableRules
		/// <summary>
		/// Enables or disables rules of database objects.
		/// </summary>
        /// <param name="processingObjects">Collection of database objects that required enabling or disabling their rules,</param>
		/// <param name="enable">A value of <b>true</b> to enable rules, otherwise <b>false</b>. </param>
		/// <param name="options">An <see cref="IOptionGroup"/> object that specifies the settings of statement generation.</param>
		/// <param name="serverInfo">An <see cref="IServerInformation"/> object that provides information about the target server, such as its version and features.</param>
		/// <returns>A string collection of SQL scripts.</returns>
		public IList<KeyValuePair<IDbTable, IList<string>>> EnableRules(ICollection<IDbTable> processingObjects, bool enable, IOptionGroup options, IServerInformation serverInfo)
		{
			// Stays null when no table has rules, so callers receive null rather than an empty
			// list.
			IList<KeyValuePair<IDbTable, IList<string>>> result = null;
			IList<string> sqlCollection;
			IList<IScriptAction> scriptActions;
			foreach (IDbTable dbObject in processingObjects)
			{
				// Only PostgreSQL table models can carry rules; any other model is skipped.
				PgSqlTableModel table = dbObject.Model as PgSqlTableModel;
				if (table == null) continue;

				// Rule
				if (table.Rules != null && table.Rules.Count > 0)
				{
					if (result == null) result = new List<KeyValuePair<IDbTable, IList<string>>>();
					sqlCollection = new List<string>();
					// The pair holds a reference to the list, so statements added below still
					// appear in the result.
					result.Add(new KeyValuePair<IDbTable, IList<string>>(dbObject, sqlCollection));
					scriptActions = new List<IScriptAction>();

					foreach (IDbObjectModel rule in table.Rules)
					{
						// Each rule is recreated when enabling and dropped when disabling, through
						// GetScriptActions.
						foreach (IScriptAction scriptAction in GetScriptActions(rule, enable, options, serverInfo))
							sqlCollection.Add(_ddlProvider.GenerateDdl(scriptAction, options, serverInfo));
					}
				}
			}
			return result;
		}
		#endregion

		#region EnableDmlTriggers

        /// <summary>
        /// Enables or disables DML Triggers in selected database objects.
        /// </summary>
        /// <param name="processingObjects">Collection of database objects.</param>
        /// <param name="enable">A value of <b>true</b> to enable trigger, otherwise <b>false</b>. </param>
        /// <param name="options">An <see cref="IOptionGroup"/> object that specifies the settings of statement generation.</param>
        /// <returns>Collection of SQL queries.</returns>
		public override IList<KeyValuePair<IDbTable, IList<string>>> EnableDmlTriggers(ICollection<IDbTable> processingObjects, bool enable, IOptionGroup options)
		{
			// Stays null when no table has triggers.
			IList<KeyValuePair<IDbTable, IList<string>>> result = null;
			IList<string> sqlCollection;
			IList<IScriptAction> actions;

			foreach (IDbTable dbObject in processingObjects)
			{
				ITableModel model = dbObject.Model as ITableModel;
				if (model == null || model.Triggers == null || model.Triggers.Count <= 0)
					continue;

				if (result == null)
					result = new List<KeyValuePair<IDbTable, IList<string>>>();

				sqlCollection = new List<string>();
				result.Add(new KeyValuePair<IDbTable, IList<string>>(dbObject, sqlCollection));

				// Every trigger must be a PgSqlTriggerModel, or the casts below throw. Individual
				// trigger actions are used for views, or when enabling while any trigger is
				// disabled, or when disabling while all are disabled. Otherwise one table-wide
				// action is used. For example, enabling triggers [on, off] gives per-trigger
				// actions, and only the "on" trigger is emitted because of the skip below.
				bool isView = model.Type == DbObjectType.View;
				bool isPerTriggerAction = isView || (enable && model.Triggers.Any(t => ((PgSqlTriggerModel)t).Enabled == false)) ||
																				(!enable && model.Triggers.All(t => ((PgSqlTriggerModel)t).Enabled == false));

				actions = new List<IScriptAction>();

				if (isPerTriggerAction)
				{
					foreach (PgSqlTriggerModel trigger in model.Triggers)
					{
						// Disabled triggers get no statement. Disabling a table whose triggers are
						// all off therefore leaves its entry with an empty list.
						if (!trigger.Enabled) continue;

						if (isView)
						{
							// View triggers are dropped or recreated instead of toggled.
							foreach (IScriptAction scriptAction in GetScriptActions(trigger, enable, options, dbObject.ServerInformation))
								actions.Add(scriptAction);
						}
						else
						{
							actions.Add(_actionProvider.GenerateAction(enable ? ActionType.EnableTrigger : ActionType.DisableTrigger, trigger, options, dbObject.ServerInformation));
						}
					}
				}
				else
				{
					// One action covers every trigger on the table.
					actions.Add(_actionProvider.GenerateAction(enable ? ActionType.EnableTableTriggers : ActionType.DisableTableTriggers, model, options,
																														 dbObject.ServerInformation));
				}

				foreach (IScriptAction triggerAction in actions)
				{
					sqlCollection.Add(_ddlProvider.GenerateDdl(triggerAction, options, dbObject.ServerInformation));
				}
			}
			return result;
		}
		#endregion

		#region CheckConstraints
		public override IDictionary<IDbTable, IList<string>> EnableCheckConstraints(ICollection<IDbTable> processingObjects, bool enable, IOptionGroup options)
		{
			// Unlike the rule and trigger methods, this always returns a dictionary, possibly
			// empty.
			IDictionary<IDbTable, IList<string>> result = new Dictionary<IDbTable, IList<string>>();

			foreach (IDbTable dbObject in processingObjects)
			{
				if (dbObject is IDbView) continue;

				// The cast throws if a non-view object's model is not an ITableModel.
				ITableModel model = (ITableModel)dbObject.Model;

				// Constraints
				if (model.Constraints == null || model.Constraints.Count == 0)
					continue;

				IList<string> sqlCollection = new List<string>();
				// The entry is added before filtering, so a table whose constraints include no
				// check constraints gets an empty list.
				result.Add(dbObject, sqlCollection);
				foreach (IDbObjectModel constraint in model.Constraints)
				{
					if (!(constraint is PgSqlCheckConstraintModel)) continue;

					IServerInformation serverInformation = dbObject.ServerInformation;

					foreach (IScriptAction scriptAction in GetScriptActions(constraint, enable, options, serverInformation))
						sqlCollection.Add(_ddlProvider.GenerateDdl(scriptAction, options, serverInformation));
				}
			}
			return result;
		}
		#endregion

		#region Keys
		public override IDictionary<IDbTable, IList<string>> EnableKeys(IDictionary<IDbTable, IList<IDbColumn>> tableKeyColumnsMap, bool enable, IOptionGroup options)
		{
			// One action list is reused and cleared for each table.
			List<IScriptAction> actions = new List<IScriptAction>();
			IDictionary<IDbTable, IList<string>> result = new Dictionary<IDbTable, IList<string>>();
			IList<string> sqlCollection;

			foreach (IDbTable dbObject in tableKeyColumnsMap.Keys)
			{
				if (dbObject is IDbView) continue;

				ITableModel model = (ITableModel)dbObject.Model;
				actions.Clear();

				foreach (IDbObjectModel constraint in model.Constraints)
				{
					PgSqlUniqueKeyModel uniqueKey = constraint as PgSqlUniqueKeyModel;

					if (uniqueKey == null) continue;

					// The unique key's backing index is matched to the table's index object;
					// GetDbIndex throws if it is not in the table.
					IIndexModel uniqueKeyIndex = uniqueKey.TargetIndex.Object as IIndexModel;

					// The key is scripted only when CanDisableKey accepts its index for the
					// table's key columns.
					if (CanDisableKey(GetDbIndex(uniqueKeyIndex, dbObject), tableKeyColumnsMap[dbObject]))
						actions.AddRange(GetScriptActions(uniqueKey, enable, options, dbObject.ServerInformation));
				}

				foreach (PgSqlIndexModel index in model.Indexes)
				{
					// Indexes that back a unique constraint were already handled through the
					// constraint above, so skipping them avoids scripting the same key twice.
					bool hasRelatedUniqueConstraint = index.RelatedKeys.Any(key => key.Type == DbObjectType.UniqueKey);
					if (!hasRelatedUniqueConstraint && CanDisableKey(GetDbIndex(index, dbObject), tableKeyColumnsMap[dbObject]))
						actions.AddRange(GetScriptActions(index, enable, options, dbObject.ServerInformation));
				}

				// Tables without qualifying keys get no entry.
				if (actions.Count > 0)
					result[dbObject] = new List<string>();

				foreach (IScriptAction keyAction in actions)
					result[dbObject].Add(_ddlProvider.GenerateDdl(keyAction, options, dbObject.ServerInformation));
			}
			return result;
		}
		#endregion

		#region FK
		protected override void GetFKText(IList<string> statements, IDbForeignKey foreignKey, bool enabled, IOptionGroup options)
		{
			// Statements are appended to the caller's list rather than returned.
			foreach (IScriptAction action in GetScriptActions(foreignKey.Model, enabled, options, foreignKey.ServerInformation))
				statements.Add(_ddlProvider.GenerateDdl(action, options, foreignKey.ServerInformation));
		}
		#endregion

		/// <exception cref="InvalidOperationException">The indicated index isn't found in the table.</exception>
		private IDbIndex GetDbIndex(IIndexModel indexModel, IDbTable table)
		{
			// Matches by model reference, scanning the table's indexes in order.
			for (int i = 0; i < table.Indexes.Count; i++)
			{
				if (table.Indexes[i].Model == indexModel)
					return table.Indexes[i] as IDbIndex;
			}
			throw new InvalidOperationException(string.Format("The {0} index not found in {1} table.", indexModel.FullName, table.FullName));
		}

		/// <summary>
		/// Enable maps to create actions and disable maps to drop actions, which every caller in
		/// this class relies on.
		/// </summary>
		private IList<IScriptAction> GetScriptActions(IDbObjectModel model, bool enable, IOptionGroup options, IServerInformation serverInformation)
		{
			if (enable)
				return _actionProvider.GenerateCreateActions(model, options, serverInformation);

			return _actionProvider.GenerateDropActions(model, options, serverInformation);
		}
	}
}

/*
 * Builds the PostgreSQL data-synchronization plan. It counts disableable keys and adds rule enable
 * and disable groups, which the base strategy does not handle. Initialize must run before
 * EnableObjects or DisableObjects, because it creates the support checker they consult. Object
 * types the checker rejects are ignored, and "Rule" is grouped here from the PostgreSQL rules of
 * the given tables.
 */
using System.Collections.Generic;
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.DbForge.Compare.Wizards;
using Devart.DbForge.Compare.Cache;
using Devart.DbForge.Compare.PostgreSql;
using Devart.DbForge.PostgreSql;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge.DbObjectModels.Controllers.PostgreSql;
using Devart.DbForge.DbObjects;
using Devart.DbForge.DbObjects.PostgreSql;
using Devart.Shell;
using Redshift;

namespace PgSqlDataPlanStrategies
{
	internal class PgSqlDataPlanSynchronizationStrategy : DataPlanSynchronizationStrategy
	{
		#region Private Members
		RedshiftSupportChecker _supportChecker;
		#endregion

		#region Constructors
		public PgSqlDataPlanSynchronizationStrategy(IIocContainer container)
			: base(container)
		{ }
		#endregion

		public override void Initialize(IDataSerializer dataSerializer)
		{
			base.Initialize(dataSerializer);
			// The checker receives this strategy; it is created here rather than in the
			// constructor.
			_supportChecker = new RedshiftSupportChecker(this);
		}

		#region GetKeysCount
		public override int GetKeysCount(IDbTable table, IList<IDbColumn> processedColumns)
		{
			int count = 0;
			// Counts each index of the table that CanDisableKey accepts for the processed columns.
			foreach (DbIndex index in table.Indexes)
			{
				if (DatabaseSynchronizationHelper.CanDisableKey(index, processedColumns))
					count++;
			}

			return count;
		}
		#endregion

		#region ProcessKeysProperties
		/// <param name="tableKeyColumnsMap">Dictionaty of all related tables (tables that have FK relation with selected tables) and columns in these tables that participate in the relation.</param>
		/// <param name="enable"><b>true</b> to count enabled objects, <b>false</b> to count disabled objects.</param>
		protected override void ProcessKeysProperties(IDictionary<IDbTable, IList<IDbColumn>> tableKeyColumnsMap, bool enable)
		{
			// Nothing is processed when counting disabled objects.
			if (!enable)
				return;

			foreach (IDbTable table in tableKeyColumnsMap.Keys)
			{
				if (table.Indexes == null)
					continue;

				foreach (DbIndex index in table.Indexes)
					DatabaseSynchronizationHelper.CanDisableKey(index, tableKeyColumnsMap[table]);
			}
		}
		#endregion

		#region EnableObjects
		public override void EnableObjects(string objectType, IDictionary<IDbTable, IList<IDbColumn>> tableKeyColumnsMap)
		{
			// Unsupported object types add nothing to the plan.
			if (_supportChecker.IsObjectTypeSupported(objectType))
			{
				if (objectType == "Rule")
				{
					// Rules are grouped here and never reach the base, which handles every other
					// supported type.
					this.AddRulesGroup(tableKeyColumnsMap.Keys, true);
					return;
				}

				base.EnableObjects(objectType, tableKeyColumnsMap);
			}
		}
		#endregion

		#region DisableObjects
		public override void DisableObjects(string objectType, IDictionary<IDbTable, IList<IDbColumn>> tableKeyColumnsMap)
		{
			if (_supportChecker.IsObjectTypeSupported(objectType))
			{
				if (objectType == "Rule")
				{
					this.AddRulesGroup(tableKeyColumnsMap.Keys, false);
					return;
				}

				base.DisableObjects(objectType, tableKeyColumnsMap);
			}
		}
		#endregion

		#region AddRulesGroup
		private void AddRulesGroup(ICollection<IDbTable> tables, bool enable)
		{
			List<KeyValuePair<IDbTable, int>> objectsCount = null;
			int totalCount = GetRuleObjectsCount(tables, out objectsCount);

			// Passes the disable and enable titles, the total rule count and the per-table counts
			// to the base group builder.
			base.AddGroup(enable, PgSqlCompareSR.ActionPlanDisableRules, PgSqlCompareSR.ActionPlanEnableRules, 2402, totalCount,
										 objectsCount, PgSqlCompareSR.ActionPlanDisableRulesFor, PgSqlCompareSR.ActionPlanEnableRulesFor);
		}
		#endregion

		#region GetRuleObjectsCount
		private int GetRuleObjectsCount(ICollection<IDbTable> tables, out List<KeyValuePair<IDbTable, int>> objectsCount)
		{
			List<KeyValuePair<IDbTable, int>> counts = new List<KeyValuePair<IDbTable, int>>();
			int total = 0;

			foreach (IDbTable table in tables)
			{
				// Tables without a PostgreSQL model are left out; Rules is assumed non-null for
				// the rest.
				PgSqlTableModel model = table.Model as PgSqlTableModel;
				if (model == null) continue;

				int count = model.Rules.Count;
				// Tables without rules get no entry. For example, tables with 2, 0 and 3 rules
				// give a total of 5 and two entries.
				if (count > 0)
				{
					total += count;
					counts.Add(new KeyValuePair<IDbTable, int>(table, count));
				}
			}

			objectsCount = counts;
			return total;
		}
		#endregion
	}
}

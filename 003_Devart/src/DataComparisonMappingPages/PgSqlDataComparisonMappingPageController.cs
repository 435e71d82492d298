/*
 * Tracks PostgreSQL schema mapping changes made through the owner-mapping dialog on the data
 * comparison mapping page, and restarts table mapping after the dialog if a change occurred.
 * Initialize hooks the page's MapOwners event and the comparison's SchemaMapping MappingChanged
 * and Reset events. Dispose unhooks the two schema events. Both schema handlers only set
 * schemaMappingChanged. page_MapOwners reads that flag once the modal dialog closes, calls
 * RestartMapping if it is set, then clears it. RestartMapping detaches the schema handlers around
 * base.StartMapping and reattaches them in finally, so events raised while mapping restarts do not
 * set the flag again.
 */
using System;
using System.Windows.Forms;
using Devart.DbForge.Compare;
using Devart.DbForge.Compare.PostgreSql;
using Devart.DbForge.Compare.Wizards;
using Devart.DbForge.Compare.Wizards.PostgreSql;
using Devart.Shell;

namespace DataComparisonMappingPages
{
	class PgSqlDataComparisonMappingPageController : DataComparisonMappingPageController
	{
		/// <summary>
		/// Set by either schema event. It is cleared only by page_MapOwners, so a change arriving
		/// outside the dialog stays flagged until the next Map Owners run.
		/// </summary>
		private bool schemaMappingChanged;

		public PgSqlDataComparisonMappingPageController(IIocContainer container)
			: base(container)
		{
		}

		public override void Dispose(bool disposing)
		{
			if (disposing)
			{
				PgSqlDataComparison comparison = Comparison as PgSqlDataComparison;

				// A comparison of another type was never subscribed by Initialize, so there is
				// nothing to detach.
				if (comparison != null)
				{
					SetMappingEventSubscription(comparison, false);
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Subscribes to the schema mapping events after base initialization.
		/// </summary>
		public override void Initialize(Devart.DbForge.Wizards.DbForgeWizard wizard, DatabaseComparisonMappingPage page, DataComparison comparison, IMessageService messageService)
		{
			base.Initialize(wizard, page, comparison, messageService);
			((PgSqlDataComparisonMappingPage)page).MapOwners += page_MapOwners;

			PgSqlDataComparison myComparison = comparison as PgSqlDataComparison;

			if (myComparison != null)
			{
				SetMappingEventSubscription(myComparison, true);
			}
		}

		protected virtual void RestartMapping(bool restoreMapping, Devart.DbForge.ResetMapType resetMapType)
		{
			PgSqlDataComparison myComparison = Comparison as PgSqlDataComparison;

			try
			{
				SetMappingEventSubscription(myComparison, false);
				base.StartMapping(restoreMapping, resetMapType);
			}
			finally
			{
				SetMappingEventSubscription(myComparison, true);
			}
		}

		protected override void UpdateToolbar()
		{
			base.UpdateToolbar();

			PgSqlDataComparison comparison = Comparison as PgSqlDataComparison;
			// The Map Owners button is enabled only while the comparison is not running and at
			// least one side has schemas. For example, 0 source and 3 target schemas still enables
			// it.
			Page.EnableToolBarButton(PgSqlDataComparisonMappingPage.CmdMapOwners, !comparison.IsRunning && ((comparison.SchemaMapping.MappingData.SourceSchemas.Count > 0) || (comparison.SchemaMapping.MappingData.TargetSchemas.Count > 0)));
		}

		private void SetMappingEventSubscription(PgSqlDataComparison comparison, bool subscribe)
		{
			if (subscribe)
			{
				// Delegates built from the same instance method compare equal, so the matching -=
				// lines below remove these handlers.
				comparison.SchemaMapping.MappingChanged += new EventHandler<EventArgs>(SchemaMapping_MappingChanged);
				comparison.SchemaMapping.Reset += new EventHandler<EventArgs>(SchemaMapping_Reset);
			}
			else
			{
				comparison.SchemaMapping.MappingChanged -= new EventHandler<EventArgs>(SchemaMapping_MappingChanged);
				comparison.SchemaMapping.Reset -= new EventHandler<EventArgs>(SchemaMapping_Reset);
			}
		}

		private void SchemaMapping_MappingChanged(object sender, EventArgs e)
		{
			schemaMappingChanged = true;
		}

		private void SchemaMapping_Reset(object sender, EventArgs e)
		{
			schemaMappingChanged = true;
		}

		private void page_MapOwners(object sender, EventArgs e)
		{
			PgSqlDataComparison comparison = Comparison as PgSqlDataComparison;
			if (comparison == null)
				return;

			ComparisonWizard.Controller.CompareOperations = CompareOperationType.All;
			MappingOwnersForm form = CreateForm<MappingOwnersForm>();
			form.Initialize(comparison, comparison.SchemaMapping, new DataMappingOwnersControl(Page.SourceToTarget), null);
			form.ShowDialog(Page);

			// The page is repainted after the modal dialog closes, whether or not the mapping
			// changed.
			Page.Invalidate();
			if (schemaMappingChanged)
			{
				RestartMapping(true, Devart.DbForge.ResetMapType.None);
				// The flag is cleared after the restart. The restart runs with the schema handlers
				// detached, so it cannot leave the flag set.
				schemaMappingChanged = false;
			}
		}
	}
}

/*
 * On reload, reruns the save-to-file checkbox handler after base loading, so the handler's effects
 * match the reloaded checkbox state.
 */
using System;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.DbForge.PostgreSql;
using Devart.DbForge.Utils;

namespace Devart.DbForge.Compare.Wizards.PostgreSql
{
	public class PgSqlDataSynchronizationOutputPage : DataSynchronizationOutputPage
	{
		public PgSqlDataSynchronizationOutputPage(IWizard wizard)
			: base(wizard)
		{
		}

		protected override void LoadStateInternal(bool reload)
		{
			base.LoadStateInternal(reload);

			if (reload)
			{
				OnSaveToFileCheckedChanged(null, EventArgs.Empty);
			}
		}
	}
}

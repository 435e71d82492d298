/*
 * Provides the PostgreSQL data synchronization options page. It shows its options in a grid with
 * descriptions, stores them under its own options id and reports that no backup is possible.
 */
using System.Windows.Forms;
using Devart.DbForge.Compare;
using Devart.DbForge.Compare.PostgreSql;
using Devart.DbForge.Compare.Wizards;
using Devart.DbForge.PostgreSql;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Wizards;

namespace DataSynchronizationSettingsPages
{
	internal class PgSqlDataSynchronizationSettingsPage : DataSynchronizationOptionsPage
	{
		public PgSqlDataSynchronizationSettingsPage(IWizard wizard)
			: base(wizard)
		{
			InitializeComponent();

			SuspendLayout();
			// Within one suspended layout pass, the description panel is made 10 pixels taller
			// than its default and the editor is sized to match the page.
			optionsEditControl.DescriptionHeight = optionsEditControl.DescriptionHeight + 10;
			optionsEditControl.Size = Size;
			ResumeLayout(false);
			PerformLayout();
		}

		protected override string OptionsId
		{
			get
			{
				return "PgSqlDataSynchronization";
			}
		}

		private PgSqlDataSynchronizationOptionGroup MyOptions
		{
			get { return (PgSqlDataSynchronizationOptionGroup)DatabaseSynchronizationWizard.Options.SynchronizationOptions; }
		}

		protected override bool ShowDescription
		{
			get { return true; }
		}

		protected override bool ShowInGrid
		{
			get { return true; }
		}

		public override void SaveState()
		{
			base.SaveState();
			// Called only after base.SaveState, so the wizard's ChangeSequence call sees the
			// options just saved.
			DatabaseSynchronizationWizard.ChangeSequence();
		}

		protected override bool CanBackup
		{
			get { return false; }
		}

        void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PgSqlDataSynchronizationSettingsPage
            // 
            this.Size = new System.Drawing.Size(500, 430);
            this.MinimumSize = new System.Drawing.Size(500, 430);
            this.Name = "SqlDataSynchronizationOptionsPage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

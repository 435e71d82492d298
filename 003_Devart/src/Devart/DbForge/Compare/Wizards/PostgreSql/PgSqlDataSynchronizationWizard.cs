/*
 * Runs PostgreSQL data synchronization as a wizard whose output, options, additional scripts and
 * summary pages are registered in that order. Before finishing, IsWizardValid asks the user to
 * confirm when synchronization goes directly to the target, and declining stops the wizard.
 * SaveAsCommandLine builds command line parameters from the current synchronization and options,
 * then opens a modal editor for them.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Devart.DbForge.Wizards;
using Devart.Shell.Wizards;
using Devart.Shell;
using Devart.DbForge.Compare.CommadLineSettingsEditor;
using Devart.DbForge.Compare.ConsoleMode;

using WinForms = System.Windows.Forms;
using Devart.DbForge.Compare.Wizards.PostgreSql;
using Devart.DbForge.Utils;
using Devart.DbForge.PostgreSql;
using DataSynchronizationSettingsPages;

#endregion

namespace Devart.DbForge.Compare.Wizards.PostgreSql
{
    public class PgSqlDataSynchronizationWizard : DatabaseSynchronizationWizard<DataComparisonObject>
	{
		public PgSqlDataSynchronizationWizard(IIocContainer container)
			: base(container)
		{
			Provider = Constants.PgSqlProviderId;
			Name = "DataSynchronizationWizard";
			ValidateLicense();
			ServiceManager.Images.GetImageIndex((int)ShellImages.SynchronizeData);
			// Only the horizontal correction grows, by 30 pixels. For example, (10, 5) becomes
			// (40, 5).
			MinimalSizeCorrection = new Point(MinimalSizeCorrection.X + 30, MinimalSizeCorrection.Y);
		}

		protected override bool AllowSaveToCommandLine
		{
			get { return true; }
		}

		protected override string WizardCaption
		{
			get { return CompareSR.DataSynchronizationWizardCaption; }
		}

		protected override Type OutputPage
		{
			get
			{
				return typeof(PgSqlDataSynchronizationOutputPage);
			}
		}

		protected override Type OptionsPage
		{
			get
			{
				return typeof(PgSqlDataSynchronizationSettingsPage);
			}
		}

		protected override bool IsPageValid(string pageId)
		{
			// When ImmediateExecution is set, every page reports invalid whatever the base says.
			// Otherwise the base decides.
			return !ImmediateExecution && base.IsPageValid(pageId);
		}

		protected override void RegisterPages()
		{
			// OutputPage and OptionsPage are overridable properties, so a subclass returning other
			// page types changes what is registered here.
			RegisterPage(OutputPage, "PageDatabaseSynchronizationOutput", Devart.Shell.GlossaryRes.Output, PgSqlCompareSR.DataSynchronizationOutputPage_Description, DbHelpKeywords.DataSynchronizationOutputPage);
			RegisterPage(OptionsPage, "PageDatabaseSynchronizationOptions", Devart.Shell.GlossaryRes.Options, CompareSR.DataSynchronizationOutputPage_Description, DbHelpKeywords.DataSynchronizationOptionsPage);
			RegisterPage(typeof(DatabaseSynchronizationAddtionalScriptsPage<DataComparisonObject>), "PageDatabaseSynchronizationAdditionalScripts",
							  CompareSR.WizardPageAdditionalScriptsCaption, CompareSR.WizardPageAdditionalScriptsDescription,
							  DbHelpKeywords.DataSynchronizationAdditionalScriptsPage);
			RegisterPage(typeof(DatabaseSynchronizationSummaryPage<DataComparisonObject>), "PageDatabaseSynchronizationSummary",
						CompareSR.DataSynchronizationSummaryPage_Caption, CompareSR.DataSynchronizationSummaryPage_Description,
						DbHelpKeywords.DataSynchronizationSummaryPage);
		}

		protected override bool IsWizardValid()
		{
			DataSynchronizationOptionGroup options = Options.SynchronizationOptions;

			// Only ToDestination needs confirmation. A null option group or any other
			// synchronization type goes straight to the base check.
			if (options != null && options.SynchronizeType == SynchronizeType.ToDestination)
			{
				// The prompt is formatted with the target provider's name using the invariant
				// culture.
				string confirmation = string.Format(CultureInfo.InvariantCulture, CompareSR.DataSynchronizationWizardConfirmation, databaseSynchronization.TargetProvider.Name);

				if (!ServiceManager.Messages.AskQuestion(Window, confirmation))
				{
					return false;
				}
			}

			return base.IsWizardValid();
		}

		public override void SaveAsCommandLine()
		{
			IDataSynchronization exported = Container.Resolve<IDataSynchronization>();
			// The exported synchronization is initialized from the current comparison result,
			// options and both providers, and it takes the same document base name.
			exported.Initialize(databaseSynchronization.ComparisonResult, databaseSynchronization.Options, databaseSynchronization.SourceProvider, databaseSynchronization.TargetProvider);
			exported.DocumentBaseName = databaseSynchronization.DocumentBaseName;
			ComparisonReportFormatHelper reportHelper = Container.Resolve<ComparisonReportFormatHelper>();
			// The helper is initialized for DataSynchronization before it is placed in the
			// parameters.
			reportHelper.Initialize(ComparisonType.DataSynchronization); 
			SynchronizeType syncType = Options.GetValue<SynchronizeType>("SynchronizeType");
			string syncFile = Options.GetValue<string>("SynchronizationFileName");
			// The Default* options and CompFile are filled only when the wizard was opened from a
			// saved document. SyncFile is null for ToDestination and holds SynchronizationFileName
			// for other synchronization types.
			CompareCommandLineParameters parameters = new CompareCommandLineParameters
			{
				ComparisonType = ComparisonType.DataSynchronization,
				Synchronization = exported,
				DefaultComparisonOptions = this.FromSavedDocument ? exported.Options.ComparisonOptions : null,
				DefaultSynchronizationOptions = this.FromSavedDocument ? exported.Options.SynchronizationOptions : null,
				ComparisonOptions = Options.ComparisonOptions,
				SynchronizationOptions = Options.SynchronizationOptions,
				SyncFile = (syncType == SynchronizeType.ToDestination) ? null : syncFile,
				SynchronizeType = syncType,
				CompFile = this.FromSavedDocument ? this.SavedDocumentFilePath: null,
				ReportFormatHelper = reportHelper
			};
			CmdSettingsEditorForm form = new Devart.DbForge.Wizards.CmdSettingsEditorForm(Container, 1831, UISR.DataComparison);
			PgSqlComparisonCmdEditorBuilder builder =
				new PgSqlComparisonCmdEditorBuilder(Container, parameters);
			form.Initialize(builder);
			form.SetHelpKeyword(DbHelpKeywords.DataComparisonCommandLine);
			form.ShowDialog();
        }
    }
}

/*
 * Adapts the data comparison wizard controller to PostgreSQL. It builds a PostgreSQL command line
 * editor builder, and it counts a change to the boolean IgnoreSerialColumns option as a mapping
 * option change, alongside whatever the base controller checks.
 */
using Devart.DbForge.Compare.CommadLineSettingsEditor;
using Devart.DbForge.Compare.Wizards.PostgreSql;
using Devart.DbForge.Compare.Wizards;
using Devart.Shell;

namespace Devart.DbForge.Compare.Wizards.PostgreSql
{
	public class PgSqlDataComparisonWizardController : DataComparisonWizardController
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PgSqlDataComparisonWizardController"/> class.
		/// </summary>
		public PgSqlDataComparisonWizardController(IIocContainer container)
			: base(container)
		{
		}

		protected override ComparisonCmdEditorBuilder CreateCmdEditorBuilder(IIocContainer container, Devart.DbForge.Compare.ConsoleMode.CompareCommandLineParameters parameters)
		{
			return new PgSqlComparisonCmdEditorBuilder(container, parameters);
		}

		protected override bool HasMappingOptionsChanges(DataComparison dataComparison, IOptionGroup options1, IOptionGroup options2)
		{
			// Short-circuit: the IgnoreSerialColumns comparison runs only when the base finds no
			// change.
			return base.HasMappingOptionsChanges(dataComparison, options1, options2)
		    || OptionIsChanged<bool>("IgnoreSerialColumns", options1, options2);
		}
	}
}

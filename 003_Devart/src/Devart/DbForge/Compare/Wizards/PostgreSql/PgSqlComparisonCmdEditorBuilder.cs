using Devart.DbForge.Compare.ConsoleMode;
using Devart.Shell;

namespace Devart.DbForge.Compare.CommadLineSettingsEditor
{
	public class PgSqlComparisonCmdEditorBuilder : ComparisonCmdEditorBuilder
	{
		public PgSqlComparisonCmdEditorBuilder(IIocContainer container, CompareCommandLineParameters parameters)
			: base(container, parameters)
		{
		}
	}
}

/*
 * Generates PostgreSQL compare command lines that keep every option. NeedToAppendOption returns
 * true whatever the comparison type, option name, option group or server information.
 */
#region Using Directives


using Devart.Shell;

using Devart.DbForge.Compare.ConsoleMode;

#endregion

namespace Devart.DbForge.Compare
{
	public class PgSqlServerCompareCommandLineGenerator : CompareCommandLineGenerator
	{
		public PgSqlServerCompareCommandLineGenerator(IIocContainer container, CompareCommandLineParameters parameters) : base(container, parameters) { }

		protected override bool NeedToAppendOption(ComparisonType comparisonType, string option, IOptionGroup options, IServerInformation serverInformation)
		{
			return true;
		}
	}
}

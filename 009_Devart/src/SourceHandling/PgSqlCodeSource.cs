/*
 * Builds the code source for PostgreSQL documents. The constructor clears the DbCommandTarget
 * option. After the base class registers its handlers, it unregisters the FormatDocument,
 * FormatCurrentStatement and FormatSelection command handlers.
 */
using Devart.DbForge;
using Devart.DbForge.LanguageService;
using Devart.DbForge.Repository;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.LanguageService;

namespace SourceHandling {
	internal class PgSqlCodeSource : Source
	{
		public PgSqlCodeSource(ILanguageService languageService) : base(languageService)
		{
			this.Options &= ~SourceOptions.DbCommandTarget;
		}
		protected override void RegisterHandlers(CommandTargetHelper helper)
		{
			base.RegisterHandlers(helper);
			
			{
				helper.UnregisterCommandHandlers("FormatDocument", "TextEditor");
				helper.UnregisterCommandHandlers("FormatCurrentStatement", "Language");
				helper.UnregisterCommandHandlers("FormatSelection", "Language");
			}
		}
	}
}

/*
 * A language-service source with outlining turned off, which unregisters the document,
 * current-statement and selection formatting command handlers after the base registration.
 */
using Devart.DbForge.LanguageService;
using Devart.Shell.Common;
using Devart.Shell.LanguageService;
using System.Runtime.CompilerServices;

namespace Formatting.Commands
{
	internal class FormattingCommandSource : Devart.DbForge.LanguageService.Source
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public FormattingCommandSource(ILanguageService c)
			: base(c)
		{
			// Clears only the outlining flag and keeps any other options set by the base
			// constructor.
			base.Options &= ~Devart.Shell.LanguageService.SourceOptions.EnableOutlining;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void RegisterHandlers(Devart.Shell.Common.CommandTargetHelper c)
		{
			base.RegisterHandlers(c);
			// Unregistering comes after the base call so that handlers the base registration adds
			// cannot undo it.
			c.UnregisterCommandHandlers("FormatDocument", "TextEditor");
			c.UnregisterCommandHandlers("FormatCurrentStatement", "Language");
			c.UnregisterCommandHandlers("FormatSelection", "Language");
		}
	}
}

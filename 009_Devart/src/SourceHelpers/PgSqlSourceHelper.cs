/*
 * Tests whether two PostgreSQL source texts are equal token by token, following case, comment and
 * whitespace settings. Compare builds a CompareOptions from the settings and tokenizes both texts
 * through the ITokenSourceProvider resolved from the container. It drops comment and whitespace
 * tokens when asked, then requires equal token counts and matching tokens pair by pair.
 * SimplifyExpression returns its input unchanged, and the source-offset lookups throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.DbForge.LanguageService.Lexer;
using Devart.DbForge.LanguageService;
using Devart.DbForge.LanguageService.HandWrite;
using Devart.Shell;
using Devart.Shell.LanguageService;
using Devart.DbForge;

namespace SourceHelpers {
	internal class PgSqlSourceHelper : ISourceHelper {

		private IIocContainer container;

		public PgSqlSourceHelper(IIocContainer container) {			
			this.container = container;
		}

		#region Private Class

		/// <summary>
		/// Holds the flags for one Compare call; a new instance has every flag false until
		/// SetDefaults or the settings set them.
		/// </summary>
		private class CompareOptions {

			public bool IgnoreComments;
			public bool IgnoreWhiteSpace;
			public bool IgnoreCase;
			public bool UseFallback;
			public StringComparison StringComparison;

			/// <summary>
			/// Leaves StringComparison alone because Compare derives it from IgnoreCase afterwards.
			/// </summary>
			public void SetDefaults() 
			{
				IgnoreComments = true;
				IgnoreWhiteSpace = true;
				IgnoreCase = true;
				UseFallback = false;
			}
		}
		#endregion

		#region ISourceHelper
		public bool Compare(string source1, string source2, ICompareSettings compareSettings) {
			CompareOptions options = new CompareOptions();
			// With no settings, comments, whitespace and case are all ignored. With settings, any
			// option they do not support stays false, so the comparison is strict on that point.
			if ((compareSettings == null) || (compareSettings.Options == null)) {
				options.SetDefaults();
			} else {
				if (compareSettings.Options.IsOptionSupported("IgnoreCase")) {
					options.IgnoreCase = (bool)compareSettings.Options.GetValue("IgnoreCase");
				}
				if (compareSettings.Options.IsOptionSupported("IgnoreComments")) {
					options.IgnoreComments = (bool)compareSettings.Options.GetValue("IgnoreComments");
				}
				if (compareSettings.Options.IsOptionSupported("IgnoreWhiteSpace")) {
					options.IgnoreWhiteSpace = (bool)compareSettings.Options.GetValue("IgnoreWhiteSpace");
				}
			}
			options.StringComparison = options.IgnoreCase ? StringComparison.OrdinalIgnoreCase
														   : StringComparison.Ordinal;
			var tokenSourceProvider = container.Resolve<ITokenSourceProvider>();
			// collect tokens from sources
			List<SqlToken> first = GetTokens(tokenSourceProvider, source1, options);
			List<SqlToken> second = GetTokens(tokenSourceProvider, source2, options);

			// Different token counts fail at once; otherwise the first mismatching pair ends the
			// loop. Example: "SELECT  a" and "select a" match under the defaults, because
			// whitespace drops out and text compares ignoring case.
			bool result = first.Count == second.Count;
			if (result) {
				for (int i = 0, n = first.Count; i < n; i++) {
					if (!CompareTokens(first[i], second[i], options)) {
						result = false;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns addedCode untouched; neither flag has any effect.
		/// </summary>
		public string SimplifyExpression(string addedCode, bool wrapAnonymousStatement, bool emulateBitConstants) {
			return addedCode;
		}

		private bool IsBlockCommentOrWhitespace(int type, CompareOptions options) {
			return options.IgnoreComments && type == TokenInfo.Comment	|| 
				   options.IgnoreWhiteSpace && type == TokenInfo.WhiteSpace;
		}
			
		/// <summary>
		/// An identifier, quoted identifier or string token facing one of the other two kinds is
		/// compared with every double quote removed, so a matches "a". All other pairs need the
		/// same type and equal full text under the chosen comparison.
		/// </summary>
		private static bool CompareTokens(SqlToken first, SqlToken second, CompareOptions options)
		{
			if (first.Type == TokenInfo.Identifier && second.Type == TokenInfo.QuotedIdentifier ||
				first.Type == TokenInfo.QuotedIdentifier && second.Type == TokenInfo.Identifier ||
				first.Type == TokenInfo.Identifier && (TokenInfo.IsString(second.Type)) ||
				(TokenInfo.IsString(first.Type)) && second.Type == TokenInfo.Identifier ||
				first.Type == TokenInfo.QuotedIdentifier && (TokenInfo.IsString(second.Type)) ||
				(TokenInfo.IsString(first.Type)) && second.Type == TokenInfo.QuotedIdentifier)
			{
				string f = first.Text.Replace("\"", ""), s = second.Text.Replace("\"", "");
				return string.Equals(f, s, options.StringComparison);
			}
			// check types:
			if (first.Type != second.Type)
				return false;
			// check text
			return string.Equals(first.Text, second.Text, options.StringComparison);
		}

		private List<SqlToken> GetTokens(ITokenSourceProvider provider, string code, CompareOptions options) {
			// Filters tokens by their ICodeToken type before the cast; Cast<SqlToken> then
			// requires every remaining token to be an SqlToken.
			List<IToken> list = provider.GetTokens(code, false).AsEnumerable().Where(t => !IsBlockCommentOrWhitespace((t as ICodeToken).Type, options)).ToList();
			
			List<SqlToken> res = list.Cast<SqlToken>().ToList();
			return res;
		}

		public IEnumerable<PropertyOffset> GetSourceOffsets(DbObjectType objectType, string source)
		{
			throw new NotSupportedException();
		}

		public int[] GetSourceOffsets(string source, string delimiter)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}

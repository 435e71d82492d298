/*
 * Gives the shared schema object name converter the PostgreSQL identifier rules. Names are quoted
 * with double quotes and their parts joined by dots. The default case is lower case, and equality
 * keeps case. Quoting doubles any double quote inside a name, and unquoting collapses each pair
 * back to one. GenerateFullName builds dotted names, dropping a Database part when there are more
 * than two parts and a Table part when the last part is an Index.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using Devart.DbForge;
using Devart.Shell;

namespace Devart.DbForge.LanguageService.PostgreSql {
    public class PgSqlNameConverter : SchemaObjectNameConverter {

        public PgSqlNameConverter(IIocContainer container) : base(container) {
            identQuoteBegin = identQuoteEnd = '"';
            separator = '.';
            convertToDefaultCase = false;
            ignoreCaseForEqual = false;
        }
        public override string ToDefaultCase(string text) {
            return text.ToLowerInvariant();
        }
        /// <summary>
        /// Only lowercase ASCII letters and the underscore pass here; 'A' to 'Z' pass only when
        /// ignoreCase is set.
        /// </summary>
        protected override bool IsAllowedLetter(char c, bool ignoreCase) {
            return
               c >= 'a' && c <= 'z' ||
               ignoreCase && c >= 'A' && c <= 'Z' ||
               c == '_';
        }

        /// <summary>
        /// Without ignoreCase any Unicode lowercase letter passes, so 'é' does and 'É' does not;
        /// with ignoreCase the base rule decides.
        /// </summary>
        protected override bool IsAllowedLetterEx(char c, bool ignoreCase) {
            if (!ignoreCase)
                return char.IsLower(c);

            return base.IsAllowedLetterEx(c, ignoreCase);
        }
        protected override char? GetStartQuote(QuoteKind quoteKind) {
            if (quoteKind == QuoteKind.DoubleIdentifierQuote)
                return identQuoteBegin;

            return null;
        }
        /// <summary>
        /// Example: for the name a"b with DoubleIdentifierQuote, base.Quote receives a""b; other
        /// quote kinds pass the name through unchanged.
        /// </summary>
        public override string Quote(string name, QuoteKind quoteKind) {
            return base.Quote(quoteKind == QuoteKind.DoubleIdentifierQuote ? QuoteDuplicateIdentQuotes(name)
                                                                          : name, quoteKind);
        }

        /// <summary>
        /// After base.ClearQuotes runs with double quotes as both delimiters, each doubled quote
        /// left in the text collapses to one; a null text is left alone.
        /// </summary>
        protected override bool ClearQuotes(ref string text) {
            bool res = base.ClearQuotes(ref text, '"', '"');
            if (text != null)
                text = text.Replace("\"\"", identQuoteBegin.ToString());
            return res;
        }

        /// <summary>
        /// Tries base string-quote removal first and returns that result if the length changed.
        /// Otherwise it tries double-quote removal and returns the input unchanged when that
        /// reports false.
        /// </summary>
        public override string ClearStringQuotes(string text) {
            if (string.IsNullOrEmpty(text))
                return text;

            string res = base.ClearStringQuotes(text);
            if (res.Length != text.Length)
                return res;

            if (!base.ClearQuotes(ref res, '"', '"'))
                return text;

            return res;
        }
        /// <summary>
        /// Example: Database=db, Schema=public, Table=t, Index=ix gives public.ix. Database=db,
        /// Schema=public gives db.public, because a two-part name keeps its Database.
        /// </summary>
        public override string GenerateFullName(NameValueCollection parts, bool validate) {
            StringBuilder sb = new StringBuilder();
            bool isIndex = (parts.GetKey(parts.Count - 1) == "Index");

            for (int i = 0; i < parts.Count; i++) {
                if (parts.Count > 2 && parts.GetKey(i) == "Database")
                    continue;
                if (isIndex && parts.GetKey(i) == "Table")
                    continue;

                // add current part
                sb.Append(validate ? Validate(parts[i], ValidateOptions.TakeIdentQuotes) : parts[i]);
                if (i < parts.Count - 1) {
                    sb.Append('.');
                }
            }

            return sb.ToString();
        }

        private string FirstNonEmpty(string value, string fallback) {
            return !string.IsNullOrEmpty(value) ? value : fallback;
        }

        /// <summary>
        /// Unlike ClearQuotes this keeps any outer quotes and only collapses doubled ones; null or
        /// empty input comes back unchanged.
        /// </summary>
        protected override string ClearDoubleIdentQuote(string name) {
            return string.IsNullOrEmpty(name) ? name : name.Replace("\"\"", this.identQuoteEnd.ToString());

        }

        /// <summary>
        /// Reverses ClearDoubleIdentQuote: each " becomes "" so that the later quoting does not end
        /// the name early.
        /// </summary>
        private string QuoteDuplicateIdentQuotes(string name) {
            return string.IsNullOrEmpty(name)
                       ? name
                       : name.Replace('"'.ToString(), "\"\"");
        }
    }
}

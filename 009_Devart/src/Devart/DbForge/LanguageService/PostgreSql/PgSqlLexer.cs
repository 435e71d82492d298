/*
 * Adapts the shared single-line SQL lexer to PostgreSQL. Block comments may nest, SkipDouble is
 * on, the double-dot token is off and the escape character is '\0'. Hexadecimal scanning can carry
 * its state across a line end.
 */
using Devart.Shell;
using Devart.Shell.Parsing;
using Devart.Shell.LanguageService;

namespace Devart.DbForge.LanguageService.PostgreSql {
    public class PgSqlLexer : SqlSingleLineLexer {

        public PgSqlLexer(IIocContainer container)
            : base(container) {
        }

        /// <summary>
        /// PostgreSQL block comments nest, so each /* needs its own */.
        /// </summary>
        protected override bool NestedBlockCommentsSupported {
            get { return true; }
        }
        protected override bool SkipDouble {
            get { return true; }
        }
        protected override bool DoubleDotTokenSupported {
            get { return false; }
        }

        protected override char? Escape
        {
            get { return '\0'; }
        }

        /// <summary>
        /// Keeps state 5 while advancing over hex characters. A backslash as the last character
        /// consumes the rest of the line and returns 0, leaving state 5 for the next line. Any
        /// other stop clears the state and returns token 5, with the position on the first non-hex
        /// character; for "1F;" it stops at ';'.
        /// </summary>
        protected override int HexadecimalProcedure(ref LexerProcedureParameters parameters, string source) {
            parameters.State.StateToken = 5;
            while (parameters.CurrentPos < source.Length) {
                if (source[parameters.CurrentPos] == '\\' &&
                    parameters.CurrentPos + 1 == source.Length) {
                    parameters.CurrentPos = source.Length;
                    return 0;
                }
                if (!IsHexadecimal(source, parameters.CurrentPos))
                    break;
                parameters.CurrentPos++;
            }
            parameters.State.StateToken = 0;
            return 5;
        }
    }
} 

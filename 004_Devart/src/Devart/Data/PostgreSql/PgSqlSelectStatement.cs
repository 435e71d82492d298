using System;
using System.Collections.Generic;
using Devart.Common;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Devart.Data.PostgreSql
{
	/// <summary>
	/// Represents a parsed SELECT statement.
	/// </summary>
	public sealed class PgSqlSelectStatement : SelectStatement
	{
		private PgSqlSelectLimit limit;
		private PgSqlParseOptions PgSqlFlags;
		/// <summary>
		/// Holds the LIMIT id once, so IsSelectKeywordId treats LIMIT as a select keyword for just
		/// the first query.
		/// </summary>
		private ArrayList mergePartsValues = new ArrayList(new int[] { PgSqlSelectLimit.LimitId });

		/// <summary>
		/// Initializes a new instance of the PgSqlSelectStatement class.
		/// </summary>
		public PgSqlSelectStatement() : base("\"", "\"") { }

		/// <summary>
		/// Converts specified string representation of the select statement to it's equivalent and 
		/// returns whether specified string is valid or not.
		/// </summary>
		/// <param name="text">A string containing text to parse.</param>
		/// <param name="behavior">Passed semantic value.</param>
		/// <param name="statement">PgSqlSelectStatement object.</param>
		/// <returns>True if parser successfully converted the specified string; otherwise, false.</returns>
		public static bool TryParse( string text, ParserBehavior behavior, out PgSqlSelectStatement statement)
		{
			// TryParse keeps commented ranges and does not throw; Parse leaves out
			// KeepCommentedRange and throws on failure.
			var result = TryParseInternal(text, behavior, PgSqlParseOptions.IgnoreNumericSeparators | PgSqlParseOptions.AppendCommentedToken | PgSqlParseOptions.KeepCommentedRange |
				PgSqlParseOptions.CreateNameWrapToken | PgSqlParseOptions.KeepUnescapedString, false, out statement);

			return result;
		}

		private static bool TryParseInternal(string text, ParserBehavior behavior, PgSqlParseOptions scannerFlags, bool throwError, out PgSqlSelectStatement statement)
		{
			statement = new PgSqlSelectStatement();
			statement.PgSqlFlags = scannerFlags;
			statement.text = text;
			statement.raiseException = throwError;
			return statement.Parse(behavior);
		}

		/// <summary>
		/// Converts specified string representation of the select statement to it's equivalent.
		/// </summary>
		/// <param name="text">A string containing text to parse.</param>
		/// <param name="behavior">Passed semantic value.</param>
		/// <returns>PgSqlSelectStatement object.</returns>
		public static PgSqlSelectStatement Parse(string text, ParserBehavior behavior)
		{
			return ParseOrThrow(text, behavior, PgSqlParseOptions.IgnoreNumericSeparators | PgSqlParseOptions.AppendCommentedToken |
				PgSqlParseOptions.CreateNameWrapToken | PgSqlParseOptions.KeepUnescapedString);
		}

		internal static PgSqlSelectStatement ParseOrThrow( string text, ParserBehavior behavior, PgSqlParseOptions flags)
		{
			PgSqlSelectStatement statement;
			if (TryParseInternal(text, behavior, flags, true, out statement))
				return statement;
			throw new InvalidOperationException("Result can not be false");
		}

		/// <summary>
		/// Returns Scanner object.
		/// </summary>
		/// <returns>Scanner.</returns>
		protected override object CreateLexer()
		{
			PgSqlLexer lexer = new PgSqlLexer(this.text, PgSqlQuoteChars.Opening, PgSqlQuoteChars.Closing, PgSqlFlags);
			lexer.AddNumericSeparator(NumberFormatInfo.InvariantInfo.NumberDecimalSeparator);
			return lexer;
		}

		/// <summary>
		/// Represent the separate part of PgSql Select statement, as LIMIT, OFFSET, etc.
		/// </summary>
		/// <param name="lexerObj">The lexer of the statement.</param>
		/// <returns>True if success; otherwise, false.</returns>
		protected override bool ParseClause(object lexerObj)
		{
			PgSqlLexer lexer = (PgSqlLexer)lexerObj;
			// One trailing semicolon is skipped before the closing clauses are checked.
			if ((lexer.GetCurrentToken().Type == PgSqlTokenType.Delimiter) && (lexer.GetCurrentToken().ToString() == ";"))
					lexer.GetNextToken();
			if (lexer.GetCurrentToken().ToString() != "")
			{
				switch (lexer.GetCurrentToken().Id)
				{
					case 2006:
					case 2022:
					case 3003:
					case 3005:
					case 3018:
					case 3019:
					lexer.GetNextToken();
					break;
					case PgSqlSelectLimit.OffsetId:
					case PgSqlSelectLimit.LimitId:
					// A LIMIT or OFFSET that does not parse leaves limit null and does not fail
					// the statement.
					limit = PgSqlSelectLimit.ParseLimit(lexer);
					lexer.GetNextToken();
					break;
				default:
					return InvalidOperationFailure("SelectStatement_EndExpected");
				}
			}
			return true;
		}

		/// <summary>
		/// Determine the conditional clause .
		/// </summary>
		/// <param name="lexerObj">The lexer of the statement.</param>
		/// <param name="parseWhere">True if clause is "Where", otherwise - "Having";".</param>
		/// <returns>True if success; otherwise false.</returns>
		protected override bool ParseCondition(object lexerObj, bool parseWhere)
		{
			PgSqlLexer lexer = (PgSqlLexer)lexerObj;
			PgSqlToken token = lexer.GetCurrentToken();
			if (token.Id == (parseWhere ? 2002 : 2022))
			{
				bool foundInParenthesis = true;
				// The counter is a byte, so it can never be below zero and the check for an
				// unbalanced ")" never fires; it wraps to 255 instead.
				byte parenthesisCounter = 0;
				string expectedValue = string.Empty;
				token = lexer.GetNextToken();
				while (foundInParenthesis)
				{
					if (token.Type == PgSqlTokenType.Eof)
					{
						return true;
					}
					switch (token.Type)
					{
						case PgSqlTokenType.Delimiter:
							if (token.Id == 1009)
								parenthesisCounter++;
							else if (token.Id == 1008)
								if (--parenthesisCounter < 0)
									return InvalidOperationFailure("Error occurred while parsing condition: invalid parentheses count.");
							break;

						case PgSqlTokenType.Keyword:
							if (parenthesisCounter == 0)
							{
								switch (token.Id)
								{
									case 2022:
									case 3003:
									case PgSqlSelectLimit.OffsetId:
									case PgSqlSelectLimit.LimitId:
										return true;
									case 2003:
									case 2005:
										expectedValue = "BY";
										break;
								}
							}
							break;
					}
					// Stops before GROUP BY or ORDER BY by looking ahead for "BY" after a matching
					// keyword at depth zero.
					if ((expectedValue.Length > 0) && (lexer.LookAhead().Value is string) && (String.Compare(expectedValue, (string)lexer.LookAhead().Value, true) == 0))
						return true;
					token = lexer.GetNextToken();
				}
			}
			return true;
		}

		/// <summary>
		/// Override the CheckID condition from the Common library.
		/// </summary>
		/// <param name="id">the lexem value.</param>
		/// <returns>True if success; otherwise false.</returns>
		protected override bool CheckId(int id)
		{
			return (id != PgSqlSelectLimit.LimitId) && (id != 3003);
		}

		/// <summary>
		/// Override the ParseFrom condirion from the Common library.
		/// </summary>
		/// <param name="lexer">lexem.</param>
		/// <param name="parseTables">bool, to determine whether the lexem is table name.</param>
		/// <returns>True of success; otherwise false.</returns>
		protected override bool ParseFrom(object lexer, bool parseTables)
		{
			PgSqlLexer pgSqlLexer = (PgSqlLexer)lexer;
			// A leading ONLY in FROM is skipped so the base parser sees the table name.
			if (pgSqlLexer.LookAhead().Value.ToString().ToUpper() == "ONLY")
			{
				pgSqlLexer.GetNextToken();
			}
			return base.ParseFrom(lexer, parseTables);
		}

		private void RebuildText()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT ");
			if (Distinct)
				sb.Append(" DISTINCT ");
			if (All)
				sb.Append(" ALL ");
			foreach (SelectColumn c in this.Columns)
			{
				sb.Append(c.ToString(AsKeyword) + ",");
			}
			// Trims the trailing comma; with an empty list this removes the space from "SELECT ".
			sb.Remove(sb.Length - 1, 1);

			sb.Append(" FROM ");
			foreach (SelectTable table in this.Tables)
			{
				sb.Append(table.ToString() + ",");
			}
			sb.Remove(sb.Length - 1, 1);

			if ((Where != null) && (Where.Length != 0))
			{
				sb.Append(" WHERE " + Where);
			}

			if (GroupBy.Count > 0)
			{
				sb.Append(" GROUP BY ");
				foreach (SelectColumn c in this.GroupBy)
				{
					sb.Append(c.ToString(null) + ",");
				}
				sb.Remove(sb.Length - 1, 1);
			}

			if ((Having != null) && (Having.Length != 0))
			{
				sb.Append(" HAVING " + Having);
			}

			if (OrderBy.Count > 0)
			{
				sb.Append(" ORDER BY ");
				foreach (SelectColumn c in this.OrderBy)
				{
					sb.Append(c.ToString(null) + ",");
				}
				sb.Remove(sb.Length - 1, 1);
			}
			if ((this.Limit != null) && (this.Limit.Length > 0))
			{
				sb.Append(" " + this.Limit.ToString());
			}
			this.text = sb.ToString();
		}

		private void UpdateText()
		{
			StringBuilder select = new StringBuilder(this.text);
			int charDifference = 0;
			int columnsCount = 0;

			// Clauses are updated in text order so each shift carries the total length change of
			// the earlier clauses.
			UpdateClauseWithoutFlags(Columns.CollectionNode, select, ref charDifference, ref columnsCount, AsKeyword);
			UpdateClauseWithoutFlags(Tables.CollectionNode, select, ref charDifference, ref columnsCount, " ");
			UpdateCondition(whereCondition, whereClause, whereStr, select, ref charDifference, ref columnsCount, "WHERE");
			UpdateClauseWithoutFlags(GroupBy.CollectionNode, select, ref charDifference, ref columnsCount, null);
			UpdateCondition(havingCondition, havingClause, havingStr, select, ref charDifference, ref columnsCount, "HAVING");
			UpdateClauseWithoutFlags(OrderBy.CollectionNode, select, ref charDifference, ref columnsCount, null);
			if (limit != null)
				limit.UpdateText(select, ref charDifference);
			this.text = select.ToString();
		}

		/// <summary>
		/// Changes the current statement.
		/// </summary>
		/// <returns>True if success; otherwise, false.</returns>
		protected override bool Apply()
		{
			// Text that was parsed is patched in place, which keeps comments and formatting; a
			// statement built in code is written out from scratch.
			if (Columns.CollectionNode.Node.Binded)
				this.UpdateText();
			else
				this.RebuildText();
            return true;
		}

        /// <summary>
        /// Override the IsSelectKeywordId condition from Common library.
        /// </summary>
        /// <param name="id">The lexem id.</param>
        /// <returns>True if id exists; otherwise, false.</returns>
        protected override bool IsSelectKeywordId(int id)
		{
			if (mergePartsValues.IndexOf(id) != -1)
			{
                mergePartsValues.Remove(id);
                return true;
			}
			return base.IsSelectKeywordId(id);
		}

		/// <summary>Gets or sets the clause used to limit the results of a query.</summary>
		/// <returns>The clause used to limit the results of a query.</returns>
		public PgSqlSelectLimit Limit
		{
			get { return limit; }
			set
			{
				if (limit != value)
				{
					if (text == null)
						text = String.Empty;

					int insertIndex;
					if (limit != null)
					{
						insertIndex = limit.StartIndex;
						// The old clause span is cut out and the new one goes in at the same
						// place; with no old clause it is appended at the end.
						text = text.Remove(limit.StartIndex, limit.EndIndex - limit.StartIndex + 1);
					}
					else
					{
						if (this.text != String.Empty)
							insertIndex = text.Length;
						else
							insertIndex = 0;
					}

					if (value != null)
						text = text.Insert(insertIndex, " " + value.ToString());
					limit = value;
					if (limit != null)
					{
						// The +1 skips the leading space that was inserted, so the span covers
						// only the clause text.
						limit.StartIndex = insertIndex + 1;
						limit.EndIndex = insertIndex + value.ToString().Length;
					}
				}
			}
		}

		/// <summary>
		/// Resets all clauses.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			limit = null;
		}

		#region Overriden props Common Library


		/// <summary>
		/// Gets the default keyword. This property is read-only.
		/// </summary>
		/// <value>The default keyword is " AS ".</value>
		protected override string AsKeyword
		{
			get { return " AS "; }
		}
		#endregion
	}
}

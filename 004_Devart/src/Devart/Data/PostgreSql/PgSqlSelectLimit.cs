namespace Devart.Data.PostgreSql
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Devart.Common;

	/// <summary>
	/// Represents the LIMIT...OFFSET clause in the PostgreSQL SELECT statement(https://www.postgresql.org/docs/9.5/static/sql-select.html).
	/// </summary>
	public sealed class PgSqlSelectLimit : SelectStatementNode
	{
		internal const int OffsetId = 3014;
		internal const int LimitId = 3017;

		private LimitValue offsetExpression;
		private LimitValue countExpression;

		/// <summary>
		/// Initializes new instance of the PgSqlSelectLimit class.
		/// </summary>
		public PgSqlSelectLimit() : base()
		{
			offsetExpression = new LimitValue();
			countExpression = new LimitValue();
		}

		/// <summary>
		/// Initializes new instance of the PgSqlSelectLimit class with
		/// the specified offset and count values.
		/// </summary>
		/// <param name="offset">The specified offset.</param>
		/// <param name="count">The specified count.</param>
		public PgSqlSelectLimit(int offset, int count) : this()
		{
			offsetExpression.SetValue(offset);
			countExpression.SetValue(count);
		}

		/// <summary>
		/// Initializes new instance of the PgSqlSelectLimit class with the specified offset and count values.
		/// Offset and count parameters may contain the name of a variable, named parameter or question mark parameter.
		/// </summary>
		/// <param name="offset">The specified offset.</param>
		/// <param name="count">The specified count.</param>
		public PgSqlSelectLimit(string offset, string count) : this()
		{
			offsetExpression.SetValue(offset);
			countExpression.SetValue(count);
		}

		private PgSqlSelectLimit( int startIndex, int endIndex, LimitValue offsetExpression, LimitValue countExpression)
		{
			this.StartIndex = startIndex;
			this.EndIndex = endIndex;
			this.offsetExpression = offsetExpression;
			this.countExpression = countExpression;
			this.offsetExpression.ClearChanged();
			this.countExpression.ClearChanged();
			ClearChanged();
		}

		/// <summary>
		/// Gets and sets offset value.
		/// </summary>
		public object Offset
		{
			get { return offsetExpression.GetValue(); }
			set
			{
				// A reference comparison on object, so boxed numbers that are equal still count as
				// a change; LimitValue.SetValue then compares with Equals.
				if (offsetExpression.GetValue() != value)
				{
					offsetExpression.SetValue(value);
					MarkChanged();
				}
			}
		}

		/// <summary>
		/// Gets and sets count value.
		/// </summary>
		public object Count
		{
			get { return countExpression.GetValue(); }
			set
			{
				if (countExpression.GetValue() != value)
				{
					countExpression.SetValue(value);
					MarkChanged();
				}
			}
		}

		internal void UpdateText(StringBuilder select, ref int charDifference)
		{
			// An unchanged clause is kept as it is and only moved by the length change of the
			// earlier clauses; a changed one has its old span replaced by new text.
			if (Current)
			{
				ShiftPositions(charDifference);
				countExpression.ShiftPositions(charDifference);
				offsetExpression.ShiftPositions(charDifference);
			}
			else
			{
				// The span is first moved by the earlier length change, then the own length change
				// is added to charDifference for the nodes that follow.
				ShiftPositions(charDifference);
				int oldLength = this.EndIndex - this.StartIndex + 1;
				string newText = ToString();
				select.Remove(this.StartIndex, oldLength);
				select.Insert(this.StartIndex, newText);
				charDifference += newText.Length - oldLength;
			}
		}

		/// <summary>
		/// Returns a string representation of the LIMIT...OFFSET clause.
		/// </summary>
		/// <returns>A string that represents the LIMIT...OFFSET clause in the SQL SELECT statement.</returns>
		public override string ToString()
		{
			string limit = string.Empty;
			// A null or empty value leaves out its keyword, so with both missing the clause
			// becomes an empty string.
			if (countExpression != null && countExpression.GetValue() != null)
			{
				if (!(countExpression.GetValue() is string) || !Utils.IsEmpty(countExpression.GetValue() as string))
				{
					limit += "LIMIT " + countExpression.ToString();
				}
			}
			if (offsetExpression != null && offsetExpression.GetValue() != null)
			{
				if (!(offsetExpression.GetValue() is string) || !Utils.IsEmpty(offsetExpression.GetValue() as string))
				{
					if (limit != String.Empty)
						limit += " ";
					limit += "OFFSET " + offsetExpression.ToString();
				}
			}
			return limit;
		}

		private static bool IdentifierOrParameter(PgSqlToken token)
		{
			// Accepts a number or the start of a parameter reference: ":name", "@name", "$name" or
			// a plain "?".
			return (token.Type == PgSqlTokenType.Number) ||
				((token.Type == PgSqlTokenType.Delimiter) && (token.Value.ToString() == ":")) ||
				((token.Type == PgSqlTokenType.Unknown) &&
				((token.Value.ToString() == "@") || (token.Value.ToString() == "?") || (token.Value.ToString() == "$")));
		}

		private static bool ParseLimitFetchOffset(PgSqlLexer lexer, ref PgSqlToken token, LimitValue expressionNode)
		{
			expressionNode.StartIndex = token.StartPosition;
			expressionNode.EndIndex = -1;
			if (token.Type == PgSqlTokenType.Number)
				expressionNode.SetValue(int.Parse(token.Value.ToString()));
			else
			{
				string str = String.Empty;
				// "?" stands on its own; other prefixes must be followed by an identifier, which
				// is joined to them, e.g. ":" plus "n" gives ":n".
				if (token.Value.ToString() != "?")
				{
					str = token.Value.ToString();
					token = lexer.GetNextToken();
					if (token.Type != PgSqlTokenType.Identifier)
						return false;
				}
				expressionNode.SetValue(str + token.Value.ToString());
			}
			expressionNode.EndIndex = token.EndPosition;
			return true;
		}

		internal static PgSqlSelectLimit ParseLimit(PgSqlLexer lexer)
		{
			int startOffsetPos = lexer.GetCurrentToken().StartPosition;
			int endOffsetPos = 0;

			PgSqlToken token = lexer.GetNextToken();
			LimitValue offsetExpressionNode = new LimitValue();
			LimitValue countExpressionNode = new LimitValue();

			if (IdentifierOrParameter(token) || (token.ToString().ToUpper() == "ALL"))
			{
				// The previous token tells whether this started with LIMIT or OFFSET; LIMIT ALL
				// sets no count.
				bool limitFirst = lexer.GetPreviousToken().Id == LimitId;
				if (limitFirst)
				{
					if (token.ToString().ToUpper() != "ALL")
					{
						if (!ParseLimitFetchOffset(lexer, ref token, countExpressionNode))
							return null;
					}
				}
				else
				{
					if (!ParseLimitFetchOffset(lexer, ref token, offsetExpressionNode))
						return null;
				}
				int lastEndPos = token.EndPosition;
				token = lexer.GetNextToken();
				if ((token.Type == PgSqlTokenType.Keyword) && (token.Id == (limitFirst ? OffsetId : LimitId)))
				{
					token = lexer.GetNextToken();
					if (IdentifierOrParameter(token) || (!limitFirst && (token.ToString().ToUpper() == "ALL")))
					{
						if ((token.ToString().ToUpper() != "ALL") &&
							!ParseLimitFetchOffset(lexer, ref token, limitFirst ? offsetExpressionNode : countExpressionNode))
							return null;
						// An end position is only stored after the second part or a recognised
						// following token; otherwise parsing returns null.
						endOffsetPos = token.EndPosition - 1;
					}
					else
					{
						return null;
					}
				}
				else if ((token.Type == PgSqlTokenType.Eof) || ((token.Type == PgSqlTokenType.Identifier) && (
									(token.Id == 3003) || (token.Id == 3015) || (token.Id == 3016))))
				{
					endOffsetPos = lastEndPos - 1;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}

			return new PgSqlSelectLimit(startOffsetPos, endOffsetPos, offsetExpressionNode, countExpressionNode);
		}

		private sealed class LimitValue : SelectStatementNode
		{
			private object value;

			public object GetValue()
			{
				return value;
			}

			public void SetValue(object newValue)
			{
				if ((value == null && newValue != null) || (value != null && !value.Equals(newValue)))
				{
					value = newValue;
					MarkChanged();
				}
			}

			public override string ToString()
			{
				if (value != null)
					return value.ToString();
				return string.Empty;
			}

			public bool IsNull()
			{
				return value == null;
			}
		}
	}
}

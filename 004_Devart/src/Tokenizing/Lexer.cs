/*
 * Splits source text into tokens. The text comes either from a whole string or from a TextReader
 * that is read in 8192-character blocks. NextToken and PeekToken both call ViewTokenCustom, which
 * first skips or returns whitespace and comments. It then recognizes strings, quoted identifiers,
 * prefixed variables, numbers, words looked up in the keyword table, and symbols matched
 * longest-first. All scanning helpers share curPos, currentTextLength and the running character
 * count errorCharNumber. When a helper reaches the end of a full buffer it calls Read, which moves
 * the unread tail to the front and refills the buffer. SaveTokenStart, EndCapture and EndCaptureTo
 * copy raw source text between two points, and that copy survives refills through errorDeTabSB.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using Devart.Common;

namespace Tokenizing
{
	/// <summary>
	/// <p>Serves for break the data in the buffer to the tokens.</p>
	/// </summary>
	/// <remarks>
	/// Lexer class interprets the tokens according to the rules.
	/// </remarks>
	internal sealed class Lexer
	{
		#region Private members

		/// <summary>
		/// Refills happen only while currentTextLength equals this capacity, so a ReadBlock that
		/// returns fewer characters marks the last block of the stream.
		/// </summary>
		private const int CharBufferCapacity = 8192;

		/// <summary>
		/// These codes are looked for among the values of the symbols table; an entry carrying one
		/// of them configures quoting or comments instead of acting as an operator.
		/// </summary>
		private const int CodeStringQuoteChars = 10001;
		private const int CodeStringQuote = 10002;
		private const int CodeQuotedIdentifierStart = 10003;
		private const int CodeQuotedIdentifierEnd = 10004;
		private const int CodeLineCommentStart = 10005;
		private const int CodeBlockCommentStart = 10006;
		private const int CodeBlockCommentEnd = 10007;
		private const int CodeVariablePrefix = 10008;
		private const int CodeCommentDelimiter = 10009;

		// The source text or the current buffer filled from the reader.
		private string text;
		// Count of characters passed from the beginning of the source.
		private int errorCharNumber;
		// The source text reader
		private TextReader textReader;
		// Count of valid characters in the text.
		private int currentTextLength;
		// Current position of the lexer in the text.
		private int curPos;
		// Current token first character position in the text.
		private int posToken;
		// Count of characters cut from the end of the token value.
		private int tokenShift;
		// Start position of the captured text, -1 when nothing is captured.
		private int errorColumnNumber;
		/// <summary>
		/// Holds the token text once a refill splits a token across buffers; while null, GetToken
		/// slices the text directly from posToken to curPos.
		/// </summary>
		private StringBuilder currentValueText;
		/// <summary>
		/// Collects captured text across refills; null while the whole capture still lies inside
		/// the current buffer.
		/// </summary>
		private StringBuilder errorDeTabSB;
		private CustomLexerOptions options;
		/// <summary>
		/// Maps symbol strings to int codes; for operators the code becomes the token's int value,
		/// so every value must be a boxed int.
		/// </summary>
		private Hashtable symbols;
		/// <summary>
		/// Keyed by upper-cased words; a hit makes the word a Keyword carrying the stored int.
		/// </summary>
		private Hashtable keywords;
		private char singleAtIdentifierChar;
		private string sharpLineCommentStart;
		/// <summary>
		/// The last token returned by NextToken or ReadUntil; each scan starts from its end
		/// position and line data.
		/// </summary>
		private Token tok;
		private Token prevTok;
		/// <summary>
		/// Token already scanned by PeekToken and not yet consumed; NextToken hands it out instead
		/// of scanning again.
		/// </summary>
		private Token tokView;
		private GetSymbolsHandler getSymbolsHandler;
		/// <summary>
		/// Set while a string is scanned under SkipStringValues, so that Read does not copy string
		/// text into currentValueText and no value is built for the string.
		/// </summary>
		private bool sharpLineCommentStarted;
		/// <summary>
		/// Reused as the capture buffer so each capture does not allocate a new StringBuilder.
		/// </summary>
		private StringBuilder errorCharCSB = new StringBuilder();
		private char[] quotedIdentifierChars = new char[] { '\'' };
		private char singleQuotedIdentifierChar = '"';
		private char doubleQuotedIdentifierChar = '"';
		private char bracketQuotedIdentifierChar = '"';
		private string[] lineCommentStart = new string[] { "--" };
		private string blockCommentStart = "/*";
		private string blockCommentEnd = "*/";
		/// <summary>
		/// Taken from the current culture when the lexer is created; it drives both the
		/// decimal-point check and which format Convert.ToDecimal uses.
		/// </summary>
		private string decimalPointSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
		/// <summary>
		/// Extra characters allowed in words and variable names besides letters, digits and '_';
		/// '\0' means unset.
		/// </summary>
		private char identifierStartChar = '$';
		private char identifierPartChar = '#';
		/// <summary>
		/// Longest symbol length tried by the operator lookup.
		/// </summary>
		private int parSize = 3;
		/// <summary>
		/// Used for every look-ahead string comparison; cultureInfo is used for case conversion.
		/// </summary>
		private CompareInfo compareInfo = CultureInfo.CurrentCulture.CompareInfo;
		private CultureInfo cultureInfo = CultureInfo.CurrentCulture;

		#endregion Private members

		#region Constructors

		/// <summary>
		/// Applies the symbols table to the defaults: a single-character setting keeps the first
		/// character of the last matching entry found, while line comment starts accumulate.
		/// Hashtable enumeration order decides which entry wins.
		/// </summary>
		private Lexer(Hashtable symbols, Hashtable keywords, CustomLexerOptions options)
		{
			this.options = options;
			this.symbols = symbols;
			this.keywords = keywords;
			int lineCommentCount = 0;
			// -1 means no capture is in progress.
			errorColumnNumber = -1;
			foreach (DictionaryEntry entry in symbols)
			{
				switch ((int)entry.Value)
				{
					case CodeStringQuoteChars:
						quotedIdentifierChars = ((string)entry.Key).ToCharArray();
						break;
					case CodeVariablePrefix:
						singleAtIdentifierChar = ((string)entry.Key)[0];
						break;
					case CodeStringQuote:
						singleQuotedIdentifierChar = ((string)entry.Key)[0];
						break;
					case CodeQuotedIdentifierStart:
						doubleQuotedIdentifierChar = ((string)entry.Key)[0];
						break;
					case CodeQuotedIdentifierEnd:
						bracketQuotedIdentifierChar = ((string)entry.Key)[0];
						break;
					case CodeLineCommentStart:
						// Each further entry grows the array by one, so "--" and then "#" end up
						// as {"--", "#"}.
						if (++lineCommentCount == 1)
							lineCommentStart = new string[] { entry.Key.ToString() };
						else
						{
							string[] starts = new string[lineCommentCount];
							lineCommentStart.CopyTo(starts, 0);
							starts[lineCommentCount - 1] = entry.Key.ToString();
							lineCommentStart = starts;
						}
						break;
					case CodeBlockCommentStart:
						blockCommentStart = (string)entry.Key;
						break;
					case CodeBlockCommentEnd:
						blockCommentEnd = (string)entry.Key;
						break;
					case CodeCommentDelimiter:
						sharpLineCommentStart = (string)entry.Key;
						break;
				}
			}
		}

		/// <summary>
		/// When getSymbolsHandler is given, the operator lookup calls it instead of indexing
		/// symbols.
		/// </summary>
		public Lexer(TextReader tr, GetSymbolsHandler getSymbolsHandler,
			Hashtable symbols, Hashtable keywords, CustomLexerOptions options)
			: this(symbols, keywords, options)
		{
			this.textReader = tr;
			this.getSymbolsHandler = getSymbolsHandler;
			// For reader sources Reset also loads the first block.
			this.Reset();
		}

		public Lexer(string query, CustomLexerOptions options)
			: this(query, LexerDefaults.EmptyCommonSymbols, LexerDefaults.EmptyKeywords, options)
		{
		}

		/// <summary>
		/// The whole query is the buffer, so Read never runs and curPos is an absolute offset.
		/// </summary>
		public Lexer(string query, Hashtable symbols, Hashtable keywords, CustomLexerOptions options)
			: this(symbols, keywords, options)
		{
			this.text = query;
			this.Reset();
		}


		public Lexer(TextReader tr, CustomLexerOptions options)
			: this(tr, LexerDefaults.EmptyCommonSymbols, LexerDefaults.EmptyKeywords, options)
		{
		}

		public Lexer(TextReader tr, Hashtable symbols, Hashtable keywords, CustomLexerOptions options)
			: this(symbols, keywords, options)
		{
			this.textReader = tr;
			this.Reset();
		}

		#endregion Constructors

		public CultureInfo GetCulture()
		{
			return cultureInfo;
		}

		/// <summary>
		/// Both comparisons and case conversion follow the new culture from the next scan on.
		/// </summary>
		public void SetCulture(CultureInfo value)
		{
			cultureInfo = value;
			compareInfo = cultureInfo.CompareInfo;
		}

		/// <summary>
		/// Returns scanning to the start and forgets the current, previous and peeked tokens.
		/// </summary>
		public void Reset()
		{
			prevTok = tok = Token.None;
			tokView = null;
			curPos = 0;
			errorCharNumber = 0;
			posToken = 0;
			currentValueText = null;

			// A reader source with no buffer yet loads its first block here; a string source just
			// takes its full length.
			if (textReader != null)
			{
				if (text == null)
				{
					currentTextLength = 0;
					this.Read();
					return;
				}
			}
			else
				currentTextLength = text == null ? 0 : text.Length;
		}

		public Token GetPreviousToken()
		{
			return prevTok;
		}

		/// <summary>
		/// Uses the peeked token if there is one, otherwise scans from the end of the current
		/// token; the old token becomes the previous one.
		/// </summary>
		public Token NextToken()
		{
			prevTok = tok;
			if (tokView != null)
			{
				tok = tokView;
				tokView = null;
			}
			else
				tok = this.ViewTokenCustom(tok);
			return tok;
		}

		/// <summary>
		/// Reads the block of characters from stream to the source i.e. into buffer.
		/// <see cref="CharBufferCapacity"/>
		/// </summary>
		private void Read()
		{
			if (textReader == null)
				return;

			// If a token started before curPos, its partial text is copied into currentValueText
			// so it survives the refill, and the scanners append later characters there. Otherwise
			// the token starts at the front of the new buffer, so posToken becomes 0.
			if (currentValueText == null)
			{
				if (posToken < curPos && (options & CustomLexerOptions.ProduceBytesOrTokens) == 0 && !sharpLineCommentStarted)
					currentValueText = new StringBuilder(text.Substring(posToken, curPos - posToken));
				else
					posToken = 0;
			}

			// While a capture is active, the consumed part of the old buffer is appended to
			// errorDeTabSB, or errorDeTabSB is started from the capture start. A capture starting
			// at curPos moves to index 0.
			if (errorColumnNumber >= 0)
			{
				if (errorDeTabSB != null)
					errorDeTabSB.Append(text, 0, curPos);
				else
					if (errorColumnNumber < curPos)
					{
						errorCharCSB.Length = 0;
						errorCharCSB.Append(text.Substring(errorColumnNumber, curPos - errorColumnNumber));
						errorDeTabSB = errorCharCSB;
					}
					else
						errorColumnNumber = 0;
			}

			char[] charBuffer = new char[CharBufferCapacity];

			// The unread tail is moved to the front of the new buffer. With curPos at 0 the whole
			// buffer is a single unread run that cannot grow, so Read throws.
			if (curPos < currentTextLength)
			{
				if (curPos == 0)
					throw new ArgumentException("'CharBufferCapacity' to small.");

				// Example: with length 8192 and curPos 8190, two characters are kept and ReadBlock
				// asks for up to 8190 more.
				currentTextLength -= curPos;
				text.CopyTo(curPos, charBuffer, 0, currentTextLength);
			}
			else
				currentTextLength = 0;

			currentTextLength += textReader.ReadBlock(charBuffer, currentTextLength,
				CharBufferCapacity - currentTextLength);

			// The new string is always 8192 characters long; only the first currentTextLength of
			// them are valid.
			text = new string(charBuffer);
			curPos = 0;
		}

		#region Navigation functions

		/// <summary>
		/// Returns char.MaxValue past the end, and that value can also occur in the text, so
		/// callers confirm the end with IsEndOfSource.
		/// </summary>
		private char LookAhead0()
		{
			if (curPos < currentTextLength)
				return text[curPos];
			else if (currentTextLength == CharBufferCapacity)
			{
				this.Read();
				if (curPos < currentTextLength)
					return text[curPos];
			}
			return char.MaxValue;
		}

		private char LookAheadTo(int i)
		{
			int ncp = curPos + i;
			if (ncp < currentTextLength)
				return text[ncp];
			else if (currentTextLength == CharBufferCapacity)
			{
				// Read leaves curPos at 0, so the offset indexes the new buffer directly.
				this.Read();
				i += curPos;
				if (i < currentTextLength)
					return text[i];
			}
			return char.MaxValue;
		}
		/// <summary>
		/// Near the end of the source this returns fewer than charCount characters, possibly an
		/// empty string.
		/// </summary>
		private string SubString(int charCount)
		{
			if (curPos + charCount <= currentTextLength)
				return text.Substring(curPos, charCount);

			if (currentTextLength == CharBufferCapacity)
				this.Read();

			int n = currentTextLength - curPos;
			if (charCount <= n)
				return text.Substring(curPos, charCount);
			return text.Substring(curPos, n);
		}

		/// <summary>
		/// Advances both the buffer index and the absolute count used for token positions.
		/// </summary>
		private char NextChar()
		{
			if (curPos < currentTextLength)
			{
				errorCharNumber++;
				return text[curPos++];
			}
			else if (currentTextLength == CharBufferCapacity)
			{
				this.Read();
				if (curPos < currentTextLength)
				{
					errorCharNumber++;
					return text[curPos++];
				}
			}
			return char.MaxValue;
		}

		private void NextCharAndContinue()
		{
			if (curPos < currentTextLength)
			{
				errorCharNumber++;
				curPos++;
				return;
			}
			else if (currentTextLength == CharBufferCapacity)
			{
				this.Read();
				errorCharNumber++;
				curPos++;
			}
		}

		private bool IsEndOfSource()
		{
			if (curPos < currentTextLength)
				return false;

			if (currentTextLength == CharBufferCapacity)
			{
				this.Read();
				return curPos >= currentTextLength;
			}

			return true;
		}

		/// <summary>
		/// On a match the matched text is consumed. The first character is compared directly as a
		/// quick reject, and the culture comparison runs only after that.
		/// </summary>
		private bool IsMatchCurrentLookAheadTo(string s)
		{
			int l = s.Length;

			if (currentTextLength - curPos < l && currentTextLength == CharBufferCapacity)
				this.Read();

			if (currentTextLength - curPos < l)
				return false;

			if (text[curPos] != s[0])
				return false;

			if (compareInfo.Compare(text, curPos, l, s, 0, l) == 0)
			{
				errorCharNumber += l;
				curPos += l;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same test as above but consumes nothing; a null or empty string never matches.
		/// </summary>
		private bool IsMatchLookAheadTo(string s)
		{
			if (s == null || s.Length == 0)
				return false;

			int l = s.Length;

			if (currentTextLength - curPos < l && currentTextLength == CharBufferCapacity)
				this.Read();

			if (currentTextLength - curPos < l)
				return false;

			if (text[curPos] != s[0])
				return false;

			return compareInfo.Compare(text, curPos, l, s, 0, l) == 0;
		}

		/// <summary>
		/// The skip is clamped to the characters that are available.
		/// </summary>
		private void SkipChars(int count)
		{
			if (currentTextLength - curPos < count && currentTextLength == CharBufferCapacity)
				this.Read();

			int n = Math.Min(currentTextLength - curPos, count);

			errorCharNumber += n;
			curPos += n;
		}

		/// <summary>
		/// Example: for 'abc' with quotes stripped, posToken sits after the opening quote, curPos
		/// after the closing one, and tokenShift is 1, giving "abc". Under ProduceBytesOrTokens,
		/// text without a spill buffer yields null.
		/// </summary>
		private string GetToken()
		{
			if (currentValueText == null)
			{
				if ((options & CustomLexerOptions.ProduceBytesOrTokens) != 0)
					return null;
				return text.Substring(posToken, curPos - posToken - tokenShift);
			}

			return currentValueText.ToString(0, currentValueText.Length);
		}

		#endregion Navigation functions


		/// <summary>
		/// Starts a capture at the end of the current token. errorCharNumber minus EndPosition is
		/// how far scanning has moved past that end, so subtracting it from curPos gives the buffer
		/// index.
		/// </summary>
		public void SaveTokenStart()
		{
			errorColumnNumber = curPos - (errorCharNumber - GetCurrentToken().EndPosition);
			// With a peeked token the capture starts at that token's start instead. Example: start
			// 100, count 110 and curPos 4 give -6, so the first 6 characters of tokView.ToString()
			// are captured and the buffer part starts at index 0.
			if (tokView != null)
			{
				errorColumnNumber = curPos - (errorCharNumber - tokView.StartPosition);
				if (errorColumnNumber < 0)
				{
					errorCharCSB.Length = 0;
					errorCharCSB.Append(tokView.ToString(), 0, -errorColumnNumber);
					errorDeTabSB = errorCharCSB;
					errorColumnNumber = 0;
				}
			}
		}

		/// <summary>
		/// Drops the text captured so far and keeps capturing from the start of the current buffer;
		/// this only applies when the capture already spans a refill.
		/// </summary>
		public void ClearOutputBuffer()
		{
			if (errorDeTabSB != null)
			{
				errorCharCSB.Length = 0;
				errorDeTabSB = errorCharCSB;
				errorColumnNumber = 0;
			}
		}

		/// <summary>
		/// Returns the captured text minus its last tokenLength characters and ends the capture.
		/// Example: start 10, curPos 30 and tokenLength 5 give Substring(10, 15).
		/// </summary>
		public string EndCapture(int tokenLength)
		{
			string sError;

			if (errorDeTabSB == null)
				sError = text.Substring(errorColumnNumber, curPos - errorColumnNumber - tokenLength);
			else
			{
				if (curPos != 0)
					errorDeTabSB.Append(text.Substring(0, curPos));
				sError = errorDeTabSB.ToString(0, errorDeTabSB.Length - tokenLength);
				errorDeTabSB = null;
			}

			errorColumnNumber = -1;
			return sError;
		}

		/// <summary>
		/// The length cut off is the number of characters consumed since the token started, so the
		/// captured text stops just before that token.
		/// </summary>
		public string EndCaptureTo(Token token)
		{
			return EndCapture(errorCharNumber - token.StartPosition);
		}

		/// <summary>
		/// The main parsing routine.
		/// </summary>
		/// <returns>Discovered token</returns>
		private Token ViewTokenCustom(Token last)
		{
			// Scans one token starting where last ended and returns it without changing tok.
			if (text == null)
				return Token.Error;

			// Line data carries on from the end of the previous token.
			int lineStart = last.GetEndLineOffset();
			int lineNumber = last.GetEndLineNumber();
			int endLineStart = lineStart;
			int endLineNumber = lineNumber;
			bool stopOnNewLine = (options & CustomLexerOptions.StopOnNewLine) != 0;
			// A string source can rewind, so scanning restarts at last's end and discards any
			// peek-ahead; a reader source continues from where it is.
			if (textReader == null)
				curPos = errorCharNumber = last.EndPosition;

			int start = errorCharNumber;
			posToken = curPos;
			tokenShift = 0;
			currentValueText = null;
			// True when the capture begins exactly at this token's start; whitespace skipped under
			// IgnoreWhiteSpace then moves the capture start with it.
			bool captureFollows = errorDeTabSB == null && errorColumnNumber == curPos;

			char c = this.LookAhead0();
			bool skipped;
			do
			{
				skipped = false;

				// At the end the reader is closed and a zero-length EOF token is returned at
				// start.
				if (c == char.MaxValue && IsEndOfSource())
				{
					if (textReader != null)
						textReader.Close();
					return new TokenInfo(TokenKind.EOF, "", 0, start, start,
						lineStart, lineNumber, endLineStart, endLineNumber);
				}

				// Every character up to and including the space, control characters among them,
				// counts as whitespace.
				if (c <= ' ')
				{
					bool isIgnore = (options & CustomLexerOptions.IgnoreWhiteSpace) != 0;

					do
					{
						this.NextCharAndContinue();
						if (CheckEol(ref c))
						{
							endLineNumber++;
							endLineStart = errorCharNumber;
							// Under StopOnNewLine a newline that is followed by more whitespace
							// ends the whitespace token there.
							if (stopOnNewLine && LookAhead0() <= ' ')
								return new TokenInfo(TokenKind.WhiteSpace, this.GetToken(), 0, start, errorCharNumber,
									lineStart, lineNumber, endLineStart, endLineNumber);
						}

						// ignore space, tab etc.
						if (isIgnore)
						{
							posToken = curPos;
							if (captureFollows)
								errorColumnNumber = curPos;
						}
						else if (currentValueText != null)
							currentValueText.Append(c);

						c = this.LookAhead0();

						if (c == char.MaxValue && IsEndOfSource())
							break;
					}
					while (c <= ' ');

					if (isIgnore)
						currentValueText = null;
				}

				// Consumed whitespace is returned as its own token unless IgnoreWhiteSpace is set;
				// in that case start moves past it.
				if (errorCharNumber > start)
				{
					if ((options & CustomLexerOptions.IgnoreWhiteSpace) == 0)
						return new TokenInfo(TokenKind.WhiteSpace, this.GetToken(), 0, start, errorCharNumber,
							lineStart, lineNumber, endLineStart, endLineNumber);

					skipped = true;
					start = errorCharNumber;
				}

				// A line comment runs through its line break, so the newline belongs to the
				// comment.
				for (int forIdx = 0; forIdx < lineCommentStart.Length; forIdx++)
				{
					string cLineComment = lineCommentStart[forIdx];
					if (IsMatchCurrentLookAheadTo(cLineComment))
					{
						bool bSkip = (options & CustomLexerOptions.SkipComments) != 0;
						skipped = true;

						if (bSkip)
							posToken = curPos;
						else if (currentValueText != null)
							currentValueText.Append(cLineComment);

						c = this.NextChar();
						while (true)
						{
							if (CheckEol(ref c))
							{
								endLineNumber++;
								endLineStart = errorCharNumber;
								if (bSkip)
									posToken = curPos;
								c = this.LookAhead0();
								break;
							}

							c = this.NextChar();
							if (c == char.MaxValue && IsEndOfSource())
								break;

							if (bSkip)
								posToken = curPos;
							else if (currentValueText != null)
								currentValueText.Append(c);
						}

						// A skipped comment ends the for loop and the outer loop runs again to
						// skip what follows.
						if (bSkip)
						{
							start = errorCharNumber;
							currentValueText = null;
							break;
						}

						return new TokenInfo(TokenKind.Comment, this.GetToken(), 0, start, errorCharNumber,
							lineStart, lineNumber, endLineStart, endLineNumber);
					}
				}

				// Text matching this start is restored to the input and the block-comment test is
				// skipped, so it is lexed by the later rules.
				if (sharpLineCommentStart != null && IsMatchCurrentLookAheadTo(sharpLineCommentStart))
				{
					errorCharNumber -= sharpLineCommentStart.Length;
					curPos -= sharpLineCommentStart.Length;
				}
				else if (IsMatchCurrentLookAheadTo(blockCommentStart))
				{
					bool bSkip = (options & CustomLexerOptions.SkipComments) != 0;
					skipped = true;
					if (bSkip)
						posToken = curPos;
					else if (currentValueText != null)
						currentValueText.Append(blockCommentStart);

					// An unterminated block comment runs to the end of the source.
					while (true)
					{
						if (IsMatchCurrentLookAheadTo(blockCommentEnd))
						{
							c = this.LookAhead0();
							if (bSkip)
								posToken = curPos;
							else if (currentValueText != null)
								currentValueText.Append(blockCommentEnd);
							break;
						}

						c = this.NextChar();
						if (CheckEol(ref c))
						{
							endLineNumber++;
							endLineStart = errorCharNumber;
						}
						else if (c == char.MaxValue && IsEndOfSource())
							break;

						if (bSkip)
							posToken = curPos;
						else if (currentValueText != null)
							currentValueText.Append(c);
					}

					if (bSkip)
						start = errorCharNumber;
					else
						return new TokenInfo(TokenKind.Comment, this.GetToken(), 0, start, errorCharNumber,
							lineStart, lineNumber, endLineStart, endLineNumber);
				}

				// The next token begins on the line where the skipped text ended.
				lineNumber = endLineNumber;
				lineStart = endLineStart;
			}
			while (skipped);

			// The string quote characters are checked before the identifier quotes, so a character
			// in both starts a string.
			for (int forIdx = 0; forIdx < quotedIdentifierChars.Length; forIdx++)
			{
				char quotedIdentifierChar = quotedIdentifierChars[forIdx];
				if (c != quotedIdentifierChar)
					continue;
				sharpLineCommentStarted = (options & CustomLexerOptions.SkipStringValues) != 0;

				this.NextCharAndContinue();		// Skip opening quote
				// Without KeepStringQuotes the value starts after the opening quote.
				if ((options & CustomLexerOptions.KeepStringQuotes) == 0)
					posToken = curPos;

				bool qiGreen = false;
				char end = '\0';
				// When the previous token is the identifier q, the character after the quote picks
				// the closing delimiter, with bracket pairs mapped. A space, tab, CR or another
				// quote there turns this off.
				if ((options & CustomLexerOptions.AlternativeQuoting) != 0
					&& tok.Kind == TokenKind.Identifier && tok.ToString().ToLower(CultureInfo.InvariantCulture) == "q")
				{
					qiGreen = true;
					end = this.LookAhead0();
					if (end == quotedIdentifierChar || end == ' ' || end == '\t' || end == '\r')
						qiGreen = false;
					else if (end == '(')
						end = ')';
					else if (end == '[')
						end = ']';
					else if (end == '{')
						end = '}';
					else if (end == '<')
						end = '>';
				}

				// Example: q'[a'b]'. The inner quote only continues the loop while qiGreen holds;
				// ']' followed by a quote clears it, and the next quote ends the string.
				while (true)
				{
					c = this.NextChar();
					if (CheckEol(ref c))
					{
						endLineNumber++;
						endLineStart = errorCharNumber;
					}
					else if (c == '\\' && (options & CustomLexerOptions.BackslashEscaping) != 0)
					{
						// The backslash is kept and the following character is consumed and
						// appended below, so an escaped quote does not end the string.
						if (currentValueText != null)
							currentValueText.Append(c);
						//Skip the following character.
						c = this.NextChar();
					}
					else if (c == quotedIdentifierChar)
					{
						// A doubled quote is taken as one literal quote: both are consumed now and
						// collapsed at the end, so 'it''s' gives it's.
						if ((options & CustomLexerOptions.BracketQuotedEscaping) != 0 && this.LookAhead0() == quotedIdentifierChar)
						{
							if (currentValueText != null)
								currentValueText.Append(c);
							c = this.NextChar();
						}
						else
						{
							if ((options & CustomLexerOptions.KeepStringQuotes) != 0)
							{
								if (currentValueText != null)
									currentValueText.Append(c);
							}
							else
								tokenShift = 1;

							if (!qiGreen)
								break;
							continue;
						}
					}
					else if (qiGreen && c == end && this.LookAhead0() == quotedIdentifierChar)
						qiGreen = false;
					else if (c == char.MaxValue && IsEndOfSource())
						break;

					if (currentValueText != null)
						currentValueText.Append(c);
				}

				string s = null;
				// Under SkipStringValues no value is built, so the token's value is null.
				if (!sharpLineCommentStarted)
				{
					s = this.GetToken();
					if (s != null && (options & CustomLexerOptions.BracketQuotedEscaping) != 0)
						s = s.Replace(new string(quotedIdentifierChar, 2), quotedIdentifierChar.ToString());
				}
				else
				{
					sharpLineCommentStarted = false;
				}
				return new TokenInfo(TokenKind.String, s, 0, start, errorCharNumber,
					lineStart, lineNumber, endLineStart, endLineNumber);
			}

			// The single identifier quote closes with itself, while the double identifier quote
			// closes with bracketQuotedIdentifierChar, for example '[' with ']'.
			if (c == singleQuotedIdentifierChar || c == doubleQuotedIdentifierChar)
			{
				char quotedIdentifierChar = c == singleQuotedIdentifierChar
					? singleQuotedIdentifierChar : bracketQuotedIdentifierChar;

				this.NextCharAndContinue();		// Skip opening quote 
				bool keepQuotes = (options & CustomLexerOptions.KeepIdentifierQuotes) != 0;
				if (!keepQuotes)
					posToken = curPos;

				bool bracketedWasSeen = false;

				while (true)
				{
					c = this.NextChar();
					// The closing quote is tested before the line break and end checks.
					if (c == quotedIdentifierChar)
					{
						if ((options & CustomLexerOptions.SingleQuotedIdentifierDoubleSymboledEscaping) != 0 && this.LookAhead0() == quotedIdentifierChar)
						{
							bracketedWasSeen = true;
							if (currentValueText != null)
								currentValueText.Append(c);
							c = this.NextChar();
						}
						else
						{
							if (keepQuotes)
							{
								if (currentValueText != null)
									currentValueText.Append(c);
							}
							else
								tokenShift = 1;
							break;
						}
					}

					if (CheckEol(ref c))
					{
						endLineNumber++;
						endLineStart = errorCharNumber;
					}
					else if (c == char.MaxValue && IsEndOfSource())
						break;

					if (currentValueText != null)
						currentValueText.Append(c);
				}

				String token = this.GetToken();
				if ((options &
					CustomLexerOptions.SingleQuotedIdentifierDoubleSymboledEscaping) != 0 & bracketedWasSeen)
					token = token.Replace(new string(quotedIdentifierChar, 2), quotedIdentifierChar.ToString());

				return new TokenInfo(TokenKind.Identifier, token, 0, start, errorCharNumber,
					lineStart, lineNumber, endLineStart, endLineNumber);
			}

			// singleAtIdentifierChar stays '\0' unless the symbols table sets it. The name that
			// follows may be empty, giving an empty value when the prefix is stripped.
			if (c == singleAtIdentifierChar)
			{
				this.NextCharAndContinue();
				if ((options & CustomLexerOptions.KeepIdentifierQuotes) == 0)
					posToken = curPos;

				c = this.LookAhead0();
				if (Char.IsLetterOrDigit(c) || c == '_' || c == identifierStartChar || c == identifierPartChar)
					while (true)
					{
						this.NextCharAndContinue();

						if (currentValueText != null)
							currentValueText.Append(c);

						c = this.LookAhead0();

						if (Char.IsLetterOrDigit(c) || c == '_' || c == identifierStartChar || c == identifierPartChar)
							continue;

						break;
					}

				string variable = this.GetToken();
				if (variable != null && (options & CustomLexerOptions.UpperCaseKeywords) != 0)
					variable = variable.ToUpper(cultureInfo);
				else if (variable != null && (options & CustomLexerOptions.LowerCaseKeywords) != 0)
					variable = variable.ToLower(cultureInfo);

				return new TokenInfo(TokenKind.Identifier, variable, 0, start, errorCharNumber,
					lineStart, lineNumber, endLineStart, endLineNumber);
			}

			// Reads digits and then takes a fractional part only when the separator is followed by
			// a digit: "12.5" is one token, while in "12.x" the token is 12.
			if (c >= '0' && c <= '9')
			{
				while (true)
				{
					this.NextCharAndContinue();

					if (currentValueText != null)
						currentValueText.Append(c);

					c = this.LookAhead0();

					if (c >= '0' && c <= '9')
						continue;

					break;
				}

				if (IsMatchLookAheadTo(decimalPointSeparator))		// is {digit}+\.{digit}+
				{
					int l = decimalPointSeparator.Length;
					char lookAfter = this.LookAheadTo(l);
					if (lookAfter >= '0' && lookAfter <= '9')
					{
						if (currentValueText != null)
							currentValueText.Append(decimalPointSeparator);
						this.SkipChars(l);

						c = lookAfter;
						while (true)
						{
							this.NextCharAndContinue();

							if (currentValueText != null)
								currentValueText.Append(c);

							c = this.LookAhead0();

							if (c >= '0' && c <= '9')
								continue;

							break;
						}
					}
				}

				// Letters right after the digits turn the number into a word that may also contain
				// digits, '+' and '-', so "1e+5" or "10abc" becomes an Unknown token, or an
				// Identifier under NumbersAsIdentifiers.
				if (Char.IsLetter(c))
				{
					while (true)
					{
						this.NextCharAndContinue();

						if (currentValueText != null)
							currentValueText.Append(c);

						c = this.LookAhead0();

						if ((c >= '0' && c <= '9')
							|| c == '-' || c == '+' || Char.IsLetter(c))
							continue;

						break;
					}

					TokenKind kind = TokenKind.Unknown;
					if ((options & CustomLexerOptions.NumbersAsIdentifiers) == CustomLexerOptions.NumbersAsIdentifiers)
						kind = TokenKind.Identifier;
					return new TokenInfo(kind, this.GetToken(), 0, start, errorCharNumber,
						lineStart, lineNumber, endLineStart, endLineNumber);
				}

				// The text is parsed with the invariant format when the separator is the invariant
				// one, otherwise with the current culture. If parsing fails the string is kept as
				// the value.
				Object value = this.GetToken();
				try
				{
					if (value != null)
					{
						if (GetDecimalSeparator() == NumberFormatInfo.InvariantInfo.NumberDecimalSeparator)
							value = Convert.ToDecimal(value, NumberFormatInfo.InvariantInfo);
						else
							value = Convert.ToDecimal(value, NumberFormatInfo.CurrentInfo);
					}
				}
				catch { }

				return new TokenInfo(TokenKind.Number, value, 0, start, errorCharNumber,
					lineStart, lineNumber, endLineStart, endLineNumber);
			}

			if (Char.IsLetter(c) || c == '_' || c == identifierStartChar || c == identifierPartChar)
			{
				string s;
				CustomLexerOptions oldOptions = options;
				// Options are cleared during the scan so that GetToken and any Read inside it
				// ignore ProduceBytesOrTokens, which guarantees word text for the keyword lookup.
				options = CustomLexerOptions.None;
				try
				{
					while (true)
					{
						this.NextCharAndContinue();

						if (currentValueText != null)
							currentValueText.Append(c);

						c = this.LookAhead0();

						if (Char.IsLetterOrDigit(c) || c == '_' || c == identifierStartChar || c == identifierPartChar
							|| (c == '-' && (oldOptions & CustomLexerOptions.HyphenAsCharacter) == CustomLexerOptions.HyphenAsCharacter))
							continue;

						break;
					}
					s = this.GetToken();
				}
				finally
				{
					options = oldOptions;
				}

				// The lookup key is always upper-cased; the case options only change the returned
				// text.
				Object o;
				if ((options & CustomLexerOptions.UpperCaseKeywords) != 0)
				{
					s = s.ToUpper(cultureInfo);
					o = keywords[s];
				}
				else
				{
					o = keywords[s.ToUpper(cultureInfo)];
					if ((options & CustomLexerOptions.LowerCaseKeywords) != 0)
						s = s.ToLower(cultureInfo);
				}

				TokenKind tt = TokenKind.Keyword;
				// A word not in the table is an Identifier with value 0.
				if (o == null)
				{
					o = 0;
					tt = TokenKind.Identifier;
				}

				return new TokenInfo(tt, s, (int)o, start, errorCharNumber,
					lineStart, lineNumber, endLineStart, endLineNumber);
			}

			// Tries the longest candidate first and shortens it one character at a time. Example:
			// parSize 3 and "<=x" try "<=x", then "<=", and consume 2 characters if "<=" is known.
			string sBuf = this.SubString(parSize);
			{
				int iBufLength = sBuf.Length;
				while (iBufLength > 0)
				{
					Object o;

					// A resolver, when one is set, decides alone which strings are symbols; its
					// result must be a boxed int.
					if (getSymbolsHandler == null)
						o = symbols[sBuf];
					else
						o = getSymbolsHandler(sBuf);

					if (o != null)
					{
						SkipChars(iBufLength);
						return new TokenInfo(TokenKind.Symbol, sBuf, (int)o, start, errorCharNumber,
							lineStart, lineNumber, endLineStart, endLineNumber);
					}

					--iBufLength;
					sBuf = sBuf.Substring(0, iBufLength);
				}
				// If no prefix is a symbol, one character is consumed as a Character token.
				return new TokenInfo(TokenKind.Character, this.NextChar(), 0, start, errorCharNumber,
					lineStart, lineNumber, endLineStart, endLineNumber);
			}
		}

		/// <summary>
		/// Treats \r\n as one line break. The \n is consumed and chr becomes the \n, so
		/// callers do not count a second line.
		/// </summary>
		private bool CheckEol(ref char chr)
		{
			if (chr == '\n') 
				return true;

			if (chr == '\r')
			{
				// For \r\n the \r is appended here because the caller appends only the returned
				// \n; a lone \r still counts as a line break.
				StringBuilder saved = currentValueText;
				if (LookAhead0() == '\n')
				{
					if (saved != null)
						saved.Append(chr);
					SkipChars(1);
					chr = '\n';
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the raw text up to, but not including, the first occurrence of any of symbols as
		/// a Symbol token and makes it the current token. Each position is tested against the
		/// symbols in order, and if none is found the text runs to the end.
		/// </summary>
		public Token ReadUntil(params string[] symbols)
		{
			if (text == null)
				return Token.Error;

			prevTok = tok;
			// Any peeked token is dropped because scanning restarts from the end of tok.
			tokView = null;
			int lineStart = tok.GetEndLineOffset();
			int lineNumber = tok.GetEndLineNumber();
			int endLineStart = lineStart;
			int endLineNumber = lineNumber;
			if (textReader == null)
				curPos = errorCharNumber = tok.EndPosition;

			int start = errorCharNumber;
			posToken = curPos;
			tokenShift = 0;
			currentValueText = null;
			char c = this.LookAhead0();
			if (c == char.MaxValue && IsEndOfSource())
			{
				if (textReader != null)
					textReader.Close();
				return new TokenInfo(TokenKind.EOF, "", 0, start, start,
					lineStart, lineNumber, endLineStart, endLineNumber);
			}

			while (true)
			{
				bool found = false;
				foreach (String symbol in symbols)
					if (this.IsMatchLookAheadTo(symbol))
					{
						found = true;
						break;
					}

				if (found)
					break;

				c = this.NextChar();
				if (CheckEol(ref c))
				{
					endLineNumber++;
					endLineStart = errorCharNumber;
				}
				else if (c == char.MaxValue && IsEndOfSource())
					break;

				if (currentValueText != null)
					currentValueText.Append(c);
			}

			tok = new TokenInfo(TokenKind.Symbol, this.GetToken(), 0, start, errorCharNumber,
				lineStart, lineNumber, endLineStart, endLineNumber);
			return tok;
		}

		/// <summary>
		/// Scans the next token once and keeps it until NextToken or ReadUntil consumes or drops
		/// it.
		/// </summary>
		public Token PeekToken()
		{
			if (tokView == null)
				tokView = this.ViewTokenCustom(tok);
			return tokView;
		}

		public Token GetCurrentToken()
		{
			return tok;
		}

		public bool IsSourceNull()
		{
			return text == null;
		}

		public string GetSource()
		{
			// A reader source has no full text, only the current block, so an empty string is
			// returned.
			if (textReader != null)
				return "";
			return text;
		}

		/// <summary>
		/// Switches to a string source and drops the reader.
		/// </summary>
		public void SetSource(string value)
		{
			text = value;
			textReader = null;
			Reset();
		}

		public TextReader GetReader()
		{
			return textReader;
		}

		/// <summary>
		/// Clearing text makes Reset load the first block from the new reader.
		/// </summary>
		public void SetReader(TextReader value)
		{
			textReader = value;
			text = null;
			Reset();
		}

		public string GetStringQuoteChars()
		{
			return new String(quotedIdentifierChars);
		}

		/// <summary>
		/// Takes effect from the next scan; each character starts a string that closes with the
		/// same character.
		/// </summary>
		public void SetStringQuoteChars(string value)
		{
			quotedIdentifierChars = value.ToCharArray();
		}

		public int GetMaxOperatorLength()
		{
			return parSize;
		}

		/// <summary>
		/// Bounds how many characters the symbol lookup tries at once.
		/// </summary>
		public void SetMaxOperatorLength(int value)
		{
			parSize = value;
		}

		public Hashtable GetKeywords()
		{
			return keywords;
		}

		public Hashtable GetOperators()
		{
			return symbols;
		}

		public GetSymbolsHandler GetSymbolResolver()
		{
			return getSymbolsHandler;
		}

		public void SetSymbolResolver(GetSymbolsHandler value)
		{
			getSymbolsHandler = value;
		}

		/// <summary>
		/// '\0' marks an unset slot, so only the configured characters are returned.
		/// </summary>
		public char[] GetIdentifierChars()
		{
			if (identifierStartChar == '\0' && identifierPartChar == '\0')
				return new char[0];
			if (identifierPartChar == '\0')
				return new char[] { identifierStartChar };
			return new char[] { identifierStartChar, identifierPartChar };
		}

		public void SetIdentifierChars(char[] value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			switch (value.Length)
			{
				case 0:
					identifierStartChar = '\0';
					identifierPartChar = '\0';
					break;
				case 1:
					identifierStartChar = value[0];
					identifierPartChar = '\0';
					break;
				case 2:
					identifierStartChar = value[0];
					identifierPartChar = value[1];
					break;
				default:
					throw new ArgumentNullException("Lexer does not support more than two custom identifier chars.");
			}
		}

		public string GetStringQuote()
		{
			return singleQuotedIdentifierChar.ToString();
		}

		/// <summary>
		/// An empty or null value stores char.MaxValue, the same value the helpers return past the
		/// end of the source.
		/// </summary>
		public void SetStringQuote(string value)
		{
			if (value == null || value == "")
				singleQuotedIdentifierChar = char.MaxValue;
			else
				singleQuotedIdentifierChar = value[0];
		}

		public string GetQuotedIdentifierStart()
		{
			return doubleQuotedIdentifierChar.ToString();
		}

		public void SetQuotedIdentifierStart(string value)
		{
			if (value == null || value == "")
				doubleQuotedIdentifierChar = char.MaxValue;
			else
				doubleQuotedIdentifierChar = value[0];
		}

		public string GetQuotedIdentifierEnd()
		{
			return bracketQuotedIdentifierChar.ToString();
		}

		public void SetQuotedIdentifierEnd(string value)
		{
			if (value == null || value == "")
				bracketQuotedIdentifierChar = char.MaxValue;
			else
				bracketQuotedIdentifierChar = value[0];
		}

		public String[] GetLineCommentStarts()
		{
			return lineCommentStart;
		}

		/// <summary>
		/// The array is kept as given, not copied.
		/// </summary>
		public void SetLineCommentStarts(String[] value)
		{
			lineCommentStart = value;
		}

		public String GetBlockCommentStart()
		{
			return blockCommentStart;
		}

		public void SetBlockCommentStart(String value)
		{
			blockCommentStart = value;
		}

		public String GetBlockCommentEnd()
		{
			return blockCommentEnd;
		}

		public void SetBlockCommentEnd(String value)
		{
			blockCommentEnd = value;
		}

		public String GetDecimalSeparator()
		{
			return decimalPointSeparator;
		}

		/// <summary>
		/// Changes both where a number's fraction is recognized and which format parses it.
		/// </summary>
		public void SetDecimalSeparator(String value)
		{
			decimalPointSeparator = value;
		}
	}
}

/*
 * Splits a string into tokens for MacroExpansion. A letter or underscore followed by letters,
 * underscores and digits forms one token, "${" is joined into one token, and every other
 * character, including a space, is its own token. While InsideExpansion is set, a single- or
 * double-quoted run becomes one double-quoted token with its backslash escapes decoded. The reader
 * keeps a current character plus one character of lookahead, with line endings normalised to '\n'.
 * At the end the current character is '\0', and every later call returns "\0".
 */
using System;
using System.Text;

namespace SolbeTec.Core.Utils
{
	public class MELex
	{
		private string LexString { get; set; }
		/// <summary>
		/// This is the index of the next unread character, from 0 up to m_pEnd, and it feeds the
		/// lookahead.
		/// </summary>
		private int m_pCurrent { get; set; }
		private int m_pChar { get; set; }
		private int m_pNextChar { get; set; }
		private int m_pEnd { get; set; }
		private int m_line { get; set; }
		private int m_column { get; set; }
		private char m_currCh { get; set; }
		private char m_nextCh { get; set; }
		//
		public bool InsideExpansion { get; set; }
		//
		//
		public MELex(string _str)
		{
			LexString = _str;
			m_pCurrent = 0;
			m_pEnd = LexString.Length;
			m_line = 0;
			InsideExpansion = false;
			// Two advances are needed: the first fills only the lookahead, and the second moves it
			// into m_currCh. For an empty string both are '\0'.
			getNextCh();
			getNextCh();
		}
		//
		private void _getNextCh()
		{
			// Line and column advance when the character being left is a newline.
			if (this.m_currCh == '\n')
			{
				this.m_line++;
				this.m_column = 0;
			}
			this.m_currCh = this.m_nextCh;
			this.m_pChar = this.m_pNextChar;
			if (this.m_pCurrent < this.m_pEnd)
			{
				this.m_pNextChar = this.m_pCurrent;
				this.m_nextCh = this.LexString[this.m_pCurrent];
				this.m_pCurrent++;
				this.m_column++;
			}
			else
			{
				this.m_nextCh = '\0';
			}
			// For "\r\n" a further advance makes the '\n' current, and a lone '\r' becomes '\n'.
			if (this.m_currCh == '\r')
			{
				if (this.m_nextCh == '\n')
				{
					getNextCh();
					return;
				}
				this.m_currCh = '\n';
			}
		}
		//
		private bool isNumeric(int ch)
		{
			// Codes 48 to 57 are '0' to '9'; isHexadecimal adds 'a'-'f' (97-102) and 'A'-'F'
			// (65-70), and isOctal stops at '7' (55).
			return (ch >= 48 && ch <= 57);
		}
		//
		private bool isHexadecimal(int ch)
		{
			return ((ch >= 48 && ch <= 57) || (ch >= 97 && ch <= 102) || (ch >= 65 && ch <= 70));
		}
		//
		private bool isOctal(int ch)
		{
			return (ch >= 48 && ch <= 55);
		}
		//
		private bool isAlpha(int ch)
		{
			return ((ch >= 97 && ch <= 122) || (ch >= 65 && ch <= 90) || ch == 95);
		}
		//
		private void getNextCh()
		{
			this._getNextCh();
		}
		//
		private bool isIdStart(int ch)
		{
			return this.isAlpha(ch);
		}
		//
		private bool isUnicodeDigit(int ch)
		{
			return char.IsDigit(((char)ch));
		}

		//
		public string getNextTokenNoWS()
		{
			string _result = this.getNextToken();
			// Skips whitespace-only tokens but stops at the "\0" end token, so it cannot loop
			// forever at the end.
			while (_result != "\0" && _result.Trim().Length == 0)
			{
				_result = this.getNextToken();
			}
			return _result;
		}
		//
		public string getNextToken()
		{
			string result;
			StringBuilder stringBuilder = new StringBuilder();
			if (this.isIdStart(this.m_currCh))
			{
				// A digit cannot start a token, so "abc12" is one token while "12abc" starts with
				// the token "1".
				while (this.isIdStart(this.m_currCh) || this.isUnicodeDigit(this.m_currCh) || this.m_currCh == '\u200C' || this.m_currCh == '\u200D')
				{
					stringBuilder.Append(this.m_currCh);
					this.getNextCh();
				}
				result = stringBuilder.ToString();
			}
			else
			{
				// Outside a macro, a quote comes back as a one-character token.
				if (this.InsideExpansion && (this.m_currCh == '"' || this.m_currCh == '\''))
				{
					char quote = this.m_currCh;
					this._getNextCh();
					stringBuilder.Append("\"");
					while (this.m_currCh != '\0' && this.m_currCh != quote)
					{
						if (this.m_currCh == '\\')
						{
							this._getNextCh();
							switch (this.m_currCh)
							{
								// A backslash before a line break joins the lines and appends
								// nothing.
								case '\n':
									break;
								case 'n':
									stringBuilder.Append('\n');
									break;
								case 'r':
									stringBuilder.Append('\r');
									break;
								case 't':
									stringBuilder.Append('\t');
									break;
								case 'u':
									{
										int codePoint = 0;
										int digitCount;
										for (digitCount = 0; digitCount < 4; digitCount++)
										{
											if (!this.isHexadecimal(this.m_nextCh))
											{
												break;
											}
											codePoint *= 16;
											if (this.isNumeric(this.m_nextCh))
											{
												codePoint += this.m_nextCh - '0';
											}
											else
											{
												codePoint += (char.ToLower(this.m_nextCh) - 'a') + 10;
											}
											this._getNextCh();
										}
										stringBuilder.Append((char)codePoint);
										break;
									}
								case 'v':
									stringBuilder.Append('\v');
									break;
								case 'x':
									this._getNextCh();
									if (this.isHexadecimal(this.m_currCh))
									{
										char[] hexDigits = new char[3];
										hexDigits[0] = this.m_currCh;
										for (int i = 1; i < 2; i++)
										{
											if (!this.isHexadecimal(this.m_nextCh))
											{
												break;
											}
											this._getNextCh();
											hexDigits[i] = this.m_currCh;
										}
										stringBuilder.Append((char)Convert.ToInt32(new string(hexDigits).TrimEnd('\0'), 16));
									}
									break;
								case 'a':
									stringBuilder.Append('\a');
									break;
								case 'b':
									stringBuilder.Append('\b');
									break;
								case 'f':
									stringBuilder.Append('\f');
									break;
								default:
									if (this.isOctal(this.m_currCh))
									{
										char[] octalDigits = new char[4];
										octalDigits[0] = this.m_currCh;
										// Up to three octal digits are read and appended as the
										// character they give, e.g. \101 appends "A".
										for (int j = 1; j < 3; j++)
										{
											if (!this.isOctal(this.m_nextCh))
											{
												break;
											}
											this._getNextCh();
											octalDigits[j] = this.m_currCh;
										}
										stringBuilder.Append((char)Convert.ToInt32(new string(octalDigits).TrimEnd('\0'), 8));
									}
									else
									{
										// Any other escaped character is kept as written, so \"
										// gives a quote and \\ a backslash.
										stringBuilder.Append(this.m_currCh);
									}
									break;
							}
						}
						else
						{
							stringBuilder.Append(this.m_currCh);
						}
						this._getNextCh();
					}
					// Steps past the closing quote.
					this._getNextCh();
					stringBuilder.Append("\"");
					result = stringBuilder.ToString();
				}
				else
				{
					stringBuilder.Append(this.m_currCh);
					char currCh = this.m_currCh;
					if (this.m_currCh != '\0')
					{
						this._getNextCh();
					}
					// Only '$' directly followed by '{' becomes "${"; a lone '$' stays a
					// one-character token.
					if (currCh == '$' && this.m_currCh == '{')
					{
						stringBuilder.Append(this.m_currCh);
						this._getNextCh();
					}
					result = stringBuilder.ToString();
				}
			}
			return result;
		}
	}
}

using SolbeTec.Plugins.CodeEditor2.Model;

namespace SolbeTec.Plugins.CodeEditor2.Buffer
{
	/// <summary>
	/// The insert buffer provides a simple non-memory allocating write buffer
	/// for successive insertions. It works on the basis that we can enqueue
	/// successive writes to the same location in the code without it altering
	/// the state of the code editor. It provides a great memory win here because
	/// we can just append those written characters to the internal string-build and 
	/// then consume in a single large flush. 
	///
	/// To maintain safety, the buffer must be flushed under each keyboard action, for example
	/// a left arrow press.
	/// </summary>
	internal class InsertBuffer
	{
		#region Public Methods

		/// <summary>
		/// The insert position -1,-1 is a placeholder; the first Append replaces it.
		/// </summary>
		public InsertBuffer()
		{
			m_buffer = new char[kDefaultBufferSize];
			m_maxSize = kDefaultBufferSize;
			m_size = 0;
			m_insertPos = new TextPos(-1, -1);
		}

		// Check if this buffer is empty.
		public bool IsEmpty()
		{
			return m_size == 0;
		}

		// Get the number of characters in this buffer.
		public int Length
		{
			get { return m_size; }
		}

		// Get the final cursor position after an insertion.
		public CursorPosition GetEndPosition(TextBuffer buffer)
		{
			// The end column is the start column plus Length, which assumes that the buffered text
			// contains no line break.
			return new CursorPosition(m_insertPos.Line, m_insertPos.Column + Length, buffer);
		}

		/// <summary>
		/// Conditionally append text to the buffer at the provided
		/// insertion position.
		/// 
		/// If the text is successfully appended to the buffer then
		/// the function returns true. If for whatever reason the text
		/// doesn't fit then false is returned instead.
		/// </summary>
		public bool Append(string _text, TextPos _pos)
		{
			// A text that would go past the fixed ten-character capacity is refused, and nothing
			// is appended.
			if (m_size + _text.Length <= m_maxSize)
			{
				bool appended = false;

				// An empty buffer accepts any position; after that, only the position right after
				// the buffered text is accepted.
				if (m_size == 0)
				{
					m_insertPos = _pos;
					appended = true;
				}
				else if (_pos.Line == m_insertPos.Line && _pos.Column == m_insertPos.Column + m_size)
				{
					appended = true;
				}

				if (appended)
				{
					// Copy text into buffer
					_text.CopyTo(0, m_buffer, m_size, _text.Length);

					// Update properties
					m_size += _text.Length;

					return true;
				}
			}

			return false;
		}

		// Flush the buffer returning a text operation.
		public TextEditOp Flush()
		{
			// Flush on an empty buffer still returns an insert op with empty text at the last
			// position.
			string txt = new string(m_buffer, 0, m_size);

			var op = new TextInsertOp(false,
										m_insertPos.Line,
										m_insertPos.Column,
										m_insertPos.Line,
										m_insertPos.Column + txt.Length,
										false,
										txt);

			// Reset size. No need to reset m_insertPos, it gets reassigned on next insert
			m_size = 0;

			return op;
		}

		#endregion

		#region Private Members

		private const Int32 kDefaultBufferSize = 10;
		private Char[] m_buffer;
		private Int32 m_maxSize;
		private Int32 m_size;
		private TextPos m_insertPos;

		#endregion
	}

	// Provides a range of text with the length of its line feed.
	public struct Span
	{
		public Int32 Start { get; }
		public Int32 Length { get; }
		public Int32 LineFeedLength { get; }

		/// <summary>
		/// End is exclusive and does not include LineFeedLength.
		/// </summary>
		public Int32 End => Start + Length;

		public Span(Int32 start, Int32 length, Int32 lineFeedLength)
		{
			Start = start;
			Length = length;
			LineFeedLength = lineFeedLength;
		}
	}

	public struct LineSpan
	{
		public Int32 Line { get; }
		public Int32 Start { get; }
		public Int32 Length { get; }

		public Int32 End => Start + Length;


		public LineSpan(Int32 line, Int32 start, Int32 length)
		{
			Line = line;
			Start = start;
			Length = length;
		}
	}

	// Provides a representation of a cursor.
	public struct TextPos
	{
		public Int32 Line { get; }
		public Int32 Column { get; }

		public TextPos(Int32 _line, Int32 _col)
		{
			Line = _line;
			Column = _col;
		}

		/// <summary>
		/// Draw the cursor's string representation.
		/// </summary>
		public override string ToString()
		{
			return Line + ":" + Column;
		}
	}
}

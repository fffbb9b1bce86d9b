/*
 * Renders a table as text lines by running the same caller-supplied callback twice. Generate first
 * hands the callback a Measurer, which records the widest line in each column, the number of rows
 * and which rows were closed with EndHeading. It then hands the callback a Generator, which uses
 * those measurements to pad every cell and emit separator and content lines through outputLine.
 * The callback must describe the same rows and cells on both calls, because the Generator relies
 * on the widths, row count and heading indices from the first pass. GridStyle chooses the border
 * characters, padding and alignment.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace GMTool.Library;

public class AsciiArtTableFormatter
{
    /// <summary>
    /// Four characters that draw one kind of row: the left edge, the fill across a column, the
    /// border between columns and the right edge.
    /// </summary>
    public readonly record struct RowGraphicsStyle(
        char LeftEnd,
        char HorizontalBar,
        char Column,
        char RightEnd)
    {
        public char LeftEnd { get; init; } = LeftEnd;
        public char HorizontalBar { get; init; } = HorizontalBar;
        public char Column { get; init; } = Column;
        public char RightEnd { get; init; } = RightEnd;

        /// <summary>
        /// A style of four spaces counts as absent, and FlushRow then writes no separator line for
        /// it.
        /// </summary>
        public bool IsAbsent => LeftEnd == ' ' && HorizontalBar == ' ' && Column == ' ' && RightEnd == ' ';
    }
    
    public enum Align { Left, Right }
    
    /// <summary>
    /// TableTop, TableInterim, TableHeading and TableBottom draw separator lines, while
    /// TableDataRow draws content lines and its HorizontalBar is the pad character inside cells.
    /// ExtraValueSpacePadding adds one space on each side of a value, and DefaultAlignment applies
    /// to every column.
    /// </summary>
    public readonly record struct GridStyle(
        RowGraphicsStyle TableTop,
        RowGraphicsStyle TableInterim,
        RowGraphicsStyle TableHeading,
        RowGraphicsStyle TableBottom,
        RowGraphicsStyle TableDataRow,
        bool ExtraValueSpacePadding,
        Align DefaultAlignment)
    {
        public RowGraphicsStyle TableTop { get; init; } = TableTop;
        public RowGraphicsStyle TableInterim { get; init; } = TableInterim;
        public RowGraphicsStyle TableHeading { get; init; } = TableHeading;
        public RowGraphicsStyle TableBottom { get; init; } = TableBottom;
        public RowGraphicsStyle TableDataRow { get; init; } = TableDataRow;
        public bool ExtraValueSpacePadding { get; init; } = ExtraValueSpacePadding;
        public Align DefaultAlignment { get; init; } = DefaultAlignment;
    }

    public static readonly GridStyle AsciiGridStyle =
        new(
            TableTop: new RowGraphicsStyle('+', '-', '+', '+'),
            TableInterim: new RowGraphicsStyle('+', '-', '+', '+'),
            TableHeading: new RowGraphicsStyle('+', '=', '+', '+'),
            TableBottom: new RowGraphicsStyle('+', '-', '+', '+'),
            TableDataRow: new RowGraphicsStyle('|', ' ', '|', '|'),
            ExtraValueSpacePadding: true,
            DefaultAlignment: Align.Left);
    
    /// <summary>
    /// Rules appear only at the top, at the bottom and under headings, because the all-space
    /// interim style suppresses lines between rows; cells are separated by a space column character
    /// plus padding.
    /// </summary>
    public static readonly GridStyle AsciiHorizontalGridStyle =
        new(
            TableTop: new RowGraphicsStyle('-', '-', '-', '-'),
            TableInterim: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableHeading: new RowGraphicsStyle('=', '=', '=', '='),
            TableBottom: new RowGraphicsStyle('-', '-', '-', '-'),
            TableDataRow: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            ExtraValueSpacePadding: true,
            DefaultAlignment: Align.Left);
    
    public static readonly GridStyle UnicodeGridStyle =
        new(
            TableTop: new RowGraphicsStyle('┌', '─', '┬', '┐'),
            TableInterim: new RowGraphicsStyle('├', '─', '┼', '┤'),
            TableHeading: new RowGraphicsStyle('╞', '═', '╪', '╡'),
            TableBottom: new RowGraphicsStyle('└', '─', '┴', '┘'),
            TableDataRow: new RowGraphicsStyle('│', ' ', '│', '│'),
            ExtraValueSpacePadding: true,
            DefaultAlignment: Align.Left);
    
    public static readonly GridStyle UnicodeHorizontalGridStyle =
        new(
            TableTop: new RowGraphicsStyle('─', '─', '─', '─'),
            TableInterim: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableHeading: new RowGraphicsStyle('═', '═', '═', '═'),
            TableBottom: new RowGraphicsStyle('─', '─', '─', '─'),
            TableDataRow: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            ExtraValueSpacePadding: true,
            DefaultAlignment: Align.Left);
    
    /// <summary>
    /// No separator lines are drawn and cells are joined by commas without extra spaces, but values
    /// are still padded with spaces to the column width; the numeric variant pads on the left
    /// instead.
    /// </summary>
    public static readonly GridStyle PlainCSVGridStyle =
        new(
            TableTop: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableInterim: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableHeading: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableBottom: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableDataRow: new RowGraphicsStyle(' ', ' ', ',', ' '),
            ExtraValueSpacePadding: false,
            DefaultAlignment: Align.Left);
    public static readonly GridStyle PlainNumericCSVGridStyle =
        new(
            TableTop: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableInterim: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableHeading: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableBottom: new RowGraphicsStyle(' ', ' ', ' ', ' '),
            TableDataRow: new RowGraphicsStyle(' ', ' ', ',', ' '),
            ExtraValueSpacePadding: false,
            DefaultAlignment: Align.Right);
    
    /// <summary>
    /// Measurement must finish before generation, since the Generator takes its padding widths and
    /// separator lengths from the measured values.
    /// </summary>
    public static void Generate(
        GridStyle gridStyle,
        Action<AbstractTableBuilder> dataSource,
        Action<string> outputLine)
    {
        Measurer measurer = new();
        dataSource(measurer);
        Generator generator = new(gridStyle, measurer.Measurements, outputLine);
        dataSource(generator);
    }
    
    private class Measurer : AbstractTableBuilder
    {
        /// <summary>
        /// Index of the next cell within the current row, reset by End and EndHeading.
        /// </summary>
        private int m_columnIndex;
        /// <summary>
        /// A row is counted only when its first cell arrives, so a row closed without any cells is
        /// not counted.
        /// </summary>
        private int m_rowCount;

        /// <summary>
        /// Snapshots the lists into immutable collections; repeated heading indices collapse into
        /// one entry in the set.
        /// </summary>
        public Measurements Measurements =>
            new(
                MeasuredColumns: [..m_minColumnWidths],
                RowCount: m_rowCount,
                HeadingRows: [..m_headingRows]);
        
        /// <summary>
        /// The span argument is ignored, and each call occupies exactly one column.
        /// </summary>
        public override AbstractTableBuilder Cell(string s, int span = 1)
        {
            if (m_columnIndex == 0)
                m_rowCount += 1;
            
            // A multi-line value is as wide as its longest line, so "ab\ncdef" measures 4.
            int measuredLineLength = s.Length;
            
            // if the string value contains newline characters, measure it correctly
            if (s.Contains('\n'))
                measuredLineLength = s.Split('\n').Select(i => i.Length).Max();
            
            // Columns grow to the widest value seen, and a row with more cells than any earlier
            // row adds columns, so the column count is the maximum over all rows.
            if (m_columnIndex < m_minColumnWidths.Count)
                m_minColumnWidths[m_columnIndex] = Math.Max(m_minColumnWidths[m_columnIndex], measuredLineLength);
            else
                m_minColumnWidths.Add(measuredLineLength);
            
            m_columnIndex += 1;
            return this;
        }

        public override void End()
        {
            m_columnIndex = 0;
        }
        
        public override void EndHeading()
        {
            // Stores the zero-based index of the row just finished; the Generator compares it with
            // its own row counter.
            m_headingRows.Add(m_rowCount - 1);
            m_columnIndex = 0;
        }
        
        private List<int> m_minColumnWidths = [];
        private List<int> m_headingRows = [];
    };
    
    
    private readonly record struct Measurements(
        ImmutableArray<int> MeasuredColumns,
        int RowCount,
        ImmutableHashSet<int> HeadingRows);

    private class Generator : AbstractTableBuilder
    {
        public Generator(
            GridStyle gridStyle,
            Measurements measurements,
            Action<string> outputLine)
        {
            m_gridStyle = gridStyle;
            m_measurements = measurements;
            m_outputLine = outputLine;
            
            m_interimSeparator = BuildSeparatorRow(m_gridStyle.TableInterim);
            m_headingSeparator = BuildSeparatorRow(m_gridStyle.TableHeading);
        }

        private int NumColumns => m_measurements.MeasuredColumns.Length;
        
        public override AbstractTableBuilder Cell(string s, int span = 1)
        {
            // With nothing measured there is no layout, so cells are dropped.
            if (NumColumns == 0 || m_measurements.RowCount == 0)
                return this;
            
            // A row may not exceed the measured column count, so a second pass that sends more
            // cells than the first fails here.
            if (m_rowContent.Count == NumColumns)
                throw new Exception("Table builder cannot accept more cells for this row");
            
            m_rowContent.Add(s);
            return this;
        }

        public override void End()
        {
            FlushRow();
        }

        public override void EndHeading()
        {
            FlushRow();
        }

        /// <summary>
        /// Each column's fill spans its width plus two, matching the single space on each side when
        /// ExtraValueSpacePadding is on. For example, widths [3,5] with the ASCII top style give
        /// "+-----+-------+".
        /// </summary>
        private string BuildSeparatorRow(RowGraphicsStyle style)
        {
            StringBuilder sb = new StringBuilder();
            
            sb.Append(style.LeftEnd);
            
            for (int i = 0; i < NumColumns; i++)
            {
                sb.Append(style.HorizontalBar, m_measurements.MeasuredColumns[i] + 2);
                sb.Append(i < NumColumns - 1 ? style.Column : style.RightEnd);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds one physical line from one text piece per column. Edges that are spaces are
        /// omitted, and values are padded to the column width with the data-row fill but never
        /// truncated. For example, the ASCII style with widths [1,2] and cells "a","bb" gives "| a
        /// | bb |", while PlainCSVGridStyle gives "a,bb".
        /// </summary>
        private static string Format(
            GridStyle gridStyle,
            int numColumns,
            Measurements measurements,
            string[] rowContent)
        {
            StringBuilder sb = new StringBuilder();

            if (gridStyle.TableDataRow.LeftEnd != ' ')
                sb.Append(gridStyle.TableDataRow.LeftEnd);
            
            char pad = gridStyle.TableDataRow.HorizontalBar;
            
            for (int i = 0; i < numColumns; i++)
            {
                int width = measurements.MeasuredColumns[i];
                
                string value = gridStyle.DefaultAlignment == Align.Left
                    ? rowContent[i].PadRight(width, pad)
                    : rowContent[i].PadLeft(width, pad);
                    
                if (gridStyle.ExtraValueSpacePadding)
                    sb.Append(' ');
                
                sb.Append(value);

                if (gridStyle.ExtraValueSpacePadding)
                    sb.Append(' ');

                // if we are NOT on the last column
                if (i != numColumns - 1)
                    sb.Append(gridStyle.TableDataRow.Column);
                // if we ARE on the last column
                else if (gridStyle.TableDataRow.RightEnd != ' ')
                    sb.Append(gridStyle.TableDataRow.RightEnd);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Emits everything for one row: the separator above it, its content lines and, after the
        /// last measured row, the bottom line.
        /// </summary>
        private void FlushRow()
        {
            // Hack: if we haven't yet filled all the columns with data, throw in some empty content.
            // I wouldn't include this normally but the lack of strict rules around
            // table generation makes this hack necessary as a temporary measure
            while (m_rowContent.Count < NumColumns)
                m_rowContent.Add(string.Empty);

            if (m_currentRowIndex == 0)
            {
                // first row of table, draw the table top if it exists
                if (!m_gridStyle.TableTop.IsAbsent)
                    m_outputLine(BuildSeparatorRow(m_gridStyle.TableTop));
            }
            else
            {
                // if the row before this one is a heading row, draw the table heading separator if it exists
                if (m_measurements.HeadingRows.Contains(m_currentRowIndex - 1) && !m_gridStyle.TableHeading.IsAbsent)
                {
                    m_outputLine(m_headingSeparator);
                }
                // otherwise draw the table interim separator if it exists
                else if (!m_gridStyle.TableInterim.IsAbsent)
                {
                    // Also reached after a heading row when the heading style is absent.
                    m_outputLine(m_interimSeparator);
                }
            }

            // A row whose cells are all empty produces no content line, only its separators.
            GenerateParagraphsAccordingToLineBreaks(m_rowContent, m_outputLine,
                cellsContent =>
                    Format(
                        gridStyle: m_gridStyle,
                        numColumns: NumColumns,
                        measurements: m_measurements,
                        rowContent: cellsContent));

            // The bottom line depends on the measured row count, so it appears only when this pass
            // flushes exactly as many rows as the measuring pass counted.
            if (m_currentRowIndex == m_measurements.RowCount - 1)
            {
                // last row of table, draw the table bottom if it exists
                if (!m_gridStyle.TableBottom.IsAbsent)
                    m_outputLine(BuildSeparatorRow(m_gridStyle.TableBottom));
            }

            // Advance the row counter and reuse the buffer for the next row.
            m_currentRowIndex += 1;
            m_rowContent.Clear();
        }

        // when table cell text contains "line break" characters '\n',
        //   we will generate some lines with content so that the text
        //   appears to be on multiple lines
        private static void GenerateParagraphsAccordingToLineBreaks(
            List<string> columnParagraphs,
            Action<string> outputLine,
            Func<string[], string> formatCells)
        {
            // Each loop pass takes the text before the first '\n' of every cell and formats those
            // pieces as one line, until every remainder is empty; cells that run out early
            // contribute empty pieces. For example, cells "a\n\nb" and "x" produce lines from
            // ("a","x"), ("","") and ("b",""), and a trailing '\n' adds no blank line.
            string[] paragraphs = columnParagraphs.ToArray();

            while (paragraphs.Any(s => s.Length > 0))
            {
                var results = paragraphs
                    .Select(FrontLineAndRemainder)
                    .ToArray();

                string[] frontLines = results.Select(x => x.Line).ToArray();
                paragraphs = results.Select(x => x.Remainder).ToArray();
                
                string outputLineOfTableRow = formatCells(frontLines);       
                outputLine(outputLineOfTableRow);
            }
        }
        
        /// <summary>
        /// Splits at the first '\n' only; text without one is returned whole with an empty
        /// remainder.
        /// </summary>
        private static (string Line, string Remainder) FrontLineAndRemainder(string s)
        {
            int position = s.IndexOf('\n');
            if (position != -1)
            {
                string line = s[..position];
                string remainder = s[(position + 1)..];
                return (line, remainder);
            }
            
            return (s, string.Empty);
        }
        
        private readonly GridStyle m_gridStyle;
        private readonly Measurements m_measurements;
        private readonly Action<string> m_outputLine;
        
        /// <summary>
        /// Interim and heading separators are built once in the constructor because they repeat;
        /// the top and bottom lines are built when they are used.
        /// </summary>
        private readonly string m_interimSeparator;
        private readonly string m_headingSeparator;
        
        /// <summary>
        /// Number of rows flushed so far, which is also the current row's zero-based index.
        /// </summary>
        private int m_currentRowIndex;
        
        private List<string> m_rowContent = [];
    };
}

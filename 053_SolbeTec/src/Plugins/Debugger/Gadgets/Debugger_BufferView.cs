/*
 * Shows the contents of a debugger buffer as a dump of rows: a decimal offset column, numeric
 * columns in a chosen width and sign format, and a text column. The buffer id comes from a numeric
 * text box, and SetBuffer fetches the matching buffer from DebuggerManager. UpdateBufferPanel then
 * calls Reformat to work out the column layout, sizes the scroll panel, and has BuildRenderData
 * format only the rows visible at the current scroll position into two parallel string lists,
 * which RenderBufferPanel draws. Debugger break and tick events re-fetch the buffer each time they
 * fire, and the context menu changes the format and rebuilds the rows. Most methods use the
 * gadgets found in Callback_LayoutCreated, so the layout must exist before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GMDebug.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;
using SolbeTec.TextEditor;
using eMouseButtons = SolbeTec.Core.Utils.eMouseButtons;
using eGUISysFlags = SolbeTec.GUI.eSysFlags;
using ScrollPanel = SolbeTec.GUI.Gadgets.ScrollPanel;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
  internal class Debugger_BufferView : GUIBase, IGadget, IDebugView
  {
    /// <summary>
    /// Reads one column value at the reader's current position and returns it as text with a
    /// leading space, which Reformat counts in m_charspercolumn.
    /// </summary>
    private delegate string ReadBufferDel(DataBuffer _db);
    /// <summary>
    /// The order matters: Reformat indexes colsizes by this value, so byte1, byte2, byte4, float32
    /// and float64 take 1, 2, 4, 4 and 8 bytes per column.
    /// </summary>
    private enum eByteFormat
    {
      byte1,
      byte2,
      byte4,
      float32,
      float64
    }

    /// <summary>
    /// The order matters: Reformat indexes the byte1Column, byte2Column and byte4Column width
    /// tables by this value, in the order signed, unsigned, hex.
    /// </summary>
    private enum eSignFormat
    {
      signed,
      unsigned,
      hex,
    }

    private eByteFormat m_byteformat = eByteFormat.byte4;
    private eSignFormat m_signformat = eSignFormat.hex;
    /// <summary>
    /// A reusable reader that BuildRenderData points at a page and offset before each column read.
    /// It is disposed in Destroy.
    /// </summary>
    private DataBuffer m_dataBuffer = new DataBuffer();
    /// <summary>
    /// When true, Reformat derives m_numColumns from the panel width. When false, the count chosen
    /// in the combo box is kept.
    /// </summary>
    private bool m_autoColumns = true;

    /// <summary>
    /// The two flags are kept mutually exclusive: each context menu handler clears the other one.
    /// </summary>
    private bool m_numbersOnly;
    private bool m_textOnly;

    /// <summary>
    /// Parallel lists with one entry per visible row: the offset text and the number-plus-text data
    /// for that row.
    /// </summary>
    private List<string> m_posText = new List<string>();
    private List<string> m_dataText = new List<string>();

    /// <summary>
    /// Style-driven properties. The constructor sets their defaults, and the font is built from
    /// them once, in the constructor.
    /// </summary>
    [CSS("column_color", "", eCSSMode.Default)]
    public Colour ColumnColor { get; set; }

    [CSS("text_color", "", eCSSMode.Default)]
    public Colour TextColor { get; set; }

    [CSS("font_name", "", eCSSMode.Default)]
    public string FontName { get; set; }

    [CSS("font_size", "", eCSSMode.Default)]
    public int FontSize { get; set; }

    [CSS("font_aa", "", eCSSMode.Default)]
    public bool FontAA { get; set; }


    private ScrollPanel m_panel;
    private NumericTextBox m_textboxId;
    private ComboBox m_columnType;
    private Label m_labelType;
    private Label m_labelSize;
    private Label m_labelTell;
    private Label m_labelAlignment;

    private Button m_burger;

    private FontTTF m_font;
    /// <summary>
    /// Number of decimal digits in the buffer size. It is the width of the offset column in
    /// character slots.
    /// </summary>
    private int m_digitsOffset;
    private int m_numColumns;
    private float m_fontHeight;
    /// <summary>
    /// Width of the widest glyph among the measured digits. All layout treats every character as
    /// one slot of this width.
    /// </summary>
    private float m_slotWidth;

    private ReadBufferDel m_readBuffer;

    private int m_charspercolumn;
    private int m_bytesPerColumn;
    private int m_bytesPerLine;

    private bool m_visible;
    private yyBuffer m_buffer;
    private point m_lastUpdateParentSize;

    #region Read Format Delegates

    /// <summary>
    /// Each reader's field width plus its leading space matches Reformat's table value plus one.
    /// For example, 4-byte hex gives 8 hex digits plus a space, so the column is 9 slots, and
    /// 4-byte signed gives 11 plus 1, so 12.
    /// </summary>
    private readonly ReadBufferDel read4Hex = (_db) =>
    {
      var v = _db.ReadU32();
      return $" {v:X8}";
    };
    private readonly ReadBufferDel read2Hex = (_db) =>
    {
      var v = _db.ReadU16();
      return $" {v:X4}";
    };
    private readonly ReadBufferDel read1Hex = (_db) =>
    {
      var v = _db.ReadU8();
      return $" {v:X2}";
    };
    private readonly ReadBufferDel read4Float = (_db) =>
    {
      var v = _db.ReadSingle();
      return $" {v,14}";
    };
    private readonly ReadBufferDel read8Float = (_db) =>
    {
      var v = _db.ReadDouble();
      return $" {v,14:G6}";
    };
    private readonly ReadBufferDel read4S = (_db) =>
    {
      var v = _db.ReadS32();
      return $" {v,11}";
    };
    private readonly ReadBufferDel read2S = (_db) =>
    {
      var v = _db.ReadS16();
      return $" {v,6}";
    };
    private readonly ReadBufferDel read1S = (_db) =>
    {
      var v = _db.ReadS8();
      return $" {v,4}";
    };
    private readonly ReadBufferDel read4U = (_db) =>
    {
      var v = _db.ReadU32();
      return $" {v,10}";
    };
    private readonly ReadBufferDel read2U = (_db) =>
    {
      var v = _db.ReadU16();
      return $" {v,5}";
    };
    private readonly ReadBufferDel read1U = (_db) =>
    {
      var v = _db.ReadU8();
      return $" {v,3}";
    };

    #endregion

    /// <summary>
    /// Font metrics are computed before the layout loads, because the layout callbacks size rows
    /// and columns from them. OnLayoutCreated is hooked before AddLayout and LayoutCreated run.
    /// </summary>
    public Debugger_BufferView()
    {
      ColumnColor = Colour.SlateGrey;
      TextColor = Colour.White;
      FontName = "Droid Sans Mono";
      FontSize = 8;
      FontAA = true;

      StyleName = "debugger_buffer_view";
      m_font = FontManager.GetFont(FontName, FontSize, default, FontAA ? eRenderMode.Clear : eRenderMode.Mono);
      m_fontHeight = m_font.FontForCurrentDPI().FontHeight;
      m_slotWidth = m_font.FontForCurrentDPI().GetGlyphWidths("012346789").Max(_w => _w.glyphWidth);

      // The same handler serves break, realtime tick and tick, so the shown contents follow the
      // running program. Destroy removes all three.
      DebuggerManager.OnBreak.DoEveryTime(UpdateCurrentBuffer);
      DebuggerManager.OnRealtimeTick.DoEveryTime(UpdateCurrentBuffer);
      DebuggerManager.OnTick.DoEveryTime(UpdateCurrentBuffer);

      OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);
      AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_BufferView")), null);
      LayoutCreated();
    }

    /// <summary>
    /// Clearing the buffer makes UpdateBufferPanel hide the data, so the render shows the
    /// none-selected text.
    /// </summary>
    public void Reset()
    {
      SetBuffer(null);
    }

    /// <summary>
    /// Looks up the gadgets by name. Any of them may be absent from the layout, which is why the
    /// later uses are null-checked.
    /// </summary>
    private void Callback_LayoutCreated()
    {
      m_burger = FindGadget<Button>("btn_burger");
      m_panel = FindGadget<ScrollPanel>("data_panel");

      m_labelAlignment = FindGadget<Label>("label_alignment");
      m_textboxId = FindGadget<NumericTextBox>("textbox_id");
      m_columnType = FindGadget<ComboBox>("combo_columns");
      m_labelType = FindGadget<Label>("label_type");
      m_labelSize = FindGadget<Label>("label_size");
      m_labelTell = FindGadget<Label>("label_tell");

      m_textboxId?.OnValueChanged.DoEveryTime((_value) => { SetBuffer((int)m_textboxId.Value); });
      if (m_columnType != null)
      {
        m_columnType.OnSelectionChange.DoEveryTime(ComboBox_ColumnTypeChanged);
        // Selecting item 0 goes through ComboBox_ColumnTypeChanged's index-0 branch, so the view
        // starts in automatic column mode.
        m_columnType.SelectionListBox.SelectListItem(0, true);
      }
      m_burger?.OnButtonClick.DoEveryTime(() => { AddBufferContextMenu(m_panel); });

      if (m_panel != null)
      {
        m_panel.OnMouseUp.DoEveryTime(BufferPanelMouseUp);
        m_panel.OnClientRender.DoEveryTime(RenderBufferPanel);
        m_panel.OnPostLayoutUpdate.DoEveryTime(LayoutUpdate);

        if (m_panel.parent != null)
        {
          m_panel.parent.OnScroll.DoEveryTime(BufferParentPanelScrolled);
          // Gives the parent scroller one-text-line scroll steps before the first buffer is shown.
          UpdateScrollBars();
        }
      }

      // Shows buffer id 0 once the gadgets are wired.
      SetBuffer(0);
    }

    /// <summary>
    /// Any mouse release while the panel is hovered opens the format menu. The button is not
    /// checked.
    /// </summary>
    private void BufferPanelMouseUp(float _mousex, float _mousey, eMouseButtons _buttons)
    {
      if ((m_panel.SysFlags & eGUISysFlags.MouseHover) != 0)
        AddBufferContextMenu(m_panel);
    }

    /// <summary>
    /// Rebuilds only when the parent size has changed, because the automatic column count and the
    /// visible row count depend on it.
    /// </summary>
    private void LayoutUpdate(bool _updated, rect _contentarea, rect _cliparea)
    {
      if (m_lastUpdateParentSize == ParentDimensions) return;
      m_lastUpdateParentSize = new point(ParentDimensions);
      UpdateBufferPanel();
    }

    /// <summary>
    /// Builds the format menu each time it opens, with check marks taken from the current state.
    /// The set and sign handlers ignore unchecking, so clicking the active entry leaves the format
    /// unchanged.
    /// </summary>
    private void AddBufferContextMenu(GUIBase _attach)
    {
      var menu = new ContextMenu();

      Action<bool, eByteFormat> set = (_checked, _f) =>
      {
        if (!_checked)
          return;

        m_byteformat = _f;
        UpdateBufferPanel();
      };
      Action<bool, eSignFormat> sign = (_checked, _f) =>
      {
        if (!_checked)
          return;

        m_signformat = _f;
        UpdateBufferPanel();
      };

      menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_textOnly"), m_textOnly, (_checked) =>
      {
        m_textOnly = _checked;
        m_numbersOnly = false;
        UpdateBufferPanel();
      });
      menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_numbersOnly"), m_numbersOnly, (_checked) =>
      {
        m_numbersOnly = _checked;
        m_textOnly = false;
        UpdateBufferPanel();
      });
      menu.AddSeparator();
      menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_" + eByteFormat.byte1), m_byteformat == eByteFormat.byte1, _checked => set(_checked, eByteFormat.byte1));
      menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_" + eByteFormat.byte2), m_byteformat == eByteFormat.byte2, _checked => set(_checked, eByteFormat.byte2));
      menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_" + eByteFormat.byte4), m_byteformat == eByteFormat.byte4, _checked => set(_checked, eByteFormat.byte4));
      menu.AddSeparator();
      menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_" + eByteFormat.float32), m_byteformat == eByteFormat.float32, _checked => set(_checked, eByteFormat.float32));
      menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_" + eByteFormat.float64), m_byteformat == eByteFormat.float64, _checked => set(_checked, eByteFormat.float64));
      menu.AddSeparator();

      var entry = menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_" + eSignFormat.hex), m_signformat == eSignFormat.hex, _checked => sign(_checked, eSignFormat.hex));
      // The float readers ignore m_signformat, so the sign entries are disabled and shown
      // unchecked while a float format is active.
      if (m_byteformat == eByteFormat.float32 || m_byteformat == eByteFormat.float64)
      {
        entry.Active = false;
        entry.Checked = false;
      }

      entry = menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_" + eSignFormat.signed), m_signformat == eSignFormat.signed, _checked => sign(_checked, eSignFormat.signed));
      if (m_byteformat == eByteFormat.float32 || m_byteformat == eByteFormat.float64)
      {
        entry.Active = false;
        entry.Checked = false;
      }

      entry = menu.AddCheckBoxEntry(Language.GetString("Debugger_Buffer_" + eSignFormat.unsigned), m_signformat == eSignFormat.unsigned, _checked => sign(_checked, eSignFormat.unsigned));
      if (m_byteformat == eByteFormat.float32 || m_byteformat == eByteFormat.float64)
      {
        entry.Active = false;
        entry.Checked = false;
      }

      menu.ActivateMenuAtMousePos(_attach, false);
    }

    /// <summary>
    /// Re-reads by the id in the text box, so edits to the buffer appear after each break or tick.
    /// </summary>
    private void UpdateCurrentBuffer()
    {
      SetBuffer((int)m_textboxId.Value);
    }

    private void SetBuffer(int _buffId)
    {
      // Whatever GetBuffer yields is passed on, including null, which SetBuffer shows as no
      // selection.
      DebuggerManager.GetBuffer(_buffId, out var buff);
      SetBuffer(buff);
    }

    /// <summary>
    /// Stores the buffer, rebuilds the rows, and fills each info label with the buffer's type,
    /// size, seek position and alignment, or with "-" when there is no buffer.
    /// </summary>
    private void SetBuffer(yyBuffer _buff)
    {
      m_buffer = _buff;
      UpdateBufferPanel();
      DirtyLayout();

      if (m_labelType != null)
        m_labelType.LocalisationArguments = new[] { _buff == null ? "-" : _buff.GetBufferType() };
      if (m_labelSize != null)
        m_labelSize.LocalisationArguments = new[] { _buff == null ? "-" : _buff.Size.ToString() };
      if (m_labelTell != null)
        m_labelTell.LocalisationArguments = new[] { _buff == null ? "-" : _buff.SeekPos.ToString() };
      if (m_labelAlignment != null)
        m_labelAlignment.LocalisationArguments = new[] { _buff == null ? "-" : _buff.Alignment.ToString() };
    }


    /// <summary>
    /// One scroll step equals one text row, which keeps BuildRenderData's scroll-to-row division
    /// aligned.
    /// </summary>
    private void UpdateScrollBars()
    {
      var scroller = m_panel.parent as ScrollPanel;
      if (scroller != null)
      {
        foreach (var bar in scroller.ScrollBars)
        {
          if (bar != null)
          {
            bar.WheelIncrement = m_fontHeight;
            bar.MouseMoveIncrement = m_fontHeight;
            bar.FlowIncrement = m_fontHeight;
            bar.ButtonIncrement = m_fontHeight;
          }
        }
      }
    }

    /// <summary>
    /// Only the visible rows are formatted, so a vertical scroll needs a rebuild.
    /// </summary>
    private void BufferParentPanelScrolled(eGUIDirection _scrolldirection, float _scrollvalue)
    {
      if (_scrolldirection == eGUIDirection.Vertical)
        UpdateBufferPanel();
    }


    /// <summary>
    /// Index 0 means automatic columns. Any other item's text is parsed as a fixed column count,
    /// and text that is not a number changes nothing. The panel is rebuilt only when the mode or
    /// the count actually changes.
    /// </summary>
    private void ComboBox_ColumnTypeChanged(GUIBase _selection)
    {
      var index = m_columnType.SelectionListBox.GetListItemIndex(_selection);
      var dirty = false;

      if (index == 0)
      {
        dirty = !m_autoColumns;
        m_autoColumns = true;
      }
      else
      {
        //NOTE: Get selection that far, because maybe you selected via combobox and not via item selection
        if (int.TryParse(m_columnType.ValueToString(), out var val))
        {
          dirty = m_numColumns != val || !m_autoColumns;
          m_numColumns = val;
          m_autoColumns = false;
        }
      }

      if (dirty)
        UpdateBufferPanel();
    }

    /// <summary>
    /// Sizes the content panel so the parent can scroll, then rebuilds the visible rows. A null
    /// Height or Width lets the layout size the panel instead.
    /// </summary>
    private void UpdateBufferPanel()
    {
      if (m_panel == null) return;

      if (m_buffer != null)
      {
        m_visible = true;

        if (Reformat(m_buffer) && m_bytesPerLine > 0)
        {
          // The row count is rounded up, with one spare row added. For example, Size 100 at 16
          // bytes per line gives 99/16 = 6, plus 2, so 8 rows of font height.
          var height = (((m_buffer.Size - 1) / m_bytesPerLine) + 2) * m_fontHeight;
          if (height > m_panel.parent.RelativeClipRect.h)
          {
            var h = new GUIMeasurement(height, eGUIMeasurementMode.Pixels);
            if (m_panel.Height != h)
              m_panel.Height = h;
          }
          else if (m_panel.Height != null)
          {
            // When all the rows fit, the vertical clip offset is reset so the view is not left
            // scrolled past the shortened content.
            m_panel.parent.Layout.ClipOffsetY = 0;
            m_panel.Height = null;
          }

          if (!m_autoColumns)
          {
            // Fixed column mode needs each column's number slots plus its text slots, and the
            // offset column adds digits + 1 slots. For example, 8 columns of 4-byte hex is 8 × (9
            // + 4) = 104 slots plus the offset.
            var width = m_numColumns * (m_charspercolumn + m_bytesPerColumn) * m_slotWidth;
            width += (m_digitsOffset + 1) * m_slotWidth;
            if (width > m_panel.parent.RelativeClipRect.w)
            {
              var w = new GUIMeasurement(width, eGUIMeasurementMode.Pixels);
              if (m_panel.Width != w)
                m_panel.Width = w;
            }
            else if (m_panel.Width != null)
            {
              m_panel.parent.Layout.ClipOffsetX = 0;
              m_panel.Width = null;
            }
          }
          else if (m_panel.Width != null)
          {
            m_panel.parent.Layout.ClipOffsetX = 0;
            m_panel.Width = null;
          }

        }
        else
        {
          if (m_panel.Height != null)
          {
            m_panel.parent.Layout.ClipOffsetY = 0;
            m_panel.Height = null;
          }

          if (m_panel.Width != null)
          {
            m_panel.parent.Layout.ClipOffsetX = 0;
            m_panel.Width = null;
          }
        }

        BuildRenderData();
      }
      else
      {
        m_visible = false;

        if (m_panel.Height != null)
          m_panel.Height = null;
        if (m_panel.Width != null)
          m_panel.Width = null;
      }

      var scroller = m_panel.parent as ScrollPanel;
      if (scroller != null)
      {
        // Horizontal scrolling is turned on only when the panel's fixed width is wider than the
        // space its parent gives it.
        if (m_panel.Width == null || m_panel.Width.ToPixels(this) <= m_panel.ParentDimensions.x)
          scroller.ScrollPanelFlags &= ~eScrollPanelFlags.HorizontalScroll;
        else
        {
          scroller.ScrollPanelFlags |= eScrollPanelFlags.HorizontalScroll;
          UpdateScrollBars();
        }
      }

      m_panel.RequireRender = true;
    }

    /// <summary>
    /// Draws the cached rows from the scroll position down until past the bottom edge. Each row's
    /// data is drawn m_digitsOffset slots to the right of its offset text.
    /// </summary>
    private void RenderBufferPanel(TimeSpan _deltatime, rect _contentarea)
    {
      var baseY = 0f;
      var baseX = 2f;

      if (!m_visible)
      {
        TextRenderer.DrawText(Language.GetString("Debugger_Buffer_NoneSelected", m_textboxId == null ? 0 : m_textboxId.Value), baseX, baseY, m_font.FontForCurrentDPI(), eFontAlign.Left, eFontAlign.Top, ColumnColor);
        return;
      }


      var start = m_panel.parent.VerticalScrollValue;
      var stop = start + m_panel.ParentDimensions.y;

      // Starts drawing at the scroll position, so the first cached row, which BuildRenderData took
      // from that same position, appears at the top of the view.
      baseY = (start / m_fontHeight) * m_fontHeight;

      var renderFont = m_font.FontForCurrentDPI();
      var index = 0;
      while (index < m_posText.Count && baseY <= stop)
      {
        TextRenderer.DrawText(m_posText[index], baseX, baseY, renderFont, eFontAlign.Left, eFontAlign.Top, ColumnColor);

        var offX = baseX + m_slotWidth * m_digitsOffset;
        TextRenderer.DrawText(m_dataText[index], offX, baseY, renderFont, eFontAlign.Left, eFontAlign.Top, TextColor);

        ++index;
        baseY += m_fontHeight;
      }
    }

    /// <summary>
    /// Formats only the rows from the current scroll position to one past the visible height. For
    /// example, font height 10, scroll 35 and height 100 give rows 3 to 13, starting at byte 3 ×
    /// bytesPerLine.
    /// </summary>
    private void BuildRenderData()
    {
      var sb = new StringBuilder();
      m_dataText = new List<string>();
      m_posText = new List<string>();

      var startLine = (int)(m_panel.parent.VerticalScrollValue / m_fontHeight);
      var endLine = startLine + (int)(m_panel.ParentDimensions.y / m_fontHeight);

      var start = startLine * m_bytesPerLine;

      for (var line = startLine; line <= endLine; ++line)
      {
        // Stops at the end of the buffer, so the lists can hold fewer rows than fit in the view.
        if (start >= m_buffer.Size)
          break;

        // Zero-padded decimal offset. With a size of 1000 the width is 4 digits, so byte 16 prints
        // as "0016".
        var pos = string.Format("{0:d" + m_digitsOffset + "}", start);
        m_posText.Add(pos);

        var buffPos = start;
        sb.Length = 0;
        if (!m_textOnly)
        {
          for (var col = 0; col < m_numColumns; ++col)
          {
            // The buffer is read in 1024-byte pages. For example, byte 1500 is page 1, offset 1500
            // − 1024 = 476.
            var pgIndex = start >> 10;
            var pgData = m_buffer.GetData(pgIndex);
            if (pgData != null && start < m_buffer.Size)
            {
              var pgOffset = start - (pgIndex << 10);
              m_dataBuffer.Set(pgData, pgOffset);
              var read = m_readBuffer(m_dataBuffer);
              sb.Append(read);
            }
            else
              sb.Append(' ', m_charspercolumn);

            start += m_bytesPerColumn;
          }
        }

        if (!m_numbersOnly)
        {
          // The text part goes back to the row's first byte and prints one character per byte,
          // with control characters shown as '.'.
          start = buffPos;
          sb.Append(' ');
          for (var col = 0; col < m_bytesPerLine; ++col)
          {
            var pgIndex = start >> 10;
            var pgData = m_buffer.GetData(pgIndex);
            if (pgData != null && start < m_buffer.Size)
            {
              var pgOffset = start - (pgIndex << 10);
              var chr = (char)pgData[pgOffset];
              sb.Append(char.IsControl(chr) ? '.' : chr);
            }
            else
              sb.Append(' ');

            ++start;
          }
        }

        m_dataText.Add(sb.ToString());
      }
    }

    /// <summary>
    /// Sets the offset width, column widths, the reader delegate and the bytes per line from the
    /// current format flags. It always returns true.
    /// </summary>
    private bool Reformat(yyBuffer _buff)
    {
      // Size 1000 gives log10 of 3, plus 1, so 4 digits.
      m_digitsOffset = (int)Math.Log10(_buff.Size) + 1;

      #region Char Per Column 
      m_charspercolumn = 0;
      var byte4Column = new[] { 11, 10, 8 };
      var byte2Column = new[] { 6, 5, 4 };
      var byte1Column = new[] { 4, 3, 2 };
      // In text-only mode no reader is set, the width ends up as 1 after the increment, and each
      // "column" is a single byte.
      if (m_textOnly)
      {
        m_charspercolumn = 0;
        m_readBuffer = null;
      }
      else
        switch (m_byteformat)
        {
          case eByteFormat.byte1:
            {
              m_charspercolumn = byte1Column[(int)m_signformat];
              switch (m_signformat)
              {
                case eSignFormat.hex:
                  m_readBuffer = read1Hex;
                  break;
                case eSignFormat.signed:
                  m_readBuffer = read1S;
                  break;
                case eSignFormat.unsigned:
                  m_readBuffer = read1U;
                  break;
              }
            }
            break;

          case eByteFormat.byte2:
            {
              m_charspercolumn = byte2Column[(int)m_signformat];
              switch (m_signformat)
              {
                case eSignFormat.hex:
                  m_readBuffer = read2Hex;
                  break;
                case eSignFormat.signed:
                  m_readBuffer = read2S;
                  break;
                case eSignFormat.unsigned:
                  m_readBuffer = read2U;
                  break;
              }
            }
            break;
          case eByteFormat.byte4:
            {
              m_charspercolumn = byte4Column[(int)m_signformat];
              switch (m_signformat)
              {
                case eSignFormat.hex:
                  m_readBuffer = read4Hex;
                  break;
                case eSignFormat.signed:
                  m_readBuffer = read4S;
                  break;
                case eSignFormat.unsigned:
                  m_readBuffer = read4U;
                  break;
              }
            }
            break;
          case eByteFormat.float32:
            {
              m_charspercolumn = 14;
              m_readBuffer = read4Float;
            }
            break;
          case eByteFormat.float64:
            {
              m_charspercolumn = 14;
              m_readBuffer = read8Float;
            }
            break;
        }
      // Adds one slot for the leading space every reader writes.
      ++m_charspercolumn;
      #endregion

      #region Bytes Per Column
      var colsizes = new[] { 1, 2, 4, 4, 8 };
      m_bytesPerColumn = m_textOnly ? 1 : colsizes[(int)m_byteformat];
      #endregion

      if (m_autoColumns)
      {

        #region Calculate bytes per line
        // Available width is the clip width minus the offset column (digits + 1 slots). When text
        // is also shown, one separator slot (plus a pixel) is removed, and each column also needs
        // bytesPerColumn text slots.
        var width = m_panel.parent.RelativeClipRect.w;
        width -= (int)(m_slotWidth * (m_digitsOffset + 1));

        float colwidth;
        if (!m_textOnly)
        {
          colwidth = m_charspercolumn * m_slotWidth;
          if (!m_numbersOnly)
          {
            width -= (int)m_slotWidth + 1;
            colwidth += m_bytesPerColumn * m_slotWidth;
          }
        }
        else
          colwidth = m_slotWidth;

        // For example, width 400, slot 6 and 4 digits leave 370. With 4-byte hex plus text the
        // column is 54 + 24 = 78 wide, and 363 / 78 gives 4 columns, so 16 bytes per line.
        m_numColumns = (int)(width / colwidth);
      }
      #endregion

      m_bytesPerLine = m_bytesPerColumn * m_numColumns;

      return true;
    }

    /// <summary>
    /// Disposes the reader and unhooks the debugger events so they no longer call into this gadget.
    /// </summary>
    public override void Destroy()
    {
      if (m_dataBuffer != null)
      {
        m_dataBuffer.Dispose();
        m_dataBuffer = null;
      }
      DebuggerManager.OnBreak.Remove(UpdateCurrentBuffer);
      DebuggerManager.OnRealtimeTick.Remove(UpdateCurrentBuffer);
      DebuggerManager.OnTick.Remove(UpdateCurrentBuffer);
      base.Destroy();
    }

    /// <summary>
    /// Layout load, add and save are handed to the shared LayoutManager helpers for this gadget
    /// type.
    /// </summary>
    public void Load(System.Xml.XmlElement _node)
    {
      LayoutManager.BasicLoad<Debugger_BufferView>(this, _node);
    }

    public void AddLayout(System.Xml.XmlElement _node, LayoutInstanceID _instance)
    {
      LayoutManager.BasicAddLayout<Debugger_BufferView>(this, _node, _instance);
    }

    public System.Xml.XmlElement Save(System.Xml.XmlElement _parentNode, System.Xml.XmlDocument _parentDocument)
    {
      return LayoutManager.BasicSave(this, _parentNode, _parentDocument);
    }
  }
}

/*
 * Puts a find-and-replace bar over a text editor's document window, keeps a list of matches in one
 * editor or in all of them, highlights the matches and moves or replaces through them.
 * CreateWindow builds the bar from a layout and wires its gadgets. It then subscribes to document,
 * selection and cursor events in every editor of the window, and each of those events leads back
 * to DiscoverOccurrences. DiscoverOccurrences rebuilds the ordered occurrences list and its
 * highlight groups, and the next, previous and replace commands walk that list starting from
 * lastActivePanel's cursor or selection. Only one bar is open per document window: components
 * without a bar pass their commands to the sibling that has one. A one-shot flag lets the search's
 * own cursor and selection moves happen without dropping the selection-scope highlight.
 */
using Core.CoreOS.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Utils;
using static SolbeTec.Utils.SearchReplace;

namespace SolbeTec.Plugins.CodeEditor2.Components
{
	/// <summary>
	/// Per-panel component; only the component that opened the bar holds m_window and the event
	/// subscriptions that CreateWindow makes.
	/// </summary>
	public sealed class SearchAndReplaceComponent : TextEditorComponent
	{
		public override int Priority => 50;

		/// <summary>
		/// Root grid of the bar; null while no bar is open, and every command tests it to decide
		/// whether it owns the bar.
		/// </summary>
		private SolbeTec.GUI.Gadgets.Grid m_window;
		private Label lblRegexError;
		private ComboBox m_searchCombobox;
		private ComboBox m_replaceCombobox;
		private TextBox m_searchTextbox;
		private TextBox m_replaceTextbox;
		private ToggleButton m_caseSensitive;
		private ToggleButton m_wholeWord;
		private ToggleButton btnRegex;
		private CheckBox m_selectionOnly;

		/// <summary>
		/// Panel whose cursor or selection anchors next, previous and replace; it follows the
		/// active panel and the panel of the last selected match.
		/// </summary>
		private TextEditorPanel lastActivePanel;
		/// <summary>
		/// Matches ordered by editor, then line, then character index; the next and previous
		/// searches depend on this order.
		/// </summary>
		private IReadOnlyList<Occurrence> occurrences;
		private HighlightGroupGroup occurrenceHighlights;
		/// <summary>
		/// Highlight of the selection that bounds a selection-only search. It keeps the search
		/// scope after the real selection has moved onto a match.
		/// </summary>
		private HighlightGroupGroup selectionGhostHighlights;
		/// <summary>
		/// Set just before the search moves the cursor or selection itself, so the next discard
		/// handler consumes it and leaves the ghost highlight in place.
		/// </summary>
		private bool suppressSelectionGhostDiscardOneshot;
		/// <summary>
		/// While true, DiscoverOccurrences returns at once.
		/// </summary>
		private bool suppressDiscovery;
		private readonly OrderedShortcutCollection shortcuts;
		
		/// <summary>
		/// True after a next or previous move, and cleared by any cursor move.
		/// ReplaceNextOccurrence uses it to replace the match already at the selection instead of
		/// skipping past it.
		/// </summary>
		private bool wasJustFound;

		/// <summary>
		/// The search window object.
		/// </summary>
		public GUIBase SearchWindow => this.m_window;

		public SearchAndReplaceComponent(TextEditorPanel panel)
			: base(panel)
		{
			// History changes refresh the dropdowns of an open bar; Destroy removes this
			// subscription.
			SearchReplace.OnSearchHistoryUpdated.DoEveryTime(this.OnSearchHistoryUpdated);
			// Shortcuts are tried only while this component's panel has focus. Next and previous
			// triggered from the keyboard move focus to the panel that holds the match.
			this.shortcuts = new OrderedShortcutCollection(() => this.Panel.Focused,
				("FindInEditor", () => this.CreateWindow(false)),
				("ReplaceInEditor", () => this.CreateWindow(true)),
				("Cancel", CloseWindow),
				("Search Next", () => this.MoveToNextOccurrence(false)),
				("Search Previous", () => this.MoveToPreviousOccurrence()),
				("ReplaceNextOccurence", ReplaceNextOccurrence));

			this.lastActivePanel = this.Panel;
		}
		public override void Destroy()
		{
			this.CloseWindow();
			SearchReplace.OnSearchHistoryUpdated.Remove(this.OnSearchHistoryUpdated);
		}
		/// <summary>
		/// The key arguments are not read; the shortcut collection decides from its own state which
		/// named action, if any, runs, and its result is returned.
		/// </summary>
		public override bool OnKeyDown(global::Core.CoreOS.Input.Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
		{
			return this.shortcuts.TryExecute(out _);
		}
		public override void OnBuildEditMenu(List<ContextMenuItem> entries)
		{
			// Adds a submenu: the first two items open this bar in find or replace mode, and the
			// third runs the project-wide search command.
			entries.Add(new ContextMenuItem("TextEditor_FindAndReplace")
			{
				SubMenu = new List<ContextMenuItem>
				{
					new ContextMenuItem("TextEditor_FindInEditor", () => this.CreateWindow(false), "FindInEditor"),
					new ContextMenuItem("TextEditor_ReplaceInEditor", () => this.CreateWindow(true), "ReplaceInEditor"),
					new ContextMenuItem("TextEditor_FindInProject", () => Command.execute("open_search_replace"), "FindInProject")
				}
			});
		}
		/// <summary>
		/// Returns false when this component owns the bar, so the caller acts locally. Otherwise it
		/// runs the action on the first editor component in the same window that has a bar and
		/// returns true. With no bar anywhere it returns false, and the caller then opens or acts
		/// on its own.
		/// </summary>
		private bool ForwardToActiveComponent(Action<SearchAndReplaceComponent> action)
		{
			if (action is null)
				throw new ArgumentNullException(nameof(action));

			if (this.SearchWindow is not null)
				return false;

			// This panel is part of the scan, but it cannot match here because the check above has
			// already shown that it has no bar.
			foreach (TextEditorPanel panel in this.Panel.Window.Editors.OfType<TextEditorPanel>())
			{
				SearchAndReplaceComponent component = panel.GetComponent<SearchAndReplaceComponent>();

				if (component is not null && component.SearchWindow is not null)
				{
					action(component);
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Computes pixel offsets that pin the bar's top-right corner to the scroll panel's content
		/// area. Top is the scroll panel's top inside the window content plus the scrollbar
		/// adjustment. Right is the gap between the two right edges minus the adjustment.
		/// </summary>
		private void GetTopRightCorner(out float top, out float right)
		{
			// bar occupies document window
			rect wnd = this.Panel.Window.ScrollPanel.AbsoluteContentRect;
			rect doc = this.Panel.Window.AbsoluteContentRect;
			top = wnd.top - doc.top + this.Panel.Window.ScrollPanel.ScrollBarTopAdjustment;
			right = doc.right - wnd.right - this.Panel.Window.ScrollPanel.ScrollBarRightAdjustment;
		}
		/// <summary>
		/// Opens the bar, or reuses the open one, in find or replace mode. The gadgets are built
		/// and wired only the first time; each call fills the search text and sets focus.
		/// </summary>
		public void CreateWindow(bool isReplace)
		{
			if (this.ForwardToActiveComponent(x => x.CreateWindow(isReplace)))
				return;

			if (this.m_window is null)
			{
				List<IGadget> gadgets = LayoutManager.CreateLayout("TextEditor2_Search");

				// The layout's first gadget must be the grid; the named gadgets below are looked
				// up inside it.
				this.m_window = (SolbeTec.GUI.Gadgets.Grid)gadgets[0];

				this.Panel.Window.AddChildGadget(this.m_window, -1);

				this.GetTopRightCorner(out var window_top, out var window_right);

				this.m_window.Top = new(window_top, eGUIMeasurementMode.Pixels);
				this.m_window.Right = new(window_right, eGUIMeasurementMode.Pixels);
				// Keeps the bar in place whenever the scroll panel changes its scrollbar
				// adjustments.
				this.Panel.Window.ScrollPanel.OnAdjustedForScrollBars.DoEveryTime(this.ScrollPanel_OnAdjustedForScrollBars);

				CloseButton cancel = this.m_window.FindGadget<CloseButton>("close");
				Button next = this.m_window.FindGadget<Button>("next");
				Button prev = this.m_window.FindGadget<Button>("prev");
				Button btnReplaceNext = this.m_window.FindGadget<Button>("replace_next");
				Button btnReplaceAllNext = this.m_window.FindGadget<Button>("replace_all");
				this.lblRegexError = this.m_window.FindGadget<Label>("lblRegexError");
				this.lblRegexError.RequestDisabled = true;

				this.m_replaceCombobox = this.m_window.FindGadget<ComboBox>("replace");
				this.m_replaceTextbox = this.m_replaceCombobox.DisplayGadget as TextBox;
				PopulateSearchHistory(this.m_replaceCombobox, SearchReplace.GetReplaceHistoryItems());

				this.m_searchCombobox = this.m_window.FindGadget<ComboBox>("search");
				this.m_searchTextbox = this.m_searchCombobox.DisplayGadget as TextBox;
				PopulateSearchHistory(this.m_searchCombobox, SearchReplace.GetSearchHistoryItems());

				this.m_wholeWord = this.m_window.FindGadget<ToggleButton>("whole_word");
				this.m_caseSensitive = this.m_window.FindGadget<ToggleButton>("case_sensitive");
				this.btnRegex = this.m_window.FindGadget<ToggleButton>("regex");
				this.m_selectionOnly = this.m_window.FindGadget<CheckBox>("selection_only");

				this.m_replaceTextbox.BlockEscapeCancel = true;
				this.m_searchTextbox.BlockEscapeCancel = true;
				this.m_searchTextbox.OverrideFlowIndex = 1;
				this.m_replaceTextbox.OverrideFlowIndex = 2;
				this.m_searchTextbox.AcceptsFlow = true;

				// The replace row is row 2. Its layout height is saved here so the toggle can
				// restore it after the row is collapsed to zero.
				float replaceCellHeight = this.m_window.GridRowLayout[2].value;
				this.m_replaceTextbox.RequestDisabled = true;
				btnReplaceNext.RequestDisabled = true;
				btnReplaceAllNext.RequestDisabled = true;

				this.m_window.GridRowLayout[2] = this.m_window.GridRowLayout[2].WithValue(0f);

				ToggleButton buttonToggleReplace = this.m_window.FindGadget<ToggleButton>("toggle_replace");
				// Replace cannot be switched on for a read-only document.
				buttonToggleReplace.Deactivated = this.Document.Lines.ReadOnly;

				this.m_window.OnKeyDown.DoEveryTime(this.OnKeyDown);
				
				buttonToggleReplace.OnButtonStateChange.DoEveryTime(delegate (bool _replace)
				{
					if (_replace)
					{
						this.m_replaceTextbox.RequestDisabled = false;
						btnReplaceNext.RequestDisabled = false;
						btnReplaceAllNext.RequestDisabled = false;
						this.m_window.GridRowLayout[2] = this.m_window.GridRowLayout[2].WithValue(replaceCellHeight);
					}
					else
					{
						this.m_replaceTextbox.RequestDisabled = true;
						btnReplaceNext.RequestDisabled = true;
						btnReplaceAllNext.RequestDisabled = true;
						this.m_window.GridRowLayout[2] = this.m_window.GridRowLayout[2].WithValue(0f);
					}
					this.m_replaceTextbox.DirtyLayout();
					// The grid is laid out again only after the text box has finished its own
					// layout, so the bar's size follows the row change.
					this.m_replaceTextbox.OnLayoutUpdate.DoOnce((_, __, ___) => this.m_window.DirtyLayout());
				});
				// Each edit of the search text rebuilds the matches and selects the match at or
				// after the cursor. findCurrent is true so the match being typed stays selected,
				// and focus stays in the box.
				this.m_searchTextbox.OnTextChanged.DoEveryTime(delegate (string a)
				{
					this.DiscoverOccurrences();
					this.MoveToNextOccurrence(true, false);
				});
				// Escape closes the bar and returns focus to the editor. Enter moves to the next
				// match, or to the previous one with Shift held, records the search in history and
				// keeps focus in the box.
				this.m_searchTextbox.OnKeyUp.DoEveryTime(delegate (Key _key, Scancode a)
				{
					if (_key == Key.Escape)
					{
						this.CloseWindow();
						IDE.WindowManager.SetFocus(this.lastActivePanel);
					}
					else if (_key == Key.Enter || _key == Key.KP_ENTER)
					{
						if (KeyboardManager.IsKeyDown(Key.LShift) || KeyboardManager.IsKeyDown(Key.RShift))
							this.MoveToPreviousOccurrence(false);
						else
							this.MoveToNextOccurrence(false, false);
						SearchReplace.AddSearchHistoryItem(this.m_searchTextbox.Text);
						IDE.WindowManager.SetFocus(this.m_searchTextbox);
					}
				});
				this.m_searchTextbox.OnKeyDown.DoEveryTime(this.OnKeyDown);
				// Leaving the search box also records its text in history.
				this.m_searchTextbox.OnFocus.DoEveryTime(delegate (bool _focus)
				{
					if (!_focus)
						SearchReplace.AddSearchHistoryItem(this.m_searchTextbox.Text);
				});
				this.m_replaceTextbox.OnKeyUp.DoEveryTime(delegate (Key _key, Scancode a)
				{
					if (_key == Key.Escape)
					{
						this.CloseWindow();
						IDE.WindowManager.SetFocus(this.lastActivePanel);
					}
					else if (_key == Key.Enter || _key == Key.KP_ENTER)
					{
						this.ReplaceNextOccurrence();
					}
				});
				next.OnButtonClick.DoEveryTime(() => this.MoveToNextOccurrence(false));
				prev.OnButtonClick.DoEveryTime(() => this.MoveToPreviousOccurrence());
				btnReplaceNext.OnButtonClick.DoEveryTime(this.ReplaceNextOccurrence);
				btnReplaceAllNext.OnButtonClick.DoEveryTime(this.OnReplaceAll);
				cancel.OnButtonClick.DoEveryTime(this.CloseWindow);
				m_wholeWord.OnButtonStateChange.DoEveryTime(_ => this.DiscoverOccurrences());
				m_caseSensitive.OnButtonStateChange.DoEveryTime(_ => this.DiscoverOccurrences());
				btnRegex.OnButtonStateChange.DoEveryTime(_ => this.DiscoverOccurrences());
				// Unchecking selection-only drops the scope highlight so the next discovery covers
				// the whole document.
				m_selectionOnly.OnValueChanged.DoEveryTime(delegate (string a)
				{
					if (!this.m_selectionOnly.Checked)
					{
						if (this.selectionGhostHighlights is not null)
							this.Selection_DiscardGhostSelection();
					}

					this.DiscoverOccurrences();
				});

				// These subscriptions cover every text editor in the window, so an edit, selection
				// or cursor move in any of them updates the matches. CloseWindow removes the same
				// handlers.
				this.Panel.Window.Workspace.OnActivePanelChanged.DoEveryTime(this.DocumentWindow_OnActivePanelChanged);

				foreach (TextEditorPanel panel in this.Panel.Window.Editors.OfType<TextEditorPanel>())
				{
					panel.Document.OnDocumentChanged.DoEveryTime(this.Document_OnDocumentChange);
					panel.Selection.OnSelectionChanged.DoEveryTime(this.Selection_OnSelectionChanged);
					panel.Cursor.OnCursorMoved.DoEveryTime(this.Cursor_DiscardGhostSelection);
				}

				// On a first open in replace mode, the replace row is shown before the shared code
				// below fills the search text.
				if (!buttonToggleReplace.Deactivated && isReplace)
				{
					if (!buttonToggleReplace.Pressed)
						buttonToggleReplace.ClickButton();
					this.m_replaceTextbox.SelectAll();
				}
			}

			// Runs on every call, including when the bar is already open.
			TextBox search = (TextBox)this.m_window.FindGadget<ComboBox>("search").DisplayGadget;
			CheckBox selectionOnly = this.m_window.FindGadget<CheckBox>("selection_only");
			GUIBase focus = search;

			// populate search with selected search text or word at cursor
			string selected;

			// An active selection checks selection-only; the block below unchecks it again unless
			// the selected text contains a line break.
			if (this.Panel.Selection.Active)
			{
				selected = this.Panel.Selection.GetSelectionText() ?? "";

				// set state
				selectionOnly.Checked = true;
			}
			else
			{
				// word at cursor
				if (this.Panel.Document.Lines.GetWordAtPosition(this.Cursor.Line, this.Cursor.Character, false, out string str, out int _, out TmToken _))
					selected = str;
				else
					selected = string.Empty;
			}

			// Multi-line text is cut to one line. With exactly one '\n' the text before it is
			// kept, without a preceding '\r': "foo\r\nbar" gives "foo". Two or more line breaks
			// give an empty search.
			int linebreak = selected.IndexOf('\n');
			if (linebreak != -1)
			{
				int nextLinebreak = selected.IndexOf('\n', linebreak + 1);
				if (nextLinebreak == -1)
				{
					selected = selected.Substring(0, linebreak > 0 && selected[linebreak - 1] == '\r' ? linebreak - 1 : linebreak);
				}
				else
				{
					selected = "";
				}
			}
			else
			{
				// we don't do search in selection if there is no current selection
				// and clicked word is fine
				selectionOnly.Checked = false;
			}

			search.Text = selected;
			search.SelectAll();

			// replace mode
			if (isReplace)
			{
				// Checked again on each call because the document may have become read-only since
				// the bar was built.
				ToggleButton buttonToggleReplace = this.m_window.FindGadget<ToggleButton>("toggle_replace");
				TextBox replace = (TextBox)this.m_window.FindGadget<ComboBox>("replace").DisplayGadget;
				buttonToggleReplace.Deactivated = this.Document.Lines.ReadOnly;
				if (!buttonToggleReplace.Deactivated)
				{
					if (!buttonToggleReplace.Pressed)
						buttonToggleReplace.ClickButton();
					if (replace is not null)
					{
						focus = replace;
						replace.SelectAll();
					}
				}
			}

			this.lastActivePanel = this.Panel;

			// select text box on next update; else we wait until the windows are updated and then
			// immediately lose focus
			SolbeTec.GUI.WindowManager.OnPreProcess.DoOnce(_ => IDE.WindowManager.SetFocus(focus));
		}
		/// <summary>
		/// Closes the bar and clears match highlights and scope highlights in every editor of the
		/// window.
		/// </summary>
		private void CloseWindow()
		{
			if (this.m_window is null)
				return;

			if (this.ForwardToActiveComponent(x => x.CloseWindow()))
				return;

			this.Panel.Window.ScrollPanel.OnAdjustedForScrollBars.Remove(this.ScrollPanel_OnAdjustedForScrollBars);
			this.Panel.Window.Workspace.OnActivePanelChanged.Remove(this.DocumentWindow_OnActivePanelChanged);

			foreach (TextEditorPanel panel in this.Panel.Window.Editors.OfType<TextEditorPanel>())
			{
				panel.Document.OnDocumentChanged.Remove(this.Document_OnDocumentChange);
				panel.Selection.OnSelectionChanged.Remove(this.Selection_OnSelectionChanged);
				panel.Cursor.OnCursorMoved.Remove(this.Cursor_DiscardGhostSelection);

				// Each editor's component is cleared. The one-shot flag is reset first so the
				// discard cannot be swallowed by a pending suppression.
				var editorSearch = panel.GetComponent<SearchAndReplaceComponent>();
				editorSearch.UpdateHighlighting(null);
				editorSearch.suppressSelectionGhostDiscardOneshot = false;
				editorSearch.Selection_DiscardGhostSelection();
			}

			this.UpdateHighlighting(null);
			this.suppressSelectionGhostDiscardOneshot = false;
			this.Selection_DiscardGhostSelection();

			// m_window is set to null after Destroy, which marks the bar as closed for every other
			// method.
			this.m_window.Destroy();
			this.m_window = null;
		}
		/// <summary>
		/// Refreshes only the dropdown whose history changed, and only while the bar exists and has
		/// not been destroyed.
		/// </summary>
		private void OnSearchHistoryUpdated(bool _bReplaceHistory)
		{
			if (this.m_window is not null && !this.m_window.Destroyed)
			{
				if (_bReplaceHistory)
					PopulateSearchHistory(this.m_replaceCombobox, SearchReplace.GetReplaceHistoryItems());
				else
					PopulateSearchHistory(this.m_searchCombobox, SearchReplace.GetSearchHistoryItems());
			}
		}
		/// <summary>
		/// Rebuilds the dropdown from scratch, one label per history string in the given order.
		/// </summary>
		private void PopulateSearchHistory(ComboBox cb, List<string> _items)
		{
			cb.RemoveAllItems(false);
			foreach (string item in _items)
			{
				Label tmpLabel = new(item);
				cb.AddItem(tmpLabel);
			}
		}
		private void ScrollPanel_OnAdjustedForScrollBars(float __left, float __top, float __right, float __bottom)
		{
			this.GetTopRightCorner(out float top, out float right);
			this.m_window.Top = new(top, eGUIMeasurementMode.Pixels);
			this.m_window.Right = new(right, eGUIMeasurementMode.Pixels);
		}
		/// <summary>
		/// Non-editor panels are ignored. In single-document mode the matches are rebuilt for the
		/// newly active editor.
		/// </summary>
		private void DocumentWindow_OnActivePanelChanged(GUIBase newFocus, GUIBase oldFocus)
		{
			if (newFocus is not TextEditorPanel panel)
				return;

			this.lastActivePanel = panel;

			if (!TextEditorPanel.Options.MultiDocumentMode)
				this.DiscoverOccurrences();
		}
		private void Document_OnDocumentChange(Model.Document doc, int startline, int startcolumn, int endline, int endcolumn, string text)
		{
			this.DiscoverOccurrences();
		}
		/// <summary>
		/// Selection changes matter only for selection-only searches. The old scope highlight is
		/// dropped, unless suppressed, so discovery scopes to the new selection.
		/// </summary>
		private void Selection_OnSelectionChanged()
		{
			if (!this.m_selectionOnly.Checked)
				return;

			if (this.selectionGhostHighlights is not null)
				this.Selection_DiscardGhostSelection();

			this.DiscoverOccurrences();
		}
		/// <summary>
		/// When the one-shot flag is set it is cleared and the highlight is kept; otherwise the
		/// highlight is discarded.
		/// </summary>
		private void Selection_DiscardGhostSelection()
		{
			if (this.suppressSelectionGhostDiscardOneshot)
			{
				this.suppressSelectionGhostDiscardOneshot = false;
				return;
			}

			this.selectionGhostHighlights?.Discard();
			this.selectionGhostHighlights = null;
		}
		/// <summary>
		/// Any cursor move ends the just-found state before the one-shot flag is checked, even for
		/// moves made by the search itself.
		/// </summary>
		private void Cursor_DiscardGhostSelection(TextEditorPanel _doc, CursorMovedArgs _args)
		{
			this.wasJustFound = false;

			if (this.suppressSelectionGhostDiscardOneshot)
			{
				this.suppressSelectionGhostDiscardOneshot = false;
				return;
			}

			if (this.selectionGhostHighlights?.Spans?.FirstOrDefault() is HighlightComponent.SelectionSpan selectionHighlight)
			{
				if (selectionHighlight.StartLine == _args.Line
				 && selectionHighlight.StartColumn >= _args.Column
				 && selectionHighlight.EndLine == _args.Line
				 && selectionHighlight.EndColumn <= _args.Column
				 && selectionHighlight.StartLine > _args.Line
				 && selectionHighlight.EndLine < _args.Line)
				{
					this.selectionGhostHighlights?.Discard();
					this.selectionGhostHighlights = null;
				}
			}
		}
		/// <summary>
		/// Rebuilds the occurrences list and highlights from the current pattern. Matches are
		/// limited to the ghost scope if one exists, otherwise to the live selection when
		/// selection-only applies, otherwise to the whole document.
		/// </summary>
		private void DiscoverOccurrences()
		{
			// fast path: we're changing stuff, don't need duplicates here
			if (this.suppressDiscovery)
				return;

			Regex expr = this.GetSearchRegex();

			// An empty or invalid pattern clears both the list and the highlights.
			if (expr is null)
			{
				this.occurrences = null;
				this.UpdateHighlighting(null);
				return;
			}

			List<Occurrence> occurrences = new();
			List<HighlightComponent.Group> selectionGhostHighlights = null;

			IReadOnlyList<TextEditorPanel> editors;
			// Multi-document mode searches every text editor in the window. Otherwise only the
			// active panel is searched, and the method returns without changes when that panel is
			// not a text editor.
			if (TextEditorPanel.Options.MultiDocumentMode)
				editors = [.. this.Panel.Window.Editors.OfType<TextEditorPanel>()];
			else if (this.Panel.Window.ActivePanel is TextEditorPanel panel)
				editors = [panel];
			else
				return;

			foreach (TextEditorPanel editor in editors)
			{
				HighlightComponent component = editor.GetComponent<HighlightComponent>();

				// The first ghost span bounds the search in every editor scanned.
				HighlightComponent.SelectionSpan selectionSpan = this.selectionGhostHighlights?.Spans?.FirstOrDefault();

				int startLine;
				int startCharacter;
				int endLine;
				int endCharacter;
				if (selectionSpan is not null)
				{
					startLine = selectionSpan.StartLine;
					// Ghost spans are stored in visual columns and are converted back to character
					// indices for comparison with regex match indices.
					startCharacter = editor.Document.Lines[selectionSpan.StartLine].Visual.ColumnToCharacterIndex(selectionSpan.StartColumn);
					endLine = selectionSpan.EndLine;
					endCharacter = editor.Document.Lines[selectionSpan.EndLine].Visual.ColumnToCharacterIndex(selectionSpan.EndColumn);
				}
				else
				{
					// bounds: initial value is only selection if we're doing selection
					if (this.m_selectionOnly.Checked && this.Selection.Active && component is not null)
					{
						selectionGhostHighlights ??= new List<HighlightComponent.Group>(4);

						// The live selection becomes the ghost scope, and that group becomes the
						// one stored at the end.
						var selection = component.NewGroupFromSelection(this.Selection);

						if (selection is not null)
							selectionGhostHighlights.Add(selection);

						SelectionArea selectionArea = this.Selection.GetSelectionArea();

						startLine = selectionArea.Start.Line;
						startCharacter = selectionArea.Start.Character;
						endLine = selectionArea.End.Line;
						endCharacter = selectionArea.End.Character;
					}
					else
					{
						// Unbounded end values; the loop below caps the lines at the buffer's line
						// count.
						startLine = 0;
						startCharacter = 0;
						endLine = int.MaxValue;
						endCharacter = int.MaxValue;
					}
				}

				TextBuffer lines = editor.Document.Lines;

				for (int i = startLine; i <= endLine && i < lines.Count; ++i)
				{
					TextBufferLine line = lines[i];
					// Matching runs line by line, so a match never spans a line break.
					MatchCollection matches = expr.Matches(line.Text);

					for (int j = 0; j < matches.Count; ++j)
					{
						Match match = matches[j];

						if ((i != startLine || match.Index >= startCharacter) // ensure occurrence starts after start pos
						 && (i != endLine || match.Index + match.Length <= endCharacter) // ensure occurrence end is before end pos
						)
						{
							occurrences.Add(new(editor, i, match.Index, match.Length));
						}
					}
				}
			}

			this.occurrences = occurrences;

			// The ghost highlight is replaced only when a new one was built from the live
			// selection; an existing ghost scope stays in place.
			if (selectionGhostHighlights is not null)
			{
				this.selectionGhostHighlights?.Discard();
				this.selectionGhostHighlights = new(selectionGhostHighlights);
			}

			this.UpdateHighlighting(occurrences);
		}
		/// <summary>
		/// Discards the previous match highlights and builds one "Occurrences" group per panel.
		/// Character starts become visual columns, and each end column is that start column plus
		/// Length.
		/// </summary>
		private void UpdateHighlighting(IReadOnlyList<Occurrence> spans)
		{
			// remove old highlights
			this.occurrenceHighlights?.Discard();

			if (spans is null)
			{
				this.occurrenceHighlights = null;
				return;
			}

			// group highlights by TextEditorPanel as they might belong to different documents
			var groups = new Dictionary<TextEditorPanel, HighlightComponent.Group>();
			foreach (Occurrence occ in spans)
			{
				HighlightComponent component = occ.Panel.GetComponent<HighlightComponent>();

				// Panels without a HighlightComponent get no highlights, but their occurrences
				// stay in the list.
				if (component is not null)
				{
					if (!groups.TryGetValue(occ.Panel, out HighlightComponent.Group group))
					{
						group = component.NewGroup("Occurrences");
						groups.Add(occ.Panel, group);
					}

					int startColumn = occ.Panel.Document.Lines[occ.Line].Visual.CharacterIndexToColumn(occ.StartCharacter);

					group.Spans.Add(new(occ.Line, startColumn, startColumn + occ.Length));
				}
			}

			this.occurrenceHighlights = new([.. groups.Values]);
		}
		/// <summary>
		/// Builds the search regex from the bar's state, or returns null for empty text or an
		/// invalid pattern and shows the error. Case is ignored unless case-sensitive is pressed.
		/// </summary>
		private Regex GetSearchRegex()
		{
			string search = this.m_searchTextbox.Text;

			if (string.IsNullOrEmpty(search))
			{
				this.m_searchTextbox.TextColour = Colour.White;
				this.lblRegexError.RequestDisabled = true;
				return null;
			}

			RegexOptions options = this.m_caseSensitive.Pressed ? RegexOptions.None : RegexOptions.IgnoreCase;
			// In regex mode the text is used as typed and whole-word is not read. Otherwise the
			// text goes through SearchReplace.GetRegexPattern with the whole-word flag.
			string pattern = this.btnRegex.Pressed ? search : SearchReplace.GetRegexPattern(search, this.m_wholeWord.Pressed);

			try
			{
				// The error display is reset before construction so a pattern that has just become
				// valid clears an earlier error.
				this.m_searchTextbox.TextColour = Colour.White;
				this.lblRegexError.RequestDisabled = true;

				return new Regex(pattern, options);
			}
			catch (Exception exception)
			{
				this.lblRegexError.RequestDisabled = false;
				this.lblRegexError.LocalisationArguments = [exception.Message];

				this.m_searchTextbox.TextColour = Colour.Red;
			}

			return null;
		}
		/// <summary>
		/// Scans in list order for the first match after the position. With findCurrent, a match on
		/// the line starting at character, character - Length - 1 or character - Length + 1 also
		/// counts. For character 10 and Length 3 that means starts 10, 6 or 8.
		/// </summary>
		private Occurrence FindNextOccurrence(TextEditorPanel panel, int line, int character, bool findCurrent)
		{
			if (this.occurrences is null || this.occurrences.Count == 0)
				return null;

			bool seenPanel = false;
			foreach (Occurrence occurrence in this.occurrences)
			{
				seenPanel |= occurrence.Panel == panel;

				if (occurrence.Panel == panel && occurrence.Line == line &&
					(findCurrent && (
						occurrence.StartCharacter == character
					 || occurrence.StartCharacter == character - occurrence.Length - 1
					 || occurrence.StartCharacter == character - occurrence.Length + 1
					) || !findCurrent && occurrence.StartCharacter > character)
				)
				{
					return occurrence;
				}

				// Any match of this panel on a later line is the next one, whatever its column.
				if (occurrence.Panel == panel && occurrence.Line > line)
					return occurrence;

				// After the panel's own matches run out, the first match of the following panel is
				// next. With none left, the search wraps to the first match overall.
				if (seenPanel && occurrence.Panel != panel)
					return occurrence;
			}

			return this.occurrences[0];
		}
		/// <summary>
		/// Mirrors FindNextOccurrence, scanning backwards and wrapping to the last match. A
		/// same-line match counts only if it ends strictly before character. After selecting a
		/// match at 7 with length 3, the cursor sits at 10 and 7 + 3 &lt; 10 is false, so that
		/// match is skipped.
		/// </summary>
		private Occurrence FindPreviousOccurrence(TextEditorPanel panel, int line, int character)
		{
			if (this.occurrences is null || this.occurrences.Count == 0)
				return null;

			bool seenPanel = false;
			for (int i = this.occurrences.Count - 1; i >= 0; --i)
			{
				Occurrence occurrence = this.occurrences[i];

				seenPanel |= occurrence.Panel == panel;

				if (occurrence.Panel == panel && occurrence.Line == line && occurrence.StartCharacter + occurrence.Length < character)
					return occurrence;

				if (occurrence.Panel == panel && occurrence.Line < line)
					return occurrence;

				if (seenPanel && occurrence.Panel != panel)
					return occurrence;
			}

			return this.occurrences[^1];
		}
		/// <summary>
		/// Moves from lastActivePanel's cursor to the next match: expands folds hiding it, selects
		/// it and scrolls to it.
		/// </summary>
		private void MoveToNextOccurrence(bool findCurrent, bool focusPanel = true)
		{
			// A forwarded call passes findCurrent but not focusPanel, so the owning component uses
			// the default of true.
			if (this.ForwardToActiveComponent(x => x.MoveToNextOccurrence(findCurrent)))
				return;

			int line = this.lastActivePanel.Cursor.Line;
			int character = this.lastActivePanel.Cursor.Character;

			if (this.FindNextOccurrence(this.lastActivePanel, line, character, findCurrent) is Occurrence occurrence)
			{
				this.ExpandCollapsedRegionsThen(occurrence.Panel, occurrence.Line, () =>
				{
					int startColumn = occurrence.Panel.Document.Lines[occurrence.Line].Visual.CharacterIndexToColumn(occurrence.StartCharacter);
					this.SelectSearchResult(occurrence.Panel, occurrence.Line, startColumn, occurrence.Length);
					this.AdjustScrollPosition(occurrence.Panel, occurrence.Line);

					if (focusPanel)
						IDE.WindowManager.SetFocus(occurrence.Panel);
				});
			}

			// Set even when no match was found. When the callback runs immediately, its cursor
			// move has already cleared the flag, so this assignment is the one that remains.
			this.wasJustFound = true;
		}
		private void MoveToPreviousOccurrence(bool focusPanel = true)
		{
			if (this.ForwardToActiveComponent(x => x.MoveToPreviousOccurrence()))
				return;

			int line = this.lastActivePanel.Cursor.Line;
			int character = this.lastActivePanel.Cursor.Character;

			if (this.FindPreviousOccurrence(this.lastActivePanel, line, character) is Occurrence occurrence)
			{
				this.ExpandCollapsedRegionsThen(occurrence.Panel, occurrence.Line, () =>
				{
					int startColumn = occurrence.Panel.Document.Lines[occurrence.Line].Visual.CharacterIndexToColumn(occurrence.StartCharacter);
					this.SelectSearchResult(occurrence.Panel, occurrence.Line, startColumn, occurrence.Length);
					this.AdjustScrollPosition(occurrence.Panel, occurrence.Line);

					if (focusPanel)
						IDE.WindowManager.SetFocus(occurrence.Panel);
				});
			}

			this.wasJustFound = true;
		}
		/// <summary>
		/// Uncollapses every folded region from the innermost region at the line outwards. When
		/// anything was expanded, the callback waits until after the next render so line positions
		/// and scroll metrics match the expanded document.
		/// </summary>
		private void ExpandCollapsedRegionsThen(TextEditorPanel panel, int physLine, Action callback)
		{
			bool expanded = false;
			for (Node node = panel.Document.Folding.GetRegionAtLine(physLine); node is not null; node = node.Parent)
			{
				if (node.IsCollapsed)
				{
					node.IsCollapsed = false;
					expanded = true;
				}
			}

			if (expanded)
			{
				// ensure that we can actually adjust the scroll position after we've been
				// messing around w/ the editor
				panel.InvalidateScrollAreaMetrics();
				panel.DirtyLayout();

				// we need to apply pre-processing so we can expand whatever region we might
				// need to select as part of whatever we're finding/jumping to
				SolbeTec.GUI.WindowManager.OnPostRender.DoOnce((_, _) => callback());
			}
			else
			{
				callback();
			}
		}
		/// <summary>
		/// Scrolls so the line sits about half a page from the top. The line is first mapped to its
		/// virtual (fold-aware) index, with the whole document resolved when the first page lookup
		/// gives -1.
		/// </summary>
		private void AdjustScrollPosition(TextEditorPanel panel, int physLine)
		{
			int topLine = panel.Document.Folding.ResolveVirtualPage(physLine, panel.LinesPerPage).ToVirtualLine(physLine);

			// we're going up, need to rub out a quick estimate of how many lines we will
			// render on the visual page for the new top
			if (topLine == -1)
			{
				// after the above check, topLine is the *virtual* line
				// resolve everything so we can estimate visibility properly
				topLine = panel.Document.Folding.ResolveVirtualPage(0, panel.Document.Lines.Count).ToVirtualLine(physLine);
			}

			// The panel's offset inside the scroll panel plus its current scroll value gives the
			// scroll position of the panel's first line.
			float viewPos = panel.Layout.AbsoluteParentPosition.y - panel.Window.ScrollPanel.Layout.AbsoluteParentPosition.y + panel.VerticalScrollValue;

			// we don't always gotta be on top of the page
			int targetLineOnPage = Math.Min(topLine - panel.LinesPerPage / 2 + 1, topLine - 1);
			float viewPosPush = viewPos + targetLineOnPage * panel.LineHeight;

			// calculate virtual position for new line; if we can't render the new line,
			// scroll down so we can
			panel.VerticalScrollValue = Math.Clamp(viewPosPush, 0, panel.Window.ScrollPanel.MaxVScroll);
		}
		/// <summary>
		/// Replaces one match: the match at or after the selection start when the previous search
		/// has just found something, otherwise the next one. The replacement is then selected.
		/// </summary>
		private void ReplaceNextOccurrence()
		{
			if (this.ForwardToActiveComponent(x => x.ReplaceNextOccurrence()))
				return;

			// Does nothing without a bar or while the replace row is switched off.
			if (this.m_window is null || this.m_replaceTextbox.Disabled)
				return;

			// Replace ''next occurrence'' from what is hilited, if that makes sense. so that it doesn't need to be hilited for it to work
			var selExtents = this.lastActivePanel.Selection.GetSelectionArea();

			int line   = selExtents.Start.Line;
			int column = selExtents.Start.Character;

			// retry replace if our last search found something
			Occurrence occurrence = this.FindNextOccurrence(this.lastActivePanel, line < 0 ? this.lastActivePanel.Cursor.Line : line, (line < 0 ? this.lastActivePanel.Cursor.Character : column), this.wasJustFound);
			
			SearchReplace.AddSearchHistoryItem(this.m_searchTextbox.Text);
			SearchReplace.AddReplaceHistoryItem(this.m_replaceTextbox.Text);

			if (occurrence is not null)
			{
				int startColumn = occurrence.Panel.Document.Lines[occurrence.Line].Visual.CharacterIndexToColumn(occurrence.StartCharacter);
				this.SelectSearchResult(occurrence.Panel, occurrence.Line, startColumn, occurrence.Length);
				// The edit raises the document-change events this component subscribed to, which
				// rebuilds the occurrence list.
				this.ReplaceSearchString(occurrence.Panel, this.m_replaceTextbox.Text, null);
				// this is not generating a new selection for some reason - manually do it
				this.SelectSearchResult(occurrence.Panel, occurrence.Line, startColumn, this.m_replaceTextbox.Text.Length);
			}

			this.wasJustFound = false;
		}
		/// <summary>
		/// Replaces every listed match, one edit block per editor. Later matches on the same line
		/// are shifted by the length change of the replacements before them. The list and
		/// highlights are cleared afterwards.
		/// </summary>
		private void OnReplaceAll()
		{
			if (this.m_replaceTextbox.Disabled)
				return;

			if (this.occurrences is null || this.occurrences.Count == 0)
			{
				this.occurrences = null;
				this.UpdateHighlighting(null);
				return;
			}

			SearchReplace.AddSearchHistoryItem(this.m_searchTextbox.Text);
			SearchReplace.AddReplaceHistoryItem(this.m_replaceTextbox.Text);

			foreach (TextEditorPanel panel in this.Panel.Window.Editors.OfType<TextEditorPanel>())
			{
				int selectionStartLine, selectionStartCharacter, selectionEndLine, selectionEndCharacter;
				if (this.m_selectionOnly.Checked)
				{
					var selExtents = panel.Selection.GetSelectionArea();
					selectionStartLine      = selExtents.Start.Line;
					selectionStartCharacter = selExtents.Start.Character;
					selectionEndLine        = selExtents.End.Line;
					selectionEndCharacter   = selExtents.End.Character;
				}
				else
				{
					selectionStartLine      = 0;
					selectionStartCharacter = 0;
					selectionEndLine        = 0;
					selectionEndCharacter   = 0;
				}

				int lastLine = -1;
				int accumCharOffset = 0;
				TextEditInfo editInfo = panel.Document.Lines.BeginEdit(false, panel.Selection, panel.Cursor);
				// The loop keeps the list it started with, even when document-change handlers
				// reassign occurrences during the edits.
				foreach (Occurrence occurrence in this.occurrences)
				{
					// apply cursor/whatever
					if (panel is not null && panel == occurrence.Panel)
					{
						// Matches were recorded before any edit, so each earlier replacement on
						// the same line shifts later starts. Replacing "ab" with "xyz" at 0 and 5
						// makes the offset +1, so the second match is edited at 6.
						if (occurrence.Line != lastLine)
							accumCharOffset = 0;
						int startColumn = occurrence.Panel.Document.Lines[occurrence.Line].Visual.CharacterIndexToColumn(occurrence.StartCharacter + accumCharOffset);
						this.SelectSearchResult(occurrence.Panel, occurrence.Line, startColumn, occurrence.Length);
						this.ReplaceSearchString(occurrence.Panel, this.m_replaceTextbox.Text, editInfo);
						lastLine = occurrence.Line;

						// Fix the end of selection, now that the replacements are the same length, this only sometimes happens.
						int lengthOffset = this.m_replaceTextbox.Text.Length - occurrence.Length;
						accumCharOffset += lengthOffset;
						// A replacement ending inside the selection's last line moves the saved
						// selection end by the same length change, so the restored selection still
						// covers the edited text.
						if (occurrence.Line == selectionEndLine && (occurrence.StartCharacter + occurrence.Length) <= selectionEndCharacter)
						{
							selectionEndCharacter += lengthOffset;
						}
					}
				}
				editInfo.End();

				if (this.m_selectionOnly.Checked)
				{
					// restore selection after bulk replacement
					this.suppressSelectionGhostDiscardOneshot = true;
					panel.Selection.Set(selectionStartLine, selectionStartCharacter, selectionEndLine, selectionEndCharacter);
				}
			}

			this.occurrences = null;
			this.UpdateHighlighting(null);
		}
		/// <summary>
		/// Selects a single-line span and moves lastActivePanel to the panel. The selection in the
		/// previous panel is cleared when the panel changes.
		/// </summary>
		private void SelectSearchResult(TextEditorPanel panel, int lineNumber, int column, int length)
		{
			if (panel != this.lastActivePanel && this.lastActivePanel is not null)
				this.lastActivePanel.Selection.Cancel();

			// Set before each call because the cursor-move and selection-change handlers each
			// consume the flag once.
			this.suppressSelectionGhostDiscardOneshot = true;
			// The cursor is placed at the end of the match; the previous-match search relies on
			// this.
			panel.Cursor.Set(lineNumber, column + length, eCursorMode.Line);

			this.suppressSelectionGhostDiscardOneshot = true;
			panel.Selection.Set(lineNumber, column, column + length);

			this.lastActivePanel = panel;
		}
		/// <summary>
		/// Replaces the selected text on its anchor line. When no edit block is passed in, the
		/// method opens one and closes it itself; a caller that passes one must call End.
		/// </summary>
		private void ReplaceSearchString(TextEditorPanel panel, string toReplace, TextEditInfo editInfo)
		{
			if (!panel.Selection.Active)
				return;

			// In regex mode the pattern is run over the selected text so group references in the
			// replacement expand. On any exception the replacement text is used as typed.
			if (this.btnRegex.Pressed)
			{
				//process regex groups
				Regex expr = this.GetSearchRegex();
				try
				{
					string selectedText = panel.Selection.GetSelectionText();
					toReplace = expr.Replace(selectedText, toReplace);
				}
				catch
				{
					//Wasn't a proper regex string, do normal search
				}
			}

			bool doEndEditInfo = false;
			if (editInfo is null)
			{
				editInfo = panel.Document.Lines.BeginEdit(false, panel.Selection, panel.Cursor);
				doEndEditInfo = true;
			}

			// Only the anchor start line is used, so the edit covers text that lies on a single
			// line.
			int selectionLine  = panel.Selection.AnchorStart.Line;
			int selectionStart = panel.Selection.AnchorStart.Character;
			int selectionEnd   = panel.Selection.AnchorEnd.Character;

			panel.Document.Lines.Delete(selectionLine, selectionStart, selectionEnd - selectionStart);
			panel.Document.Lines.Insert(selectionLine, selectionStart, toReplace);

			if (doEndEditInfo)
				editInfo.End();

			// Replace the selection to the expected bounds, removing foldings inbetween and whatnot makes the extents lost
			this.SelectSearchResult(panel, panel.Selection.AnchorStart.Line, panel.Selection.AnchorStart.Column, toReplace.Length);

			this.suppressDiscovery = false;
		}

		/// <summary>
		/// Search result for search and replace; stores the TE's document,
		/// line number and offset within the line of the starting character
		/// </summary>
		/// <param name="Panel">Which panel the Occurrence was found in.</param>
		/// <param name="Line">Which line the Occurrence is on, zero-indexed.</param>
		/// <param name="StartCharacter">The character index starting from the start of the line where the Occurrence is found.</param>
		/// <param name="Length">The length of the Occurrence.</param>
		private sealed record Occurrence(TextEditorPanel Panel, int Line, int StartCharacter, int Length);

		/// <summary>
		/// Array wrapper to allow discarding multiple highlight groups with a single operation
		/// </summary>
		private sealed class HighlightGroupGroup
		{
			public IReadOnlyList<HighlightComponent.Group> Groups { get; }
			/// <summary>
			/// All spans of all groups in one flat sequence; this component reads only the first.
			/// </summary>
			public IEnumerable<HighlightComponent.SelectionSpan> Spans => this.Groups?.SelectMany(x => x.Spans);
			public HighlightGroupGroup(IReadOnlyList<HighlightComponent.Group> groups) => this.Groups = groups ?? throw new ArgumentNullException(nameof(groups));
			/// <summary>
			/// Discards each group it holds; callers drop their reference afterwards.
			/// </summary>
			public void Discard()
			{
				foreach (HighlightComponent.Group group in this.Groups)
					group.Discard();
			}
		}
	}
}

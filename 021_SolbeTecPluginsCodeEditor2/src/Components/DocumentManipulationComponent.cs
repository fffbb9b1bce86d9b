/*
 * Turns keyboard, text and IME input for a text editor panel into edits of the document's lines,
 * cursor and selection. Key presses go through an ordered table that maps shortcut names to
 * editing actions, printable characters go through InsertText, and IME composition text is kept as
 * a provisional span that each update replaces. Most actions wrap their changes between
 * Document.Lines.BeginEdit and End, so each change is recorded together with the selection and
 * cursor, which undo and redo later restore. The context and edit menus expose the same actions,
 * some only when the document's language client reports a matching capability or command. The IME
 * fields are shared state between OnKeyDown, OnTextInput and OnIMETextInput, and their meaning
 * depends on the order of those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Core.CoreOS.Input;
using Core.CoreOS.System;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Plugins.CodeEditor2.Utility;
using SolbeTec.Utils;
using KeyMod = Core.CoreOS.Input.KeyModifiers;

namespace SolbeTec.Plugins.CodeEditor2.Components
{
	public sealed class DocumentManipulationComponent : GUI.TextEditorComponent
	{
		public override int Priority => -99;

		public class ImeSpan
		{
			public int Line;
			public int Start;
			public int Length;
			public string Text;
		}

		/// <summary>
		/// Opening characters that get a closer inserted automatically. The quote entries map to
		/// themselves, so a quote acts as both opener and closer.
		/// </summary>
		private readonly Dictionary<char, char> autoInsertLhs = new()
		{
			['('] = ')',
			['{'] = '}',
			['['] = ']',
			['\''] = '\'',
			['"'] = '"'
		};
		/// <summary>
		/// Reverse map from closer to opener, built in the constructor. All five values in
		/// autoInsertLhs differ, so ToDictionary finds no duplicate keys even though the quotes map
		/// to themselves.
		/// </summary>
		private readonly Dictionary<char, char> autoInsertRhs;

		/// <summary>
		/// True while an IME composition is in progress. While it is set, OnKeyDown does not run
		/// shortcuts and OnTextInput swallows characters as long as the candidate window is open.
		/// </summary>
		private bool imeBlockInput;
		/// <summary>
		/// Composition text last written into the line, so the next IME update or reset can delete
		/// exactly that many characters.
		/// </summary>
		private string prevImeText;
		/// <summary>
		/// Character index on the cursor line where the current composition starts. It is fixed on
		/// the first update and reused by later updates and the reset.
		/// </summary>
		private int prevImeStart;

		private readonly KeyboardShortcuts.OrderedShortcutCollection shortcuts;

		public DocumentManipulationComponent(TextEditorPanel panel) : base(panel)
		{
			autoInsertRhs = autoInsertLhs.ToDictionary(x => x.Value, x => x.Key);
			// The shortcut table is built once per component and reused for every key press.
			shortcuts = CreateShortcuts();
		}

		/// <summary>
		/// During a composition this returns false for every key, so the key stays with the IME,
		/// and only the blocking flag may change. Otherwise the result reports whether a shortcut
		/// ran.
		/// </summary>
		public override bool OnKeyDown(Key key, Scancode scanCode, KeyMod modifiers, bool repeat)
		{
			if(imeBlockInput)
			{
				switch(key)
				{
					case Key.Enter:
					case Key.LShift:
					case Key.RShift:
					{
						imeBlockInput = false;
						imeBlockInput = true;
						break;
					}
					case Key.Space:
					{
						imeBlockInput = true;
						break;
					}
					default:
					{
						// A digit key from Num0 to Num9 clears the flag, so the next key press
						// reaches the shortcut table again.
						if(key >= Key.Num0 && key <= Key.Num9)
						{
							imeBlockInput = false;
						}
						break;
					}
				}
				return false;
			}
			return shortcuts.TryExecute(out _);
		}

		/// <summary>
		/// Each pair holds a shortcut name and the action it runs. The condition lambda returns
		/// true, so every entry is eligible, and TryExecute decides which binding matches the
		/// current key state.
		/// </summary>
		private KeyboardShortcuts.OrderedShortcutCollection CreateShortcuts() => new(() => true,
		[
				("ToggleOverwriteMode", ToggleOverwriteMode),
				("DeleteWordStart", () => DeleteBack(wordBoundary: true)),
				("DeleteWordEnd", () => DeleteForward(wordBoundary: true)),
				("LineBreak", InsertLineBreak),
				("TE2_Unindent", DeleteTab),
				("TE2_Indent", InsertTab),
				("TextEditor2.Duplicate", Duplicate),
				("JoinLines", JoinLines),
				("Cut", DoCut),
				("Copy", DoCopy),
				("Paste", DoPaste),
				("Redo", PerformRedo),
				("Undo", PerformUndo),
				("ConvertToUppercase", ConvertCaseToUppercase),
				("ConvertToLowercase", ConvertCaseToLowercase),
				("ConvertToSentenceCase", ConvertCaseToSentenceCase),
				("ConvertToProperCase", ConvertCaseToProperCase),
				("FormatDocument", FormatDocument),
				("Comment", CommentLine),
				("Uncomment", UncommentLine),
				("RefactorIdentifier", RefactorIdentifier),
				("TE2_Backspace", () => DeleteBack(wordBoundary: false)),
				("TE2_Delete", () => DeleteForward(wordBoundary: false))
		]);

		/// <summary>
		/// Returns true when the character was consumed. Control characters return false and are
		/// left to other handlers, and every other character goes to InsertText.
		/// </summary>
		public override bool OnTextInput(char ch)
		{
			if(imeBlockInput)
			{
				// While the candidate window is open, the character belongs to the IME and is
				// swallowed.
				if(Windowing.IsIMECandidateWindowOpen())
				{
					return true;
				}
				// Once the window has closed, the composition is over, so the state is reset and
				// the character is inserted normally.
				imeBlockInput= false;
				prevImeText = "";
			}
			if(!char.IsControl(ch))
			{
				InsertText(ch);
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each call carries the whole current composition text, which replaces the text written by
		/// the previous call at prevImeStart. Empty text with zero start and length is a reset: it
		/// removes the provisional text and ends the composition.
		/// </summary>
		public override void OnIMETextInput(string text, int start, int length)
		{
			var is_reset = text == "" && start == 0 && length == 0;
			// A reset with no active composition has nothing to remove.
			if(is_reset && !imeBlockInput)
			{
				return;
			}
			// The whole composition update is recorded as one edit, and the finally block makes
			// sure End also runs on the early return of the reset path.
			var e = Document.Lines.BeginEdit(false, Selection, Cursor);
			try
			{
				if(Selection.IsValid())
				{
					Selection.Delete();
				}
				if(is_reset)
				{
					Document.Lines.Delete(Cursor.Line, prevImeStart, prevImeText.Length);
					// The cursor goes back to the column of the composition start, converted from
					// the stored character index.
					Cursor.Set(Cursor.Line, Document.Lines[Cursor.Line].Visual.CharacterIndexToColumn(prevImeStart), eCursorMode.Line);
					imeBlockInput = false;
					prevImeText = "";
					return;
				}
				// First update of a composition: the OS candidate window is placed at the cursor's
				// screen position, offset by the panel's clip rectangle and sized by the line
				// height.
				if(!imeBlockInput)
				{
					var panelRect = Panel.AbsoluteClipRect;
					Panel.LineColumnToXy(Cursor.Line, Cursor.Column, out float x, out float y);
					Windowing.SetIMECandidateWindowPosition((int)(x + panelRect.x), (int)(y + panelRect.y), (int)Panel.LineHeight);
					// Cursor will be moved after edit
					prevImeStart = Cursor.Character;
				}
				else
				{
					// Later updates remove the previous composition first. Example: with
					// prevImeStart 4 and previous text "ka", characters 4 and 5 are deleted, then
					// the new text goes in at 4.
					Document.Lines.Delete(Cursor.Line, prevImeStart, prevImeText.Length);
				}
				if(text.Length > 0)
				{
					Document.Lines.Insert2(Cursor.Line, prevImeStart, text);
				}
				// The cursor is placed after the new text: the column of prevImeStart plus the
				// text length.
				Cursor.Set(Cursor.Line, Document.Lines[Cursor.Line].Visual.CharacterIndexToColumn(prevImeStart) + text.Length, eCursorMode.Line);
				prevImeText = text;
				imeBlockInput = true;
			}
			finally
			{
				e.End();
			}
		}

		/// <summary>
		/// A button press that hits the mask on the window manager's button state closes an open
		/// IME candidate window.
		/// </summary>
		public override void OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
		{
			const int anyButton = 7;
			if(((int)SolbeTec.GUI.WindowManager.MouseButtons & anyButton) != 0)
			{
				if(Windowing.IsIMECandidateWindowOpen())
				{
					Windowing.DismissIME();
				}
			}
		}

		/// <summary>
		/// Rebuilds the panel's context menu entries. Entries with no text and no action are added
		/// before the 100 and 200 groups. Cut, copy and paste are disabled on read-only documents.
		/// </summary>
		public override void OnBuildContextMenu(List<ContextMenuItem> entries)
		{
			var isReadOnly = Document.Lines.ReadOnly;
			// Rename is offered only when a language client supports it and the cursor is on a
			// word.
			if(Document.Client != null && Document.Client.HasCapability("RenameIdentifier") &&
					Document.Lines.GetWordAtPosition(Cursor.Line, Cursor.Character, true, out _, out _, out var type))
			{
				entries.Add(new ContextMenuItem("TextEditor_RefactorIdentifier", RefactorIdentifier, "RefactorIdentifier", null, false, 3));
			}
			entries.Add(new ContextMenuItem(null, null, null, null, false, 100));
			entries.Add(new ContextMenuItem("TextEditor_Cut", DoCut, "Cut", "cut.png", false , 101) { Disabled = isReadOnly});
			entries.Add(new ContextMenuItem("TextEditor_Copy", DoCopy, "Copy", "copy.png", false, 102) { Disabled = isReadOnly });
			entries.Add(new ContextMenuItem("TextEditor_Paste", DoPaste, "Paste", "paste.png", false, 103) { Disabled = isReadOnly });
			// The hash and Base64 entries pass !selectionActive as their flag, because they
			// transform the selected text; the UUID entry passes false.
			var selectionActive = Selection.IsValid();
			entries.Add(new ContextMenuItem(null, null, null, null, false, 200));
			entries.Add(new ContextMenuItem("TextEditor_Insert", null, null, null, false, 201)
			{
				SubMenu = new List<ContextMenuItem>
				{
					new("TextEditor_Insert_UUID", InsertUUID, null, null, false, int.MaxValue),
					new("TextEditor_Insert_MD5", InsertMD5, null, null, !selectionActive, int.MaxValue),
					new("TextEditor_Insert_SHA1", InsertSHA1, null, null, !selectionActive, int.MaxValue),
					new("TextEditor_Insert_SHA256", InsertSHA256, null, null, !selectionActive, int.MaxValue),
					new("TextEditor_Insert_ToBase64", InsertToBase64, null, null, !selectionActive, int.MaxValue),
					new("TextEditor_Insert_FromBase64", InsertFromBase64, null, null, !selectionActive, int.MaxValue),
				}
			});
			entries.Add(new ContextMenuItem("TextEditor_Edit", null, null, null, false, 202)
			{
				SubMenu = new()
				{
					new("TextEditor_TabIn", InsertTab, "TE2_Indent", null, false, int.MaxValue) { Disabled = isReadOnly },
					new("TextEditor_TabOut", DeleteTab, "TE2_Unindent", null, false, int.MaxValue) { Disabled = isReadOnly },
					new("TextEditor_Comment", CommentLine, "Comment", null, false, int.MaxValue),
					new("TextEditor_Uncomment", UncommentLine, "Uncomment", null, false, int.MaxValue),
					new("TextEditor_Duplicate", Duplicate, "TextEditor2.Duplicate", null, false, int.MaxValue),
					new("TextEditor_JoinLines", JoinLines, "JoinLines", null, false, int.MaxValue),
					new("TextEditor_SortLines", SortLines, null, null, false, int.MaxValue),
				}
			});
			// Case conversion acts on selected text, so its submenu is added only when a selection
			// exists.
			if(selectionActive)
			{
				entries.Add(new ContextMenuItem("TextEditor_ConvertCaseTo", null, null, null, false, 203)
				{
					SubMenu = new()
					{
						new("TextEditor_ConvertCaseTo_Uppercase", ConvertCaseToUppercase, "ConvertToUppercase", null, false, int.MaxValue),
						new("TextEditor_ConvertCaseTo_Lowercase", ConvertCaseToLowercase, "ConvertToLowercase", null, false, int.MaxValue),
						new("TextEditor_ConvertCaseTo_ProperCase", ConvertCaseToProperCase, "ConvertToProperCase", null, false, int.MaxValue),
						new("TextEditor_ConvertCaseTo_SentenceCase", ConvertCaseToSentenceCase, "ConvertToSentenceCase", null, false, int.MaxValue),
						new("TextEditor_ConvertCaseTo_Inverted", ConvertCaseToInverted, null, null, false, int.MaxValue),
						new("TextEditor_ConvertCaseTo_RandomCase", ConvertCaseToRandomCase, null, null, false, int.MaxValue),
					}
				});
			}
		}

		public override void OnBuildEditMenu(List<ContextMenuItem> entries)
		{
			entries.Add(new ContextMenuItem(null, null, null, null, false, 100));
			entries.Add(new ContextMenuItem("Edit_Menu_Undo", PerformUndo, "Undo", null, false, 101));
			entries.Add(new ContextMenuItem("Edit_Menu_Redo", PerformRedo, "Redo", null, false, 102));
			var addedFormatting = false;
			var addedReanalyze = false;
			// The client is asked for each feature separately, and each positive answer adds one
			// entry.
			if(Document.Client != null && Document.Client.HasCapability("DocumentFormatting"))
			{
				addedFormatting = true;
			}
			if(Document.Client != null && Document.Client.HasCommand("ReanalyzeProject"))
			{
				addedReanalyze = true;
			}
			// The separator is added only when at least one entry follows it.
			if(addedFormatting || addedReanalyze)
			{
				entries.Add(new ContextMenuItem(null, null, null, null, false, 200));
			}

			if(addedFormatting)
			{
				entries.Add(new ContextMenuItem("TextEditor_FormatDocument", FormatDocument, "FormatDocument", null, false, 201));
			}
			
			if(addedReanalyze)
			{
				entries.Add(new ContextMenuItem("TextEditor_ReanalyzeProject", ReanalyzeProject, null, null, false, 202));
			}
		}

		/// <summary>
		/// async void, so the menu that invokes it does not wait for the command to finish.
		/// </summary>
		private async void ReanalyzeProject()
		{
			await Document.Client.ExecuteCommand(new()
			{
				Name = "ReanalyzeProject",
			});
		}

		private void RefactorIdentifier()
		{
			// The check is repeated here because the shortcut path reaches this method without the
			// context menu's capability test.
			if(Document.Client == null || !Document.Client.HasCapability("RenameIdentifier"))
			{
				return;
			}
			RefactorIdentifierWindow.Show(Panel);
		}

		private void FormatDocument()
		{
			// The returned task is not awaited, so the shortcut returns at once while formatting
			// continues.
			Document.FormatCode().ConfigureAwait(false);
		}

		private void CommentLine()
		{
			CursorPosition startPosition;
			CursorPosition endPosition;
			if(Selection.Active)
			{
				var selectionRange = Selection.GetSelectionArea();
				startPosition = selectionRange.Start;
				endPosition = selectionRange.End;
				if(startPosition.Line != endPosition.Line)
				{
					if(endPosition.Character == 0)
					{
						endPosition = endPosition with { Line = endPosition.Line - 1 };
					}
				}
			}
			else
			{
				startPosition = Cursor.AsPositionSnapshot();
				endPosition = startPosition;
			}

			// `with { }` makes copies, so adjusting Character below leaves the original positions
			// untouched.
			startPosition = startPosition with { };
			endPosition = endPosition with { };
			var e = Document.Lines.BeginEdit(false, Selection, Cursor);
			var startChr = startPosition.Character;
			var endChr = endPosition.Character;
			var startingWhitespace = Document.Lines.GetPrecedingWhitespaceLength(startPosition.Line);
			// Strict mode applies only to a real range; a bare cursor gets a line comment.
			if(TextEditorPanel.Options.UseStrictSelectionCommenting && startPosition != endPosition)
			{
				// NOTE: Looks horrid if starting whitespace is selected. Ignore this in the calculation for block comments.
				if((startPosition.Line == endPosition.Line &&
					(startChr > startingWhitespace || endChr < Document.Lines[endPosition.Line].Length)) ||
					startPosition.Line != endPosition.Line && startChr > startingWhitespace)
				{
					// Reached when the range starts inside the text or, on a single line, stops
					// before the line end, so a block comment marks the exact range.
					Document.Lines.Insert(startPosition.Line, startChr, "/*");
					if(endPosition.Line == startPosition.Line)
					{
						endChr += "/*".Length;
					}
					Document.Lines.Insert(endPosition.Line, endChr, "*/");
					endPosition.Character += "/*".Length * 2;
					// The cursor shifts right by the marker length.
					Cursor.Move(0, "/*".Length, eCursorMode.Line, eCursorMoveType.Default);
				}
				else
				{
					// Every line in the range gets // after its own leading whitespace, so
					// indentation stays in front of the marker.
					for(var i = startPosition.Line; i <= endPosition.Line; i++)
					{
						var whitespace = Document.Lines.GetPrecedingWhitespaceLength(i);
						Document.Lines.Insert(i, whitespace, "//");
					}
					endPosition.Character += "//".Length;
					Cursor.Move(0, "//".Length, eCursorMode.Line, eCursorMoveType.Default);
				}
			}
			else
			{
				// Single line comment
				for(var i = startPosition.Line; i <= endPosition.Line; i++)
				{
					var whitespace = Document.Lines.GetPrecedingWhitespaceLength(i);
					Document.Lines.Insert(i, whitespace, "//");
				}
				endPosition.Character += "//".Length;
				Cursor.Move(0, "//".Length, eCursorMode.Line, eCursorMoveType.Default);
			}
			// Fixup selection
			if(Selection.Active)
			{
				// The selection is re-applied with the adjusted end, so it still spans the
				// commented text.
				Selection.Set(startPosition, endPosition, Selection.Type);
			}
			e.End();
		}

		private void UncommentLine()
		{
			CursorPosition startPosition;
			CursorPosition endPosition;
			if(Selection.Active)
			{
				var selectionRange = Selection.GetSelectionArea();
				startPosition = selectionRange.Start;
				endPosition = selectionRange.End;
			}
			else
			{
				startPosition = Cursor.AsPositionSnapshot();
				endPosition = startPosition;
			}

			startPosition = startPosition with { };
			endPosition = endPosition with { };
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			var inComment = false;
			for(var line = startPosition.Line; line <= endPosition.Line; line++)
			{
				var lineData = Document.Lines[line];
				// The search looks for the first // anywhere in the line, not only after the
				// indent. OrdinalIgnoreCase has no effect on symbol strings.
				var index = lineData.Text.IndexOf("//", StringComparison.OrdinalIgnoreCase);
				if(index != -1)
				{
					Document.Lines.Delete(line, index, "//".Length);
					endPosition.Character = Math.Max(0, endPosition.Character - "//".Length);
					// The cursor moves left by the marker length on its own line, whichever line
					// lost the marker, and is clamped at 0.
					Cursor.Set(Cursor.Line, Math.Max(0, Cursor.Character - "//".Length), eCursorMode.Line);
				}
				else
				{
					index = lineData.Text.IndexOf("/*", StringComparison.OrdinalIgnoreCase);
					if(index != -1)
					{
						Document.Lines.Delete(line, index, "/*".Length);
						endPosition.Character = Math.Max(0, endPosition.Character - "/*".Length);
						Cursor.Set(Cursor.Line, Math.Max(0, Cursor.Character - "/*".Length), eCursorMode.Line);
						inComment = true;
					}
					index = lineData.Text.IndexOf("*/", StringComparison.OrdinalIgnoreCase);
					if(index != -1)
					{
						Document.Lines.Delete(line, index, "*/".Length);
						endPosition.Character = Math.Max(0, endPosition.Character - "//".Length);
						inComment = false;
					}
					if(inComment)
					{
						index = lineData.Text.IndexOf("*", StringComparison.OrdinalIgnoreCase);
						if(index != -1)
						{
							Document.Lines.Delete(line, index, "*".Length);
							endPosition.Character = Math.Max(0, endPosition.Character - "*".Length);
						}
					}
				}
			}
			// Fixup selection
			if(Selection.Active)
			{
				Selection.Set(startPosition, endPosition, Selection.Type);
			}
			textEdit.End();
		}

		/// <summary>
		/// Inserts a typed character through Cursor.ApplyEdit and applies editor helpers in order:
		/// the doc-comment trigger, stepping over a closer that is already there, re-indenting for
		/// braces, and then adding a closing pair unless the token scope is a comment or string.
		/// </summary>
		private void InsertText(char ch)
		{
			var editInfo = Document.Lines.BeginEdit(Cursor.Children.Count == 0, Selection, Cursor);
			var canAutoFill = true;
			var currentLine = Document.Lines[Cursor.Line].Text;
			var currentCharacter = Cursor.Character;
			// prevCh is the character two before the cursor and prevCh2 the one directly before
			// it; positions out of range read as '\0'. Example: in "ab" with the cursor at
			// character 2, prevCh is 'a' and prevCh2 is 'b'.
			var prevCh = (currentCharacter - 2 >= 0 && currentCharacter - 2 < currentLine.Length) ? currentLine[currentCharacter - 2] : '\0';
			var prevCh2 = (currentCharacter - 1 >= 0 && currentCharacter - 1 < currentLine.Length) ?currentLine[currentCharacter - 1] : '\0';
			var nextCh = currentCharacter < currentLine.Length ? currentLine[currentCharacter] : '\0';
			// Deletes any selection, then inserts at each cursor position; in overwrite mode it
			// first removes as many characters as it inserts. With moveCursor false the cursor
			// stays put, which leaves it between an inserted pair.
			void DoInsertText(string text, bool moveCursor)
			{
				if(Selection.IsValid())
				{
					Selection.Delete();
				}
				Cursor.ApplyEdit(position =>
				{
					var startCharacter = position.Character;
					if(Panel.OverwriteMode)
					{
						Document.Lines.Delete(position.Line, startCharacter, text.Length);
					}
					Document.Lines.Insert(position.Line, startCharacter, text);
					if(moveCursor)
					{
						position.Column = Document.Lines[position.Line].Visual.GetNormalizedColumn(position.Column, 1);
					}
				});
			}

			var jsDocHandled = false;
			if(TextEditorPanel.Options.AutoFillJsDoc && Document.Client != null && Document.Client.HasCommand("InsertJsDoc"))
			{
				if(prevCh == '/' && prevCh2 == '/' && ch == '/' || prevCh == '/' && prevCh2 == '*' && ch == '*')
				{
					var absolutePath = LanguageManager.ResolveFullPathFromProjectRelativePath(Document.Link?.Path);
					if(absolutePath != null)
					{
						_ = Document.Client.ExecuteCommand(new()
						{
							Name = "InsertJsDoc",
							Arguments = new JArray()
							{
								absolutePath, Cursor.Line + 1, Cursor.Character + 1
							}
						});
					}
					// Marked as handled even when the path does not resolve, so the closer-skip
					// check below does not run; the character itself is still inserted.
					jsDocHandled = true;
				}
			}

			// The typed character is a closer and is already the next character, so the line to
			// the left is scanned to see whether that closer still needs a partner.
			if(!jsDocHandled && TextEditorPanel.Options.AutoInsertBraces && nextCh == ch && autoInsertRhs.TryGetValue(ch, out var nextCharacter))
			{
				// The count starts at 1 for the closer after the cursor. Walking left, each opener
				// lowers it and each same closer raises it. Example: "f(|)" typing ')' finds one
				// '(' and gives 0; "f((x)|)" gives 1+1-1-1 = 0. With 0 the cursor just steps over.
				var matchingCloseCharacters = 1;
				currentCharacter--;
				while(currentCharacter >= 0)
				{
					var chIdx = currentLine[currentCharacter];
					if(chIdx == nextCharacter)
					{
						matchingCloseCharacters--;
					}
					else if(chIdx == ch)
					{
						matchingCloseCharacters++;
					}
					currentCharacter--;
				}
				// When no insert is needed, the else branch below moves the cursor one column
				// instead of inserting.
				canAutoFill = matchingCloseCharacters > 0;
			}

			if(canAutoFill)
			{
				// In tab-based indent modes, typing { or } on a line that is blank up to the
				// cursor re-indents that line first: } one level below the line's last tab stop, {
				// at the level detected for the previous line.
				if(TextEditorPanel.Options.IndentMode is eIndentMode.AllTabs or eIndentMode.SpacesIndentTabs)
				{
					if(ch == '{' || ch == '}')
					{
						var lcount = Math.Min(Cursor.Character, currentLine.Length);
						if(string.IsNullOrWhiteSpace(currentLine.Substring(0, lcount)))
						{
							int levels;
							if(ch == '}')
							{
								var lvlCol = Document.Lines.ResolveTabStopsAtLine(Cursor.Line);
								// Example: tab stops [0, 1, 2] give level 1 for the closing brace.
								levels = lvlCol[lvlCol.Count - 1] - 1;
							}
							else
							{
								levels = Document.Lines.DetectIndentLevelForLine(Cursor.Line - 1);
							}
							levels = Math.Max(0, levels);
							var indentStr = Document.Lines.GenerateIndentStringForTabStop(levels);
							Document.Lines.Delete(Cursor.Line, 0, lcount);
							Document.Lines.Insert2(Cursor.Line, 0, indentStr);
							// The cursor column moves by the change in prefix length. Example: if
							// 8 spaces become a one-character indent, the cursor moves 7 columns
							// left.
							Cursor.Set(-1, Cursor.Column - (lcount - indentStr.Length), eCursorMode.Line);
						}
					}
				}
				// A tab character becomes one level of indent string, computed from the cursor
				// column modulo the tab size; anything else is inserted as the character itself.
				var tempStr = (ch == '\t' ? Document.Lines.GenerateIndentStringForLevel(1, Cursor.Column % TextEditorPanel.Options.TabSize) : ch.ToString());
				DoInsertText(tempStr, true);
				var nextPart = '\0';
				// A closer is added for an opener in the table when, for quotes, the line before
				// typing held an even number of unescaped quotes, or, for brackets, the next
				// character is end of line, whitespace, ';' or another closer. Example: typing '"'
				// in "say(" sees 0 quotes, so a pair is added.
				if(TextEditorPanel.Options.AutoInsertBraces && autoInsertLhs.TryGetValue(ch, out nextPart) &&
				 ((ch == nextPart) && ((CountOccurrences(currentLine, ch) & 1) != 1) ||
				 (ch != nextPart) && (nextCh == '\0' || char.IsWhiteSpace(nextCh) || nextCh == ';' || autoInsertRhs.ContainsKey(nextCh))))
				{
					Document.Lines.GetWordAtPosition(Cursor.Line, Cursor.Character, false, out _, out _, out var type);
					// The token scope at the cursor decides: no pair is added inside comment or
					// string scopes, except template strings.
					canAutoFill = type == null || !(type.StartsWith("comment") || type.StartsWith("string"));
					if(!canAutoFill)
					{
						// Template strings still get the closing pair
						canAutoFill = type.StartsWith("string.quoted.template");
					}
				}
				else
				{
					canAutoFill = false;
				}
				if(canAutoFill)
				{
					// The closer is inserted without moving the cursor, so the cursor sits between
					// the pair.
					DoInsertText(nextPart.ToString(), moveCursor: false);
				}
			}
			else
			{
				Cursor.Move(0, 1, eCursorMode.Line, eCursorMoveType.Default);
			}
			editInfo.End();
		}

		/// <summary>
		/// Counts ch in text, skipping any occurrence right after a backslash. Example: in
		/// say("a\"b") there are three quotes, the escaped one is ignored, and the result is 2.
		/// Null or empty text gives 0.
		/// </summary>
		private static int CountOccurrences(string text, char ch)
		{
			if(string.IsNullOrEmpty(text))
			{
				return 0;
			}
			var count = 0;
			for(var index = text.IndexOf(ch); index != -1; index = text.IndexOf(ch, index + 1))
			{
				var prevChar = index > 0 ? text[index - 1] : 0;
				if(prevChar != '\\')
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Backspace. A selection is deleted instead when present. Inside a line it removes one
		/// normalized column, or back to the previous token in word mode. In leading whitespace
		/// with auto-trim it goes back to the previous tab stop, and at column 0 it joins the line
		/// with the one above.
		/// </summary>
		private void DeleteBack(bool wordBoundary)
		{
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			// If Delete reports that nothing was removed, the normal backspace below still runs.
			if(Selection.IsValid() && Selection.Delete())
			{
				textEdit.End();
				return;
			}
			Cursor.ApplyEdit(position =>
			{
				if(position.Column > 0)
				{
					var line = Document.Lines[position.Line];
					var columns = line.Visual.Columns;
					var lineText = Document.Lines[position.Line].Text;
					int index;
					bool forceMerge;
					if(wordBoundary)
					{
						// Word mode: the start of the previous token, converted to a column so
						// both modes share the same index.
						var start = TextUtility.PreviousTokenIndex(lineText, position.Character);
						index = line.Visual.CharacterIndexToColumn(start);
					}
					else
					{
						index = line.Visual.GetNormalizedColumn(position.Column, -1);
					}
					// If auto trim is enabled and cursor is immediately preceded by whitespace only, trim it.
					if(TextEditorPanel.Options.AutoTrimLeadingWhitespaceOnBackspace &&
							(index >= 0 && index < columns) &&
							Document.Lines.GetPrecedingWhitespaceLength(position.Line) == position.Column)
					{
						// The cursor sits exactly at the end of the leading whitespace, so it
						// snaps to the nearest tab stop column on its left. Example: if the stops
						// map to columns 0 and 4 and the cursor is at 6, index becomes 4 and two
						// columns are deleted.
						index = position.Column;
						var tabStops = Document.Lines.ResolveTabStopsAtLine(position.Line);
						for(var i = tabStops.Count - 1; i >= 0; i--)
						{
							var tabPos = Document.Lines.IndentLevelToColumn(tabStops[i]);
							if(index > tabPos)
							{
								index = tabPos;
								break;
							}
						}
						// forceMerge is set when the chosen column is negative. index is then
						// clamped to 0, and the line is later joined to the one above.
						forceMerge = index < 0;
						index = Math.Max(0, index);
					}
					else
					{
						forceMerge = false;
					}
					var character = line.Visual.ColumnToCharacterIndex(index);
					// If the character being deleted is an opener with its closer directly after
					// it, the column is bumped so the removal also covers the closer. Example:
					// "(|)" loses both characters.
					if(index >= 0 && index < columns &&
						autoInsertLhs.TryGetValue(lineText[character], out var closeChar) &&
						(((character + 1) < lineText.Length) && (lineText[character + 1] == closeChar)))
					{
						// Delete auto complete pair
						position.Column++;
					}
					var origCharacter = position.Character;
					if(character > lineText.Length)
					{
						Document.Lines.Insert(position.Line, character, "");
					}
					else
					{
						// delta is the number of characters between the target and the cursor.
						var delta = origCharacter - character;
						Document.Lines.Delete(position.Line, character, delta);
						// Join with previous line if we ended up at column 0
						if(forceMerge)
						{
							if(position.Line > 0)
							{
								position.Line--;
								character = Document.Lines[position.Line].Length;
								Document.Lines.JoinLines(position.Line);
								// On a forced merge, a space is put between the joined texts when
								// the line above does not end in whitespace and the removed part
								// was not the whole line.
								if(TextEditorPanel.Options.AutoInsertWhitespaceOnLineJoin && (lineText.Length != delta) && lineText.Length > 0 && character > 0 && !char.IsWhiteSpace(Document.Lines[position.Line].Text[character - 1]))
								{
									Document.Lines.Insert(position.Line, character, " ");
									character++; // Fix cursor pos delta
								}
							}
						}
					}
					position.Column = Document.Lines[position.Line].Visual.CharacterIndexToColumn(character);
				}
				else if(position.Line > 0)
				{
					// Delete whitespace left behind by previous line
					var prevLine = position.Line;
					// prevLine is the cursor's own line and thisLine the one above it. The
					// cursor's line loses its leading whitespace and is appended to the line
					// above.
					var thisLine = position.Line - 1;
					var precedingWhitespace = Document.Lines.GetPrecedingWhitespaceLength(prevLine);
					if(precedingWhitespace > 0)
					{
						Document.Lines.Delete(prevLine, 0, precedingWhitespace);
					}
					var columns = Document.Lines[thisLine].Visual.Columns;
					// A space separates the joined text when the line above is not blank and the
					// cursor's line has text after its whitespace; the cursor then lands after
					// that space.
					if(TextEditorPanel.Options.AutoInsertWhitespaceOnLineJoin && !string.IsNullOrWhiteSpace(Document.Lines[thisLine].Text) && Document.Lines[prevLine].Length > precedingWhitespace)
					{
						Document.Lines.Insert(thisLine, columns, " ");
						columns++;
					}
					Document.Lines.JoinLines(thisLine);
					position.Column = columns;
					position.Line = thisLine;
				}
			});
			textEdit.End();
		}

		/// <summary>
		/// Delete key. It removes a selection when present; otherwise one normalized column, or up
		/// to the next token in word mode. At the line end it joins the next line.
		/// </summary>
		private void DeleteForward(bool wordBoundary)
		{
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			if(Selection.IsValid() && Selection.Delete())
			{
				textEdit.End();
				return;
			}
			Cursor.ApplyEdit(position =>
			{
				var line = Document.Lines[position.Line];
				var character = line.Visual.ColumnToCharacterIndex(position.Column);
				int end;
				if(wordBoundary)
				{
					end = TextUtility.NextTokenIndex(line.Text, character);
				}
				else
				{
					end = line.Visual.GetNormalizedColumn(position.Column, 1);
					end = line.Visual.ColumnToCharacterIndex(end);
				}
				// An end beyond the text means the cursor is at the line end, so the next line is
				// joined instead of deleting characters.
				if(end > line.Length)
				{
					// if there is a portion of text deleted do not delete nextLine's whitespace preceding (and the braceless scenario apply too)
					// BUT ONLY if the selection is on a comment or a string, where a whitespace is significant
					Document.Lines.GetWordAtPosition(position.Line, line.Length, false, out _, out _, out TmToken type);
					// Outside comment or string scope, when both lines have text, the next line's
					// leading whitespace is dropped before joining. Inside those scopes the
					// whitespace is kept.
					if(!(type != null && (type.StartsWith("comment") || type.StartsWith("string"))))
					{
						if(Document.Lines[position.Line].Length != 0 && Document.Lines[position.Line + 1].Length != 0)
						{
							Document.Lines.Insert(position.Line, end, "");
							var precedingWhitespace = Document.Lines.GetPrecedingWhitespaceLength(position.Line + 1);
							Document.Lines.Delete(position.Line + 1, 0, precedingWhitespace);
						}
					}
					Document.Lines.JoinLines(position.Line);
				}
				else
				{
					Document.Lines.Delete(position.Line, character, end - character);
				}
			});
			textEdit.End();
		}

		/// <summary>
		/// Enter. It splits the line, indents the new line from its tab stops, opens an extra line
		/// when splitting between a pair, and continues block or triple-slash comments.
		/// </summary>
		private void InsertLineBreak()
		{
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			if(Selection.IsValid())
			{
				Selection.Delete();
			}
			Cursor.ApplyEdit(position =>
			{
				var origLine = position.Line;
				var insideBraces = false;
				var line = Document.Lines[position.Line];
				// At or past the line end a new empty line is created. If the line starts a
				// collapsed fold, the new line goes after the fold's end so the hidden lines stay
				// together.
				if(position.Column >= line.Visual.Columns)
				{
					var region = Folding.GetRegionAtLine(position.Line);
					var newLine = region?.IsCollapsed == true ? region.EndLine + 1 : position.Line + 1;
					Document.Lines.SplitLine(newLine, 0);
					position.Line = newLine;
					position.Column = 0;
				}
				else
				{
					// Line break between matching open/close. Break onto a separate line.
					var currentCharacter = position.Character;
					var currentLine = line.Text;
					// The cursor sits between an opener and its matching closer, e.g. "{|}".
					if(currentCharacter > 0 && currentCharacter < currentLine.Length)
					{
						var prevCh = currentLine[currentCharacter - 1];
						var ch = currentLine[currentCharacter];
						if(autoInsertLhs.TryGetValue(prevCh, out var nextChar) && ch == nextChar)
						{
							insideBraces = true;
						}
					}
					Document.Lines.SplitLine(position.Line, currentCharacter);
					position.Line++;
					position.Column = 0;
				}
				// The closer moves to a further new line, indented at the level detected for the
				// original line, and the cursor stays on the empty middle line. Example: "{|}"
				// becomes "{", an empty line and "}".
				if(insideBraces)
				{
					var indentLevel = Document.Lines.DetectIndentLevelForLine(origLine);
					var indentStr = TextEditorPanel.Options.IndentMode != eIndentMode.None ? Document.Lines.GenerateIndentStringForLevel(indentLevel, 0) : "";
					Document.Lines.SplitLine(position.Line, position.Character);
					position.Line++;
					Document.Lines.Insert2(position.Line, position.Character, indentStr);
					position.Line--;
				}
				// The cursor line's indent is its last tab stop, one level less when its text
				// starts with '{', and never below 0.
				var levels = Document.Lines.ResolveTabStopsAtLine(position.Line);
				var indentLevelNew = levels[^1];
				var startingWhiteSpace = Document.Lines.GetPrecedingWhitespaceLength(position.Line);
				var newLineText = Document.Lines[position.Line].Text;
				if(startingWhiteSpace < newLineText.Length)
				{
					if(newLineText[startingWhiteSpace] == '{')
					{
						indentLevelNew--;
					}
				}
				indentLevelNew = Math.Max(0, indentLevelNew);
				var finalIndent = Document.Lines.GenerateIndentStringForTabStop(indentLevelNew);
				if(!string.IsNullOrEmpty(finalIndent))
				{
					Document.Lines.Insert2(position.Line, position.Character, finalIndent);
					position.Character = finalIndent.Length;
				}

				#region Extend multi-line comments
				var origTokens = Document.Lines[origLine].FullTokens;
				var lastToken = (origTokens?.Count ?? 0) > 0 ? origTokens[^1] : null;
				// Comment continuation applies only when the original line's last token has a
				// comment scope that is not a comment end.
				if(TextEditorPanel.Options.AutoExtendMultilineComments && lastToken != null && lastToken.Contains("comment") && !lastToken.Contains("punctuation.definition.comment.end"))
				{
					string newComment = null;
					if(lastToken.Contains("comment.block"))
					{
						newComment = " * ";
					}
					else if(lastToken.Contains("comment.line.triple-slash"))
					{
						newComment = "/// ";
					}
					// Only continue if the line holds comment or meta tokens.
					if(newComment != null)
					{
						if(!origTokens.Any(x => x.Contains("comment")))
						{
							if(!origTokens.Any(x => x.Contains("meta")))
							{
								newComment = null;
							}
						}
					}
					// A triple-slash continuation is dropped when the line has a jsdoc description
					// token.
					if(newComment == "/// ")
					{
						if(origTokens.Any(x => x.Contains("jsdoc.description")))
						{
							newComment = null;
						}
					}
					if(newComment != null)
					{
						Document.Lines.Insert2(position.Line, position.Character, newComment);
						position.Character += newComment.Length;
					}
				}
				#endregion
			});
			textEdit.End();
		}

		/// <summary>
		/// The indent string is computed from the cursor column modulo the tab size before any
		/// edit. A single-line plain selection is replaced by it; multi-line or column selections
		/// get it at the start of each line, and both anchors shift by its length.
		/// </summary>
		private void InsertTab()
		{
			var tabString = Document.Lines.GenerateIndentStringForLevel(1, Cursor.Column % TextEditorPanel.Options.TabSize);
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			if(Selection.IsValid())
			{
				Selection.GetLineRange(out var startLine, out var lineCount);
				if(!Selection.IsColumnSelect() && lineCount <= 1)
				{
					Selection.Delete();
				}
				else
				{
					for(var i = 0; i < lineCount; i++)
					{
						Document.Lines.Insert2(startLine + i, 0, tabString);
					}
					// End is called before the selection is adjusted because this branch returns
					// early.
					textEdit.End();
					Selection.Set(
						Selection.AnchorStart.Line, Selection.AnchorStart.Column + tabString.Length,
						Selection.AnchorEnd.Line, Selection.AnchorEnd.Column + tabString.Length
					);
					Cursor.Set(-1, Selection.AnchorEnd.Column, eCursorMode.Line);
					return;
				}
			}
			Cursor.ApplyEdit(position =>
			{
				Document.Lines.Insert(position.Line, position.Character, tabString);
				position.Column += tabString.Length;
			});
			textEdit.End();
		}

		/// <summary>
		/// Unindents the selected lines or the cursor line by one level, then pulls the selection
		/// and cursor left by the characters removed from the first and last lines.
		/// </summary>
		private void DeleteTab()
		{
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			if(Selection.IsValid())
			{
				var firstRemovedChars = 0;
				var lastRemovedChars = 0;
				Selection.GetLineRange(out var startLine, out var lineCount);
				for(var i = 0; i < lineCount; i++)
				{
					var removedCharacterCount = UnindentLine(startLine + i);
					if(i == 0)
					{
						firstRemovedChars = removedCharacterCount;
					}
					if(i == lineCount - 1)
					{
						lastRemovedChars = removedCharacterCount;
					}
				}
				var selectionRange = Selection.GetSelectionArea();
				Selection.Set(
					selectionRange.Start.Line, Math.Max(0, selectionRange.Start.Column - firstRemovedChars),
					selectionRange.End.Line, Math.Max(0, selectionRange.End.Column - lastRemovedChars)
				);
				// The cursor keeps whichever end of the selection it was on.
				if(selectionRange.Start == Cursor.AsPositionSnapshot())
				{
					Cursor.Set(-1, selectionRange.Start.Column - firstRemovedChars, eCursorMode.Line);
				}
				else
				{
					Cursor.Set(-1, selectionRange.End.Column - lastRemovedChars, eCursorMode.Line);
				}
			}
			else
			{
				var removedCharacterCount = UnindentLine(Cursor.Line);
				Cursor.Set(-1, Cursor.Column - removedCharacterCount, eCursorMode.Line);
			}
			textEdit.End();
		}

		/// <summary>
		/// Rewrites the leading whitespace as the indent for one level less, not below 0, and
		/// returns how many characters shorter the line became. Example: 8 spaces at level 2 with
		/// 4-space indents become 4 spaces and return 4; a line without indent returns 0.
		/// </summary>
		private int UnindentLine(int _line)
		{
			var indentLevel = Document.Lines.DetectIndentLevelForLine(_line);
			var whiteSpaceLength = Document.Lines.GetPrecedingWhitespaceLength(_line);
			var newIndent = Document.Lines.GenerateIndentStringForLevel(Math.Max(0, indentLevel - 1), 0);
			Document.Lines.Delete(_line, 0, whiteSpaceLength);
			Document.Lines.Insert2(_line, 0, newIndent);
			return whiteSpaceLength - newIndent.Length;
		}

		/// <summary>
		/// With a selection, the selected text is inserted as new lines after the selection's last
		/// line and the selection is kept. Without one, the cursor line is copied to a new line
		/// below and the cursor moves to its end.
		/// </summary>
		private void Duplicate()
		{
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			string value;
			if(Selection.IsValid())
			{
				var selectionArea = Selection.GetSelectionArea();
				value = Selection.GetSelectionText();
				Document.Lines.InsertLines(selectionArea.End.Line + 1, value.Split(Environment.NewLine));
				Selection.Set(selectionArea.Start, selectionArea.End, eCursorMode.Line);
				textEdit.End();
			}
			else
			{
				value = Document.Lines[Cursor.Line].Text;
				// Splitting at int.MaxValue creates an empty line after the current one, which
				// then receives the copy.
				Document.Lines.SplitLine(Cursor.Line, int.MaxValue);
				Document.Lines.Insert(Cursor.Line + 1, 0, value);
				Cursor.Set(Cursor.Line + 1, int.MaxValue, eCursorMode.Line);
				textEdit.End();
			}
		}

		/// <summary>
		/// Replaces the selected range with its text minus line endings, so "a\nb" becomes "ab"
		/// with no separator, then selects from column 0 of the first line.
		/// </summary>
		private void JoinLines()
		{
			if(!Selection.IsValid())
			{
				return;
			}
			var selectionArea = Selection.GetSelectionArea();
			var value = Selection.GetSelectionText();
			// The text is read before BeginEdit, while the selection still exists.
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			Document.Lines.Delete(selectionArea.Start.Line, selectionArea.Start.Character, selectionArea.End.Line, selectionArea.End.Character);
			Document.Lines.Insert2(selectionArea.Start.Line, selectionArea.Start.Character, value.ReplaceLineEndings(""));
			textEdit.End();
			Selection.Set(selectionArea.Start.Line, 0, int.MaxValue);
			Cursor.Set(Cursor.Line, int.MaxValue, eCursorMode.Line);
		}

		private void SortLines()
		{
			if(!Selection.IsValid())
			{
				return;
			}
			var selectionArea = Selection.GetSelectionArea();
			var value = Selection.GetSelectionText();
			// Splitting on '\n' and trimming each line end also drops any '\r'. Sorting uses
			// culture-aware string.Compare, and the lines are rejoined with the platform newline.
			var values = value.Split('\n').Select(x => x.TrimEnd()).ToList();
			values.Sort(string.Compare);
			value = string.Join(Environment.NewLine, values);
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			Document.Lines.Delete(selectionArea.Start.Line, selectionArea.Start.Character, selectionArea.End.Line, selectionArea.End.Character);
			Document.Lines.Insert2(selectionArea.Start.Line, selectionArea.Start.Character, value);
			textEdit.End();
			Selection.Set(selectionArea.Start.Line, 0, int.MaxValue);
			Cursor.Set(Cursor.Line, int.MaxValue, eCursorMode.Line);
		}

		/// <summary>
		/// Flips the overwrite mode that InsertText reads and marks the window layout dirty.
		/// </summary>
		private void ToggleOverwriteMode()
		{
			Panel.OverwriteMode = !Panel.OverwriteMode;
			Panel.Window.DirtyLayout();
		}

		private void ConvertCaseToUppercase()
		{
			ConvertCaseTo((ch, _, _) => char.ToUpper(ch));
		}

		private void ConvertCaseToLowercase()
		{
			ConvertCaseTo((ch, _, _) => char.ToLower(ch));
		}

		private void ConvertCaseToProperCase()
		{
			// Capitalise every character after space
			ConvertCaseTo((ch, prevCh, i) => (i == 0 || char.IsWhiteSpace(prevCh)) ? char.ToUpper(ch) : char.ToLower(ch));
		}

		private void ConvertCaseToSentenceCase()
		{
			ConvertCaseTo((ch, _, i) => i == 0 ? char.ToUpper(ch) : char.ToLower(ch));
		}

		private void ConvertCaseToInverted()
		{
			ConvertCaseTo((ch, _, _) => char.IsUpper(ch) ? char.ToLower(ch) : char.ToUpper(ch));
		}

		private void ConvertCaseToRandomCase()
		{
			// Next(100) returns 0 to 99, so each character has an even chance of upper or lower
			// case.
			ConvertCaseTo((ch, _, _) => Random.Shared.Next(100) >= 50 ? char.ToUpper(ch) : char.ToLower(ch));
		}

		/// <summary>
		/// Maps each selected character through the predicate, passing its original predecessor
		/// ('\0' for the first) and its index, then replaces the selection with the result and
		/// selects the same area. Example: sentence case turns "hELLO wORLD" into "Hello world".
		/// </summary>
		private void ConvertCaseTo(Func<char, char, int, char> predicate)
		{
			if(predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}
			if(!Selection.Active)
			{
				return;
			}
			var selectionChars = Selection.GetSelectionText()?.ToCharArray();
			if(selectionChars == null)
			{
				return;
			}
			var prevCh = '\0';
			for(var i = 0; i < selectionChars.Length; i++)
			{
				var origCh = selectionChars[i];
				selectionChars[i] = predicate.Invoke(origCh, prevCh, i);
				// prevCh takes the unconverted character, so the predicate never sees earlier
				// output.
				prevCh = origCh;
			}
			var str = new string(selectionChars);
			var selectionArea = Selection.GetSelectionArea();
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			Selection.Delete();
			Document.Lines.Insert2(Cursor.Line, Cursor.Character, str);
			textEdit.End();
			Selection.Set(selectionArea.Start, selectionArea.End, eCursorMode.Line);
			Cursor.Set(selectionArea.End.Line, selectionArea.End.Character, eCursorMode.Line);
		}

		private void InsertUUID()
		{
			// The "D" format is 32 hex digits in hyphen-separated groups, 36 characters in all.
			var uuid = Guid.NewGuid().ToString("D");
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			if(Selection.IsValid())
			{
				Selection.Delete();
			}
			Document.Lines.Insert2(Cursor.Line, Cursor.Character, uuid);
			textEdit.End();
			// The cursor moves past the inserted text.
			Cursor.Set(Cursor.Line, Cursor.Character + uuid.Length, eCursorMode.Line);
		}

		private void InsertMD5()
		{
			ConvertSelectionText(source =>
			{
				// Hashes the UTF-8 bytes of the selection; Convert.ToHexString gives uppercase
				// hex, 32 characters for MD5.
				return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(source)));
			});
		}

		private void InsertSHA1()
		{
			ConvertSelectionText(source =>
			{
				return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(source)));
			});
		}

		private void InsertSHA256()
		{
			ConvertSelectionText(source =>
			{
				return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(source)));
			});
		}

		private void InsertToBase64()
		{
			ConvertSelectionText(source =>
			{
				// The selection is trimmed before encoding, so surrounding whitespace or newlines
				// are not encoded.
				return Convert.ToBase64String(Encoding.UTF8.GetBytes(source.Trim()));
			});
		}

		private void InsertFromBase64()
		{
			ConvertSelectionText(source =>
			{
				// Input that is not valid Base64 throws FormatException, which
				// ConvertSelectionText catches, leaving the text unchanged.
				var src = Convert.FromBase64String(source.Trim());
				return Encoding.UTF8.GetString(src);
			});
		}

		/// <summary>
		/// Any exception from the transform ends the method before BeginEdit, so the document and
		/// selection stay as they were.
		/// </summary>
		private void ConvertSelectionText(Func<string, string> predicate)
		{
			if(predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}
			if(!Selection.Active)
			{
				return;
			}
			var source = Selection.GetSelectionText();
			var selectionArea = Selection.GetSelectionArea();
			try
			{
				source = predicate.Invoke(source);
			}
			catch
			{
				return;
			}
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			Selection.Delete();
			Document.Lines.Insert2(Cursor.Line, Cursor.Character, source);
			textEdit.End();
			// The new selection runs from the old start to the start plus the result length on the
			// old end line.
			Selection.Set(selectionArea.Start.Line, selectionArea.Start.Character, selectionArea.End.Line, selectionArea.Start.Character + source.Length);
			Cursor.Set(selectionArea.End.Line, selectionArea.Start.Character + source.Length, eCursorMode.Line);
		}

		/// <summary>
		/// Without a selection it cuts the whole cursor line, or the cursor line plus the rest of a
		/// collapsed fold that starts there, each line ending in a newline. Example: a folded
		/// region from 10 to 14 gives 5 lines.
		/// </summary>
		private void DoCut()
		{
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			if(Selection.IsValid())
			{
				var copyValue = Selection.GetSelectionText();
				if(copyValue != null)
				{
					SystemClipboard.SetText(copyValue);
					Selection.Delete();
				}
			}
			else
			{
				var lines = 1;
				var region = Folding.GetRegionAtLine(Cursor.Line);
				if(region?.IsCollapsed == true)
				{
					lines += region.EndLine - region.StartLine;
				}
				var sb = new StringBuilder();
				for(var i = 0; i < lines; i++)
				{
					sb.AppendLine(Document.Lines[Cursor.Line + i].Text);
				}
				SystemClipboard.SetText(sb.ToString());
				Document.Lines.DeleteLines(Cursor.Line, lines);
				Cursor.Set(Cursor.Line, Cursor.Column, eCursorMode.Line);
			}
			textEdit.End();
		}

		private void DoCopy()
		{
			if(Selection.IsValid())
			{
				var copyValue = Selection.GetSelectionText();
				if(copyValue != null)
				{
					SystemClipboard.SetText(copyValue);
				}
			}
			else
			{
				// Without a selection the cursor line is copied without a newline, and only when
				// it has non-whitespace text.
				var line = Document.Lines[Cursor.Line].Text;
				if(!string.IsNullOrWhiteSpace(line))
				{
					SystemClipboard.SetText(line);
				}
			}
		}

		private void DoPaste()
		{
			var value = SystemClipboard.GetText();
			// Clipboard text that is null, empty or only whitespace is ignored.
			if(string.IsNullOrWhiteSpace(value))
			{
				return;
			}
			var textEdit = Document.Lines.BeginEdit(false, Selection, Cursor);
			if(Selection.IsValid())
			{
				Selection.Delete();
			}
			var initLine = Cursor.Line;
			var insertCharacter = Cursor.Character;
			var lineFeedType = ResolveLineFeedType(value);
			var lines = value.Split(lineFeedType);
			// lineCount is the number of line breaks in the pasted text.
			var lineCount = lines.Length - 1;
			// With several cursors: when the clipboard has as many line breaks as there are child
			// cursors, each cursor gets one line in turn; otherwise each gets the whole text.
			// ApplyEdit receives 1 or -1 to match. Example: "a\nb\nc\n" has lineCount 3, so with
			// three child cursors "a", "b" and "c" are handed out in turn.
			if(Cursor.Children.Count > 0)
			{
				var counter = 0;
				Cursor.ApplyEdit(pos =>
				{
					string str;
					if(lineCount == Cursor.Children.Count)
					{
						str = lines[counter++];
						Document.Lines.Insert2(pos.Line, pos.Character, str);
						pos.Character += str.Length;
					}
					else
					{
						Document.Lines.Insert2(pos.Line, pos.Character, value);
						pos.Character = lines.Length == 1 ? pos.Character + value.Length : Document.Lines[pos.Line + lineCount].Length;
						// In the whole-text case the line is pushed down by the lines inserted at
						// cursors that are handled later.
						pos.Line += lineCount * (Cursor.Children.Count - counter++) + lineCount;
					}
				}, lineCount == Cursor.Children.Count ? 1 : -1);
			}
			else
			{
				Document.Lines.Insert2(initLine, insertCharacter, value);
				Cursor.Set(initLine + lineCount, lines.Length == 1 ? insertCharacter + value.Length : Document.Lines[initLine + lineCount].Length, eCursorMode.Line);
			}
			textEdit.End();
		}

		/// <summary>
		/// Counts leading spaces and tabs. Spaces count in whole groups of the tab size, each tab
		/// counts as one level, and the sum is converted to a column. Example: with tab size 4, a
		/// tab followed by 6 spaces gives 1 + 6/4 = 2 levels.
		/// </summary>
		private int ResolveIndentLevel(string line)
		{
			var indent = 0;
			var tabIndent = 0;
			for(var i = 0; i < line.Length; i++)
			{
				var ch = line[i];
				if(ch == ' ')
				{
					indent++;
				}
				else if(ch == '\t')
				{
					tabIndent++;
				}
				else
				{
					break;
				}
			}
			var levels = (indent / TextEditorPanel.Options.TabSize) + tabIndent;
			return Document.Lines.IndentLevelToColumn(levels);
		}

		/// <summary>
		/// CRLF wins when present. Without any line feed "\0" is returned, so Split yields the
		/// whole text as one element unless the text contains a NUL character.
		/// </summary>
		private static string ResolveLineFeedType(string value)
		{
			if(value.Contains("\r\n"))
			{
				return "\r\n";
			}
			else if(value.Contains('\n'))
			{
				return "\n";
			}
			return "\0";
		}

		private void PerformUndo()
		{
			// Undo returns the undone entry, or null when there is nothing to undo; its edit info
			// restores the selection and the cursor.
			var editInfo = Document.Lines.Undo()?.EditInfo;
			if(editInfo != null)
			{
				Selection.Restore(editInfo, true);
				Cursor.Restore(editInfo, true);
			}
		}

		private void PerformRedo()
		{
			var editInfo = Document.Lines.Redo()?.EditInfo;
			if(editInfo != null)
			{
				Selection.Restore(editInfo, false);
				Cursor.Restore(editInfo, false);
			}
		}
	}
}

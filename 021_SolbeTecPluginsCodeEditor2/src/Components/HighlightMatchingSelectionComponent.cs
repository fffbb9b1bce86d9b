/*
 * Keeps two groups in the panel's HighlightComponent current: matches of the selected text or of
 * the word under the cursor, and the bracket at the cursor with its partner. Document edits,
 * cursor moves and selection changes queue HighlightMatches on the window manager's next
 * pre-process pass, and option changes call it directly. Each refresh discards the previous groups
 * before creating new ones, so the two fields hold only the groups from the latest refresh, or
 * null. The brace group's span list also drives the go-to-matching-brace hotkey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2.Components
{
	/// <summary>
	/// Highlights matches of the selected word on the same document, as well as matches to open and close parentheses characters.
	/// </summary>
	public sealed class HighlightMatchingSelectionComponent : TextEditorComponent
	{
		/// <summary>
		/// Set once an edit has queued a refresh, and cleared at the start of HighlightMatches so a
		/// later edit can queue another.
		/// </summary>
		private bool isDeferredRefreshPending;
		/// <summary>
		/// Group from the last word or selection match pass, or null when nothing was highlighted.
		/// </summary>
		private HighlightComponent.Group occurrenceHighlights;
		/// <summary>
		/// Group holding the bracket beside the cursor and its partner, in that order, which
		/// GoToMatchingBrace steps through.
		/// </summary>
		private HighlightComponent.Group braceHighlights;
		private readonly Dictionary<char, char> autoInsertLhs;
		private readonly Dictionary<char, char> autoInsertRhs;

		/// <see cref="TextEditorComponent.Priority" />
		public override int Priority => 50;

		/// <summary>
		/// Creates a new <see cref="HighlightMatchingSelectionComponent" />.
		/// </summary>
		/// <param name="panel">The panel this component is attached to.</param>
		public HighlightMatchingSelectionComponent(TextEditorPanel panel) : base(panel)
		{
			// Opening characters and their closing counterparts
			autoInsertLhs = new Dictionary<char, char>
			{
				{ '(', ')' },
				{ '{', '}' },
				{ '[', ']' },
			};

			// Reverse lookup table for `autoInsertLhs`.
			autoInsertRhs = autoInsertLhs.ToDictionary(x => x.Value, x => x.Key);

			// Hook all the events required to update highlights
			Document.OnDocumentChanged.DoEveryTime(Document_OnDocumentChanged);
			Cursor.OnCursorMoved.DoEveryTime(Cursor_OnCursorMoved);
			Selection.OnSelectionChanged.DoEveryTime(Selection_OnSelectionChanged);
			TextEditorPanel.Options.OnChange.DoEveryTime(Options_OnChange);
		}

		/// <see cref="TextEditorComponent.Destroy" />
		public override void Destroy()
		{
			TextEditorPanel.Options.OnChange.Remove(Options_OnChange);
			base.Destroy();
		}

		/// <see cref="TextEditorComponent.OnKeyDown" />
		public override bool OnKeyDown(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
		{
			if (Hotkey.IsPressed("GoToMatchingBrace"))
			{
				GoToMatchingBrace();
			}
			else
			{
				return false;
			}

			return true;
		}

		private void GoToMatchingBrace()
		{
			List<HighlightComponent.SelectionSpan> braces = braceHighlights?.Spans;

			// Needs the bracket and at least one partner; a lone unmatched bracket leaves the
			// hotkey doing nothing.
			if (braces == null || braces.Count < 2)
				return;

			int curLine = Cursor.Line;
			int curColumn = Cursor.Column;

			// The span starting within one column of the cursor counts as the current bracket, so
			// the cursor may sit just before or just after it.
			int sourceIndex = braces.FindIndex(x => x.StartLine == curLine && x.StartColumn >= curColumn - 1 &&
				x.StartColumn <= curColumn + 1);

			// Takes the span after the current one through MathHelper.Wrap; when no span matched,
			// -1 + 1 gives index 0, the first span.
			int index = MathHelper.Wrap(sourceIndex + 1, 0, braces.Count);

			HighlightComponent.SelectionSpan target = braces[index];
			// The cursor lands on the target's end column, just after that bracket.
			Cursor.Set(target.StartLine, target.EndColumn, eCursorMode.Line);
		}

		private void Document_OnDocumentChanged(Document _doc, int _startline, int _startcolumn,
			int _endline, int _endcolumn, string _text)
		{
			// Further edits add nothing while a refresh is queued, since the queued pass reads the
			// document as it is when it runs.
			if (isDeferredRefreshPending) return;

			WindowManager.OnPreProcess.DoOnce(_ => HighlightMatches());
			isDeferredRefreshPending = true;
		}

		private void Cursor_OnCursorMoved(TextEditorPanel doc, CursorMovedArgs args)
		{
			// Cursor moves only queue a refresh with brace highlighting on, and selection changes
			// only with selection highlighting on.
			if (!TextEditorPanel.Options.HighlightSymbolPairsMatches)
				return;

			WindowManager.OnPreProcess.DoOnce(_ => HighlightMatches());
		}

		private void Selection_OnSelectionChanged()
		{
			if (!TextEditorPanel.Options.HighlightSelectionMatches)
				return;

			WindowManager.OnPreProcess.DoOnce(_ => HighlightMatches());
		}

		private void HighlightMatches()
		{
			isDeferredRefreshPending = false;

			// With no HighlightComponent on the panel there is nothing to add groups to, so the
			// refresh stops.
			HighlightComponent highlightComponent = Panel.GetComponent<HighlightComponent>();

			if (highlightComponent == null)
				return;

			HighlightWordMatches(highlightComponent);
			HighlightBraceMatches(highlightComponent);
		}

		private void HighlightWordMatches(HighlightComponent highlightComponent)
		{
			if (!TextEditorPanel.Options.HighlightSelectionMatches)
				return;

			TextBuffer buf = Document.Lines;
			bool shouldMatchWords;
			string textToMatch;
			SelectionArea activeSelection;

			bool hasSelection = Selection.IsValid();

			if (hasSelection)
			{
				// A selection spanning several lines leaves textToMatch null, so it highlights
				// nothing.
				if (Selection.GetLineCount() == 1)
				{
					activeSelection = Selection.GetSelectionArea();
					textToMatch = Selection.GetSelectionText();
				}
				else
				{
					activeSelection = null;
					textToMatch = null;
				}

				// Selected text matches anywhere, even inside longer identifiers; only the word
				// under the cursor needs whole-word boundaries.
				shouldMatchWords = false;
			}
			else if (buf.GetWordAtPosition(Cursor.Line, Cursor.Character, true, out textToMatch, out _, out TmToken token))
			{
				// Words whose token scope starts with source, constant, keyword or punctuation are
				// not highlighted.
				if (token != null && (token.StartsWith("source") || token.StartsWith("constant") ||
					token.StartsWith("keyword") || token.StartsWith("punctuation")))
				{
					textToMatch = null;
				}

				shouldMatchWords = true;
				activeSelection = null;
			}
			else
			{
				textToMatch = null;
				shouldMatchWords = true;
				activeSelection = null;
			}

			List<HighlightComponent.SelectionSpan> highlights = null;

			if (!string.IsNullOrWhiteSpace(textToMatch))
			{
				highlights = new List<HighlightComponent.SelectionSpan>(4);
				for (int i = 0; i < buf.Count; i++)
				{
					TextBufferLine line = buf[i];
					// Each line is searched with invariant-culture IndexOf, resuming at the end of
					// the previous hit, so overlapping hits are not found: "aa" in "aaa" matches
					// only at index 0.
					int end = line.Text.IndexOf(textToMatch, StringComparison.InvariantCulture);
					while (end != -1)
					{
						// The hit covers [start, end). Hits with start or end inside the
						// single-line selection are skipped, which drops the selected occurrence
						// itself.
						int start = end;
						end += textToMatch.Length;

						// direct check to ensure both ends are not identifier characters
						if (!shouldMatchWords || ((end >= line.Text.Length || !IsIdentChar(line.Text[end])) &&
							(start <= 0 || !IsIdentChar(line.Text[start - 1]))))
						{
							//do not highlight when the current selection intersects with the start or end index

							if (activeSelection == null ||
							    activeSelection.Start.Line != i ||
							    (activeSelection.Start.Column > start || activeSelection.End.Column <= start) &&
							    (activeSelection.Start.Column >= end  || activeSelection.End.Column <= end))
							{
								// ensure not to highlight highlighted spans
								if (highlights.FindIndex(x => x.StartLine == i && (x.StartColumn <= start && x.EndColumn > start ||
									x.StartColumn < end && x.EndColumn > end)) == -1)
								{
									highlights.Add(new HighlightComponent.SelectionSpan(i, start, end));
								}
							}
						}

						end = line.Text.IndexOf(textToMatch, end, StringComparison.InvariantCulture);
					}
				}
			}

			// skip highlighting if the selection has the same highlight slot
			if (!hasSelection && highlights is { Count: <= 1 })
				highlights = null;

			// The old group is discarded first, so an empty result also clears previous
			// highlights.
			occurrenceHighlights?.Discard();

			// Ours was just discarded, so an Occurrences group still present was not made by this
			// refresh; in that case no new group is added.
			if (highlights == null || highlights.Count == 0 || highlightComponent.HasGroupType(HighlightComponent.Group.OccurrencesTypeName))
			{
				occurrenceHighlights = null;
				return;
			}

			occurrenceHighlights = highlightComponent.NewGroup(HighlightComponent.Group.OccurrencesTypeName);
			occurrenceHighlights.Spans.AddRange(highlights);
		}

		private void HighlightBraceMatches(HighlightComponent highlightComponent)
		{
			if (!TextEditorPanel.Options.HighlightSymbolPairsMatches)
				return;

			braceHighlights?.Discard();

			TextBuffer buf = Document.Lines;

			int curLine = Cursor.Line;
			// Index just before the cursor; the loop checks it and then the character at the
			// cursor, so with the cursor at character 4 indexes 3 and 4 are tried.
			int curChar = Cursor.Character - 1;

			// The group is created even when neither character is a bracket, leaving an empty
			// group that draws nothing.
			braceHighlights = highlightComponent.NewGroup("Braces");

			// find matching braces before and after, don't use skip-ahead; if they are mismatched,
			// they'll take a long time...
			for (int n = 0; n < 2; n++, curChar++)
			{
				TextBufferLine currentLine = buf[curLine];

				// Out-of-range indexes, such as -1 at the start of a line, become '\0', which is
				// in neither table.
				char currentChar = curChar >= 0 && curChar < currentLine.Length
					? currentLine.Text[curChar]
					: '\0';

				char match;
				int delta;
				if (autoInsertLhs.TryGetValue(currentChar, out match))
				{
					// An opening bracket searches forward (+1) for its closer, and a closing
					// bracket searches back (-1).
					delta = +1;
				}
				else if (autoInsertRhs.TryGetValue(currentChar, out match))
				{
					delta = -1;
				}
				else
				{
					continue; // goto next character
				}

				braceHighlights.Spans.Add(new HighlightComponent.SelectionSpan(curLine, currentLine.Visual.CharacterIndexToColumn(curChar),
					currentLine.Visual.CharacterIndexToColumn(curChar + 1)));

				int matchLine = curLine;
				int matchChar = curChar;

				// The search starts on the bracket itself and reports -1 for both when no partner
				// balances it.
				GetLineCharacterOfNextBrace(currentChar, match, delta, ref matchLine, ref matchChar);

				if (matchLine != -1 && matchChar != -1)
				{
					braceHighlights.Spans.Add(new HighlightComponent.SelectionSpan(matchLine, buf[matchLine].Visual.CharacterIndexToColumn(matchChar),
						buf[matchLine].Visual.CharacterIndexToColumn(matchChar + 1)));
				}
			}
		}

		/// <summary>
		/// Walks from (lineIdx, chIdx) in steps of delta. closeCh receives the starting bracket and
		/// counts +1, while openCh is its partner and counts -1. It stops where the count returns
		/// to zero, e.g. in "f(a(b))" from index 1 forward the count goes 1, 2, 1, 0 and ends at
		/// index 6.
		/// </summary>
		private void GetLineCharacterOfNextBrace(char closeCh, char openCh, int delta,
			ref int lineIdx, ref int chIdx)
		{
			int openBrackets = 0;

			TextBuffer lines = Document.Lines;
			bool inString = false;

			for (int i = lineIdx;
				 delta > 0 ? i < lines.Count : i >= 0;
				 i += delta)
			{
				TextBufferLine line = lines[i];
				string lineText = line.Text;
				TmTokenLine lineTokens = line.FullTokens;

				// Empty lines are skipped, and chIdx is reset for the next line.
				if (lineText.Length == 0)
				{
					// goto next line
					chIdx = delta > 0 ? 0 : lines[Math.Max(0, i - 1)].Length - 1;
					continue;
				}

				TmToken firstCommentOnLine = lineTokens?.FirstOfType("comment");

				int cmtIndex = firstCommentOnLine != null
					? firstCommentOnLine.StartIndex
					: lineText.Length;

				// A starting bracket beyond the first comment token ends the search with -1/-1.
				if (i == lineIdx && chIdx > cmtIndex) // ignore brackets inside comments
					break;

				// Only characters before the first comment token are scanned; going backward on
				// later lines the start is capped at cmtIndex - 1.
				for (int n = delta < 0 && i != lineIdx ? Math.Min(chIdx, cmtIndex - 1) : chIdx; n >= 0 && n < cmtIndex; n += delta)
				{
					char ch = lineText[n];

					// A double quote toggles string state, and brackets inside strings are not
					// counted. The flag carries over from line to line.
					if (ch == '"')
					{
						// technically the string tokenizer should handle this, but we'll keep this for sanity
						inString = !inString;
					}

					if (inString)
						continue;

					if (ch == openCh)
					{
						openBrackets -= 1;
					}
					else if (ch == closeCh)
					{
						openBrackets += 1;
					}

					if (openBrackets == 0)
					{
						lineIdx = i;
						chIdx = n;
						return;
					}
				}

				// The next line starts at index 0 going forward, or at the last index of the line
				// above going backward.
				chIdx = delta > 0 ? 0 : lines[Math.Max(0, i - 1)].Length - 1;
			}

			lineIdx = -1;
			chIdx = -1;
		}

		private static bool IsIdentChar(char ch)
		{
			// Only ASCII letters, digits and underscore count, so a hit next to a non-ASCII letter
			// still meets the word-boundary check.
			return Char.IsAsciiLetterOrDigit(ch) || ch == '_';
		}

		private void Options_OnChange(List<string> changed)
		{
			// Only the two highlight option keys trigger a rebuild. Both groups are dropped first,
			// so a switched-off option stays cleared, because its method returns before creating a
			// group.
			if (changed.Any(x => x == "cloud.Code Editor 2.HighlightSelectionMatches" ||
				x == "cloud.Code Editor 2.HighlightSymbolPairsMatches"))
			{
				occurrenceHighlights?.Discard();
				occurrenceHighlights = null;
				braceHighlights?.Discard();
				braceHighlights = null;
				HighlightMatches();
			}
		}
	}
}

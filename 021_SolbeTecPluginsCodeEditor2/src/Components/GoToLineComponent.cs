/*
 * Handles the go-to-line hotkey by building a dialog from the "TextEditor_GotoLineDialog" layout.
 * The dialog's numeric box is pre-filled with the cursor's 1-based line, and the cursor moves when
 * the user confirms. The dialog is kept in a field, so a second request closes the first dialog
 * before building a new one. Enter and the OK button share one local routine, while Escape and
 * Cancel only close the dialog.
 */
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Graphics;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2.Components
{
	/// <summary>
	/// Allows going to a specific line in the document
	/// </summary>
	public sealed class GoToLineComponent : TextEditorComponent
	{
		/// <summary>
		/// Set while a dialog is open, and cleared either by the closes here or by the OnDestroyed
		/// handler.
		/// </summary>
		private Window dialog; // not owned by us

		/// <see cref="TextEditorComponent.Priority" />
		public override int Priority => -99;

		/// <summary>Creates a new <see cref="GoToLineComponent" />.</summary>
		/// <param name="panel">The panel this component is attached to.</param>
		public GoToLineComponent(TextEditorPanel panel) : base(panel) { }

		/// <see cref="TextEditorComponent.OnKeyDown" />
		public override bool OnKeyDown(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
		{
			// Returns true only when the dialog was shown, and false for any other key, leaving it
			// unhandled.
			if (Hotkey.IsPressed("GoToLine"))
			{
				ShowDialog();
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Show the GoToLine dialog
		/// </summary>
		public void ShowDialog()
		{
			// Only one dialog is kept, so a still-open one is closed before the layout is built
			// again.
			if (dialog != null)
			{
				dialog.Close(eWindowCloseReason.UNKNOWN);
				dialog = null;
			}

			System.Collections.Generic.List<IGadget> gadgetList = LayoutManager.CreateLayout("TextEditor_GotoLineDialog");

			// The layout's first gadget is taken as the window, and the named lookups below search
			// inside it.
			dialog = gadgetList[0] as Window;

			Button okButton = dialog.FindGadget<Button>("button_ok");

			Button cancelButton = dialog.FindGadget<Button>("button_cancel");

			NumericTextBox textbox = dialog.FindGadget<NumericTextBox>("gotoline_textbox");

			Label label = dialog.FindGadget<Label>("gotoline_label");
			// The label gets the valid range, so a 250-line document passes "1" and "250".
			label.LocalisationArguments = new string[] { "1", Document.Lines.Count.ToString() };

			dialog.OnDestroyed.DoEveryTime(_g =>
			{
				// The comparison keeps a late destroy of an older dialog from clearing the
				// reference to a newer one.
				if (_g == dialog)
				{
					dialog = null;
				}
			});

			cancelButton.OnButtonClick.DoEveryTime(() => dialog.Close(eWindowCloseReason.UNKNOWN));

			void GoToLine()
			{
				int gotoLineNum = (int) textbox.Value;
				// The box holds a 1-based number while cursor lines are 0-based, so entering 10
				// moves to line index 9, column 0.
				Cursor.Set(gotoLineNum - 1, 0, eCursorMode.Line);
				dialog.Close(eWindowCloseReason.UNKNOWN);
				IDE.WindowManager.SetFocus(Panel);
			}

			okButton.OnButtonClick.DoEveryTime(GoToLine);

			textbox.TextBox.OnKeyDown.DoEveryTime((Key _key, Scancode _, KeyModifiers _, bool _) =>
			{
				switch (_key)
				{
					case Key.Enter:
						GoToLine();
						break;
					case Key.Escape:
						dialog.Close(eWindowCloseReason.UNKNOWN);
						break;
				}

				// Returns false even after Enter or Escape, so the key is not reported as handled.
				return false;
			});

			int currentLine = Cursor.Line;
			textbox.Text = (currentLine + 1).ToString();
			textbox.AlwaysSelectOnFocus = true;

			Panel.Window.AddGadget(dialog);
			IDE.WindowManager.SetFocus(textbox.TextBox);
		}
	}
}

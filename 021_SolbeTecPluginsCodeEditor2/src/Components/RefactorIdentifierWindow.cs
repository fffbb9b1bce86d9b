/*
 * Modal dialog that renames the identifier under the cursor through the document's language server
 * client. Show reads the word at the cursor, opens the window with that name filled in and
 * selected, and gives focus to its text box. Apply sends an asynchronous rename request. If the
 * request throws or returns null, it completes the progress bar and leaves the window open.
 * Otherwise, on the next post-layout pass, it applies the edit, renames any project resource with
 * the old name, closes the window and refocuses its parent. Escape cancels.
 */
using Core.CoreOS.Input;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.Components;

public sealed class RefactorIdentifierWindow : Window
{
	private readonly TextEditorPanel textEditorPanel;

	private readonly string oldIdentifier;
	
	
	/// <summary>
	/// These look up gadgets by name on every access, so they only work after the layout has been
	/// added and created in the constructor.
	/// </summary>
	private Label LabelOldIdentifier => FindGadget<Label>("LabelOldIdentifier");
	private TextBox TextBoxNewIdentifier => FindGadget<TextBox>("TextBoxNewIdentifier");
	private Button ButtonApply => FindGadget<Button>("ButtonApply");
	private Button ButtonCancel => FindGadget<Button>("ButtonCancel");

	public RefactorIdentifierWindow(TextEditorPanel textEditorPanel, string oldIdentifier)
	{
		this.textEditorPanel = textEditorPanel ?? throw new ArgumentNullException(nameof(textEditorPanel));
		this.oldIdentifier = oldIdentifier ?? throw new ArgumentNullException(nameof(oldIdentifier));
		
		LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("RefactorDialog"));
		LayoutCreated();
		LocaliseTitle = "Feather_RefactorDialog_Title";

		// nameof yields "ButtonApply", the same name used in the FindGadget lookup, which ties the
		// accept action to the Apply gadget.
		AcceptButtonID = nameof(ButtonApply);
		
		WindowFlags = eWindowFlags.CloseButton |
		              eWindowFlags.Centered |
		              eWindowFlags.ModalWindow;

		Width = GUIMeasurement.DpiPixels(360);
		Height = GUIMeasurement.DpiPixels(150);

		LabelOldIdentifier.Caption = Language.GetString("Feather_RefactorDialog_Content1", oldIdentifier);
		
        ButtonApply.OnButtonClick.DoEveryTime(ButtonApply_OnClick);
		ButtonCancel.OnButtonClick.DoEveryTime(ButtonCancel_OnClick);
		
		// The handler is registered on both the text box and the window, so Escape cancels
		// wherever the key lands.
		this.TextBoxNewIdentifier.OnKeyDown.DoEveryTime(OnKeyDownCallback);
		this.OnKeyDown.DoEveryTime(OnKeyDownCallback);
		
		TextBoxNewIdentifier.Text = oldIdentifier;
		TextBoxNewIdentifier.SelectAll();
	}

	/// <summary>
	/// The symbol is located by the editor's current cursor position, not by the stored old name;
	/// the progress bar shows 0.1 before the request and 0.5 once the edit is about to apply.
	/// </summary>
	private async void ButtonApply_OnClick()
	{
		IDE.WindowManager.UpdateProgressBar("LSP_Progress", 0.1f, true, "Refactoring...");
		
		string newIdentifier = this.TextBoxNewIdentifier.Text;
		LspClient client = textEditorPanel.Document.Client;
		WorkspaceEdit wsEdit;

		try
		{
			wsEdit = await client.AsyncRequestRenameIdentifier(textEditorPanel.Document.SourceFile, textEditorPanel.Cursor.Line, textEditorPanel.Cursor.Character, newIdentifier);
		}
		catch (Exception ex)
		{
			// On failure the error is logged to the console and the window stays open so the name
			// can be changed and tried again.
			StudioConsole.WriteLine(eOutputStream.Error, "Error applying refactor - " + ex.Message);
			
			IDE.WindowManager.CompleteProgressBar("LSP_Progress", false);
			return;
		}

		if (wsEdit == null)
		{
			IDE.WindowManager.CompleteProgressBar("LSP_Progress", false);
			return;
		}

		// Method depends on creation of files / folders during openGML, and so we must do this on the next frame
		SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() =>
		{
			IDE.WindowManager.UpdateProgressBar("LSP_Progress", 0.5f, true, "Refactoring...");
			
			client.ApplyWorkspaceEdit(wsEdit);
			
			// A project resource whose name matches the old identifier is renamed as well, so it
			// matches the new name.
			if (ProjectInfo.Current.FindResourceByName(oldIdentifier, null) is { } definition)
				definition.name = newIdentifier;

			IDE.WindowManager.CompleteProgressBar("LSP_Progress", false);
			
			Close(eWindowCloseReason.UserAction);
			IDE.WindowManager.SetFocus(parent);
		});
	}

	private void ButtonCancel_OnClick()
	{
		Close(eWindowCloseReason.UserAction);
		IDE.WindowManager.SetFocus(parent);
	}

	/// <summary>
	/// Returns true only for Escape after cancelling; every other key returns false.
	/// </summary>
	private bool OnKeyDownCallback(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
	{
		if (key == Key.Escape)
		{
			ButtonCancel_OnClick();
			return true;
		}
		return false;
	}
	
	
	/// <summary>
	/// Attempts to show a RefactorIdentifierWindow at the given document's cursor position.
	/// </summary>
	/// <param name="textEditorPanel">TextEditorPanel to display, fetch an identifier, and rebind scope.</param>
	public static void Show(TextEditorPanel textEditorPanel)
	{
		// Show opens nothing when there is no word at the cursor or the word is blank.
		if (!textEditorPanel.Document.Lines.GetWordAtPosition(
			    textEditorPanel.Cursor.Line,
			    textEditorPanel.Cursor.Character,
			    true,
			    out string? oldName,
			    out _,
			    out _))
			return;

		if (string.IsNullOrWhiteSpace(oldName))
			return;

		var refactorWindow = new RefactorIdentifierWindow(textEditorPanel, oldName);
        
		IDE.WindowManager.AddWindow(refactorWindow);
		IDE.WindowManager.SetFocus(refactorWindow);
		// Focus moves to the window first, then to the text box, so typing replaces the selected
		// old name.
		IDE.WindowManager.SetFocus(refactorWindow.TextBoxNewIdentifier);
	}
}

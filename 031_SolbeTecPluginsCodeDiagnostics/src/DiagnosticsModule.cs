/*
 * Hosts an IDE window that lists document diagnostics with message-text, severity and sort
 * controls, and keeps it in step with the language manager's published diagnostics. Initialise
 * registers commands and shortcuts, restores a saved layout when one is passed in, and otherwise
 * defers creating the window until after layout. CreateWindow builds the window once and stores
 * its gadgets in static fields that every other method reads. It also subscribes RefreshUi to
 * OnPublishDiagnostics. Destroying the window unsubscribes and nulls those fields, so a null
 * window means none exists and the next CreateWindow starts fresh.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.Resources;
using static SolbeTec.User.UserPrefs;
using static SolbeTec.Plugins.CodeEditor2.LanguageManager;
using Log = SolbeTec.Core.Utils.Log;

namespace SolbeTec.Plugins.CodeDiagnostics;

[Module("Diagnostics", "Displays Diagnostics associated with Documents")]
public sealed class DiagnosticsModule : IProvideIDE, IDisposable, IShortcutContext
{
	/// <summary>
	/// Null whenever no diagnostics window exists; CreateWindow, LoadLayout and Close all branch on
	/// that.
	/// </summary>
	private static Window window;
	private static DiagnosticsListBox diagnosticsListBox;
	private static TextBox textBoxMessageFilter;
	private static Button buttonMessageFilterCancel;
	private static ToggleButton buttonErrorsFilter;
	private static ToggleButton buttonWarningsFilter;
	private static ToggleButton buttonSuggestionsFilter;
	private static ToggleButton buttonSortByCode;
	private static ToggleButton buttonSortByMessage;
	private static ToggleButton buttonSortByResource;
	/// <summary>
	/// Null when the intellisense feature is off or after Close; CreateWindow re-adds them when it
	/// is null.
	/// </summary>
	private Shortcut[] m_shortcuts;
	
	public ModulePackage Package { get; private set; }

	public static DiagnosticsModule Instance { get; private set; }
	
	public void Initialise(ModulePackage package)
	{
		// With code editor 2 disabled the module deactivates itself before registering any command
		// or shortcut.
		if (!IDE.IsCodeEditor2Enabled)
		{
			PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
			return;
		}

		// Only the first instance becomes Instance; a later one only forwards its layout XML to
		// it, so commands and shortcuts are registered once.
		if (Instance != null)
		{
			if (package.Params != null && package.Params.Length > 0 && package.Params[0] is XmlNode node)
				Instance.LoadLayout(node, package);

			return;
		}
		
		Instance = this;
		Package = package;

		UiDispatcher_Local.Initialize();
		
		Command.add(() => CreateWindow(true), "show_diagnostics", "", "Shows Diagnostics");
		Command.add(() => Close(), "close_diagnostics", "", "Close Diagnostics");

		KeyboardShortcutManager.RegisterShortcut(new GlobalShortcut("Show Diagnostics", () => Command.execute("show_diagnostics")));

		m_shortcuts = AddShortcuts();

		// Loading a layout here can already create the window undocked, in which case the deferred
		// creation below is skipped.
		if (package.Params != null && package.Params.Length > 0 && package.Params[0] is XmlNode xmlNode)
			LoadLayout(xmlNode, package);

		if (window == null)
		{
			// By default, we want to create the Diagnostics window after all modules have been created.
			// Modules may subscribe to ResourceEditorManager.OnProjectOpened in their Initialise methods.
			// Creating the Window earlier than this would mean their fields wouldn't initialize properly.
			// OnPostLayout makes sure OnProjectOpened will get called again before the window is created.
			// We can't just call ResourceEditorManager.ProjectOpen ourselves, because OnProjectOpened has to be
			// subscribed to before the module calls it in order to initialise correctly.
			WindowManager.OnPostLayout.DoOnce(() => CreateWindow(true));
		}
	}

	public void Close()
	{
		RemoveShortcuts(m_shortcuts);
		m_shortcuts = null;
		window?.Close(eWindowCloseReason.Code);
	}

	private void SetSortBy(DiagnosticSortBy sortBy)
	{
		// Each ascending/descending pair maps to its column's button; an unlisted value leaves no
		// button pressed.
		ToggleButton targetButton = sortBy switch
		{
			DiagnosticSortBy.Code or DiagnosticSortBy.CodeDescending => buttonSortByCode,
			DiagnosticSortBy.Message or DiagnosticSortBy.MessageDescending => buttonSortByMessage,
			DiagnosticSortBy.Resource or DiagnosticSortBy.ResourceDescending => buttonSortByResource,
			_ => null
		};

		SetSortByButton(buttonSortByCode, targetButton, sortBy);
		SetSortByButton(buttonSortByMessage, targetButton, sortBy);
		SetSortByButton(buttonSortByResource, targetButton, sortBy);

		diagnosticsListBox.SortByMethod = sortBy;
	}

	/// <summary>
	/// For example, CodeDescending presses the code button with ArrowDown, while the message and
	/// resource buttons are unpressed with ArrowUp.
	/// </summary>
	private void SetSortByButton(ToggleButton button, ToggleButton targetButton, DiagnosticSortBy sortBy)
	{
		bool pressed;
		if (button == targetButton)
		{
			button.Pressed = true;
			pressed = sortBy is DiagnosticSortBy.CodeDescending or DiagnosticSortBy.MessageDescending or DiagnosticSortBy.ResourceDescending;
		}
		else
		{
			button.Pressed = false;
			pressed = false;
		}
		button.Icon = pressed ? "ArrowDown.png" : "ArrowUp.png";
	}

	private void CreateWindow(bool dock)
	{
		// A repeat call only brings the existing window forward, through its dock tab if docked or
		// by focus if floating.
		if (window != null)
		{
			if (window.Docked)
				Package.WindowManager.ActivateDockedWindow(window);
			else
				Package.WindowManager.SetFocus(window, true, false, false);

			return;
		}

		window = (Window)Package.WindowManager.CreateLayout("DiagnosticsWindow")[0];
		m_shortcuts ??= AddShortcuts();
		// Clearing every gadget field on destroy makes RefreshUi and the select/copy commands do
		// nothing until a new window is built.
		window.OnDestroyed.DoEveryTime(_ =>
		{
			OnPublishDiagnostics.Remove(LanguageManager_OnPublishDiagnostics);

			window = null;
			diagnosticsListBox = null;
			textBoxMessageFilter = null;
			buttonMessageFilterCancel = null;
			buttonErrorsFilter = null;
			buttonWarningsFilter = null;
			buttonSuggestionsFilter = null;
			buttonSortByCode = null;
			buttonSortByMessage = null;
			buttonSortByResource = null;
		});

		Grid headerGrid = window.FindGadget<Grid>("HeaderGrid");
		ScrollPanel panelErrors = window.FindGadget<ScrollPanel>("ErrorsPanel");

		diagnosticsListBox = new DiagnosticsListBox(headerGrid, panelErrors) {StyleName = "feather_lint_messages"};
		panelErrors.AddChildGadget(diagnosticsListBox);

		textBoxMessageFilter = window.FindGadget<TextBox>("TextBoxMessageFilter");
		// The filter is applied when input completes, not on each keystroke.
		textBoxMessageFilter.OnInputComplete.DoEveryTime(query => diagnosticsListBox.FilterText = query);

		buttonMessageFilterCancel = window.FindGadget<Button>("ButtonCancelTextFilter");
		buttonMessageFilterCancel.OnButtonClick.DoEveryTime(() =>
		{
			textBoxMessageFilter.Text = string.Empty;
			diagnosticsListBox.FilterText = string.Empty;
		});

		buttonErrorsFilter = window.FindGadget<ToggleButton>("ButtonErrorsFilter");
		// The list box flag is set to the negation of the button's Pressed state as read inside
		// the click handler.
		buttonErrorsFilter.OnButtonClick.DoEveryTime(() => diagnosticsListBox.FilterErrors = !buttonErrorsFilter.Pressed);

		buttonWarningsFilter = window.FindGadget<ToggleButton>("ButtonWarningsFilter");
		buttonWarningsFilter.OnButtonClick.DoEveryTime(() => diagnosticsListBox.FilterWarns = !buttonWarningsFilter.Pressed);

		buttonSuggestionsFilter = window.FindGadget<ToggleButton>("ButtonSuggestionsFilter");
		buttonSuggestionsFilter.OnButtonClick.DoEveryTime(() => diagnosticsListBox.FilterSuggestions = !buttonSuggestionsFilter.Pressed);

		buttonErrorsFilter.Label = "0 Errors";
		buttonWarningsFilter.Label = "0 Warnings";
		buttonSuggestionsFilter.Label = "0 Suggestions";

		buttonSortByCode = window.FindGadget<ToggleButton>("ButtonSortByCode");
		// Clicking toggles direction only when this column is already descending; from any other
		// sort, such as Resource, the first click gives CodeDescending.
		buttonSortByCode.OnButtonClick.DoEveryTime(() => SetSortBy(diagnosticsListBox.SortByMethod == DiagnosticSortBy.CodeDescending ? DiagnosticSortBy.Code : DiagnosticSortBy.CodeDescending));

		buttonSortByMessage = window.FindGadget<ToggleButton>("ButtonSortByMessage");
		buttonSortByMessage.OnButtonClick.DoEveryTime(() => SetSortBy(diagnosticsListBox.SortByMethod == DiagnosticSortBy.MessageDescending ? DiagnosticSortBy.Message : DiagnosticSortBy.MessageDescending));

		buttonSortByResource = window.FindGadget<ToggleButton>("ButtonSortByResource");
		buttonSortByResource.OnButtonClick.DoEveryTime(() => SetSortBy(diagnosticsListBox.SortByMethod == DiagnosticSortBy.ResourceDescending ? DiagnosticSortBy.Resource : DiagnosticSortBy.ResourceDescending));

		Package.WindowManager.AddWindow(window);
		// This runs after all three sort buttons are assigned, because SetSortBy updates every one
		// of them.
		SetSortBy(DiagnosticSortBy.Resource);

		if (dock)
		{
			// An existing Diagnostics tab in the bottom dock is reused and renamed to the
			// localised title; otherwise a new tab is created.
			var dg = Package.WindowManager.GetDock(eDockContainerType.BottomDockContainer, -1);
			int page = dg.FindDockTab("Diagnostics");
			
			if (page == -1)
				page = dg.CreateTab(window.LocaliseTitle, "Diagnostics");
			else
				dg.RenameDockTab(page, window.LocaliseTitle);
			
			dg.DockGadget(window, page, !ProjectLayout.RestoringDesktops);
		}

		// SaveLayout is registered here, so a saved layout later reaches Initialise as the first
		// package parameter.
		ProjectLayout.RegisterForSave(window, Instance, SaveLayout, "diagnostics_initialized");
		OnPublishDiagnostics.DoEveryTime(LanguageManager_OnPublishDiagnostics);

		RefreshUi();
	}

	private void LanguageManager_OnPublishDiagnostics(string file, IReadOnlyList<DocumentDiagnostic> diagnostics)
	{
		RefreshUi();
	}

	/// <summary>
	/// Returns null rather than an empty array when intellisense is disabled; RemoveShortcuts
	/// accepts null.
	/// </summary>
	private Shortcut[] AddShortcuts()
	{
		var shortcuts = new List<Shortcut>();
		if (!IDE.IsFeatureEnabled("intellisense", false))
			return null;

		shortcuts.Add(AddShortcut("Copy", CopySelectedMessagesToClipboard));
		shortcuts.Add(AddShortcut("Select All", SelectAllMessages));

		// AddShortcut returns null on failure, so failed entries are dropped.
		shortcuts.RemoveAll(shortcut => shortcut == null);
		return shortcuts.ToArray();
	}

	private void RemoveShortcuts(Shortcut[] shortcuts)
	{
		if (shortcuts == null)
			return;

		foreach (Shortcut s in shortcuts)
		{
			// A failed unregister is logged and the loop continues with the remaining shortcuts.
			if (!KeyboardShortcutManager.UnregisterShortcut(s))
				Log.WriteLine(eLog.Error, $"Error removing shortcut from {nameof(DiagnosticsModule)}");
		}
	}

	[PluginFunction("feather_lint_message_select_all", "", "Selects all Lint Messages", "command")]
	public void SelectAllMessages()
	{
		// Does nothing while no window exists.
		diagnosticsListBox?.SelectAll();
	}

	[PluginFunction("feather_lint_message_copy", "", "Copy all selected Lint Messages", "command")]
	public void CopySelectedMessagesToClipboard()
	{
		diagnosticsListBox?.CopySelectedMessagesToClipboard();
	}

	[PluginFunction("feather_lint_messages_close", "close_project_layout", "Close the lint messages window", "function")]
	public void OnCloseProject()
	{
		Close();
	}
	
	public void RefreshUi()
	{
		// The field is copied to a local so the deferred update below still targets this list box
		// even if the window is destroyed and the field nulled first; the Destroyed check then
		// skips the work.
		var localPinnedListBox = diagnosticsListBox;
		if (localPinnedListBox == null)
			return;

		// With no current project the list is cleared and the count labels keep their last values.
		if (ProjectInfo.Current == null)
		{
			localPinnedListBox.Clear();
			return;
		}

		localPinnedListBox.Refresh(false);

		// Layout and label updates are queued through the dispatcher rather than done immediately.
		UiDispatcher_Local.Invoke(() =>
		{
			if (localPinnedListBox.Destroyed)
				return;
			
			localPinnedListBox.DirtyLayout();
			
			// N0 adds group separators, e.g. an ErrorCount of 1234 shows as "1,234 Errors" under
			// an English culture.
			buttonErrorsFilter.Label = $"{localPinnedListBox.ErrorCount:N0} Errors";
			buttonWarningsFilter.Label = $"{localPinnedListBox.WarnCount:N0} Warnings";
			buttonSuggestionsFilter.Label = $"{localPinnedListBox.SuggestionCount:N0} Suggestions";
		});
	}

	private void SaveLayout(XmlDocument xmlDoc, XmlElement parentNode)
	{
		new WindowInfo(window, "Window").SaveLayout(xmlDoc, parentNode);
	}

	/// <summary>
	/// Called with the window either absent or present; it creates one undocked only when none
	/// exists.
	/// </summary>
	private void LoadLayout(XmlNode xmlNode, ModulePackage package)
	{
		WindowInfo info = new("Window");
		// A node that WindowInfo cannot parse leaves everything unchanged.
		if (info.LoadLayout(xmlNode) == null)
			return;
		
		if (window == null)
			CreateWindow(false);

		if (window != null)
		{
			package.RestoreDockState(window);
			
			window.Left = info.left;
			window.Top = info.top;
			window.Width = info.width;
			window.Height = info.height;
		}
	}
	
	public void Dispose()
	{
	}
	
	/// <summary>
	/// A null action is logged and returns null, which AddShortcuts then filters out.
	/// </summary>
	private Shortcut AddShortcut(string hotkeyName, Action action)
    {
        if (action == null)
        {
            Log.WriteLine(eLog.Error, $"Error registering shortcut '{hotkeyName}' in {nameof(DiagnosticsModule)} - Action is required");
            return null;
        }

        var shortcut = new ModuleShortcut(hotkeyName, action, this);
        KeyboardShortcutManager.RegisterShortcut(shortcut);
        return shortcut;
    }
}

/*
 * Holds the code editor's user preferences as attributed properties and keeps them in step with
 * the shared PreferencesManager. LoadFromPreferences obtains an instance from the manager and
 * subscribes it to the manager's change event. When a changed key falls under this class's
 * preference prefix, Refresh copies every setting from a freshly fetched instance into the
 * subscribed one, and the change list is then passed on through OnChange. Save pushes this
 * instance's values back into the manager inside an update bracket and writes them to the user
 * directory. Setting TabSize also writes a global font manager value, so the tab width follows
 * whichever instance was assigned last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Gadgets;
using static SolbeTec.ConfirmDialog;

namespace SolbeTec.Plugins.CodeEditor2
{
	/// <summary>
	/// Each setting appears in three places: a Prefs or HiddenPref property, an initial value in
	/// the parameterless constructor, and an assignment in Refresh. A setting left out of Refresh
	/// keeps its old value on subscribed instances after the stored preference changes.
	/// </summary>
	public class CodeEditorSettings
	{
		/// <summary>
		/// Re-raised from PreferencesManager_OnChange after Refresh has run, so listeners read
		/// values that are already updated. It receives the manager's full change list, which may
		/// also hold keys outside this namespace.
		/// </summary>
		public WeakEventStruct<PreferencesManager.PreferenceChangeEvent> OnChange = new WeakEventStruct<PreferencesManager.PreferenceChangeEvent>();

		/// <summary>
		/// Prefix for every preference key in this class; PreferencesManager_OnChange matches
		/// changed keys against it with StartsWith.
		/// </summary>
		public const string PreferenceNamespace = "cloud.Code Editor 2";
		/// <summary>
		/// Built from the same prefix, so a change to this key also passes the namespace test and
		/// triggers a Refresh, although no property here maps to it.
		/// </summary>
		public const string DefaultCloseChoice = PreferenceNamespace+".DefaultCloseChoice";

		/// <summary>
		/// Supplies the initial value for each setting; the label properties are left at false.
		/// </summary>
		public CodeEditorSettings()
		{
			DefaultDeleteDocumentBehavior = eStandardConfirmPreference.NeverAskCancel;
			OpenAssetInInspector = true;
			DebuggerMakesDocumentsReadOnly = true;
			NavigationOrientation = eCodeEditorSnappableWidgetOrientation.Top;
			TabType = eTabType.Space;
			DetectTabType = true;
			IndentMode = eIndentMode.Full;
			// Goes through the TabSize setter, so building an instance with this constructor also
			// sets the global font tab size to 4.
			TabSize = 4;
			ShowWhitespace = false;
			ShowLineNumbers = true;
			ShowIndentGuide = true;
			MultiDocumentMode = true;
			AutoInsertBraces = true;
			AllowOverwriteMode = true;
			AllowOverscroll = false;
			// 200 entries; the attribute text states that a negative value means no limit.
			UndoStackSize = 200;
			HighlightSelectionMatches = true;
			HighlightSymbolPairsMatches = true;
			AutoFillJsDoc = false;
			AutoExtendMultilineComments = true;
			ShowRainbowBrackets = true;
			HighlightCursorLine = true;
			AllowSelectionDragAndDrop = true;
			AutoTrimLeadingWhitespaceOnBackspace = true;
			AutoInsertWhitespaceOnLineJoin = true;
			UseStrictSelectionCommenting = true;
			EnableEagerCodeCompletionInvocationOnWhitespace = true;
			EnableEagerCodeCompletionInvocationOnBrace = true;
			EnableEagerParameterTooltipWhenTextCursorInArguments = false;
			VerticalScrollBarMode = eScrollBarMode.MediumMap;
			VerticalScrollBarShowPreviewTooltip = true;
			VerticalScrollBarShowDiagnostics = false;
			StickyHeaderForDocuments = true;
			StickyHeaderForStatements = false;
			PrecedingPadLines = 1;
			FollowingPadLines = 4;
			ZoomFactor = 1.0f;
			// The editor starts disabled; its attribute marks it as requiring a restart and ties
			// it to the code-editor feature flag.
			Enabled = false;
		}

		/// <summary>
		/// Leaves every property at its type default until PreferencesManager.InitClass fills it
		/// from the given namespace path. This constructor does not subscribe to changes.
		/// </summary>
		public CodeEditorSettings(string _namespacePath)
		{
			PreferencesManager.InitClass(this, _namespacePath);
		}

		/// <summary>
		/// Pushes this instance's current values into the manager and then persists them. It does
		/// not call Refresh, so subscribed instances update only through the change event.
		/// </summary>
		public void Save()
		{
			// Set is placed between the paired UpdateBegin and UpdateEnd calls, and the file save
			// comes only after UpdateEnd.
			PreferencesManager.UpdateBegin();
			PreferencesManager.Set(this);
			PreferencesManager.UpdateEnd();
			// The path is the literal token ${user_directory}, left for the manager to resolve.
			PreferencesManager.Save("${user_directory}", true);
		}

		/// <summary>
		/// Subscribed only by LoadFromPreferences. Example: a change list of ["cloud.Code Editor
		/// 2.TabSize"] matches the prefix, so the instance refreshes and forwards the list. A list
		/// holding only keys from another namespace is ignored, and OnChange is not raised.
		/// </summary>
		private void PreferencesManager_OnChange(List<string> changed)
		{
			// Any single matching key is enough; an empty list fails Any and nothing happens.
			if (changed.Any(str => str.StartsWith(PreferenceNamespace)))
			{
				// Refresh runs before the forward so that OnChange subscribers never observe stale
				// values.
				Refresh();
				OnChange.Throw(changed);
			}
		}

		/// <summary>
		/// Copies values one by one into this instance instead of replacing it, so code holding a
		/// reference to the subscribed object sees the new settings. The label properties are not
		/// copied.
		/// </summary>
		public void Refresh()
		{
			// Asks the manager for a current instance and uses it only as a source of values.
			CodeEditorSettings refreshedSettings = PreferencesManager.Get<CodeEditorSettings>();

			// Enabled is copied like any other setting even though its attribute marks it
			// RestartRequired; this class takes no other action when it changes.
			Enabled = refreshedSettings.Enabled;
			OpenAssetInInspector = refreshedSettings.OpenAssetInInspector;
			DebuggerMakesDocumentsReadOnly = refreshedSettings.DebuggerMakesDocumentsReadOnly;
			DefaultDeleteDocumentBehavior = refreshedSettings.DefaultDeleteDocumentBehavior;
			NavigationOrientation = refreshedSettings.NavigationOrientation;
			TabType = refreshedSettings.TabType;
			DetectTabType = refreshedSettings.DetectTabType;
			IndentMode = refreshedSettings.IndentMode;
			// Goes through the setter, so a refresh also updates the global font tab size.
			TabSize = refreshedSettings.TabSize;
			HighlightCursorLine = refreshedSettings.HighlightCursorLine;
			ShowRainbowBrackets = refreshedSettings.ShowRainbowBrackets;
			ShowWhitespace = refreshedSettings.ShowWhitespace;
			ShowLineNumbers = refreshedSettings.ShowLineNumbers;
			MultiDocumentMode = refreshedSettings.MultiDocumentMode;
			ShowIndentGuide = refreshedSettings.ShowIndentGuide;
			AutoExtendMultilineComments = refreshedSettings.AutoExtendMultilineComments;
			AutoInsertBraces = refreshedSettings.AutoInsertBraces;
			AutoFillJsDoc = refreshedSettings.AutoFillJsDoc;
			AllowOverwriteMode = refreshedSettings.AllowOverwriteMode;
			AllowOverscroll = refreshedSettings.AllowOverscroll;
			UndoStackSize = refreshedSettings.UndoStackSize;
			HighlightSelectionMatches = refreshedSettings.HighlightSelectionMatches;
			HighlightSymbolPairsMatches = refreshedSettings.HighlightSymbolPairsMatches;
			VerticalScrollBarMode = refreshedSettings.VerticalScrollBarMode;
			VerticalScrollBarShowPreviewTooltip = refreshedSettings.VerticalScrollBarShowPreviewTooltip;
			VerticalScrollBarShowDiagnostics = refreshedSettings.VerticalScrollBarShowDiagnostics;
			PrecedingPadLines = refreshedSettings.PrecedingPadLines;
			FollowingPadLines = refreshedSettings.FollowingPadLines;
			// ZoomFactor is declared with HiddenPref rather than Prefs, yet it is still copied
			// here like the listed settings.
			ZoomFactor = refreshedSettings.ZoomFactor;
			StickyHeaderForDocuments = refreshedSettings.StickyHeaderForDocuments;
			StickyHeaderForStatements = refreshedSettings.StickyHeaderForStatements;
			AllowSelectionDragAndDrop = refreshedSettings.AllowSelectionDragAndDrop;
			AutoTrimLeadingWhitespaceOnBackspace = refreshedSettings.AutoTrimLeadingWhitespaceOnBackspace;
			AutoInsertWhitespaceOnLineJoin = refreshedSettings.AutoInsertWhitespaceOnLineJoin;
			UseStrictSelectionCommenting = refreshedSettings.UseStrictSelectionCommenting;
			EnableEagerCodeCompletionInvocationOnWhitespace = refreshedSettings.EnableEagerCodeCompletionInvocationOnWhitespace;
			EnableEagerCodeCompletionInvocationOnBrace = refreshedSettings.EnableEagerCodeCompletionInvocationOnBrace;
			EnableEagerParameterTooltipWhenTextCursorInArguments = refreshedSettings.EnableEagerParameterTooltipWhenTextCursorInArguments;
		}

		/// <summary>
		/// Returns the manager's instance with its change handler attached. Each call makes another
		/// subscription for whatever instance Get returns.
		/// </summary>
		public static CodeEditorSettings LoadFromPreferences()
		{
			CodeEditorSettings preferences = PreferencesManager.Get<CodeEditorSettings>();
			// Attaches the instance's handler so that preference changes reach
			// PreferencesManager_OnChange and then Refresh.
			PreferencesManager.OnChange.DoEveryTime(preferences.PreferencesManager_OnChange);

			return preferences;
		}

		/// <summary>
		/// Registers this class together with FeatherSettings with the manager.
		/// </summary>
		public static void Register()
		{
			PreferencesManager.Register(typeof(CodeEditorSettings));
			PreferencesManager.Register(typeof(FeatherSettings));
		}

		/// <summary>
		/// The second attribute argument numbers the entries. General settings use 1 to 4, and each
		/// later group starts at a multiple of 100 with a label entry, followed by settings
		/// numbered within that hundred.
		/// </summary>
		[Prefs(PreferenceNamespace + ".Enabled", 1, "Enabled", "", ePrefType.boolean | ePrefType.RestartRequired, null, null, "CE1HotkeyChordResetConfirm", null, FeatureFlag = "code-editor")]
		public bool Enabled { get; set; }


		[Prefs(PreferenceNamespace + ".OpenAssetInInspector", 2, "Open Asset in Inspector when Editor is opened.", "codeeditor_openassetininspector", ePrefType.boolean)]
		public bool OpenAssetInInspector { get; set; }

		[Prefs(PreferenceNamespace + ".DebuggerMakesDocumentsReadOnly", 3, "Lock Documents when Debugger is Active.", "codeeditor_debuggermakesdocumentsreadonly", ePrefType.boolean)]
		public bool DebuggerMakesDocumentsReadOnly { get; set; }

		[Prefs(PreferenceNamespace + ".DefaultDeleteDocumentChoice", 4, "Default Delete Document Choice", "codeeditor_defaultdeletedocumentbehavior", ePrefType.Enum, false, false)]
		public eStandardConfirmPreference DefaultDeleteDocumentBehavior { get; set; }

		/// <summary>
		/// Label entries only head a group of settings. They are not set in the constructor and not
		/// copied in Refresh.
		/// </summary>
		[Prefs(PreferenceNamespace + ".Label_EditorView", 100, "Editor View", "TextEditor_Options_Label_EditorView", ePrefType.label)]
		public bool __Label_EditorView { get; set; } // Preference does not work unless returning something

		[Prefs(PreferenceNamespace + ".NavigationOrientation", 101, "Navigation Orientation", "codeeditor_navigationorientation", ePrefType.Enum, false, false)]
		public eCodeEditorSnappableWidgetOrientation NavigationOrientation { get; set; }

		[Prefs(PreferenceNamespace + ".MultiDocumentMode", 102, "Show all documents in single view", "codeeditor_multidocumentmode", ePrefType.boolean)]
		public bool MultiDocumentMode { get; set; }

		/// <summary>
		/// Defaults to 1 line before the document, and FollowingPadLines defaults to 4. Both pass 0
		/// as the extra attribute argument, where TabSize passes 1.
		/// </summary>
		[Prefs(PreferenceNamespace + ".PrecedingPadLines", 103, "Padding lines preceding Document", "codeeditor_preceding_pad_lines", ePrefType.text_int, 0)]
		public int PrecedingPadLines { get; set; }

		[Prefs(PreferenceNamespace + ".FollowingPadLines", 104, "Padding lines following Document", "codeeditor_following_pad_lines", ePrefType.text_int, 0)]
		public int FollowingPadLines { get; set; }

		/// <summary>
		/// HiddenPref takes no numbering argument, unlike the Prefs entries; the default is 1.0.
		/// </summary>
		[HiddenPref(PreferenceNamespace + ".ZoomFactor", "Zoom Factor", "codeeditor_zoom_factor", ePrefType.text_float)]
		public float ZoomFactor { get; set; }


		[Prefs(PreferenceNamespace + ".Label_Gutter", 200, "Gutter", "TextEditor_Options_Label_Gutter", ePrefType.label)]
		public bool __Label_Gutter { get; set; } // Preference does not work unless returning something

		[Prefs(PreferenceNamespace + ".ShowLineNumbers", 201, "Show line numbers", "codeeditor_showlinenumbers", ePrefType.boolean)]
		public bool ShowLineNumbers { get; set; }


		[Prefs(PreferenceNamespace + ".Label_Scrollbars", 300, "Scrollbars", "TextEditor_Options_Label_Scrollbars", ePrefType.label)]
		public bool __Label_Scrollbars { get; set; } // Preference does not work unless returning something

		[Prefs(PreferenceNamespace + ".VerticalScrollBarMode", 301, "Scrollbar Mode", "codeeditor_scrollbar_mode", ePrefType.Enum)]
		public eScrollBarMode VerticalScrollBarMode { get; set; }

		[Prefs(PreferenceNamespace + ".VerticalScrollBarShowPreviewTooltip", 302, "Show preview tooltip in vertical scrollbar", "codeeditor_scrollbar_show_preview", ePrefType.boolean)]
		public bool VerticalScrollBarShowPreviewTooltip { get; set; }

		[Prefs(PreferenceNamespace + ".VerticalScrollBarShowDiagnostics", 303, "Show diagnostics in scrollbar", "codeeditor_scrollbar_show_diagnostics", ePrefType.boolean)]
		public bool VerticalScrollBarShowDiagnostics { get; set; }

		[Prefs(PreferenceNamespace + ".AllowOverscroll", 303, "Allow overscroll", "codeeditor_overscroll", ePrefType.boolean)]
		public bool AllowOverscroll { get; set; }

		[Prefs(PreferenceNamespace + ".StickyHeaderForDocuments", 305, "Show Sticky Headers for Documents", "codeeditor_stickyheader_documents", ePrefType.boolean)]
		public bool StickyHeaderForDocuments { get; set; }

		[Prefs(PreferenceNamespace + ".StickyHeaderForStatements", 306, "Show Sticky Headers for Statements", "codeeditor_stickyheader_statements", ePrefType.boolean)]
		public bool StickyHeaderForStatements { get; set; }


		[Prefs(PreferenceNamespace + ".Label_Editor", 400, "Editor", "TextEditor_Options_Label_Editor", ePrefType.label)]
		public bool __Label_Editor { get; set; } // Preference does not work unless returning something

		/// <summary>
		/// The only setting with an explicit backing field and a side effect in its setter.
		/// </summary>
		[Prefs(PreferenceNamespace + ".TabSize", 401, "Tab size", "codeeditor_tabsize", ePrefType.text_int, 1)]
		public int TabSize
		{
			get => tabSize;
			set
			{
				tabSize = value;
				// Writes a global static, so every assignment on any instance, including temporary
				// ones, changes the shared HbFontManager tab size.
				global::Graphics.Text.HbFontManager.TabSize = value;
			}
		}

		[Prefs(PreferenceNamespace + ".TabType", 402, "Tab Type", "codeeditor_tabtype", ePrefType.Enum)]
		public eTabType TabType { get; set; }

		[Prefs(PreferenceNamespace + ".DetectTabType", 403, "Detect Tab Type", "codeeditor_detecttabtype", ePrefType.boolean)]
		public bool DetectTabType { get; set; }

		[Prefs(PreferenceNamespace + ".ShowIndentGuide", 404, "Show indent guide", "codeeditor_showindentguide", ePrefType.boolean)]
		public bool ShowIndentGuide { get; set; }

		[Prefs(PreferenceNamespace + ".ShowWhitespace", 405, "Show whitespace", "codeeditor_showwhitespace", ePrefType.boolean)]
		public bool ShowWhitespace { get; set; }

		[Prefs(PreferenceNamespace + ".ShowRainbowBrackets", 406, "Show rainbow brackets", "codeeditor_showrainbowbrackets", ePrefType.boolean)]
		public bool ShowRainbowBrackets { get; set; }

		[Prefs(PreferenceNamespace + ".HighlightCursorLine", 407, "Highlight line caret is on", "codeeditor_highlightcursorline", ePrefType.boolean)]
		public bool HighlightCursorLine { get; set; }

		[Prefs(PreferenceNamespace + ".HighlightSelectionMatches", 408, "Highlight words which match selection", "codeeditor_highlightselectionmatches", ePrefType.boolean)]
		public bool HighlightSelectionMatches { get; set; }

		[Prefs(PreferenceNamespace + ".HighlightSymbolPairsMatches", 409, "Highlight symbol pairs", "codeeditor_highlightsymbolpairmatches", ePrefType.boolean)]
		public bool HighlightSymbolPairsMatches { get; set; }


		[Prefs(PreferenceNamespace + ".Label_Editing", 500, "Editing", "TextEditor_Options_Label_Editing", ePrefType.label)]
		public bool __Label_Editing { get; set; } // Preference does not work unless returning something

		[Prefs(PreferenceNamespace + ".AutoFillJsDoc", 501, "Autofill jsdoc header comments", "codeeditor_autofilljsdoc", ePrefType.boolean)]
		public bool AutoFillJsDoc { get; set; }

		[Prefs(PreferenceNamespace + ".AutoExtendMultilineComments", 502, "Auto extend multiline comments on new line", "codeeditor_extendmultilinecomments", ePrefType.boolean)]
		public bool AutoExtendMultilineComments { get; set; }

		[Prefs(PreferenceNamespace + ".AutoInsertBraces", 503, "Auto insert braces", "codeeditor_autoinsertbraces", ePrefType.boolean)]
		public bool AutoInsertBraces { get; set; }

		[Prefs(PreferenceNamespace + ".AllowOverwriteMode", 504, "Allow Overwrite Mode", "codeeditor_allow_overwritemode", ePrefType.boolean)]
		public bool AllowOverwriteMode { get; set; }

		[Prefs(PreferenceNamespace + ".IndentMode", 505, "Auto Indent Mode", "codeeditor_indentmode", ePrefType.Enum)]
		public eIndentMode IndentMode { get; set; }

		[Prefs(PreferenceNamespace + ".AllowSelectionDragAndDrop", 507, "Allow selected text to be dragged and dropped", "codeeditor_selectiondraganddrop", ePrefType.boolean)]
		public bool AllowSelectionDragAndDrop { get; set; }

		[Prefs(PreferenceNamespace + ".AutoTrimLeadingWhitespaceOnBackspace", 508, "Trim leading whitespace on backspace", "codeeditor_autotrimwhitespaceonbackspace", ePrefType.boolean)]
		public bool AutoTrimLeadingWhitespaceOnBackspace { get; set; }

		[Prefs(PreferenceNamespace + ".AutoInsertWhitespaceOnLineJoin", 509, "Insert separating whitespace when joining lines", "codeeditor_autoinsertseparatingwhitespace", ePrefType.boolean)]
		public bool AutoInsertWhitespaceOnLineJoin { get; set; }

		[Prefs(PreferenceNamespace + ".UseStrictSelectionCommenting", 510, "Prefer strict commenting of selected text over commenting selected lines", "codeeditor_usestrictselectioncommenting", ePrefType.boolean)]
		public bool UseStrictSelectionCommenting { get; set; }

		/// <summary>
		/// A plain int with no range check in this class; Refresh copies it as stored.
		/// </summary>
		[Prefs(PreferenceNamespace + ".UndoStackSize", 599, "Undo/Redo stack limit (<0 unlimited)", "codeeditor_undostacksize", ePrefType.text_int)]
		public int UndoStackSize { get; set; }

		[Prefs(PreferenceNamespace + ".Label_CodeCompletion", 700, "Scrollbars", "TextEditor_Options_Label_CodeCompletion", ePrefType.label)]
		public bool __Label_CodeCompletion { get; set; } // Preference does not work unless returning something

		[Prefs(PreferenceNamespace + ".EnableEagerCodeCompletionInvocationOnWhitespace", 701, "Invoke Code Completion List in contextually appropriate locations after Spacebar", "codeeditor_enableeagercodecompletioninvocationonwhitespace", ePrefType.boolean)]
		public bool EnableEagerCodeCompletionInvocationOnWhitespace { get; set; }

		[Prefs(PreferenceNamespace + ".EnableEagerCodeCompletionInvocationOnBrace", 702, "Invoke Code Completion List when typing function call arguments", "codeeditor_enableeagercodecompletioninvocationonbrace", ePrefType.boolean)]
		public bool EnableEagerCodeCompletionInvocationOnBrace { get; set; }

		[Prefs(PreferenceNamespace + ".EnableEagerParameterTooltipWhenTextCursorInArguments", 703, "Always show Parameter Tooltip when Text Cursor is inside a function call's arguments", "codeeditor_enableeagerparametertooltipwhentextcursorinarguments", ePrefType.boolean)]
		public bool EnableEagerParameterTooltipWhenTextCursorInArguments { get; set; }

		/// <summary>
		/// Backing field for TabSize. It is written only through the setter, which keeps it equal
		/// to the font manager value.
		/// </summary>
		private int tabSize;
	}
}

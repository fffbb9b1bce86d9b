/*
 * Provides a settings gadget for choosing, creating, deleting and editing TextMate colour themes
 * for the code editor. Initialise loads a layout, and its one-shot layout handler binds the named
 * child gadgets, wires their events and fills the theme combo box. Changing the combo selection
 * runs CurrentTheme_OnChange, which switches the editor theme and calls RefreshScopesView to
 * reload the colour pickers and rebuild one grid row per scope rule. Edits are written straight
 * into the live theme object and pass through NotifyDirty, which raises OnValueChanged and sets
 * isThemeDirty. GetSettings saves a dirty theme and returns the selected theme's name. The current
 * theme is never stored here: CurrentTheme reads and writes TextEditorPanel.Theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using FontStyle = SolbeTec.Plugins.CodeEditor2.TextMate.FontStyle;

namespace SolbeTec.Plugins.CodeEditor2.GUI;

/// <summary>
/// Registered for theme preferences with a string value; GetSettings returns the selected theme
/// name as that string.
/// </summary>
[SettingsGadget(ePrefType.Theme, typeof(string))]
public class TextStyle2Gadget : Grid, ISettingsGadget
{
  /// <summary>
  /// Returns a reference to the backing struct field, so callers subscribe on the stored event
  /// rather than on a copy of the struct.
  /// </summary>
  public ref WeakEventStruct<InputValueChanged> OnValueChanged
  {
    get
    {
      return ref this.m_backing_OnValueChanged;
    }
  }

  public ref WeakEventStruct<InputValueChanged> OnForceSave
  {
    get
    {
      return ref this.m_backing_OnForceSave;
    }
  }

  public TextStyle2Gadget()
  {
    this.GridResizeMode = eGridResizeMode.GRID_SPECIFIED_ONLY;
  }

  /// <summary>
  /// Sets up a single star-sized row and column so the loaded layout fills the gadget. The one-shot
  /// layout handler is registered before the layout is added and LayoutCreated is called, so it is
  /// already in place when that runs.
  /// </summary>
  public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
  {
    this.GridResizeMode = eGridResizeMode.GRID_SPECIFIED_ONLY;
    this.GridColumnLayout[0] = new GridLayout(100f, eGridLayoutMode.Star);
    this.GridRowLayout[0] = new GridLayout(100, eGridLayoutMode.Star);
    // Starts dirty, so a GetSettings call made before any selection clears the flag will save the
    // current theme.
    this.isThemeDirty = true;
    this.OnLayoutCreated.DoOnce(  new EmptyCallback(this.TextStyle_LayoutCreated));
    LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("settings_layout_textmatetheme"));
    this.LayoutCreated();
  }

  private void TextStyle_LayoutCreated()
  {
    // Every gadget is looked up by its layout name, so renaming one in the layout breaks these
    // casts or leaves the field null.
    Grid gridEditor = (Grid) this.FindGadget("gridEditor", true);
    this.cbSetting = (ComboBox) this.FindGadget("cbSetting", true);
    this.btnNewTheme = (Button) this.FindGadget("btnNewTheme", true);
    this.btnAddScope = (Button) this.FindGadget("btnAddScope", true);
    this.btnRestoreColours = (Button) this.FindGadget("btnRestoreColours", true);
    this.lblReadonly = (Label) this.FindGadget("lblReadonly", true);
    this.gbGeneral = (Grid) this.FindGadget("gbGeneral", true);
    this.gbGutter = (Grid) this.FindGadget("gbGutter", true);
    this.colorBackground = (ColourSelectButton) this.FindGadget("colorBackground", true);
    this.colorForeground = (ColourSelectButton) this.FindGadget("colorForeground", true);
    this.colorCaret = (ColourSelectButton) this.FindGadget("colorCaret", true);
    this.colorLineHighlight = (ColourSelectButton) this.FindGadget("colorLineHighlight", true);
    this.colorSelection = (ColourSelectButton) this.FindGadget("colorSelection", true);
    this.colorMatchHighlight = (ColourSelectButton) this.FindGadget("colorMatchHighlight", true);
    this.colorGutterBackground = (ColourSelectButton) this.FindGadget("colorGutterBackground", true);
    this.colorGutterForeground = (ColourSelectButton) this.FindGadget("colorGutterForeground", true);
    this.colorGutterDivider = (ColourSelectButton) this.FindGadget("colorGutterDivider", true);
    this.colorGutterToggleableRail = (ColourSelectButton) this.FindGadget("colorGutterToggleableRail", true);
    this.colorGutterDocumentDivider = (ColourSelectButton) this.FindGadget("colorGutterDocumentDivider", true);
    this.gridScopes = (Grid) this.FindGadget("gridScopes", true);
    // Each picker writes into whatever theme CurrentTheme returns at the moment of the change,
    // because the getter reads the editor panel on every access.
    this.colorBackground.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.Background = this.colorBackground.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorForeground.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.Foreground = this.colorForeground.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorCaret.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.Caret = this.colorCaret.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorLineHighlight.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.LineHighlight = this.colorLineHighlight.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorSelection.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.Selection = this.colorSelection.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorMatchHighlight.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.MatchHighlight = this.colorMatchHighlight.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorGutterBackground.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.GutterBackground = this.colorGutterBackground.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorGutterForeground.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.GutterForeground = this.colorGutterForeground.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorGutterDivider.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.GutterDivider = this.colorGutterDivider.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorGutterToggleableRail.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.GutterToggleableRail = this.colorGutterToggleableRail.SelectedColour;
      this.NotifyDirty();
    }));
    this.colorGutterDocumentDivider.OnValueChanged.DoEveryTime(  (_ => {
      this.CurrentTheme.GutterDocumentDivider = this.colorGutterDocumentDivider.SelectedColour;
      this.NotifyDirty();
    }));
    // Selection changes drive theme switching and the rebuild of the scopes view.
    this.cbSetting.OnSelectionChange.DoEveryTime(new ComboBoxSelectionChange(this.CurrentTheme_OnChange));
    this.btnNewTheme.OnButtonClick.DoEveryTime(  (() =>
    {
      var menu = new ContextMenu();
      menu.AddLocalisedEntry("TextMateTheme_New_FromFile", new ButtonClick(CreateNewFromFile));
      menu.AddLocalisedEntry("TextMateTheme_New_FromCurrent", new ButtonClick(CreateNewFromCopy));
      menu.ActivateMenuAtGadgetPos(this.btnNewTheme);
    }));
    this.btnAddScope.OnButtonClick.DoEveryTime(  (() =>
    {
      // The new rule gets Index equal to the current rule count, which places it after the
      // existing rules. It is only added to the list if the dialog's OK runs, so cancelling
      // discards it.
      var rule = new ThemeRule
      {
        Name = Language.GetString("TextMate_NewScope_Name"),
        Scope = "",
        ParentScopes = [],
        Index = this.CurrentTheme.Rules.Count,
        FontStyle = FontStyle.Unset,
        Foreground = Colour.Gray,
        Background = Colour.Transparent
      };

      this.ShowScopeDetailsDialog(rule, (() =>
      {
        CurrentTheme.Rules.Add(rule);
        this.RefreshScopesView();
      }));
    }));
    // The editable default is recreated from scratch and the editor theme cache is invalidated.
    // Any other theme restores its own colours in place. Either way the result is saved and the
    // combo is rebuilt.
    this.btnRestoreColours.OnButtonClick.DoEveryTime(  (() =>
    {
      if (this.CurrentTheme.Uuid == this.editableDefaultTheme.Uuid)
      {
        this.CurrentTheme = TextMateThemeManager.CreateEditableDefault(true);
        TextEditorPanel.Theme.InvalidateCache();
      }
      else
        this.CurrentTheme.RestoreThemeColours();

      this.CurrentTheme.Save();
      this.RefreshThemesCombobox();
    }));
    this.RefreshThemesCombobox();
  }


  /// <summary>
  /// Rebuilds the theme list from the manager after refreshing it and making sure the editable
  /// default exists. Each entry's label Tag holds its theme, and both CurrentTheme_OnChange and
  /// GetSettings depend on that Tag.
  /// </summary>
  private void RefreshThemesCombobox()
  {
    this.cbSetting.SelectionListBox.RemoveAllListItems(true);
    GUIBase selected = null;
    TextMateThemeManager.Refresh();
    TextMateThemeManager.CreateEditableDefault();
    // Relies on CreateEditableDefault having produced a theme named after the built-in default
    // plus " - Default". With no such theme, defaultTheme is null and the next line throws.
    TextMateTheme defaultTheme = TextMateThemeManager.Themes.FirstOrDefault((_theme => _theme.Name == TextMateThemeManager.Default.Name + " - Default"));
    this.editableDefaultTheme = TextMateThemeManager.GetThemeViaName(defaultTheme.Name);
    foreach (TextMateTheme theme in TextMateThemeManager.Themes)
    {
      // The built-in default is left out of the list; only its editable copy appears.
      if (!(theme.Uuid == TextMateThemeManager.Default.Uuid))
      {
        Grid themeEntry = LayoutManager.CreateLayout("settings_layout_textmatetheme_themelistentry")[0] as Grid;
        Label lblName = (Label) themeEntry.FindGadget("ce2themeentry_label", true);
        lblName.Caption = theme.Name;
        lblName.Tag = theme;
        Button btnDelete = (Button) themeEntry.FindGadget("ce2themeentry_deletebutton", true);
        // A C# foreach gives each iteration its own theme variable, so each delete button removes
        // the theme of its own row.
        btnDelete.OnButtonClick.DoEveryTime( (() =>
        {
          TextMateThemeManager.DeleteTheme(theme);
          this.RefreshThemesCombobox();
        }));
        // The current theme's entry always wins the selection, even if the editable default was
        // met earlier. Its delete button is disabled so the active theme cannot be removed.
        if (theme.Uuid == this.CurrentTheme.Uuid)
        {
          btnDelete.RequestDisabled = true;
          selected = themeEntry;
        }
        this.cbSetting.SelectionListBox.AddListItem(themeEntry, -1);
        // The editable default is only a fallback for when the current theme has not been met yet.
        if (selected == null && theme.Uuid == this.editableDefaultTheme.Uuid)
          selected = themeEntry;
      }
    }
    this.cbSetting.SelectionListBox.SelectSingleGadget(selected);
    this.cbSetting.DirtyLayout();
  }

  /// <summary>
  /// The dialog answers through a callback, so this method returns before any file is picked. A
  /// result that is not a string, such as a cancelled dialog, is ignored.
  /// </summary>
  private void CreateNewFromFile()
  {
    IOpenFileDialog fileDialog = FileSystem.OpenFileDialog();
    fileDialog.Filters.Add(Tuple.Create(Language.GetString("TextMateTheme_FileType"), "*.tmTheme"));
    fileDialog.MultiSelect = false;
    fileDialog.InitialDirectory = TextMateThemeManager.UserThemeDirectory;
    fileDialog.ShowDialog((result, _) =>
    {
      if (result is string filename)
      {
        // Used only when the manager returns null without throwing; an exception's message
        // replaces it.
        string errorMessage = "Unknown reason...";
        TextMateTheme newTheme = null;
        try
        {
          newTheme = TextMateThemeManager.AddUserThemeFromFile(filename);
        }
        catch (Exception e)
        {
          errorMessage = e.Message;
        }
        if (newTheme == null)
        {
          MessageDialog.ShowUnlocalisedWarning("Error", "TextMate Theme could not be added.\n" + errorMessage);
          return;
        }
        this.CurrentTheme = newTheme;
        this.RefreshThemesCombobox();
      }
    });
  }

  /// <summary>
  /// Copies the current theme and names it from a localised format that takes the original name.
  /// </summary>
  private void CreateNewFromCopy()
  {
    var newTheme = new TextMateTheme(this.CurrentTheme);
    var prevName = Language.GetString("TextMateTheme_New_FromCurrent_Name", newTheme.Name);
    newTheme.Name = prevName;

    // Rescans all themes after every rename until no name matches. Suffixes are always appended to
    // prevName, so they do not accumulate. Example: if "X copy" and "X copy 1" both exist, the
    // first pass yields "X copy 1", the second "X copy 2", and the third finds no match.
    bool found = false;
    int ct = 1;
    while (!found)
    {
      foreach (var theme in TextMateThemeManager.Themes)
      {
        if (theme.Name == newTheme.Name)
        {
          newTheme.Name = prevName + " " + ct;
          ct++;
          found = false;
          break;
        }

        found = true;
      }
    }
    
    // Nothing is saved unless the user confirms. After saving, the theme is re-fetched by name, so
    // CurrentTheme ends up pointing at the manager's instance rather than the local copy.
    this.ShowThemeDetailsDialog(newTheme, (() =>
    {
      try
      {
        newTheme.Save();
        TextMateThemeManager.Refresh();
        this.CurrentTheme = TextMateThemeManager.GetThemeViaName(newTheme.Name);
        this.RefreshThemesCombobox();
      }
      catch (Exception ex)
      {
        MessageDialog.ShowUnlocalisedWarning("Error", "TextMate Theme could not be added.\n" + ex.Message);
      }
    }));
  }

  /// <summary>
  /// The selected theme comes from the label Tag set in RefreshThemesCombobox.
  /// </summary>
  private void CurrentTheme_OnChange(GUIBase _selection)
  {
    TextMateTheme theme = (TextMateTheme)_selection.FindGadget("ce2themeentry_label", true).Tag;
    // Steps that switch themes run only for a different theme. The scopes view is rebuilt and the
    // dirty flag is cleared on every call, including reselection of the same theme.
    if (this.CurrentTheme.Uuid != theme.Uuid)
    {
      // Disable delete for the newly selected theme
      var items = this.cbSetting.SelectionListBox.Items.Where(_g => (_g.FindGadget("ce2themeentry_label", true)?.Tag as TextMateTheme)?.Uuid == this.CurrentTheme.Uuid).ToList();
      // The previous entry's delete button is re-enabled only when the newly selected theme is not
      // the editable default.
      _selection.FindGadget("ce2themeentry_deletebutton", true).RequestDisabled = true;

      // Enable delete for the previously selected theme
      if (theme.Uuid != this.editableDefaultTheme.Uuid && items.Count > 0)
        items[0].FindGadget("ce2themeentry_deletebutton", true).RequestDisabled = false;

      // Assigning CurrentTheme changes the editor panel's theme by name.
      this.CurrentTheme = theme;
      if (theme.Uuid == this.editableDefaultTheme.Uuid)
      {
        TextEditorPanel.Theme.InvalidateCache();
      }
      this.OnValueChanged.Throw(this.CurrentTheme.Name);
    }
    this.RefreshScopesView();
    this.isThemeDirty = false;
  }

  /// <summary>
  /// The readonly label is disabled whenever the theme is editable. A missing colour is shown as
  /// transparent.
  /// </summary>
  private void RefreshScopesView()
  {
    // Pre-Processing
    var isReadonly = CurrentTheme.IsReadonly;
    this.lblReadonly.RequestDisabled = !isReadonly;

    this.colorBackground.SelectedColour = this.CurrentTheme.Background ?? Colour.Transparent;
    this.colorForeground.SelectedColour = this.CurrentTheme.Foreground ?? Colour.Transparent;
    this.colorCaret.SelectedColour = this.CurrentTheme.Caret ?? Colour.Transparent;
    this.colorLineHighlight.SelectedColour = this.CurrentTheme.LineHighlight ?? Colour.Transparent;
    this.colorSelection.SelectedColour = this.CurrentTheme.Selection ?? Colour.Transparent;
    this.colorMatchHighlight.SelectedColour = this.CurrentTheme.MatchHighlight ?? Colour.Transparent;
    this.colorGutterBackground.SelectedColour = this.CurrentTheme.GutterBackground ?? Colour.Transparent;
    this.colorGutterForeground.SelectedColour = this.CurrentTheme.GutterForeground ?? Colour.Transparent;
    this.colorGutterDivider.SelectedColour = this.CurrentTheme.GutterDivider ?? Colour.Transparent;
    this.colorGutterToggleableRail.SelectedColour = this.CurrentTheme.GutterToggleableRail ?? Colour.Transparent;
    this.colorGutterDocumentDivider.SelectedColour = this.CurrentTheme.GutterDocumentDivider ?? Colour.Transparent;

    // Process scopes
    while (this.gridScopes.NumRows > 1)
      this.gridScopes.RemoveRow(1);

    foreach (ThemeRule rule in this.CurrentTheme.Rules)
    {
      var lastRow = this.gridScopes.NumRows;

      var fg = rule.Foreground ?? Colour.Transparent;
      var bg = rule.Background ?? Colour.Transparent;
      // A rule with FontStyle.Unset shows none of the three styles, whatever bits the flag test
      // would find.
      var isBold = rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Bold) == FontStyle.Bold;
      var isItalic = rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Italic) == FontStyle.Italic;
      var isUnderline = rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Underline) == FontStyle.Underline;
      // Example: Name "Comment" and Scope "comment.line" give "Comment - comment.line"; a null
      // Name gives only the scope.
      var csDisplayName = rule.Name == null ? rule.Scope : $@"{rule.Name} - {rule.Scope}";

      var lblScope = new Label2(csDisplayName)
      {
        Left = GUIMeasurement.NativePixels(0),
        Top = GUIMeasurement.NativePixels(0),
        FontName = TextEditorPanel.Theme.Font.Face,
        FontSize = TextEditorPanel.Theme.Font.Size,
        FontStyleName = string.Join(',',
          isBold ? "Bold" : null,
          isItalic ? "Italic" : null,
          isUnderline ? "Underline" : null),
        ContentColour = fg,
        BgColour = bg
      };
      
      var csbForeground = new ColourSelectButton
      {
        SelectedColour = rule.Foreground ?? Colour.Transparent
      };
      
      var csbBackground = new ColourSelectButton
      {
        SelectedColour = rule.Background ?? Colour.Transparent
      };
      
      var cbBold = new CheckBox
      {
        Checked = isBold
      };
      
      var cbItalic = new CheckBox
      {
        Checked = isItalic
      };
      
      var cbUnderline = new CheckBox
      {
        Checked = isUnderline
      };
      
      // Double-click edits this rule in place; there is no OK callback because the rule is already
      // in the list.
      lblScope.OnMouseLeftDoubleClick.DoEveryTime((_f, _f1, _eMouseButtons) =>
      {
        this.ShowScopeDetailsDialog(rule, null);
      });
      
      // cursorId is shared with the readonly handlers; -1 means no cursor is pushed, which keeps a
      // second cursor from being stacked.
      lblScope.OnEnter.DoEveryTime((_f, _f1, _eMouseButtons) =>
      {
        if (cursorId == -1)
          this.cursorId = IDE.WindowManager.PushCursor(MouseCursor.Hand);
      });
      
      lblScope.OnLeave.DoEveryTime((_f, _f1, _eMouseButtons) =>
      {
        if (cursorId == -1)
          return;
        IDE.WindowManager.RemoveCursor(this.cursorId);
        this.cursorId = -1;
      });

      // Sets the flag that makes the label take the mouse messages wired above.
      lblScope.GUIFlags |= eGUIFlags.SENDS_MOUSE_MSGS;

      // Post processing
      this.gridScopes.InsertRow(lastRow, new GridLayout(24, eGridLayoutMode.DPIPixels));
      this.gridScopes[0, lastRow] = lblScope;
      this.gridScopes[1, lastRow] = csbForeground;
      this.gridScopes[2, lastRow] = csbBackground;
      this.gridScopes[3, lastRow] = cbBold;
      this.gridScopes[4, lastRow] = cbItalic;
      this.gridScopes[5, lastRow] = cbUnderline;

      // These handlers are attached after the initial values are set in the initialisers, so
      // filling a row does not reach NotifyDirty through them.
      csbForeground.OnValueChanged.DoEveryTime( (_ =>
      {
        rule.Foreground = csbForeground.SelectedColour;
        lblScope.ContentColour = csbForeground.SelectedColour;
        this.NotifyDirty();
      }));
      csbBackground.OnValueChanged.DoEveryTime( (_ =>
      {
        rule.Background = csbBackground.SelectedColour;
        lblScope.BgColour = csbBackground.SelectedColour;
        this.NotifyDirty();
      }));
      cbBold.OnValueChanged.DoEveryTime( (_ =>
      {
        // Only the one bit is toggled. Example: unchecking bold on Bold|Italic leaves Italic. The
        // label's style string is then rebuilt from all three bits.
        rule.FontStyle = cbBold.Checked ? rule.FontStyle |FontStyle.Bold :  rule.FontStyle & ~FontStyle.Bold;
        lblScope.FontStyleName = string.Join(',',
          rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Bold) == FontStyle.Bold ? "Bold" : null,
          rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Italic) == FontStyle.Italic ? "Italic" : null,
          rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Underline) == FontStyle.Underline ? "Underline" : null);
        this.NotifyDirty();
      }));
      cbItalic.OnValueChanged.DoEveryTime( (_ =>
      {
        rule.FontStyle = cbItalic.Checked ? rule.FontStyle |FontStyle.Italic :  rule.FontStyle & ~FontStyle.Italic;
        lblScope.FontStyleName = string.Join(',',
          rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Bold) == FontStyle.Bold ? "Bold" : null,
          rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Italic) == FontStyle.Italic ? "Italic" : null,
          rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Underline) == FontStyle.Underline ? "Underline" : null);
        this.NotifyDirty();
      }));
      cbUnderline.OnValueChanged.DoEveryTime( (_ =>
      {
        rule.FontStyle = cbUnderline.Checked ? rule.FontStyle |FontStyle.Underline :  rule.FontStyle & ~FontStyle.Underline;
        lblScope.FontStyleName = string.Join(',',
          rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Bold) == FontStyle.Bold ? "Bold" : null,
          rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Italic) == FontStyle.Italic ? "Italic" : null,
          rule.FontStyle != FontStyle.Unset && (rule.FontStyle & FontStyle.Underline) == FontStyle.Underline ? "Underline" : null);
        this.NotifyDirty();
      }));
    }

    // Updates the grid first so its clip rectangle reflects the new rows. The constant part of the
    // height sum is 432 DPI pixels, plus 16 more.
    this.EarlyUpdateChildGadget(this.gridScopes);
    this.Height = GUIMeasurement.DpiPixels(this.gridScopes.AbsoluteClipRect.h / DPIPixelToScreenConversion + (32 + (6 + 6) * 16 + (32 + 4 * 16) + 16 + (32 + 4 * 16)) + 16f);
    this.DirtyLayout();
  }

  /// <summary>
  /// GetSettings swaps the built-in default for its editable copy, because the built-in default has
  /// no combo entry and the lookup below would find nothing.
  /// </summary>
  public object GetSettings()
  {
    if (CurrentTheme.Name == TextMateThemeManager.Default.Name)
      CurrentTheme = this.editableDefaultTheme;
    // Saves, reloads the themes, and re-fetches the current theme by name so that the view shows
    // the stored version.
    if (this.isThemeDirty)
    {
      CurrentTheme.Save();
      TextMateThemeManager.Refresh();

      CurrentTheme = TextMateThemeManager.GetThemeViaName(CurrentTheme.Name);
      this.RefreshScopesView();
    }

    // Expects exactly one combo entry for the current theme; an empty match makes selected[0]
    // throw.
    var selected = this.cbSetting.SelectionListBox.Items.Where(_g => (_g.FindGadget("ce2themeentry_label", true)?.Tag as TextMateTheme)?.Uuid == this.CurrentTheme.Uuid).ToList();
    this.cbSetting.SelectionListBox.SelectSingleGadget(selected[0]);
    this.cbSetting.DirtyLayout();
    
    // The returned setting is the entry's caption, which RefreshThemesCombobox sets to the theme
    // name.
    return selected[0].FindGadget<Label>("ce2themeentry_label", true).Caption;
  }

  public void UpdateValue(Preference _pref)
  {
  }
  
  /// <summary>
  /// Raises the event with the current theme name only when someone listens, but sets the dirty
  /// flag in every case.
  /// </summary>
  private void NotifyDirty()
  {
    if (OnValueChanged.HasListeners)
      OnValueChanged.Throw(CurrentTheme?.Name);
    this.isThemeDirty = true;
  }

  /// <summary>
  /// Opens a non-blocking dialog and returns at once; the result arrives through the button
  /// handlers. Only OK writes the trimmed name and scope into the rule, then runs onOk before
  /// NotifyDirty.
  /// </summary>
  private void ShowScopeDetailsDialog(ThemeRule rule, ButtonClick onOk)
  {
    if (rule == null)
      throw new ArgumentNullException(nameof(rule));
    
    var prevName = rule.Name;
    var prevScope = rule.Scope;
    var window = new Window(eWindowFlags.CENTERED_ON_START);
    window.LocaliseTitle = "TextMateTheme_ScopeDetails";
    window.Width = GUIMeasurement.DpiPixels(440f);
    window.Height = GUIMeasurement.DpiPixels(128f);
    LayoutManager.AddLayout(window, LayoutManager.RetrieveLayoutID("settings_layout_textmatetheme_scopedialog"));
    window.LayoutCreated();
    window.AddChildGadget(window.FindGadget("containingPanel", true), true);
    var btnOK = (Button)window.FindGadget("btnOK", true);
    var btnCancel = (Button)window.FindGadget("btnCancel", true);
    var tbName = (TextBox)window.FindGadget("tbName", true);
    var tbScopes = (TextBox)window.FindGadget("tbScopes", true);
    tbName.Text = rule.Name;
    tbScopes.Text = rule.Scope;
    
    btnOK.OnButtonClick.DoEveryTime( (() =>
    {
      rule.Name = tbName.Text.Trim();
      rule.Scope = tbScopes.Text.Trim();
      onOk?.Invoke();
      this.NotifyDirty();
      window.Close(eWindowCloseReason.OK);
    }));
    btnCancel.OnButtonClick.DoEveryTime( (() =>
    {
      // Cancel restores the text boxes and closes. The rule is untouched because only OK writes to
      // it.
      tbName.Text = prevName;
      tbScopes.Text = prevScope;
      window.Close(eWindowCloseReason.OK);
    }));
    IDE.WindowManager.AddWindow(window);
    IDE.WindowManager.SetFocus(tbName, true);
    tbName.SelectAll();
    tbName.SetTextCursorToEnd();
  }

  /// <summary>
  /// Works like the scope dialog but edits only the theme name. OK runs onOk, which in the copy
  /// flow saves the theme, before NotifyDirty.
  /// </summary>
  private void ShowThemeDetailsDialog(TextMateTheme theme, ButtonClick onOk)
  {
    var window = new Window(eWindowFlags.CENTERED_ON_START);
    window.LocaliseTitle = "TextMateTheme_New";
    window.Width = GUIMeasurement.DpiPixels(440f);
    window.Height = GUIMeasurement.DpiPixels(96f);
    LayoutManager.AddLayout(window, LayoutManager.RetrieveLayoutID("settings_layout_textmatetheme_newthemedialog"));
    window.LayoutCreated();
    window.AddChildGadget(window.FindGadget("containingPanel", true), true);
    var btnOK = (Button)window.FindGadget("btnOK", true);
    var btnCancel = (Button)window.FindGadget("btnCancel", true);
    var tbName = (TextBox)window.FindGadget("tbName", true);
    var prevName = theme.Name;
    tbName.Text = theme.Name;
    btnOK.OnButtonClick.DoEveryTime( (() =>
    {
      theme.Name = tbName.Text.Trim();
      onOk?.Invoke();
      this.NotifyDirty();
      window.Close(eWindowCloseReason.OK);
    }));
    btnCancel.OnButtonClick.DoEveryTime( (() =>
    {
      tbName.Text = prevName;
      window.Close(eWindowCloseReason.OK);
    }));
    IDE.WindowManager.AddWindow(window);
    IDE.WindowManager.SetFocus(tbName, true);
    tbName.SelectAll();
    tbName.SetTextCursorToEnd();
  }

  /// <summary>
  /// Removes both handlers first so repeated calls never subscribe twice. In readonly mode the
  /// container takes the mouse messages to show the "No" cursor while its children stop receiving
  /// them; otherwise the roles are reversed.
  /// </summary>
  private void SetReadonly(bool isReadonly, GUIBase container, params GUIBase[] children)
  {
    container.OnEnter.Remove(ReadonlyContainer_OnEnter);
    container.OnLeave.Remove(ReadonlyContainer_OnLeave);

    if (isReadonly)
    {
      container.GUIFlags |= eGUIFlags.SENDS_MOUSE_MSGS;
      container.OnEnter.DoEveryTime(ReadonlyContainer_OnEnter);
      container.OnLeave.DoEveryTime(ReadonlyContainer_OnLeave);
      foreach (GUIBase child in children)
        child.GUIFlags &= ~eGUIFlags.SENDS_MOUSE_MSGS;
    }
    else
    {
      container.GUIFlags &= ~eGUIFlags.SENDS_MOUSE_MSGS;
      foreach (GUIBase child in children)
        child.GUIFlags |= eGUIFlags.SENDS_MOUSE_MSGS;
    }
  }

  /// <summary>
  /// Pushes the "No" cursor only if no cursor from this gadget is already active.
  /// </summary>
  private void ReadonlyContainer_OnEnter(float _f, float _f1, eMouseButtons _eMouseButtons)
  {
    if (cursorId == -1)
      this.cursorId = IDE.WindowManager.PushCursor(MouseCursor.No);
  }

  /// <summary>
  /// Pops the cursor this gadget pushed and marks none as active.
  /// </summary>
  private void ReadonlyContainer_OnLeave(float _f, float _f1, eMouseButtons _eMouseButtons)
  {
    if (cursorId == -1)
      return;
    IDE.WindowManager.RemoveCursor(this.cursorId);
    this.cursorId = -1;
  }

  /// <summary>
  /// The getter reads the editor panel's theme on every access. The setter only passes the theme's
  /// name, so the instance read back afterwards is whatever the panel resolves for that name.
  /// </summary>
  private TextMateTheme CurrentTheme
  {
    get => TextEditorPanel.Theme.TmTheme;
    set
    {
      TextEditorPanel.Theme.ThemeName = value.Name;
    }
  }

  private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
  private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();
  private ComboBox cbSetting;
  private Button btnNewTheme;
  private Button btnAddScope;
  private Button btnRestoreColours;
  private ColourSelectButton colorBackground;
  private ColourSelectButton colorForeground;
  private ColourSelectButton colorCaret;
  private ColourSelectButton colorLineHighlight;
  private ColourSelectButton colorSelection;
  private ColourSelectButton colorMatchHighlight;
  private ColourSelectButton colorGutterBackground;
  private ColourSelectButton colorGutterForeground;
  private ColourSelectButton colorGutterDivider;
  private ColourSelectButton colorGutterToggleableRail;
  private ColourSelectButton colorGutterDocumentDivider;
  private Label lblReadonly;
  private Grid gridScopes;
  private Grid gbGeneral;
  private Grid gbGutter;
  /// <summary>
  /// Reassigned on every combo rebuild by a lookup on the editable default's name.
  /// </summary>
  private TextMateTheme editableDefaultTheme;
  /// <summary>
  /// Set by NotifyDirty and initialisation, cleared on each combo selection, and checked by
  /// GetSettings to decide whether to save.
  /// </summary>
  private bool isThemeDirty;
  /// <summary>
  /// Id of the cursor pushed by the hover handlers; -1 means none is active.
  /// </summary>
  private int cursorId = -1;
}

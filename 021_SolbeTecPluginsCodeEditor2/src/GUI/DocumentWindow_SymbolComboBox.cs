/*
 * Shows the active text editor's symbols in a combo box and moves the cursor to a symbol when one
 * is picked. Symbols come from the active panel's Document.Symbols. In a top or bottom layout,
 * only the currently shown symbol is loaded at first, and the full list is built when the
 * drop-down opens. The box follows workspace.OnActivePanelChanged and moves its
 * OnSymbolsInvalidated subscription from the old document to the new one, rebuilding after input
 * is handled. Picking an item resolves the symbol's file to an open TextEditorPanel, sets its
 * cursor and selection, and focuses it.
 */
using System;
using System.Collections.Generic;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.GUI;

public sealed class DocumentWindow_SymbolComboBox : ComboBox
{
    /// <summary>
    /// True when the last rebuild loaded only the matching symbol, so the full list must be built
    /// before the drop-down is shown.
    /// </summary>
    private bool isDirty;

    private readonly DocumentWindow_Navigation navigation;
    private readonly DocumentWorkspace         workspace;

    public DocumentWindow_SymbolComboBox (DocumentWindow_Navigation navigation, DocumentWorkspace workspace)
    {
        this.navigation = navigation ?? throw new ArgumentNullException(nameof(navigation));
        this.workspace  = workspace ?? throw new ArgumentNullException(nameof(workspace));

        StyleName                         = "texteditor2_combobox_panel";
        DropDownSelectorStyle             =  "texteditor2_dropdown_selector";
        SelectionListBox.HighlightColour = Colour.Transparent;

        Width  = GUIMeasurement.Percentage(100f);
        Height = GUIMeasurement.DpiPixels(22f);

        // The list box in this combo box never shows a vertical scrollbar.
        SelectionListBox.ScrollPanelFlags &= ~eScrollPanelFlags.VScrollbar;

        OnSelectionChange.DoEveryTime(SymbolComboBox_OnSelectionChange);

        // The handler call below runs UpdateItems(false) again and subscribes to the current
        // document's invalidation, because the event has not fired for the panel that is already
        // active.
        UpdateItems(false);
        workspace.OnActivePanelChanged.DoEveryTime(DocumentWindow_OnActivePanelChanged);
        DocumentWindow_OnActivePanelChanged(workspace.ActivePanel, null);
    }

    public override void Destroy()
    {
        workspace.OnActivePanelChanged.Remove(DocumentWindow_OnActivePanelChanged);
        OnSelectionChange.Remove(SymbolComboBox_OnSelectionChange);

        // Only the current active panel's document is unsubscribed here, since
        // DocumentWindow_OnActivePanelChanged removes the subscription from each panel that loses
        // focus.
        if (workspace.ActivePanel is TextEditorPanel textEditorPanel) textEditorPanel.Document.OnSymbolsInvalidated.Remove(Document_OnSymbolsInvalidated);
        base.Destroy();
    }

    public void ToggleDropdown()
    {
        ToggleListBoxVisibility();
    }

    protected override void ToggleListBoxVisibility()
    {
        // The full list is built only when the list is about to open, the box is active, and the
        // last build was partial. After a full build isDirty stays false until the next partial
        // rebuild.
        if (!ListVisible && !Deactivated && isDirty)
        {
            UpdateItems(true);
            isDirty = false;
        }

        base.ToggleListBoxVisibility();
    }

    private void SymbolComboBox_OnSelectionChange(GUIBase selection)
    {
        // A null selection does nothing.
        if (selection == null) return;

        string documentPath;
        int    line;
        int    startCharacter;
        int    endCharacter;
        int    endLine;

        try
        {
            // SymbolInformation has its own file URI, so it can point to a file other than the
            // active one.
            if (selection.Tag is SymbolInformation symbolInformation)
            {
                documentPath   = symbolInformation.Location.Uri.GetFileSystemPath();
                line           = symbolInformation.Location.Range.Start.Line;
                startCharacter = symbolInformation.Location.Range.Start.Character;
                endCharacter   = symbolInformation.Location.Range.End.Character;
                endLine        = symbolInformation.Location.Range.End.Line;
            }
            else if (selection.Tag is DocumentSymbol documentSymbol && workspace.ActivePanel is TextEditorPanel textEditorPanel)
            {
                documentPath   = textEditorPanel.Document.SourceFile;
                line           = documentSymbol.Range.Start.Line;
                startCharacter = documentSymbol.Range.Start.Character;
                endCharacter   = documentSymbol.Range.End.Character;
                endLine        = documentSymbol.Range.End.Line;
            }
            else
            {
                return;
            }
        }
        catch (NullReferenceException)
        {
            return;
        }

        var                resource = LanguageManager.ResolveAssetFromPath(documentPath);
        TextEditorPanel    panel    = workspace.GetPanelForAsset<TextEditorPanel>(resource);

        // If the symbol's file has no open TextEditorPanel, nothing happens.
        if (panel != null)
        {
            panel.Cursor.Set(endLine, endCharacter, eCursorMode.Line);
            // Text is selected only for a non-empty range on one line, so (5,4)-(5,10) selects
            // characters 4 to 10. A multi-line range only moves the cursor.
            if (endLine == line && startCharacter != endCharacter) panel.Selection.Set(line, startCharacter, line, endCharacter);

            IDE.WindowManager.SetFocus(panel, true);
        }
    }

    private void UpdateItems (bool includeAllSymbols)
    {
        if (Destroyed) return;

        // If the navigation bar is docked anywhere but top or bottom, every symbol is always
        // loaded.
        if (navigation.SnappableOrientation != eSnappableWidgetOrientation.Top &&
            navigation.SnappableOrientation != eSnappableWidgetOrientation.Bottom) includeAllSymbols = true;

        // The handler is detached so that adding items and setting the display gadget do not start
        // navigation. The finally block attaches it again, even after an early return.
        OnSelectionChange.Remove(SymbolComboBox_OnSelectionChange);
        RemoveAllItems(true);
        // A partial build marks the list dirty, and a full build clears the flag.
        isDirty = !includeAllSymbols;

        try
        {
            if (!(workspace.ActivePanel is TextEditorPanel textEditorPanel))
                return;

            IReadOnlyList<SymbolInformationOrDocumentSymbol> symbols = textEditorPanel.Document.Symbols;
            if (symbols == null)
                return;

            foreach (SymbolInformationOrDocumentSymbol symbol in symbols)
            {
                string iconPath;
                string name;
                object tag;

                if (symbol.SymbolInformation != null)
                {
                    iconPath = ResolveIconForSymbolKind(symbol.SymbolInformation.Kind);
                    name     = symbol.SymbolInformation.Name;
                    tag      = symbol.SymbolInformation;
                }
                else if (symbol.DocumentSymbol != null)
                {
                    iconPath = ResolveIconForSymbolKind(symbol.DocumentSymbol.Kind);
                    name     = symbol.DocumentSymbol.Name;
                    tag      = symbol.DocumentSymbol;
                }
                else
                {
                    continue;
                }

                // Objects are compared with ==, so only the same symbol instance as the shown
                // item's Tag matches. A null DisplayGadget makes the symbol count as matching.
                bool isMatchingSelection = DisplayGadget == null || DisplayGadget.Tag == tag;
                if (isMatchingSelection || includeAllSymbols)
                {
                    // Leading tab characters set the indent level. For example, "\t\tFoo" gives 2,
                    // which is a left margin of 48 DPI pixels.
                    var indentation = 0;
                    while (indentation < name.Length && name[ indentation ] == '\t') indentation++;

                    var item = new IconLabel
                               {
                                       Left         = GUIMeasurement.NativePixels(0f),
                                       MarginLeft   = GUIMeasurement.DpiPixels(indentation * 24f),
                                       Height       = GUIMeasurement.DpiPixels(19f),
                                       Width        = GUIMeasurement.Percentage(100f),
                                       FontImagePath =  iconPath,
                                       Caption      = name,
                                       Tag          = tag,
                               };

                    AddItem(item);

                    // A matching item becomes the displayed gadget, and layout and render are
                    // flagged to show it.
                    if (isMatchingSelection)
                    {
                        SetDisplayGadget(item);
                        DirtyLayout();
                        RequireRender = true;
                    }
                }
            }
        }
        finally
        {
            OnSelectionChange.DoEveryTime(SymbolComboBox_OnSelectionChange);
        }
    }

    private void DocumentWindow_OnActivePanelChanged(GUIBase newFocus, GUIBase oldFocus)
    {
        // The invalidation subscription moves from the old document to the new one, so only the
        // active document's changes trigger rebuilds.
        if (oldFocus is TextEditorPanel oldFocusPanel)
        {
            oldFocusPanel.Document.OnSymbolsInvalidated.Remove(Document_OnSymbolsInvalidated);
        }

        UpdateItems(false);

        if (!(newFocus is TextEditorPanel newFocusPanel))
        {
            return;
        }

        newFocusPanel.Document.OnSymbolsInvalidated.DoEveryTime(Document_OnSymbolsInvalidated);
    }

    private void Document_OnSymbolsInvalidated()
    {
        // The rebuild is deferred to the next post-input pass instead of running inside the
        // document's invalidation callback.
        WindowManager.OnPostInput.DoOnce(() =>
                                         {
                                             UpdateItems(false);
                                         });
    }

    private static string ResolveIconForSymbolKind(SymbolKind kind)
    {
        // Builds a two-element array string made of the icon font name and one glyph per kind.
        // Enum and EnumMember share a glyph, as do Class and Constructor, and every other kind
        // uses the default.
        return "[\"intellisense_icon_font\", \"" +
               kind switch
               {
                       OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Constant      => "\ue900",
                       OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Function      => "\ue903",
                       OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Variable      => "\ue905",
                       OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Property      => "\ue909",
                       OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Class         => "\ue901",
                       OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Enum          => "\ue902",
                       OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.EnumMember    => "\ue902",
                       OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Constructor   => "\ue901",
                       _                                                                            => "\ue906"
               } + "\"]";
    }

    // Force the whole drop-down selection list box to appear all the time.
    public void SetListBoxMode()
    {
        // Remove display gadget, so ComboBox and SelectorList don't render over the top of each other.
        while (Gadgets.Count > 0) RemoveGadget(Gadgets[ 0 ]);

        // The list box becomes the only child and fills the full height, so it stays visible
        // without being toggled.
        AddGadget(SelectionListBox);
        Height = GUIMeasurement.Percentage(100f);
    }
}

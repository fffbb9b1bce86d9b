/*
 * Builds the navigation bar for a code editor document window. The bar is a grid holding the
 * asset, sub-asset and symbol combo boxes, the snappable controls and a splitter button. It is
 * laid out either as a one-row horizontal strip for Pluggable and Top, or as a vertical column for
 * any other orientation. Every change of SnappableOrientation raises
 * OnSnappableOrientationChanged, and that handler clears the grid and rebuilds it from scratch
 * with new combo boxes, including a change that comes from the stored editor preference. The
 * handler also writes a differing orientation back to that preference, and the preference-change
 * handler writes the preference into the property, so the two stay in step. Workspace events only
 * adjust the built layout: a resource change renames the sub-asset label, and an active panel
 * change collapses or restores the sub-asset and symbol slots.
 */
using System;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using static SolbeTec.Plugins.CodeEditor2.GUI.DocumentWorkspace;

namespace SolbeTec.Plugins.CodeEditor2.GUI;

/// <summary>
/// Grid whose rows, columns and children are recreated on each orientation change, so any reference
/// into an earlier layout, such as mSubassetIconLabel, is stale after a rebuild.
/// </summary>
public sealed class DocumentWindow_Navigation : Grid, ISnappableWidget
{
    /// <summary>
    /// Set once in the constructor and never null; supplies the resource, the panel and resource
    /// events, and the splitter wiring.
    /// </summary>
    private readonly DocumentWorkspace documentWorkspace;

    /// <summary>
    /// The three combo boxes are replaced with new instances on every layout rebuild, so a
    /// reference read before an orientation change no longer points at the displayed control.
    /// </summary>
    public DocumentWindow_AssetComboBox CbAsset { get; private set; }

    public DocumentWindow_SubAssetComboBox CbView { get; private set; }
    public DocumentWindow_SymbolComboBox CbSymbols { get; private set; }

    public eSnappableWidgetOrientation SnappableOrientationDefault { get; set; } = eSnappableWidgetOrientation.Pluggable;

    private eSnappableWidgetOrientation m_snappableOrientation = eSnappableWidgetOrientation.Pluggable;

    public eSnappableWidgetOrientation SnappableOrientation
    {
        get => m_snappableOrientation;
        // Equal values return early without raising the event, so re-assigning the current
        // orientation never triggers a rebuild. A new value is stored before the event fires, so
        // handlers that read the property see it.
        set
        {
            if (m_snappableOrientation == value)
            {
                return;
            }
            m_snappableOrientation = value;
            OnSnappableOrientationChanged.Throw(m_snappableOrientation);
        }
    }

    private SnappableControls m_snappableControls;
    public SnappableControls SnappableControls
    {
        get => m_snappableControls;
        // The previous controls are detached from their parent before being replaced. The new ones
        // are attached to m_snappableControlsContainer only when that container exists; otherwise
        // the caller places them, as the rebuild does by adding them to a grid cell.
        set
        {
            if(m_snappableControls != null)
                m_snappableControls.RemoveFromParent();

            m_snappableControls = value;

            if (m_snappableControls != null && m_snappableControlsContainer != null)
                m_snappableControlsContainer.AddChildGadget(m_snappableControls);
        }
    }
    public SnappableWidgetContainer SnappableContainer { get; set; } // Needs a setter because this control is declared in the same XML template as the container, which means that the container is not created yet when this control is created, so it has to be set post definition.

    public int SnappableDesktopId { get; set; } = -1;
    public ref WeakEventStruct<SnappableOrientationChanged> OnSnappableOrientationChanged => ref m_OnSnappableOrientationChanged;
    public ref WeakEventStruct<SnappableToggleDisplay> OnSnappableToggleDisplay => ref m_OnSnappableToggleDisplay;

    private WeakEventStruct<SnappableOrientationChanged> m_OnSnappableOrientationChanged = new();
    private WeakEventStruct<SnappableToggleDisplay> m_OnSnappableToggleDisplay = new();

    public string SnappableDesktopTitle { get; set; }
    public GridLayout SnappableGridLayout { get; set; }

    public GUIBase SplitterButton { get; private set; }
    private GUIBase m_snappableControlsContainer;
    /// <summary>
    /// Resource-type caption that exists only in the vertical layout; it is null in the horizontal
    /// one, which makes the resource-change handler skip its update.
    /// </summary>
    private IconLabel mSubassetIconLabel;

    /// <summary>
    /// Throws ArgumentNullException on a null workspace; the desktop title is the resource name and
    /// stays null when there is no resource.
    /// </summary>
    public DocumentWindow_Navigation(DocumentWorkspace documentWorkspace) : base(0, 0, "grid_container")
    {
        this.documentWorkspace = documentWorkspace ?? throw new ArgumentNullException(nameof(documentWorkspace));
        GridResizeMode = eGridResizeMode.Stretch;

        SnappableDesktopTitle = documentWorkspace.Resource?.name;
        SnappableGridLayout = new GridLayout(1, eGridLayoutMode.Max);

        // Each subscription made here is removed in Destroy, so the two lists must stay matched.
        TextEditorPanel.Options.OnChange.DoEveryTime(Options_OnChange);
        OnSnappableOrientationChanged.DoEveryTime(Navigation_OnSnappableOrientationChanged);
        documentWorkspace.OnActivePanelChanged.DoEveryTime(DocumentWindow_OnActivePanelChanged);
        documentWorkspace.OnResourceChanged.DoEveryTime(DocumentWindow_OnResourceChanged);

        // The setter raises the event only on a change, so the layout for the starting orientation
        // is built by calling the handler directly.
        Navigation_OnSnappableOrientationChanged(SnappableOrientation);
    }

    /// <summary>
    /// Unsubscribes before the base teardown so the editor options and the workspace stop calling
    /// into a destroyed widget.
    /// </summary>
    public override void Destroy()
    {
        TextEditorPanel.Options.OnChange.Remove(Options_OnChange);
        OnSnappableOrientationChanged.Remove(Navigation_OnSnappableOrientationChanged);
        documentWorkspace.OnActivePanelChanged.Remove(DocumentWindow_OnActivePanelChanged);
        documentWorkspace.OnResourceChanged.Remove(DocumentWindow_OnResourceChanged);
        base.Destroy();
    }

    /// <summary>
    /// Only the vertical layout owns the label, and a null resource leaves the old caption. The key
    /// comes from the runtime class name: a text-providing resource of class Foo is captioned with
    /// the string for AssetName_Plural_Foo, and any other resource gets the generic documents
    /// string.
    /// </summary>
    private void DocumentWindow_OnResourceChanged(ResourceBase _oldRes, ResourceBase _newRes)
    {
        if (mSubassetIconLabel != null && documentWorkspace.Resource != null)
        {
            string caption = documentWorkspace.Resource is IProvideText provideText
                ? Language.GetString($"AssetName_Plural_{provideText.GetType().Name}")
                : Language.GetString("TextEditor_Documents");
            mSubassetIconLabel.Caption = caption;
        }
    }
    /// <summary>
    /// Does not rebuild the grid; it only re-sizes the sub-asset and symbol slots for the current
    /// orientation, checked against the current workspace resource on each panel switch.
    /// </summary>
    private void DocumentWindow_OnActivePanelChanged(GUIBase _newfocus, GUIBase _oldfocus)
    {
        UpdateFieldVisibilities(SnappableOrientation);
    }

    /// <summary>
    /// Reacts only when the navigation orientation key is among the changed preferences. The cast
    /// between the two orientation enums relies on their members sharing integer values. The
    /// assignment causes a rebuild only when the value differs, and because the preference then
    /// already matches, the rebuild schedules no save.
    /// </summary>
    void Options_OnChange(System.Collections.Generic.List<string> changed)
    {
        if (changed.Any(x => x == "cloud.Code Editor 2.NavigationOrientation"))
        {
            eCodeEditorSnappableWidgetOrientation prefValOr = TextEditorPanel.Options.NavigationOrientation;
            SnappableOrientation = (eSnappableWidgetOrientation)prefValOr;
        }
    }
    /// <summary>
    /// Collapses or restores the slots after the asset combo box. The flag is true for every
    /// resource except GMNotes, including a null resource. It writes grid entries by fixed index,
    /// so it relies on the layout the orientation handler has just built.
    /// </summary>
    private void UpdateFieldVisibilities(eSnappableWidgetOrientation orientation)
    {
        bool hasFieldVisibilityChanged = !(documentWorkspace.Resource is GMNotes);

        // Update the layout for documents without fields for easy visibility on navigation field toggle
        if (orientation is eSnappableWidgetOrientation.Pluggable or eSnappableWidgetOrientation.Top)
        {
            // Column 1 is always reset to 33 DPI pixels. When the flag is false, columns 2-5
            // (divider, sub-asset combo, divider, symbol combo) get zero size.
            GridColumnLayout[1] = new GridLayout(33, eGridLayoutMode.DPIPixels);
            GridColumnLayout[2] = new GridLayout(hasFieldVisibilityChanged ? 2 : 0, eGridLayoutMode.Pixels);
            GridColumnLayout[3] = hasFieldVisibilityChanged ? new GridLayout(33, eGridLayoutMode.DPIPixels) : new GridLayout(0, eGridLayoutMode.Percentage);
            GridColumnLayout[4] = new GridLayout(hasFieldVisibilityChanged ? 2 : 0, eGridLayoutMode.Pixels);
            GridColumnLayout[5] = hasFieldVisibilityChanged ? new GridLayout(33, eGridLayoutMode.DPIPixels) : new GridLayout(0, eGridLayoutMode.Percentage);
        }
        else
        {
            // When the flag is false, rows 3-8 are zeroed: padding, sub-asset header, sub-asset
            // list, padding, declarations header and symbol list.
            GridRowLayout[3] = new(hasFieldVisibilityChanged ? 8 : 0, eGridLayoutMode.Pixels);
            GridRowLayout[4] = hasFieldVisibilityChanged ? new GridLayout(1, eGridLayoutMode.Max) : new GridLayout(0, eGridLayoutMode.Star);
            GridRowLayout[5] = hasFieldVisibilityChanged ? new GridLayout(1, eGridLayoutMode.DPIPixels) : new GridLayout(0, eGridLayoutMode.Star);
            GridRowLayout[6] = new GridLayout(hasFieldVisibilityChanged ? 8 : 0, eGridLayoutMode.Pixels);
            GridRowLayout[7] = hasFieldVisibilityChanged ? new GridLayout(1, eGridLayoutMode.Max) : new GridLayout(0, eGridLayoutMode.Star);
            GridRowLayout[8] = hasFieldVisibilityChanged ? new GridLayout(1, eGridLayoutMode.DPIPixels) : new GridLayout(0, eGridLayoutMode.Star);
        }
    }

    /// <summary>
    /// Each call discards every row, column and child, then creates new snappable controls, combo
    /// boxes and splitter button before laying them out for the orientation.
    /// </summary>
    private void Navigation_OnSnappableOrientationChanged(eSnappableWidgetOrientation orientation)
    {
        // The bar cannot float, so a floating request is turned into Pluggable. This assignment
        // raises the orientation event again from inside this handler, and that call stores and
        // builds the Pluggable layout, so this one stops there.
        if (SnappableOrientation == eSnappableWidgetOrientation.Floating)
        {
            // Better to go to pluggable than a floating window
            SnappableOrientation = eSnappableWidgetOrientation.Pluggable;
            return;
        }

        // When the stored preference differs, the write and save are deferred to one run on the
        // next window-manager pre-process pass instead of happening inside this event. The local
        // function reads SnappableOrientation at that time, so each scheduled run stores the
        // latest value.
        if ((int)TextEditorPanel.Options.NavigationOrientation != (int)SnappableOrientation)
        {
            void _preProcessEvent(TimeSpan _)
            {
                TextEditorPanel.Options.NavigationOrientation = (eCodeEditorSnappableWidgetOrientation)SnappableOrientation;
                TextEditorPanel.Options.Save();
            }
            WindowManager.OnPreProcess.DoOnce(_preProcessEvent);
        }

        // Rows and columns are removed from index 0 until none remain, so the rebuild starts from
        // an empty grid whatever the previous orientation was.
        while (NumColumns > 0)
            RemoveColumn(0);
        while (NumRows > 0)
            RemoveRow(0);
        // Cleared so that a resource change after switching to the horizontal layout does not
        // write to a label that is no longer shown.
        mSubassetIconLabel = null;

        // Create a new controls at controls container
        SnappableControls = new SnappableControls(this)
        {
            Right = GUIMeasurement.NativePixels(0),
            Width = GUIMeasurement.DpiPixels(38),
            Height = GUIMeasurement.DpiPixels(22),
            AllowFloatingOrientation = false,
        };

        // The dropdown and selection buttons inside the new controls are sized to the 22-DPI-pixel
        // bar, and the selection button gets a 3-DPI-pixel clip on each side.
        Button dropdownBtn = SnappableControls.FindGadget<Button>("snappable_dropdown_btn", true);
        Button closeButton = SnappableControls.FindGadget<Button>("snappable_selection_btn", true);
        closeButton.StyleName = "snappable_selection_btn_top";
        closeButton.Width = GUIMeasurement.DpiPixels(22);
        closeButton.Height = GUIMeasurement.DpiPixels(22);
        closeButton.Clip = [GUIMeasurement.DpiPixels(3), GUIMeasurement.DpiPixels(3), GUIMeasurement.DpiPixels(3), GUIMeasurement.DpiPixels(3)];

        dropdownBtn.Height = GUIMeasurement.DpiPixels(22);

        // New combo boxes are created on every rebuild; the symbol combo box also receives this
        // bar.
        CbAsset = new DocumentWindow_AssetComboBox(documentWorkspace);
        CbView = new DocumentWindow_SubAssetComboBox(documentWorkspace);
        CbSymbols = new DocumentWindow_SymbolComboBox(this, documentWorkspace);

        SplitterButton = new Image()
        {
            ImagePath = "Buttons/icon_splitter.png",
            Width = GUIMeasurement.DpiPixels(18),
            Height = GUIMeasurement.DpiPixels(18),
            MarginLeft = GUIMeasurement.DpiPixels(2),
            MarginRight = GUIMeasurement.DpiPixels(2),
            ImageFlags = eImageFlags.Tile | eImageFlags.FillSizeTiles | eImageFlags.KeepAspectRatio
        };
        SplitterButton.GUIFlags |= eGUIFlags.ShowToolTip; 
        // Hovering tints the splitter icon green, and leaving restores white.
        void _mouseOnEvent(float _1, float _2, eMouseButtons _3) => SplitterButton.ContentColour = new Colour(3, 157, 91);
        void _mouseOffEvent(float _1, float _2, eMouseButtons _3) => SplitterButton.ContentColour = Colour.White;

        SplitterButton.OnEnter.DoEveryTime(_mouseOnEvent);
        SplitterButton.OnLeave.DoEveryTime(_mouseOffEvent);
        SplitterButton.ToolTipLocalisationCaption = "CodeEditor2_SplitterButton_Tooltip";
        SplitterButton.ToolTipShowDelay = 1500;
        // Registers the newly created image with the workspace on each rebuild.
        documentWorkspace?.AttachSplitterButton(null, SplitterButton);

        // Horizontal strip with one row and nine columns. Margin columns of 2 pixels, painted in
        // MarginColour, sit between the asset, sub-asset and symbol combo boxes, followed by the
        // snappable controls, the splitter button and a trailing 2-pixel column. List scroll bars
        // lose forced visibility here and gain it in the vertical layout.
        if (orientation is eSnappableWidgetOrientation.Pluggable or eSnappableWidgetOrientation.Top)
        {
            Width = GUIMeasurement.Percentage(100);
            Height = GUIMeasurement.DpiPixels(22);
            MarginBottom = GUIMeasurement.DpiPixels(2);
            MarginTop = GUIMeasurement.DpiPixels(1);
            MarginColour = new Colour(24, 24, 24);
            CbView.SelectionListBox.ScrollBars[0].ScrollBarFlags &= ~eScrollBarFlags.Visibility_Always;
            CbSymbols.SelectionListBox.ScrollBars[0].ScrollBarFlags &= ~eScrollBarFlags.Visibility_Always;

            InsertRow(0, new GridLayout(1, eGridLayoutMode.Max));

            InsertColumn(0, new GridLayout(2, eGridLayoutMode.Pixels));
            InsertColumn(1, new GridLayout(34, eGridLayoutMode.DPIPixels));
            InsertColumn(2, new GridLayout(2, eGridLayoutMode.Pixels));
            InsertColumn(3, new GridLayout(34, eGridLayoutMode.DPIPixels));
            InsertColumn(4, new GridLayout(2, eGridLayoutMode.Pixels));
            InsertColumn(5, new GridLayout(33, eGridLayoutMode.DPIPixels));
            InsertColumn(6, new GridLayout(1, eGridLayoutMode.Max));
            InsertColumn(7, new GridLayout(1, eGridLayoutMode.Max));
            InsertColumn(8, new GridLayout(2, eGridLayoutMode.Pixels));

            // Runs right after the columns exist and overrides columns 1-5; for a GMNotes
            // resource, columns 2-5 drop to zero, so only the asset combo box remains before the
            // controls.
            UpdateFieldVisibilities(orientation);

            // The indexer takes the column first, then the row.
            this[0, 0].ContentColour = MarginColour;
            this[1, 0].AddChildGadget(CbAsset);
            this[2, 0].ContentColour = MarginColour;
            this[3, 0].AddChildGadget(CbView);
            this[4, 0].ContentColour = MarginColour;
            this[5, 0].AddChildGadget(CbSymbols);
            this[6, 0].AddChildGadget(SnappableControls);
            this[7, 0].AddChildGadget(SplitterButton);
        }
        else
        {
            // Vertical column, 240 DPI pixels wide, with one full-width column and nine rows. From
            // the top they are filled as the button strip, resource header, asset tree, padding,
            // sub-asset header, sub-asset list, padding, declarations header and symbol list.
            Width = GUIMeasurement.DpiPixels(240);
            Height = GUIMeasurement.Percentage(100);
            int _rIdx = 0;

            InsertColumn(0, new GridLayout(100, eGridLayoutMode.Percentage));

            InsertRow(_rIdx++, new GridLayout(1, eGridLayoutMode.Max)); // Top Divider
            InsertRow(_rIdx++, new GridLayout(1, eGridLayoutMode.Max)); // Buttons
            InsertRow(_rIdx++, new GridLayout(1, eGridLayoutMode.DPIPixels)); // Bottom Divider
            InsertRow(_rIdx++, new GridLayout(8, eGridLayoutMode.Pixels)); // Padding
            InsertRow(_rIdx++, new GridLayout(1, eGridLayoutMode.Max)); // Resource label
            InsertRow(_rIdx++, new GridLayout(1, eGridLayoutMode.DPIPixels)); // Resource inputarea
            InsertRow(_rIdx++, new GridLayout(8, eGridLayoutMode.Pixels)); // Padding
            InsertRow(_rIdx++, new GridLayout(1, eGridLayoutMode.Max)); // Asset type label
            InsertRow(_rIdx++, new GridLayout(1, eGridLayoutMode.DPIPixels)); // Asset type inputarea

            UpdateFieldVisibilities(orientation);

            // Two-cell strip that holds the snappable controls and the splitter button.
            Grid assetButtonGrid = new(2, 1, "grid_container")
            {
                Height = GUIMeasurement.DpiPixels(24)
            };
            assetButtonGrid.GridColumnLayout[0] = new(1, eGridLayoutMode.DPIPixels);
            assetButtonGrid.GridColumnLayout[1] = new(1, eGridLayoutMode.Max);
            assetButtonGrid.GridRowLayout[0] = new(1, eGridLayoutMode.Max);

            SnappableControls.Top = GUIMeasurement.DpiPixels(0);
            // In the Right orientation, the controls sit in the left cell and the splitter in the
            // right cell, each anchored to the outer edge; every other vertical orientation
            // mirrors this.
            if (orientation == eSnappableWidgetOrientation.Right)
            {
                SnappableControls.Left = GUIMeasurement.Percentage(0);
                SnappableControls.Right = null;
                SplitterButton.Left = null;
                SplitterButton.Right = GUIMeasurement.DpiPixels(2);
                assetButtonGrid[0, 0].AddChildGadget(SnappableControls);
                assetButtonGrid[1, 0].AddChildGadget(SplitterButton);
            }
            else
            {
                SnappableControls.Right = GUIMeasurement.Percentage(0);
                SnappableControls.Left = null;
                SplitterButton.Right = null;
                SplitterButton.Left = GUIMeasurement.DpiPixels(2);
                assetButtonGrid[1, 0].AddChildGadget(SnappableControls);
                assetButtonGrid[0, 0].AddChildGadget(SplitterButton);
            }

            Grid assetGrid = new(2, 1, "grid_container")
            {
                ContentColour = new Colour(48, 48, 48),
                Height = GUIMeasurement.DpiPixels(22)
            };

            assetGrid.GridColumnLayout[0] = new(1, eGridLayoutMode.DPIPixels);
            assetGrid.GridColumnLayout[1] = new(1, eGridLayoutMode.Max);
            assetGrid.GridRowLayout[0] = new(1, eGridLayoutMode.Max);

            assetGrid[0, 0].AddChildGadget(new IconLabel()
            {
                Top = GUIMeasurement.DpiPixels(2),
                Left = GUIMeasurement.DpiPixels(5),
                LocalisationCaption = "WorkspaceMenu_Resources",
                FontImagePath = "icon_RE_openfolder.png"
            });

            // The asset combo box's add gadget sits 3 DPI pixels from the right edge of the
            // resource header.
            assetGrid[1, 0].AddChildGadget(CbAsset.AddFlowGadget);
            CbAsset.AddFlowGadget.Right = GUIMeasurement.DpiPixels(3);

            // The asset combo box builds a tree view, which is placed in row 2.
            GUIBase cbAssetTreeView = CbAsset.CreateTreeView();

            Grid subAssetGrid = new(2, 1, "grid_container")
            {
                Height = GUIMeasurement.DpiPixels(22)
            };

            subAssetGrid.GridColumnLayout[0] = new(1, eGridLayoutMode.DPIPixels);
            subAssetGrid.GridColumnLayout[1] = new(1, eGridLayoutMode.Max);
            subAssetGrid.GridRowLayout[0] = new(1, eGridLayoutMode.Max);
            subAssetGrid.ContentColour = new Colour(48, 48, 48);

            // Uses the same caption rule as the resource-change handler, and the label is kept in
            // mSubassetIconLabel so that handler can update it later.
            IProvideText provideText = documentWorkspace.Resource as IProvideText;
            string caption = provideText != null
                ? Language.GetString($"AssetName_Plural_{provideText.GetType().Name}")
                : Language.GetString("TextEditor_Documents");

            mSubassetIconLabel = new IconLabel()
            {
                Top = GUIMeasurement.DpiPixels(2),
                Left = GUIMeasurement.DpiPixels(5),
                Caption = caption,
                FontImagePath = "MenuIcons/icon_IDE_events.png"
            };

            subAssetGrid[0, 0].AddChildGadget(mSubassetIconLabel);

            // The add gadget is attached only when the resource provides text and has a command
            // for creating a new document; its offsets are set either way.
            if (provideText != null && provideText.CreateNewDocumentCommand != null)
                subAssetGrid[1, 0].AddChildGadget(CbView.AddFlowGadget);

            CbView.AddFlowGadget.Right = GUIMeasurement.DpiPixels(0);
            CbView.AddFlowGadget.Top = GUIMeasurement.DpiPixels(0);

            CbView.SelectionListBox.ScrollBars[0].ScrollBarFlags |= eScrollBarFlags.Visibility_Always;
            CbSymbols.SelectionListBox.ScrollBars[0].ScrollBarFlags |= eScrollBarFlags.Visibility_Always;

            Grid symbolsLabel = new(1, 1, "grid_container")
            {
                Height = GUIMeasurement.DpiPixels(22)
            };

            symbolsLabel.GridColumnLayout[0] = new(1, eGridLayoutMode.DPIPixels);
            symbolsLabel.GridRowLayout[0] = new(1, eGridLayoutMode.Max);
            symbolsLabel.ContentColour = new Colour(48, 48, 48);

            symbolsLabel[0, 0].AddChildGadget(new IconLabel()
            {
                Top = GUIMeasurement.DpiPixels(2),
                Left = GUIMeasurement.DpiPixels(5),
                LocalisationCaption = "TextEditor_Declarations",
                FontImagePath = "[\"intellisense_icon_font\", \"\uE905\"]"
            });

            // Because the indexer takes the column first, _cIdx counts rows here; the two bare
            // increments skip the padding rows 3 and 6.
            int _cIdx = 0;

            this[0, _cIdx++].AddChildGadget(assetButtonGrid);
            this[0, _cIdx++].AddChildGadget(assetGrid);
            this[0, _cIdx++].AddChildGadget(cbAssetTreeView);
            _cIdx++;
            this[0, _cIdx++].AddChildGadget(subAssetGrid);
            this[0, _cIdx++].AddChildGadget(CbView);
            _cIdx++;
            this[0, _cIdx++].AddChildGadget(symbolsLabel);
            this[0, _cIdx++].AddChildGadget(CbSymbols);

            // Both list-style combo boxes are switched to list box mode in this layout; the
            // horizontal branch makes no such call.
            CbView.SetListBoxMode();
            CbSymbols.SetListBoxMode();

            // Left keeps the splitter 2 DPI pixels from the left edge. Any other vertical
            // orientation also gets a 2-DPI-pixel right anchor, which Right already had.
            if (orientation == eSnappableWidgetOrientation.Left)
            {
                SplitterButton.Left = GUIMeasurement.DpiPixels(2);
                return; // Don't swap splitter button position
            }
            SplitterButton.Right = GUIMeasurement.DpiPixels(2);
        }
    }
}

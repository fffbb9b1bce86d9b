using System;
using System.Collections.Generic;
using System.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.GoTo;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.Drivers;

/// <summary>
/// Driver implementation for the GoTo Window that allows searching for asset types.
/// </summary>
public sealed class GoToTypeDriver : IGoToDriver
{
    /// <summary>
    /// Represents the UI side components of a result being presented by this driver.
    /// </summary>
    private sealed class DriverGadget : IDriverGadget
    {
        /// <summary>
        /// The pooled GUI tree plus lookups of its named children, found once at creation.
        /// </summary>
        public readonly GUIBase Gadget;
        public readonly Label NameLabel;
        public readonly Label TypeLabel;
        public readonly Image Icon;


        public DriverGadget( GUIBase _gadget )
        {
            Gadget = _gadget;
            NameLabel = _gadget.FindGadget<Label>( "caption" );
            TypeLabel = _gadget.FindGadget<Label>( "type" );
            Icon = _gadget.FindGadget<Image>( "icon" );
        }


        #region IDriverGadget

        /// <inheritdoc cref="IDriverGadget.NameTooltip" />
        public string NameTooltip { get; set; }

        /// <inheritdoc cref="IDriverGadget.CategoryCell" />
        public GUIBase CategoryCell => TypeLabel.parent;

        /// <inheritdoc cref="IDriverGadget.CategoryTooltip" />
        public string CategoryTooltip => null;

        /// <inheritdoc cref="IDriverGadget.NameCell" />
        public GUIBase NameCell => NameLabel.parent;

        #endregion
    }


    /// <summary>
    /// Represents a type result being presented by this driver.
    /// </summary>
    private sealed class DriverResult : GoToResult
    {
        public WorkspaceSymbol Symbol { get; }


        /// <summary>
        /// Every result gets the minimum date and a fixed score of 100, and the symbol kind's name
        /// serves as its category.
        /// </summary>
        public DriverResult( IGoToDriver driver, WorkspaceSymbol symbol ) : base( driver, DateTime.MinValue, 100, symbol.Name, symbol.Kind.ToString() )
        {
            Symbol = symbol;
        }
    }


    public string DriverName => "GoTo_Driver_Types";

    public string DriverDescription => "GoTo_Driver_Types_Description";

    // "GUI Pooling" - We don't want to keep recreating GoToGadgets every time we run a search, so
    // we keep them around and reuse them to make searching faster, so that's what this does.
    private readonly List<DriverGadget> gadgetPool;
    /// <summary>
    /// Counts the gadgets handed out for the current search; pool entries at or past this index are
    /// free for reuse.
    /// </summary>
    private int createdGadgets;


    public GoToTypeDriver()
    {
        gadgetPool = new List<DriverGadget>( 64 );
    }


    /// <inheritdoc cref="IGoToDriver.OnNewSearch" />
    public void OnNewSearch()
    {
        createdGadgets = 0;
    }


    /// <inheritdoc cref="IGoToDriver.FindResults" />
    public IEnumerable< GoToResult > FindResults( string query )
    {
        // Without a client for the "source.gml" scope, the search yields no results.
        LspClient client = LanguageManager.GetLspClientForTmScope( "source.gml" );

        if ( client == null )
        {
            yield break;
        }

        IEnumerable< WorkspaceSymbol > symbols;

        try
        {
            // Blocks on the server request; a failing request ends the search with no results
            // instead of throwing.
            symbols = client.AsyncRequestWorkspaceSymbols( query ).Result;
        }
        catch
        {
            yield break;
        }

        if ( symbols == null )
        {
            yield break;
        }

        foreach ( WorkspaceSymbol symbol in symbols )
        {
            yield return new DriverResult( this, symbol );
        }
    }


    /// <inheritdoc cref="IGoToDriver.GetSearchResultGadget" />
    public GUIBase GetSearchResultGadget( GoToResult _result )
    {
        if ( _result is not DriverResult result )
        {
            return null;
        }

        DriverGadget gadget;

        // Get a gadget from the pool if possible, or create a new one if needed.
        if ( gadgetPool.Count > createdGadgets )
        {
            // Reuses the next free pooled gadget instead of building a new layout.
            gadget = gadgetPool[createdGadgets];
        }
        else
        {
            List< IGadget > layoutGadgets = LayoutManager.CreateLayout( "GoTo_Resource_Driver" );

            // If the layout cannot be created, no gadget is returned and createdGadgets stays
            // unchanged.
            if ( ( layoutGadgets == null ) || !layoutGadgets.Any() )
            {
                return null;
            }

            gadget = new DriverGadget( layoutGadgets[0] as GUIBase );
            gadgetPool.Add( gadget );
        }

        // Counts pooled and new gadgets alike, so the next call picks the following pool slot.
        createdGadgets++;

        gadget.NameLabel.Caption = result.Name;
        gadget.TypeLabel.Caption = result.Category;
        gadget.Icon.FontImagePath = SymbolKindToFontImagePath( result.Symbol.Kind );
        // Tooltips are cleared so a reused gadget does not keep text from an earlier result.
        gadget.NameTooltip = "";

        // Hold a link to our parent driver gadget via our generic GUIBase object.
        gadget.Gadget.Tag = gadget;

        return gadget.Gadget;
    }


    /// <summary>
    /// Turn our symbol kind into an icon within the EvdaRen font library.
    /// </summary>
    /// <param name="kind">The symbol kind to lookup.</param>
    /// <returns>A fallback, as this has too many icons to enumerate.</returns>
    private string SymbolKindToFontImagePath( SymbolKind kind )
    {
        // Several kinds share an icon, and any kind not listed falls back to the default entry.
        return kind switch
        {
            SymbolKind.Function => "[\"intellisense_icon_font\", \"\uE903\"]",
            SymbolKind.Field => "[\"intellisense_icon_font\", \"\uE909\"]",
            SymbolKind.Variable => "[\"intellisense_icon_font\", \"\uE905\"]",
            SymbolKind.Property => "[\"intellisense_icon_font\", \"\uE909\"]",
            SymbolKind.Class => "[\"intellisense_icon_font\", \"\uE901\"]",
            SymbolKind.Enum => "[\"intellisense_icon_font\", \"\uE902\"]",
            SymbolKind.EnumMember => "[\"intellisense_icon_font\", \"\uE902\"]",
            SymbolKind.Constant => "[\"intellisense_icon_font\", \"\uE900\"]",
            _ => "[\"intellisense_icon_font\", \"\uE908\"]"
        };
    }


    /// <inheritdoc cref="IGoToDriver.UserSelectedResult" />
    public void UserSelectedResult( GoToResult _searchResult )
    {
        if ( _searchResult is not DriverResult result )
        {
            return;
        }

        // The symbol's file URI is turned into a file-system path before the asset is looked up.
        ResourceBase resource = LanguageManager.ResolveAssetFromPath( result.Symbol.Location.Location.Uri.GetFileSystemPath() );

        if ( resource == null )
        {
            return;
        }

        GUIBase view = DocumentWorkspaceManager.OpenExistingOrNew( resource ).GetPanelForAsset<GUIBase>( resource );

        // Make sure our document view is a standard code editor window.
        if ( view is TextEditorPanel tep )
        {
            OmniSharp.Extensions.LanguageServer.Protocol.Models.Position start = result.Symbol.Location.Location.Range.Start;
            OmniSharp.Extensions.LanguageServer.Protocol.Models.Position end = result.Symbol.Location.Location.Range.End;

            // Focus the document.
            IDE.WindowManager.SetFocus( tep );

            // The cursor and selection are applied once on the next pre-process, after the focus
            // change takes effect.
            WindowManager.OnPreProcess.DoOnce(
                delegate
                {
                    // The first call puts the cursor at the end of the target line (int.MaxValue
                    // column), and the second moves it to the symbol's start.
                    tep.Cursor.Set( start.Line, int.MaxValue, eCursorMode.Line );
                    tep.Cursor.Set( start.Line, start.Character, eCursorMode.Line );
                    tep.Selection.Set( start.Line, start.Character, end.Line, end.Character );
                    tep.Cursor.PushHistory();
                } );
        }
    }


    public void Dispose()
    {
        // Unused for now
    }
}

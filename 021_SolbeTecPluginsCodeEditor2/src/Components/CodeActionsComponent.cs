/*
 * Shows a feather icon in the gutter when the document has code actions whose range covers the
 * cursor, a tooltip naming the top action while the mouse rests on it, and a context menu of every
 * matching action. Each frame, RenderGutter records the icon column and the menu's desktop
 * position. OnMouseMove uses that column to set isHovering, which OnMouseDown reads. The quick-fix
 * hotkey and left clicks both reach OpenContextMenu, which opens at the position RenderGutter
 * stored last. Action titles are split on '/' into nested submenus, with a separator between
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Core.CoreOS.Input;

using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2.GUI;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;

namespace SolbeTec.Plugins.CodeEditor2.Components;

#region Documentation
// CodeActionsComponent.cs
//
// A simple Code Editor component which handles the display and registration of code actions, for example the lightbulb.
#endregion
public sealed class CodeActionsComponent : TextEditorComponent
{
    /// <summary>
    /// Used for parsing the title for menu entries.
    /// </summary>
    private sealed class MenuTracking
    {
        public ContextMenu Entry { get; }
        /// <summary>
        /// Submenus keyed by title segment, so actions sharing a prefix land in the same submenu.
        /// </summary>
        public Dictionary<string, MenuTracking> Children { get; }


        public MenuTracking( ContextMenu entry )
        {
            Entry = entry ?? throw new ArgumentNullException( nameof( entry ) );
            Children = new Dictionary<string, MenuTracking>();
        }


        /// <summary>
        /// Dictionary.Add throws on a name already present, so callers look the name up in Children
        /// first.
        /// </summary>
        public MenuTracking AddSubMenu( string name )
        {
            if ( name == null )
            {
                throw new ArgumentNullException( nameof( name ) );
            }

            var child = new MenuTracking( Entry.AddSubMenu( name ) );
            Children.Add( name, child );

            return child;
        }
    }


    /// <summary>
    /// Desktop position for the menu, set in RenderGutter: aligned with the icon's left edge and
    /// one line below the cursor line.
    /// </summary>
    private int menuX;
    private int menuY;

    /// <summary>
    /// Set by OnMouseMove when the pointer is over the icon on the cursor line. OnMouseDown reads
    /// it to decide whether a left click opens the menu.
    /// </summary>
    private bool isHovering;
    /// <summary>
    /// Content-relative x of the gutter rail, saved each RenderGutter for hit-testing in
    /// OnMouseMove.
    /// </summary>
    private float left;
    /// <summary>
    /// The most recently opened menu. RenderGutter checks its RequestDisabled flag while the panel
    /// is unfocused.
    /// </summary>
    private ContextMenu menu;
    private readonly ToolTip toolTip;
    private readonly TextureRef featherIcon;

    public override int Priority => 51;

    public override int GutterRail => 20;

    /// <summary>
    /// The gutter column is one native line height wide, so the square icon fits it.
    /// </summary>
    public override float GutterWidthPx => Panel.NativeLineHeight;


    public CodeActionsComponent( TextEditorPanel panel ) : base( panel )
    {
        ImageRef featherImg = ImageManager.Load( GUIStyle.ResolveGUIPath( FileAPIPath.Combine( "Feather", "Feather64.png" ) ) );
        featherIcon = TextureManager.Create( featherImg );

        toolTip = new ToolTip
        {
            ShowAnimation = false
        };
    }


    public override void Destroy()
    {
        toolTip.DeactivateToolTip( true );

        base.Destroy();
    }


    public override bool OnKeyDown( Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat )
    {
        if ( Hotkey.IsPressed( "OpenQuickFixMenu" ) )
        {
            OpenContextMenu();
            return true;
        }

        return false;
    }


    public override void RenderGutter( TimeSpan deltaTime, rect contentArea, TextEditorPanel.GutterRail rail, VirtualPage page )
    {
        float x = contentArea.left + rail.X;
        // Stored before the early return so the hover test has the column even when no icon is
        // drawn.
        left = x;

        // Don't bother showing if we don't have any code actions, the window is inactive, or the active context menu is this.
        if ( ( Document.CodeActions == null ) || Document.CodeActions.Count == 0 || ( !Panel.Focused && ( menu != null ) && menu.RequestDisabled ) )
        {
            return;
        }

        // Check if we have any actions available for this line, or this character on this line.
        if ( Document.CodeActions.Any( x => ( x.Line == Cursor.Line ) && ( x.CharacterStart <= Cursor.Character ) && ( x.CharacterEnd >= Cursor.Character ) ) )
        {
            float y = contentArea.y + page.ToVirtualLine( Cursor.Line ) * Panel.LineHeight;

            // Adds the panel's absolute content origin to make desktop coordinates, with y pushed
            // one line lower. For example, origin y 100, icon y 32 and line height 16 give menuY
            // 148.
            menuX = ( int )Panel.AbsoluteContentRect.x + ( int )x;
            menuY = ( int )Panel.AbsoluteContentRect.y + ( int )( y + Panel.LineHeight );

            Scene.DrawTexturedQuad( featherIcon, new point( x, y ), ( int )Panel.LineHeight, ( int )Panel.LineHeight, null );
        }
    }


    public override void OnMouseMove( float mousex, float mousey, eMouseButtons buttons )
    {

        if ( ( Document.CodeActions == null ) || ( IDE.WindowManager.ActiveWindow as ContextMenu != null ) )
        {
            isHovering = false;
            toolTip.DeactivateToolTip( true );
            return;
        }

        isHovering = false;

        rect wRect = Panel.Window.RelativeClipRect;
        rect cRect = Panel.Window.RelativeContentRect;

        // Converts the mouse position to content-local coordinates by subtracting the window clip
        // and content offsets, the same space that left was recorded in.
        int mX = ( int )Math.Floor( mousex - wRect.x - cRect.x );
        int mY = ( int )Math.Floor( mousey - wRect.y - cRect.y );

        if ( mX >= left && mX <= left + Panel.LineHeight )
        {
            // Check if we did end up on the line rather than below
            Panel.XyToLineColumn( mX, mY, out int line, out int _ );
            // The icon is only drawn on the cursor line, so a hover counts only when the pointer
            // is on that line; the column is discarded.
            if ( line == Cursor.Line )
            {
                if ( Document.CodeActions != null )
                {
                    // Among the actions covering the cursor, the one with the lowest Group
                    // supplies the tooltip, matching the first group in the menu.
                    DocumentCodeAction action = Document.CodeActions.Where( x => ( x.Line == Cursor.Line ) && ( x.CharacterStart <= Cursor.Character ) && ( x.CharacterEnd >= Cursor.Character ) ).MinBy( x => x.Group );

                    if ( action != null )
                    {
                        Hotkey hk = KeyboardShortcutManager.GetHotkeyByName( "OpenQuickFixMenu" );
                        // The raw title is shown, slashes and escapes included, followed by the
                        // hotkey's caption in parentheses.
                        toolTip.Caption = action.Title + " (" + hk.Caption + ")";
                        toolTip.ActivateToolTip();
                        isHovering = true;
                    }
                }
            }
        }

        if ( !isHovering )
        {
            toolTip.DeactivateToolTip( true );
        }
    }


    public override void OnFocusChanged( bool focus )
    {
        if ( focus == false )
        {
            isHovering = false;
            toolTip.DeactivateToolTip( true );
        }
    }


    public override void OnMouseDown( float mousex, float mousey, eMouseButtons buttons )
    {
        // Clearing hover means another click needs a fresh mouse move over the icon.
        if ( isHovering && buttons.HasFlag( eMouseButtons.Left ) )
        {
            OpenContextMenu();
            isHovering = false;
        }
    }


    private void OpenContextMenu()
    {
        toolTip.DeactivateToolTip( true );

        IReadOnlyList<DocumentCodeAction> actionDict = Panel?.Document?.CodeActions;

        if ( ( actionDict == null ) || ( actionDict.Count == 0 ) )
        {
            return;
        }

        menu = new ContextMenu()
        {
            FocusParent = Panel
        };

        MenuTracking tracking = new MenuTracking( menu );
        StringBuilder sb = new StringBuilder( 64 );
        bool found = false;

        GUIBase seperator = null;

        // Keeps actions on the cursor line whose character range includes the cursor column,
        // grouped by Group in ascending order.
        foreach ( var groupedEntries in actionDict
                              .Where( x => ( x.Line == Panel.Cursor.Line ) && ( x.CharacterStart <= Panel.Cursor.Character ) && ( x.CharacterEnd >= Panel.Cursor.Character ) )
                              .GroupBy( x => x.Group )
                              .OrderBy( x => x.Key ) )
        {
            found = true;
            bool wasAdded = false;

            foreach ( DocumentCodeAction action in groupedEntries )
            {
                MenuTracking current = tracking;

                // Split up the Title into distinct menu entry strings
                sb.Clear();
                // A backslash makes the next character literal, so an escaped slash stays part of
                // a name instead of splitting it.
                bool shouldEscape = false;
                List<string> path = new List<string>( 4 );

                string title = action.Title;

                // For example, 'Refactor/Rename\/Move' yields the path Refactor and Rename/Move.
                // Empty segments from a leading or doubled '/' are dropped, because only a
                // non-empty builder is added.
                foreach ( char c in title )
                {
                    if ( shouldEscape )
                    {
                        // Force a manual add now
                        shouldEscape = false;
                        sb.Append( c );
                    }
                    else if ( c == '\\' )
                    {
                        // Escape the next character
                        shouldEscape = true;
                    }
                    else if ( c == '/' )
                    {
                        if ( sb.Length > 0 )
                        {
                            path.Add( sb.ToString() );
                        }

                        sb.Clear();
                    }
                    else
                    {
                        sb.Append( c );
                    }
                }

                // Lastly do whatever that was left over from the title
                if ( sb.Length > 0 )
                {
                    path.Add( sb.ToString() );
                }

                // For all but the last entry, it becomes a submenu
                for ( int i = 0; i < ( path.Count - 1 ); i++ )
                {
                    // Each segment except the last walks to or creates a submenu, so 'Fix/A' and
                    // 'Fix/B' share one Fix submenu.
                    string str = path[i];

                    // Lookup if we already exist
                    if ( !current.Children.TryGetValue( str, out MenuTracking existing ) )
                    {
                        existing = current.AddSubMenu( str );
                    }

                    // And don't rebuild the new node
                    current = existing;
                }

                // The final segment becomes the clickable entry, and its handler awaits the
                // action's Apply.
                current.Entry.AddEntry( path[^1], null, null, async () => await action.Apply() );

                wasAdded = true;
            }

            if ( wasAdded )
            {
                // Only the most recent separator is held, so just the trailing one can be removed
                // below.
                seperator = tracking.Entry.AddSeparator();
            }
        }

        // Remove the trailing separator, because it looks dumb
        if ( seperator != null )
        {
            tracking.Entry.RemoveEntry( seperator );
        }

        // No code actions found, we don't manage?
        if ( !found )
        {
            // With nothing matched, the built menu is never activated.
            return;
        }

        menu.ActivateMenuAtDesktopPos( menuX, menuY, Panel );
    }
}

/*
 * Shows one workspace node as a single line in a story list. The line holds the node's story text,
 * a coloured block and the node's icon, and its caption is indented by level. The constructor
 * subscribes to node, node-window, language and mouse events, and most of these end in Refresh,
 * which rebuilds the caption, block colour and indentation. Selection is mirrored from the node
 * window into the story's SelectedEntries, and presses and releases are forwarded to the
 * workspace. RenderUnderlays draws the colour block and a fainter band across the row, while
 * RenderEvent draws the icon and the indented caption. Destroy removes the language, node and
 * node-window handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SolbeTec.Core.Utils.Language;
using SolbeTec.Core.Utils;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.DnD.Definitions;
using SolbeTec.Plugins.GMLVisual.Utils;
using SolbeTec.DnD.Styling;
using SolbeTec.GUI.Styles;
namespace SolbeTec.Plugins.GMLVisual.Gadgets.Story
{
    public class DnDStoryEntry : Label
    {
        /// <summary>
        /// Owning story. Its SelectedEntries is updated when selection changes, and its scroll
        /// value and clip rect drive ScrollIntoView.
        /// </summary>
        private readonly DnDStory m_story;

        /// <summary>
        /// Receives forwarded mouse presses and releases, pans to the node, and supplies the true
        /// and false chain colours.
        /// </summary>
        private readonly DnDWorkspace m_workspace;

        /// <summary>
        /// Read from the node window at construction. It is the source of the caption, icon and
        /// colour, and its change events trigger Refresh.
        /// </summary>
        private readonly DnDNode m_node;

        /// <summary>
        /// the actual indented position of the entry taking the icon into account
        /// </summary>
        int m_indentation;

        /// <summary>
        /// Set by GetColor in Refresh. RenderUnderlays overwrites its alpha on every call, so any
        /// alpha it came with is not what gets drawn.
        /// </summary>
        Colour m_blockColor;

        /// <summary>
        /// the node view this entry belongs to
        /// </summary>
        public DnDNodeWindow NodeWindow { get; private set; }

        /// <summary>
        /// The opacity of the drop section lines on the left
        /// </summary>
        [CSS("line_opacity", "the opacity of the line")]
        public int LineOpacity { get; set; }

        /// <summary>
        /// an opacity modifier when this node is selected
        /// </summary>
        [CSS("selected_opacity_modifier", "the opacity modifier when selected")]
        public int SelectedOpacityModifier { get; set; }
        
        /// <summary>
        /// Added once at every level, on top of the row height reserved for the icon.
        /// </summary>
        [CSS("first_indent", "the indentation size in pixels of the first indentation level")]
        public GUIMeasurement FirstIndentSize { get; set; }

        /// <summary>
        /// the indentation size in pixels
        /// </summary>
        [CSS("indent_size", "the indentation size in pixels")]
        public GUIMeasurement IndentSize { get; set; }
        
        /// <summary>
        /// Block colour when the node's apply-to target is not itself and it has no breakpoint.
        /// </summary>
        [CSS("applyto_color", "the color to use when the node is not applying to itself")]
        public Colour ApplyToColor { get; set; }
        
        /// <summary>
        /// Takes precedence over every other block colour in GetColor.
        /// </summary>
        [CSS("breakpoint_color", "the color to use when the node has a breakpoint")]
        public Colour BreakpointColor{ get; set; }

        public bool IsSelected
        {
            get { return m_isSelected; }
            // Setting this only marks the entry for rendering and does not touch SelectedEntries;
            // OnNodeSelectedChanged keeps the two in step.
            set
            {
                m_isSelected = value;
                RequireRender = true;
            }
        }

        /// <summary>
        /// how many levels in are we
        /// </summary>
        public int IndentLevel { get; set; }

        public override bool BlockShiftShortcuts => false;

        private bool m_isSelected;
        
        /// <summary>
        /// Requires a non-null node window, because the node is read from it first. Refresh runs
        /// before any handler is attached, so the caption and colour already exist.
        /// </summary>
        public DnDStoryEntry(DnDStory _story, DnDWorkspace _workspace, DnDNodeWindow _nodeWindow)
        {
            m_node = _nodeWindow.Node;
            m_story = _story;
            m_workspace = _workspace;
            HandleMouseEvents = true;
            Top = GUIMeasurement.NativePixels(0);
            StyleName = "dnd_story_entry";
            IndentLevel = 0;
            NodeWindow = _nodeWindow;
            
            Refresh();
            SolbeTec.Core.Utils.Language.OnLanguageUpdated.DoEveryTime(OnLanguageUpdated);
            // Single presses and left double clicks both go to EntryMouseDown, differing only in
            // the flag that is passed on to PanToNode.
            OnMouseDown.DoEveryTime((float _x, float _y, Core.Utils.eMouseButtons _b) => { EntryMouseDown(false, _b); });
            OnMouseUp.DoEveryTime((float _x, float _y, Core.Utils.eMouseButtons _b) => { EntryMouseUp(_b); });
            OnMouseLeftDoubleClick.DoEveryTime(
                (float _x, float _y, Core.Utils.eMouseButtons _b) => { EntryMouseDown(true, _b); });
            // Indentation is recomputed on every layout pass, since the height and DPI it depends
            // on can change after Refresh.
            OnLayoutUpdate.DoEveryTime(LayoutUpdate);
            
            m_node.OnInputAdded.DoEveryTime(OnInputAdded);
            m_node.OnInputRemoved.DoEveryTime(OnInputRemoved);
            m_node.OnInputChanged.DoEveryTime(OnInputChanged);
            m_node.OnNameOverridden.DoEveryTime(OnNameOverridden);
            NodeWindow.OnNodeSelectedChange.DoEveryTime(OnNodeSelectedChanged);
            // Breakpoint and disable changes alter both the caption and the colour, so they call
            // Refresh directly.
            m_node.OnBreakpointChanged.DoEveryTime(Refresh);
            m_node.OnNodeDisableChanged.DoEveryTime(Refresh);
        }
        
        /// <summary>
        /// Input additions, removals, value changes and name overrides can all change the story
        /// text, so each handler only calls Refresh. The index, height and value arguments are
        /// ignored.
        /// </summary>
        private void OnInputRemoved(int _index, float _heightchange)
        {
            Refresh();
        }

        private void OnInputAdded(int _index)
        {
            Refresh();
        }

        private void OnNameOverridden(string _name)
        {
            Refresh();
        }

        private void OnInputChanged(string _property,string _value)
        {
            Refresh();
        }
        
        private void OnLanguageUpdated()
        {
            Refresh();
        }

        /// <summary>
        /// called when a node somewhere has been selected / deselected
        /// </summary>
        /// <param name="_window"></param>
        /// <param name="_args"></param>
        private void OnNodeSelectedChanged(DnDNodeWindow _window, object[] _args)
        {
            // When the window's state already matches this entry's, nothing happens. Because of
            // this, the code here never adds to SelectedEntries twice or removes an entry that is
            // absent.
            if (_window.IsSelected == IsSelected)
                return;

            if (_window.IsSelected)
            {
                if (!IsSelected)
                {
                    IsSelected = true;
                    m_story.SelectedEntries.Add(this);
                }
                // Only entries in a selected window scroll, so selecting the node elsewhere brings
                // its story line into view.
                ScrollIntoView();
            }
            else
            {
                if (IsSelected)
                {
                    IsSelected = false;
                    m_story.SelectedEntries.Remove(this);
                }
            }

            RequireRender = true;
        }

        /// <summary>
        /// called when this entry item has been clicked
        /// </summary>
        private void EntryMouseDown(bool _doubleclick, Core.Utils.eMouseButtons _buttons)
        {
            // The workspace handles the press as if it were on the node window. Panning follows
            // only if the window ends up selected, so a press that deselects it does not move the
            // view.
            m_workspace.NodeMouseDown(NodeWindow, _buttons);
            if(NodeWindow.IsSelected)
                m_workspace.PanToNode(NodeWindow, _doubleclick);
        }

        private void EntryMouseUp(Core.Utils.eMouseButtons _buttons)
        {
            // The menu branch needs the release of a context menu gesture (a right click), as the
            // title bar's, read from SysFlags, and the button mask to lack MBRight. Every other
            // release goes to the workspace as a normal node mouse up.
            if ( ( ( int ) SysFlags & ( int ) eSysFlags.CANVAS_CONTEXT_MENU ) == ( int ) eSysFlags.CANVAS_CONTEXT_MENU && ( _buttons & Core.Utils.eMouseButtons.Right ) == 0 )
            {
                NodeWindow.IsSelected = true;
                ContextMenu?.Destroy();
                ContextMenu = NodeWindow.TitleBar.CreateContextMenu();
                ContextMenu.ActivateMenuAtDesktopPos( WindowManager.MouseX, WindowManager.MouseY, this, false );
            }
            else
                m_workspace.NodeMouseUp( NodeWindow, _buttons );
        }
        
        /// <summary>
        /// scrolls the parent story so that this entry is in view if it's not already
        /// </summary>
        private void ScrollIntoView()
        {
            // Top is the entry's offset inside the story, in the same pixel space as the scroll
            // value. For example, with top 300, height 20, scroll 200 and visible height 90, the
            // check 320 > 290 is true, so the story scrolls to 300.
            float top = Top.ToPixels(this);
            if (top < m_story.VerticalScrollValue)
            {
                m_story.Scroll(eGUIDirection.Vertical, top);
                return;
            }

            // Entries below the view also scroll to their own top, so they land at the top edge of
            // the view rather than the bottom.
            if (top + Height.value > (m_story.VerticalScrollValue + m_story.AbsoluteClipRect.h))
            {
                m_story.Scroll(eGUIDirection.Vertical, top);
            }
        }
        
        /// <summary>
        /// refreshes this story entry from the current node
        /// </summary>
        public void Refresh()
        {
            // The caption is rebuilt from the node each time, so the disabled suffix is never
            // appended twice.
            Caption = m_node.GetStory();
            // check if the node has been disabled
            if (m_node.DisableOutput)
            {
                Caption += " " + GetString("GMLVisualModule_NodeDisabled");
            }

            m_blockColor = GetColor( m_workspace, m_node);
            RecalcIndentation();
            RequireRender = true;
            if (parent != null)
                parent.RequireRender = true;
        }

        /// <summary>
        /// calculates how much indentation to apply for this specific node
        /// </summary>
        private void LayoutUpdate(bool _updated, Core.Utils.rect _contentArea, Core.Utils.rect _clipArea)
        {
            RecalcIndentation();
        }

        private void RecalcIndentation()
        {
            // Indentation equals row height (a square slot for the icon) plus the first indent
            // plus indent size times level, all at the entry's DPI. For example, height 20, first
            // indent 4, indent 12 and level 2 give 20 + 4 + 24 = 48.
            float dpiconvert = DPIPixelToScreenConversion;
            m_indentation = ( int ) ( Height.ToPixelsWithSpecificDpi( dpiconvert ) + FirstIndentSize.ToPixelsWithSpecificDpi(dpiconvert) + ( IndentSize.ToPixelsWithSpecificDpi(dpiconvert) * IndentLevel ) );
        }
        
        /// <summary>
        /// renders the lines showing where it will drop when dragging
        /// </summary>
        /// <param name="_builder"></param>
        /// <param name="_contentArea"></param>
        public void RenderUnderlays(Graphics.PrimitiveBuilder<Graphics.VertexFormatXYC> _builder, Core.Utils.rect _contentArea)
        {
            // Selected entries multiply the line opacity, capped at 255. For example, opacity 60
            // with modifier 3 gives 180, while modifier 5 gives 300, which is clamped to 255.
            m_blockColor.alpha = IsSelected ? Math.Min(255, LineOpacity * SelectedOpacityModifier) : LineOpacity;
            if (m_node.DisableOutput)
            {
                // Disabled nodes keep a third of that alpha.
                m_blockColor.alphaf *= 0.33f;
            }
          
            // A square block as wide as the row is tall, matching the icon slot.
            Graphics.Scene.DrawQuad(_contentArea.x, _contentArea.y, _contentArea.h, _contentArea.h, m_blockColor, _builder);
            // The rest of the row gets a band at a quarter of the block's alpha, starting one
            // pixel right of the square.
            m_blockColor.alphaf *= 0.25f;
            float newx = _contentArea.x + _contentArea.h;
            Graphics.Scene.DrawQuad(newx + 1, _contentArea.y, _contentArea.w - newx, _contentArea.h, m_blockColor, _builder);
        }
        

        protected override void RenderEvent(TimeSpan _deltatime, Core.Utils.rect _contentArea)
        {
            // draw the icon
            var icon = m_node.Icon;
            // The icon is inset 3 pixels from the left and 2 from the top, drawn 6 pixels smaller
            // than the row height, and sampled from the whole texture.
            Graphics.Scene.DrawTexturedQuadRegion(icon, new Core.Utils.rect(_contentArea.x + 3, _contentArea.y + 2, _contentArea.h - 6, _contentArea.h - 6), new Core.Utils.rect(0,0,icon.width,icon.height ));

            // Moves the caption start right past the icon slot and indents before the base label
            // draws it.
            _contentArea.x += m_indentation;
            _contentArea.w += m_indentation;
            
            base.RenderEvent(_deltatime, _contentArea);
        }

        /// <summary>
        /// Picks the block colour by priority: breakpoint first, then apply-to not self, then true
        /// chain, then false chain, and finally the node's style colour. Each branch returns a new
        /// Colour built from its source.
        /// </summary>
        Colour GetColor(DnDWorkspace _workspace, DnDNode _node)
        {
            if (_node.HasBreakpoint)
                return new Colour(BreakpointColor);

            if( !_node.ApplyTo.AppliesToSelf )
                return new Colour(ApplyToColor);

            if (_node.ActionType.HasFlag(eActionType.IsChainTrue))
                return new Colour(_workspace.TrueChainColor);
                
            if(_node.ActionType.HasFlag(eActionType.IsChainFalse))
                return new Colour(_workspace.FalseChainColor);

            return new Colour(_node.Styling.Color);
        }

        /// <summary>
        /// Removes each handler the constructor attached to the language event, the node and the
        /// node window. The node and window removals are skipped when the field is null.
        /// </summary>
        public override void Destroy()
        {
            SolbeTec.Core.Utils.Language.OnLanguageUpdated.Remove(OnLanguageUpdated);
            if (m_node != null)
            {
                m_node.OnInputAdded.Remove(OnInputAdded);
                m_node.OnInputRemoved.Remove(OnInputRemoved);
                m_node.OnInputChanged.Remove(OnInputChanged);
                m_node.OnNameOverridden.Remove(OnNameOverridden);
                m_node.OnBreakpointChanged.Remove(Refresh);
                m_node.OnNodeDisableChanged.Remove(Refresh);
            }

            if (NodeWindow != null)
            {
                NodeWindow.OnNodeSelectedChange.Remove(OnNodeSelectedChanged);
            }
            
            base.Destroy();
        }
    }
}

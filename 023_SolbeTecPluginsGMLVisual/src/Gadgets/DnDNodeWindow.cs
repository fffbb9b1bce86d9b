/*
 * Wraps one DnDNode in a window gadget inside a workspace, with a title bar in the top grid row
 * and the node's own panel in the row below. The window subscribes to the node's events for
 * inputs, name overrides, breakpoints, apply-to and comments, and responds by resizing itself,
 * restyling, rebuilding its input buttons, refreshing its story text and marking the workspace
 * modified. A node that begins a group owns a DnDNodeChain of child windows, and copying, hiding,
 * showing and searching walk that chain recursively. Mouse handlers find which edges lie under the
 * pointer, swap the resize cursor, and while the left button stays held they resize the window
 * within its minimum and maximum sizes and raise OnNodeResized. The layout is written to and read
 * back from XML attributes in DPI-independent units.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.GMLVisual.Utils;
using SolbeTec.TextEditor;
using static SolbeTec.Utils.SearchReplace;
using FendaRen;

namespace SolbeTec.Plugins.GMLVisual.Gadgets
{
    public class DnDNodeWindow : Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// Signature for the selection, collapse and reorder events; the selection event passes an
        /// empty argument array.
        /// </summary>
        public delegate void NodeStateChanged(DnDNodeWindow _window, object[] _args);
        public delegate void NodeWindowLocationChanged(DnDNodeWindow _window, float _deltaX, float _deltaY);
        /// <summary>
        /// _resizedUp is true when the top edge is dragged and false for the bottom edge;
        /// _heightDelta is the raw vertical mouse movement in pixels, so a positive value shrinks
        /// the window for the top edge but grows it for the bottom edge.
        /// </summary>
        public delegate void NodeWindowSizeChanged(DnDNodeWindow _window, bool _resizedUp, float _heightDelta);

        #region Layout CSS

        /// <summary>
        /// Name of the cursor last pushed to the window manager, compared against the wanted cursor
        /// to decide whether to swap it.
        /// </summary>
        string m_currentCursor = default;
        /// <summary>
        /// Handle returned by the window manager's AddCursor; NO_CURSOR (-1) means no cursor is
        /// currently pushed by this window.
        /// </summary>
        int m_cursorId = NO_CURSOR;
        const int NO_CURSOR = -1;

        #endregion

        #region Private

        /// <summary>
        /// Story text drawn to the right of the window; null for nodes without a layout that also
        /// apply to self.
        /// </summary>
        string m_nodeStory = null;

        bool m_isCollapsed;
        /// <summary>
        /// Edges currently under the pointer; the bits are combined, so Left|Top means the top-left
        /// corner.
        /// </summary>
        eResizeFlags m_resizeFlags;
        /// <summary>
        /// Set when the left button goes down over an edge, and kept until the button is released
        /// so the drag continues even if the pointer leaves the edge zone.
        /// </summary>
        bool m_clickedToResize;
        /// <summary>
        /// Mouse position of the last applied resize step; deltas are measured from here, and null
        /// outside a drag.
        /// </summary>
        point m_click;

        /// <summary>
        /// Frame drawn over the content in TintColor; set to null when TintFrame is given a blank
        /// name.
        /// </summary>
        GUIFrame m_tintFrame = new GUIFrame();

        /// <summary>
        /// Exists only for editable nodes with variable inputs; clicking it asks the node to add an
        /// input field.
        /// </summary>
        Button m_addInput;
        /// <summary>
        /// One remove button per variable input after the first; null while the node has a single
        /// variable input.
        /// </summary>
        IList<Button> m_removeButtons;

        /// <summary>
        /// Colour strip drawn in the post-render pass; it switches to the selected style only when
        /// the window is both collapsed and selected.
        /// </summary>
        readonly GUIBase m_colorDisplay = new GUIBase("dnd_node_window_selection") { StyleName = STYLE_NODE_COLOR };
        const string STYLE_NODE_COLOR_SELECTED = "dnd_node_window_color_selected";
        const string STYLE_NODE_COLOR = "dnd_node_window_color";

        #endregion

        #region Properties

        /// <summary>
        /// Owning module; its Workspace is used for pushing nodes below, marking changes, comments
        /// and cursor handling.
        /// </summary>
        public readonly DnDModule Module;

        /// <summary>
        /// True only while RestoreLayout is applying saved values.
        /// </summary>
        public bool RestoringLayout { get; private set; }

        //Layout+Style
        internal float AddInputOffset { get { return m_addInput != null ? GUILayout.CalculateValue(m_addInput.DPIPixelToScreenConversion, m_addInput.Left, 0f, 0f, 1f) : 0f; } }

        /// <summary>
        /// Cursor names read from CSS and handed to the window manager by SetCursorByResizeFlags;
        /// the diagonal ones are used for corner drags.
        /// </summary>
        [CSS("cursor_vertical", "The vertical resize cursor")]
        public string CursorVertical { get; set; }
        [CSS("cursor_horizontal", "The horizontal resize cursor")]
        public string CursorHorizontal { get; set; }
        [CSS("cursor_diagonal_top", "The top left diagonal resize cursor")]
        public string CursorDiagonalTop { get; set; }
        [CSS("cursor_diagonal_bottom", "The bottom left diagonal resize cursor")]
        public string CursorDiagonalBottom { get; set; }

        /// <summary>
        /// Its raw value sets how far outside an edge the grab zone reaches; the inside of each
        /// zone is a fixed 2 pixels.
        /// </summary>
        [CSS("resize_margin", "the resize margin")]
        public GUIMeasurement ResizeMargin { get; set; }
        /// <summary>
        /// Added to every computed window height, subtracted when placing the empty-chain notice,
        /// and it widens the bottom grab zone upward.
        /// </summary>
        [CSS("dropshadow_offset", "the dropshadow offset when collapsing the node")]
        public int DropshadowOffset { get; set; }
        [CSS("chain_branch_offset", "the vertical offset for branch chains")]
        public GUIMeasurement BranchChainOffset { get; set; }

        /// <summary>
        /// Added to the node panel's height to get the window height; three header heights plus the
        /// dropshadow is the fallback minimum height for nodes with a layout.
        /// </summary>
        [CSS("node_header_height", "the height of the node window header")]
        public GUIMeasurement HeaderHeight { get; set; }
        /// <summary>
        /// Gap between the window's right edge and the story text; also added into the right margin
        /// reserved for the story.
        /// </summary>
        [CSS("story_margin", "the margin from the right edge of the node to the story text")]
        public GUIMeasurement StoryMarginLeft { get; set; }
        [CSS("story_font", "the font for displaying the story")]
        public FontTTF StoryFont { get; set; }
        [CSS("story_color", "the color of the story text")]
        public Colour StoryColor { get; set; }
        /// <summary>
        /// Colour of the notice drawn when a group node's chain has no children.
        /// </summary>
        [CSS("notice_color", "the color of the any notice text")]
        public Colour NoticeColor { get; set; }

        /// <summary>
        /// Colour of the quad drawn over the whole content in the post-render pass when the node's
        /// output is disabled.
        /// </summary>
        [CSS("disabled_color", "the disabled color tint")]
        public Colour DisabledColor { get; set; }

        /// <summary>
        /// Assigning the tint also requests a render so the new colour shows at once.
        /// </summary>
        [CSS("tint_color", "the tint color")]
        public Colour TintColor { get { return m_tintColor; } set { m_tintColor = value; RequireRender = true; } }

        /// <summary>
        /// A blank name drops the frame, requesting a render only if a frame existed; otherwise the
        /// frame is created on demand, takes the window's frame sizes, and renders either now when
        /// its texture is loaded or once when it finishes loading.
        /// </summary>
        [CSS("tint_frame_name", "the tint frame")]
        public string TintFrame
        {
            get { return m_tintFrame != null ? m_tintFrame.FrameName : ""; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (m_tintFrame != null)
                    {
                        RequireRender = true;
                    }
                    m_tintFrame = null;
                    return;
                }
                if (m_tintFrame == null)
                {
                    m_tintFrame = new GUIFrame();
                }
                m_tintFrame.FrameName = value;
                m_tintFrame.Sizes = FrameSizes;
                if (m_tintFrame.FrameTexture.IsLoaded)
                {
                    RequireRender = true;
                }
                else
                {
                    // DoOnce so the deferred render fires a single time for this load.
                    m_tintFrame.FrameTexture.GetActualTexture().ImageRef.OnLoad.DoOnce((_img) =>
                    {
                        RequireRender = true;
                    });
                }

            }
        }
        private Colour m_tintColor;

        /// <summary>
        /// When unset, RenderCommentLink fills it with 16 DPI pixels before use.
        /// </summary>
        [CSS("comment_attach_point", "the y-axis point where the comment attaches to this node, from the top")]
        public GUIMeasurement CommentAttachPoint { get; set; }

        #endregion

        #region Node

        /// <summary>
        /// True only for group-beginning nodes, whose chain is created in InitNode.
        /// </summary>
        public bool HasChain { get { return NodeChain != null; } }
        public DnDNodeChain NodeChain { get; private set; }
        /// <summary>
        /// Assigned by outside code; ChainIndex and PasteNode both depend on it.
        /// </summary>
        public DnDNodeChain ParentChain { get; set; }

        /// <summary>
        /// Moves the change subscription from the old comment to the new one and points the new
        /// comment back at this window; returning early on the same value keeps the handler from
        /// being added twice.
        /// </summary>
        public DnDComment Comment
        {
            get { return m_comment; }
            set
            {
                if (m_comment == value)
                {
                    return;
                }

                if (m_comment != null)
                {
                    m_comment.OnCommentChanged.Remove(NodeCommentChanged);
                }

                m_comment = value;

                if (m_comment != null)
                {
                    m_comment.OnCommentChanged.DoEveryTime(NodeCommentChanged);
                    m_comment.Node = this;
                }
                else
                {
                    // Clearing the comment also clears the node's stored comment text and marks
                    // the workspace modified.
                    NodeCommentRemoved();
                }
            }
        }
        private DnDComment m_comment;



        /// <summary>
        /// Position in the parent chain, 0 when there is no parent chain, and -1 from IndexOf if
        /// this window is not in its parent's list.
        /// </summary>
        public int ChainIndex { get { return ParentChain?.Nodes?.IndexOf(this) ?? 0; } }

        /// <summary>
        /// -1 until set; RestoreLayout reads the previous entry of the workspace's AllNodes when
        /// this is above 0.
        /// </summary>
        public int GlobalIndex { get; set; } = -1;

        #endregion

        #region State

        /// <summary>
        /// Collapsing summarizes the attached comment using the current Height and disables the
        /// node panel and its input buttons; the window's own size is not changed here.
        /// </summary>
        public bool IsCollapsed
        {
            get { return m_isCollapsed; }
            set
            {
                if (value == m_isCollapsed)
                {
                    return;
                }
                m_isCollapsed = value;
                // The selected colour style depends on both flags, so the IsSelected setter
                // recomputes the same expression.
                m_colorDisplay.StyleName = value && IsSelected ? STYLE_NODE_COLOR_SELECTED : STYLE_NODE_COLOR;
                if (Comment != null)
                {
                    if (value)
                    {
                        Comment.Summarize(Height);
                    }
                    else
                    {
                        Comment.Unsummarize();
                    }
                }
                Node.RequestDisabled = value;
                if (m_addInput != null)
                {
                    m_addInput.RequestDisabled = value;
                    if (m_removeButtons != null)
                    {
                        foreach (var remove in m_removeButtons)
                        {
                            remove.RequestDisabled = value;
                        }
                    }
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsResizing
        {
            get { return m_isResizing; }
            private set
            {
                m_isResizing = value;
                OnPropertyChanged();
            }
        }
        bool m_isResizing;

        public bool IsReordering
        {
            get { return m_isReordering; }
            set
            {
                m_isReordering = value;
                OnPropertyChanged();
            }
        }
        bool m_isReordering = false;

        /// <summary>
        /// The style is computed before the field is stored; the selection event is thrown with an
        /// empty argument array only when listeners exist.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                if (m_isSelected == value)
                {
                    return;
                }
                m_colorDisplay.StyleName = value && IsCollapsed ? STYLE_NODE_COLOR_SELECTED : STYLE_NODE_COLOR;
                m_isSelected = value;
                // Requests a render only when the window is in the workspace's visible child area;
                // otherwise false is assigned.
                RequireRender = IsVisible(Module.Workspace.ChildSpaceArea);
                if (OnNodeSelectedChange.HasListeners)
                {
                    OnNodeSelectedChange.Throw(this, new object[] { });
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tests each of the four corners of the relative content rectangle and reports true as
        /// soon as one lies inside the area.
        /// </summary>
        private bool IsVisible(rect _area)
        {
            return _area.Contains(new point(RelativeContentRect.left, RelativeContentRect.top)) ||
                _area.Contains(new point(RelativeContentRect.left, RelativeContentRect.bottom)) ||
                _area.Contains(new point(RelativeContentRect.right, RelativeContentRect.top)) ||
                _area.Contains(new point(RelativeContentRect.right, RelativeContentRect.bottom));
        }

        bool m_isSelected;

        public readonly SolbeTec.DnD.DnDNode Node;
        /// <summary>
        /// Expanded height in pixels, kept apart from Height; it is what SaveLayout stores and what
        /// input addition and removal adjust.
        /// </summary>
        public float ActualHeight { get; private set; }
        public bool ReadOnly { get { return Node.ReadOnly; } }

        #endregion

        #region Events

        /// <summary>
        /// Weak event holders, so listeners registered through them do not keep this window alive
        /// by subscription alone.
        /// </summary>
        public WeakEventStruct<NodeWindowLocationChanged> OnNodeMoved = new WeakEventStruct<NodeWindowLocationChanged>();
        public WeakEventStruct<NodeStateChanged> OnNodeSelectedChange = new WeakEventStruct<NodeStateChanged>();
        public WeakEventStruct<NodeStateChanged> OnNodeCollapseChanged = new WeakEventStruct<NodeStateChanged>();
        public WeakEventStruct<NodeStateChanged> OnNodeBeginReorder = new WeakEventStruct<NodeStateChanged>();
        public WeakEventStruct<NodeStateChanged> OnNodeCompleteReorder = new WeakEventStruct<NodeStateChanged>();
        public WeakEventStruct<NodeWindowSizeChanged> OnNodeResized = new WeakEventStruct<NodeWindowSizeChanged>();

        #endregion

        #region Constructor
        /// <summary>
        /// Module and Node are assigned before InitNode because it reads both, and AdaptToNode runs
        /// last because it needs the title bar's minimum width.
        /// </summary>
        public DnDNodeWindow(SolbeTec.DnD.DnDNode _node, DnDModule _module) : base("dnd_node_window", "grid_container")
        {
            StyleName = "dnd_node_window";

            // The post-render pass draws the colour strip and the disabled overlay on top of the
            // normal content.
            OnPostRender.DoEveryTime(Window_OnPostRender);

            OnRender.DoEveryTime(RenderNode);

            Module = _module;
            Node = _node;
            GlobalIndex = -1;
            InitNode();

            m_colorDisplay.ContentColour = _node.Styling.Color;
            AddChildGadget(m_colorDisplay);

            TitleBar = new DnDNodeTitleBar(this);
            _node.StyleName = "dnd_node_window_panel";
            GridResizeMode = eGridResizeMode.AlignToLeft;
            // Row 0 sizes to the title bar, row 1 takes the remaining height for the node panel.
            GridRowLayout = new GridLayout[]
            {
                new GridLayout(0.0f, eGridLayoutMode.Auto),
                new GridLayout(1.0f, eGridLayoutMode.Star)
            };
            AddChildGadget(TitleBar, 0, 0, 1, 1);
            AddChildGadget(_node, 1, 0, 1, 1);
            // Double-clicking the title bar pans the workspace to this window.
            TitleBar.OnMouseLeftDoubleClick.DoEveryTime((_x, _y, _bs) =>
            {
                Module.Workspace.PanToNode(this, true);
            });

            OnMouseDown.DoEveryTime(Window_OnMouseDown);
            OnMouseMove.DoEveryTime(Window_OnMouseMove);
            OnMouseUp.DoEveryTime(Window_OnMouseUp);
            OnLeave.DoEveryTime(Window_OnMouseLeave);
            // Forced removal drops the cursor even if a resize drag is still in progress.
            OnDestroyed.DoEveryTime((_d) =>
            {
                RemoveCursor(true);
            });

            // The reorder flag follows this window's own begin and complete events, so whoever
            // throws them drives IsReordering.
            OnNodeBeginReorder.DoEveryTime((_child, _objs) =>
            {
                IsReordering = true;
            });
            OnNodeCompleteReorder.DoEveryTime((_child, _objs) =>
            {
                IsReordering = false;
            });

            Language.OnLanguageUpdated.DoEveryTime(OnLanguageUpdated);

            AdaptToNode(_node);
        }

        /// <summary>
        /// Wires the node's events and builds the chain and input buttons that depend on the node's
        /// flags.
        /// </summary>
        private void InitNode()
        {
            // The help tag is the last dotted segment of the qualified name, lowercased: a name
            // ending in ".SetSpeed" yields "action_setspeed".
            if (Node.QualifiedName.StartsWith("EvdaRen Games"))
            {
                var split = Node.QualifiedName.Split('.');
                HelpTag = "Action_" + split.Last();
                HelpTag = HelpTag.ToLower();
            }
            SetNodeStory();
            Node.OnNameOverridden.DoEveryTime(Node_NameOverridden);
            Node.OnInputChanged.DoEveryTime(Node_ArgumentChanged);
            Node.OnBreakpointChanged.DoEveryTime(Node_BreakpointChanged);
            Node.OnNodeDisableChanged.DoEveryTime(Node_DisabledChanged);
            Node.OnInputAdded.DoEveryTime(Node_InputAdded);
            Node.OnInputRemoved.DoEveryTime(Node_InputRemoved);

            Node.OnCommentUpdated.DoEveryTime(Node_CommentUpdated);

            // The apply-to handler is called once with an empty property name to set the initial
            // style.
            if (Node.ActionProperties.HasFlag(SolbeTec.DnD.DnDNode.eActionProperties.CAN_APPLY_TO))
            {
                Node.ApplyTo.OnApplyToChanged.DoEveryTime(Node_ApplyToChanged);
                Node_ApplyToChanged("");
            }
            // Runs after the apply-to style is set, so a breakpoint style overrides it.
            if (Node.HasBreakpoint)
            {
                Node_BreakpointChanged();
            }
            if (Node.ActionType.HasFlag(SolbeTec.DnD.Definitions.eActionType.BEGIN_GROUP))
            {
                // Any earlier chain is emptied before a fresh one is created for this window.
                if (NodeChain != null)
                {
                    NodeChain.RemoveAllNodes();
                }
                NodeChain = new DnDNodeChain(Module, this);
                // Updates the empty-chain notice every time the chain's node list changes.
                NodeChain.NodeListChanged.DoEveryTime(SetChainEmptyNotice);
                SetChainEmptyNotice();
            }

            if (!ReadOnly && Node.ActionProperties.HasFlag(SolbeTec.DnD.DnDNode.eActionProperties.VARIABLE_INPUTS))
            {
                // An existing add button is destroyed so repeated initialisation does not leave
                // duplicates.
                if (m_addInput != null)
                {
                    m_addInput.Destroy();
                }
                m_addInput = new Button();
                m_addInput.StyleName = "dnd_button_add_input";
                // The click only asks the node to add a field; the window reacts through the
                // node's OnInputAdded event.
                m_addInput.OnButtonClick.DoEveryTime(Node.AddInputField);
                AddGadget(m_addInput);
                CreateRemoveButtons();
            }
            OnPropertyChanged(nameof(Node));
        }

        #endregion

        #region Cleanup
        /// <summary>
        /// The comment gadget is a child of the workspace, not of this window, so it has to be
        /// removed separately.
        /// </summary>
        public void RemovedFromWorkspace()
        {
            if (Comment != null)
            {
                Module.Workspace.RemoveGadget(Comment);
            }
        }

        /// <summary>
        /// Re-adds an existing comment gadget, or asks the workspace to build one when only the
        /// node holds comment text.
        /// </summary>
        public void AddedToWorkspace()
        {
            if (Comment != null)
            {
                Module.Workspace.AddChildGadget(Comment);
            }
            else if (Node.Comment != null)
            {
                Module.Workspace.AddComment(this);
            }
        }

        public void NodePositionChanged()
        {
            // Keeps the comment gadget following the window after moves and resizes.
            Comment?.UpdatePosition();
        }

        public void OpenManualPage()
        {
            Command.execute("show_ide_help", new object[] { HelpTag });
        }

        /// <summary>
        /// Writes edited comment text back into the node and flags the workspace as modified.
        /// </summary>
        private void NodeCommentChanged(DnDComment _comment, string _text)
        {
            Node.Comment = _text;
            Module.Workspace.SetModified(true, true);
        }
        private void NodeCommentRemoved()
        {
            Node.Comment = null;
            Module.Workspace.SetModified(true, true);
        }

        private void Node_DisabledChanged()
        {
            RequireRender = true;
            Module.Workspace.SetModified(true, true);
        }
        /// <summary>
        /// With an override name, the window widens to fit the title bar and raises its minimum
        /// width if needed; a null name restores the minimum width captured in AdaptToNode and
        /// widens to it if narrower. E.g. title minimum 180, width 150, original minimum 120 gives
        /// width 180 and MinWidth 180.
        /// </summary>
        private void Node_NameOverridden(string _name)
        {
            SetNodeStory();
            RequireRender = true;
            if (_name != null)
            {
                float minWidth = TitleBar.GetMinimumWidth();
                float width = Width.ToPixels(this);
                float actualWidth = Math.Max(minWidth, width);
                Width = new GUIMeasurement(actualWidth, eGUIMeasurementMode.Pixels);
                if (MinWidth == null || minWidth > m_originalMinWidth.ToPixels(this))
                {
                    MinWidth = new GUIMeasurement(minWidth, eGUIMeasurementMode.Pixels);
                }
            }
            else
            {
                MinWidth = m_originalMinWidth;

                if (Width.ToPixels(this) < MinWidth.ToPixels(this))
                {
                    Width = m_originalMinWidth;
                }
            }
        }

        /// <summary>
        /// Target height is node height plus header plus dropshadow: 200 + 24 + 4 = 228. At
        /// ActualHeight 210 the nodes below are pushed by 18 and the window grows to 228; at 240
        /// only MinHeight rises to 228 and the node relays out.
        /// </summary>
        private void Node_InputAdded(int _index)
        {
            float targetHeight = Node.ActualHeight + HeaderHeight.ToPixels(this) + DropshadowOffset;
            if (ActualHeight < targetHeight)
            {
                Module.Workspace.PushBelowNodes(this, targetHeight - ActualHeight);
                ActualHeight = targetHeight;
                Height = new GUIMeasurement(targetHeight, eGUIMeasurementMode.Pixels);
                MinHeight = Height;
            }
            else
            {
                MinHeight = new GUIMeasurement(targetHeight, eGUIMeasurementMode.Pixels);
                Node.DirtyLayout();
            }

            CreateRemoveButtons();
            SetNodeStory();
            Module.Workspace.SetModified(true, true);
        }


        /// <summary>
        /// The node reports the height change; the window height, ActualHeight and the nodes below
        /// all move by that same amount, and the minimum height is recomputed from the node's new
        /// height.
        /// </summary>
        private void Node_InputRemoved(int _index, float _heightChange)
        {
            MinHeight = new GUIMeasurement(Node.ActualHeight + HeaderHeight.ToPixels(this) + DropshadowOffset,
                eGUIMeasurementMode.Pixels);
            Height = new GUIMeasurement(ActualHeight + _heightChange, eGUIMeasurementMode.Pixels);
            ActualHeight = Height.ToPixels(this);
            Module.Workspace.PushBelowNodes(this, _heightChange);

            CreateRemoveButtons();
            SetNodeStory();
            Module.Workspace.SetModified(true, true);
        }

        /// <summary>
        /// Rebuilds the remove buttons: the list is created once there is more than one variable
        /// input and torn down at exactly one; in every other case all existing buttons are
        /// destroyed and recreated.
        /// </summary>
        private void CreateRemoveButtons()
        {
            if (Node.VariableInputCount > 1 && m_removeButtons == null)
            {
                m_removeButtons = new List<Button>();
            }
            else if (Node.VariableInputCount == 1 && m_removeButtons != null)
            {
                // Iterates a copy so buttons can be removed from the list during the loop.
                foreach (var remove in m_removeButtons.ToList())
                {
                    remove.Destroy();
                    m_removeButtons.Remove(remove);
                }
                m_removeButtons = null;
                return;
            }
            if (m_removeButtons == null)
            {
                return;
            }
            foreach (var remove in m_removeButtons.ToList())
            {
                remove.Destroy();
                m_removeButtons.Remove(remove);
            }
            // Starts at 1 so the first input never gets a remove button: with 3 inputs, buttons
            // are made for fields 1 and 2.
            for (int i = 1; i < Node.VariableInputCount; i++)
            {
                GUIBase field = Node.GetInputField(i);
                if (field != null)
                {
                    Button remove = new Button() { StyleName = "dnd_button_remove_input", Tag = field }; ;
                    // Declared as null first so the handler can refer to itself and unsubscribe
                    // once its button is destroyed.
                    LayoutUpdateEvent onLayoutUpdate = null;
                    onLayoutUpdate = (_upd, _cont, _clip) =>
                    {
                        if (remove.Destroyed)
                        {
                            field.OnLayoutUpdate.Remove(onLayoutUpdate);
                            return;
                        }
                        if (!_upd)
                        {
                            return;
                        }
                        // Aligns the button with its field, measured from the window's top and
                        // divided by the absolute scale to get unscaled pixels; returning when
                        // unchanged avoids a layout update on every pass.
                        var target = new GUIMeasurement((field.AbsoluteContentRect.top - AbsoluteContentRect.top) / Layout.AbsoluteScale, eGUIMeasurementMode.Pixels);
                        if (remove.Top == target)
                        {
                            return;
                        }
                        remove.Top = target;
                        UpdateLayout();
                    };
                    field.OnLayoutUpdate.DoEveryTime(onLayoutUpdate);
                    remove.OnButtonClick.DoEveryTime(() =>
                    {
                        // The index is looked up at click time, so it stays right after other
                        // buttons are removed; +1 because list entry 0 belongs to field 1.
                        Node.RemoveInputField(m_removeButtons.IndexOf(remove) + 1);
                    });
                    m_removeButtons.Add(remove);
                    AddGadget(remove, 0);
                }
            }
        }

        /// <summary>
        /// Defers the resize and story refresh to the next post-input pass; the registration
        /// removes itself after running once.
        /// </summary>
        private void OnLanguageUpdated()
        {
            if (Node == null)
            {
                return;
            }
            SystemWeakEventRegistration<PostInputEvent> registration_onPostInput = null;
            registration_onPostInput = WindowManager.OnPostInput.DoEveryTime(() =>
            {
                if (Node == null)
                {
                    return;
                }
                AdaptToNode(Node);
                SetNodeStory();
                registration_onPostInput?.Remove();
            });
        }

        #endregion

        #region Rendering
        /// <summary>
        /// Draws content, then the tint frame, the empty-chain notice and the story text, both
        /// placed to the right of the window.
        /// </summary>
        private void RenderNode(TimeSpan _deltatime, rect _contentarea)
        {
            RenderContent(_deltatime, _contentarea);

            if (m_tintFrame != null && m_tintFrame.Valid)
            {
                m_tintFrame.RenderFrame(_contentarea.x, _contentarea.y,
                    _contentarea.w, _contentarea.h,
                    TintColor,
                    DPIPixelToScreenConversion);
            }

            FontTTFforDPI font = StoryFont.FontForCurrentDPI();
            if (m_showEmptyNotice)
            {
                // The notice sits 4 pixels right of the right edge, bottom-aligned to the window
                // bottom minus the dropshadow.
                TextRenderer.DrawText(Language.GetString("GMLVisualEditor_EmptyChain"),
                    Left.ToPixels(this) + Width.ToPixels(this) + 4,
                    Top.ToPixels(this) + Height.ToPixels(this) - DropshadowOffset,
                    font, eFontAlign.Left, eFontAlign.Bottom, NoticeColor);
            }

            // Story text is skipped whenever a comment is attached. In Always mode it is drawn; in
            // Collapsed mode only for nodes without a layout or collapsed windows; in any other
            // mode not at all.
            if (Node.ShowStory && Comment == null)
            {
                bool drawStory = DnDModule.Preferences.StoryMode == DnDModule.DnDPreferences.eStoryMode.Always;
                if (DnDModule.Preferences.StoryMode == DnDModule.DnDPreferences.eStoryMode.Collapsed)
                {
                    drawStory = !Node.HasLayout || IsCollapsed;
                }
                if (drawStory && !string.IsNullOrEmpty(m_nodeStory))
                {
                    // Vertically centred on the header, or bottom-aligned to that line when the
                    // empty-chain notice is also shown.
                    TextRenderer.DrawText(m_nodeStory,
                        Left.ToPixels(this) + Width.ToPixels(this) + StoryMarginLeft.ToPixels(this),
                        Top.ToPixels(this) + (int)(HeaderHeight.ToPixels(this) * 0.5f),
                        font, eFontAlign.Left, m_showEmptyNotice ? eFontAlign.Bottom : eFontAlign.Middle, StoryColor);
                }
            }
        }

        public void Window_OnPostRender(TimeSpan _deltatime, rect _contentarea)
        {
            if (!m_colorDisplay.Destroyed)
            {
                // The strip's render rectangle is relative, so it is shifted by the content area's
                // origin before rendering.
                rect prc = m_colorDisplay.RenderRect;
                prc.x += _contentarea.x;
                prc.y += _contentarea.y;
                m_colorDisplay.RenderContent(_deltatime, prc);
            }

            if (Node.DisableOutput)
            {
                Scene.DrawQuad(_contentarea.x, _contentarea.y, _contentarea.w, _contentarea.h, DisabledColor);
            }
        }

        /// <summary>
        /// Adds a curve to the builder from the window's right edge at CommentAttachPoint to the
        /// comment's link point; the link point's x is taken as an offset from the attach x, its y
        /// as an offset from the comment's top.
        /// </summary>
        public void RenderCommentLink(PrimitiveBuilder<VertexFormatXYC> _builder)
        {
            if (Comment == null || Comment.RequestDisabled)
            {
                return;
            }
            int softness = DnDModule.Preferences.ChainSoftness;
            int thickness = DnDModule.Preferences.ChainThickness;
            if (CommentAttachPoint == null)
            {
                CommentAttachPoint = GUIMeasurement.DpiPixels(16);
            }

            float attachX = Left.ToPixels(this) + Width.ToPixels(this);
            float attachY = Top.ToPixels(this) + CommentAttachPoint.ToPixels(this);
            point linkPoint = Comment.GetLinkAttachPoint();
            float commentX = attachX + linkPoint.x;
            float commentY = Comment.Top.ToPixels(this) + linkPoint.y;
            // Falls back to light gray when the workspace defines no comment chain colour.
            var colour = Module.Workspace.CommentChainColor ?? Colour.LightGray;
            Scene.DrawBezierCurve(new Vector2(attachX, attachY), new Vector2(commentX, commentY),
                1.0f, thickness, softness, false, colour, _builder);
        }

        #endregion

        #region Node Chain
        /// <summary>
        /// Depth-first search through this chain and every nested chain below it.
        /// </summary>
        public bool ContainsNode(DnDNodeWindow _window)
        {
            if (!HasChain) return false;

            if (NodeChain.Nodes.Contains(_window)) return true;

            foreach (var node in NodeChain.Nodes)
            {
                if (node.ContainsNode(_window))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a new node of the same qualified name in the target document, matches input
        /// count, arguments, apply-to and comment, then copies the window geometry and all chained
        /// children. Returns null when the node cannot be created; children that fail to copy are
        /// left out.
        /// </summary>
        public DnDNodeWindow CopyNode(DnDModule _targetModule)
        {
            SolbeTec.DnD.DnDNode tNode;
            if (!SolbeTec.DnD.DnDNode.CreateNew(Node.QualifiedName, _targetModule.Document, out tNode))
            {
                Log.WriteLine(eLog.Error, $"Can't copy node '{Node.QualifiedName}'");
                return null;
            }

            // Adds VariableInputCount minus one fields: for 3, the checks 1<3 and 2<3 pass and 3<3
            // stops after two additions.
            int vi = 1;
            while (vi++ < Node.VariableInputCount)
            {
                tNode.AddInputField();
            }

            tNode.SetArguments(Node.GetArguments());

            // Only a non-self target is copied, as either a resource or an expression.
            if (!Node.ApplyTo.AppliesToSelf)
            {
                if (Node.ApplyTo.ApplyToResource)
                {
                    tNode.ApplyTo.Resource = Node.ApplyTo.Resource;
                }
                else
                {
                    tNode.ApplyTo.Expression = Node.ApplyTo.Expression;
                }
            }
            tNode.Comment = Node.Comment;

            var retVal = new DnDNodeWindow(tNode, _targetModule)
            {
                ActualHeight = this.ActualHeight,
                Left = Left,
                Top = Top,
                Height = Height,
                Width = Width,
            };
            // Collapsing goes through the title bar, the same path RestoreLayout and
            // HighlightSearchResult use.
            if (IsCollapsed)
            {
                retVal.TitleBar.SetCollapsed(IsCollapsed);
            }
            if (HasChain)
            {
                foreach (var child in NodeChain.Nodes)
                {
                    var childCopy = child.CopyNode(_targetModule);
                    if (childCopy != null)
                    {
                        // -1 as the index for each child copy, so children are added in their
                        // original order.
                        retVal.NodeChain.AddNode(childCopy, -1, false);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Collapses every descendant through its title bar, deepest first; this window's own state
        /// is untouched.
        /// </summary>
        public void HideChildren()
        {
            if (HasChain && NodeChain.Nodes.Any())
            {
                foreach (var node in NodeChain.Nodes)
                {
                    node.HideChildren();
                    node.TitleBar.SetCollapsed(true);
                }
            }
        }
        public void ShowChildren()
        {
            if (HasChain && NodeChain.Nodes.Any())
            {
                foreach (var node in NodeChain.Nodes)
                {
                    node.ShowChildren();
                    node.TitleBar.SetCollapsed(false);
                }
            }
        }

        /// <summary>
        /// Below inserts right after this window, Above takes this window's index and shifts it
        /// down, and any other zone puts the copy first in this window's own chain. Nothing happens
        /// without a parent chain.
        /// </summary>
        public void PasteNode(DnDNodeWindow _copy, eDropZone _zone)
        {
            if (ParentChain == null)
            {
                return;
            }
            switch (_zone)
            {
                case eDropZone.Below:
                    ParentChain.AddNode(_copy, ChainIndex + 1, false);
                    break;
                case eDropZone.Above:
                    ParentChain.AddNode(_copy, ChainIndex, false);
                    break;
                default:
                    NodeChain.AddNode(_copy, 0, false);
                    break;
            }
        }
        #endregion

        #region Layout
        /// <summary>
        /// Sizes are multiplied by ScreenToDPIPixelConversion and written with the invariant
        /// culture, so the file is independent of screen scale and locale. Height comes from
        /// ActualHeight, and the collapsed attribute is written only when true.
        /// </summary>
        public void SaveLayout(XmlDocument _xmldoc, XmlElement el)
        {
            float scale = ScreenToDPIPixelConversion;

            el.SetAttribute("hash", Node.UniqueHash);
            el.SetAttribute("left", (Left.ToPixels(this) * scale).ToString(CultureInfo.InvariantCulture));
            el.SetAttribute("top", (Top.ToPixels(this) * scale).ToString(CultureInfo.InvariantCulture));
            el.SetAttribute("width", (Width.ToPixels(this) * scale).ToString(System.Globalization.CultureInfo.InvariantCulture));
            el.SetAttribute("height", (ActualHeight * scale).ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (IsCollapsed)
            {
                el.SetAttribute("collapsed", true.ToString());
            }
        }

        /// <summary>
        /// Reads values back in DPI pixels, keeps each window at or below the previous node and at
        /// least its minimum size, then applies collapse and moves the comment.
        /// </summary>
        public void RestoreLayout(XmlElement _node)
        {
            RestoringLayout = true;
            if (_node.HasAttribute("left"))
            {
                Left = GUIMeasurement.DpiPixels(float.Parse(_node.GetAttribute("left"), System.Globalization.CultureInfo.InvariantCulture));
            }
            if (_node.HasAttribute("top"))
            {
                float top = float.Parse(_node.GetAttribute("top"), System.Globalization.CultureInfo.InvariantCulture);
                // When the previous node's height from the workspace exceeds the stored top, that
                // height is used: stored 100 with previous 140 puts Top at 140.
                if (GlobalIndex > 0)
                {
                    float height = Module.Workspace.GetHeightOf(Module.Workspace.AllNodes[GlobalIndex - 1]);
                    if (height > top)
                    {
                        Top = new GUIMeasurement(height, eGUIMeasurementMode.Pixels);
                    }
                    else
                    {
                        Top = GUIMeasurement.DpiPixels(top);
                    }
                }
                else
                {
                    Top = GUIMeasurement.DpiPixels(top);
                }
            }
            // A missing width attribute parses as 0, so the larger of the stored minimum and the
            // title bar minimum is used.
            float minWidth = Math.Max(MinWidth.value, TitleBar.GetMinimumWidth());
            float width = _node.HasAttribute("width") ? float.Parse(_node.GetAttribute("width"), CultureInfo.InvariantCulture) : 0;

            if (minWidth >= width)
            {
                Width = new GUIMeasurement(minWidth, eGUIMeasurementMode.Pixels);
            }
            else
            {
                Width = GUIMeasurement.DpiPixels(width);
            }

            // Height is restored only for nodes with a layout, converted to screen pixels and
            // raised to MinHeight if smaller.
            if (Node.HasLayout && _node.HasAttribute("height"))
            {
                ActualHeight = float.Parse(_node.GetAttribute("height"), System.Globalization.CultureInfo.InvariantCulture) * DPIPixelToScreenConversion;
                ActualHeight = Math.Max(ActualHeight, MinHeight.ToPixels(this));
                Height = new GUIMeasurement(ActualHeight, eGUIMeasurementMode.Pixels);
            }
            if (_node.HasAttribute("collapsed"))
            {
                // Collapse is applied after sizes so ActualHeight already holds the expanded
                // height.
                TitleBar.SetCollapsed(bool.Parse(_node.GetAttribute("collapsed")));
            }
            RestoringLayout = false;
            NodePositionChanged();
        }

        #endregion

        #region Interaction

        /// <summary>
        /// Leaving the window clears the resize cursor unless a drag is in progress.
        /// </summary>
        private void Window_OnMouseLeave(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            RemoveCursor(false);
        }

        /// <summary>
        /// Acts only when a cursor is pushed and either no drag is running or removal is forced;
        /// zero flags make SetCursorByResizeFlags drop the cursor.
        /// </summary>
        private void RemoveCursor(bool _force = false)
        {
            if (m_cursorId != NO_CURSOR && (!m_clickedToResize || _force))
            {
                m_resizeFlags = 0;
                SetCursorByResizeFlags(m_resizeFlags);
                IsResizing = false;
            }
        }

        /// <summary>
        /// Width is the larger of the title bar minimum and the node's width, and MinWidth takes
        /// the node's minimum when that is larger; the result is stored as m_originalMinWidth for
        /// Node_NameOverridden. Heights are not touched while collapsed.
        /// </summary>
        private void AdaptToNode(SolbeTec.DnD.DnDNode _node)
        {
            float minWidth = TitleBar.GetMinimumWidth();
            float width = _node.ActualWidth;
            float actualWidth = Math.Max(minWidth, width);
            Width = new GUIMeasurement(actualWidth, eGUIMeasurementMode.Pixels);
            if (_node.MinWidth != null && minWidth < _node.MinWidth.value)
            {
                MinWidth = _node.MinWidth;
            }
            else
            {
                MinWidth = new GUIMeasurement(minWidth, eGUIMeasurementMode.Pixels);
            }

            m_originalMinWidth = MinWidth;

            if (!IsCollapsed)
            {
                if (_node.HasLayout)
                {
                    Height = new GUIMeasurement(_node.ActualHeight + HeaderHeight.ToPixels(this) + DropshadowOffset,
                        eGUIMeasurementMode.Pixels);
                }
                else
                {
                    Height = new GUIMeasurement(HeaderHeight.ToPixels(this) + DropshadowOffset,
                    eGUIMeasurementMode.Pixels);
                }
                ActualHeight = Height.ToPixels(this);
            }
            if (_node.MinHeight != null)
            {
                MinHeight = new GUIMeasurement(_node.MinHeight.ToPixels(this) + HeaderHeight.ToPixels(this) + DropshadowOffset,
                    eGUIMeasurementMode.Pixels);
            }
            else if (_node.HasLayout)
            {
                // Fallback minimum for nodes with a layout but no minimum height: header 24 and
                // dropshadow 4 give 76.
                MinHeight = new GUIMeasurement(HeaderHeight.ToPixels(this) * 3 + DropshadowOffset,
                    eGUIMeasurementMode.Pixels);
            }

            UpdateLayout();
        }

        private GUIMeasurement m_originalMinWidth;

        /// <summary>
        /// Any press on the window selects it.
        /// </summary>
        private void Window_OnMouseDown(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            IsSelected = true;
        }

        /// <summary>
        /// While dragging, resizes by the pointer's movement since the last applied step; otherwise
        /// updates the hover cursor and starts a drag when the left button goes down over an edge.
        /// </summary>
        private void Window_OnMouseMove(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (m_clickedToResize)
            {
                // Releasing the left button ends the drag even if no mouse-up reached this window.
                if (!_buttons.HasFlag(eMouseButtons.Left))
                {
                    m_clickedToResize = false;
                    m_click = null;
                    return;
                }

                float dltX = _mousex - m_click.x;
                float dltY = _mousey - m_click.y;

                if (dltX != 0)
                {
                    if (m_resizeFlags.HasFlag(eResizeFlags.Left))
                    {
                        //make sure we don't go lower than the minimum width
                        //This can happen from mouse speed, where we move too fast and do this skipping the MinWidth
                        if (Width.ToPixels(this) - dltX <= MinWidth.ToPixels(this) && dltX > 0)
                        {
                            // Clamps to the minimum: width 200, minimum 150 and dltX 80 give dltX
                            // 50, so Left moves by 50 and the width becomes 150.
                            dltX = Width.ToPixels(this) - MinWidth.ToPixels(this);
                        }
                        //make sure we don't go higher than the maximum width
                        //This can happen from mouse speed, where we move too fast and do this skipping the MaxWidth
                        if (MaxWidth != null && Width.ToPixels(this) - dltX >= MaxWidth.ToPixels(this) && dltX < 0)
                        {
                            dltX = Width.ToPixels(this) - MaxWidth.ToPixels(this);
                        }
                        if (dltX != 0)
                        {
                            // Left-edge drags move Left and shrink Width by the same amount so the
                            // right edge stays put.
                            Left = new GUIMeasurement(Left.ToPixels(this) + dltX, eGUIMeasurementMode.Pixels);
                            Width = new GUIMeasurement(Width.ToPixels(this) - dltX, eGUIMeasurementMode.Pixels);
                            // The click point advances only when a step is applied, so movement
                            // blocked at a limit is still counted from the old point.
                            m_click.x = _mousex;
                            NodePositionChanged();
                        }
                    }
                    else if (m_resizeFlags.HasFlag(eResizeFlags.Right))
                    {
                        //make sure we don't go lower than the minimum width
                        //This can happen from mouse speed, where we move too fast and do this skipping the MinWidth
                        if (Width.ToPixels(this) + dltX <= MinWidth.ToPixels(this) && dltX < 0)
                        {
                            dltX = MinWidth.ToPixels(this) - Width.ToPixels(this);
                        }
                        //make sure we don't go higher than the maximum width
                        //This can happen from mouse speed, where we move too fast and do this skipping the MaxWidth
                        if (MaxWidth != null && Width.ToPixels(this) + dltX >= MaxWidth.ToPixels(this) && dltX > 0)
                        {
                            dltX = MaxWidth.ToPixels(this) - Width.ToPixels(this);
                        }
                        if (dltX != 0)
                        {
                            // Right-edge drags change only Width, with the minimum width as a
                            // floor.
                            Width = new GUIMeasurement(Math.Max(MinWidth.ToPixels(this),
                                Width.ToPixels(this) + dltX), eGUIMeasurementMode.Pixels);
                            m_click.x = _mousex;
                            NodePositionChanged();
                        }
                    }
                }
                if (dltY != 0)
                {
                    if (m_resizeFlags.HasFlag(eResizeFlags.Top))
                    {
                        //first check if we're not going lower than the minimum height
                        if (Height.ToPixels(this) - dltY <= MinHeight.ToPixels(this) && dltY > 0)
                        {
                            dltY = Height.ToPixels(this) - MinHeight.ToPixels(this);
                        }
                        //make sure we don't go higher than the maximum height
                        //This can happen from mouse speed, where we move too fast and do this skipping the maxHeight
                        if (MaxHeight != null && (Height.ToPixels(this) - dltY) >= MaxHeight.ToPixels(this) && dltY < 0)
                        {
                            dltY = Height.ToPixels(this) - MaxHeight.ToPixels(this);
                        }
                        if (dltY != 0)
                        {
                            // Top-edge drags move Top and shrink Height by the same amount;
                            // ActualHeight is kept in step so a save records the new height.
                            Top = new GUIMeasurement(Top.ToPixels(this) + dltY, eGUIMeasurementMode.Pixels);
                            Height = new GUIMeasurement(Height.ToPixels(this) - dltY, eGUIMeasurementMode.Pixels);
                            ActualHeight = Height.ToPixels(this);
                            m_click.y = _mousey;
                            if (OnNodeResized.HasListeners)
                            {
                                OnNodeResized.Throw(this, true, dltY);
                            }
                        }
                    }
                    else if (m_resizeFlags.HasFlag(eResizeFlags.Bottom))
                    {
                        //make sure we don't go lower than the minimum height
                        //This can happen from mouse speed, where we move too fast and do this skipping the minHeight
                        if (Height.ToPixels(this) + dltY <= MinHeight.ToPixels(this) && dltY < 0)
                        {
                            dltY = MinHeight.ToPixels(this) - Height.ToPixels(this);
                        }
                        //make sure we don't go higher than the maximum height
                        //This can happen from mouse speed, where we move too fast and do this skipping the maxHeight
                        if (MaxHeight != null && (Height.ToPixels(this) + dltY) >= MaxHeight.ToPixels(this) && dltY > 0)
                        {
                            dltY = MaxHeight.ToPixels(this) - Height.ToPixels(this);
                        }
                        if (dltY != 0)
                        {
                            Height = new GUIMeasurement(Math.Max(MinHeight.ToPixels(this),
                                Height.ToPixels(this) + dltY), eGUIMeasurementMode.Pixels);
                            ActualHeight = Height.ToPixels(this);
                            m_click.y = _mousey;
                            if (OnNodeResized.HasListeners)
                            {
                                OnNodeResized.Throw(this, false, dltY);
                            }
                        }
                    }
                }
                // Returning here skips edge detection for the rest of the drag, so the cursor
                // stays fixed.
                return;
            }
            // With neither the workspace nor this window receiving input focus, the cursor is
            // cleared and nothing else happens.
            if (!Module.Workspace.SysFlags.HasFlag(eSysFlags.GetsInputFocus) && !SysFlags.HasFlag(eSysFlags.GetsInputFocus))
            {
                RemoveCursor(false);
                return;
            }

            if (!ReadOnly)
            {
                m_resizeFlags = GetResizeFlags(_mousex, _mousey);
                SetCursorByResizeFlags(m_resizeFlags);
                // A drag begins on a move event where the left button is down and was not down on
                // the previous move.
                IsResizing = m_resizeFlags == 0 ? false : true;

                if (m_previousMouseButtons == eMouseButtons.None && _buttons.HasFlag(eMouseButtons.Left))
                {
                    m_clickedToResize = true;
                    m_click = new point(_mousex, _mousey);
                }
            }
            // The previous button state is recorded only outside a drag, since the drag path
            // returns early.
            m_previousMouseButtons = _buttons;
        }


        eMouseButtons m_previousMouseButtons = eMouseButtons.None;

        /// <summary>
        /// Ends any drag; the cursor is removed only when neither the workspace nor the window has
        /// input focus.
        /// </summary>
        private void Window_OnMouseUp(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            m_clickedToResize = false;
            m_click = null;
            if (!Module.Workspace.SysFlags.HasFlag(eSysFlags.GetsInputFocus) && !SysFlags.HasFlag(eSysFlags.GetsInputFocus))
            {
                RemoveCursor(false);
            }
        }

        /// <summary>
        /// Compares against the raw values of Left, Top, Width and Height. With left 100 and margin
        /// 6, x from 94 to 102 with y within 2 pixels of the window's span gives Left. Vertical
        /// flags apply only to expanded windows with a layout and are OR-ed in to form corners.
        /// </summary>
        private eResizeFlags GetResizeFlags(float _mousex, float _mousey)
        {
            float left = Left.value;
            float right = left + Width.value;
            float top = Top.value;
            float bot = top + Height.value;

            eResizeFlags retVal = 0;
            //The left to right resize check
            if (_mousex >= left - ResizeMargin.value &&
                _mousex <= left + 2 &&
                _mousey >= top - 2 && _mousey <= bot + 2)
            {
                retVal = eResizeFlags.Left;//L
            }
            else if (_mousex >= right - 2 &&
                     _mousex <= right + ResizeMargin.value &&
                     _mousey >= top - 2 && _mousey <= bot + 2)
            {
                retVal = eResizeFlags.Right;//R
            }

            //check if the node is not collapsed and has a layout
            if (!IsCollapsed && Node.HasLayout)
            {
                //check for the top to bottom resize check
                if (_mousey >= top - ResizeMargin.value && _mousey <= top + 2
                        && _mousex >= left - 2 && _mousex <= right + 2)
                {
                    retVal |= eResizeFlags.Top;//To
                }
                else if (_mousey >= bot - 2 - DropshadowOffset &&
                     _mousey <= bot + ResizeMargin.value && _mousex >= left - 2 && _mousex <= right + 2)
                {
                    retVal |= eResizeFlags.Bottom;//Bo
                }
            }

            return retVal;
        }

        /// <summary>
        /// Maps the edge flags to a cursor name, removes the pushed cursor when the name differs,
        /// and pushes the new one when it is non-empty and none is pushed; zero flags leave an
        /// empty name, which only removes.
        /// </summary>
        private void SetCursorByResizeFlags(eResizeFlags _flags)
        {
            //don't set the cursor when we're selecting many nodes in the space area
            if (Module.Workspace.m_selectionRectangle != null)
            {
                return;
            }
            string cursor = string.Empty;
            switch (_flags)
            {
                // Top-left and bottom-right share one diagonal, top-right and bottom-left the
                // other.
                case eResizeFlags.Left | eResizeFlags.Top:
                case eResizeFlags.Right | eResizeFlags.Bottom:
                    cursor = CursorDiagonalTop;
                    break;
                case eResizeFlags.Right | eResizeFlags.Top:
                case eResizeFlags.Left | eResizeFlags.Bottom:
                    cursor = CursorDiagonalBottom;
                    break;
                case eResizeFlags.Top:
                case eResizeFlags.Bottom:
                    cursor = CursorVertical;
                    break;
                case eResizeFlags.Left:
                case eResizeFlags.Right:
                    cursor = CursorHorizontal;
                    break;
            }

            //remove the cursor if the currentCursor is not the same as the cursor we want to apply
            if (cursor != m_currentCursor && m_cursorId != NO_CURSOR)
            {
                Module.Package.WindowManager.RemoveCursor(m_cursorId);
                m_cursorId = NO_CURSOR;
            }

            //We don't need to add any cursor because the cursor is empty or we already have a cursor
            if (m_cursorId != NO_CURSOR || string.IsNullOrEmpty(cursor))
            {
                return;
            }
            m_cursorId = Module.Package.WindowManager.AddCursor(cursor);
            m_currentCursor = cursor;
        }
        #endregion

        #region DnDNode.Methods/Events
        /// <summary>
        /// Argument changes can alter the story text, so it is rebuilt before marking the workspace
        /// modified.
        /// </summary>
        private void Node_ArgumentChanged(string _value, string _s)
        {
            SetNodeStory();
            Module.Workspace.SetModified(true, true);
        }

        /// <summary>
        /// A breakpoint style takes precedence; clearing it falls back to the normal or apply-to
        /// style.
        /// </summary>
        private void Node_BreakpointChanged()
        {
            if (Node.HasBreakpoint)
            {
                StyleName = "dnd_node_window_breakpoint";
            }
            else
            {
                StyleName = Node.ApplyTo.AppliesToSelf ? "dnd_node_window_normal" : "dnd_node_window_applyto";
            }
            Module.Workspace.SetModified(false, true);
        }

        /// <summary>
        /// Ignored while a breakpoint is set, so the breakpoint style stays visible.
        /// </summary>
        private void Node_ApplyToChanged(string _property)
        {
            if (Node.HasBreakpoint)
            {
                return;
            }
            if (!Node.ApplyTo.AppliesToSelf)
            {
                StyleName = "dnd_node_window_applyto";
            }
            else
            {
                StyleName = "dnd_node_window_normal";
            }
            RequireRender = true;
        }

        /// <summary>
        /// Copies the node's comment text into the attached comment gadget.
        /// </summary>
        private void Node_CommentUpdated()
        {
            m_comment.Text = Node.Comment;
        }
        #endregion

        #region Search

        /// <summary>
        /// A result with an argument index of 0 or above goes to the node; otherwise the comment
        /// handles it, with the window expanded first. Returns null when neither applies.
        /// </summary>
        internal DocumentView HighlightSearchResult(Result _result)
        {
            DocumentView retVal = null;
            if (_result.DnDArgIndex >= 0)
            {
                retVal = Node.HighlightSearchResult(_result);
            }
            else if (m_comment != null)
            {
                //expand this node if it's collapsed
                if (IsCollapsed)
                {
                    TitleBar.SetCollapsed(false);
                }
                retVal = m_comment.HighlightSearchResult(_result);
            }
            return retVal;
        }

        #endregion

        /// <summary>
        /// Nodes without a layout that apply to self show no story and reserve no margin; otherwise
        /// the right margin is set to the story's width plus StoryMarginLeft so the text fits
        /// beside the window.
        /// </summary>
        private void SetNodeStory()
        {
            if (!Node.HasLayout && Node.ApplyTo.AppliesToSelf)
            {
                m_nodeStory = null;
                MarginRight = null;
                return;
            }
            //set the story margin to a little bit over the Story text
            m_nodeStory = Node.GetStory();
            MarginRight = GUIMeasurement.DpiPixels(StoryFont.FontForCurrentDPI().GetWidth(m_nodeStory, 0) + StoryMarginLeft.value);
        }

        /// <summary>
        /// An empty chain reserves one font line of bottom margin for the notice; the notice flag
        /// is derived from that margin.
        /// </summary>
        private void SetChainEmptyNotice()
        {
            if (HasChain && NodeChain.Nodes.Count == 0)
            {
                MarginBottom = GUIMeasurement.DpiPixels(StoryFont.FontForCurrentDPI().FontHeight);
            }
            else
            {
                MarginBottom = null;
            }
            m_showEmptyNotice = MarginBottom != null;
        }

        private bool m_showEmptyNotice = false;

        #region Rendering Internal

        /// <summary>
        /// When no render target exists, one is enabled just long enough to render the window once,
        /// and both flags are reset afterward.
        /// </summary>
        internal TextureRef GetTexture()
        {
            if (!UseRenderTarget || m_RenderTarget == null)
            {
                UseRenderTarget = true;
                RequireRender = true;
                RenderWithRenderTarget(new TimeSpan());
                RequireRender = false;
                UseRenderTarget = false;
            }
            return m_RenderTarget;
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string _propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_propertyName));
        }

        /// <summary>
        /// Detaches the language handler and two node handlers, clears the node's comment, destroys
        /// the comment gadget and disposes the chain before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            Language.OnLanguageUpdated.Remove(OnLanguageUpdated);
            if (Node != null)
            {
                Node.OnInputChanged.Remove(Node_ArgumentChanged);
                Node.OnCommentUpdated.Remove(Node_CommentUpdated);
                Node.Comment = null;
            }
            if (Comment != null)
            {
                Comment.Destroy();
                // Going through the Comment setter clears the node's comment and marks the
                // workspace modified.
                Comment = null;
            }
            if (HasChain)
            {
                NodeChain.Dispose();
            }
            base.Destroy();
        }

        /// <summary>
        /// Created in the constructor; it supplies the minimum width used in sizing and performs
        /// collapsing through SetCollapsed.
        /// </summary>
        public readonly DnDNodeTitleBar TitleBar;
    }
}

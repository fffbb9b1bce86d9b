/*
 * Draws one toolbox category of drag-and-drop actions as a grid of square buttons under an
 * expandable header, and turns mouse input on that grid into hover, press, drag, double-click and
 * drop behaviour. UpdateHeight derives the column count and the category height from the container
 * width. MouseOverCategory and RenderCategory then walk the same row-and-column layout to hit-test
 * and paint, so the two must stay in step. Per-button states sit in an array parallel to
 * VisibleActions and are indexed by m_mouseFocusIndex. A press publishes the action's qualified
 * name through the static DnDWorkspace.DragActions, which mouse-up, double-click and drop later
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;

namespace SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox
{
    internal class DnDCategoryRenderer : ExpandableCategory
    {
        /// <summary>
        /// Marks that no button is under the mouse. Indexes are still range-checked before use,
        /// because VisibleActions can be replaced while a focus index is held.
        /// </summary>
        private const int INVALID = -1;

        /// <summary>
        /// Static, so every category shares these two icons. They are restyled before each button
        /// is drawn, and their margins set the grid spacing for all instances.
        /// </summary>
        private static readonly DnDActionIcon m_bg = new DnDActionIcon(false);
        private static readonly DnDActionIcon m_bgOutline = new DnDActionIcon(true);

        /// <summary>
        /// One state per visible action, in the same order. The array is reallocated whenever
        /// VisibleActions is set to a non-null list, which discards any hover or active state.
        /// </summary>
        private eActionState[] m_states;
        private int m_mouseFocusIndex = INVALID;
        /// <summary>
        /// Set by a left press on a valid button and cleared on mouse-up. While it is true, hover
        /// tracking stops and DragRenderCategory draws the held icon.
        /// </summary>
        private bool m_dragging;

        private IList<DnDAction> m_visibleActions;

        public IList<DnDAction> VisibleActions
        {
            get => m_visibleActions;
            set
            {
                // Any assignment forces a redraw, and expanding is allowed only when at least one
                // action is visible. Null stores the null list and returns before m_states is
                // touched.
                RequireRender   = true;
                AllowExpand     = value != null && value.Any();
                m_visibleActions = value;
                
                if (value == null)
                {
                    return;
                }
                
                m_states = new eActionState[m_visibleActions.Count];

                foreach (DnDAction action in value)
                {
                    // An icon whose texture is still loading requests one more redraw when its
                    // image arrives, so it does not stay blank.
                    if (!action.IconTexture.IsLoaded)
                    {
                        action.IconTexture.GetActualTexture().ImageRef.OnLoad.DoOnce(_image =>
                        {
                            RequireRender = true;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// When false, a category with no visible actions shrinks to zero height and is disabled in
        /// UpdateHeight.
        /// </summary>
        public bool AllowEmpty { get; set; }
        
        /// <summary>
        /// The full action set, which drops add to in place. The constructor gives VisibleActions
        /// its own copy of this list, so later additions here do not change that copy.
        /// </summary>
        public IList<DnDAction> AllActions { get; private set; }

        private readonly GUI.Gadgets.ToolTip m_toolTip;
        private readonly DnDToolbox m_toolbox;
        private readonly bool m_allowAddByDrop;

        [CSS("icon_margin", "the margin from the action icon to the edges of the button", eCSSMode.BOTH)]
        public int IconMargin { get; set; }
        
        /// <summary>
        /// Column count, written only by GetActionListHeight. It stays 0 until a height update has
        /// laid out a non-empty, expanded list, and at 0 both hit-testing and rendering return
        /// early.
        /// </summary>
        private int m_actionsPerRow;
        public readonly string Name;
        
        /// <summary>
        /// Registers every render, mouse and drag handler and starts the category expanded. It then
        /// fills VisibleActions with a copy of _actions and subscribes to the toolbox's section
        /// changes. Drop handling is wired only when _allowAddByDrop is true.
        /// </summary>
        public DnDCategoryRenderer(DnDToolbox _toolbox, string _name, IList<DnDAction> _actions, bool _allowAddByDrop)
        {
            base.StyleName = "dnd_category";
            
            OnRender.DoEveryTime(RenderCategory);
            OnMouseOver.DoEveryTime(MouseOverCategory);
            OnMouseDown.DoEveryTime(MouseDownCategory);
            // A press on the header selects this category without the loading and read-only checks
            // that MouseDownCategory applies.
            OnHeaderMouseDown.DoEveryTime((_mousex, _mousey, _buttons) => m_toolbox.SelectedSection = this);
            OnMouseUp.DoEveryTime(MouseUpCategory);
            OnLeave.DoEveryTime(MouseLeaveCategory);
            OnDragRender.DoEveryTime(DragRenderCategory);
            OnBeginDrag.DoEveryTime(DragBegin);
            OnMouseLeftDoubleClick.DoEveryTime(MouseDoubleClick);
            OnMouseSlowLeftDoubleClick.DoEveryTime(MouseDoubleClick);
            AllowDrag       = true;
            DragReceiveEvents = true;
            ToggleCollapseCategory(false);
            
            m_toolTip       = new GUI.Gadgets.ToolTip { StyleName = "dnd_toolbox_action_tooltip" };
            Name            = LocalisationCaption = _name;
            AllActions      = _actions;
            m_toolbox       = _toolbox;
            // Each category subscribes here, so one selection change restyles all of them: the
            // chosen category as selected and every other one as plain.
            m_toolbox.OnSelectedSectionChange.DoEveryTime(SelectedSection_Change);
            m_allowAddByDrop = _allowAddByDrop;
            VisibleActions        = new List<DnDAction>(_actions);

            if (m_allowAddByDrop)
            {
                OnWillAcceptDragGadget.DoEveryTime(Category_AcceptDragAction);
                OnPreviewDropTarget.DoEveryTime(Category_EnsureDropTarget);
                OnGadgetDropped.DoEveryTime(Category_ActionDropped);
            }

            // The shared background frame may still be loading; if so, this instance redraws once
            // when the image arrives.
            if (!m_bg.Frame.FrameTexture.IsLoaded)
            {
                m_bg.Frame.FrameTexture.GetActualTexture().ImageRef.OnLoad.DoOnce(_image =>
                {
                    RequireRender = true;
                });
            }
        }

        private void SelectedSection_Change(DnDCategoryRenderer _section)
        {
            StyleName = this == _section ? "dnd_category_selected" : "dnd_category";
        }

        /// <summary>
        /// For each dragged name, looks up the matching action in the toolbox's current mode and
        /// adds it to AllActions. Unknown names and actions already present are skipped. The shared
        /// drag list is then emptied so the same names are not added twice.
        /// </summary>
        private void Category_ActionDropped(List<GUIBase> _draggadgets, float _mousex, float _mousey)
        {
            foreach (string actionName in DnDWorkspace.DragActions)
            {
                DnDAction associatedAction = DnDToolbox.AllActions[m_toolbox.Mode].FirstOrDefault(_a => _a.QualifiedName == actionName);

                if (associatedAction != null && !AllActions.Contains(associatedAction))
                {
                    AllActions.Add(associatedAction);
                }
            }

            DnDWorkspace.DragActions = new string[] { };
        }

        /// <summary>
        /// Offers this category as the drop target only when Category_AcceptDragAction accepts;
        /// otherwise it returns null.
        /// </summary>
        private GUIBase Category_EnsureDropTarget(List<GUIBase> _draggadgets, float _mousex, float _mousey)
        {
            return Category_AcceptDragAction(_draggadgets, _mousex, _mousey) ? this : null;
        }

        private bool Category_AcceptDragAction(List<GUIBase> _draggadgets, float _mousex, float _mousey)
        {
            if (!m_allowAddByDrop)
            {
                return false;
            }

            // Accepts only while a drag carries at least one action name; a null or empty array
            // refuses.
            return DnDWorkspace.DragActions != null && DnDWorkspace.DragActions.Length != 0;
        }

        /// <summary>
        /// Only while a button is held, draws that action's background and icon at the drag
        /// position, in a square of the preferred maximum action size. It then asks the toolbox to
        /// scroll up for the pointer and, if that reports false, to scroll down.
        /// </summary>
        private void DragRenderCategory(System.TimeSpan _deltatime, rect _contentarea, GUIBase _droptargetgadget)
        {
            if (!m_dragging)
            {
                return;
            }

            if (m_mouseFocusIndex != INVALID && VisibleActions.Count > m_mouseFocusIndex && m_mouseFocusIndex >= 0)
            {                
                //  This prevents the actions being dragged
                //  from drawing in the codeeditor desktop and workspace
                foreach (DnDModule module in DnDModule.Modules)
                {
                    DnDWorkspace workspace = module.Workspace;

                    if (WindowManager.MouseIsOverGadget(workspace, WindowManager.MouseX, WindowManager.MouseY))
                    {
                        int desktop = m_toolbox.Module.Package.WindowManager.FindContainingDesktop(workspace);
                        TabItem item = m_toolbox.Module.Package.WindowManager.FindContainingWorkspace(this);

                        // Drawing is skipped only when the workspace under the mouse is on the
                        // desktop the mouse is over, and the toolbox is either floating or its
                        // containing tab is pressed.
                        if (desktop >= 0 && desktop == WindowManager.MouseOverDesktopID && (m_toolbox.IsFloating || (item != null && item.Pressed)))
                        {
                            return;
                        }
                    }
                }
                
                DnDAction action = VisibleActions[m_mouseFocusIndex];
                float size      = DnDModule.Preferences.MaxActionSize;
                rect back_area  = new rect(_contentarea.x, _contentarea.y, size, size);
                RenderActionBackground(_deltatime, back_area, eActionState.Normal, action.Styling.Color);

                // The icon is inset by IconMargin on each side: a size of 48 with a margin of 4
                // gives a 40 by 40 icon at (x+4, y+4).
                rect icon_area  = new rect(_contentarea.x + IconMargin, _contentarea.y + IconMargin,
                    size - (IconMargin * 2), size - (IconMargin * 2));
                Scene.DrawTexturedQuadRegion(action.IconTexture, icon_area, new rect(0, 0, action.IconTexture.width, action.IconTexture.height));
                
                if (!m_toolbox.ScrollUp(new point(WindowManager.MouseX, WindowManager.MouseY)))
                {
                    m_toolbox.ScrollDown(new point(WindowManager.MouseX, WindowManager.MouseY));
                }
            }
        }

        /// <summary>
        /// Always ends a drag. With no valid focused button, a release that is not a right-button
        /// release shows the context menu with no action. Otherwise the button goes back to Normal
        /// and the menu opens for that action.
        /// </summary>
        private void MouseUpCategory(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            m_dragging = false;

            if (m_mouseFocusIndex == INVALID || m_states.Length <= m_mouseFocusIndex || m_mouseFocusIndex < 0)
            {
                if (SysFlags.HasFlag(eSysFlags.CONTEXT_MENUS) &&
                    !_buttons.HasFlag(eMouseButtons.Right))
                {
                    m_toolbox.ShowContextMenu(null);
                }
                
                return;
            }
            
            RequireRender = true;
            m_states[m_mouseFocusIndex] = eActionState.Normal;
            // The drag list is emptied only after the current input pass, so it stays readable
            // until then.
            WindowManager.OnPostInput.DoOnce(() => DnDWorkspace.DragActions = new string[] { });
                
            if (SysFlags.HasFlag(eSysFlags.CONTEXT_MENUS) &&
                !_buttons.HasFlag(eMouseButtons.Right))
            {
                m_toolbox.ShowContextMenu(VisibleActions[m_mouseFocusIndex]);
            }
        }

        /// <summary>
        /// When a drag starts from a valid button in an editable workspace, that button drops its
        /// Active look and returns to Normal.
        /// </summary>
        private void DragBegin(List<GUIBase> _draggadgets)
        {
            if (m_toolbox.Module.Workspace.ReadOnly)
            {
                return;
            }
            
            if (m_mouseFocusIndex == INVALID || VisibleActions.Count <= m_mouseFocusIndex || m_mouseFocusIndex < 0)
            {
                return;
            }

            m_states[m_mouseFocusIndex] = eActionState.Normal;
            RequireRender = true;
        }
        
        /// <summary>
        /// Ignored while the module is loading or read-only. Any other press selects this category.
        /// Only a left press on a valid button starts a drag: it marks the button Active, hides the
        /// tooltip and publishes that action's name as the only drag item.
        /// </summary>
        private void MouseDownCategory(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (m_toolbox.Module.IsLoading || m_toolbox.Module.Workspace.ReadOnly)
            {
                return;
            }
            
            m_toolbox.SelectedSection = this;

            if (!_buttons.HasFlag(eMouseButtons.Left))
            {
                return;
            }
            
            if (m_mouseFocusIndex == INVALID || VisibleActions.Count <= m_mouseFocusIndex || m_mouseFocusIndex < 0)
            {
                return;
            }

            m_dragging = true;
            RequireRender = true;
            
            m_toolTip.DeactivateToolTip(true);
            m_states[m_mouseFocusIndex] = eActionState.Active;
            DnDWorkspace.DragActions = new [] { VisibleActions[m_mouseFocusIndex].QualifiedName };
        }

        /// <summary>
        /// Ignored while the module is loading or read-only, without a valid focused button, or
        /// without an associated workspace. Otherwise it appends the focused action at that
        /// workspace's selection instead of dragging it.
        /// </summary>
        private void MouseDoubleClick(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (m_toolbox.Module.IsLoading || m_toolbox.Module.Workspace.ReadOnly)
            {
                return;
            }
            
            if (m_mouseFocusIndex == INVALID || VisibleActions.Count <= m_mouseFocusIndex || m_mouseFocusIndex < 0)
            {
                return;
            }

            if (m_toolbox.AssociatedWorkspace == null)
            {
                return;
            }

            RequireRender = true;
            m_states[m_mouseFocusIndex] = eActionState.Active;

            m_toolbox.AssociatedWorkspace.AppendActionAtSelected(new [] { VisibleActions[m_mouseFocusIndex].QualifiedName });
            // MouseDownCategory fills this shared list on every left press, so it is emptied once
            // the action has been appended.
            DnDWorkspace.DragActions = new string[] { };
        }

        /// <summary>
        /// The usable width from the last layout; UpdateHeight skips its work while this width is
        /// unchanged, unless forced.
        /// </summary>
        private float m_lastContainerWidth;

        /// <summary>
        /// Returns true when the pixel height changed. The usable width is the clip width minus the
        /// shared icon's right margin.
        /// </summary>
        public override bool UpdateHeight(bool _force = false)
        {            
            float width = RelativeClipRect.w;
            
            if (m_bg.MarginRight != null)
            {
                width -= m_bg.MarginRight.ToPixels(this);
            }
            
            if (m_lastContainerWidth == width && !_force)
            {
                return false;
            }
            
            m_lastContainerWidth = width;
            float height = Height.ToPixels(this);

            bool noVisibleActions = VisibleActions == null || !VisibleActions.Any();

            if (!AllowEmpty && noVisibleActions)
            {
                RequestDisabled = true;

                // Reassigns only when the height is not already zero, so a new measurement is not
                // created on every call.
                if (Height == null || height != 0)
                {
                    Height = GUIMeasurement.NativePixels(0f);
                }
            }
            else
            {
                //  Calculate the height for the required actions
                float actionsHeight = HeaderHeight.ToPixels(this) + GetActionListHeight(m_lastContainerWidth);

                if (Height == null || height != actionsHeight)
                {
                    // AUTOSIZE mode; the value is reassigned only when the pixel height differs
                    // from the computed one.
                    Height = new GUIMeasurement(actionsHeight, eGUIMeasurementMode.AUTOSIZE);
                }

                RequestDisabled = false;
            }
            
            // Compares the pixel height from before this call with the height now set.
            return !(height == Height.ToPixels(this));
        }

        /// <summary>
        /// Also stores m_actionsPerRow as a side effect. One row is the scaled action size plus the
        /// shared icon's top and bottom margins, and the rows are stacked and then padded by this
        /// category's own top and bottom margins. For example, size 32 at a conversion of 1.5 gives
        /// 48, plus margins of 2 and 2 gives 52. Ten actions at 4 per row need 3 rows, so 156
        /// before the category margins.
        /// </summary>
        private float GetActionListHeight(float _containerWidth)
        {
            if (IsCollapsed)
            {
                return 0f;
            }
            
            if (VisibleActions.Count == 0)
            {
                return 0f;
            }

            float conversion    = DPIPixelToScreenConversion;
            m_actionsPerRow     = GetActionsPerRow(_containerWidth, conversion);
            
            // A container narrower than one button gives zero columns, so the grid takes no
            // height.
            if (m_actionsPerRow == 0)
            {
                return 0f;
            }
            
            float buttonHeight = DnDModule.DnDPreferences.ActualActionSize * conversion;
            
            if (m_bg.MarginTop != null)
            {
                buttonHeight += m_bg.MarginTop.ToPixels(this);
            }

            if (m_bg.MarginBottom != null)
            {
                buttonHeight += m_bg.MarginBottom.ToPixels(this);
            }

            // Rows are ceil(count / perRow), with a single row when the columns exactly match the
            // count: 10/4 = 2.5 rounds up to 3.
            buttonHeight = ((m_actionsPerRow == VisibleActions.Count ? 1 : 
                (int)System.Math.Ceiling((float)VisibleActions.Count / m_actionsPerRow))) * buttonHeight;
            
            if (MarginTop != null)
            {
                buttonHeight += MarginTop.ToPixels(this);
            }

            if (MarginBottom != null)
            {
                buttonHeight += MarginBottom.ToPixels(this);
            }
            
            return buttonHeight;
        }

        /// <summary>
        /// Divides the width by one button's scaled size plus the shared icon's left and right
        /// margins, and truncates. For example, width 200, size 48 and margins of 2 and 2 give
        /// 200/52 = 3.85, so 3 columns. These margins are resolved against m_bg, not against this
        /// category.
        /// </summary>
        private static int GetActionsPerRow(float _containerWidth, float dpiPixelToScreenConversion){
            float optimisedActionSize = (DnDModule.DnDPreferences.ActualActionSize) * dpiPixelToScreenConversion;

            if (m_bg.MarginLeft != null)
            {
                optimisedActionSize += m_bg.MarginLeft.ToPixels(m_bg);
            }
            
            if (m_bg.MarginRight != null)
            {
                optimisedActionSize += m_bg.MarginRight.ToPixels(m_bg);
            }
            
            return (int)(_containerWidth / optimisedActionSize);
            
        }
        
        /// <summary>
        /// Unless a drag is running, the focused button returns to Normal and focus is dropped. The
        /// tooltip is hidden in every case.
        /// </summary>
        private void MouseLeaveCategory(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (!m_dragging && m_mouseFocusIndex != INVALID && m_states.Length > m_mouseFocusIndex)
            {
                m_states[m_mouseFocusIndex] = eActionState.Normal;
                RequireRender = true;
                m_mouseFocusIndex = INVALID;
            }

            m_toolTip.DeactivateToolTip(true);
        }

        /// <summary>
        /// Hit-tests the mouse against the same layout that RenderCategory paints. Each row first
        /// adds the top margin, and each cell first adds the left margin. With a size of 48 and
        /// margins of 2, the first cell spans x+2 to x+50 and the second begins at x+54.
        /// </summary>
        private void MouseOverCategory(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (m_dragging || VisibleActions.Count == 0)
            {
                return;
            }

            if (m_actionsPerRow <= 0)
            {
                return;
            }

            float bg_lm = 0, bg_tm    = 0, bg_rm = 0, bg_bm = 0;

            if (m_bg.MarginLeft      != null) bg_lm = m_bg.MarginLeft.ToPixels(this);
            if (m_bg.MarginTop       != null) bg_tm += m_bg.MarginTop.ToPixels(this);
            if (m_bg.MarginRight     != null) bg_rm = m_bg.MarginRight.ToPixels(this);
            if (m_bg.MarginBottom    != null) bg_bm += m_bg.MarginBottom.ToPixels(this);
            
            int actions = VisibleActions.Count;
            // Integer division plus one can overshoot: 8 actions at 4 per row give 3 rows. The
            // index checks end the loop once every action has been visited.
            int rows = (m_actionsPerRow == actions ? 1 : actions / m_actionsPerRow + 1);

            float count = DnDModule.DnDPreferences.ActualActionSize * DPIPixelToScreenConversion;
            float w_col = count + bg_rm;
            float h_row = count + bg_bm;
            float header_bottom = 0f;

            if (MarginBottom != null)
            {
                header_bottom = MarginBottom.ToPixels(this);
            }
            
            // The first row starts below the header height plus this category's bottom margin.
            rect back_area  = new rect(RelativeContentRect.x, RelativeContentRect.y + HeaderHeight.ToPixels(this) + header_bottom,
                count, count);
            point mouse     = new point(_mousex, _mousey);

            bool focused    = false;
            
            for (int r = 0, thisIndex = 0; r < rows; ++r)
            {
                back_area.x = RelativeContentRect.x;
                back_area.y += bg_tm;

                for (int c = 0; c < m_actionsPerRow; ++c)
                {
                    if (thisIndex >= actions) { break; }

                    back_area.x += bg_lm;
                    
                    // Only the first cell that contains the mouse takes focus. Moving to a new
                    // cell sets Hover, redraws, and shows that action's name and description in
                    // the tooltip.
                    if (!focused && back_area.Contains(mouse))
                    {
                        if (m_mouseFocusIndex != thisIndex)
                        {
                            m_states[thisIndex] = eActionState.Hover;
                            m_mouseFocusIndex = thisIndex;
                            RequireRender = true;
                            
                            m_toolTip.LocalisationCaption       = VisibleActions[thisIndex].Name;
                            m_toolTip.LocalisationDescription   = VisibleActions[thisIndex].Description;
                            m_toolTip.ActivateToolTip();
                        }
                            
                        focused = true;
                    }
                    else if (m_states[thisIndex] != eActionState.Normal)
                    {
                        // Every other cell that is not already Normal is reset, which also clears
                        // an Active state left by a press.
                        m_states[thisIndex] = eActionState.Normal;
                        RequireRender = true;
                    }       
                    
                    back_area.x += w_col;
                    thisIndex   += 1;
                }

                if (thisIndex >= actions) { break; }
                back_area.y += h_row;
            }

            // With the mouse over a gap or below the grid, focus is dropped and the tooltip is
            // hidden.
            if (!focused)
            {
                m_mouseFocusIndex = INVALID;
                m_toolTip.DeactivateToolTip(true);
            }
        }

        /// <summary>
        /// Returns early at zero width, when collapsed or empty, or before a column count exists.
        /// Otherwise it paints in two passes over the MouseOverCategory layout: every background
        /// first, then every icon, so each icon is drawn after all the backgrounds.
        /// </summary>
        private void RenderCategory(System.TimeSpan _deltatime, rect _contentarea)
        {
            if (_contentarea.w == 0f)
            {
                return;
            }

            if (IsCollapsed || VisibleActions.Count == 0) { return; }
            if (m_actionsPerRow <= 0) { return; }

            float bg_lm = 0, bg_tm    = 0, bg_rm = 0, bg_bm = 0;
            
            if (m_bg.MarginLeft      != null) bg_lm = m_bg.MarginLeft.ToPixels(this);
            if (m_bg.MarginTop       != null) bg_tm += m_bg.MarginTop.ToPixels(this);
            if (m_bg.MarginRight     != null) bg_rm = m_bg.MarginRight.ToPixels(this);
            if (m_bg.MarginBottom    != null) bg_bm += m_bg.MarginBottom.ToPixels(this);
            
            int actions = VisibleActions.Count;
            int rows = (m_actionsPerRow == actions ? 1 : actions / m_actionsPerRow + 1);

            float count = DnDModule.DnDPreferences.ActualActionSize * DPIPixelToScreenConversion;
            float w_col = count + bg_rm;
            float h_row = count + bg_bm;
            float header_bottom = 0f;

            if (MarginBottom != null)
            {
                header_bottom = MarginBottom.ToPixels(this);
            }
            
            rect back_area  = new rect(_contentarea.x, _contentarea.y + HeaderHeight.ToPixels(this) + header_bottom,
                count, count);
            
            for (int r = 0, thisIndex = 0; r < rows; ++r)
            {
                back_area.x = _contentarea.x;
                back_area.y += bg_tm;

                for (int c = 0; c < m_actionsPerRow; ++c)
                {
                    if (thisIndex >= actions) { break; }
                    
                    back_area.x += bg_lm;
                    // A button whose index lies beyond m_states is drawn as Normal.
                    RenderActionBackground(_deltatime, back_area, thisIndex < m_states.Length ? m_states[thisIndex] : eActionState.Normal, VisibleActions[thisIndex].Styling.Color);
                    back_area.x += w_col;
                    thisIndex   += 1;
                }

                if (thisIndex >= actions) { break; }
                back_area.y += h_row;
            }
            
            // The icon rectangle starts IconMargin inside the first cell and is 2×IconMargin
            // smaller. It advances by the same bg_lm and w_col steps as the backgrounds, so each
            // icon stays centred in its button.
            rect icon_area      = new rect(_contentarea.x + IconMargin, _contentarea.y + HeaderHeight.ToPixels(this) + header_bottom +
                IconMargin, count - (IconMargin * 2), count - (IconMargin * 2));

            for (int r = 0, thisIndex = 0; r < rows; ++r)
            {
                icon_area.x = _contentarea.x + IconMargin;
                icon_area.y += bg_tm;

                for (int c = 0; c < m_actionsPerRow; ++c)
                {
                    if (thisIndex >= actions) { break; }

                    if (thisIndex < VisibleActions.Count)
                    {
                        DnDAction action    = VisibleActions[thisIndex];

                        icon_area.x += bg_lm;
                        Scene.DrawTexturedQuadRegion(action.IconTexture, icon_area,
                            new rect(0, 0, action.IconTexture.width, action.IconTexture.height));
                        icon_area.x += w_col;
                    }
                    else
                    {
                        icon_area.x += bg_lm + w_col;
                    }
                    
                    thisIndex   += 1;
                }

                if (thisIndex >= actions) { break; }
                icon_area.y += h_row;
            }
        }

        /// <summary>
        /// Searches AllActions, not only the visible ones. The LINQ query is deferred, so it sees
        /// any changes made to AllActions before it is enumerated.
        /// </summary>
        public IEnumerable<DnDAction> FindActions(System.Func<DnDAction, bool> _criteria)
        {
            return AllActions.Where(_criteria);
        }

        /// <summary>
        /// The shared icons are restyled for this state before every draw. The outline is drawn
        /// first, then the fill is drawn over it tinted with the action's colour at three quarters
        /// of its alpha, so an alpha of 1.0 becomes 0.75.
        /// </summary>
        private void RenderActionBackground(System.TimeSpan _deltatime, rect _contentarea, eActionState _state, Colour _color)
        {
            m_bg.SetState(_state);
            m_bgOutline.SetState(_state);

            m_bgOutline.RenderContent(_deltatime, _contentarea);

            m_bg.ContentColour = new Colour(_color.redf, _color.greenf, _color.bluef, _color.alphaf * 0.75f);
            m_bg.RenderContent(_deltatime, _contentarea);
        }
    }
}

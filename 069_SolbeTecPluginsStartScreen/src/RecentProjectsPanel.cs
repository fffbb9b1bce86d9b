/*
 * Builds the start-page panel that lists recent projects from a loaded layout, with one clickable
 * item per project and a toggle between a list view and a grid view. The constructor reads the
 * saved view style, loads the layout, binds CSS colours, and either builds the view or greys out
 * the toggle buttons; SetEnabled activates the panel later. Each view switch destroys and
 * recreates the stack that holds the items. PopulateProjectsList then rebuilds the items from
 * m_recentProjects, which is re-read whenever RecentProjects raises its load event. Choosing an
 * item closes the current project and opens the chosen one, or warns that the file is gone.
 * Destroy drops the root panel and the load subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.CoreOS.FileAPI;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.RecentFiles;
using FileIO = SolbeTec.Resources.FileIO;

namespace SolbeTec.Plugins.StartScreen
{
	/// <summary>
	/// Main panel for showing the list of recent projects on the start page
	/// </summary>
	internal class RecentProjectsPanel
	{
		private IWindowInterface WindowInterface;
		/// <summary>
		/// Static, so every instance shares one view mode, and each constructor overwrites it from
		/// preferences.
		/// </summary>
		private static bool m_bGridView;
		private Image m_listViewButton;
		private Image m_gridViewButton;
		private ScrollPanel m_scrollPanel;
		private GUIBase m_emptyPanel;
		private StackPanel m_viewStack;
		/// <summary>
		/// Snapshot of RecentProjects.List. It may be null, and PopulateProjectsList checks for
		/// that.
		/// </summary>
		private IList<ProjectFileInfo> m_recentProjects;
		/// <summary>
		/// While false, SetGridView returns at once and no item stack exists. Only SetEnabled sets
		/// it to true.
		/// </summary>
		private bool m_bEnabled;

		public SSTourIcon TourIcon
        {
            get; private set;
        }

        public GUIBase RootPanel { get; private set; }
        public GUIBase SurroundPanel { get; private set; }

        /// <summary>
        /// True until a non-empty list has been populated. Nothing in this class sets it back to
        /// true, so the empty-state gradient stops for good once items appear.
        /// </summary>
        private bool m_bRenderGradient = true;

        private StyleInfo m_styleInfo = new StyleInfo();

        /// <summary>
        /// Colours that the "ss_recentprojpanel_style" style can override. The same instance is
        /// passed by reference to every item gadget.
        /// </summary>
        class StyleInfo
        {
	        [CSS("hi_colour1", "item highlight gradient colour")]
	        public Colour HiColour1 = new Colour(0xFF65772B);

	        [CSS("hi_colour2", "item highlight gradient colour")]
	        public Colour HiColour2 = new Colour(0x1A65772B);

	        [CSS("bg_gradient_top", "empty bg gradient colour")]
	        public Colour BGGradientColTop { get; set; } = new Colour(0x80000000);

            [CSS("bg_gradient_bottom", "empty bg gradient colour")]
	        public Colour BGGradientColBottom { get; set; } = Colour.NOALPHA_Black;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_wi">Window interface to use to create the layout</param>
        /// <param name="_enabled">Whether this panel is initially in active mode</param>
        public RecentProjectsPanel( IWindowInterface _wi, bool _enabled = true )
        {
	        // Any stored value other than Grid, including List, selects list view.
	        m_bGridView = Core.Utils.Preferences.PreferencesManager.Get<eListStyle>("cloud.Start Page.RecentProjListStyle", false) == eListStyle.Grid;

	        WindowInterface = _wi;
            m_bEnabled = _enabled;

            // Create the layout
            CreateLayout();

            StyleManager.Set(m_styleInfo, "ss_recentprojpanel_style");

            // Set initial view type
            if (_enabled)
            {
	            // m_recentProjects is not yet assigned here, so this call only creates the empty
	            // stack. Because the mode equals the stored one, no preference is written.
	            SetGridView(m_bGridView);
            }
            else
            {
	            // Disabled state: both buttons use the inactive style and ignore the mouse, and
	            // m_viewStack stays null until SetEnabled.
	            m_listViewButton.StyleName = "ss_icon_inactive";
	            m_listViewButton.HandleMouseEvents = false;
	            m_gridViewButton.StyleName = "ss_icon_inactive";
	            m_gridViewButton.HandleMouseEvents = false;
	            m_scrollPanel.HandleMouseEvents = false;
            }

            // Get the list of recent projects
            m_recentProjects = RecentProjects.List;

            // Populating needs m_viewStack, and SetGridView creates it only when the panel is
            // enabled.
            if ( m_bEnabled )
            {
	            PopulateProjectsList();
            }

            // Subscribe to recent project updates
            RecentProjects.OnLoadRecentProjects.DoEveryTime(OnRecentProjectsLoad);

            // Render the background gradient
            m_scrollPanel.OnClientRender.DoEveryTime(PanelClientRender);
        }

        /// <summary>
        /// The path list argument is ignored and the full project list is re-read. RootPanel is
        /// null after Destroy, so a late event does not touch a destroyed layout.
        /// </summary>
        private void OnRecentProjectsLoad(IList<string> _pathlist)
        {
	        // Get the list of recent projects
	        m_recentProjects = RecentProjects.List;

	        // Update the gui
	        if ( RootPanel != null && m_bEnabled )
	        {
                PopulateProjectsList();
	        }
        }

        /// <summary>
        /// Rebuilds the stack and items in the current mode. It does nothing while the panel is
        /// disabled.
        /// </summary>
        public void Refresh()
        {
	        SetGridView(m_bGridView);
        }

        /// <summary>
        /// The flag must be set before SetGridView, which returns early while the flag is false.
        /// SetGridView also restores the buttons' mouse handling and styles.
        /// </summary>
        public void SetEnabled()
        {
	        m_bEnabled = true;

	        SetGridView(m_bGridView);
	        m_scrollPanel.HandleMouseEvents = true;
        }

        /// <summary>
        /// Call Destroy only once, because RootPanel is null afterwards.
        /// </summary>
        public void Destroy()
        {
        	RootPanel.Destroy();
	        RootPanel = null;

	        RecentProjects.OnLoadRecentProjects.Remove(OnRecentProjectsLoad);
        }

        /// <summary>
        /// Draws the empty-state gradient over the scroll panel. The first two corner colours take
        /// the top colour and the last two take the bottom colour.
        /// </summary>
        private void PanelClientRender(TimeSpan _deltatime, rect _contentArea)
        {
	        if (!m_bRenderGradient)
	        {
		        return;
	        }

	        Colour hex00 = m_styleInfo.BGGradientColTop;
	        Colour hex40 = m_styleInfo.BGGradientColBottom;

	        GUIMeasurement width = GUIMeasurement.DpiPixels(40);

	        // The 40 DPI-pixel cut matches the list stack's right margin. For example, if 40 DPI
	        // pixels convert to 40 screen pixels, a 500-wide area gets a 460-wide quad.
	        Scene.DrawQuad(0, 0, _contentArea.w - width.ToPixels(m_viewStack), _contentArea.h, new[] { hex00, hex00, hex40, hex40 });
        }

        private void CreateLayout()
        {
            // The first element of the "SS_RecentProjects" layout is the root, and every gadget
            // name looked up below must exist inside it.
            GUIBase root = WindowInterface.CreateLayout("SS_RecentProjects")[0] as GUIBase;
            RootPanel = root;

            m_listViewButton = root.FindGadget<Image>("listview_button");
            m_gridViewButton = root.FindGadget<Image>("gridview_button");
            m_scrollPanel = root.FindGadget<ScrollPanel>("content_panel");
            m_emptyPanel = root.FindGadget("empty_panel");
            SurroundPanel = root.FindGadget("surround_panel");
            TourIcon = root.FindGadget<SSTourIcon>("tour_icon");
            TourIcon.RequestDisabled = true;

            // Hook the layout buttions
            m_listViewButton.OnMouseDown.DoEveryTime(
	            (float _mousex, float _mousey, eMouseButtons _buttons) =>
	            {
		            if (_buttons.HasFlag(eMouseButtons.Left))
		            {
			            SetGridView(false);
		            }
	            }
            );

            m_gridViewButton.OnMouseDown.DoEveryTime(
	            (float _mousex, float _mousey, eMouseButtons _buttons) =>
	            {
		            if (_buttons.HasFlag(eMouseButtons.Left))
		            {
			            SetGridView(true);
		            }
	            }
            );
        }

        /// <summary>
        /// The preference is written and saved only when the mode actually changes. The stack is
        /// rebuilt on every call, so Refresh and SetEnabled can reuse this method.
        /// </summary>
        private void SetGridView(bool _bGridView)
        {
	        if (!m_bEnabled)
	        {
		        return;
	        }

	        if (m_bGridView != _bGridView)
	        {
		        m_bGridView = _bGridView;

		        Core.Utils.Preferences.PreferencesManager.UpdateBegin();
		        Core.Utils.Preferences.PreferencesManager.Set("cloud.Start Page.RecentProjListStyle", _bGridView ? eListStyle.Grid : eListStyle.List);
		        Core.Utils.Preferences.PreferencesManager.UpdateEnd();
		        Core.Utils.Preferences.PreferencesManager.Save("${user_directory}", true );
	        }

	        // The old stack is discarded so that items built for the other view style are not
	        // kept.
	        if (m_viewStack != null )
	        {
		        m_viewStack.Destroy();
	        }

	        StackPanel stack = new StackPanel();

            // Grid uses a wrapping style with a 10 DPI-pixel right margin. List stacks vertically,
            // fits item width to the parent, and leaves 40 DPI pixels on the right for the
            // gradient cut.
            if (_bGridView)
			{
				stack.StyleName = "list_view_wrap_panel";
				stack.Left = GUIMeasurement.NativePixels(0);
				stack.Right = GUIMeasurement.DpiPixels(10);
			}
            else
            {
				stack.StackOrder = eStackOrder.Vertical;
				stack.ResizeMode = eStackPanelResizeMode.SizeOrthogonal;
				stack.Top = GUIMeasurement.NativePixels(0);
				stack.StackFlags = eStackFlags.FitContentSizeAtParentOrthogonal;
				stack.Left = GUIMeasurement.NativePixels(0);
				stack.Right = GUIMeasurement.DpiPixels(40);
			}

            m_scrollPanel.AddChildGadget(stack);
            m_viewStack = stack;

            // And Repopulate the projects from the internal list
            m_listViewButton.HandleMouseEvents = true;
            m_gridViewButton.HandleMouseEvents = true;
            // The button for the current mode gets the inactive style, and the other button gets
            // the active style.
            m_listViewButton.StyleName = _bGridView ? "ss_icon_inactive" : "ss_icon_active";
            m_gridViewButton.StyleName = !_bGridView ? "ss_icon_inactive" : "ss_icon_active";
            PopulateProjectsList();
        }

        /// <summary>
        /// On a null or empty list nothing changes, so the empty panel and the gradient stay
        /// visible.
        /// </summary>
        private void PopulateProjectsList()
        {
	        if ((m_recentProjects != null) && m_recentProjects.Any())
	        {
		        m_emptyPanel.RemoveFromParent();
		        m_bRenderGradient = false;

		        // Remove existing entries
		        while ( m_viewStack.ChildGadgets.Count > 0 )
		        {
			        // The loop relies on Destroy taking the child out of ChildGadgets; otherwise
			        // Count would never drop to zero.
			        m_viewStack.ChildGadgets.Last().Destroy();
		        }

		        foreach(ProjectFileInfo pfi in m_recentProjects)
		        {
			        // The second argument is true for list items, which is the opposite of the
			        // grid flag.
			        ProjectItemGadget item = new ProjectItemGadget(pfi, !m_bGridView, m_styleInfo);
			        m_viewStack.AddChildGadget(item);
			        item.OnSelected += Item_OnSelected;
		        }
	        }
        }

        /// <summary>
        /// When the file exists, the chosen project opens inside the close callback, so it opens
        /// only after the current project has closed.
        /// </summary>
        private void Item_OnSelected(ProjectFileInfo _projInfo)
        {
	        string path = _projInfo.Path;

	        if (FileIO.CheckFileExists(path))
            {
                SolbeTec.IDE.CloseProject( () =>
                {
                    IDE.OpenProject(path, "open_project" );
                });
            }
            else
            {
                // Project no longer exists
                StartScreenModule.ShowDialog(() =>
                {
                    return MessageDialog.ShowWarning("StartPage_ProjectNotExistsTitle", "StartPage_ProjectNotExists");
                });
            }
        }

        /// <summary>
        /// One recent-project entry built from a named layout. The list variant shows the path, and
        /// the grid variant has a frame whose style follows hover.
        /// </summary>
        class ProjectItemGadget : Grid
        {
	        private Label NameLabel;
	        private Label DateLabel;
	        private Label PathLabel;
	        private Image Icon;
	        private GUIBase m_frame;

	        private StyleInfo m_style;
	        private ProjectFileInfo m_projInfo;
	        private bool m_bListItem;

	        private bool m_bMouseOver;

	        public ProjectItemGadget(ProjectFileInfo _info, bool _listItem, StyleInfo _style)
	        {
		        m_projInfo = _info;
		        m_bListItem = _listItem;
		        m_style = _style;

		        // The layout is added into this gadget, so the FindGadget calls below search its
		        // contents.
		        var wm = StartScreenModule.Ide.WindowManager;

		        if (_listItem)
		        {
			        StyleName = "ss_rproj_list_item";
			        wm.AddLayout(this, LayoutManager.RetrieveLayoutID("SS_ProjectListItem"));

			        PathLabel = FindGadget<Label>("path_label");
		        }
		        else
		        {
			        StyleName = "ss_rproj_grid_item";
			        wm.AddLayout(this, LayoutManager.RetrieveLayoutID("SS_ProjectGridItem"));

			        m_frame = FindGadget<GUIBase>("button_frame", true);
		        }

		        NameLabel = FindGadget<Label>("name_label");
		        DateLabel = FindGadget<Label>("date_label");
		        Icon = FindGadget<Image>("image");
		        Icon.HandleMouseEvents = false;

		        NameLabel.Caption = _info.Name;
		        // DateTime.MinValue means no timestamp, and the date label is left as it is. List
		        // items use the full "f" format with a " - " prefix; grid items use the shorter
		        // "g" format. Both are formatted in the UI culture.
		        if (_info.TimeStamp != DateTime.MinValue )
		        {
                    string timestampFormat = _listItem ? "f" : "g";
			        string timestampString = _info.TimeStamp.ToString(timestampFormat, StartScreenModule.UICulture);
                    if (m_bListItem)
						timestampString = " - " + timestampString;

			        DateLabel.Caption = timestampString;
		        }

		        if (PathLabel != null)
		        {
			        PathLabel.Caption = _info.Path;
		        }

		        // Add some highlighting for hovering
		        HandleMouseEvents = true;
		        // Enter and leave events drive Highlighted, which MouseClick also relies on.
		        OnEnter.DoEveryTime((_mousex, _mousey, _button) => Highlighted = true);
		        OnLeave.DoEveryTime((_mousex, _mousey, _button) => Highlighted = false);

		        OnMouseUp.DoEveryTime(MouseClick);

		        if (_listItem)
		        {
			        OnClientRender.DoEveryTime(ClientRenderListItem);
		        }
		        else
		        {
			        OnClientRender.DoEveryTime(ClientRenderGridItem);
		        }

		        // Set icon to project icon
		        string projectPath = m_projInfo.Path;

		        // Get project directory
		        string projDir = FileAPIPath.GetDirectoryName(projectPath); // Path without filename
		        // For example, a project at Proj/Game/game.proj gives
		        // Proj/Game/options/main/template_icon.png.
		        string iconPath = FileAPIPath.Combine(projDir, "options", "main", "template_icon.png");
		        // The existence check finishes later, so the item may have been destroyed by then.
		        // The icon changes only on success; otherwise the layout's default image stays.
		        FileOpCompleteCallback cb = (_res, _ud) =>
		        {
			        if ((FileError)_res == FileError.NoError && ! Icon.Destroyed )
			        {
				        Icon.StyleName = "ss_recent_proj_icon";
				        Icon.ImagePath = iconPath;

				        RequireRender = true;
			        }
		        };

		        FileAPI.FileSystem.FileExists(iconPath, cb);
            }

            public event Action<ProjectFileInfo> OnSelected;

	        /// <summary>
	        /// Clearing subscribers first releases the panel's handler before the gadget is torn
	        /// down.
	        /// </summary>
	        public override void Destroy()
	        {
		        OnSelected = null;
		        base.Destroy();
	        }

	        #region Mouse Events

	        /// <summary>
	        /// A release counts only while the gadget is enabled and the pointer is over it, as
	        /// tracked by OnEnter and OnLeave.
	        /// </summary>
	        private void MouseClick(float _mousex, float _mousey, eMouseButtons _buttons)
	        {
		        if ((SysFlags & eSysFlags.Enabled) == 0)
			        return;

		        if (m_bMouseOver)
		        {
			        OnSelected?.Invoke(m_projInfo);
		        }
	        }

	        #endregion

	        /// <summary>
	        /// Height in DPI pixels of the highlight band at the bottom of a grid item.
	        /// </summary>
	        private static float hiHeight = 77f;

	        /// <summary>
	        /// The setter redraws and restyles the grid frame only when the value changes.
	        /// </summary>
	        private bool Highlighted
	        {
		        get
		        {
			        return m_bMouseOver;
		        }
		        set
		        {
			        if (value != m_bMouseOver)
			        {
				        m_bMouseOver = value;
				        RequireRender = true;

				        if (m_frame != null)
				        {
					        m_frame.StyleName = m_bMouseOver ? "template_frame_selected" : "template_frame_default";
				        }
			        }
		        }
	        }

	        private void ClientRenderListItem(TimeSpan _deltatime, rect _r)
	        {
		        if (Highlighted)
		        {
			        Colour hi1 = m_style.HiColour1;
			        Colour hi2 = m_style.HiColour2;

			        // The highlight covers all but the bottom 8 DPI pixels. For example, with a
			        // conversion of 1.5 and a height of 60, the quad is 48 high.
			        float hiPIHeight = 8 * DPIPixelToScreenConversion;
			        Scene.DrawQuad(_r.left, _r.top, _r.w, _r.h - hiPIHeight, new[] { hi1, hi2, hi2, hi1 });
		        }
	        }

	        private void ClientRenderGridItem(TimeSpan _deltatime, rect _r)
	        {
		        if (Highlighted)
		        {
			        Colour hi1 = m_style.HiColour1;
			        Colour hi2 = m_style.HiColour2;

			        float texMag = DPIPixelToScreenConversion;
			        // The band is anchored to the bottom edge. With a conversion of 2, it is 154
			        // pixels tall and starts 154 above the bottom.
			        Scene.DrawQuad(_r.x, (_r.bottom) - hiHeight * texMag, _r.w, hiHeight * texMag, new[] { hi1, hi1, hi2, hi2 });
		        }
	        }
        }
    }
}

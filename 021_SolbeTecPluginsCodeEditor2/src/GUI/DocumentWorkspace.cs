/*
 * Hosts the editor for one asset inside a desktop tab: a snappable container holds a navigation
 * widget and a grid of document windows that can be split to the right or below. The constructor
 * wires events on the tab, the window manager, the editor options and the asset, and Destroy
 * unhooks them. Changing the resource moves the asset's name, refresh and delete subscriptions,
 * rebuilds warning banners and the tab title, and saves a modified asset before switching. The
 * layout (grid, window cells, scroll offsets, editor cursors and focus) is written to project
 * layout XML and rebuilt through a registered command, which waits for the project to load if
 * needed. While a text editor has focus, the IDE's edit menu is disabled and a menu built by that
 * editor is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Resources;
using static SolbeTec.Plugins.CodeEditor2.TextMate.TextMateGrammarManager;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
	/// <summary>
	/// Owns the grid of DocumentWindow gadgets for one resource and tracks which window is active.
	/// </summary>
	public sealed class DocumentWorkspace : GUIBase, IDocumentWorkspace, IResourceEditor
	{
		/// <summary>
		/// A tab whose Tag is this object never opens its asset in the inspector; the constructor,
		/// UpdateGadgetFocus and WorkspaceTab_OnFocus all check it.
		/// </summary>
		public readonly static object DebuggerTag = new();
		
		#region Asset management
		
		public ResourceBase Resource
		{
			get => resource; 
			
			internal set
			{
				if (resource == value) 
					return;
				
				// Switching away from a modified asset saves it first and defers the switch to the
				// save callback. The switch happens only if the save succeeds, and the setter
				// returns without changing anything until that callback runs.
				if (resource != null && IsModified)
				{
					ResourceBase[] resources = new[]{ resource };
					
					IDE.SaveSelectedResources(
						new(resources), 
						(success, failures) => 
						{
							if (success)
								SetResourceInternal();
						});

					return;
				}
				
				SetResourceInternal();
				
				void SetResourceInternal()
				{
					// The first assignment, made in the constructor, has no old resource, so
					// ResetLayout is skipped there; the grid does not exist yet at that point.
					ResourceBase oldResource = resource;
					resource = value;
					
					if (oldResource != null)
						ResetLayout();

					OnResourceChanged.Throw(value, oldResource);
				}
			}
		}
		ResourceBase resource;

		/// <summary>
		/// Reflects only the active window, so a modified but inactive window does not trigger the
		/// save-before-switch path.
		/// </summary>
		public bool IsModified => ActiveWindow.IsModified;

		#endregion

		public delegate void OnActivePanelChangedDel(GUIBase newFocus, GUIBase oldFocus);

		/// <summary>
		/// Returned by ref so callers subscribe on the field itself rather than on a copy.
		/// </summary>
		public ref WeakEventStruct<OnActivePanelChangedDel> OnActivePanelChanged => ref m_OnActivePanelChanged;
		WeakEventStruct<OnActivePanelChangedDel> m_OnActivePanelChanged = new();

		public delegate void OnResourceChangedDel(ResourceBase newResource, ResourceBase oldResource);
		public ref WeakEventStruct<OnResourceChangedDel> OnResourceChanged => ref m_OnResourceChanged;
		WeakEventStruct<OnResourceChangedDel> m_OnResourceChanged = new();
		
		public TabItem WorkspaceTab { get; }
		
		readonly SnappableWidgetContainer container;
		readonly Grid grid;
		
		/// <summary>
		/// Shared by every workspace and created once by the static constructor.
		/// </summary>
		static ModulePackage package;
		
		public DocumentWindow_Navigation Navigation { get; }

		MenuBarEntry locEditMenu;
		/// <summary>
		/// Static, so the IDE's edit entry is looked up once and reused by all workspaces, while
		/// locEditMenu belongs to each instance.
		/// </summary>
		static MenuBarEntry ideEditMenu;

		/// <summary>
		/// The same name keys the layout registration for saving and the command that restores it.
		/// </summary>
		const string Command_RestoreLayout = "DocumentWindow2_RestoreLayout";

		public List<DocumentWindow> Windows { get; }
		
		/// <summary>
		/// The last window added by AddPanel or the last one that took focus, whichever came later.
		/// </summary>
		public DocumentWindow ActiveWindow { get; private set; }
		
		public bool Focused { get; private set; }
		
		public GUIBase ActivePanel => ActiveWindow.ActivePanel;
		
		static DocumentWorkspace()
		{
			package = new(new WindowInterface(IDE.WindowManager, null), null);
		}
		
		DocumentWorkspace(ResourceBase resource, TabItem workspaceTab)
		{
			// The handlers below are not yet attached when this raises OnResourceChanged, which is
			// why DocumentFrame_OnResourceChanged is called directly near the end.
			this.Resource = resource ?? throw new ArgumentNullException(nameof(resource));
			this.WorkspaceTab = workspaceTab ?? throw new ArgumentNullException(nameof(workspaceTab));

			StyleName = "fullscreen_editor_window2";

			// Starts as a single cell that fills the whole area; the first window goes into cell
			// 0,0 through the Invalid direction.
			grid = new(1, 1, StyleName);
			grid.GridColumnLayout[0] = new(1.0f, eGridLayoutMode.Percentage);
			grid.GridRowLayout[0] = new(1.0f, eGridLayoutMode.Percentage);

			Windows = new();
			
			DocumentWindow window;
			AddPanel(window = new DocumentWindow(this), eGUIDirection.Invalid);
			
			var navigationOrientation = TextEditorPanel.Options.NavigationOrientation;
			Navigation = new DocumentWindow_Navigation(this){SnappableOrientation = (eSnappableWidgetOrientation)navigationOrientation};
			
			container = new(package, grid, "texteditor_snappable_widget_container")
			{
				UseSplitters = false
			};
			container.AddSnappableWidget(Navigation, "Navigation");
			container.AddNonSnappableWidget(grid);

			AddChildGadget(container);

			workspaceTab.AllowEditTitle = false;
			workspaceTab.Owner = this;
			AttachContextMenu(workspaceTab);

			OnActivePanelChanged.DoEveryTime(DocumentFrame_OnActivePanelChanged);
			OnResourceChanged.DoEveryTime(DocumentFrame_OnResourceChanged);
			OnFocus.DoEveryTime(DocumentWindow_FocusEvent);
			
			WindowManager.OnFocusChange.DoEveryTime(WindowManager_OnFocusChanged);
			
			workspaceTab.TabControlGadget.OnTabSelected.DoEveryTime(Tab_OnTabSelected);
			workspaceTab.TabPanel.OnFocus.DoEveryTime(WorkspaceTab_OnFocus);

			TextEditorPanel.Options.OnChange.DoEveryTime(Options_OnChange);
			
			SolbeTec.User.UserPrefs.ProjectLayout.RegisterForSave(this, null, SaveLayout, Command_RestoreLayout);

			if (TextEditorPanel.Options.OpenAssetInInspector && WorkspaceTab.Tag != DebuggerTag)
				SolbeTec.Inspector.InspectorManager.OpenInspector(Resource, true);
			
			// These three calls bring the banners, the tab title and the edit menu in line with
			// the starting state.
			DocumentFrame_OnResourceChanged(Resource, null);
			DocumentFrame_OnDirtyStateChanged(IsModified);
			UpdateEditMenu(true, ActivePanel);
		}

		/// <summary>
		/// Unhooks what the constructor and the last resource change attached, removes the local
		/// edit menu, and deregisters from the workspace manager before the base teardown.
		/// </summary>
		public override void Destroy()
		{
			WindowManager.OnFocusChange.Remove(WindowManager_OnFocusChanged);
			TextEditorPanel.Options.OnChange.Remove(Options_OnChange);
			WorkspaceTab.TabControlGadget.OnTabSelected.Remove(Tab_OnTabSelected);
			WorkspaceTab.TabPanel.OnFocus.Remove(WorkspaceTab_OnFocus);
			Resource.StopWatchingForChange(Resource_OnNameChanged, "name");
			Resource.OnRefreshed -= Resource_OnRefreshed;
			Resource.OnDeleted -= Resource_OnDeleted;
			UpdateEditMenu(false, ActivePanel);

			DocumentWorkspaceManager.Close(this);
			
			base.Destroy();
		}

		/// <summary>
		/// Right and Below insert a new column or row at the end (or at the given index) and return
		/// the splitter; other directions return null. Example: on a 1x1 grid, Right gives x = 1,
		/// inserts column 1, then adds a splitter and the gadget at row 0, column 1, spanning all
		/// rows.
		/// </summary>
		public GridSplitter AddPanel(GUIBase gadget, eGUIDirection direction, int originCol = -1, int originRow = -1)
		{
			//If we try and add anything to the right of a column, we actually mean the whole way across to the right of the last column.
			int x = originCol == -1 ? grid.NumColumns : originCol;
			
			//If we try and add anything to the bottom of a row, we actually mean the whole way down to the bottom of the last row.
			int y = originRow == -1 ? grid.NumRows : originRow;

			GridSplitter splitter;
			
			if (direction == eGUIDirection.Right)
			{
				grid.InsertColumn(x, new(1.0f, eGridLayoutMode.Percentage));
				splitter = grid.AddSplitter(direction, 0, x, grid.NumRows, 1);
				grid.AddChildGadget(gadget, 0, x, grid.NumRows, 1);
			}
			else if (direction == eGUIDirection.Below)
			{
				grid.InsertRow(y, new(1.0f, eGridLayoutMode.Percentage));
				splitter = grid.AddSplitter(direction, y, 0, 1, grid.NumColumns);
				grid.AddChildGadget(gadget, y, 0, 1, grid.NumColumns);
			}
			else if (direction == eGUIDirection.Invalid)
			{
				// Places the gadget in the existing first cell without a splitter; the constructor
				// uses this for the initial window.
				grid[0, 0].AddChildGadget(gadget);
				splitter = null;
			}
			else
			{
				// Any other direction, such as None during layout restore, places the gadget at
				// the given cell. It reuses the span of a spanning gadget anchored there,
				// otherwise a 1x1 cell; note the arguments are row, column, rows spanned, columns
				// spanned.
				var spanInfo = grid.CellSpanGadgets.Find(info => info.cellLocation.x == x && info.cellLocation.y == y);
				
				grid.AddChildGadget(
					gadget,
					y,
					x, 
					spanInfo?.spanSize.y ?? 1, 
					spanInfo?.spanSize.x ?? 1);
				
				splitter = null;
			}

			if (splitter is not null)
			{
				// Runs for each collapse, and the removal waits for the next post-layout pass. Two
				// neighbouring columns or rows go: x-1 and x when the first side collapsed, x and
				// x+1 otherwise, with each index read after the previous removal.
				splitter.OnSplitterCollapsedPanel.DoEveryTime((first) =>
				{
					WindowManager.OnPostLayout.DoOnce(() => 
					{
						if (direction == eGUIDirection.Right)
						{
							if (first)
							{
								grid.RemoveColumn(x - 1);
								grid.RemoveColumn(x);
							}
							else
							{
								grid.RemoveColumn(x);
								grid.RemoveColumn(x + 1);
							}
						}
						else if (direction == eGUIDirection.Below)
						{
							if (first)
							{
								grid.RemoveRow(y - 1);
								grid.RemoveRow(y);
							}
							else
							{
								grid.RemoveRow(y);
								grid.RemoveRow(y + 1);
							}
						}
					});
				});
			}

			// Only DocumentWindows are tracked; the newest one becomes active and drives the tab's
			// dirty marker.
			if (gadget is DocumentWindow frame)
			{
				frame.OnDirtyStateChanged.DoEveryTime(DocumentFrame_OnDirtyStateChanged);

				ActiveWindow = frame;
				Windows.Add(frame);
			}

			return splitter;
		}

		/// <summary>
		/// Removes the whole column holding the panel; rows are left alone, and nothing happens
		/// when the panel is not in the grid.
		/// </summary>
		public void RemovePanel(GUIBase panel)
		{
			var loc = grid.GadgetGridLocation(panel, true);
			
			if (loc.x != -1)
				grid.RemoveColumn(loc.x);
		}

		/// <summary>
		/// Searches the newest window first and returns the first match, or null when no window has
		/// a panel for the asset.
		/// </summary>
		public T GetPanelForAsset<T>(ResourceBase asset) where T : GUIBase
		{
			for (int i = Windows.Count - 1; i >= 0; --i)
			{
				T result = Windows[i].GetPanelForAsset<T>(asset);
				
				if (result != null)
					return result;
			}
			
			return default;
		}

		/// <summary>
		/// Collapses the grid back to one cell. For a window at column 1, row 0 in a 2x2 grid, row
		/// 1 and column 0 are removed. Loops run from the last index so earlier indices stay valid.
		/// Windows that no longer have a cell are then dropped from the list, and the remaining
		/// cell is reset to full size.
		/// </summary>
		public void ResetLayout()
		{
			foreach (var window in Windows)
			{
				var loc = grid.GadgetGridLocation(window, false);
				
				if (loc != null && loc.x != -1 && loc.y != -1)
				{
					for (int j = grid.NumRows - 1; j >= 0; --j)
					{
						if (j != loc.y)
							grid.RemoveRow(j);
					}

					for (int j = grid.NumColumns - 1; j >= 0; --j)
					{
						if (j != loc.x)
							grid.RemoveColumn(j);
					}
				}
			}

			Windows.RemoveAll(x =>
			{
				var loc = grid.GadgetGridLocation(x, false);
				return loc == null || loc.x == -1 || loc.y == -1;
			});

			StyleManager.Set(this, StyleName);

			grid.GridColumnLayout[0] = new(1.0f, eGridLayoutMode.Percentage);
			grid.GridRowLayout[0] = new(1.0f, eGridLayoutMode.Percentage);
		}

		public void AttachSplitterButton(DocumentWindow window, GUIBase splitterButton)
		{
			// A right click adds a panel below at once. A drag of more than 10 pixels from the
			// press point splits once, then unhooks the move handler; release ends any splitter
			// drag and unhooks it too.
			splitterButton.OnMouseDown.DoEveryTime((float _mouseX, float _mouseY, eMouseButtons _buttons) =>
			{
				if (_buttons.HasFlag(eMouseButtons.Right))
				{
					AddPanel(new DocumentWindow(this), eGUIDirection.Below);
				}

				// Split window when the mouse moves over a set pixel range.
				int originX = WindowManager.MouseX;
				int originY = WindowManager.MouseY;
				GridSplitter panelSplitter = null;

				OnMouseMove.DoEveryTime(HandleMouseMove);

				splitterButton.OnMouseUp.DoOnce((float _mouseX, float _mouseY, eMouseButtons _buttons) =>
				{
					panelSplitter?.EndDragging();
					OnMouseMove.Remove(HandleMouseMove);
				});

				void HandleMouseMove(float _mouseX, float _mouseY, eMouseButtons _buttons)
				{
					int mouseX = WindowManager.MouseX;
					int mouseY = WindowManager.MouseY;

					int distX = Math.Abs(originX - mouseX);
					int distY = Math.Abs(originY - mouseY);

					// Do not split if the mouse is hovering over the splitter button for this group.
					if (splitterButton.AbsoluteContentRect.Contains(mouseX, mouseY))
						return;

					// Horizontal distance is tested first, so a move from (100,100) to (112,115)
					// splits to the right even though it also passed the vertical threshold.
					if (distX > 10)
					{
						// Split to the right by dragging the mouse left/right.
						panelSplitter = AddPanel(new DocumentWindow(this), eGUIDirection.Right);
						panelSplitter.BeginDragging(0, 0);
					}
					else if (distY > 10)
					{
						// Split to the bottom by dragging the mouse up/down.
						panelSplitter = AddPanel(new DocumentWindow(this), eGUIDirection.Below);

						// Need to grab a relative coordinate so BeginDragging can do its job, and then subtract the panel's height.
						panelSplitter.Layout.ConvertRelativePositionToGadgetOrigin(_mouseX, _mouseY, out _mouseX, out _mouseY);
						panelSplitter.BeginDragging(_mouseX, _mouseY - 18);
					}
					else
						return;

					OnMouseMove.Remove(HandleMouseMove);
				}
			});
		}

		/// <summary>
		/// Builds a three-column banner (icon 3%, caption 92%, close button 5%) and inserts it as a
		/// 24-pixel row in the container. It registers a dismiss action that removes the row and
		/// records the dismissal for the asset.
		/// </summary>
		void CreateNotficationBanner(ResourceBase asset, DocumentNotfication notification)
		{
			DocumentNotfication.DocumentNotficationInst notif = DocumentNotfication.CreateNotification(asset, notification);
			
			Colour colour;
			string icon = null;
			
			// Only Warning sets a default icon; a notification's own Icon overrides the default at
			// any level.
			switch (notification.Level)
			{
				case DocumentNotfication.eLevel.Info:
					colour = Colour.SlateGrey;
					break;
				case DocumentNotfication.eLevel.Warning:
					colour = new(0xff37626a);
					icon = "listviewexplorer_warning_icon";
					break;
				case DocumentNotfication.eLevel.Error:
					colour = new(0xff2d1b86);
					break;
				default:
					colour = Colour.SlateGrey;
					break;
			}

			if (notification.Icon is not null)
				icon = notification.Icon;
			
			Grid banner = new()
			{
				GridRowLayout = new[]
				{
					new GridLayout(1.0f, eGridLayoutMode.Pixels)
				},
				GridColumnLayout = new[]
				{
					new GridLayout(3.0f, eGridLayoutMode.Percentage),
					new GridLayout(92.0f, eGridLayoutMode.Percentage),
					new GridLayout(5.0f, eGridLayoutMode.Percentage)

				},
				GridResizeMode = eGridResizeMode.LayoutRatios,
				Left = GUIMeasurement.NativePixels(0.0f),
				Top = GUIMeasurement.NativePixels(0.0f),
				Width = GUIMeasurement.Percentage(100.0f),
				Height = GUIMeasurement.Percentage(100.0f),
				ContentColour = colour
			};
			
			if (icon is not null)
			{
				banner.AddChildGadget(new Image()
				{
					StyleName = icon, Right = GUIMeasurement.DpiPixels(8)
				}, 0, 0, 1, 1);
			}
			
			banner.AddChildGadget(new Label()
			{
				Caption = notification.Caption.GetString(), Left = GUIMeasurement.NativePixels(0.0f),
				Width = GUIMeasurement.Percentage(100.0f), AutoSize = true, ContentColour = Colour.White,
				WordWrap = true, HAlignment = eFontAlign.Left, VAlignment = eFontAlign.Middle
			}, 0, 1, 1, 1);

			Button closeBtn = new(eButtonFlags.OnlyFillWhenHover, "tab_close_button");
			closeBtn.StyleName = "tab_close_" + closeBtn.StyleName;
			
			closeBtn.StyleName = StyleName + "_close_button";

			// A banner that cannot be dismissed keeps its button cell, but the button is
			// transparent, its render listeners are cleared and no click handler is attached.
			if (notification.Dismissable)
			{
				closeBtn.IconColour = Colour.White;
				closeBtn.LabelColour = Colour.White;

				closeBtn.OnButtonClick.DoEveryTime(() =>
				{
					notif.Dismiss();
				});
			}
			else
			{
				closeBtn.IconColour = Colour.Transparent;
				closeBtn.LabelColour = Colour.Transparent;
				closeBtn.OnRender.ClearListeners();
			}

			banner.AddChildGadget(closeBtn, 0, 2, 1, 1);

			// The banner goes below the navigation widget when it is vertical (row 1), and at the
			// top otherwise.
			var rowIndex = Navigation.SnappableOrientation switch
			{
				eSnappableWidgetOrientation.Vertical => 1,
				eSnappableWidgetOrientation.Horizontal => 0,
				_ => 0
			};

			// Row and column counts are read before the banner row is inserted, and the banner
			// spans the earlier column count within its own row.
			int numRows = container.NumRows;
			int numCols = container.NumColumns;
			
			container.InsertRow(rowIndex, new GridLayout(24.0f, eGridLayoutMode.Pixels));
			container.AddChildGadget(banner, rowIndex, 0, 1, numCols);

			notif.DismissStrategy = () =>
			{
				// The row is found at dismiss time, not captured now, because later banners
				// inserted at the same index shift this one down.
				var loc = container.GadgetGridLocation(banner, true);
				container.RemoveRow(loc.y);
				banner.RemoveFromParent();
				
				DocumentNotfication.DismissNotification(asset, notification);
			};
		}

		void Tab_OnTabSelected(TabControl ctrl, TabItem tab) =>
			UpdateGadgetFocus(ActivePanel, tab);

		void DocumentFrame_OnActivePanelChanged(GUIBase newFocus, GUIBase oldFocus) =>
			UpdateGadgetFocus(newFocus, WorkspaceTab.TabControlGadget.ActiveTab);
		
		void DocumentWindow_FocusEvent(bool focus) => Focused = focus;

		/// <summary>
		/// Selection counts only when this workspace's tab is the active tab; otherwise the local
		/// edit menu is removed and focus is left alone.
		/// </summary>
		void UpdateGadgetFocus(GUIBase newFocus, TabItem activeTab)
		{
			bool select = activeTab == WorkspaceTab;

			UpdateEditMenu(select, newFocus);

			//Set editors hosting events of another object, another project or a ghost to read only
			if (select && Resource is GMObject)
			{
				foreach (var window in Windows)
				{
					foreach (var editor in window.Editors.OfType<TextEditorPanel>())
					{
						if (editor.Document.Link.Resource is GMEvent @event)
						{
							// Editors for an event owned by another object, another project, or a
							// ghost become read-only; the rest become editable again each time
							// this runs.
							editor.Document.Lines.ReadOnly = @event.parent != Resource || @event.project != ProjectInfo.Current || @event.IsGhost();
						}
					}
				}
			}

			if (select)
			{
				if (TextEditorPanel.Options.OpenAssetInInspector && WorkspaceTab.Tag != DebuggerTag)
					SolbeTec.Inspector.InspectorManager.OpenInspector(Resource, true);
				
				IDE.WindowManager.SetFocus(newFocus, true);
			}
		}

		#region DocumentFrame Focus
		
		void WorkspaceTab_OnFocus(bool isFocused)
		{
			if (isFocused)
			{
				if (TextEditorPanel.Options.OpenAssetInInspector && WorkspaceTab.Tag != DebuggerTag)
					SolbeTec.Inspector.InspectorManager.OpenInspector(Resource, true);
				
				IDE.WindowManager.SetFocus(ActivePanel, true);
			}
		}
		
		/// <summary>
		/// Walks up from the focused gadget to the nearest DocumentWindow. If it belongs to this
		/// workspace it becomes active; a foreign window, or no window at all, leaves ActiveWindow
		/// unchanged.
		/// </summary>
		void WindowManager_OnFocusChanged(GUIBase activeGadget, GUIBase activeWindow)
		{
			var gadget = activeGadget;
			
			while (gadget != null)
			{
				if (gadget is DocumentWindow window)
				{
					if (!Windows.Contains(window))
						break;
					
					ActiveWindow = window;
					return;
				}
				
				gadget = gadget.parent;
			}
		}
		
		/// <summary>
		/// Any option change only requests a new layout pass.
		/// </summary>
		void Options_OnChange(List<string> _changed) => DirtyLayout();

		#endregion

		#region Resource Events

		void Resource_OnNameChanged(object sender, string property)
		{
			// Passing the same resource as old and new unsubscribes and resubscribes, clears
			// banners, rebuilds them and refreshes the tab label with the new name.
			DocumentFrame_OnResourceChanged(Resource, Resource);
			Navigation.CbAsset.UpdateItems();
		}
		
		void Resource_OnRefreshed(object sender)
		{
			foreach (var window in Windows)
			{
				window.RefreshView(false);
			}
		}

		/// <summary>
		/// Deleting the asset tears down the whole workspace through Destroy.
		/// </summary>
		void Resource_OnDeleted(object sender) => Destroy();

		void DocumentFrame_OnResourceChanged(ResourceBase newResource, ResourceBase oldResource)
		{
			if (oldResource != null)
			{
				oldResource.StopWatchingForChange(Resource_OnNameChanged, "name");
				oldResource.OnRefreshed -= Resource_OnRefreshed;
				oldResource.OnDeleted -= Resource_OnDeleted;

				// Clears the shared static registry, so every banner registered there is
				// dismissed, not only this workspace's.
				DocumentNotfication.ClearNotifications();
			}

			if (newResource != null)
			{
				newResource.StartWatchingForChange(Resource_OnNameChanged, "name");
				newResource.OnRefreshed += Resource_OnRefreshed;
				newResource.OnDeleted += Resource_OnDeleted;

				if (newResource is IProvideText text)
				{
					bool isUnknown = false, isReadOnly = false;
					
					foreach (DocumentLink doc in text.DocumentLinks)
					{
						// A link is unknown when it is visualized but no grammar matches its file
						// extension. Either flag is set if any single link qualifies.
						isUnknown |= doc.IsDocumentVisualized && !GetAllViaFileExtension(doc.Path).Any();
						isReadOnly |= doc.Resource.project != ProjectInfo.Current || doc.Resource.IsGhost();
					}

					// Both banners are inserted at the same row index, so when both appear the
					// unknown-format banner sits above the read-only one.
					if (isReadOnly)
						CreateNotficationBanner(Resource, ReadOnlyPrefabViewWarning);
					
					if (isUnknown)
						CreateNotficationBanner(Resource, UnknownFormatWarning);
				}
			}
			
			// Sets the clean title key; only DocumentFrame_OnDirtyStateChanged applies the dirty
			// variant.
			WorkspaceTab.LocalisedLabel = "DocumentWindow2_Title";
			WorkspaceTab.LocalisationArguments = new string[] { newResource?.name };
			
			SolbeTec.Inspector.InspectorManager.InspectSingle(Resource);
		}

		void DocumentFrame_OnDirtyStateChanged(bool isDirty) =>
			WorkspaceTab.LocalisedLabel = isDirty ? "DocumentWindow2_Title_Dirty" : "DocumentWindow2_Title";

		#endregion
		
		void AttachContextMenu(TabItem tabItem)
		{
			tabItem.ContextMenu.AddSeparator();
			
			tabItem.ContextMenu.AddLocalisedEntry("TextDocumentTab_CMenu_ShowInAssetBrowser",
				ShowInAssetBrowser);
		
			tabItem.ContextMenu.AddLocalisedEntry("TextDocumentTab_CMenu_ShowInInspector",
				ShowInInspector);

			tabItem.ContextMenu.AddLocalisedEntry("ResourceNode_OpenInExplorer",
				ShowInOperatingSystem);
		
			tabItem.ContextMenu.AddLocalisedEntry("TextDocumentTab_CMenu_CopyFullPath",
				CopyFullPath);
		}

		void ShowInAssetBrowser() =>
			Command.execute("set_selected_resources", Resource);

		void ShowInInspector()
		{
			SolbeTec.Inspector.InspectorManager.OpenInspector(Resource, true);
		}

		void ShowInOperatingSystem()
		{
			string path = Resource.GetHostedFilePath();
			// The project folder is collapsed into the macro. A path that does not then begin with
			// the macro is placed under it, and GetFullPath expands the result to an absolute
			// path.
			path = MacroExpansion.Collapse("project_dir", path);

			if (!path.StartsWith("${project_dir}"))
				path = FileAPIPath.Combine("${project_dir}", path);

			path = FileAPIPath.GetFullPath(path);
			FileAPI.FileSystem.OpenLocation(path);
		}
		
		void CopyFullPath()
		{
			string path = Resource.GetHostedFilePath();
			path = MacroExpansion.Collapse("project_dir", path);

			if (!path.StartsWith("${project_dir}"))
				path = FileAPIPath.Combine("${project_dir}", path);

			path = FileAPIPath.GetFullPath(path);

			global::Core.CoreOS.System.SystemClipboard.SetText(path);
		}

		#region Edit Menu

		/// <summary>
		/// Returns early when there is no chrome, no live master menu bar, or no IDE edit entry.
		/// Otherwise it swaps the local menu out, adds a fresh one at index 1 for a focused text
		/// editor, and disables the IDE's edit entry while the local one exists.
		/// </summary>
		public void UpdateEditMenu(bool isFocused, GUIBase gadget)
		{
			var details = IDE.WindowManager.GetDesktopDetails(IDE.MasterDesktopID);
			if (details == null || !details.HasChrome())
				return;

			MenuBar menu = details.MasterMenuBar;
			if (menu == null || menu.Destroyed)
				return;

			ideEditMenu ??= menu.RetrieveBarEntry("bar_edit", true);
			if (ideEditMenu == null)
				return;

			if (!isFocused || gadget is not TextEditorPanel textEditor)
			{
				locEditMenu?.RemoveFromParent();
				locEditMenu = null;
			}
			else
			{
				locEditMenu?.RemoveFromParent();
				locEditMenu = new EditMenu(textEditor); 
				menu.AddEntry(locEditMenu, 1);
			}
			
			var subMenu = menu.RetrieveBarEntry("docwin_edit_menu", false);
			ideEditMenu.RequestDisabled = subMenu != null;

			IDE.WindowManager.Throw_MenuUpdated(details);
		}

		/// <summary>
		/// Menu bar entry whose layout id is what UpdateEditMenu looks up; the text editor builds
		/// its items lazily on demand.
		/// </summary>
		sealed class EditMenu : MenuBarEntry
		{
			public const string kLayoutId = "docwin_edit_menu";
			
			readonly TextEditorPanel textEditorPanel;

			public EditMenu(TextEditorPanel textEditorPanel)
			{
				this.textEditorPanel = textEditorPanel ?? throw new ArgumentNullException(nameof(textEditorPanel));

				LocalisedLabel = "IDEMenu_Edit";
				LayoutID = new(kLayoutId);
				LazyMenu = textEditorPanel.BuildEditMenu;
			}
		}
		
		#endregion
		
		/// <summary>
		/// Must run before any saved layout can be restored through the command name.
		/// </summary>
		public static void Initialize() => Command.add(DoRestoreLayout, Command_RestoreLayout, "", "restore document window layout", "function");

		/// <summary>
		/// Writes a DocumentWorkspace element with the resource name, the grid's saved state, and
		/// one DocumentWindow element per placed window with its cell and scroll offsets. Each
		/// window holds one Editor element per text editor with path, cursor and focus; windows
		/// without a cell are skipped.
		/// </summary>
		public void SaveLayout(XmlDocument _xmlDoc, XmlNode _layoutNode)
		{
			var xml_docWindow2 = _xmlDoc.CreateElement("DocumentWorkspace");
			xml_docWindow2.SetAttribute("resource", Resource.name);

			grid.Save(xml_docWindow2, _xmlDoc);
			
			foreach (var window in Windows)
			{
				var loc = grid.GadgetGridLocation(window, true);
				if (loc == null || loc.x == -1 || loc.y == -1)
					continue;

				XmlElement xml_docFrame = _xmlDoc.CreateElement("DocumentWindow");
				xml_docFrame.SetAttribute("x", loc.x.ToString("G"));
				xml_docFrame.SetAttribute("y", loc.y.ToString("G"));
				xml_docFrame.SetAttribute("vscroll", window.ScrollPanel.VerticalScrollValue.ToString("F"));
				xml_docFrame.SetAttribute("hscroll", window.ScrollPanel.HorizontalScrollValue.ToString("F"));
				
				foreach (var editor in window.Editors)
				{
					if (editor is not TextEditorPanel textEditorPanel) continue;
					
					XmlElement xml_editor = _xmlDoc.CreateElement("Editor");
					xml_editor.SetAttribute("resource", textEditorPanel.Document.Link.Path);
					xml_editor.SetAttribute("cursorLine", textEditorPanel.Cursor.Line.ToString("G"));
					xml_editor.SetAttribute("cursorColumn", textEditorPanel.Cursor.Column.ToString("G"));
					xml_editor.SetAttribute("isFocused", (ActivePanel == editor).ToString());

					xml_docFrame.AppendChild(xml_editor);
				}
				
				xml_docWindow2.AppendChild(xml_docFrame);
			}
			
			_layoutNode.AppendChild(xml_docWindow2);
		}

		/// <summary>
		/// Always reports success; restoring may be deferred or find no resource and do nothing.
		/// </summary>
		public bool RestoreLayout(XmlNode _node)
		{
			DoRestoreLayout(_node, null);
			return true;
		}

		/// <summary>
		/// The optional first argument picks the tab to open in. If the project is still loading,
		/// the restore runs once on load, and a tab destroyed in the meantime is dropped.
		/// </summary>
		static void DoRestoreLayout(XmlNode node, object[] args)
		{
			if (!TextEditorPanel.IsEnabled) return;

			var targetWorkspace = args?.ElementAtOrDefault(0) as TabItem;

			if (IDE.IsProjectLoadingComplete) 
				RestoreFromLayout(node, targetWorkspace);
			else
			{
				IDE.OnProjectLoaded.DoOnce(projectLoadedMessage =>
				{
					if (targetWorkspace is not {Destroyed: false})
						targetWorkspace = null;
						
					RestoreFromLayout(node, targetWorkspace);
				});
			}
		}

		static void RestoreFromLayout(XmlNode _node, TabItem targetWorkspace)
		{
			// The name is tried as a resource, then as an included file, then as a document link
			// inside extension files; if all fail, nothing is restored.
			string resourceName = _node.Attributes?["resource"]?.Value;
			var resource = ProjectInfo.Current.FindResourceByName(resourceName);

			resource ??= ProjectInfo.Current.IncludedFiles
				.FirstOrDefault(x => x.name == resourceName);

			resource ??= ProjectInfo.Current.GetResourcesByType<GMExtension>()
				.Cast<GMExtension>()
				.SelectMany(x => x.files)
				.Cast<IProvideText>()
				.SelectMany(x => x.DocumentLinks)
				.FirstOrDefault(x => x.Name == resourceName)?.Resource;

			if (resource == null) return;

			DocumentWorkspace workspace = DocumentWorkspaceManager.OpenExistingOrNew(resource, targetWorkspace);
			
			foreach (XmlNode onode in _node.ChildNodes)
			{
				if (onode.Name == "Grid")
					workspace.grid.Load((XmlElement)onode);
				else if (onode.Name == "DocumentWindow")
				{
					// A window without a readable cell is skipped, while missing scroll, cursor
					// and focus values fall back to 0, 0 and false.
					if (!int.TryParse(onode.Attributes?["x"]?.Value, out int originX) ||
						!int.TryParse(onode.Attributes?["y"]?.Value, out int originY))
						continue;

					if (!float.TryParse(onode.Attributes?["vscroll"]?.Value, out float scrollVert))
						scrollVert = 0f;

					if (!float.TryParse(onode.Attributes?["hscroll"]?.Value, out float scrollHorz))
						scrollHorz = 0f;

					DocumentWindow window;
			
					// Cell 0,0 reuses the window created by the constructor; other cells get a new
					// window through AddPanel with None, which uses that stored cell.
					if (originX == 0 && originY == 0)
						window = workspace.Windows.First();
					else
						workspace.AddPanel(window = new DocumentWindow(workspace), eGUIDirection.None, originX, originY);

					window.ScrollPanel.VerticalScrollValue = scrollVert;
					window.ScrollPanel.HorizontalScrollValue = scrollHorz;
				
					for (var onodeChild = onode.FirstChild; onodeChild != null; onodeChild = onodeChild.NextSibling)
					{
						string resourcePath = onodeChild.Attributes?["resource"]?.Value;

						if (!int.TryParse(onodeChild.Attributes?["cursorLine"]?.Value, out int cursorLineIdx))
							cursorLineIdx = 0;
						
						if (!int.TryParse(onodeChild.Attributes?["cursorColumn"]?.Value, out int cursorColumnIdx))
							cursorColumnIdx = 0;

						if (!bool.TryParse(onodeChild.Attributes?["isFocused"]?.Value, out bool isFocused))
							isFocused = false;

						// Editors are matched by document path and never created here, so saved
						// editors with no open match are ignored.
						TextEditorPanel editor = window.Editors.OfType<TextEditorPanel>().FirstOrDefault(x => x.Document.Link.Path == resourcePath);
						if (editor != null)
						{
							editor.Cursor.Set(cursorLineIdx, cursorColumnIdx,
								eCursorMode.Line);

							// Focus is applied only when the workspace itself is focused, and
							// waits for the next post-layout pass.
							if (isFocused && window.Workspace.Focused)
							{
								WindowManager.OnPostLayout.DoOnce(() =>
								{
									IDE.WindowManager.SetFocus(editor, true);
								});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Opens a new desktop tab when none is given, and returns null if that tab cannot be
		/// opened.
		/// </summary>
		public static DocumentWorkspace CreateNew(ResourceBase asset, TabItem workspaceTab)
		{
			if (workspaceTab == null)
			{
				workspaceTab = IDE.WindowManager.OpenDesktopTab("", true);
				if (workspaceTab == null)
					return null;
			}

			var window = new DocumentWorkspace(asset, workspaceTab);
			workspaceTab.AddWindow(window, true);
			
			return window;
		}
		
		#region UI

		IReadOnlyList<ResourceBase> IResourceEditor.GetResourceIds()
		{
			return new[] { Resource };
		}

		string IResourceEditor.OpenCommand => "open_script_editor";
			
		#endregion
		
		/// <summary>
		/// Describes a kind of banner, while the static registries hold live banners and dismissals
		/// keyed by asset name.
		/// </summary>
		private sealed class DocumentNotfication
		{ 
			public enum eLevel
			{
				Info,
				Warning,
				Error,
			}
			
			public sealed class DocumentNotficationInst
			{
				public DocumentNotfication NotificationType { get; init; }
				public Action DismissStrategy { get; set; }
				
				public string Name { get; set; }

				/// <summary>
				/// Runs the dismiss action first, then removes the entry from the registry.
				/// </summary>
				public void Dismiss()
				{
					DismissStrategy?.Invoke();
					DocumentNotifications.Remove(Name);
				}
			}
			
			public string Caption { get; init; }
			public eLevel Level { get; init; }
			public bool Dismissable { get; init; }
			public string Icon { get; init; }

			static Dictionary<string, HashSet<DocumentNotfication>> DismissedDocumentNotifications = new();
			static Dictionary<string, DocumentNotficationInst> DocumentNotifications = new();
			
			public static DocumentNotficationInst CreateNotification(ResourceBase asset, DocumentNotfication notification)
			{
				var res = new DocumentNotficationInst()
				{
					NotificationType = notification, 
					Name = asset.name
				};
				
				// A second banner for the same asset name replaces the earlier registry entry,
				// which then can no longer be reached through ClearNotifications.
				DocumentNotifications[asset.name] = res;
				return res;
			}

			public static bool HasDismissedNotification(ResourceBase asset, DocumentNotfication warning) =>
				DismissedDocumentNotifications.TryGetValue(asset.name, out var value) && value.Contains(warning);

			public static void DismissNotification(ResourceBase asset, DocumentNotfication warning)
			{
				if (!DismissedDocumentNotifications.ContainsKey(asset.name))
					DismissedDocumentNotifications.Add(asset.name, new());
				
				DismissedDocumentNotifications[asset.name].Add(warning);
			}

			public static void ClearDismissedNotifications() =>
				DismissedDocumentNotifications.Clear();
			
			public static void ClearNotifications()
			{
				// Iterates over a copy because Dismiss removes entries, and changing a Dictionary
				// while enumerating it throws.
				foreach (var notif in DocumentNotifications.Values.ToList())
					notif.Dismiss();
				
				DocumentNotifications.Clear();
			}
		}

		/// <summary>
		/// Shown when a visualized document has no matching grammar; it can be dismissed.
		/// </summary>
		static readonly DocumentNotfication UnknownFormatWarning = new()
		{
			Caption = "TextEditor_WarningBanner_UnknownScriptFormat",
			Level = DocumentNotfication.eLevel.Warning,
			Dismissable = true
		};

		/// <summary>
		/// Shown when a linked document belongs to another project or is a ghost; it cannot be
		/// dismissed.
		/// </summary>
		static readonly DocumentNotfication ReadOnlyPrefabViewWarning = new()
		{
			Caption = "TextEditor_WarningBanner_ReadOnlyPrefabView",
			Level = DocumentNotfication.eLevel.Warning,
			Dismissable = false,
			Icon = "listviewexplorer_readonly_icon"
		};
	}
}

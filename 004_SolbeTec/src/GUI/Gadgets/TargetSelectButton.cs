using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Core.CoreOS.System;
using SolbeTec.GUI.Layout;
using SolbeTec.Graphics;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins;
using SolbeTec.Runtime;
using SolbeTec.User;
using SolbeTec.GUI;

namespace SolbeTec.GUI.Gadgets
{
	public class TargetSelectButton : ToggleButton
	{
		private PopupWindow m_popupWindow;
		private List<ListBox> m_lists;
		private List<Label> m_labels;
		private Window m_addDialog;
		private Button m_deviceEditorButton;

		private enum eTargetSelectionList
		{
			Platform = 0,
			Runtime,
			Device,
			Config,
			Total
		}

		public static string TargetPlatform = null;

		private List<string> availablePlatforms;

		/// <summary>
		/// The list of installed license modules. Used for the check mark that shows if you can build in a given
		/// runtime.
		/// </summary>
		private List<string> installedModules = null;

		private bool m_requestedState;

		private ModulesAvailabilityManager m_availabilityManager = new ModulesAvailabilityManager();

		public TargetSelectButton()
		{
			StyleName = "target_select_button";

			OnButtonStateChange.DoEveryTime(TargetSelect_UpdatePopUp);
			TargetManager.OnTargetChanged.DoEveryTime(TargetSelect_SelectionChanged);
			TargetManager.OnTargetInstalled.DoEveryTime(TargetSelect_TargetInstalled);

			//
			// Generic popup window creation
			//

			m_popupWindow = new PopupWindow();
			m_popupWindow.StyleName = "target_select_popup";
			m_popupWindow.GridColumnLayout = GridLayout.StringsToArray(new string[] { "auto", "*",
																					  "auto", "*",
																					  "auto", "*",
																					  "auto", "*" } );
			m_popupWindow.OnActiveStateChange.DoEveryTime(TargetSelect_UpdateToggle);
			m_popupWindow.OnPostRender.DoEveryTime(TargetSelect_PostPopUpRender);
			m_popupWindow.HandleMouseEvents = true;

			m_lists = new List<ListBox>();
			for (eTargetSelectionList ets = eTargetSelectionList.Platform; ets < eTargetSelectionList.Total; ets++)
			{
				// Each list takes two grid columns, one "auto" and one "*"; for example, Device
				// (2) uses columns 4 and 5, which matches the eight column layouts above.
				int pos = ((int)ets) * 2;

				m_popupWindow.Grid[pos, 0].StyleName = "target_select_panel";
				m_popupWindow.Grid[pos + 1, 0].StyleName = "target_select_headingpanel";

				m_popupWindow.Grid[pos, 1].StyleName = "target_select_panel";
				m_popupWindow.Grid[pos + 1, 1].StyleName = "target_select_listpanel";

				Label heading = new Label();
				heading.StyleName = "target_select_heading";
				heading.LocalisationCaption = "TargetSelection_" + ets.ToString();

				ListBox list = new ListBox();
				list.StyleName = "target_select_list";
				if (ets == eTargetSelectionList.Platform)
				{
					list.OnGadgetSelected.DoEveryTime(TargetSelect_PlatformSelected);
				}
				if (ets == eTargetSelectionList.Runtime)
				{
					list.OnGadgetSelected.DoEveryTime(TargetSelect_RuntimeSelected);
				}
				// Config is left out because selecting a config goes through a project save and
				// SetConfig, added in InitialiseTargetInfo, not through the target manager.
				if (ets != eTargetSelectionList.Config)
				{
					list.OnGadgetSelected.DoEveryTime(TargetSelect_UpdateTargetManager);
				}

				m_lists.Add(list);

				CheckBox placeholder = new CheckBox();
				placeholder.CheckBoxStyle = "target_select_checkbox";
				placeholder.Checked = false;
				placeholder.HandleMouseEvents = false;
				placeholder.ResizeMode = eStackPanelResizeMode.Contract;
				placeholder.AcceptsFlow = false;

				if (ets == eTargetSelectionList.Device)
				{
					m_deviceEditorButton = new Button();
					m_deviceEditorButton.Icon = FileAPIPath.Combine("icon_pencil.png");
					m_deviceEditorButton.Width = GUIMeasurement.DpiPixels(32.0f);
					m_deviceEditorButton.MarginLeft = GUIMeasurement.DpiPixels(2.0f);
					m_deviceEditorButton.MarginRight = GUIMeasurement.DpiPixels(6.0f);
					m_deviceEditorButton.Right = GUIMeasurement.DpiPixels(6.0f);
					m_deviceEditorButton.MarginTop = GUIMeasurement.DpiPixels(2.0f);
					m_deviceEditorButton.MarginBottom = GUIMeasurement.DpiPixels(2.0f);
					m_deviceEditorButton.OnButtonClick.DoEveryTime(() => TargetSelect_EditDevices(false));
					m_deviceEditorButton.LayoutID = new LayoutID("my_button");
					m_deviceEditorButton.StyleName = "no_frame_button";
					m_deviceEditorButton.ToolTipLocalisationCaption = "TargetSelection_Device_Editor";

					Grid subTable = new Grid();
					subTable.GridRowLayout = new GridLayout[] {
						new GridLayout ( 0.0f, eGridLayoutMode.Auto )
					};
					subTable.GridColumnLayout = new GridLayout[] {
						new GridLayout ( 1.0f, eGridLayoutMode.Star ),
						new GridLayout ( 1.0f, eGridLayoutMode.Auto ),
					};
					subTable.Width = GUIMeasurement.Percentage(100.0f);

					subTable.AddChildGadget(heading, 0, 0, 1, 1);
					subTable.AddChildGadget(m_deviceEditorButton, 0, 1, 1, 1);
					subTable.GridResizeMode = eGridResizeMode.Dynamic;

					// The heading with its button goes in row 0 of column pos+1, and the list
					// spans columns pos to pos+1 in row 1, with the placeholder checkbox in row 0
					// of column pos.
					m_popupWindow.AddChildGadget(subTable, 0, pos + 1, 1, 1);
					m_popupWindow.AddChildGadget(list, 1, pos, 1, 2);
				}

				// create config list with a edit button, just like the device list
				else if (ets == eTargetSelectionList.Config)
				{
					Button configEditorButton = new Button();
					configEditorButton.Icon = "ResourceIcons/icon_RT_config.png";
					configEditorButton.Width = GUIMeasurement.DpiPixels(32.0f);
					configEditorButton.MarginLeft = GUIMeasurement.DpiPixels(2.0f);
					configEditorButton.MarginRight = GUIMeasurement.DpiPixels(6.0f);
					configEditorButton.Right = GUIMeasurement.DpiPixels(6.0f);
					configEditorButton.MarginTop = GUIMeasurement.DpiPixels(2.0f);
					configEditorButton.MarginBottom = GUIMeasurement.DpiPixels(2.0f);
					configEditorButton.OnButtonClick.DoEveryTime(() => {
						Plugins.Command.execute ( "open_config_editor" );

						m_popupWindow.DeactivatePopup();
					} );
					configEditorButton.LayoutID = new LayoutID("config_button");
					configEditorButton.StyleName = "no_frame_button";
					configEditorButton.ToolTipLocalisationCaption = "TargetSelection_Config_Editor";

					Grid subTable = new Grid();
					subTable.GridRowLayout = new GridLayout[] {
						new GridLayout ( 0.0f, eGridLayoutMode.Auto )
					};
					subTable.GridColumnLayout = new GridLayout[] {
						new GridLayout ( 1.0f, eGridLayoutMode.Star ),
						new GridLayout ( 1.0f, eGridLayoutMode.Auto ),
					};
					subTable.Width = GUIMeasurement.Percentage(100.0f);

					subTable.AddChildGadget(heading, 0, 0, 1, 1);
					subTable.AddChildGadget(configEditorButton, 0, 1, 1, 1);
					subTable.GridResizeMode = eGridResizeMode.Dynamic;

					m_popupWindow.AddChildGadget(subTable, 0, pos + 1, 1, 1);
					m_popupWindow.AddChildGadget(list, 1, pos, 1, 2);
				}
				else
				{
					m_popupWindow.AddChildGadget(heading, 0, pos + 1, 1, 1);
					m_popupWindow.AddChildGadget(list, 1, pos, 1, 2);
				}
				m_popupWindow.AddChildGadget(placeholder, 0, pos, 1, 1);
			}

			IDE.OnProjectLoaded.DoEveryTime(ProjectLoaded);

			// A device edit rebuilds the runtime and device lists for the current platform and
			// then pushes the selection back into the target manager.
			DeviceEditor.OnDeviceChanged.DoEveryTime(() => {
				TargetSelect_PlatformSelected(TargetManager.Platform);
				TargetSelect_UpdateTargetManager(null, -1);
			});

			HookupCallbacks();
		}

		public void HookupCallbacks()
		{
			DesktopDetails details = IDE.WindowManager.GetDesktopDetails(DesktopManager.GetId(DesktopManager.Current));
			TargetSelectButton TargetSelectBtn = details.stackPanel.FindGadget<TargetSelectButton>("target_select_button");

			// Find the target select button and its supporting gadgets. On the primary desktop the button is shown
			// and the labels and splitters are hidden.
			if (TargetSelectBtn != null)
			{
				IList<GUIBase> showGadgets = new List<GUIBase>(10);
				IList<GUIBase> hideGadgets = new List<GUIBase>(10);

				// Only the primary desktop initialises target info and shows the button, hiding
				// the separate labels and splitters; other desktops pass empty lists.
				if (DesktopManager.GetId(DesktopManager.Current) == DesktopManager.PrimaryDesktop)
				{
					TargetSelectBtn.InitialiseTargetInfo();
					showGadgets.Add(TargetSelectBtn);

					AddChildToList(TargetSelectBtn.parent, "target_select_splitter_1", hideGadgets);
					AddChildToList(TargetSelectBtn.parent, "target_select_splitter_2", hideGadgets);
					AddChildToList(TargetSelectBtn.parent, "target_select_splitter_3", hideGadgets);
					AddChildToList(TargetSelectBtn.parent, "target_select_splitter_4", hideGadgets);
					AddChildToList(TargetSelectBtn.parent, "target_select_label_0", hideGadgets);
					AddChildToList(TargetSelectBtn.parent, "target_select_label_1", hideGadgets);
					AddChildToList(TargetSelectBtn.parent, "target_select_label_2", hideGadgets);
					AddChildToList(TargetSelectBtn.parent, "target_select_label_3", hideGadgets);
					AddChildToList(TargetSelectBtn.parent, "target_select_label_4", hideGadgets);
				}

				// Toggle gadgets.
				WindowManager.ToggleGadgetsLoadClose(details, showGadgets, true);
				WindowManager.ToggleGadgetsLoadClose(details, hideGadgets, false);

				void AddChildToList(GUIBase _parent, string _childLayoutId, IList<GUIBase> _list)
				{
					if ((_parent == null) || string.IsNullOrEmpty(_childLayoutId) || (_list == null)) { return; }

					GUIBase child = _parent.FindGadget(_childLayoutId);
					if (child != null) { _list.Add(child); }
				}
			}
		}

		//==============================================================================
		private void ProjectLoaded ( IDE.ProjectLoadedMessage projectLoadedMessage )
		{
			InitConfigs();

			GMProject project = ProjectManager.Current;
			if ( null != project )
			{
				project.OnConfigsChanged += TargetSelect_ConfigsChanged;
				project.OnActiveConfigChanged += TargetSelect_SetSelectedConfig;
			}

			// We need to display installed runtimes, even if a project isn't loaded.
			TargetSelect_TargetInstalled();
		}

		//==============================================================================
		public override void Destroy()
		{
			TargetManager.OnTargetChanged.Remove(TargetSelect_SelectionChanged);
			TargetManager.OnTargetInstalled.Remove(TargetSelect_TargetInstalled);
			IDE.OnProjectLoaded.Remove (ProjectLoaded);
			base.Destroy();
		}

		//==============================================================================
		/**
		 * This function needs to be called after the target select gadgets are loaded, since it needs the parent
		 * gadgets to exist not to be null when searching for childs. Can't do it in the TargetSelectButton constructor
		 * since it is run before the gadgets are loaded from file.
		 */
		public void InitialiseTargetInfo()
		{
			m_labels = new List<Label>();
			// m_labels is filled with one entry per list, nulls included, so the index always
			// matches eTargetSelectionList; with no parent it stays empty, and the later indexing
			// by list would fail.
			if (parent != null)
			{
				for (eTargetSelectionList ets = eTargetSelectionList.Platform; ets < eTargetSelectionList.Total; ets++ )
				{
					Label label = parent.FindGadget<Label>("target_select_label_" + ((int)ets).ToString());
					m_labels.Add(label);

					if (label != null)
					{
						label.OnMouseDown.DoEveryTime((x, y, buttons) => {
							// Clicking a label only opens the popup; it never closes it.
							if ( false == Pressed )
							{
								TargetSelect_UpdatePopUp(true);
							}
						});
					}
				}
			}

			// By default, disable mouse input until the loading phase is complete.
			if (!IDE.IsProjectLoadingComplete)
			{
				HandleMouseEvents = false;
				IDE.OnProjectLoaded.DoOnce((projectLoadedMessage) =>
				{
					HandleMouseEvents = true;
					// Defer the platform setup until after the next layout pass.
					WindowManager.OnPostLayout.DoOnce(() => {
						InitPlatforms();
					});
				});
			}
			else
			{
				InitConfigs();
				InitPlatforms();
			}

			// There's potential for user access rights to change due to their license changing. We need to respond
			// to that by repopulating these lists.
			IDE.OnLicenseChanged.DoEveryTime(() => {
				InitConfigs();
				InitPlatforms();
			});

			m_lists[(int)eTargetSelectionList.Config].OnGadgetSelected.DoEveryTime((_config, _index) =>
			{
				var config = _config?.Tag as string;
				var project = ProjectManager.Current;
				if (project != null && !string.IsNullOrEmpty(config) && project.config != config)
				{
					// Changing configs in a dirty project will cause unsaved changes to be lost and build a different config
					// to what you were expecting, so always save the project before changing the active config.
					IDE.SaveProjectIncremental((_success, _serialiseException) =>
					{
						if (_success)
						{
							project.SetConfig(config);
						}
					});
				}
			});
		}

		//==============================================================================
		private bool AllowYYC(string _platform)
		{
			if (IDE.CurrentUser == null || !IDE.CurrentUser.IsLoggedIn)
				return false;

			// "Test" never allows YYC, whatever the user's feature rights are.
			return _platform != "Test" && IDE.CurrentUser.IsFeatureAllowed("yyc", _platform) == true;
		}

		//==============================================================================
		private bool AllowCronus(string _platform)
		{
			if (IDE.CurrentUser == null || !IDE.CurrentUser.IsLoggedIn)
				return false;

			if (_platform == "Windows" ||
				_platform == "WebAssembly" ||
				_platform == "operagx" ||
				_platform == "Linux" ||
				_platform == "Mac")
			{
				if ((IDE.CurrentUser.InternalDeveloper || TargetManager.UserAllowedPlatforms.Contains("cronus")))
				{
					// Free licenses never get Cronus, even for internal developers.
					if (!IDE.CurrentUser.IsFreeLicense && IDE.CurrentUser.IsFeatureAllowed("cronus", _platform))
						return true;
				}
			}
			return false;
		}

		//==============================================================================
		/*
		 * This determines what targets are shown. For example when assessing the user
		 * rights to only allow uploading to reddit if the user has the right to.
		 */
		void SetAvailablePlatforms()
		{
			IEnumerable<string> unusedModules = m_availabilityManager.GetUnusedModules();

			availablePlatforms = new List<string>();
			// unusedModules is enumerated once for each platform, with the exact-case names
			// returned by SupportedTargetPlatforms.
			availablePlatforms.AddRange(TargetRuntimes.SupportedTargetPlatforms.Invoke().Where(_plat => unusedModules.Contains(_plat) == false));

			//Test platform is built in, so needs to be manually added when no other platform exists
			//that has the same paradigms for the uniform compile options
			if (TargetManager.UserAllowedPlatforms.Contains("Windows") == false &&
				TargetManager.UserAllowedPlatforms.Contains("Mac") == false &&
				TargetManager.UserAllowedPlatforms.Contains("Linux") == false)
			{
				availablePlatforms.Add("Test");
			}

			// the reddit target is only shown when the feature is allowed
			if (!IDE.Reddit_FeatureAllowed && availablePlatforms.Contains("reddit"))
			{
				availablePlatforms.Remove("reddit");
			}
		}

		//==============================================================================
		/*
		 * Refresh Configurations
		 */
		protected void InitConfigs()
		{
			// Only the first call builds availablePlatforms here. InitPlatforms always rebuilds
			// it.
			if (availablePlatforms == null)
			{
				SetAvailablePlatforms();
			}

			// clear available configs
			TargetSelect_UpdateConfigs(null);

			GMProject project = ProjectManager.Current;
			if (null != project)
			{
				TargetSelect_UpdateConfigs(project.GetAvailableConfigs());
				TargetSelect_SetSelectedConfig(project.config);
			}
		}

		//==============================================================================
		/*
		 * Refresh Platform list
		 */
		protected void InitPlatforms()
		{
			ListBox platforms = m_lists[0];

			platforms.RemoveAllListItems();

			string activePlatform = TargetManager.Platform;
			int platformSelection = -1;
			int defaultSelection = -1;

			IEnumerable<string> unusedModules = m_availabilityManager.GetUnusedModules();
			SetAvailablePlatforms();

			//Add all platforms, order matters; the desktop platform of the current OS comes first
			string[] orderOfPlatforms;
			if (global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Mac)
			{
				orderOfPlatforms = new string[] { "operagx", "wasm", "Test", "Mac", "Windows", "Linux", "reddit", "HTML5", "android", "ios", "tvos", "ps4", "ps5", "xboxseriesxs", "switch", "switch2" };
			}
			else if (global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Linux)
			{
				orderOfPlatforms = new string[] { "operagx", "wasm", "Test", "Linux", "Windows", "Mac", "reddit", "HTML5", "android", "ios", "tvos", "ps4", "ps5", "xboxseriesxs", "switch", "switch2" };
			}
			else
			{
				orderOfPlatforms = new string[] { "operagx", "wasm", "Test", "Windows", "Mac", "Linux", "reddit", "HTML5", "android", "ios", "tvos", "ps4", "ps5", "xboxseriesxs", "switch", "switch2" };
			}
			int platformCount = 0;

			foreach (string option in orderOfPlatforms)
			{
				// A platform is listed only if it appears in both orderOfPlatforms and
				// availablePlatforms; anything available but missing from the order array is never
				// shown.
				int platformIndex = availablePlatforms.FindIndex((n => n.Equals(option)));

				if (0 <= platformIndex)
				{
					string platform = availablePlatforms[platformIndex];

					CheckBox checkBox = AddListItem(platforms, $"TargetSelection_Platform_{platform}", true, platform);
					// unusedModules is compared against the lower-cased name, while
					// availablePlatforms was filtered using the name exactly as given; a platform
					// whose case differs stays listed but shown as missing a module.
					bool isModuleMissing = unusedModules.Contains(platform.ToLower());
					if ((activePlatform == platform) && !isModuleMissing)
					{
						// platformCount counts only the items actually added, so it matches the
						// ListBox index and not the position in orderOfPlatforms.
						platformSelection = platformCount;
					}

					// remember the first one we don't lack a module for, it is what is "default"
					if (defaultSelection < 0 && !isModuleMissing)
					{
						defaultSelection = platformCount;
					}

					// whatever that localised tooltip will say, we need to use a platform specific module
					if (isModuleMissing)
					{
						// A platform that is missing a module is shown greyed and cannot be
						// selected, yet it still takes an index and can still receive the tooltip.
						checkBox.Deactivated = true; // this will make sure greying looks right
						checkBox.HandleMouseEvents = true; // this will let the tooltip activate
						checkBox.ReadOnly = true; // this will make sure we can't select
						checkBox.ToolTipLocalisationCaption = "runtime_modules_not_available_tooltip";
						checkBox.ToolTipLocalisationArguments = new[] { global::Core.CoreOS.System.Platform.OSTypeFullName };
					}

					platformCount++;
				}
			}

			// try and restore last target
			if (platformSelection >= 0)
			{
				platforms.SelectListItem(platformSelection);
			}
			else
			{
				// if nothing else is relevant select the last Target favourite
				defaultSelection = platforms.GetStringItems().FindIndex((a => a == TargetManager.TestPlatform_Actual));

				// if this is a new project we will need to use what this type of OS prefers
				if ( defaultSelection < 0 )
				{
					defaultSelection = platforms.GetStringItems().FindIndex((a => a == "Test"));
				}

				platforms.SelectListItem(defaultSelection);
			}
		}

		//==============================================================================
		/*
		 * Add a selectable item to a target select list
		 */
		protected CheckBox AddListItem(ListBox _list, string _caption, bool _localised, string _tag)
		{
			//this is needed by platform list and runtime lists to show if targets are install.
			if (installedModules == null)
			{
				TargetSelect_TargetInstalled();
			}

			CheckBox checkbox = new CheckBox();
			Image targetIcon = new Image();
			targetIcon.StyleName = "target_select_icon";

			if (availablePlatforms.Contains(_tag))
			{
				UpdatePlatformIcon(_tag, ref targetIcon);
				checkbox.AddChildGadget(targetIcon);
				// The icon style is worked out again on every render, so license or install
				// changes show up without rebuilding the list.
				checkbox.OnPostRender.DoEveryTime((_deltatime, _contentArea) =>
				{
					UpdatePlatformIcon(_tag, ref targetIcon);
				});
            }

			if (_localised)
			{
				checkbox.LocalisedLabel = _caption;
			}
			else
			{
				checkbox.Label = _caption;
			}

			checkbox.CheckBoxStyle = "target_select_checkbox";
			checkbox.Tag = _tag;
			checkbox.m_canSelectWithKeyboard = false;


			_list.AddListItem(checkbox);

			// Each item adds its own handler to the list and nothing removes it, so the handlers
			// pile up for every item ever created; each one only updates the checkbox it captured.
			_list.OnGadgetSelected.DoEveryTime((_gadget, _index) =>
			{
				// there are 3 visual pieces of information available on checkbox:
				// 1 - a label
				// 2 - a checkbox
				// 3 - a target icon (overlaid over where the checkbox would be normally)
				//
				// We have a special case for target icons *when the target is not usable yet*. So just checking the checkbox
				// is not enough to tell us whether the item is selected, we also need to check the target icon is *not* the
				// special icon.
				checkbox.Checked = (_gadget == checkbox) && (targetIcon.StyleName == "target_select_icon");
			});

			return checkbox;
		}

		private void UpdatePlatformIcon(string _tag, ref Image targetIcon)
		{
			// With no user or no active runtime entry the icon keeps its current style, which is
			// "target_select_icon" on a new item.
			if (IDE.CurrentUser != null && RuntimeEntry.Active != null)
			{
				bool isTarget = TargetRuntimes.SupportedRuntimeModules.Invoke().TryGetValue(_tag.ToLower(), out SupportedRuntimeModuleData moduleData);
				if (_tag == "Test") // Testmode is legacy and always allowed
				{
					targetIcon.StyleName = "target_select_icon";
				}
				else if (!IDE.CurrentUser.GetUsersRuntimeModules().Contains(_tag.ToLower()))
				{
					targetIcon.StyleName = "target_select_target_no_license";
				}
				else if (isTarget && !installedModules.Contains(moduleData.reciptId))
				{
					targetIcon.StyleName = "target_select_target_not_downloaded";
				}
				else
				{
					targetIcon.StyleName = "target_select_icon";
				}
			}
		}

		//==============================================================================
		private void TargetSelect_ActiveConfigChanged(string _config)
		{
		}

		//==============================================================================
		/*
		 * Set the Selection from the active config
		 */
		protected void TargetSelect_SetSelectedConfig(string _config)
		{
			ListBox configs = m_lists[(int)eTargetSelectionList.Config];

			ReadOnlyCollection<GUIBase> configItems = configs.Items;

			int configItemCount = configItems.Count;
			for (int i = 0; i < configItemCount; ++i)
			{
				// Every matching item gets selected in turn, so with duplicate tags the last match
				// wins. The label is updated even when nothing matches.
				if ( (configItems[i].Tag as string) == _config)
				{
					configs.SelectListItem(i);
				}
			}

			Label label = m_labels?[(int)eTargetSelectionList.Config];
			if (label != null)
			{
				label.Caption = _config;
			}
		}

		//==============================================================================
		private void TargetSelect_ConfigsChanged()
		{
			// This assumes a current project; it is only hooked to a project's own
			// OnConfigsChanged event.
			List<string> availableConfigs = ProjectManager.Current.GetAvailableConfigs();
			TargetSelect_UpdateConfigs(availableConfigs);
		}

		//==============================================================================
		/*
		 * Update Configuration List
		 */
		protected void TargetSelect_UpdateConfigs(List<string> _availableConfigs)
		{
			ListBox configs = m_lists[(int)eTargetSelectionList.Config];

			UpdateList(configs, _availableConfigs, null);

			if (null != ProjectManager.Current)
			{
				TargetSelect_SetSelectedConfig(ProjectManager.Current.config);
			}
		}

		//==============================================================================
		/*
		 * Update Platform List - Enable/Disable dependant toolbar items
		 */

		private void EnableToolBarMenu(DesktopDetails dd, string _toolbarLayoutId, string _menuLayoutId, bool _bEnable)
		{
			if (!dd.HasChrome())
			{
				return;
			}
			if (!String.IsNullOrEmpty(_toolbarLayoutId))
			{
				Button testButton = dd.Chrome.MasterToolbar.FindGadget<Button>(_toolbarLayoutId);
				if (testButton != null)
				{
					testButton.Deactivated = !_bEnable;
				}
			}
			if (!String.IsNullOrEmpty(_menuLayoutId))
			{
				MenuEntry menuEntry = dd.Chrome.MasterMenuBar.FindGadget<MenuEntry>(_menuLayoutId);
				if (menuEntry != null)
				{
					menuEntry.Active = _bEnable;
				}
			}
		}

		//==============================================================================
		// Runtime Selection
		protected void TargetSelect_PlatformSelected(GUIBase _gadget, int _index)
		{
			TargetPlatform = _gadget?.Tag as string;
			TargetSelect_PlatformSelected (TargetPlatform);
		}

		//==============================================================================
		protected void TargetSelect_RuntimeSelected(GUIBase _gadget, int _index)
		{
			TargetSelect_UpdateTargetManager(_gadget, _index);

			UpdateDevices (TargetPlatform);
		}

		//==============================================================================
		/*
		 * Fills out the device list.
		 */
		private void UpdateDevices ( string _platform )
		{
			ListBox devices = m_lists[(int)eTargetSelectionList.Device];

			// The device editor button is disabled for these platforms; on macOS this also
			// includes Mac and switch.
			if (_platform == "Windows"
			    || _platform == "ps4"
			    || _platform == "ps5"
			    || _platform == "xboxone"
			    || _platform == "xboxseriesxs"
			    || _platform == "wasm"
			    || _platform == "reddit"
			    || (global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Mac && (_platform == "Mac" || _platform == "switch"))
			    )
			{
				m_deviceEditorButton.Deactivated = true;
			}
			else
			{
				m_deviceEditorButton.Deactivated = false;
			}

			IPlatformDeviceManager deviceManager = DeviceManager.GetPlatformDeviceManager(_platform);

			List<string> _defaultDevices, _userDevices;
			string _defaultSel = null;

			if (deviceManager != null)
			{
				_defaultDevices = deviceManager.DefaultDevices;
				_userDevices = deviceManager.UserDevices ?? new List<string>();
				// An explicitly selected device wins; otherwise the manager's default selection is
				// used.
				_defaultSel = !string.IsNullOrEmpty(deviceManager.SelectedDevice) ? deviceManager.SelectedDevice : deviceManager.DefaultSelectedDevice;
			}
			else
			{
				_defaultDevices = new List<string>();
				_userDevices = new List<string>();
			}

			// User list is highest priority, defaults are below.
			UpdateList(devices, _userDevices, _defaultDevices, "TargetSelection_Device_");

			// Each call replaces the double-click handler, so the list keeps only one.
			devices.OnGadgetDoubleClicked.Remove(TargetSelect_DeviceDoubleClicked);
			devices.OnGadgetDoubleClicked.DoEveryTime(TargetSelect_DeviceDoubleClicked);

			SetSelectionFromTag(_defaultSel, devices);
		}

		//==============================================================================
		/*
		 * Refresh the list of available runtimes
		 */
		private void UpdateRuntimes ( string _platform )
		{
			ListBox runtimes = m_lists[(int)eTargetSelectionList.Runtime];
			
			List<string> localisedStrings = new List<string>();

			if (_platform == "HTML5")
			{
				localisedStrings.Add( "Javascript" );
			}
			else
			{
				localisedStrings.Add( "VM" );

				// YYC and Cronus are checked against the static TargetPlatform, which holds the
				// last platform list selection, not the _platform argument.
				if ( !string.IsNullOrEmpty ( TargetPlatform ) && AllowYYC(TargetPlatform) )
				{
					localisedStrings.Add( "YYC" );
				}
			}

			if (!string.IsNullOrEmpty(TargetPlatform) && AllowCronus(TargetPlatform))
			{
				if (TargetPlatform == "Windows"
				    || TargetPlatform == "Linux"
					|| TargetPlatform == "Mac")
				{
					localisedStrings.Add ( "CronusVM" );
				}

				// This also covers the WebAssembly and operagx cases that AllowCronus accepts;
				// CronusNode is added for internal developers only, while Cronus itself is added
				// for every platform that passes.
				if (TargetPlatform == "WebAssembly" || TargetPlatform == "operagx")
				{
					if (IDE.CurrentUser.InternalDeveloper)
					{
						localisedStrings.Add ( "CronusNode" );
					}	
				}

				localisedStrings.Add( "Cronus" );
			}

			UpdateList(runtimes, null, localisedStrings, "TargetSelection_Runtime_");
			SetSelectionFromTag(TargetManager.Runtime, runtimes);
		}

		//==============================================================================
		/*
		 * Handle platform changing
		 */
		protected void TargetSelect_PlatformSelected(string _platform)
		{
			// "Test" is a special platform - we can't do uploads in test mode, but equally we want to retain our current target
			// so use the current target with a test suffix.
			if ( _platform == "Test" )
			{
				_platform = TargetManager.TestPlatform_Actual;
			}

			UpdateRuntimes(_platform);
			UpdateDevices(_platform);
		}


		//==============================================================================
		/*
		 * Update the target manager to reflect the current target selected
		 */
		protected void TargetSelect_UpdateTargetManager(GUIBase _gadget, int _index)
		{
			// Get the selected entry from each list
			CheckBox selectedPlatform = GetSelection(m_lists[(int)eTargetSelectionList.Platform]);
			CheckBox selectedRuntime = GetSelection(m_lists[(int)eTargetSelectionList.Runtime]);
			CheckBox selectedDevice = GetSelection(m_lists[(int)eTargetSelectionList.Device]);

			// Null selection here can happen if the lists are not initialised yet.
			if ((selectedPlatform == null) || (selectedRuntime == null))
			{
				return;
			}

			// update the displayed platform and target labels
			UpdateSelectionLabel(m_labels[(int)eTargetSelectionList.Platform], selectedPlatform);
			UpdateSelectionLabel(m_labels[(int)eTargetSelectionList.Runtime], selectedRuntime);
			UpdateSelectionLabel(m_labels[(int)eTargetSelectionList.Device], selectedDevice);

			// Until project loading is complete, the values already held by TargetManager are
			// kept, so lists filled during startup cannot overwrite the saved target.
			string platform = IDE.IsProjectLoadingComplete && (selectedPlatform != null) ? (selectedPlatform.Tag as string) : TargetManager.Platform;
			string runtime  = IDE.IsProjectLoadingComplete && (selectedRuntime  != null) ? (selectedRuntime.Tag  as string) : TargetManager.Runtime;
			string device   = IDE.IsProjectLoadingComplete && (selectedDevice   != null) ? (selectedDevice.Tag   as string) : TargetManager.Device;

			// Setting the target will also update any preference settings (like preferred device, config and runtime version)
			TargetManager.SetTarget(platform, runtime, device);

			// we need to feed the selection back to the device manager for signing to work.
			IPlatformDeviceManager deviceManager = DeviceManager.GetPlatformDeviceManager(platform);
			// Platforms without a device manager skip this step, and the target is still set.
			if (deviceManager != null)
			{
				deviceManager.SelectedDevice = device;
			}

		}


		//==============================================================================
		/*
		 * Update the list displays to reflect the current target
		 */
		protected void TargetSelect_SelectionChanged()
		{
			ListBox platforms = m_lists[(int)eTargetSelectionList.Platform];
			ListBox runtimes = m_lists[(int)eTargetSelectionList.Runtime];
			ListBox devices = m_lists[(int)eTargetSelectionList.Device];

			// Remove before setting selections, otherwise we will start updating
			// the target manager from here, which is not intended.
			platforms.OnGadgetSelected.Remove(TargetSelect_UpdateTargetManager);
			runtimes.OnGadgetSelected.Remove(TargetSelect_UpdateTargetManager);
			devices.OnGadgetSelected.Remove(TargetSelect_UpdateTargetManager);

			SetSelectionFromTag(TargetManager.Platform, platforms);
			SetSelectionFromTag(TargetManager.Runtime, runtimes);
			SetSelectionFromTag(TargetManager.Device, devices);

			platforms.OnGadgetSelected.DoEveryTime(TargetSelect_UpdateTargetManager);
			runtimes.OnGadgetSelected.DoEveryTime(TargetSelect_UpdateTargetManager);
			devices.OnGadgetSelected.DoEveryTime(TargetSelect_UpdateTargetManager);

			// One explicit update runs after the handlers are back, so the labels and device
			// manager still follow the target that was just applied.
			TargetSelect_UpdateTargetManager(null, -1);
		}

		protected void TargetSelect_TargetInstalled()
		{
			installedModules = new List<string>();
			if (RuntimeEntry.Active != null)
			{
				installedModules = RuntimeEntry.Active.GetInstalledModules().ToList();
			}
		}

		//==============================================================================
		/*
		 * Toggle the popup's display
		 *
		 * Always uses the absolute position of the button to position the popup.
		 * This deals with floating chrome issues, as the chrome changes its relative
		 * position, so we will use the absolute position of the button instead.
		 *
		 * The detachable chrome can still invoke these popups, and the popup will still
		 * appear central to the button that is shown within the detachable chrome.
		 *
		 * Note: This also means the popup will have a different split percentage for
		 * floating chrome, detachable chrome, and the existing desktops.
		 * E.G. you might have an 80% wide popup if the button is on the left edge
		 * of the window, but 30% wide if the button is at the far right edge.
		 */
		protected void TargetSelect_UpdatePopUp(bool _state)
		{
			if (_state)
			{
				// get the absolute position of our button so we can work out
				// the absolute position of the popup
				var absolutePosition = AbsoluteContentRect;

				// Place the popup directly below the button
				m_popupWindow.ActivatePopup(true);
				// Top and Right are set from the button's absolute rect, with Left cleared, so the
				// popup's right edge lines up with the button's right edge.
				m_popupWindow.Top = GUIMeasurement.NativePixels(absolutePosition.bottom);
				m_popupWindow.Left = null;
				m_popupWindow.Right = GUIMeasurement.NativePixels(WindowManager.Width - absolutePosition.right);

				// Update the popup layout and then force the list to reorder items,
				// Since the absolute positioning changes the target select item sort order.
				// This fixes an issue where screen area was being wasted.
				SolbeTec.Core.Utils.rect screen = new SolbeTec.Core.Utils.rect ( 0,0,WindowManager.Width,WindowManager.Height );
				// A layout pass is forced first so the list scroll areas have their sizes before
				// the height is measured.
				m_popupWindow.UpdateLayout ( true, true, screen, screen, screen, 1.0f, 0.0f, 0.0f );
				
				float maxHeight = 0.0f;
				foreach ( ListBox l in m_lists )
				{
					maxHeight = Math.Max ( maxHeight, l.TotalScrollAreaRect .h );
				}
				// The height is the tallest list plus the offset of the list row within the grid.
				maxHeight = maxHeight + m_popupWindow.Grid[0, 1].RelativeContentRect.top;
				m_popupWindow.Height = new GUIMeasurement ( maxHeight, eGUIMeasurementMode.Pixels );

				// refresh the runtimes/devices based on where our popup is
				TargetSelect_PlatformSelected(TargetManager.Platform);
			}
			else
			{
				m_popupWindow.DeactivatePopup();
			}
		}

		//==============================================================================
		protected void TargetSelect_UpdateToggle(bool _state)
		{
			m_requestedState = _state;

			// The popup closes using OnMouseUp.MouseButtonRelease with default parameters.
			// This consumes the mouse event, which prevents re-pressing the button.
			// We don't want that behaviour, because we need to toggle the popup even if
			// we click on the button again.
			WindowManager.OnPostInput.DoOnce(() =>
			{
				// Deferred until after input processing so the button's pressed state matches the
				// popup once the mouse event that closed it has been consumed.
				if (Pressed != m_requestedState)
				{
					NewPressed = m_requestedState; // Unfortunately this has to be set separately...
					ButtonClicked(false);
				}
			});
		}
		
		//==============================================================================
		/*
		 * Renders the popup on top of everything else.
		 * Some edge cases may allow the popup to appear off clip, (when using keyboard shortcut?)
		 * but that is not expected currently, as popup always appears underneath this gadget.
		 */
		protected void TargetSelect_PostPopUpRender(TimeSpan _deltatime, rect _renderArea)
		{
			bool bgMatrix = false;
			if (parent != null)
			{
				point target = ParentAbsolutePosition;
				float scale = LayoutManager.AbsoluteScale;
				// A matrix is pushed only for a nonzero offset or a scale other than 1, and it is
				// popped only under the same condition, so the push and pop stay paired.
				bgMatrix = (target.x != 0 || target.y != 0 || scale!=1.0f); //if there is a matrix worth saving, then do so
				if ( bgMatrix )
				{
					var mat = Matrix4.CreateTranslation(target.x, target.y, 0.0f);

					mat.Row0.X = scale;
					mat.Row1.Y = scale;
					mat.Row2.Z = scale;

					Scene.PushMatrix(mat);
				}
				Scene.PushClipRect(parent.RelativeClipRect);  // Set clip area to be the same as toolbar button itself.
			}
			Render(_deltatime);
			if (parent != null)
			{
				Scene.PopClipRect();					      // Restore clip area.
				if (bgMatrix)
				{
					Scene.PopMatrix();
				}
			}
		}

		// Forcibly set an item in the list selection based on what the Tag text value is.
		protected void SetSelectionFromTag(string _tag, ListBox _list)
		{
			CheckBox currentSelection = GetSelection(_list);
			// Compares the current selection's tag first so an already-correct list is left alone
			// and fires no OnGadgetSelected; a null or empty tag matches nothing and falls back to
			// the first item.
			if ((currentSelection != null ? currentSelection.Tag as string : null) != _tag)
			{
				int idx = !string.IsNullOrEmpty(_tag) ? _list.Items.FindIndex((_x) =>
																			 {
																				 var tag = _x.Tag as string;
																				 // "Test" and TestPlatform_Actual are treated as the
																				 // same entry in both directions, because the
																				 // platform list holds "Test" while the target
																				 // manager may report the actual test platform.
																				 return (tag == _tag)
																						|| (_tag == TargetManager.TestPlatform_Actual && tag == "Test")
																						|| (_tag == "Test" && tag == TargetManager.TestPlatform_Actual);
																			 }) : -1;
				if (idx >= 0)
				{
					_list.SelectListItem(idx);
				}
				else
				{
					_list.SelectFirstItem();
				}
			}
		}

		// Get the currently selected CheckBox in the supplied list, or null if nothing is selected.
		protected CheckBox GetSelection(ListBox _list)
		{
			List<GUIBase> selection = _list.GadgetSelections;
			// Only the first selected gadget counts; anything that is not a CheckBox comes back as
			// null.
			return (selection.Count == 0) ? null : (selection[0] as CheckBox);
		}

		// Update a supplied label to match text and localisation from a CheckBox gadget (or pass null to set fallback entry.)
		protected void UpdateSelectionLabel(Label _label, CheckBox _gadget)
		{
			if (_label != null)
			{
				if (_gadget != null)
				{
					_label.LocalisationCaption = _gadget.LocalisedLabel;
					_label.Caption = _gadget.Label;
				}
				else
				{
					_label.LocalisationCaption = "";
					_label.Caption = "-";
				}
			}
		}

		// Update a list with the supplied inputs and localised inputs.
		protected void UpdateList(ListBox _list, List<string> _inputs, List<string> _localisedInputs, string _localisationprefix = null)
		{
			List<GUIBase> itemlist = new List<GUIBase>();
			// The list starts as every existing gadget; CreateListContents removes each one that
			// is reused, so whatever remains afterwards is stale and gets removed.
			List<GUIBase> currentitems = _list.Items.ToList();

			// First add any localised labels to the list.
			if (_localisedInputs != null)
			{
				// Localised inputs come first, so they sit above the plain inputs after the
				// reorder; the device list depends on this, because it passes the default devices
				// here and the user devices as plain inputs.
				CreateListContents(_list, itemlist, currentitems, _localisedInputs, _localisationprefix);
			}

			// Next, add non-localised inputs.
			if (_inputs != null)
			{
				CreateListContents(_list, itemlist, currentitems, _inputs);
			}

			// Finally, remove any item which was in the list before, but wasn't re-added.
			foreach (var item in currentitems)
			{
				_list.RemoveListItem(item);
			}

			// Finish off by re-ordering the list.
			_list.ReorderItems(itemlist);
		}

		// Create any new gadgets required based on the supplied input strings, then create a new list from
		// those gadgets plus any existing gadgets that already matched the inputs. Finally, add the gadgets
		// for any new inputs to the list.
		protected void CreateListContents(ListBox _list, List<GUIBase> _newitems, List<GUIBase> _currentitems, List<string> _inputs, string _localisationprefix = null)
		{
			bool localised = !string.IsNullOrEmpty(_localisationprefix);
			foreach (var input in _inputs)
			{
				// Items are matched on their Tag alone. A duplicate input creates a second gadget
				// once the first match has been used up.
				int idx = _currentitems.FindIndex(_x => ((_x.Tag as string) == input));
				if (idx < 0)
				{
					var label = localised ? (_localisationprefix + input) : input;
					// AddListItem already adds the new gadget to the list. Here it is only
					// recorded for the reorder.
					_newitems.Add(AddListItem(_list, label, localised, input));
				}
				else
				{
					// pre-existing gadget.
					_newitems.Add(_currentitems[idx]);
					_currentitems.RemoveAt(idx);
				}
			}
		}

		//==============================================================================
		private void TargetSelect_DeviceDoubleClicked(GUIBase _gadget, int _index)
		{
			TargetSelect_EditDevices(true);
		}

		//==============================================================================
		protected void TargetSelect_EditDevices(bool focusOnSelectedDevice)
		{
			DeviceEditor.EditDevices(TargetManager.Platform, focusOnSelectedDevice);
			m_popupWindow.DeactivatePopup();
		}
		
		//==============================================================================
	}
}

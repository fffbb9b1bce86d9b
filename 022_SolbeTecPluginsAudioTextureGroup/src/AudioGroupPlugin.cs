/*
 * Provides an editor window for a project's audio groups: choosing, adding, renaming and deleting
 * groups, and listing and moving the sounds assigned to each. Initialise either restores from a
 * saved layout node, deferring until layout restore completes, or opens the window directly;
 * OpenWindow builds the gadgets and subscribes to gadget, project and remote-resource events, and
 * the window's OnDestroyed handler undoes those project and remote-resource subscriptions.
 * Selecting a group in the combo box runs CurrentAudioGroupChanged, which rebinds the window,
 * rebuilds the sound list and locks controls for the default group, the first in the project's
 * list. Sound changes are coalesced by FlagForRefresh into a single list rebuild on the next
 * pre-process pass. The window and bookmark are static, so while a window exists a further
 * Initialise only focuses it and deactivates the new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins.Attributes;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.MVCFormat;
using static SolbeTec.User.UserPrefs;
using SolbeTec.Utils;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.Explorer;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.AudioTextureGroups.GroupsPlugins;
using Command = SolbeTec.Plugins.Command;

namespace SolbeTec.Plugins.AudioTextureGroups
{
	[Module("Audio Groups", "Allows you to create and manage audio groups")]
	public class AudioGroupPlugin : IProvideIDE, IDisposable, IShortcutContext, IATGroupPlugin, IResourceEditor
	{
		/// <summary>
		/// Subtype that lets ApplyActiveBookmarks pick out this editor's bookmarks; it only
		/// supplies the icon.
		/// </summary>
		public class AudioGroupBookmark : Bookmark
		{
			public override string DisplayIcon => "ResourceIcons/icon_RT_sound.png";
		}

		/// <summary>
		/// Static so it outlives each window; written by the OnDestroyed handler, read by
		/// OpenWindow when no group is passed in, and cleared on project close by the static
		/// constructor.
		/// </summary>
		private static GMAudioGroup m_lastEditedGroup;

		/// <summary>
		/// Kept in step by the CurrentGroup setter; index 0 is the default group, which
		/// AddNewAudioGroup and DeleteCurrentAudioGroup test against.
		/// </summary>
		public int SelectedGroupIndex;
		/// <summary>
		/// -1 means unset; DeleteCurrentAudioGroup sets it so the next UpdateAudioGroups(false)
		/// selects that index once and then resets it to -1.
		/// </summary>
		public int NextGroup = -1;
		private ResourceBase m_selectedResource;
		private ModulePackage m_ide;
		/// <summary>
		/// Shared by all instances; non-null means a window is open, which makes Initialise refocus
		/// instead of opening another.
		/// </summary>
		private static Window m_window;
		private static AudioGroupBookmark m_bookmark;

		private ComboBox m_comboCurrentGroup;
		private Button m_btnAddNew;
		private Button m_btnDelete;
		private ContextMenu m_resourceMenu;
		private TextBox m_exportDir;

		private ListBox m_resourceListBox;
		private GMAudioGroup m_currentGroup;
		private AudioTextureGroupsHelper m_helper;

		/// <summary>
		/// True while a deferred list rebuild is queued, so FlagForRefresh queues at most one at a
		/// time.
		/// </summary>
		private bool m_bRefreshList = false;

		private IBookmarkManager BookmarkManager => IDE.BookmarkManager;

		/// <summary>
		/// Returns a one-element array holding the selected group, or the default group when none
		/// is selected.
		/// </summary>
		public IReadOnlyList<ResourceBase> GetResourceIds() =>
			CurrentGroup != null ? new GMAudioGroup[] {CurrentGroup} : new GMAudioGroup[] {DefaultAudioGroup};

		public string OpenCommand => "manage_audio_groups";

		public bool IgnoreTargetsChanged { get; set; } = false;
		public GMBaseGroup CurrentBaseGroup => CurrentGroup;

		public bool IsDefaultGroup => CurrentGroup == DefaultAudioGroup;

		/// <summary>
		/// The first group in the project's list, or null when there is no project or no groups.
		/// </summary>
		private GMAudioGroup DefaultAudioGroup => AudioGroups?.FirstOrDefault();

		private GMAudioGroup CurrentGroup
		{
			get => m_currentGroup;
			// SelectedGroupIndex is only updated for a non-null group; assigning null leaves the
			// previous index in place.
			set
			{
				m_currentGroup = value;
				if (m_currentGroup != null)
				{
					SelectedGroupIndex = AudioGroups.IndexOf(m_currentGroup);
				}
			}
		}

		private GMProject Project => ProjectManager.Current;

		private ResourceList<GMAudioGroup> AudioGroups => Project?.AudioGroups;

		public void ConfigChanged()
		{
			BuildContextMenu_MoveToSubMenu();
		}

		public ModulePackage Package => m_ide;

		static AudioGroupPlugin()
		{
			// Clear M_LAST_EDITED_GROUP when a new project is loaded so that when the AG window is opened it does not use
			// an AG from the previous project.
			IDE.OnProjectClosed.DoEveryTime(() => m_lastEditedGroup = null);
		}

		/// <summary>
		/// Chooses one of three paths: refocus an existing window, restore from an XmlNode in
		/// Params[0], or open with an optional group in Params[0] and workspace in Params[1]. With
		/// no Params at all the workspace passed to OpenWindow stays null.
		/// </summary>
		public void Initialise(ModulePackage _ide)
		{
			// A window already exists, so this newly created module instance is deactivated after
			// focusing it.
			if (m_window != null)
			{
				_ide.WindowManager.SetFocus(m_window);
				_ide.WindowManager.PanToGadget(m_window);
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				return;
			}

			m_helper = new AudioTextureGroupsHelper(this);

			m_ide = _ide;

			GMAudioGroup desiredAudioGroup = null;
			TabItem workspace = null;
			if (_ide.Params != null && _ide.Params.Any())
			{
				var layoutNode = _ide.Params[0] as XmlNode;
				if (layoutNode != null)
				{
					// We have a XML node (layout file), just Initialise the project from that
					LoadProjectLayout(layoutNode);
					return;
				}

				workspace = _ide.Params.Length > 1 ? _ide.Params[1] as TabItem : null;
				workspace = workspace ?? _ide.WindowManager.CurrentWorkspace;

				desiredAudioGroup = _ide.Params[0] as GMAudioGroup;
			}

			OpenWindow(desiredAudioGroup, workspace);
		}

		/// <summary>
		/// Writes an AudioGroupManager element with the active group's name and the parent
		/// workspace chain; LoadProjectLayout reads the same ActiveGroup attribute and
		/// WorkspaceChain child back.
		/// </summary>
		private void SaveProjectLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
		{
			XmlElement AGCNode = _xmlDoc.CreateElement("AudioGroupManager");
			_layoutNode.AppendChild(AGCNode);

			if (CurrentGroup != null)
			{
				AGCNode.SetAttribute("ActiveGroup", CurrentGroup.name);
			}

			// get chain info from IDE
			WorkspaceChain parentChain = m_ide.WindowManager.FindParentChain(m_window);
			if (parentChain != null)
			{
				var workspaceInfo = new WorkspaceChainInfo(parentChain, "WorkspaceChain");
				workspaceInfo.SaveLayout(_xmlDoc, AGCNode);
			}
		}

		private void LoadProjectLayout(XmlNode _xmlNode)
		{
			var layoutNode = _xmlNode;

			string activeGroup = null;
			if (layoutNode.Attributes != null)
			{
				activeGroup = layoutNode.Attributes["ActiveGroup"]?.Value;
			}

			// An ActiveGroup attribute that is present but empty stops here without opening; a
			// missing attribute leaves null, and the deferred lookup below decides.
			if (activeGroup == string.Empty)
			{
				return;
			}

			TabItem workspace = m_ide.WindowManager.CurrentWorkspace;
			// get parent chain info
			XmlNode chainNode = layoutNode.SelectSingleNode("WorkspaceChain");
			WorkspaceChainInfo chainInfo = null;
			if (chainNode != null)
			{
				chainInfo = new WorkspaceChainInfo("WorkspaceChain");
				chainInfo.LoadLayout(chainNode);
			}

			// Group lookup and opening wait for OnCompleteLayoutRestoreDo; if no group matches the
			// saved name, the module is deactivated instead.
			IDE.OnCompleteLayoutRestoreDo(() =>
			{
				GMAudioGroup group = ProjectInfo.Current?.AudioGroups.Find(x => x.name == activeGroup);
				if (group != null)
				{
					OpenWindow(group, workspace, chainInfo);
					return;
				}

				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
			});
		}

		private void OpenWindow(GMAudioGroup _audioGroup, TabItem _workspace, WorkspaceChainInfo _chainInfo = null)
		{
			// Everything below relies on m_window and the gadgets found by CreateGadgets, so a
			// failed layout aborts.
			if (!CreateGadgets())
			{
				return;
			}

			m_ide.WindowManager.AddChainRoot(m_window, _workspace);
			m_ide.WindowManager.SetFocus(m_window);
			m_ide.WindowManager.PanToGadget(m_window);

			SubscribeToGadgets();

			UpdateAudioGroups(false);

			Project.OnResourceAdded += OnResourceAddOrRemove;
			Project.OnResourceRemoved += OnResourceAddOrRemove;
			Project.OnActiveConfigChanged += OnActiveConfigChanged;
			Project.StartWatchingForChange(OnProjectChanged_AudioGroup);

			RemoteResourceTracker.RegisterCallback(OnRemoteResourcesChanged);

			// Give window chain Workspace chain layout from layout file
			if (_chainInfo != null)
			{
				WorkspaceChain chain = m_ide.WindowManager.FindParentChain(m_window);
				chain.RestoreWorkspaceChainInfo(_chainInfo);
			}

			// Register for project saves
			ProjectLayout.RegisterForSave(m_window, this, SaveProjectLayout, OpenCommand);

			Command.execute("register_bookmark_type", this, OpenCommand);

			WindowManager.OnPostLayout.DoOnce(() =>
			{
				IDE.WindowManager.SetFocus(m_comboCurrentGroup);
				
				BookmarkManager?.ApplyActiveBookmarks<AudioGroupBookmark>(m_window, bm => bm == m_bookmark);
			});

			// Falls back to the last edited group, then to index 0; for example, a remembered
			// group that has since been deleted gives IndexOf -1, which becomes 0, the default
			// group.
			GMAudioGroup group = _audioGroup ?? m_lastEditedGroup;
			int index = group != null ? AudioGroups.IndexOf(group) : 0;
			index = index < 0 ? 0 : index;
			m_comboCurrentGroup.SelectionListBox.SelectListItem(index);

			// Reverses the project and remote-resource subscriptions made above, stops watching
			// the selected group, and remembers it before clearing it; Project is null-checked
			// because ProjectManager.Current may hold no project at this point.
			m_window.OnDestroyed.DoEveryTime(_g =>
			{
				m_window = null;
				if (Project != null)
				{
					Project.OnResourceAdded -= OnResourceAddOrRemove;
					Project.OnResourceRemoved -= OnResourceAddOrRemove;
					Project.OnActiveConfigChanged -= OnActiveConfigChanged;
					Project.StopWatchingForChange(OnProjectChanged_AudioGroup);
				}

				if (CurrentGroup != null)
				{
					CurrentGroup.StopWatchingForChange(OnAudioGroupChanged);
				}

				RemoteResourceTracker.UnregisterCallback(OnRemoteResourcesChanged);

				m_lastEditedGroup = CurrentGroup;
				CurrentGroup = null;
				PluginManager.ResourceEditorManager.DeactivateModule(typeof(AudioGroupPlugin), this);
			});

			// Register that we are in this tab
			m_window.OnRender.DoEveryTime((_deltatime, _contentArea) => RemoteResourceTracker.NotifyInterest());
		}

		private void OnActiveConfigChanged(string _config)
		{
			UpdateAudioGroups(false);
			RefreshTargetPlatformCheckboxes();
		}

		/// <summary>
		/// Returns false when the "AudioGroupsWindow" layout is missing or its first gadget is not
		/// a Window; the named gadgets are looked up inside that window.
		/// </summary>
		private bool CreateGadgets()
		{
			IList<IGadget> windowLayout = m_ide.WindowManager.CreateLayout("AudioGroupsWindow");
			if (windowLayout == null || !windowLayout.Any())
			{
				return false;
			}

			m_window = windowLayout[0] as Window;
			if (m_window == null)
			{
				return false;
			}

			m_comboCurrentGroup = m_window.FindGadget<ComboBox>("combo_currentgroup", true);
			m_btnAddNew = m_window.FindGadget<Button>("btn_addnew", true);
			m_btnDelete = m_window.FindGadget<Button>("btn_delete", true);
			m_resourceListBox = m_window.FindGadget<ListBox>("listbox_resources", true);
			m_resourceMenu = m_window.FindGadget<ContextMenu>("resource_menu", true);
			m_exportDir = m_window.FindGadget<TextBox>("textbox_exportdir", true);

			var btn_explorer = m_window.FindGadget<Button>("btn_explorer", true);
			if (btn_explorer != null)
			{
				btn_explorer.OnButtonClick.DoEveryTime(() =>
				{
					var sounds = ResourcesHelper.RetrieveResourceListByType<GMSound>().Where(_snd => _snd.compression == eGMSoundCompression.Streaming).ToArray();
					m_helper.ShowAssetExplorer(new[] { typeof(GMSound) }, ResourceSelectedExplorer, sounds);
				});
			}

			// Resetting the display text afterwards shows the group's actual name, so a rejected
			// rename reverts the edit box.
			m_comboCurrentGroup.OnGadgetEdited.DoEveryTime(_gadget =>
			{
				RenameCurrentAudioGroup();

				if (m_comboCurrentGroup.DisplayGadget is TextBox display)
				{
					display.Text = m_currentGroup?.name;
				}
			});

			m_helper.BindTargetPlatforms(m_window);

			return true;
		}

		private void SubscribeToGadgets()
		{
			m_comboCurrentGroup.OnSelectionChange.DoEveryTime(CurrentAudioGroupChanged);
			m_btnAddNew.OnButtonClick.DoEveryTime(AddNewAudioGroup);
			m_btnDelete.OnButtonClick.DoEveryTime(DeleteCurrentAudioGroup);

			m_resourceListBox.OnGadgetSelected.DoEveryTime((_gadget, _index) => { ResourceSelected(_gadget.Tag as ResourceBase); });

			m_resourceListBox.OnMouseLeftDoubleClick.DoEveryTime((_mousex, _mousey, _buttons) => OpenResource());

			// On opening the menu, the Open label depends on whether the selected resource belongs
			// to the current project. Move-to needs a selection and at least one other group; in
			// the default group it stays enabled only if some selected sound is not Streaming,
			// matching the move handler, which leaves Streaming sounds in the default group.
			m_resourceListBox.ContextMenu.OnActiveStateChange.DoEveryTime(_state =>
			{
				if (_state)
				{
					if (m_resourceMenu.RetrieveEntry("menu_open") is MenuEntry openMenu)
					{
						openMenu.Active = m_selectedResource != null;

						if (m_selectedResource != null)
						{
							if (m_selectedResource.project != ProjectInfo.Current)
							{
								openMenu.LocalisedLabel = "Inspector_OpenPrefab";
							}
							else
							{
								openMenu.LocalisedLabel = "SoundEditor_Open";
							}
						}
					}

					if (m_resourceMenu.RetrieveEntry("menu_moveto") is SubMenuEntry moveToSubMenu)
					{
						bool isActive = (m_selectedResource != null) && (moveToSubMenu.SubMenu.EntryCount != 0);
						if (IsDefaultGroup && isActive)
						{
							isActive = false;
							foreach (GUIBase gadget in m_resourceListBox.GadgetSelections)
							{
								if ((gadget.Tag as GMSound).compression != eGMSoundCompression.Streaming)
								{
									isActive = true;
									break;
								}
							}
						}

						moveToSubMenu.Active = isActive;
					}
				}
			});
		}

		private void ResourceSelectedExplorer(GUIBase _gadget)
		{
			GMSound resource = _gadget.Tag as GMSound;
			if (resource == null) return;

			resource.audioGroupId = CurrentGroup;
			ResourceSelected(resource);
		}

		/// <summary>
		/// Bases the name on the selected group unless the default group is selected or the caption
		/// is empty; e.g. "music2" becomes "music" in GetUniqueGroupName and is then made unique.
		/// ConfigChanged rebuilds the move-to submenu to include the new group.
		/// </summary>
		private void AddNewAudioGroup()
		{
			string lastAudioGroupName = m_comboCurrentGroup.SelectionListBox.SelectedCaption();
			if (SelectedGroupIndex == 0 || string.IsNullOrEmpty(lastAudioGroupName))
			{
				lastAudioGroupName = "audiogroup";
			}
			var firstAudioGroup = new GMAudioGroup()
			{
				name = GetUniqueGroupName(lastAudioGroupName)
			};

			ExtensionsForGMProject.AddResourceToProject(Project, firstAudioGroup, Project);
			ConfigChanged();
			m_comboCurrentGroup.SelectionListBox.SelectLastItem();
		}

		/// <summary>
		/// The default group at index 0 is never deleted. Its sounds are first reset to the default
		/// group, and NextGroup points at the preceding group, so deleting index 3 leaves index 2
		/// selected when the combo is rebuilt.
		/// </summary>
		private void DeleteCurrentAudioGroup()
		{
			if (CurrentBaseGroup == null || SelectedGroupIndex == 0)
			{
				return;
			}

			List<GMSound> soundsInGroup = ResourcesHelper.RetrieveResourceListByType<GMSound>()
				.Where(_sound => _sound.audioGroupId == CurrentBaseGroup)
				.Select(_spr => _spr)
				.ToList();

			ResetResourceToDefault(soundsInGroup);

			NextGroup = SelectedGroupIndex - 1;
			CurrentBaseGroup.RemoveResourceFromProject();
		}

		/// <summary>
		/// The name must pass the resource uniqueness check and must not match another audio group
		/// ignoring case; "Music" is rejected when "music" exists, but a case-only change to the
		/// group's own name is allowed.
		/// </summary>
		private void RenameCurrentAudioGroup()
		{
			if (CurrentGroup == null) return;

			string newname = m_comboCurrentGroup.ValueToString();
			if (newname != CurrentGroup.name)
			{
				bool bValidName = false;
				if (ResourcesHelper.ValidateResourceNameIsUnique(newname, CurrentGroup))
				{
					GMAudioGroup conflictingGroup = ProjectInfo.Current.AudioGroups.Find(_res =>
						newname.Equals(_res.name, StringComparison.OrdinalIgnoreCase));
					if (conflictingGroup == null || conflictingGroup == CurrentGroup)
					{
						bValidName = true;
					}
				}

				if (!bValidName)
				{
					ValidationHelper.WarningDialog = MessageDialog.ShowWarning("Validation_Error",
						"InvalidName_NameInUse", new[] { newname });
					return;
				}

				m_helper.RenameGroup(CurrentGroup, newname);
			}
		}

		/// <summary>
		/// Stops watching the old group before switching, so OnAudioGroupChanged only fires for the
		/// selected one. A null selection unbinds the window and falls back to item 0; the default
		/// group disables delete, name editing and the export directory.
		/// </summary>
		private void CurrentAudioGroupChanged(GUIBase _item)
		{
			if (CurrentGroup != null)
			{
				CurrentGroup.StopWatchingForChange(OnAudioGroupChanged);
			}

			CurrentGroup = _item?.Tag as GMAudioGroup;

			if (CurrentGroup == null)
			{
				m_window.UnbindModelObject();
				m_comboCurrentGroup.SelectionListBox.SelectListItem(0);
			}
			else
			{
				CurrentGroup.StartWatchingForChange(OnAudioGroupChanged);
				m_window.BindModelObject(CurrentGroup);

				RefreshTargetPlatformCheckboxes();
			}

			PopulateListBox();

			if (IsDefaultGroup)
			{
				m_btnDelete.RequestDisabled = true;
				m_comboCurrentGroup.Editable = false;
				m_exportDir.Deactivated = true;
				return;
			}

			m_btnDelete.RequestDisabled = false;
			m_comboCurrentGroup.Editable = true;
			m_exportDir.Deactivated = false;
		}

		/// <summary>
		/// Lists local sounds of the current group by name, then remote ones styled as prefabs; the
		/// selection is cleared because every item is recreated.
		/// </summary>
		private void PopulateListBox()
		{
			if (m_resourceListBox == null || m_resourceListBox.Destroyed)
			{
				return;
			}

			m_resourceListBox.RemoveAllListItems(true);

			List<GMSound> localSounds = ResourcesHelper.RetrieveResourceListByType<GMSound>()
				.Where(_snd => _snd.audioGroupId == CurrentGroup)
				.OrderBy(res => res.name)
				.ToList();

			var remoteSoundsInGroup = ProjectManager.Current.FindRemoteResources().OfType<GMSound>()
				.Where(_snd => _snd.audioGroupId == CurrentGroup)
				.OrderBy(res => res.name)
				.ToList();

			foreach (GMSound resource in localSounds)
			{
				m_resourceListBox.AddListItem(CreateListBoxItem(resource));
			}

			foreach (GMSound resource in remoteSoundsInGroup)
			{
				m_resourceListBox.AddListItem(CreateListBoxItem(resource, true));
			}

			BuildContextMenu_MoveToSubMenu();

			m_selectedResource = null;
		}

		/// <summary>
		/// The label shows the sound's bound name, and its Tag holds the sound for the selection,
		/// move and context-menu handlers.
		/// </summary>
		private GUIBase CreateListBoxItem(GMSound _sound, bool _prefab = false)
		{
			Label gadget = new Label
			{
				BindPropertyName = "name"
			};
			gadget.BindModelObject(_sound);
			gadget.MarginLeft = GUIMeasurement.DpiPixels((18));
			if (_prefab)
			{
				gadget.StyleName = "prefab_label_colour";
			}

			gadget.Tag = _sound;
			m_resourceMenu.AttachToGadget(gadget);
			return gadget;
		}

		private void ResourceSelected(ResourceBase _controller)
		{
			m_selectedResource = _controller;
		}

		/// <summary>
		/// Added or removed sounds queue a deferred list rebuild; added or removed groups rebuild
		/// the combo while keeping the current selection.
		/// </summary>
		private void OnResourceAddOrRemove(ResourceBase _controller)
		{
			switch (_controller)
			{
				case GMSound _:
					{
						FlagForRefresh();
						break;
					}
				case GMAudioGroup _:
					{
						UpdateAudioGroups(false);
						break;
					}
			}
		}

		/// <summary>
		/// After any sound change, the sound is removed from every group's references and added to
		/// its current group's, so a sound moved between groups is referenced only by its new
		/// group.
		/// </summary>
		private void OnProjectChanged_AudioGroup(object _sender, string _property)
		{
			if (_sender is GMSound)
			{
				FlagForRefresh();

				ResourceBase soundBase = _sender as ResourceBase;
				foreach (var group in AudioGroups)
				{
					group.RemoveReference(soundBase);
				}

				var gmSound = soundBase as GMSound;
				if (gmSound != null)
				{
					gmSound.audioGroupId.AddReference(soundBase);
				}
			}
		}

		private void OnRemoteResourcesChanged()
		{
			FlagForRefresh();
		}

		/// <summary>
		/// Coalesces bursts: moving five sounds raises five changes but queues only one rebuild on
		/// the next OnPreProcess, and the flag is cleared before that rebuild runs.
		/// </summary>
		private void FlagForRefresh()
		{
			if (!m_bRefreshList)
			{
				m_bRefreshList = true;
				WindowManager.OnPreProcess.DoOnce(_delta =>
				{
					m_bRefreshList = false;
					PopulateListBox();
				});
			}
		}

		/// <summary>
		/// Also called by DeleteCurrentAudioGroup before removing a group, so its sounds are not
		/// left pointing at it.
		/// </summary>
		public void ResetResourceToDefault(IEnumerable<GMSound> _resources)
		{
			foreach (var resource in _resources)
			{
				resource.audioGroupId = DefaultAudioGroup;
			}
		}

		/// <summary>
		/// Skipped when no group is selected or while IgnoreTargetsChanged is set.
		/// </summary>
		private void RefreshTargetPlatformCheckboxes()
		{
			if (CurrentGroup == null || IgnoreTargetsChanged)
			{
				return;
			}

			m_helper.UpdateTargetPlatforms(m_window);
		}

		/// <summary>
		/// Resources from another project open through the prefab library command with that
		/// project's package id; local ones open in their resource editor.
		/// </summary>
		private void OpenResource()
		{
			if (m_selectedResource != null)
			{
				if (m_selectedResource.project != ProjectInfo.Current)
				{
					var projectInfo = m_selectedResource.project;
					Command.execute("open_prefab_library", projectInfo?.mPrefabMetadata?.PackageId, m_selectedResource);
				}
				else
				{
					ResourcesHelper.OpenResourceEditor(m_selectedResource);
				}
			}
		}

		/// <summary>
		/// Removing before re-adding keeps repeated calls from stacking Open handlers. The move
		/// submenu gets one entry per group except the current one (or the default when none is
		/// selected); with three groups and the second selected, it lists the first and third.
		/// </summary>
		private void BuildContextMenu_MoveToSubMenu()
		{
			MenuEntry openEntry = m_resourceMenu.RetrieveEntry("menu_open");
			if (openEntry == null)
			{
				return;
			}

			openEntry.OnButtonClick.Remove(OpenResource);
			openEntry.OnButtonClick.DoEveryTime(OpenResource);

			var moveMenu_entry = m_resourceMenu.RetrieveEntry("menu_moveto") as SubMenuEntry;
			if (moveMenu_entry == null)
			{
				return;
			}

			if (moveMenu_entry.SubMenu != null)
			{
				moveMenu_entry.SubMenu.RemoveAllEntries();
			}

			GMAudioGroup targetGroup = CurrentGroup ?? DefaultAudioGroup;
			foreach (GMAudioGroup audioGroup in AudioGroups)
			{
				if (audioGroup != targetGroup)
				{
					moveMenu_entry.SubMenu.AddEntry(audioGroup.name, () =>
					{
						if (!m_resourceListBox.GadgetSelections.Any())
						{
							return;
						}

						// Streaming sounds are only moved when the current group is not the
						// default group; the selection is cleared after the move.
						foreach (GUIBase gadget in new List<GUIBase>(m_resourceListBox.GadgetSelections))
						{
							GMSound sound = gadget.Tag as GMSound;

							if (sound != null)
							{
								if ((sound.compression != eGMSoundCompression.Streaming) || !IsDefaultGroup)
								{
									sound.audioGroupId = audioGroup;
								}
							}
						}

						m_resourceListBox.GadgetSelections.Clear();
					});
				}
			}

			// Leaves the entry deactivated when there is no other group to move to.
			if (moveMenu_entry.SubMenu.EntryCount == 0)
			{
				moveMenu_entry.Deactivated = true;
			}
			else
			{
				moveMenu_entry.Deactivated = false;
			}
		}

		/// <summary>
		/// A rename rebuilds the combo captions; a change of targets refreshes the platform
		/// checkboxes.
		/// </summary>
		private void OnAudioGroupChanged(object _sender, string _propertyname)
		{
			switch (_propertyname)
			{
				case "name":
					UpdateAudioGroups(false);
					break;
				case "targets":
					RefreshTargetPlatformCheckboxes();
					break;
			}
		}

		/// <summary>
		/// Trailing digits are stripped before asking for a unique name, e.g. "audiogroup12"
		/// becomes "audiogroup".
		/// </summary>
		private string GetUniqueGroupName(string _basedOn)
		{
			while (_basedOn.Length > 0 && char.IsDigit(_basedOn.Last()))
			{
				_basedOn = _basedOn.Substring(0, _basedOn.Length - 1);
			}

			return ExtensionsForGMProject.MakeUniqueResourceName(ProjectManager.Current, _basedOn,
				typeof(GMAudioGroup));
		}

		/// <summary>
		/// Rebuilds the combo, then selects NextGroup if set (consumed once), otherwise the current
		/// group's index, otherwise 0, clamped to the list; a current group no longer in the list
		/// gives FindIndex -1, clamped to 0.
		/// </summary>
		private void UpdateAudioGroups(bool _selectFirstItem = true)
		{
			m_comboCurrentGroup.SelectionListBox.RemoveAllListItems(false);

			foreach (GMAudioGroup group in AudioGroups)
			{
				m_comboCurrentGroup.AddItem(CreateNewAudioGroupItem(group));
			}

			// The rebuild stops before any selection when the display gadget is missing or
			// destroyed.
			if ((m_comboCurrentGroup.DisplayGadget == null) || m_comboCurrentGroup.DisplayGadget.Destroyed)
			{
				return;
			}

			BuildContextMenu_MoveToSubMenu();

			if (_selectFirstItem)
			{
				m_comboCurrentGroup.SelectionListBox.SelectFirstItem();
			}
			else
			{
				int index = 0;

				if (NextGroup != -1)
				{
					index = NextGroup;
					NextGroup = -1;
				}
				else if (CurrentGroup != null)
				{
					index = AudioGroups.FindIndex(g => g == CurrentGroup);
				}

				index = MathHelper.Clamp(index, 0, AudioGroups.Count - 1);
				m_comboCurrentGroup.SelectionListBox.SelectListItem(index);
			}
		}

		private GUIBase CreateNewAudioGroupItem(GMAudioGroup _group)
		{
			var item = new Label
			{
				Caption = _group.name,
				Tag = _group
			};

			return item;
		}

		/// <summary>
		/// Destroying the window runs its OnDestroyed handler, which deactivates the module;
		/// without a window it is deactivated here. CurrentGroup is cleared first, so that handler
		/// records no last edited group.
		/// </summary>
		[PluginFunction("close_audio_group", "close_project_layout", "Close audio group", "function")]
		public void close_audio_group()
		{
			CurrentGroup = null;
			if (m_window != null)
			{
				m_window.Destroy();
			}
			else
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
			}
		}

		[PluginFunction("set_bookmark", "", "Set a bookmark", "function")]
		public AudioGroupBookmark SetBookmark()
		{
			if (m_bookmark == null)
			{
				m_bookmark = new AudioGroupBookmark()
				{
					_gadget = m_ide.WindowManager.ActiveGadget ?? m_ide.WindowManager.ActiveWindow,
					_owner = this,
				};
			}
			return m_bookmark;
		}

		/// <summary>
		/// Jumping to the bookmark refocuses and pans to the window when it is open and does
		/// nothing otherwise.
		/// </summary>
		public void GetBookmark(Bookmark _bookmark)
		{
			AudioGroupBookmark bookmark = _bookmark as AudioGroupBookmark;

			if (bookmark == null)
			{
				return;
			}

			if (m_window != null)
			{
				m_ide.WindowManager.SetFocus(m_window);
				m_ide.WindowManager.PanToGadget(m_window);
			}
		}

		#region Dispose pattern

		private bool m_disposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~AudioGroupPlugin()
		{
			Dispose(false);
		}

		/// <summary>
		/// Runs only once; the IDE reference is dropped only on an explicit Dispose, not from the
		/// finalizer.
		/// </summary>
		private void Dispose(bool _alsoManaged)
		{
			if (m_disposed)
			{
				return;
			}

			m_disposed = true;

			if (_alsoManaged)
			{
				m_ide = null;
			}
		}

		#endregion
	}
}

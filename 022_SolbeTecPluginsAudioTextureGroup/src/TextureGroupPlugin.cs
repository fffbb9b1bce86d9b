/*
 * Runs a single-window editor for the project's texture groups: a combo picks the current group,
 * and its settings, assigned sprites, tilesets and fonts, and a preview of the selected asset are
 * shown for it. Initialise either opens the window straight away or defers opening until a saved
 * layout has been restored. OpenWindow builds the gadgets, attaches handlers and project events,
 * and then selects a group, which runs CurrentTextureGroupChanged to refill the parent combo, the
 * resource tree and the manually bound gadgets. Project, resource and remote-resource changes call
 * FlagForRefresh, which rebuilds the tree once in the next pre-process pass. When the window is
 * destroyed, every subscription is removed, the current group is remembered in a static field, and
 * the module is deactivated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Explorer;
using SolbeTec.Graphics;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.AudioTextureGroups.GroupsPlugins;
using SolbeTec.Resources;
using SolbeTec.User;
using static SolbeTec.User.UserPrefs;
using SolbeTec.Utils;
using CorePlugins.Attributes;


namespace SolbeTec.Plugins.AudioTextureGroups;

[Module("Texture Groups", "Allows you to create and manage texture groups")]
public class TextureGroupPlugin : IProvideIDE, IDisposable, IShortcutContext, IATGroupPlugin, IResourceEditor
{
    /// <summary>
    /// Bookmark subtype that lets ApplyActiveBookmarks and GetBookmark tell this editor's bookmarks
    /// apart from others; it only supplies its own icon.
    /// </summary>
    public class TextureGroupBookmark : Bookmark
    {
        public override string DisplayIcon => "ResourceIcons/EventIcons/icon_event_draw.png";
    }

    #region Private Attributes

    /// <summary>
    /// Static, so it outlives any one plugin instance; the window's destroy handler stores the
    /// current group here, and OpenWindow falls back to it when no group is passed in.
    /// </summary>
    static GMTextureGroup m_lastEditedGroup = null;
    /// <summary>
    /// Combo index to select after a group is deleted, or -1 for none; DeleteCurrentTextureGroup
    /// sets it and the next UpdateTextureGroups(false) consumes it and resets it to -1.
    /// </summary>
    int m_selectGroupAfterDelete = -1;
    private ResourceBase m_selectedResource = null;
    private TextureRef m_previewTexture = null;
    private ModulePackage m_ide = null;
    /// <summary>
    /// Static and shared by every instance: while it is non-null, Initialise focuses this window
    /// and deactivates the new instance instead of opening a second window; the destroy handler
    /// sets it back to null.
    /// </summary>
    private static Window m_window = null;
    /// <summary>
    /// Created lazily by SetBookmark and then reused, so there is at most one bookmark for this
    /// editor at a time.
    /// </summary>
    private static TextureGroupBookmark m_bookmark = null;

    private ComboBox m_comboCurrentGroup = null;

    private Button m_btnAddNew = null;
    private Button m_btnDelete = null;

    ContextMenu m_resourceMenu = null;

    private TreeViewNode m_nodeSprites = null;
    private TreeViewNode m_nodeTilesets = null;
    private TreeViewNode m_nodeFonts = null;

    /// <summary>
    /// Placeholder nodes shown under a category that has no resources; PopulateResourceTree
    /// detaches them before rebuilding and re-adds them when needed, and Dispose destroys them
    /// explicitly.
    /// </summary>
    private TreeViewNode m_nodeSpritesEmpty = null;
    private TreeViewNode m_nodeTilesetsEmpty = null;
    private TreeViewNode m_nodeFontsEmpty = null;
    private TreeView m_treeView = null;

    private ComboBox m_comboParent = null;
    private ComboBox m_compressFormat = null;
    private ComboBox m_loadType = null;
    public string CustomOptions = "";
    private TextBox m_directory = null;
    private TextBox m_options = null;

    private PreviewPanArea m_previewArea = null;

    private CheckBox m_autocrop = null;
    private CheckBox m_mipmap = null;
    private CheckBox m_allowscale = null;
    private NumericTextBox m_borderSize = null;

    /// <summary>
    /// Created in Initialise; it opens the asset explorer, binds and updates the target platform
    /// gadgets, and performs group renames.
    /// </summary>
    private AudioTextureGroupsHelper m_helper = null;

    #endregion

    //--------------------------------

    #region IResourceEditor Implementation

    IBookmarkManager BookmarkManager => IDE.BookmarkManager;

    /// <summary>
    /// Always returns exactly one entry: the current group, or the first project group when none is
    /// selected, which is null if the project has no groups.
    /// </summary>
    public IReadOnlyList<ResourceBase> GetResourceIds()
    {
        return CurrentGroup is not null 
            ? new[] { CurrentGroup }
            : new[] { DefaultTextureGroup };
    }

    public string OpenCommand => "manage_texture_groups";

    /// <summary>
    /// When true, RefreshTargetPlatformCheckboxes returns without updating the platform gadgets.
    /// </summary>
    public bool IgnoreTargetsChanged { get; set; }
    public GMBaseGroup CurrentBaseGroup => CurrentGroup;

    private GMProject Project => ProjectManager.Current;
    private ResourceList<GMTextureGroup> TextureGroups => Project.TextureGroups;

    /// <summary>
    /// The first entry of the project's group list serves as the default group throughout: deletes
    /// reassign to it and it can be neither deleted nor renamed.
    /// </summary>
    private GMTextureGroup DefaultTextureGroup =>
        TextureGroups.FirstOrDefault();

    /// <summary>
    /// Also true when no group is selected and the project list is empty, since both sides are then
    /// null.
    /// </summary>
    public bool IsDefaultGroup => CurrentGroup == TextureGroups.FirstOrDefault();

    private GMTextureGroup CurrentGroup { get; set; } = null;

    /// <summary>
    /// Called after each settings edit, and it only rebuilds the context menu's move-to entries and
    /// the open handler.
    /// </summary>
    public void ConfigChanged()
    {
        BuildContextMenu_MoveToSubMenu();
    }

    public ModulePackage Package => m_ide;

    public void Initialise(ModulePackage _ide)
    {
        // fix an edge case where opening a window opens a window with the same functions and the other not be notified of the changes
        if (m_window != null)
        {
            _ide.WindowManager.SetFocus(m_window);
            _ide.WindowManager.PanToGadget(m_window);
            // This module already created the window, close the new module
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            // Returning here leaves m_ide and m_helper unset on this duplicate instance, which is
            // deactivated.
            return;
        }

        m_helper = new(this);
        m_ide = _ide;
        GMTextureGroup textureGroup = null;
        TabItem workspace = null;

        // Params[0] can be a saved layout node, a single group, or a list of resources; Params[1],
        // if present, is the target workspace.
        if (m_ide.Params != null && m_ide.Params.Any())
        {
            object[] paramsSelected = m_ide.Params;
            XmlNode layoutNode = paramsSelected[0] as XmlNode;

            if (layoutNode != null)
            {
                // Layout restore opens the window later from a deferred callback, so nothing more
                // happens here.
                LoadProjectLayout(layoutNode);
                return;
            }

            // Attempt to find the target workspace
            workspace = paramsSelected.Length > 1 ? paramsSelected[1] as TabItem : null;
            // Used when there is no second parameter or it is not a TabItem.
            workspace ??= _ide.WindowManager.CurrentWorkspace;

            // Attempt to find and open the texture group
            textureGroup = paramsSelected[0] as GMTextureGroup;

            // Try opening multiple texture groups
            if (textureGroup == null)
            {
                // For a list, the first group is opened by this instance and each remaining entry
                // goes to a separate execution of the open command with the same workspace.
                var groupsRef = paramsSelected[0] as IReadOnlyList<ResourceBase>;
                if (groupsRef != null && groupsRef.Any())
                {
                    textureGroup = groupsRef[0] as GMTextureGroup;
                    foreach (GMTextureGroup tg in groupsRef.Skip(1))
                    {
                        Command.execute(OpenCommand, tg, workspace);
                    }
                }
            }
        }

        // textureGroup may still be null here; OpenWindow then tries the last edited group and
        // finally index 0.
        OpenWindow(textureGroup, workspace);
    }

    /// <summary>
    /// Writes a TextureGroupManager element with an ActiveGroup attribute holding the group's name
    /// and a WorkspaceChain child; LoadProjectLayout reads the same names back. OpenWindow
    /// registers this method with ProjectLayout.
    /// </summary>
    void SaveProjectLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
    {
        // create a TextureGroupPlugin node
        XmlElement moduleNode = _xmlDoc.CreateElement("TextureGroupManager");
        _layoutNode.AppendChild(moduleNode);

        if (CurrentGroup is not null)
        {
            moduleNode.SetAttribute("ActiveGroup", CurrentGroup.name);
        }

        // store the workspace chain info
        WorkspaceChain chain = m_ide.WindowManager.FindParentChain(m_window);

        if(chain is not null)
        {
            WorkspaceChainInfo chainInfo = new WorkspaceChainInfo(chain, "WorkspaceChain");
            chainInfo.SaveLayout(_xmlDoc, moduleNode);
        }
    }

    /// <summary>
    /// Reads back what SaveProjectLayout wrote. The group is looked up by name only when layout
    /// restore has completed; if the attribute is missing or no group has that name, the module is
    /// deactivated instead of opening a window.
    /// </summary>
    void LoadProjectLayout(XmlNode _xmlNode)
    {
        // from this node extract the key values and setup the plugin accordingly
        XmlNode moduleNode = _xmlNode;

        // fetch the active group
        string resource = null;
        if (moduleNode.Attributes != null)
        {
            XmlAttribute attrib = moduleNode.Attributes["ActiveGroup"];
            if (attrib is not null)
            {
                resource = attrib.Value;
            }
        }

        // Attempt to find the target workspace
        TabItem workspace = m_ide.WindowManager.CurrentWorkspace;

        // Attempt to restore the workspace chain if specified
        var childNode = moduleNode.SelectSingleNode("WorkspaceChain");
        WorkspaceChainInfo chainInfo = null;
        if (childNode != null)
        {
            chainInfo = new WorkspaceChainInfo("WorkspaceChain");
            chainInfo.LoadLayout(childNode);
        }

        // Do the heavy lifting after preloading has finished as this can reference resources
        // that might not be present if we load the layout too early
        IDE.OnCompleteLayoutRestoreDo(
            () => {

                // Attempt to find and open the texture group
                GMTextureGroup texGroup = ProjectInfo.Current?.TextureGroups.Find(x => x.name == resource);

                if (texGroup is not null)
                {
                    OpenWindow(texGroup, workspace, chainInfo);
                }
                else
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                }
            }
        );
    }

    /// <summary>
    /// The order matters: gadgets are created and laid out first, the group combo is filled,
    /// handlers and project events are attached, and only then is a group selected, so that
    /// selection reaches CurrentTextureGroupChanged. Returns without doing anything if the layout
    /// cannot be built.
    /// </summary>
    private void OpenWindow(GMTextureGroup _texturegroup, TabItem _workspace, WorkspaceChainInfo _chainInfo = null)
    {
        if (!CreateGadgets())
        {
            return;
        }

        m_ide.WindowManager.AddChainRoot(m_window, _workspace);
        m_ide.WindowManager.SetFocus(m_window, true);
        m_ide.WindowManager.PanToGadget(m_window);

        UpdateTextureGroups(false);

        SubscribeToGadgets();

        // Each subscription made here has a matching removal in the OnDestroyed handler further
        // down; a new one needs a removal there too.
        Project.OnResourceAdded += OnResourceAddOrRemove;
        Project.OnResourceRemoved += OnResourceAddOrRemove;
        Project.OnActiveConfigChanged += OnActiveConfigChanged;

        // Only changes to the textureGroupId property reach OnProjectChanged_TextureGroup, which
        // keeps group references and the tree up to date when an asset moves group.
        Project.StartWatchingForChange(OnProjectChanged_TextureGroup, "textureGroupId");

        // Paired with the NotifyInterest call made on every render of the window further down.
        RemoteResourceTracker.RegisterCallback(OnRemoteResourcesChanged);

        // restore workspace chain
        if (_chainInfo is not null)
        {
            WorkspaceChain chain = m_ide.WindowManager.FindParentChain(m_window);
            // The chain is looked up after AddChainRoot, which places the window in the workspace.
            chain.RestoreWorkspaceChainInfo(_chainInfo);
        }

        // Makes SaveProjectLayout run when the project layout is saved, tagged with OpenCommand so
        // it can be reopened.
        ProjectLayout.RegisterForSave(m_window, this, new SaveProjectLayout(SaveProjectLayout), OpenCommand);

        // We can bookmark this window type
        Command.execute("register_bookmark_type", this, OpenCommand);

        // Do this after windows has been layound and all remove resources are loaded
        WindowManager.OnPostLayout.DoOnce(() => 
        {
            IDE.WindowManager.SetFocus(m_comboCurrentGroup, true);
            BookmarkManager?.ApplyActiveBookmarks<TextureGroupBookmark>(m_window, bm => bm == m_bookmark);
        });

        // Example: a remembered group that has since been deleted gives IndexOf -1, which becomes
        // 0, so the default group is selected.
        GMTextureGroup tg = _texturegroup ?? m_lastEditedGroup;
        int groupIndex = tg is not null ? TextureGroups.IndexOf(tg) : 0;
        if (groupIndex < 0)
        {
            groupIndex = 0;
        }
        m_comboCurrentGroup.SelectionListBox.SelectListItem(groupIndex, true);
        // Teardown for the window; because m_window is static, clearing it lets a later Initialise
        // open a new window.
        m_window.OnDestroyed.DoEveryTime(
            _g =>
            {
                m_window = null; // this object gets recycled, but its event handling calls don't 

                // Clears the selected resource, which stops watching it and disposes the preview
                // texture.
                ResourceSelected(null);
                if (CurrentGroup != null)
                {
                    CurrentGroup.StopWatchingForChange(OnTextureGroupChanged);
                }

                if (Project != null)
                {
                    Project.OnResourceAdded -= OnResourceAddOrRemove;
                    Project.OnResourceRemoved -= OnResourceAddOrRemove;
                    Project.OnActiveConfigChanged -= OnActiveConfigChanged;
                    Project.StopWatchingForChange(OnProjectChanged_TextureGroup);
                }

                RemoteResourceTracker.UnregisterCallback(OnRemoteResourcesChanged);

                // Save tg to reopen window
                m_lastEditedGroup = CurrentGroup;

                // Release from IDE
                PluginManager.ResourceEditorManager.DeactivateModule(typeof(TextureGroupPlugin), this);
            }
        );

        // Called on each render of the window, so remote resources are tracked only while it is
        // being drawn.
        m_window.OnRender.DoEveryTime(
            (_deltatime, _contentArea) => 
            {
                RemoteResourceTracker.NotifyInterest();
            }
        );
    }

    /// <summary>
    /// Remote resources can add or remove assets of this group, so the tree is rebuilt on the next
    /// pass.
    /// </summary>
    private void OnRemoteResourcesChanged()
    {
        FlagForRefresh();
    }

    /// <summary>
    /// Rebuilds the group combo while keeping the current selection, then refreshes the platform
    /// check boxes for the new configuration.
    /// </summary>
    void OnActiveConfigChanged(string _config)
    {
        UpdateTextureGroups(false);
        RefreshTargetPlatformCheckboxes();
    }

    #endregion

    //--------------------------------

    #region GUI Setup

    private bool CreateGadgets()
    {
        // Builds the window from the TextureGroupsWindow layout; returns false, and so stops
        // OpenWindow, when nothing is created or the first gadget is not a Window.
        IList<IGadget> layoutCreation = m_ide.WindowManager.CreateLayout("TextureGroupsWindow");

        if (layoutCreation is null || !layoutCreation.Any())
            return false;

        m_window = layoutCreation[0] as Window;

        if (m_window is null)
            return false;

        m_comboCurrentGroup = m_window.FindGadget<ComboBox>("combo_currentgroup");

        m_btnAddNew = m_window.FindGadget<Button>("btn_addnew");
        m_btnDelete = m_window.FindGadget<Button>("btn_delete");

        m_treeView = m_window.FindGadget<TreeView>("treeview_resources");

        m_nodeSprites = m_window.FindGadget<TreeViewNode>("node_sprites");
        m_nodeTilesets = m_window.FindGadget<TreeViewNode>("node_backgrounds");
        m_nodeFonts = m_window.FindGadget<TreeViewNode>("node_fonts");

        m_comboParent = m_window.FindGadget<ComboBox>("combo_parenttexgroup");
        m_compressFormat = m_window.FindGadget<ComboBox>("combo_format");
        m_loadType = m_window.FindGadget<ComboBox>("combo_loadtype");
        m_directory = m_window.FindGadget<TextBox>("textbox_directory");
        m_options = m_window.FindGadget<TextBox>("textbox_options");

        m_nodeSpritesEmpty = m_window.FindGadget<TreeViewNode>("node_empty_sprites");
        m_nodeTilesetsEmpty = m_window.FindGadget<TreeViewNode>("node_empty_backgrounds");
        m_nodeFontsEmpty = m_window.FindGadget<TreeViewNode>("node_empty_fonts");

        m_previewArea = m_window.FindGadget<PreviewPanArea>("preview_area");

        m_autocrop = m_window.FindGadget<CheckBox>("chck_autocrop");
        m_mipmap = m_window.FindGadget<CheckBox>("chck_mipmap");
        m_allowscale = m_window.FindGadget<CheckBox>("chck_scaling");
        m_borderSize = m_window.FindGadget<NumericTextBox>("num_border");

        m_resourceMenu = m_window.FindGadget<ContextMenu>("resource_menu");

        // Each item's Tag is the value stored in the group's compressFormat;
        // UpdateManuallyBoundGadgets finds the item by matching that Tag, and shows the first item
        // when the format is null.
        m_compressFormat.AddItem(new Label { LocalisationCaption = "Format_BZ2", Tag = "bz2" });
        m_compressFormat.AddItem(new Label { LocalisationCaption = "Format_QOI", Tag = "qoi" });
        m_compressFormat.AddItem(new Label { LocalisationCaption = "Format_PNG", Tag = "png" });
        m_compressFormat.AddItem(new Label { LocalisationCaption = "Format_Custom", Tag = "custom" });

        // The Tags are the stored loadType values; a legacy "dynamicgroup" value is upgraded to
        // "dynamicpages" in UpdateManuallyBoundGadgets.
        m_loadType.AddItem(new Label { LocalisationCaption = "LoadType_Default", Tag = "default" });
        m_loadType.AddItem(new Label { LocalisationCaption = "LoadType_Dynamic", Tag = "dynamicpages" });

        Button btnExplorer = m_window.FindGadget<Button>("btn_explorer");
        if (btnExplorer != null)
        {
            btnExplorer.OnButtonClick.DoEveryTime(() =>
            {
                // The explorer is limited to sprites, tilesets and fonts, and whatever is picked
                // is assigned to the current group in ResourceSelectedExplorer.
                m_helper.ShowAssetExplorer(new[] { typeof(GMSprite), typeof(GMTileSet), typeof(GMFont) }, ResourceSelectedExplorer);
            });
        }

        m_comboCurrentGroup.OnGadgetEdited.DoEveryTime(_gadget =>
        {
            // If the rename is rejected, CurrentGroup.name is unchanged, so the text below reverts
            // to the old name.
            RenameCurrentTextureGroup();

            // make sure the combo retains its string after the rename when focus changes
            TextBox text = m_comboCurrentGroup.DisplayGadget as TextBox;
            if (text != null)
            {
                text.Text = CurrentGroup?.name;
            }
        });

        // Binds the target platform gadgets; RefreshTargetPlatformCheckboxes later updates them
        // through the same helper.
        m_helper.BindTargetPlatforms(m_window);

        return true;
    }

    private void SubscribeToGadgets()
    {
        // Handlers are attached here, after the combos are filled, so filling them does not run
        // the change handlers.
        m_comboCurrentGroup.OnSelectionChange.DoEveryTime(CurrentTextureGroupChanged);
        m_comboParent.OnSelectionChange.DoEveryTime(CurrentParentChanged);
        m_compressFormat.OnSelectionChange.DoEveryTime(FormatChanged);
        m_loadType.OnSelectionChange.DoEveryTime(LoadTypeChanged);
        // Directory and options react to delayed text changes, so the model is written after
        // typing pauses rather than on each key.
        m_directory.OnDelayedTextChanged.DoEveryTime(DirectoryChanged);
        m_options.OnDelayedTextChanged.DoEveryTime(OptionsChanged);

        m_btnAddNew.OnButtonClick.DoEveryTime(AddNewTextureGroup);
        m_btnDelete.OnButtonClick.DoEveryTime(DeleteCurrentTextureGroup);

        // Preview gadget
        m_previewArea.OnRender.DoEveryTime(RenderPreviewBackground);
        m_previewArea.OnClientRender.DoEveryTime(RenderPreviewArea);

        m_treeView.OnNodeSelected.DoEveryTime(OnResourceSelected);

        m_autocrop.OnUpdated.DoEveryTime(AutoCropUpdated);
        m_mipmap.OnUpdated.DoEveryTime(MipMapUpdated);
        m_allowscale.OnUpdated.DoEveryTime(AllowScaleUpdated);

        m_borderSize.OnUpdate.DoEveryTime(BorderSizeUpdated);

        // Recomputed each time the menu opens: Open is disabled without a selection and is
        // relabelled for resources from another project; Move To is disabled without a selection
        // or when it has no other groups to offer.
        m_resourceMenu.OnActiveStateChange.DoEveryTime(_state =>
        {
            if (_state)
            {
                var openMenuEntry = m_resourceMenu.RetrieveEntry("menu_open");
                SubMenuEntry moveMenuEntry = m_resourceMenu.RetrieveEntry("menu_moveto") as SubMenuEntry;
                if (openMenuEntry != null)
                {
                    openMenuEntry.Deactivated = m_selectedResource == null;
                    if(m_selectedResource != null)
                    {
                        openMenuEntry.LocalisedLabel = m_selectedResource.project != ProjectInfo.Current
                            ? "Inspector_OpenPrefab"
                            : "TextureGroups_OpenResource";
                    }
                }
                if (moveMenuEntry != null)
                {
                    moveMenuEntry.Deactivated = m_selectedResource == null || moveMenuEntry.SubMenu.EntryCount == 0;
                }
            }
        });
    }
    #endregion

    //--------------------------------

    #region Preview

    private void SetPreviewTexture(TextureRef _tex)
    {
        // Keeps the stored texture and the preview gadget on the same texture.
        m_previewTexture = _tex;
        m_previewArea.Texture = _tex;
    }

    /// <summary>
    /// Assigns the picked asset to the current group directly, without going through UndoManager,
    /// then selects it for preview; other resource types are not reassigned but are still
    /// previewed.
    /// </summary>
    private void ResourceSelectedExplorer(GUIBase _gadget)
    {
        ResourceBase resource = _gadget.Tag as ResourceBase;
        if (resource == null)
        {
            return;
        }

        GMSprite sprite = resource as GMSprite;
        if (sprite != null)
        {
            sprite.textureGroupId = CurrentGroup;
        }
        else
        {
            GMTileSet tileset = resource as GMTileSet;
            if (tileset != null)
            {
                tileset.textureGroupId = CurrentGroup;
            }
            else
            {
                GMFont font = resource as GMFont;
                if (font != null)
                {
                    font.textureGroupId = CurrentGroup;
                }
            }
        }

        ResourceSelected(resource);
    }

    /// <summary>
    /// Returns early when there is no group or the value is unchanged, so no empty undo step is
    /// recorded; otherwise the change is made through UndoManager and the menu is rebuilt. The
    /// other settings handlers follow the same pattern.
    /// </summary>
    private void AllowScaleUpdated(bool _checked)
    {
        if (CurrentGroup is null || CurrentGroup.isScaled == _checked)
        {
            return;
        }

        UndoManager.DoUndoableAction("Set scaled to " + _checked,
                                     CurrentGroup,
                                     () => CurrentGroup.isScaled = _checked,
                                     CurrentGroup);
        ConfigChanged();
    }

    private void AutoCropUpdated(bool _checked)
    {
        if (CurrentGroup is null || CurrentGroup.autocrop == _checked)
        {
            return;
        }

        UndoManager.DoUndoableAction("Set auto crop to " + _checked,
                                     CurrentGroup,
                                     () => CurrentGroup.autocrop = _checked,
                                     CurrentGroup);
        ConfigChanged();
    }

    private void MipMapUpdated(bool _checked)
    {
        // Mipmaps count as on for any non-zero mipsToGenerate.
        if (CurrentGroup is null || (CurrentGroup.mipsToGenerate != 0) == _checked)
        {
            return;
        }

        UndoManager.DoUndoableAction("Set mipmap to " + _checked,
                                     CurrentGroup,
                                     () =>
                                     {
                                         // Turning mipmaps on sets -1 and raises the border to at
                                         // least 8, in both the model and the text box. Example:
                                         // border 2 becomes 8, border 10 stays 10. Turning them
                                         // off sets 0 and leaves the border alone.
                                         if (_checked)
                                         {
                                             CurrentGroup.mipsToGenerate = -1;
                                             if (CurrentGroup.border < 8)
                                             {
                                                 int newSize = 8;
                                                 m_borderSize.Text = Convert.ToString(newSize);
                                                 CurrentGroup.border = newSize;
                                             }
                                         }
                                         else
                                         {
                                             CurrentGroup.mipsToGenerate = 0;
                                         }
                                     },
                                     CurrentGroup);
        ConfigChanged();
    }

    /// <summary>
    /// A selection with a null Tag is the None item and clears the parent directly, without undo or
    /// ConfigChanged. Otherwise the parent is taken from the Tag or looked up by the displayed
    /// name; if that fails, or it is the current group itself, the combo goes back to its first
    /// item.
    /// </summary>
    private void CurrentParentChanged(GUIBase _selection)
    {
        if (_selection is null) return;

        if (_selection.Tag is null)
        {
            if (CurrentGroup != null)
            {
                CurrentGroup.groupParent = null;
            }

            return;
        }

        GMTextureGroup parentGroup = _selection.Tag as GMTextureGroup;
        if (parentGroup == null)
        {
            string parentString = m_comboParent.ValueToString();
            parentGroup = GetGroupByName(parentString);
        }

        if (CurrentGroup == null || parentGroup == null)
        {
            m_comboParent.SetDisplayGadget(m_comboParent.SelectionListBox.Items[0]);
            return;
        }

        if (CurrentGroup == parentGroup)
        {
            // A group cannot be its own parent, so a warning is shown and the combo is reset to
            // None.
            MessageDialog.ShowWarning(
                "TextureAudioGroups_CyclicParent_Title",
                "TextureAudioGroups_CyclicParent",
                null,
                true,
                null);
            m_comboParent.SetDisplayGadget(m_comboParent.SelectionListBox.Items[0]);
            return;
        }

        if (CurrentGroup.groupParent == parentGroup)
        {
            return;
        }

        UndoManager.DoUndoableAction("Set parent to " + parentGroup.name,
                                     CurrentGroup,
                                     () => CurrentGroup.groupParent = parentGroup,
                                     CurrentGroup);
        ConfigChanged();
    }

    private void BorderSizeUpdated()
    {
        // Negative values are clamped to 0, e.g. -3 is stored as 0.
        int size = (int)m_borderSize.Value;
        if (size < 0)
        {
            size = 0;
        }

        if (CurrentGroup is null || CurrentGroup.border == size)
        {
            return;
        }

        UndoManager.DoUndoableAction("Set border to " + size,
                                     CurrentGroup,
                                     () => CurrentGroup.border = size,
                                     CurrentGroup);
        ConfigChanged();
    }

    private void AddNewTextureGroup()
    {
        // The new name is based on the selected group's caption, or "texgroup" when the default
        // group is selected or the caption is empty; GetUniqueGroupName strips trailing digits and
        // makes it unique, e.g. "ui3" becomes a unique name based on "ui".
        var name = m_comboCurrentGroup.SelectionListBox.SelectedCaption();
        if (IsDefaultGroup || string.IsNullOrEmpty(name))
        {
            name = "texgroup";
        }

        var group = new GMTextureGroup();
        group.name = GetUniqueGroupName(name);

        Project.AddResourceToProject(group, Project);

        ConfigChanged();
        // The combo's last item is selected, which expects the new group to be at the end of the
        // rebuilt list.
        m_comboCurrentGroup.SelectionListBox.SelectLastItem(true);
    }

    private void DeleteCurrentTextureGroup()
    {
        if (CurrentBaseGroup is null)
        {
            return;
        }

        // Work out the group we will transfer to when redo happens
        m_selectGroupAfterDelete = TextureGroups.IndexOf(CurrentGroup) - 1;

        // Need to delete for each resource in the group
        var sprites = GetResourcesInGroup();

        // Reset all resources to default texture group
        ResetResourceToDefault(sprites);
        // Every local and remote asset of the group is moved to the default group before the group
        // itself is removed from the project.
        CurrentBaseGroup.RemoveResourceFromProject();
    }

    /// <summary>
    /// Collects local sprites, tilesets and fonts whose textureGroupId is the current group, plus
    /// remote resources of those three types with the same group, matching by reference.
    /// </summary>
    private IEnumerable<ResourceBase> GetResourcesInGroup()
    {
        var output = new List<ResourceBase>();

        // Sprites...
        var sprites = ResourcesHelper.RetrieveResourceListByType<GMSprite>();
        if (sprites != null)
        {
            output.AddRange(sprites.Where(_spr => _spr.textureGroupId == CurrentGroup));
        }

        var tilesets = ResourcesHelper.RetrieveResourceListByType<GMTileSet>();
        if (tilesets != null)
        {
            output.AddRange(tilesets.Where(_ts => _ts.textureGroupId == CurrentGroup));
        }

        var fonts = ResourcesHelper.RetrieveResourceListByType<GMFont>();
        if (fonts != null)
        {
            output.AddRange(fonts.Where(_fnt => _fnt.textureGroupId == CurrentGroup));
        }

        // append any groups in the remote resource list
        var remreses =  ProjectManager.Current.FindRemoteResources();
        IEnumerable<GMSprite> remSprites = remreses.OfType<GMSprite>().Where(_spr => _spr.textureGroupId == CurrentGroup);
        IEnumerable<GMTileSet> remTilesets = remreses.OfType<GMTileSet>().Where(_spr => _spr.textureGroupId == CurrentGroup);
        IEnumerable<GMFont> remFonts = remreses.OfType<GMFont>().Where(_fnt => _fnt.textureGroupId == CurrentGroup);

        output.AddRange(remSprites);
        output.AddRange(remTilesets);
        output.AddRange(remFonts);

        return output;
    }

    private void RenameCurrentTextureGroup()
    {
        if (CurrentGroup is null)
        {
            return;
        }

        // The new name is read from the combo's editable text.
        var newname = m_comboCurrentGroup.ValueToString();
        if (newname != CurrentGroup.name)
        {
            bool valid = false;
            // A name is accepted only if the resource helper finds it unique and no other group
            // matches it when case is ignored. Example: renaming to "UI" when a group named "ui"
            // exists is rejected.
            if (ResourcesHelper.ValidateResourceNameIsUnique<GMTextureGroup>(newname, CurrentGroup))
            {
                // check for name collision
                GMTextureGroup newGroup = ProjectInfo.Current.TextureGroups.Find(_res => newname.Equals(_res.name, StringComparison.OrdinalIgnoreCase));
                if (newGroup == null || newGroup == CurrentGroup)
                {
                    valid = true;
                }
            }

            if (!valid)
            {
                // look popup a message to the user
                ValidationHelper.WarningDialog = MessageDialog.ShowWarning("Validation_Error", "InvalidName_NameInUse", new[] { newname }, true, null);
            }
            else
            {
                m_helper.RenameGroup(CurrentGroup, newname);
            }
        }
    }

    private void RenderPreviewBackground(TimeSpan _delta, rect _contentarea)
    {
        // We actually use content area as the display width and height, you'd expect that to be client area, but we need the border to be correct aswell
        Scene.DrawTexturedQuadRegion(m_previewArea.FrameTexture,
                                     _contentarea,
                                     new rect(m_previewArea.Layout.ClipOffsetX,
                                              m_previewArea.Layout.ClipOffsetY,
                                              _contentarea.w / m_previewArea.Layout.ClipScale,
                                              _contentarea.h / m_previewArea.Layout.ClipScale,
                                              true));
    }

    private void RenderPreviewArea(TimeSpan _deltatime, rect _contentarea)
    {
        _contentarea.Centre();

        // Nothing is drawn until a preview texture exists.
        if (m_previewTexture is not null)
        {
            Scene.DrawTexturedQuad(m_previewTexture, new point(0, 0));
        }
    }

    #endregion

    //--------------------------------

    #region Event Handlers

    private void OnResourceSelected(TreeViewNode _gadgetselected)
    {
        // A null node clears the selection and the preview.
        ResourceSelected(_gadgetselected == null ? null : _gadgetselected.Tag as ResourceBase);
    }

    private void OpenResource()
    {
        if (m_selectedResource is not null)
        {
            // A resource that belongs to another project is opened through the prefab library
            // using its package id, which can be null; otherwise its own editor opens.
            if (m_selectedResource.project != ProjectInfo.Current)
            {
                var packageId = m_selectedResource.project?.mPrefabMetadata?.PackageId;
                Command.execute("open_prefab_library", packageId, m_selectedResource);
            }
            else
            {
                ResourcesHelper.OpenResourceEditor(m_selectedResource);
            }
        }
    }

    private void FormatChanged(GUIBase _selection)
    {
        if (_selection is null) return;

        if (_selection.Tag is null)
        {
            if (CurrentGroup != null)
            {
                CurrentGroup.groupParent = null;
            }

            return;
        }


        // The Tag is the format string set in CreateGadgets.
        CurrentGroup.compressFormat = (string)_selection.Tag; ;
        ConfigChanged();
    }

    private void LoadTypeChanged(GUIBase _selection)
    {
        if (_selection is null) return;

        // A selection without a Tag resets the load type to "default" without calling
        // ConfigChanged.
        if (_selection.Tag is null)
        {
            if (CurrentGroup != null)
            {
                CurrentGroup.loadType = "default";
            }

            return;
        }

        CurrentGroup.loadType = (string)_selection.Tag;
        ConfigChanged();
    }

    private void DirectoryChanged(string _value)
    {
        // Directory and custom options are written straight to the model, without an undo step.
        CurrentGroup.directory = _value;
        ConfigChanged();
    }
    private void OptionsChanged(string _value)
    {
        CurrentGroup.customOptions = _value;
        ConfigChanged();
    }

    /// <summary>
    /// Switches the editor to another group: it stops watching the old group, watches and binds the
    /// new one, drops the preview, rebuilds the parent combo and resource tree, and syncs the
    /// gadgets. Selecting nothing unbinds the window and selects item 0, which calls this handler
    /// again with the first group if there is one.
    /// </summary>
    private void CurrentTextureGroupChanged(GUIBase _item)
    {
        // clear up
        if (CurrentGroup is not null)
        {
            CurrentGroup.StopWatchingForChange(OnTextureGroupChanged);
        }

        CurrentGroup = _item?.Tag as GMTextureGroup;

        if (CurrentGroup is null)
        {
            m_window.UnbindModelObject();
            m_comboCurrentGroup.SelectionListBox.SelectListItem(0, true);
        }
        else
        {
            CurrentGroup.StartWatchingForChange(OnTextureGroupChanged);
            m_window.BindModelObject(CurrentGroup);
            RefreshTargetPlatformCheckboxes();
            DisposePreviewTexture();
        }

        // The parent combo holds None followed by every group except the current one. Example:
        // groups [Default, A, B, C] with B current give [None, Default, A, C]; a parent of C maps
        // to combo item 3, because GetGroupIndex gives 3, minus 1 since B comes before C, plus 1
        // for None.
        m_comboParent.SelectionListBox.RemoveAllListItems(false);
        m_comboParent.AddItem(CreateNewTextureGroupItem(null));
        foreach (var group in TextureGroups)
        {
            // don't add the current group to its own parent list.
            if (group != CurrentGroup)
            {
                m_comboParent.AddItem(CreateNewTextureGroupItem(group));
            }
        }

        PopulateResourceTree();
        UpdateManuallyBoundGadgets();

        // The default group cannot be deleted or renamed.
        if (IsDefaultGroup)
        {
            m_btnDelete.RequestDisabled = true;
            m_comboCurrentGroup.Editable = false;
        }
        else
        {
            m_btnDelete.RequestDisabled = false;
            m_comboCurrentGroup.Editable = true;
        }
    }

    private void PopulateResourceTree()
    {
        // Skips the rebuild when a deferred refresh arrives after the tree has been destroyed.
        if (m_treeView.Destroyed) return;

        // Holds remote resources of every type, despite the name; each category below filters it
        // by type.
        ImmutableArray<ResourceBase> remoteSprites = RemoteResourceTracker.GetRemoteResources(this);

        // Add Sprites...
        m_nodeSprites.RemoveNode(m_nodeSpritesEmpty);
        // The placeholder is detached before the children are cleared, so it can be reused rather
        // than destroyed with them.
        m_nodeSprites.RemoveAllNodes(true);

        // Local and remote sprites of the current group, sorted by name; each node's Tag is the
        // resource, which the context menu and OpenResource rely on.
        foreach (GMSprite sprite in ResourcesHelper.RetrieveResourceListByType<GMSprite>().Concat(remoteSprites.OfType<GMSprite>()).Where(spr => spr.textureGroupId == CurrentGroup).OrderBy(res => res.name))
        {
            TreeViewNode spriteNode = m_treeView.AddNode(CreateResourceGUIItem(sprite), m_nodeSprites);
            spriteNode.Tag = sprite;
            spriteNode.OnMouseLeftDoubleClick.DoEveryTime((_mousex, _mousey, _buttons) => OpenResource());
            m_resourceMenu.AttachToGadget(spriteNode); // allow right click menu on children too
        }

        // Add Tile sets...
        m_nodeTilesets.RemoveNode(m_nodeTilesetsEmpty);
        m_nodeTilesets.RemoveAllNodes(true);

        foreach (GMTileSet ts in ResourcesHelper.RetrieveResourceListByType<GMTileSet>().Concat(remoteSprites.OfType<GMTileSet>()).Where(ts => ts.textureGroupId == CurrentGroup).OrderBy(res => res.name))
        {
            TreeViewNode tsNode = m_treeView.AddNode(CreateResourceGUIItem(ts), m_nodeTilesets);
            tsNode.Tag = ts;
            tsNode.OnMouseLeftDoubleClick.DoEveryTime((_mousex, _mousey, _buttons) => OpenResource());
            m_resourceMenu.AttachToGadget(tsNode); // allow right click menu on children too
        }

        // Add Fonts...
        m_nodeFonts.RemoveNode(m_nodeFontsEmpty);
        m_nodeFonts.RemoveAllNodes(true);

        foreach (GMFont font in ResourcesHelper.RetrieveResourceListByType<GMFont>().Concat(remoteSprites.OfType<GMFont>()).Where(fnt => fnt.textureGroupId == CurrentGroup).OrderBy(res => res.name))
        {
            TreeViewNode fontNode = m_treeView.AddNode(CreateResourceGUIItem(font), m_nodeFonts);
            fontNode.Tag = font;
            fontNode.OnMouseLeftDoubleClick.DoEveryTime((_mousex, _mousey, _buttons) => OpenResource());
            m_resourceMenu.AttachToGadget(fontNode); // allow right click menu on children too
        }

        // If any of the nodes have no children, put an empty node in...
        if (!m_nodeSprites.Nodes.Any())
        {
            m_treeView.AddNode(m_nodeSpritesEmpty, m_nodeSprites);
        }
        if (!m_nodeTilesets.Nodes.Any())
        {
            m_treeView.AddNode(m_nodeTilesetsEmpty, m_nodeTilesets);
        }
        if (!m_nodeFonts.Nodes.Any())
        {
            m_treeView.AddNode(m_nodeFontsEmpty, m_nodeFonts);
        }

        // Rebuild the disabled state of the MoveTo sub menu on refresh of the tree
        // this will cover items being moved/added to the open textures group
        BuildContextMenu_MoveToSubMenu();
    }

    private void SelectedOnDelete(object _sender)
    {
        // Clears the selection only if the deleted resource is the one being previewed.
        ResourceBase resource = (ResourceBase)_sender;
        if (m_selectedResource == resource)
        {
            ResourceSelected(null);
        }
    }

    /// <summary>
    /// True while GetFontPreviewTexture runs, so change notifications the font raises in that time
    /// are ignored by SelectedOnChange.
    /// </summary>
    private bool m_skipFontTex = false;
    /// <summary>
    /// True while a tree rebuild is already queued.
    /// </summary>
    private bool m_bRefreshTree = false;

    /// <summary>
    /// Only fonts regenerate their preview on change; changes to sprites and tilesets are ignored
    /// here. A load callback is attached again so the view zooms once the new texture loads.
    /// </summary>
    private void SelectedOnChange(object _sender, string _propertyname)
    {
        if (m_selectedResource == _sender && !m_skipFontTex)
        {
            var font = _sender as GMFont;
            if (font is not null)
            {
                DisposePreviewTexture();
                m_previewTexture = GetFontPreviewTexture(font);
                m_previewArea.RequireRender = true;

                if (m_previewTexture is not null)
                {
                    var texture = m_previewTexture.GetActualTexture();
                    if (texture is not null)
                    {
                        texture.ImageRef.OnLoad.DoOnce(PreviewTextureLoaded);
                    }
                }
            }
        }
    }

    /// <summary>
    /// An added or removed asset triggers a refresh only when it belongs to the current group; an
    /// added or removed group rebuilds the group combo, which also consumes any index stored by a
    /// delete.
    /// </summary>
    private void OnResourceAddOrRemove(ResourceBase _controller)
    {
        if (_controller is GMSprite resSpr)
        {
            // If the resource's group is this group, refresh
            if (resSpr.textureGroupId is not null && resSpr.textureGroupId == CurrentGroup)
            {
                FlagForRefresh();
            }
        }
        else if (_controller is GMTileSet resTs)
        {
            // If the resource's group is this group, refresh
            if (resTs.textureGroupId is not null && resTs.textureGroupId == CurrentGroup)
            {
                FlagForRefresh();
            }

        }
        else if (_controller is GMFont resFont)
        {
            // If the resource's group is this group, refresh
            if (resFont.textureGroupId is not null && resFont.textureGroupId == CurrentGroup)
            {
                FlagForRefresh();
            }

        }
        else if (_controller is GMTextureGroup)
        {
            UpdateTextureGroups(false);
        }
    }

    /// <summary>
    /// Runs when an asset's textureGroupId changes: it queues a refresh, removes the asset from the
    /// references of every group, then adds it to its new group, so afterwards only the group it
    /// points to references it.
    /// </summary>
    private void OnProjectChanged_TextureGroup(object _sender, string _property)
    {
        // Resource was changed
        if (_sender is GMSprite || _sender is GMTileSet || _sender is GMFont)
        {
            FlagForRefresh();

            var resource = _sender as ResourceBase;

            foreach (GMTextureGroup tgroup in TextureGroups)
            {
                tgroup.RemoveReference(resource);
            }

            GMSprite spr = _sender as GMSprite;
            if (spr is not null)
            {
                spr.textureGroupId.AddReference(resource);
                return;
            }
            GMTileSet tileset = _sender as GMTileSet;
            if (tileset is not null)
            {
                tileset.textureGroupId.AddReference(resource);
                return;
            }
            GMFont font = _sender as GMFont;
            if (font is not null)
            {
                font.textureGroupId.AddReference(resource);
                return;
            }
        }
    }

    /// <summary>
    /// Flag the tree view for refresh during pass 0
    /// </summary>
    void FlagForRefresh()
    {
        // Multiple calls within a single pass will only result in a single refresh request
        if (!m_bRefreshTree)
        {
            // The flag is cleared inside the callback before the rebuild, so changes raised during
            // the rebuild can queue another. Example: three assets changing in one frame cause one
            // rebuild.
            m_bRefreshTree = true;
            WindowManager.OnPreProcess.DoOnce((_delta) =>
            {
                m_bRefreshTree = false;
                PopulateResourceTree();
            });
        }
    }

    private void DisposePreviewTexture()
    {
        // The load callback is removed before disposing, so PreviewTextureLoaded is not called for
        // a texture that has been released.
        if (m_previewTexture is not null)
        {
            var texture = m_previewTexture.GetActualTexture();
            if (texture is not null)
            {
                if (texture.ImageRef != null)
                {
                    texture.ImageRef.OnLoad.Remove(PreviewTextureLoaded);
                }
            }

            m_previewTexture.Dispose();
            m_previewTexture = null;

            // we should clear the texture from preview area or we get odd behaviour which produced main thread deadlocks between gpu and rendering etc
            m_previewArea.Texture = null;
        }
    }

    /// <summary>
    /// Stops watching the previous resource and disposes its preview, then watches the new one and
    /// builds a preview for it. The switch matches exact runtime type names: sprites use their
    /// first frame's composite image, tilesets only their generated tile map, and fonts use
    /// GetFontPreviewTexture. Any other type, or a tileset without a generated map, shows no
    /// preview.
    /// </summary>
    private void ResourceSelected(ResourceBase _controller)
    {
        // unwatch
        if (m_selectedResource is not null)
        {
            m_selectedResource.StopWatchingForChange(SelectedOnChange);
            m_selectedResource.OnDeleted -= SelectedOnDelete;
        }

        // Un reference preview texture
        DisposePreviewTexture();

        m_selectedResource = _controller;

        // Passing null only clears the current selection and its preview.
        if (_controller is null)
        {
            return;
        }

        // Watch
        if (m_selectedResource is not null)
        {
            m_selectedResource.StartWatchingForChange(SelectedOnChange);
            m_selectedResource.OnDeleted += SelectedOnDelete;
        }

        // Update the preview of a resource...
        switch (_controller.GetType().Name)
        {
            case "GMSprite":
                var sprite = (GMSprite)_controller;
                if (sprite.frames.Any())
                {
                    var imageRef = sprite.frames[0].GetCompositeImage();
                    m_previewTexture = imageRef.GetTexture();
                }
                else
                {
                    m_previewTexture = null;
                }
                break;
            case "GMTileSet":
                var tileSetAdapter = ((GMTileSet)_controller).adapter<GMTileSetAdapter>();
                if (tileSetAdapter.UseGeneratedTileMap())
                {
                    string imagePath = tileSetAdapter.GeneratedTileMap();
                    m_previewTexture = TextureManager.Load(imagePath);
                }
                break;
            case "GMFont":
                var font = (GMFont)_controller;
                m_previewTexture = GetFontPreviewTexture(font);
                break;
        }

        // Set preview texture now
        if (m_previewTexture is not null)
        {
            var texture = m_previewTexture.GetActualTexture();
            // An unloaded texture is zoomed when it finishes loading, through
            // PreviewTextureLoaded.
            if (texture is not null && !texture.IsLoaded)
            {
                texture.ImageRef.OnLoad.DoOnce(PreviewTextureLoaded);
            }
        }
        SetPreviewTexture(m_previewTexture);

        // preview area controls
        if (m_previewTexture is not null && m_previewArea is not null && m_previewTexture.IsLoaded)
        {
            // don't auto zoom if the texture isn't actually loaded
            m_previewArea.ZoomCentreFit();
            m_previewArea.RequireRender = true;
        }
    }

    /// <summary>
    /// Loads the font's texture file from the project when it exists, checking synchronously
    /// through wait(), and otherwise generates one; the m_skipFontTex flag is held for the whole
    /// call.
    /// </summary>
    private TextureRef GetFontPreviewTexture(GMFont _font)
    {
        TextureRef tex = null;
        m_skipFontTex = true;

        // needed because of lazy load on sprites
        string fullFontTexturePath = _font.GetFullFontTexturePath();
        if (FileSystem.FileExists(fullFontTexturePath).wait() == global::Core.CoreOS.FileAPI.FileError.OK)
        {
            // load texture from project
            tex = TextureManager.Load(fullFontTexturePath);
        }
        else
        {
            // generate texture
            tex = TextureHelper.GenerateFontTexture(_font);
        }

        m_skipFontTex = false;
        return tex;
    }

    private void PreviewTextureLoaded(ImageRef _sender)
    {
        // Does nothing if the preview gadget is gone, because this can be called after the window
        // closes.
        if (m_previewArea is not null && !m_previewArea.Destroyed)
        {
            m_previewArea.RequireRender = true;
            m_previewArea.ZoomCentreFit();
        }
    }

    private GUIBase CreateResourceGUIItem(ResourceBase _controller)
    {
        Label itemLabel = new Label();

        // The label is bound to the resource's name property, so a renamed asset updates in the
        // tree without a rebuild.
        itemLabel.BindPropertyName = "name";
        itemLabel.BindModelObject(_controller);
        GUIBase returnStyle = itemLabel;

        // if we are a prefab project, set the prefab colour
        if (_controller.project.IsPrefabProject())
        {
            itemLabel.StyleName = "prefab_label_colour";
        }

        returnStyle.Tag = _controller;
        return returnStyle;
    }

    /// <summary>
    /// Points each sprite, tileset or font at the first group in the project; other types are
    /// skipped.
    /// </summary>
    private void ResetResourceToDefault(IEnumerable<ResourceBase> _resources)
    {
        // Reset all resources of type to default
        GMTextureGroup defaultgroup = TextureGroups.FirstOrDefault();
        foreach (ResourceBase res in _resources)
        {
            GMSprite sprite = res as GMSprite;
            if (sprite is not null)
            {
                sprite.textureGroupId = defaultgroup;
                continue;
            }
            GMTileSet tileset = res as GMTileSet;
            if (tileset is not null)
            {
                tileset.textureGroupId = defaultgroup;
                continue;
            }
            GMFont font = res as GMFont;
            if (font is not null)
            {
                font.textureGroupId = defaultgroup;
                continue;
            }
        }
    }

    private void RefreshTargetPlatformCheckboxes()
    {
        if (CurrentGroup is null || IgnoreTargetsChanged)
        {
            return;
        }

        // The helper reads the current group's target platforms into the window's gadgets.
        m_helper.UpdateTargetPlatforms(m_window);
    }

    private void BuildContextMenu_MoveToSubMenu()
    {
        MenuEntry openResourceMenuEntry = m_resourceMenu.RetrieveEntry("menu_open");
        if (openResourceMenuEntry == null)
        {
            return;
        }

        // This method runs many times, so the handler is removed before it is added to keep a
        // single OpenResource subscription.
        openResourceMenuEntry.OnButtonClick.Remove(OpenResource);
        openResourceMenuEntry.OnButtonClick.DoEveryTime(OpenResource);

        SubMenuEntry moveMenuEntry = m_resourceMenu.RetrieveEntry("menu_moveto") as SubMenuEntry;
        if (moveMenuEntry == null)
        {
            return;
        }

        moveMenuEntry.SubMenu?.RemoveAllEntries();

        // Lists every group except the current one, or except the default group when none is
        // selected. Each entry moves every selected node's resource to that group and then clears
        // the selection.
        GMTextureGroup group = CurrentGroup ?? TextureGroups.FirstOrDefault();
        foreach (var entry in TextureGroups)
        {
            if (group != entry)
            {
                GMTextureGroup texgroup = entry;
                moveMenuEntry.SubMenu.AddEntry(entry.name, () =>
                {
                    if (!m_treeView.SelectedNodes.Any())
                    {
                        return;
                    }

                    foreach (TreeViewNode node in m_treeView.SelectedNodes)
                    {
                        var resource = node.Tag as ResourceBase;
                        if (resource is not null)
                        {
                            GMSprite sprite = resource as GMSprite;
                            if (sprite is not null)
                            {
                                sprite.textureGroupId = texgroup;
                            }
                            else if (resource is GMTileSet)
                            {
                                ((GMTileSet)resource).textureGroupId = texgroup;
                            }
                            else if (resource is GMFont)
                            {
                                ((GMFont)resource).textureGroupId = texgroup;
                            }
                        }
                    }

                    m_treeView.ClearSelectedNodes();
                });
            }
        }

        // Example: a project with a single group gets no entries, so Move To is disabled.
        if (moveMenuEntry.SubMenu.EntryCount == 0)
        {
            moveMenuEntry.Deactivated = true;
        }
        else
        {
            moveMenuEntry.Deactivated = false;
        }
    }

    private void OnTextureGroupChanged(object _sender, string _propertyname)
    {
        // A rename rebuilds the group combo while keeping the selection, a target change refreshes
        // the platform check boxes, and any other property re-syncs the manually bound gadgets.
        switch (_propertyname)
        {
            case "name":
                UpdateTextureGroups(false);
                break;
            case "targets":
                RefreshTargetPlatformCheckboxes();
                break;
            default:
                UpdateManuallyBoundGadgets();
                break;
        }
    }

    #endregion

    //--------------------------------

    #region Helper Methods / Functions

    private string GetUniqueGroupName(string _basedOn)
    {
        // remove any trailing number
        while (_basedOn.Length > 0 && char.IsDigit(_basedOn.Last()))
        {
            _basedOn = _basedOn.Substring(0, _basedOn.Length - 1);
        }
        // Example: "texgroup12" is reduced to "texgroup" before being made unique; a name made
        // only of digits is reduced to an empty string.
        var res = ProjectManager.Current.MakeUniqueResourceName(_basedOn, typeof(GMTextureGroup));

        return res;
    }

    private void UpdateTextureGroups(bool _selectFirstItem = true)
    {
        // Both combos are cleared, but only the group combo is refilled here; the parent combo is
        // refilled when the selection change reaches CurrentTextureGroupChanged.
        m_comboCurrentGroup.SelectionListBox.RemoveAllListItems(false);
        m_comboParent.SelectionListBox.RemoveAllListItems(false);

        foreach (GMTextureGroup texgroup in TextureGroups)
        {
            m_comboCurrentGroup.AddItem(CreateNewTextureGroupItem(texgroup));
        }

        // the ComboList will destroy the window before it sets this up, so we can get exceptions otherwise
        if (m_comboCurrentGroup.DisplayGadget == null || m_comboCurrentGroup.DisplayGadget.Destroyed)
        {
            return;
        }

        BuildContextMenu_MoveToSubMenu();

        // With _selectFirstItem, the first group is selected; otherwise a post-delete index wins,
        // then the current group's index, then 0, clamped to the list. Example: a stored index of
        // 5 with 3 groups selects index 2.
        if (_selectFirstItem)
        {
            m_comboCurrentGroup.ValueFromString(String.Empty); // Need to update the Combobox to reflect the new name in the List.
            m_comboCurrentGroup.SelectionListBox.SelectFirstItem(true);
        }
        else
        {
            int index = 0;
            if (m_selectGroupAfterDelete != -1)
            {
                index = m_selectGroupAfterDelete;
                m_selectGroupAfterDelete = -1;
            }
            else if (CurrentGroup != null)
            {
                index = TextureGroups.FindIndex(g => g == CurrentGroup);
            }

            index = MathHelper.Clamp(index, 0, TextureGroups.Count - 1);
            m_comboCurrentGroup.SelectionListBox.SelectListItem(index, true);
        }
    }

    private GUIBase CreateNewTextureGroupItem(GMTextureGroup _group)
    {
        // The None item has a null Tag, which the parent handler treats as having no parent.
        if (_group is null)
        {
            return new Label
            {
                LocalisationCaption = "TextureAudioGroups_NoneParent",
                Tag = null
            };
        }

        return new Label
        {
            Caption = _group.name,
            Tag = _group
        };
    }

    /// <summary>
    /// Returns -1 when the group is not in the project list. With _factorCurrentIndex, the index is
    /// shifted down by one for groups after the current one, matching the parent combo, which
    /// leaves the current group out. Example: a missing parent gives -1, and adding one for None
    /// selects item 0.
    /// </summary>
    private int GetGroupIndex(GMTextureGroup _texturegroup, bool _factorCurrentIndex = false)
    {
        GMTextureGroup found = TextureGroups.FirstOrDefault(_t => _t == _texturegroup);
        if (found is null)
        {
            return -1;
        }

        if (_factorCurrentIndex)
        {
            int currIndex = TextureGroups.IndexOf(CurrentGroup);
            int foundIndex = TextureGroups.IndexOf(found);
            if (currIndex < foundIndex) foundIndex--;

            return foundIndex;
        }

        return TextureGroups.IndexOf(found);
    }

    private GMTextureGroup GetGroupByName(string _name)
    {
        // Exact, case-sensitive match; the first group with that name wins.
        return TextureGroups.FirstOrDefault(_t => _t.name == _name);
    }

    /// <summary>
    /// Reentrancy guard for UpdateManuallyBoundGadgets while it writes gadget values.
    /// </summary>
    bool m_bIgnoreChangeEvent = false;

    /// <summary>
    /// Sets the state of the manually bound gadgets
    /// </summary>
    void UpdateManuallyBoundGadgets()
    {
        // Copies the current group's settings into the check boxes, border text, combos and text
        // boxes. Handlers fired by these writes see values equal to the model and return early.
        if (CurrentGroup is null)
        {
            return;
        }

        if (m_bIgnoreChangeEvent)
        {
            // We are in the middle of setting initial state, so we don't want to react to things being changed.
            return;
        }
        m_bIgnoreChangeEvent = true;

        m_autocrop.Checked = CurrentGroup.autocrop;
        // Example: mipsToGenerate of -1 shows as checked, and 0 as unchecked.
        m_mipmap.Checked = CurrentGroup.mipsToGenerate != 0;
        m_allowscale.Checked = CurrentGroup.isScaled;

        m_borderSize.Text = CurrentGroup.border.ToString();

        if (m_comboParent.SelectionListBox.ItemCount > 0)
        {
            if (CurrentGroup.groupParent == null)
            {
                m_comboParent.SetDisplayGadget(m_comboParent.SelectionListBox.Items[0]);
            }
            else
            {
                int index = GetGroupIndex(CurrentGroup.groupParent, true);
                m_comboParent.SelectionListBox.SelectListItem(index + 1, true);
            }
        }

        if (m_compressFormat.SelectionListBox.ItemCount > 0)
        {
            if (CurrentGroup.compressFormat == null)
            {
                m_compressFormat.SetDisplayGadget(m_compressFormat.SelectionListBox.Items[0]);
            }
            else
            {
                // Finds the combo item whose Tag equals the stored format; an unknown format
                // leaves the displayed item unchanged.
                for (int i = 0; i < m_compressFormat.SelectionListBox.ItemCount; i++)
                {
                    if (String.Compare((string)m_compressFormat.SelectionListBox.GetListItem(i).Tag, CurrentGroup.compressFormat) == 0)
                    {
                        m_compressFormat.SelectionListBox.SelectListItem(i, true);
                        break;
                    }
                }
            }
        }

        if (m_loadType.SelectionListBox.ItemCount > 0)
        {
            if (CurrentGroup.loadType == null)
            {
                m_loadType.SetDisplayGadget(m_loadType.SelectionListBox.Items[0]);
            }
            else
            {
                int i;
                for (i = 0; i < m_loadType.SelectionListBox.ItemCount; i++)
                {
                    if (String.Compare((string)m_loadType.SelectionListBox.GetListItem(i).Tag, CurrentGroup.loadType) == 0)
                    {
                        m_loadType.SelectionListBox.SelectListItem(i, true);
                        break;
                    }
                }

                // if we didn't get a match then we probably have an old style load type, check it and upgrade it if necessary
                if (i == m_loadType.SelectionListBox.ItemCount)
                {
                    if (CurrentGroup.loadType == "dynamicgroup")
                    {
                        // this is the old style dynamic page flag
                        CurrentGroup.loadType = "dynamicpages";

                        // check again
                        for (i = 0; i < m_loadType.SelectionListBox.ItemCount; i++)
                        {
                            if (String.Compare((string)m_loadType.SelectionListBox.GetListItem(i).Tag, CurrentGroup.loadType) == 0)
                            {
                                m_loadType.SelectionListBox.SelectListItem(i, true);
                                break;
                            }
                        }

                        // if we still hit the end fire the record as dirty once more (the above should flag it as dirty already)
                        ConfigChanged();
                    }

                    // if we still hit the end then something has gone horribly wrong, default back to default setting for safety
                    if (i == m_loadType.SelectionListBox.ItemCount)
                    {
                        m_loadType.SetDisplayGadget(m_loadType.SelectionListBox.Items[0]);
                    }
                }
            }
        }

        // otherGroup options
        if (m_directory != null)
        {
            // A null directory or options value shows as an empty text box.
            if (CurrentGroup.directory == null)
            {
                m_directory.Text = "";
            }
            else
            {
                m_directory.Text = CurrentGroup.directory;
            }
        }
        if (m_options != null)
        {
            if (CurrentGroup.customOptions == null)
            {
                m_options.Text = "";
            }
            else
            {
                m_options.Text = CurrentGroup.customOptions;
            }
        }

        // Cleared only on this path; the early returns above never set it.
        m_bIgnoreChangeEvent = false;
    }

    #endregion

    //--------------------------------

    #region Plugin Functions

    [PluginFunction("set_bookmark", "", "Set a bookmark", "function")]
    public TextureGroupBookmark SetBookmark()
    {
        // The bookmark records the active gadget, or else the active window, only when it is first
        // created, and later calls return the same object.
        if (m_bookmark == null)
        {
            m_bookmark = new TextureGroupBookmark
            {
                _gadget = m_ide.WindowManager.ActiveGadget ?? m_ide.WindowManager.ActiveWindow,
                _owner = this
            };
        }
        return m_bookmark;
    }

    public void GetBookmark(Bookmark _bookmark)
    {
        // Clicked on an existing bookmark
        if (_bookmark is not TextureGroupBookmark)
        {
            return;
        }

        if (m_window != null)
        {
            m_ide.WindowManager.SetFocus(m_window);
            m_ide.WindowManager.PanToGadget(m_window);
        }
    }

    [PluginFunction("close_texture_group_editor", "close_project_layout", "Close texture group editor")]
    public void CloseTextureGroupEditor()
    {
        // Destroying the window runs its OnDestroyed handler, which does the teardown and
        // deactivation; without a window, the module is deactivated directly.
        if (m_window is not null)
        {
            m_window.Destroy();
        }
        else
        {
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }
    }

    #endregion

    //--------------------------------

    #region Dispose Handling

    bool m_disposed;

    /// <summary>
    /// Standard dispose pattern: the finalizer path passes false and skips the managed cleanup.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
        
    ~TextureGroupPlugin()
    {
        Dispose(false);
    }

    private void Dispose(bool _alsoManaged)
    {
        if (m_disposed)
        {
            return;
        }

        // Set before any cleanup, so repeated calls return at once.
        m_disposed = true;

        if (_alsoManaged)
        {
            DisposePreviewTexture();

            // Explicitly destroy these as we are NOT using a NameSpace so they won't be destroyed in the normal manner
            if (m_nodeSpritesEmpty is not null && !m_nodeSpritesEmpty.Destroyed)
            {
                m_nodeSpritesEmpty.Destroy();
            }

            if (m_nodeTilesetsEmpty is not null && !m_nodeTilesetsEmpty.Destroyed)
            {
                m_nodeTilesetsEmpty.Destroy();
            }

            if (m_nodeFontsEmpty is not null && !m_nodeFontsEmpty.Destroyed)
            {
                m_nodeFontsEmpty.Destroy();
            }

            // m_ide is cleared last, so nothing above loses access to the window manager.
            m_ide = null;
        }
    }

    #endregion
}

/*
 * Runs a two-pane dialog in which the user picks resources from a source project, either to import
 * into the open project or to export as a package. The current pick is one set of resources. Add
 * and remove buttons, double-clicks and drag-and-drop between the two trees change that set, and
 * then the destination tree is rebuilt from it. The OK button takes one of three routes. It can
 * ask for a new project path, or warn that nothing is selected, or check names against the open
 * project. A name check can open a keep/replace dialog or rename incoming resources. Callers
 * construct the selector, call SetSourceProject before anything rebuilds a tree, then call Show
 * with a callback. ReturnResult reports to that callback at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.LocalPackage
{
    internal class ResourceSelector
    {
        /// <summary>
        /// Temporary node used only to assemble the included-files hierarchy before it becomes tree
        /// nodes. Folder nodes have a null resourceId and a folderPath such as "a/b". File nodes
        /// carry the included-file resource and a null folderPath. BuildIncFileTree uses that
        /// difference to pick the icon and the tag.
        /// </summary>
        private class IFNode
        {
            public string name;
            public ResourceBase resourceId = null;
            public string folderPath;
            public List<IFNode> children = new List<IFNode>();
            public IFNode(string _name, ResourceBase _resId, string _folderPath)
            {
                name = _name;
                resourceId = _resId;
                folderPath = _folderPath;
            }
            public void AddChildNode(IFNode _child)
            {
                children.Add(_child);
            }
        }
        
        /// <summary>
        /// Pairs a resource already in the open project with the incoming resource whose name
        /// matches it. For included files, the match is on reference path plus file name instead.
        /// </summary>
        private class ConflictInfo
        {
            public ResourceBase existingResId;
            public ResourceBase importResId;
            public ConflictInfo(ResourceBase _existingId, ResourceBase _importId)
            {
                existingResId = _existingId;
                importResId = _importId;
            }
        }

        /// <summary>
        /// One row of the import conflict dialog: a replace checkbox in column 0, a keep checkbox
        /// in column 1 and a path label in column 2. The two boxes are kept opposite each other by
        /// the handlers wired at the end of the constructor.
        /// </summary>
        private class ConflictItem : Grid
        {
            public ResourceBase existingResId;
            public ResourceBase importResId;
            public string pathName;
            public CheckBox keepCheck;
            public CheckBox replaceCheck;
            private Label resLabel;
            
            /// <summary>
            /// Sets both boxes directly, so a row ends up consistent without depending on the
            /// mirroring handlers. The dialog's keep-all and replace-all buttons use this.
            /// </summary>
            public void SetKeepReplace(bool _bKeep)
            {
                keepCheck.SetChecked(_bKeep);
                replaceCheck.SetChecked(!_bKeep);
            }
            
            /// <summary>
            /// Read by ResolveConflicts: true drops the incoming resource from the selection, and
            /// false replaces the existing resource with it.
            /// </summary>
            public bool KeepExisting => keepCheck.Checked;
            
            public ConflictItem(ResourceBase _existingResId, ResourceBase _importResId)
            {
                StyleName = "pconflict_item_grid";

                existingResId = _existingResId;
                importResId = _importResId;
                
                // The label shows where the incoming resource lives. An included file shows its
                // reference path, then "/", then its name. Any other resource shows its parent
                // folder path, minus a leading "folders/", before its name. For example,
                // "folders/UI" and "spr_button" give "UI/spr_button".
                pathName = importResId.name;
                if (importResId is GMIncludedFile incFile)
                {
                    pathName = FileIO.ResourceReferencePath(incFile.filePath) + "/" + incFile.name;
                }
                else
                {
                    GMFolder folder = importResId.parent as GMFolder;
                    if (folder != null)
                    {
                        string folderPath = FileAPIPath.GetFileNameWithoutExtension(folder.GetPath());
                        if (folderPath.StartsWith("folders/"))
                        {
                            // Drops the 8 characters of "folders/".
                            folderPath = folderPath.Substring(8);
                        }

                        pathName = folderPath + "/" + pathName;
                    }
                }
                
                replaceCheck = new CheckBox();
                AddChildGadget(replaceCheck, 0, 0, 1, 1);
                keepCheck = new CheckBox();
                AddChildGadget(keepCheck, 0, 1, 1, 1);
                resLabel = new Label();
                resLabel.Left = new GUIAlignmentInput(0F, eGUIAlignmentMode.PIXEL, false);
                AddChildGadget(resLabel, 0, 2, 1, 1);
                resLabel.Caption = pathName;
            
                // Ticking either box unticks the other, so each row always resolves to exactly one
                // of keep or replace.
                keepCheck.OnUpdated.DoEveryTime(_checked =>
                {
                    replaceCheck.SetChecked(!_checked);
                });
                replaceCheck.OnUpdated.DoEveryTime(_checked =>
                {
                    keepCheck.SetChecked(!_checked);                
                });
            }
        }

        /// <summary>
        /// Set to null by ReturnResult, so a second ReturnResult (for example from OnDestroyed)
        /// does not close the window again.
        /// </summary>
        private Window m_win;
        private IWindowInterface m_windowMan;

        /// <summary>
        /// The left tree shows the whole source project and the right tree shows only what is
        /// selected. Each tree's drag-drop callback adds to or removes from the selection.
        /// </summary>
        private ResourceSelectorTreeView m_sourceTree;
        private ResourceSelectorTreeView m_destTree;

        private Button m_addButton;
        private Button m_addAllButton;
        private Button m_removeButton;
        private Button m_removeAllButton;
        
        /// <summary>
        /// Optional gadget. While it is ticked, the whole source project is selected and manual
        /// add/remove is disabled.
        /// </summary>
        private CheckBox m_newProjectCheckbox;

        private string m_packageName;
        
        private GUIBase m_leftOverlay;
        private GUIBase m_rightOverlay;
        
        /// <summary>
        /// Holds at most one secondary dialog (a warning or the conflict dialog). Opening another
        /// closes this one first.
        /// </summary>
        private Window m_msgDialog;
        /// <summary>
        /// True for the layout-based constructor (import) and false for the window-based one
        /// (export). It switches the OK-time name conflict check on or off and decides how
        /// BuildTree marks dependencies.
        /// </summary>
        private bool m_bImport = true;
        
        /// <summary>
        /// Snapshot of the selection taken when the new-project box is ticked, restored and cleared
        /// when it is unticked.
        /// </summary>
        private HashSet<ResourceBase> m_storedResourceSet;
        
        public Window Window => m_win;
        
        public delegate void ResultCallback(bool bOK);
        /// <summary>
        /// Cleared after its first call, so the caller hears exactly one result however many close
        /// paths run.
        /// </summary>
        private ResultCallback m_resultCallback;

        /// <summary>
        /// Maps node tags (resources or marker strings) to the nodes built during one BuildTree
        /// call, so expanded nodes can be re-expanded. It is null outside BuildTree.
        /// </summary>
        private Dictionary<object, TreeViewNode> m_nodeMap;
        /// <summary>
        /// Incoming resources whose name matches an existing resource of a different type.
        /// CheckResourceNameConflicts fills it, and ResolveConflicts renames them and then clears
        /// it.
        /// </summary>
        private List<ResourceBase> m_renameResources;

        private GMProject SourceProject { get; set; }
        
        /// <summary>
        /// The selection itself. It includes ancestor folders of picked resources, so the
        /// destination tree can show their paths.
        /// </summary>
        private HashSet<ResourceBase> m_resourcesSet = new HashSet<ResourceBase>();
        /// <summary>
        /// Returns a new list on each call, so callers cannot change the selection through it.
        /// </summary>
        public List<ResourceBase> SelectedResources => m_resourcesSet.ToList();

        public string NewProjectPath { get; private set; }

        /// <summary>
        /// Incoming resources that replaced existing ones in the last resolved conflict dialog.
        /// </summary>
        public List<ResourceBase> ReplacementResources { get; private set; } = new List<ResourceBase>();
        
        #region Construction

        /// <summary>
        /// Import-mode constructor. The layout is created here, and Initialise runs only when its
        /// first gadget is a Window, so any other layout leaves every gadget field null.
        /// </summary>
        public ResourceSelector(string _layout, IWindowInterface _windowMan, string _packageName)
        {
            m_windowMan = _windowMan;
            m_packageName = _packageName;
            m_bImport = true;
            
            List<IGadget> guiList = _windowMan.CreateLayout(_layout);
            if(guiList != null && guiList.Count > 0)
            {
                if (guiList[0] is Window window)
                {
                    Initialise(window);
                }
            }
        }
        
        /// <summary>
        /// Export-mode constructor built on a window that already exists. When OK is pressed with
        /// an empty selection, the given message is shown instead of a result.
        /// </summary>
        public ResourceSelector(GUIBase _window, IWindowInterface _windowMan, string _noResourcesSelectedMsg, PackageSelector _packageSelector)
        {
            m_windowMan = _windowMan;
            m_bImport = false;
            Initialise(_window, _noResourcesSelectedMsg);
        }
        
        /// <summary>
        /// Finds the named gadgets and wires every handler. The add and remove buttons and both
        /// trees are used without null checks. The add-all, remove-all, OK, cancel, checkbox and
        /// overlay gadgets may be missing.
        /// </summary>
        private void Initialise(GUIBase _window, string _noResourcesSelectedMsg = null)
        {
            m_win = _window as Window;
                        
            m_sourceTree = _window.FindGadget<ResourceSelectorTreeView>("source_treeview", true);
            m_destTree = _window.FindGadget<ResourceSelectorTreeView>("dest_treeview", true);
            m_addButton = _window.FindGadget<Button>("button_add", true);
            m_removeButton = _window.FindGadget<Button>("button_remove", true);
            m_addAllButton = _window.FindGadget<Button>("button_add_all", true);
            m_removeAllButton = _window.FindGadget<Button>("button_remove_all", true);
            Button okayButton = _window.FindGadget<Button>("ok_button", true);
            Button cancelButton = _window.FindGadget<Button>("cancel_button", true);

            m_addButton.OnButtonClick.DoEveryTime(AddResourceClick);
            m_removeButton.OnButtonClick.DoEveryTime(RemoveResourceClick);
            if (m_addAllButton != null)
                m_addAllButton.OnButtonClick.DoEveryTime(AddAllClick);
                
            if (m_removeAllButton != null)
                m_removeAllButton.OnButtonClick.DoEveryTime(RemoveAllClick);

            // Each tree accepts nodes dragged from the other. A drop on the source tree removes
            // them from the selection, and a drop on the destination tree adds them.
            m_sourceTree.AcceptDraggedNodes = true;
            m_sourceTree.InitDragDrop(m_destTree, RemoveResourceClick);
            // Selecting in one tree clears the selection in the other, so the enabled buttons
            // always describe one side only.
            m_sourceTree.OnSelectedNodesChanged.DoEveryTime(_nodes =>
                                                            {
                                                                m_destTree.SelectedNode = null;
                                                                m_destTree.SelectedNodes.Clear();
                                                                m_destTree.RequireRender = true;
                                                                UpdateButtonStates();
                                                            });

            m_destTree.AcceptDraggedNodes = true;
            m_destTree.InitDragDrop(m_sourceTree, AddResourceClick);
            m_destTree.OnSelectedNodesChanged.DoEveryTime(_nodes =>
                                                          {
                                                              m_sourceTree.SelectedNode = null;
                                                              m_sourceTree.SelectedNodes.Clear();
                                                              m_sourceTree.RequireRender = true;
                                                              UpdateButtonStates();
                                                          });
            
            if (okayButton != null)
            {
                // Accept button.
                okayButton.OnButtonClick.DoEveryTime(() =>
                {
                    // The checks run in order. A ticked new-project box wins: the whole project is
                    // already selected, so the empty and conflict checks are skipped, and a
                    // cancelled save dialog (a null path) leaves this window open. Next comes the
                    // empty-selection warning, which only the export constructor supplies. Last,
                    // the conflict check returns false while its dialog is open, and that dialog's
                    // import button then reports the result.
                    bool bHasSelection = m_resourcesSet.Count > 0;
                    if (m_newProjectCheckbox != null && m_newProjectCheckbox.Checked)
                    {
                        SelectNewProject(m_packageName, _newProjectPath =>
                                                        {
                                                            if (_newProjectPath != null)
                                                            {
                                                                NewProjectPath = _newProjectPath;
                                                                ReturnResult(true);
                                                            }
                                                        } );
                    }
                    else if (_noResourcesSelectedMsg != null && !bHasSelection)
                    {
                        ShowMessage(_noResourcesSelectedMsg);
                    }
                    else if (CheckResourceNameConflicts())
                    {
                        ReturnResult(true);
                    }
                });
            }
            
            if (cancelButton != null)
            {
                // Cancel button.
                cancelButton.OnButtonClick.DoEveryTime(() =>
                {
                    ReturnResult(false);
                });
            }

            // If the window is destroyed by any route, a pending warning or conflict dialog is
            // closed and false is reported. After an earlier ReturnResult, the callback is already
            // gone, so nothing more is reported.
            _window.OnDestroyed.DoEveryTime(_g =>
                                            {
                                                if (m_msgDialog != null)
                                                {
                                                    m_msgDialog.Close(eWindowCloseReason.Code);
                                                }
                                                ReturnResult(false);
                                            });
            
            // Looked up after the OK handler is registered, which works because the handler reads
            // this field at click time.
            m_newProjectCheckbox = _window.FindGadget<CheckBox>("new_project_checkbox", true);
            
            m_leftOverlay = _window.FindGadget("left_overlay", true);
            m_rightOverlay = _window.FindGadget("right_overlay", true);
            if(m_leftOverlay != null)
            {
                m_leftOverlay.RequestDisabled = true;
            }
            if(m_rightOverlay != null)
            {
                m_rightOverlay.RequestDisabled = true;
            }
            
            if (m_newProjectCheckbox != null)
            {
                m_newProjectCheckbox.OnUpdated.DoEveryTime(NewProjectCheckUpdated);
            }

            UpdateButtonStates();
        }

        /// <summary>
        /// Must be called before any add, remove or rebuild, because BuildTree enumerates
        /// SourceProject. With no project open there is nothing to import into, so only the
        /// new-project route is offered, ticked and locked.
        /// </summary>
        public void SetSourceProject(GMProject _project)
        {
            SourceProject = _project;
            BuildTree(m_sourceTree, null, AddResourceClick);
            if (m_newProjectCheckbox != null && ProjectManager.Current == null)
            {
                m_newProjectCheckbox.Checked = true;
                m_newProjectCheckbox.Deactivated = true;
            }
        }
        
        /// <summary>
        /// While the new-project box is ticked, all four buttons are disabled. Remove is enabled
        /// only when a selected destination node is tagged with a resource in the selection. In
        /// export mode, dependency nodes shown semi-transparent are not in the set, so they cannot
        /// be removed alone.
        /// </summary>
        private void UpdateButtonStates()
        {
            bool bIsNew = m_newProjectCheckbox != null && m_newProjectCheckbox.Checked; 
            m_addButton.Deactivated = bIsNew || m_sourceTree.SelectedNodes == null || !m_sourceTree.SelectedNodes.Any();
            m_addAllButton.Deactivated = bIsNew || m_sourceTree.Nodes == null || !m_sourceTree.Nodes.Any();
            bool bValidDest = m_destTree.SelectedNodes.Any(_node => _node.Tag is ResourceBase && m_resourcesSet.Contains((ResourceBase)_node.Tag));
            m_removeButton.Deactivated = bIsNew || m_destTree.SelectedNodes == null || !bValidDest;
            m_removeAllButton.Deactivated = bIsNew || m_destTree.Nodes == null || !m_destTree.Nodes.Any();
        }
        
        /// <summary>
        /// Ticking snapshots the current selection and then selects everything. Unticking restores
        /// the snapshot. For example, 3 picked resources become the whole project and then 3 again.
        /// Dragging is turned off while the box is ticked.
        /// </summary>
        private void NewProjectCheckUpdated(bool _bChecked)
        {
            UpdateButtonStates();
            
            m_sourceTree.AcceptDraggedNodes = !_bChecked;
            m_destTree.AcceptDraggedNodes = !_bChecked;
            
            if (_bChecked)
            {
                m_storedResourceSet = new HashSet<ResourceBase>(m_resourcesSet);
                AddAllClick();
            }
            else if (m_storedResourceSet != null)
            {
                m_resourcesSet = m_storedResourceSet;
                m_storedResourceSet = null;
                RebuildDestTree();
            }
        }
        
        /// <summary>
        /// Replaces any open warning or conflict dialog, so only one is ever tracked.
        /// </summary>
        private void ShowMessage(string _msg)
        {
            if (m_msgDialog != null)
            {
                m_msgDialog.Close(eWindowCloseReason.Code);
            }
            m_msgDialog = MessageDialog.ShowWarning("Dialog_Error",
                                                    _msg,
                                                    null,
                                                    true);
        }
        
        /// <summary>
        /// Runs the callback first, while the selection is still filled, so the callback can read
        /// SelectedResources or call GetExportProject. It then closes the window and any message
        /// dialog and drops the selection.
        /// </summary>
        private void ReturnResult(bool _bResult)
        {
            if (m_resultCallback != null)
            {
                m_resultCallback(_bResult);
                m_resultCallback = null;
            }
            
            if(m_win != null)
            {
                m_win.Close(eWindowCloseReason.Code);
                m_win = null;
            }
            
            OnClose();
            
            m_resourcesSet = null;
        }
        
        /// <summary>
        /// Closes and forgets the tracked message dialog, if there is one.
        /// </summary>
        public void OnClose()
        {
            if (m_msgDialog != null)
            {
                m_msgDialog.Close(eWindowCloseReason.Code);
                m_msgDialog = null;
            }
        }

        /// <summary>
        /// Registers and focuses the window, then keeps the callback for ReturnResult.
        /// </summary>
        public Window Show(ResultCallback _result)
        {
            m_windowMan.AddWindow(m_win);
            m_windowMan.SetFocus(m_win, true, false);
            m_resultCallback = _result;
            return m_win;
        }
        
        #endregion
        
        #region Tree View Click Callbacks

        /// <summary>
        /// Adds every resource in each selected node's subtree. It then walks up from the node's
        /// own resource and adds each ancestor short of the project. For example, picking a sprite
        /// inside folders A/B also adds B and A, so the destination tree can show that path.
        /// </summary>
        private void AddResourceClick()
        {
            if (m_newProjectCheckbox != null && m_newProjectCheckbox.Checked)
                return;
                
            List<TreeViewNode> selNodes = m_sourceTree.SelectedNodes;
            if (!selNodes.Any())
                return;

            foreach (TreeViewNode node in selNodes)
            {
                TreeView.VisitNodes(node, _node =>                                     
                    {
                        if (_node.Tag is ResourceBase res && !m_resourcesSet.Contains(res))
                        {
                            m_resourcesSet.Add(res);
                        }
                    });
                
                ResourceBase nodeRes = node.Tag as ResourceBase;
                ResourceBase curRes = nodeRes?.parent;
                while (curRes != null && !(curRes is GMProject))
                {
                    m_resourcesSet.Add(curRes);
                    curRes = curRes.parent;
                }
            }

            RebuildDestTree();
        }

        /// <summary>
        /// Removes every resource in the selected destination subtrees. Ancestor folders stay in
        /// the set, but AddNodes hides folders left with no shown children. The tree is rebuilt
        /// only if the set actually shrank.
        /// </summary>
        private void RemoveResourceClick()
        {
            if (m_newProjectCheckbox != null && m_newProjectCheckbox.Checked)
                return;
            
            List<TreeViewNode> selNodes = m_destTree.SelectedNodes;
            int oldCount = m_resourcesSet.Count;
            foreach (TreeViewNode node in selNodes)
            {
                TreeView.VisitNodes(node, _node =>                                     
                    {
                        if (_node.Tag is ResourceBase res)
                        {
                            m_resourcesSet.Remove(res);
                        }
                    });
            }
            
            if (m_resourcesSet.Count != oldCount)
            {
                RebuildDestTree();
            }
        }

        private void RemoveAllClick()
        {
            m_resourcesSet.Clear();
            RebuildDestTree();
        }

        /// <summary>
        /// Walks the whole source tree and adds every resource-tagged node, folders included. Nodes
        /// tagged with strings (the group roots and included-file folders) are skipped.
        /// </summary>
        private void AddAllClick()
        {
            TreeView.VisitNodes(m_sourceTree.RootNode, _node =>
                {
                    if (_node.Tag is ResourceBase res)
                    {
                        m_resourcesSet.Add(res);
                    }
                });
            RebuildDestTree();
        }

        /// <summary>
        /// Rebuilds the destination tree filtered to the selection, with double-click there meaning
        /// remove. It passes the set to the source tree and clears the destination tree's
        /// selection, which could point at destroyed nodes.
        /// </summary>
        private void RebuildDestTree()
        {
            BuildTree(m_destTree, m_resourcesSet, RemoveResourceClick);
            m_sourceTree.SetAddedResources(m_resourcesSet);
            m_destTree.ClearSelectedNodes();
            UpdateButtonStates();
        }

        /// <summary>
        /// Rebuilds a tree from SourceProject. A null filter shows everything (the source tree).
        /// Otherwise only entries in the filter map are shown, and entries mapped to false are
        /// drawn semi-transparent. Expansion is kept across the rebuild by remembering the tags of
        /// expanded nodes and re-expanding nodes with equal tags. This works for string tags too,
        /// since dictionary lookups use string equality.
        /// </summary>
        private void BuildTree(TreeView _tree, HashSet<ResourceBase> _filterMap, Action _onDoubleClick)
        {
            // Not ideal...
            List<object> expandedNodes = new List<object>();
            TreeView.VisitNodes(_tree.RootNode, _node =>
                                                {
                                                    if (_node.Expanded && _node.Tag != null)
                                                    {
                                                        expandedNodes.Add(_node.Tag);
                                                    }
                                                });
            
            // Iterates a copy because RemoveNode changes the collection being walked.
            foreach (TreeViewNode node in new List<TreeViewNode>(_tree.RootNode.Nodes))
            {
                _tree.RemoveNode(node);
            }

            Dictionary<ResourceBase, bool> resourceFilterMap = null;
            if (_filterMap != null)
            {
                // In export mode, selected resources map to true. Non-folder selections also pull
                // in every transitively needed resource that has its own directory, except groups
                // and already-selected ones, plus those resources' ancestors. These extras map to
                // false, so the export shows its dependencies faded.
                if (!m_bImport)
                {
                    resourceFilterMap = new Dictionary<ResourceBase, bool>();
                    HashSet<ResourceBase> extraResources = new HashSet<ResourceBase>();
                    
                    foreach (ResourceBase resource in _filterMap)
                    {
                        resourceFilterMap[resource] = true;
                        if (!(resource is GMFolder))
                        {
                            foreach (ResourceBase res in resource.ResourcesTransitivelyNeeded().Where(_res => _res.HasOwnDirectory()))
                            {
                                if (!(res is GMBaseGroup) && !_filterMap.Contains(res))
                                {
                                    // Ancestors are walked only the first time a dependency is
                                    // seen, so shared dependencies are not walked twice.
                                    if (extraResources.Add(res))
                                    {
                                        ResourceBase semi = res.parent;
                                        while (semi != null && !(semi is GMProject))
                                        {
                                            extraResources.Add(semi);
                                            semi = semi.parent;
                                        }
                                    }
                                }
                            }
                            
                            // Except keeps selected folders that were reached as ancestors mapped
                            // to true instead of being faded.
                            foreach (ResourceBase extraResource in extraResources.Except(_filterMap).ToList())
                            {
                                resourceFilterMap[extraResource] = false;
                            }
                        }
                    }
                }
                else
                {
                    // In import mode, every selected resource is shown at full opacity.
                    resourceFilterMap = _filterMap.ToDictionary(x => x, x => true);
                }
            }

            m_nodeMap = new Dictionary<object, TreeViewNode>();
            // Per category nodes.
            foreach (ResourceBase resource in SourceProject.GetResources(ContainerSorting.AtoZFoldersFirst))
            {
                ResourceBase rType = resource;
                if (resource is GMFolder || rType.IsPrimary)
                {
                    AddNodes(_tree, resource, resourceFilterMap, _tree.RootNode, _onDoubleClick);
                }
            }

            ResourceList<GMIncludedFile> includedFiles = SourceProject.IncludedFiles;
            if (includedFiles.Any())
            {
                // Included files are filtered by the plain set rather than the dictionary, so they
                // are never drawn faded.
                AddIncludedFileNodes(_tree, includedFiles.ToList(), _filterMap, _onDoubleClick);
            }

            ResourceList<GMPSEmitter> libraryEmitters = SourceProject.LibraryEmitters;
            if (libraryEmitters.Any())
            {
                // The three group nodes are each inserted at index 0 after the project resources.
                // The last inserted, room UI, ends up first, then library emitters, then included
                // files, then the project's folders.
                AddLibraryEmitterNodes(_tree, libraryEmitters.ToList(), resourceFilterMap, _onDoubleClick);
            }

            GMRoomUI roomUI = SourceProject.GetResourcesByType<GMRoomUI>()?.FirstOrDefault() as GMRoomUI;
            if (roomUI != null)
            {
                AddRoomUINodes(_tree, roomUI, resourceFilterMap, _onDoubleClick);
            }

            // Tags of expanded nodes that no longer exist are simply skipped.
            foreach (object to in expandedNodes)
            {
                TreeViewNode node = null;
                if (m_nodeMap.TryGetValue(to, out node))
                {
                    node.Expand();
                }
            }
            m_nodeMap = null;
            UpdateButtonStates();
        }

        /// <summary>
        /// Builds one root node for particle library emitters, created only when the first emitter
        /// passes the filter, so an empty root is never shown. The string tag lets expansion
        /// survive rebuilds.
        /// </summary>
        private void AddLibraryEmitterNodes(TreeView _tree, List<GMPSEmitter> _emitters, Dictionary<ResourceBase, bool> _filterMap, Action _onDoubleClick)
        {
            TreeViewNode libraryEmitterRootNode = null;
            foreach (GMPSEmitter emitter in _emitters)
            {
                if (_filterMap == null || _filterMap.ContainsKey(emitter))
                {
                    if (libraryEmitterRootNode == null)
                    {
                        string libraryEmitterIcon = IDEAssetData.GetData<GMFolder>().fontIcon;
                        libraryEmitterRootNode = MakeNode(Language.GetString("ParticleLibraryFolder"), libraryEmitterIcon, _onDoubleClick, false);
                        libraryEmitterRootNode.Tag = "{Particle Library Root}";
                        _tree.AddNode(libraryEmitterRootNode, _tree.RootNode, 0);
                        m_nodeMap[libraryEmitterRootNode.Tag] = libraryEmitterRootNode;
                    }

                    string emitterIcon = ResourcesHelper.GetResourceIcon(emitter);
                    bool valid = true;
                    // With a null map the call is skipped and valid stays true. A map lookup that
                    // succeeds copies the stored flag, so false fades the node.
                    _filterMap?.TryGetValue(emitter, out valid);
                    TreeViewNode resourceNode = MakeNode(emitter.name, emitterIcon, _onDoubleClick, !valid);
                    resourceNode.Tag = emitter;
                    m_nodeMap[resourceNode.Tag] = resourceNode;
                    _tree.AddNode(resourceNode, libraryEmitterRootNode);
                }
            }
        }

        /// <summary>
        /// Adds a single childless node for the project's room UI, tagged with the resource itself
        /// so add and remove treat it as a selectable resource.
        /// </summary>
        private void AddRoomUINodes(TreeView _tree, GMRoomUI _roomUI, Dictionary<ResourceBase, bool> _filterMap, Action _onDoubleClick)
        {
            TreeViewNode roomUIRootNode = null;
            if (_filterMap != null && !_filterMap.ContainsKey(_roomUI))
                return;

            if (roomUIRootNode == null)
            {
                string roomUIIcon = ResourcesHelper.GetResourceIcon(_roomUI);
                roomUIRootNode = MakeNode(Language.GetString("RT_RoomUILayer"), roomUIIcon, _onDoubleClick, false);
                roomUIRootNode.Tag = _roomUI;
                _tree.AddNode(roomUIRootNode, _tree.RootNode, 0);
                m_nodeMap[roomUIRootNode.Tag] = roomUIRootNode;
            }
        }

        /// <summary>
        /// Builds the included-files group in two passes. The first pass assembles an IFNode
        /// hierarchy, sharing folder nodes through directoryMap keyed by cumulative path. The
        /// second pass turns it into tree nodes. The group is added only if at least one file
        /// passed the filter.
        /// </summary>
        private void AddIncludedFileNodes(TreeView _tree, List<GMIncludedFile> _incFiles, HashSet<ResourceBase> _filterMap, Action _onDoubleClick)
        {
            string folderIcon = IDEAssetData.GetData<GMFolder>().fontIcon;

            IFNode rootNode = new IFNode("Included Files", null, string.Empty);
            Dictionary<string, IFNode> directoryMap = new Dictionary<string, IFNode>();
            foreach (GMIncludedFile includedFile in _incFiles)
            {
                if (_filterMap == null || _filterMap.Contains(includedFile))
                {
                    IFNode currNode = rootNode;
                    // The first segment of the reference path is skipped. For example, segments
                    // ["a","b","c"] create folder keys "b" and "b/c", and the file goes under "c".
                    string[] folders = FileIO.ResourceReferencePath(includedFile.filePath).Split(new[]{ '/' });
                    string folderPath = string.Empty;
                    for (int s = 1; s < folders.Length; s++)
                    {
                        folderPath += folders[s];
                        IFNode folderNode;
                        if (!directoryMap.TryGetValue(folderPath, out folderNode))
                        {
                            folderNode = new IFNode(folders[s], null, folderPath);
                            directoryMap[folderPath] = folderNode;
                            currNode.AddChildNode(folderNode);
                        }

                        currNode = folderNode;
                        folderPath += "/";
                    }

                    if (currNode != null)
                    {
                        if (_filterMap == null || _filterMap.Contains(includedFile))
                        {
                            IFNode fileNode = new IFNode(includedFile.name, includedFile, null);
                            currNode.AddChildNode(fileNode);
                        }
                    }
                }
            }

            if (rootNode.children.Any())
            {
                TreeViewNode incFileNode = MakeNode(Language.GetString("AssetBrowser_IncludedFiles"), folderIcon, _onDoubleClick);
                incFileNode.Tag = "{Included Files Root}";
                _tree.AddNode(incFileNode, _tree.RootNode, 0);
                m_nodeMap[incFileNode.Tag] = incFileNode;
                BuildIncFileTree(rootNode, _tree, incFileNode, _onDoubleClick);
            }
        }

        /// <summary>
        /// false sorts before true, so folder nodes (with a null resourceId) come first, then every
        /// level is sorted by name.
        /// </summary>
        private IEnumerable<IFNode> IncFileNodeSort(IEnumerable<IFNode> _in)
        {
            // Sort folders to top. then sort by name
            return _in.OrderBy(_node => _node.resourceId != null)
                      .ThenBy(_node => _node.name);
        }
        
        /// <summary>
        /// Depth-first conversion. Folder nodes are tagged with their path string, so expansion is
        /// remembered but they never enter the selection. File nodes are tagged with the resource,
        /// so they can be added and removed.
        /// </summary>
        private void BuildIncFileTree(IFNode _node, TreeView _tree, TreeViewNode _parentNode, Action _onDoubleClick)
        {
            foreach (IFNode child in IncFileNodeSort(_node.children))
            {
                string icon;
                if (child.resourceId == null)
                {
                    icon = IDEAssetData.GetData<GMFolder>().fontIcon;
                }
                else
                {
                    icon = ResourcesHelper.GetResourceIcon(child.resourceId);
                }
                TreeViewNode childNode = MakeNode(child.name, icon, _onDoubleClick);
                childNode.Tag = child.resourceId == null ? child.folderPath : child.resourceId;
                m_nodeMap[childNode.Tag] = childNode;
                _tree.AddNode(childNode, _parentNode);

                BuildIncFileTree(child, _tree, childNode, _onDoubleClick);
            }
        }

        /// <summary>
        /// Builds the node visual: an icon and a label in a panel. The children ignore the mouse,
        /// so clicks reach the tree node. Nodes in either tree take the source tree's label layout
        /// id. Faded nodes draw the icon and label at half alpha.
        /// </summary>
        private TreeViewNode MakeNode(string _label, string _iconPath, Action _onDoubleClick, bool _semitrans = false)
        {
            StackPanel folderPanel = new StackPanel(String.Empty, "asset_node_style");
            folderPanel.ResizeMode = eStackPanelResizeMode.Full;
            folderPanel.HandleMouseEvents = false;

            Label label = new Label(_label);
            label.StyleName = "resource_label";
            label.HandleMouseEvents = false;
            label.LayoutID = m_sourceTree.LabelLayoutId;

            Image image = new Image();
            image.StyleName = "resource_selector_icon";
            image.FontImagePath = _iconPath;
            image.MarginTop = new GUIAlignmentInput(2F, eGUIAlignmentMode.PIXEL, false);
            image.HandleMouseEvents = false;

            folderPanel.AddChildGadget(image);
            folderPanel.AddChildGadget(label);

            TreeViewNode node = new TreeViewNode(folderPanel, "treeViewNode", "treeviewnode_panel");
            if (_semitrans)
            {
                label.ContentColour.alphaf = 0.5F;
                image.ContentColour.alphaf = 0.5F;
            }
            
            if (_onDoubleClick != null)
                node.OnMouseLeftDoubleClick.DoEveryTime((_x,_y,_b) => _onDoubleClick());
            return node;
        }
        
        /// <summary>
        /// Adds a node for the resource under the parent and returns whether anything was added at
        /// or below it. A non-folder is added unless the filter excludes it. A folder gets a node
        /// only if some filtered child added one. For example, a folder whose only child is a
        /// folder with no matches builds a node and then destroys it.
        /// </summary>
        private bool AddNodes(TreeView _tree, ResourceBase _resId, Dictionary<ResourceBase, bool> _filterMap, TreeViewNode _parentNode, Action _onDoubleClick)
        {
            bool bAdd = false;

            GMFolder folder = _resId as GMFolder;
            IEnumerable<ResourceBase> children = null;
            if (folder != null)
            {
                children = folder.GetResources(ContainerSorting.AtoZFoldersFirst);
                if (_filterMap != null)
                    children = children.Where(_res => _filterMap.ContainsKey(_res));
            }
            else
            {
                if (_filterMap != null && !_filterMap.ContainsKey(_resId))
                    return false;
                bAdd = true;
            }

            // A null children list means a plain resource, which already passed the filter. An
            // empty list means a folder with nothing to show, so no node is built.
            if (children == null || children.Any())
            {
                string resourceTypeName = _resId.name;
                string resourceIcon = ResourcesHelper.GetResourceIcon(_resId);
                bool valid = true;
                // A folder reached while the map is non-null but missing from it gets valid =
                // false from TryGetValue and is drawn faded.
                _filterMap?.TryGetValue(_resId, out valid);
                TreeViewNode resourceNode = MakeNode(resourceTypeName, resourceIcon, _onDoubleClick, !valid);

                if (children != null)
                {
                    foreach (ResourceBase res in children)
                    {
                        bAdd |= AddNodes(_tree, res, _filterMap, resourceNode, _onDoubleClick);
                    }
                }

                // Children are attached to this node before it joins the tree, and the node is
                // tagged only once it is known to be kept.
                if (bAdd)
                {
                    _tree.AddNode(resourceNode, _parentNode);
                    resourceNode.Tag = _resId;
                    m_nodeMap[resourceNode.Tag] = resourceNode;
                }
                else
                {
                    resourceNode.Destroy();
                }
            }

            return bAdd;
        }
        #endregion
        
        #region Exporting and Importing
        /// <summary>
        /// Expands the selection in place (this is the same set, not a copy). Each non-folder
        /// resource adds its transitively needed resources that have their own directory, except
        /// groups, together with their ancestors up to the project. The loop walks a snapshot, so
        /// resources added here are not expanded again. The result is passed to
        /// SourceProject.MakeExportProject.
        /// </summary>
        public GMProject GetExportProject()
        {
            HashSet<ResourceBase> resources = m_resourcesSet;
            foreach (ResourceBase res in m_resourcesSet.ToList())
            {
                if (!(res is GMFolder))
                {
                    foreach (ResourceBase needed in res.ResourcesTransitivelyNeeded().Where(_res => _res.HasOwnDirectory()))
                    {
                        if (!(needed is GMBaseGroup) && resources.Add(needed))
                        {
                            ResourceBase semi = needed.parent;
                            while (semi != null && !(semi is GMProject))
                            {
                                resources.Add(semi);
                                semi = semi.parent;
                            }
                        }
                    }
                }
            }

            return SourceProject.MakeExportProject(resources);
        }
        #endregion
        
        #region Utilities

        /// <summary>
        /// Reports whether anything is selected. The warning is shown only when a non-empty message
        /// is given and the selection is empty.
        /// </summary>
        public bool ValidateResources(string _noResourcesMsg)
        {
            bool bHasResources = m_resourcesSet.Any();
            if (!String.IsNullOrEmpty(_noResourcesMsg) && !bHasResources)
            {
                ShowMessage(_noResourcesMsg);
            }
            return bHasResources;
        }

        /// <summary>
        /// Removes characters that are invalid in file names, then lists the project directory
        /// synchronously (wait) and appends a counter until no entry matches, ignoring case. For
        /// example, "MyPkg" with "mypkg" and "MyPkg_2" present becomes "MyPkg_2" and then
        /// "MyPkg_3". A failed listing leaves the name unchanged.
        /// </summary>
        private static string GetProjectSaveName(string _projectDir, string _candidateName)
        {
            // Get Names etc.
            string originalProjectName = _candidateName; 
            char[] invalidChars = FileAPIPath.GetInvalidFileNameChars();

            // Give it a once over.
            StringBuilder nameBuilder = new StringBuilder();
            foreach (char c in originalProjectName)
            {
                bool bInvalid = false;
                foreach(char j in invalidChars)
                {
                    if(c == j)
                    {
                        bInvalid = true;
                        break;
                    }
                }
                if (!bInvalid)
                {
                    nameBuilder.Append(c);
                }
            }
            string baseName = nameBuilder.ToString();
            string projectName = baseName.ToString();
            int count = 1;
            FileSystem.GetDirectoryEntries(_projectDir, "*",
                                            System.IO.SearchOption.TopDirectoryOnly,
                                            (_result, _userData) =>
                                            {
                                                string[] folders = _result as string[];
                                                for (int i = 0; i < folders.Length; i += 1)
                                                {
                                                    string folder = FileAPIPath.GetFileName(folders[i]);
                                                    if(folder.Equals(projectName, StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        count += 1;
                                                        projectName = String.Format("{0}_{1}", baseName, count);
                                                        // Restarts the scan from the first entry after each
                                                        // bump, since the new name may match an entry
                                                        // already passed.
                                                        i = -1;
                                                    }
                                                }
                                            },
                                            (_result, _message, _userData) =>
                                            {
                                            },
                                            null).wait();

            return projectName;
        }
        
        /// <summary>
        /// Opens a save dialog in the projects directory, prefilled with a free name. The project
        /// always gets its own folder. For example, choosing ".../Foo.yyp" or ".../Foo" gives
        /// ".../Foo/Foo.yyp". The current project is closed before the callback receives the path.
        /// A failed or cancelled dialog yields null.
        /// </summary>
        public static void SelectNewProject(string _packageName, Action<string> _callback)
        {
            string projDir = MacroExpansion.Expand("${my_projects_directory}");
            string projName = GetProjectSaveName(projDir, _packageName);
            ISaveFileDialog saveDialog = FileSystem.SaveFileDialog();
            saveDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilter_ProjectName"), "*.*"));
            saveDialog.InitialDirectory = projDir;
            saveDialog.FileName = projName;
            saveDialog.ShowDialog((_result, _userData) => 
                                  {
                                      string filepath = _result as string;
                                      // The .yyp extension is recognised case-insensitively. Any
                                      // other name is kept whole, extension and all.
                                      string safeProjName = filepath.ToLower().EndsWith(".yyp")
                                                            ? FileAPIPath.GetFileNameWithoutExtension(filepath)
                                                            : FileAPIPath.GetFileName(filepath);
                                      string safeProjDir = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(filepath), safeProjName);
                                      string filename =  FileAPIPath.Combine(safeProjDir, safeProjName + ".yyp");
                                      IDE.CloseProject(() =>
                                                        {
                                                            _callback(filename);
                                                        }, true);
                                  },
                                  (_result, _message, _userData) =>
                                  {
                                        _callback(null);
                                  });
        }
        
        /// <summary>
        /// Returns true when the OK flow may finish now. Export mode or no open project skips
        /// checking. Same-name resources of the same type become conflicts. A matching name with a
        /// different type sends the incoming resource to the rename list. Emitters are matched
        /// case-insensitively against the library emitters. When conflicts exist, the dialog is
        /// shown and false is returned. Otherwise pending renames are applied at once.
        /// </summary>
        private bool CheckResourceNameConflicts()
        {
            if (!m_bImport)
                return true;

            GMProject proj = ProjectManager.Current;
            if (proj == null)
                return true;

            List<ConflictInfo> conflictResources = new List<ConflictInfo>();
            m_renameResources = new List<ResourceBase>();
            List<GMIncludedFile> incFiles = new List<GMIncludedFile>();
            foreach (ResourceBase it in m_resourcesSet)
            {
                ResourceBase resource = it;
                if (resource != null && !(resource is GMFolder))
                {
                    if (resource is GMIncludedFile incFile)
                    {
                        incFiles.Add(incFile);
                    }
                    else
                    {
                        ResourceBase conflicted = null;
                        if (it is GMPSEmitter psEmitter)
                        {
                            conflicted = proj.LibraryEmitters.Find(_em => resource.name.Equals(_em.name, StringComparison.OrdinalIgnoreCase));
                        }
                        else
                        {
                            conflicted = proj.FindResourceByName(resource.name, resource.GetType());
                        }                   
                        
                        if (conflicted != null)
                        {
                            if(conflicted.GetType() == resource.GetType())
                            {
                                conflictResources.Add(new ConflictInfo(conflicted, it));
                            }
                            else
                            {
                                m_renameResources.Add(it);
                            }
                        }
                    }
                }
            }

            // Included files are matched on reference path plus name, not on type. When two
            // existing files produce the same key, the later one is kept in the map.
            if (incFiles.Any())
            {
                Dictionary<string, GMIncludedFile> incFileMap = new Dictionary<string, GMIncludedFile>();
                foreach (GMIncludedFile iFile in proj.IncludedFiles)
                {
                    string idx = FileIO.ResourceReferencePath(iFile.filePath) + "/" + iFile.name;
                    incFileMap[idx] = iFile;
                }

                foreach (GMIncludedFile cIncFile in incFiles)
                {
                    string idx = FileIO.ResourceReferencePath(cIncFile.filePath) + "/" + cIncFile.name;
                    GMIncludedFile confIncFile = null;
                    if (incFileMap.TryGetValue(idx, out confIncFile))
                    {
                        // Since we can't conflict on type (it's GMIncludedFile for all of these).
                        conflictResources.Add(new ConflictInfo(confIncFile, cIncFile));
                    }
                }
            }
            
            if (conflictResources.Any())
            {
                ShowConflictDialog(conflictResources);
                return false;
            }

            if (m_renameResources.Any())
            {
                ResolveConflicts(null);
            }

            return true;
        }

        /// <summary>
        /// Fills the dialog with one row per conflict, all set to replace at first. The gadget
        /// named button_keep_all sets every row to keep, and button_replace_all sets every row to
        /// replace. Cancel closes only this dialog, leaving the selector open. Import resolves the
        /// rows and reports true, which also closes the selector.
        /// </summary>
        private void ShowConflictDialog(List<ConflictInfo> _conflictResources)
        {
            List<IGadget> layout = m_windowMan.CreateLayout("ImportConflictDialog");
            Window win = layout[0] as Window;
            if (m_msgDialog != null)
                m_msgDialog.Close(eWindowCloseReason.Code);
            m_msgDialog = win;
            Button replaceAllButton = win.FindGadget<Button>("button_keep_all", true);
            Button keepAllButton = win.FindGadget<Button>("button_replace_all", true);
            Button cancelButton = win.FindGadget<Button>("button_cancel", true);
            Button importButton = win.FindGadget<Button>("button_import", true);
            Label conflictLabel = win.FindGadget<Label>("conflict_msg", true);

            StackPanel stack = win.FindGadget<StackPanel>("res_stack", true);
            foreach (ConflictInfo ci in _conflictResources)
            {
                ConflictItem ciGadget = new ConflictItem(ci.existingResId, ci.importResId);
                stack.AddChildGadget(ciGadget);
            }

            Action<bool> keepReplaceAll = _bKeep =>
            {
                foreach (GUIBase g in stack.StackedGadgets)
                {
                    if (g is ConflictItem item)
                    {
                        item.SetKeepReplace(_bKeep);
                    }
                }
            };
            
            replaceAllButton.OnButtonClick.DoEveryTime(() => keepReplaceAll(true));
            keepAllButton.OnButtonClick.DoEveryTime(() => keepReplaceAll(false));
            keepReplaceAll(false);

            cancelButton.OnButtonClick.DoEveryTime(() => win.Close(eWindowCloseReason.Code));
            importButton.OnButtonClick.DoEveryTime(() =>
                {
                    var conflictItems = stack.StackedGadgets.Select(_g => _g as ConflictItem).Where(_item => _item != null).ToList();
                    ResolveConflicts(conflictItems);
                    ReturnResult(true);
                });

            m_windowMan.AddWindow(win);
            m_windowMan.SetFocus(win, true, false);
            // Forgets the tracked dialog only if it is still this one, so a newer dialog opened in
            // its place stays tracked.
            win.OnDestroyed.DoEveryTime(_g =>
                                        {
                                            if (_g == m_msgDialog)
                                                m_msgDialog = null;
                                        });
        }
        
        // Pass in null to rename all...
        private void ResolveConflicts(List<ConflictItem> _conflictItems)
        {
            // Rows marked keep drop the incoming resource from the selection. Rows marked replace
            // move every reference to the existing resource over to the incoming one, except
            // references hosted in the existing resource's own file. Each replaced room also hands
            // over its room-order node. The existing resource is then removed from the project and
            // the incoming one recorded. Renames run afterwards, with or without rows.
            if (_conflictItems != null)
            {
                List<ConflictItem> replacements = new List<ConflictItem>();
                ReplacementResources = new List<ResourceBase>();
                
                foreach (ConflictItem item in _conflictItems)
                {
                    if (item.KeepExisting)
                    {
                        m_resourcesSet.Remove(item.importResId);
                    }
                    else
                    {
                        replacements.Add(item);
                    }
                }

                // Raised only for the duration of the replacements and lowered afterwards.
                ProjectInfo.Importing = true;
                foreach (ConflictItem replaceItem in replacements)
                {
                    // Swap refs
                    foreach (ResourceBase refTo in replaceItem.existingResId.references.ToList()) // ToList so that we can mutate the collection during iteration.
                    {
                        if (refTo != null && refTo.GetHostedFilePath() != replaceItem.existingResId.GetHostedFilePath())
                        {
                            refTo.ChangeReferences(replaceItem.existingResId, replaceItem.importResId);
                        }
                    }
                    
                    // Rooms order node management :O.
                    GMRoom existingRoom = replaceItem.existingResId as GMRoom;
                    if (existingRoom != null)
                    {
                        if(replaceItem.importResId is GMRoom)
                        {
                            GMRoomOrderNode node = existingRoom.FindRoomOrderNode();
                            if (node != null)
                            {
                                node.roomId = replaceItem.importResId as GMRoom;
                            }
                        }
                    }

                    replaceItem.existingResId.RemoveResourceFromProject();
                    ReplacementResources.Add(replaceItem.importResId);
                }
                ProjectInfo.Importing = false;
            }

            if (m_renameResources != null)
            {
                foreach (ResourceBase resource in m_renameResources)
                {
                    RenameResource(resource);
                }
                m_renameResources = null;
            }
        }

        /// <summary>
        /// Renames the incoming resource, not the existing one, by appending 1, 2, and so on until
        /// no resource of any type has the name. For example, if "spr_player1" is taken it becomes
        /// "spr_player2". A suffix is always added.
        /// </summary>
        private void RenameResource(ResourceBase _resId)
        {
            ResourceBase res = _resId;
            if(res == null)
                return;
            
            int suffix = 1;
            bool okay = false;
            string newName;
            do
            {
                newName = res.name + suffix;
                if (ProjectManager.Current.FindResourceByName(newName) == null)
                {
                    okay = true;
                }
                suffix += 1;   
            }
            while (!okay);

            res.name = newName;
        }
        #endregion

        /// <summary>
        /// Adds one node's resource to the selection without rebuilding the trees or updating the
        /// buttons.
        /// </summary>
        private void AddNodeResource(TreeViewNode _node)
        {
            if (_node.Tag is ResourceBase res && !m_resourcesSet.Contains(res))
            {
                m_resourcesSet.Add(res);
            }
        }
    }
}

/*
 * Builds and shows a checkable tree of project resources, where each row can be marked included or
 * visible for a prefab. BuildNodes turns a project into root TreeNodes and assigns them to
 * SourceList. Included files are grouped into folder nodes by path, then come selectable resources
 * and non-empty folders, non-default audio and texture groups, and the UI layers of the first room
 * UI. Each row is a NodeGadget whose checkboxes apply to the whole selection through
 * SetNodesIncluded or SetNodesVisible. Those calls then recompute folder flags from their
 * descendants and ask the module to recalculate dependencies. GetAssetNodeMap caches a
 * resource-to-node lookup that BuildNodes clears.
 */
using SolbeTec.GUI;
using static SolbeTec.IDE;
using SolbeTec.Resources;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Core.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Plugins.PrefabBuilder
{
	/// <summary>
	/// A folder node has IsFolder set and carries either a GMFolder Resource or only a Name or
	/// LocalisationName. ParentNode is set only by AddChildNode.
	/// </summary>
	class TreeNode
	{
		public ResourceBase Resource { get; set; } = null;
		public bool         IsFolder { get; set; } = false;
		public List<TreeNode> Children { get; set; } = null;
		public TreeNode ParentNode { get; private set; }
		/// <summary>
		/// Returns the first that is set: the localised string for LocalisationName, then Name,
		/// then the resource's name, else "&lt;no name&gt;". The included-files root uses the
		/// localisation key, and path folders use Name.
		/// </summary>
		public string DisplayName
		{
            get
            {
				if (!string.IsNullOrEmpty(this.LocalisationName))
					return Language.GetString(this.LocalisationName);
				if (!string.IsNullOrEmpty(Name))
					return Name;
				if (Resource != null)
					return Resource.name;
				return "<no name>";
			}
		}

        /// <summary>
        /// Depth-first pre-order: each child is yielded before its own descendants, and the
        /// starting node itself is never yielded.
        /// </summary>
        private static IEnumerable<TreeNode> GetChildren(TreeNode _node)
        {
            if (_node.Children == null)
                yield break;
            foreach (var child in _node.Children)
            {
                yield return child;
                foreach (var g in GetChildren(child))
                    yield return g;
            }
        }
		public IEnumerable<TreeNode> GetChildren()
		{
			return GetChildren(this);
		}
		public string LocalisationName { get; set; } = null;
		public string Name             { get; set; } = null;

		/// <summary>
		/// Children is created on the first add, so leaf nodes keep a null Children list and every
		/// walker here checks for null.
		/// </summary>
		public void AddChildNode(TreeNode node)
		{
			if (Children == null)
				Children = new List<TreeNode>();
            Children.Add(node);
            node.ParentNode = this;
        }

		/// <summary>
		/// For folder nodes these flags are overwritten by UpdateFolderStates, so only non-folder
		/// values are real state.
		/// </summary>
		public bool Included { get; set; } = false;
		public bool Visible  { get; set; } = false;
	}

	class BuilderTree : DataTree<TreeNode>
	{
		public delegate void NodeVisitorFunc(TreeNode _node);

		List<TreeNode> m_rootNodes;

		public TreeNode IncludedFilesNode { get; private set; }

		public PrefabBuilderModule Module { get; private set; }

		public BuilderTree(PrefabBuilderModule _module)
		{
			this.Module = _module;

			// The row gadget is created without a node; the node is bound in UpdateNodeGadget
			// through NodeGadget.Update.
			CreateNodeGadget = ( TreeNode _node ) => { return new NodeGadget( this ); };
			UpdateNodeGadget = ( GUIBase _g, TreeNode _node) => {((NodeGadget)_g).Update(_node);};
            GetNodeChildren  = ( TreeNode _node) => { return _node.Children; };

            // Multi-select lets one checkbox click apply to every selected row.
            MultiSelect = true;

		}

		/// <summary>
		/// A null map means not built yet; BuildNodes resets it so it is rebuilt against the new
		/// nodes.
		/// </summary>
		Dictionary<ResourceBase, TreeNode> mAssetNodeMap = null;

		/// <summary>
		/// Builds the map on first call by walking all roots, mapping each non-folder node's
		/// resource to its node; a resource seen twice keeps the last node visited. Needs
		/// BuildNodes to have run first, because VisitNodes reads m_rootNodes.
		/// </summary>
		public Dictionary<ResourceBase, TreeNode> GetAssetNodeMap()
		{
			if (mAssetNodeMap == null)
			{
				mAssetNodeMap = new Dictionary<ResourceBase, TreeNode>();
                VisitNodes((TreeNode _node) =>
                {
                    if (_node.Resource != null && !_node.IsFolder )
                    {
						mAssetNodeMap[_node.Resource] = _node;
                    }
				});
			}
			return mAssetNodeMap;
		}

		public void BuildNodes(GMProject _project)
		{
			mAssetNodeMap = null;
			m_rootNodes = new List<TreeNode>();

			// Keyed by the accumulated path, such as "a" or "a/b", and shared by all included
			// files, so files in the same directory share one folder node.
			Dictionary<string, TreeNode> folderMap = new Dictionary<string, TreeNode>();

			// included files
			if (_project.IncludedFiles.Any())
			{
				TreeNode inclNode = new TreeNode { LocalisationName = "ResourceTree_IncludedFiles", IsFolder = true };
				IncludedFilesNode = inclNode;

				m_rootNodes.Add(inclNode);
				foreach (GMIncludedFile f in _project.IncludedFiles)
				{
					TreeNode par = inclNode;
					// The first path segment is skipped. Every later segment, including the last,
					// gets a folder node. For segments [s0, "a", "b"] the keys are "a" and "a/b",
					// and the file node goes under the node for "a/b".
					string[] splitPath = FileIO.ResourceReferencePath(f.filePath).Split('/');
					string accum = string.Empty;
					for (int i = 1; i < splitPath.Length; ++i)
					{
						accum += splitPath[i];
						if (!folderMap.TryGetValue(accum, out TreeNode node))
						{
							node = new TreeNode { Name = splitPath[i], IsFolder = true };
							folderMap[accum] = node;
							par.AddChildNode(node);
						}
						par = node;
						// The slash is appended after the lookup, so keys never end with "/".
						accum += "/";
					}
					var fileNode = new TreeNode { Resource = f };
					par.AddChildNode(fileNode);
				}

				// Sorts only the included-files subtree, putting folders first (false orders
				// before true) and then ordering by display name. Each folder here got a child
				// when it was created, so Children is never null at this point.
				VisitNodes(inclNode, (TreeNode _node) =>
				{
					if (_node.IsFolder)
					{
						var newChildren = _node.Children
							.OrderBy((TreeNode _child) => { return !_child.IsFolder; })
							.ThenBy((TreeNode _child) => { return _child.DisplayName; })
							.ToList();
						_node.Children = newChildren;
					}
				});
			}
            // filtered resources
            foreach (ResourceBase item in _project.GetResources(ContainerSorting.AtoZFoldersFirst, editableHiddenContainersOnly: false))
				addResourceNode(item, null);
			
			// audio groups
			foreach( var audioGroup in _project.AudioGroups.Where((GMAudioGroup _ag) => { return _ag.name != GMAudioGroup.DefaultGroupName; } ))
            {
				TreeNode agNode = new TreeNode { Resource = audioGroup };
				m_rootNodes.Add(agNode);
			}
			
			// texture groups
			foreach( var textureGroup in _project.TextureGroups.Where((GMTextureGroup _ag) => { return _ag.name != GMTextureGroup.DefaultGroupName; } ) )
            {
				TreeNode tgNode = new TreeNode { Resource = textureGroup };
				m_rootNodes.Add(tgNode);
			}

			// Passed to the folder query so it can list each folder's children in the same sort
			// order.
			List<ResourceBase> getFolderChildren(GMFolder folder)
			{
				return folder.GetResources( ContainerSorting.AtoZFoldersFirst, editableHiddenContainersOnly: false).ToList();
			}

			// room uis
			GMRoomUI roomUi;
			// Only the first room UI is used; each of its UI layers becomes its own root, ordered
			// by name.
			roomUi = _project.GetResourcesByType<GMRoomUI>()?.FirstOrDefault() as GMRoomUI;
			if( roomUi != null)
            {
				var uiLayers = roomUi.GetUILayers().OrderBy((GMRUILayer _uiLayer) => { return _uiLayer.name; } ).ToList();

				foreach( var layer in uiLayers )
                {
					TreeNode layerNode = new TreeNode { Resource = layer };
					m_rootNodes.Add(layerNode);

                }
            }

			// Assigned after every root has been added, so the tree sees the complete list.
			SourceList = m_rootNodes;

			// Recursive: it filters a resource, attaches its node to the parent or to the roots,
			// then recurses into a folder's children.
			void addResourceNode(ResourceBase _res, TreeNode _parent)
			{
                if (_res is GMIncludedFile) return;
                if (_res is GMBaseGroup)    return;
                if (_res is GMPSEmitter)	return; // handled as part of GMPS
				// A non-folder gets a node only if it implements IAmPrefabbable with
				// isPrefabSelectable true.
				if (!(_res is GMFolder) && !(_res is IAmPrefabbable pb && pb.isPrefabSelectable))
					return;

                List<ResourceBase> children = null;
				if( _res is GMFolder folder )
                {
                    // A folder is checked for children before its node exists, so an empty folder
                    // never reaches the tree.
                    children = folder.GetChildrenIfLeadsToResourceThatMatchesPredicate((ResourceBase go) => { return true; }, getFolderChildren);
                    // dont add if no children
                    if (!children.Any())
                        return;
                }

                TreeNode node = new TreeNode { Resource = _res, IsFolder = _res is GMFolder };

				if( _parent == null )
					m_rootNodes.Add(node);
                else
					_parent.AddChildNode(node);

				// Recursion happens after the node is attached, so every child node already has a
				// parent to attach to.
				if( children != null)
				{
					foreach (var child in children)
                        addResourceNode(child, node);
				}
			}
		}
		/// <summary>
		/// Pre-order, visiting the node first and then its subtrees; a null node is ignored.
		/// </summary>
		public static void VisitNodes(TreeNode _node, NodeVisitorFunc _func)
		{
			if (_node == null)
				return;
            _func(_node);
            if (_node.Children != null)
            {
                foreach (var child in _node.Children)
                    VisitNodes(child, _func);
            }
        }
        public void VisitNodes(NodeVisitorFunc _func)
		{
            foreach (var node in m_rootNodes)
                VisitNodes(node, _func);
        }
        /// <summary>
        /// Walks the ancestors from the parent up to the root, excluding the node itself; a null
        /// node does nothing.
        /// </summary>
        private static void VisitParents(TreeNode _node, NodeVisitorFunc _func)
		{
            for (TreeNode n = _node?.ParentNode; n != null; n = n.ParentNode)
                _func(n);
        }
		/// <summary>
		/// Pre-order search that stops at the first node matching the predicate.
		/// </summary>
		private static bool Find(TreeNode _node, Func<TreeNode, bool> _predicate)
		{
			if (_node == null)
				return false;
			if (_predicate(_node))
				return true;
            if( _node.Children != null)
            {
                foreach (var child in _node.Children)
                    if (Find(child, _predicate))
                        return true;
            }

			return false;
        }

		private class NodeGadget : Grid
		{
			BuilderTree mOwner;
			Label mLabel;
            TreeNode mNode;
			CachedResourceImage mImage;
            CheckBox mIncludeCheck;
            CheckBox mVisibleCheck;

            public NodeGadget(BuilderTree _owner)
			{
				// Four columns: a 24-pixel icon, the name taking the remaining width, and two
				// 50-pixel checkbox columns. These match the column indices 0 to 3 used by
				// AddChildGadget below.
				GridColumnLayout = new GridLayout[] { new GridLayout(24, eGridLayoutMode.Pixels), new GridLayout(1, eGridLayoutMode.Star), new GridLayout(50, eGridLayoutMode.Pixels), new GridLayout(50, eGridLayoutMode.Pixels) };
				this.mOwner = _owner;

				HandleMouseEvents = false;
				mImage = new CachedResourceImage();
				mImage.Width = GUIMeasurement.DpiPixels(20);
				mImage.Height = GUIMeasurement.DpiPixels(20);
				mImage.VectorIconSize = GUIMeasurement.DpiPixels(17);
				// The getter receives this gadget, because Update sets DataSourceObj to this, and
				// it reads the bound node from it.
				mImage.IconPathGetter = GetItemIconPath;
				mImage.ImageFlags = Graphics.Scene.eImageStretchAndAlignment.Middle;
				mImage.Filter = global::Core.CoreOS.Graphics.RendererTextureFlags.Linear | global::Core.CoreOS.Graphics.RendererTextureFlags.LinearMiniMag | global::Core.CoreOS.Graphics.RendererTextureFlags.NoAlias;
				AddChildGadget(mImage, 0, 0, 1, 1);

				mLabel = new Label();
				mLabel.Left = GUIMeasurement.DpiPixels(4);
                
                AddChildGadget(mLabel, 0, 1, 1, 1);

				mIncludeCheck = new CheckBox() { SemiTickStyleAppend = "_pb_semi_tick" };
				AddChildGadget( mIncludeCheck, 0, 2, 1, 1);
                mVisibleCheck = new CheckBox() { SemiTickStyleAppend = "_pb_semi_tick" };
				AddChildGadget( mVisibleCheck, 0, 3, 1, 1);

                // If the clicked row is not selected, the selection is replaced by that row alone.
                // This keeps a click from changing other, unrelated selected rows.
                mIncludeCheck.OnUpdated.DoEveryTime((bool _checked) =>
                {
                    var nodes = mOwner.SelectedItems;
                    if(!nodes.Contains(this.mNode))
                    {
                        mOwner.SelectSingleNodeOnly(this.mNode);
						nodes = mOwner.SelectedItems;
                    }
                    if (this.mIncludeCheck.Inactive && !_checked)
                        _checked = true; // if this is a disabled dependency and the user is trying to uncheck, that is not allowed
                    mOwner.SetNodesIncluded(nodes, _checked);
                });
                mVisibleCheck.OnUpdated.DoEveryTime((bool _checked) =>
				{
                    var nodes = mOwner.SelectedItems;
                    if (!nodes.Contains(this.mNode))
                    {
                        mOwner.SelectSingleNodeOnly(this.mNode);
                        nodes = mOwner.SelectedItems;
                    }
					mOwner.SetNodesVisible(nodes, _checked);
                });
            }

			/// <summary>
			/// Returns an empty path when there is no gadget or the node is neither a folder nor
			/// has a resource. It also sets the image style: a font icon colour or a bitmap icon
			/// colour, depending on whether the path parses as a font icon.
			/// </summary>
			static private string GetItemIconPath(object _item)
			{
				string iconPath = string.Empty;
				NodeGadget item = _item as NodeGadget;
				if (item != null)
				{
					TreeNode treeNode = item.mNode;
					if (treeNode.IsFolder)
					{
						iconPath = global::Graphics.IconTTF.ToString("asset_type_icon_font", "AT_icon_default_folder");
						item.mImage.StyleName = "font_icon_colour";
					}
					else if (treeNode.Resource != null)
					{
						iconPath = ResourcesHelper.GetResourceIcon(treeNode.Resource);
						item.mImage.StyleName = global::Graphics.IconTTF.TryParse(iconPath) != null ? "font_icon_colour" : "bitmap_icon_colour";
					}

				}
				return iconPath;
			}

			/// <summary>
			/// Rebinds this row to a node, refreshing the caption, the icon source and both
			/// checkboxes.
			/// </summary>
			public void Update( TreeNode _node )
			{
				mNode = _node;
				mLabel.Caption = _node.DisplayName;
				mImage.DataSourceObj = this;
                mVisibleCheck.SetChecked(mNode.Visible);

				if (mNode.Included)
				{
					mIncludeCheck.Inactive = false;
                    mIncludeCheck.SetChecked(true);
                }
				else
				{
					// A node that is not included shows ticked and inactive only when it is a
					// non-folder resource that the module reports as a dependency. Folders never
					// show as dependencies.
					bool depEnabled = !mNode.IsFolder && _node.Resource != null ? mOwner.Module.IsDependency(_node.Resource) : false;
                    mIncludeCheck.SetChecked(depEnabled);
					mIncludeCheck.Inactive = depEnabled;
                }
			}
		}

        /// <summary>
        /// Selecting a folder cascades to every descendant. Excluding a node also hides it. Folder
        /// flags written here are then recomputed from their leaves before dependencies are
        /// recalculated.
        /// </summary>
        internal void SetNodesIncluded(IEnumerable<TreeNode> _nodes, bool _setIncluded)
        {
            foreach (var n in _nodes)
            {
                if (n.IsFolder)
                {
                    VisitNodes(n, (TreeNode _n) =>
                    {
                        _n.Included = _setIncluded;
                        if (!_setIncluded)
                            _n.Visible = false;
                    });
                }
                else
                {
                    n.Included = _setIncluded;
                    if (!_setIncluded)
                        n.Visible = false;
                }
            }
            UpdateFolderStates();
            Module.RecalculateDeps();
        }

		/// <summary>
		/// Mirrors SetNodesIncluded: showing a node also includes it, while hiding leaves its
		/// Included flag unchanged.
		/// </summary>
		internal void SetNodesVisible(IEnumerable<TreeNode> _nodes, bool _setVisible)
		{
			foreach (var n in _nodes)
			{
				if (n.IsFolder)
				{
					VisitNodes(n, (TreeNode _n) => 
					{
						_n.Visible = _setVisible;
						if (_setVisible)
							_n.Included = true;
					});
				}
				else
				{
                    n.Visible = _setVisible;
                    if (_setVisible)
                        n.Included = true;
                }
			}
			UpdateFolderStates();
			Module.RecalculateDeps();
		}

		public void UpdateFolderStates()
		{
			foreach (var ch in m_rootNodes)
				UpdateFolderStates(ch);
        }

        /// <summary>
        /// Post-order, and a folder's own flags are ignored. For example, a folder holding leaves
        /// (Included, not Visible) and (neither) ends up Included and not Visible. A folder with no
        /// leaf descendants always ends up false for both flags.
        /// </summary>
        private (bool anyIncluded, bool anyVisible) UpdateFolderStates(TreeNode _node)
		{
            bool anyIncluded = _node.Included && !_node.IsFolder;
            bool anyVisible  = _node.Visible && !_node.IsFolder;
			if( _node.Children != null)
			{
				foreach( var child in _node.Children)
				{
                    var childStates = UpdateFolderStates(child);
                    anyIncluded |= childStates.anyIncluded;
                    anyVisible  |= childStates.anyVisible;
				}
			}
			if( _node.IsFolder )
			{
                _node.Included = anyIncluded;
                _node. Visible = anyVisible;
			}

			return (anyIncluded, anyVisible);
		}
    }
}

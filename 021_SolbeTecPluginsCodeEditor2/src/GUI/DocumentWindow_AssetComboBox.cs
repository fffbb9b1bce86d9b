/*
 * Shows the workspace's current resource as the only item of a combo box and lets the user pick or
 * create another text-providing asset through a resource explorer. The constructor builds an add
 * button and a backplate, subscribes to the workspace's resource-changed event and seeds the list.
 * Each resource change moves the "name" watch from the old resource to the new one and rebuilds
 * the item. The dropdown, the add button and CreateTreeView all take their settings from
 * CreateAssetExplorer, and their callbacks write the chosen resource back to workspace.Resource.
 * Debugger tabs block both picking and creating, and Destroy undoes the workspace and resource
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Explorer;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    public sealed class DocumentWindow_AssetComboBox : ComboBox
    {
        public FlowGadget AddFlowGadget { get; }

        /// <summary>
        /// Reports the state of the asset explorer, not a built-in list box: true only while an
        /// explorer exists and is neither closed, destroyed nor disabled.
        /// </summary>
        public override bool ListVisible =>
            assetExplorer != null && !assetExplorer.Closed && !assetExplorer.Destroyed &&
            !assetExplorer.RequestDisabled;

        private AssetExplorer assetExplorer;

        /// <summary>
        /// Static cache shared by every instance, holding the asset types that pass the
        /// "IProvideText" check; CreateAssetExplorer uses it as the allowed types.
        /// </summary>
        private static Type[] types;
        private readonly DocumentWorkspace workspace;

        private readonly GUIBase backplateGadget;

        public DocumentWindow_AssetComboBox(DocumentWorkspace workspace)
        {
            this.workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));

            // Filter for text editor assets
            if (types == null)
            {
                // Runs only while the cache is null, so later instances reuse the array built by
                // the first constructor.
                types = SerialiseInfo
                        .MetaData()
                        .Select(x => x.type)
                        .Where(x => x.Implements("IProvideText"))
                        .ToArray()
                    ;
            }

            StyleName = "texteditor2_combobox_panel";
            DropDownSelectorStyle = "texteditor2_dropdown_selector";
            Width = GUIMeasurement.Percentage(100f);
            Height = GUIMeasurement.DpiPixels(22);

            // This is the colour of the TextEditor in light mode and needed to cover the right side of the panel
            // To support constitent colour under text
            this.MarginRight = GUIMeasurement.DpiPixels(10f);
            // Does not handle mouse events, so clicks pass through it; it takes the combo box's
            // own ContentColour.
            backplateGadget = new GUIBase("backplate")
            {
                Width = GUIMeasurement.DpiPixels(20),
                Height = GUIMeasurement.Percentage(100f),
                ContentColour = ContentColour,
                Top = GUIMeasurement.ZeroDpiPixels,
                HandleMouseEvents = false,
            };

            // Renders its content on every render pass.
            backplateGadget.OnRender.DoEveryTime(backplateGadget.RenderContent);


            AddFlowGadget = new FlowGadget("dropDownAddButton")
            {
                StyleName = "disable_mouse_on_deactivate",
            };
            AddFlowGadget.StyleName = "dropdown_add_button";
            // Lines the backplate's right edge up with the add button's right edge.
            backplateGadget.Right = this.AddFlowGadget.Right;
            var addIcon = new Image
            {
                StyleName = "dropdown_add_button_icon",
                HandleMouseEvents = false,
            };

            AddFlowGadget.AddChildGadget(addIcon);

            // A mouse press opens the create-asset flow, while flow input accept toggles the
            // dropdown instead.
            AddFlowGadget.OnMouseDown.DoEveryTime((x, y, buttons) => ShowCreateAsset());
            AddFlowGadget.OnFlowInputAccept.DoEveryTime(this.ToggleListBoxVisibility);

            // Enter creates an asset only while the dropdown is closed and the combo box is
            // active; the handler returns false in every case.
            AddFlowGadget.OnKeyDown.DoEveryTime((Key _key, Scancode _scanCode, KeyModifiers _modifiers, bool _repeat) =>
            {
                if (_key == Key.Enter && !ListVisible && !Deactivated)
                {
                    ShowCreateAsset();
                }

                return false;
            });

            // Removed again in Destroy; without that, the workspace would keep calling into a
            // destroyed gadget.
            workspace.OnResourceChanged.DoEveryTime(DocumentWindow_OnResourceChanged);
            AddGadget(backplateGadget);
            AddGadget(AddFlowGadget);

            // Passing null as the old resource fills the item list and starts the name watch
            // without stopping any earlier watch.
            DocumentWindow_OnResourceChanged(workspace.Resource, null);
            // Debugger tabs get disabled add and dropdown icons; ToggleListBoxVisibility and
            // ShowCreateAsset check the same tag.
            if (workspace.WorkspaceTab.Tag == DocumentWorkspace.DebuggerTag)
            {
                AddFlowGadget.RequestDisabled = true;
                DropDownSelectorIcon.RequestDisabled = true;
            }
        }

        public override void Destroy()
        {
            workspace.OnResourceChanged.Remove(DocumentWindow_OnResourceChanged);
            workspace.Resource?.StopWatchingForChange(Resource_OnNameChanged, "name");
            base.Destroy();
        }

        private void Resource_OnNameChanged(object sender, string property)
        {
            UpdateItems();
        }

        /// <summary>
        /// Stops watching the old resource before rebuilding and starts watching the new one
        /// afterwards, so only the current resource's renames trigger UpdateItems.
        /// </summary>
        private void DocumentWindow_OnResourceChanged(ResourceBase newResource, ResourceBase oldResource)
        {
            oldResource?.StopWatchingForChange(Resource_OnNameChanged, "name");
            UpdateItems();
            newResource?.StartWatchingForChange(Resource_OnNameChanged, "name");
        }

        protected override void ToggleListBoxVisibility()
        {
            if (workspace.WorkspaceTab.Tag == DocumentWorkspace.DebuggerTag)
            {
                return;
            }

            // Opens a new explorer when none is showing and the box is active; otherwise any open
            // explorer is closed and dropped, so ListVisible turns false.
            if (!ListVisible && !Deactivated)
            {
                // Taken before the explorer opens, so the explorer can be placed at the
                // bottom-left corner of the combo box and drop down below it.
                var rect = Layout.AbsoluteContentRect;
                var p = CreateAssetExplorer(this);
                assetExplorer = ResourcesHelper.ShowResourceAssetExplorer(p, AssetExplorer_OnSelection);


                assetExplorer.SetPosition(new point(rect.left, rect.bottom));
                SelectionListBox.SearchString = string.Empty;
            }
            else
            {
                assetExplorer?.Close();
                assetExplorer = null;
            }

            DirtyLayout();
        }

        /// <summary>
        /// Clears every item and adds back only the current resource, so the list never holds more
        /// than one entry; with no resource it stays empty and the display gadget is not reset.
        /// </summary>
        public void UpdateItems()
        {
            RemoveAllItems(true);
            if (workspace.Resource != null)
            {
                GUIBase gadget = AddResourceItem(workspace.Resource);
                SetDisplayGadget(gadget);
                DirtyLayout();
                RequireRender = true;
            }
        }


        /// <summary>
        /// Prefers the resource's IDE adapter icon; without an adapter it uses the asset data
        /// registered for GMObject, taking fontIcon over iconPath, and leaves the icon null if
        /// neither exists.
        /// </summary>
        private GUIBase AddResourceItem(ResourceBase resource)
        {
            string iconPath = null;
            var ide = resource.adapter<IDEResourceAdapter>();
            if (ide != null)
            {
                iconPath = ide.iconPath;
            }
            else
            {
                var data = IDEAssetData.GetData<GMObject>();
                if (data != null)
                {
                    iconPath = data.fontIcon ?? data.iconPath;
                }
            }

            // Tag keeps a reference to the resource the item stands for.
            var icon = new IconLabel
            {
                Height = GUIMeasurement.DpiPixels(22),
                Width = GUIMeasurement.Percentage(100),
                Caption = resource.name,
                FontImagePath = iconPath,
                Tag = resource,
            };

            AddItem(icon);
            return icon;
        }

        /// <summary>
        /// Adds the new resource as an item first, then makes it the workspace resource.
        /// </summary>
        private void AssetExplorer_OnNewResource(ResourceBase resource)
        {
            AddResourceItem(resource);
            workspace.Resource = resource;
        }

        /// <summary>
        /// A null selection leaves the workspace resource unchanged.
        /// </summary>
        private void AssetExplorer_OnSelection(ResourceBase resource)
        {
            if (resource == null)
            {
                return;
            }

            workspace.Resource = resource;
        }

        public void ToggleDropdown()
        {
            ToggleListBoxVisibility();
        }

        public void ShowCreateAsset()
        {
            if (workspace.WorkspaceTab.Tag == DocumentWorkspace.DebuggerTag)
            {
                return;
            }

            // Uses the add button as the focus parent once it has been moved under another parent,
            // and the combo box itself otherwise.
            var fp =
                AddFlowGadget.parent != this
                    ? AddFlowGadget
                    : (GUIBase)this;

            var p = CreateAssetExplorer(fp);
            ResourcesHelper.InvokeCreateNewAsset(p, p.FocusParent,
                newRes => UpdateItems()); // the new resource is added through the AddNewResourceCallback
        }

        /// <summary>
        /// Builds a two-row grid: a fixed 24-pixel search bar on top and an asset tree filling the
        /// rest, which is filtered by the search text.
        /// </summary>
        public GUIBase CreateTreeView()
        {
            var grid = new Grid();
            grid.GridRowLayout = new GridLayout[]
            {
                new GridLayout(24f, eGridLayoutMode.Pixels),
                new GridLayout(1f, eGridLayoutMode.Star),
            };
            var treeView = new AssetExpTree();
            treeView.StyleName = "combobox_dropdown_listbox";
            treeView.ContentColour = Colour.White;

            var searchBar = new SearchBar()
            {
                FilterStyle = true
            };

            grid.AddGadget(searchBar, 0, 0, 1, 1);
            grid.AddChildGadget(treeView, 1, 0);

            searchBar.OnSearchTextUpdated.DoEveryTime(_text => { treeView.SearchFilterText = _text; });

            var p = CreateAssetExplorer(this);
            treeView.BuildNodes(p);

            // Project name changes and resource additions or removals rebuild the tree; the
            // handlers are unhooked when the tree is destroyed, using whatever ProjectInfo.Current
            // is at that moment.
            if (ProjectInfo.Current != null)
            {
                ProjectInfo.Current.StartWatchingForChange(OnProjectNameChanged, "name");
#pragma warning disable YYK014
                ProjectInfo.Current.OnResourceAdded += OnResourceAdded;
                ProjectInfo.Current.OnResourceRemoved += OnResourceRemoved;
            }

            treeView.OnDestroyed.DoEveryTime((targetTreeView) =>
            {
                if (ProjectInfo.Current == null)
                {
                    return;
                }

                ProjectInfo.Current.StopWatchingForChange(OnProjectNameChanged, "name");
                ProjectInfo.Current.OnResourceRemoved -= OnResourceRemoved;
                ProjectInfo.Current.OnResourceAdded -= OnResourceAdded;
            });


            // Only the first selected node counts; an empty selection or a node without a resource
            // does nothing.
            treeView.OnSelectionChanged.DoEveryTime(_selected =>
            {
                var res = _selected.FirstOrDefault()?.Resource;
                if (res == null)
                {
                    return;
                }

                AssetExplorer_OnSelection(res);
            });


            return grid;


            // The local handlers capture treeView and p and defer the rebuild to the window
            // manager's next pre-process step instead of rebuilding inside the project's event.
            void OnProjectNameChanged(object res, string prop)
            {
                WindowManager.OnPreProcess.DoOnce(x =>
                {
                    treeView.BuildNodes(p);
                    return;
                });
            }

            void OnResourceAdded(ResourceBase res)
            {
                WindowManager.OnPreProcess.DoOnce(x =>
                {
                    treeView.BuildNodes(p);
                    return;
                });
            }

            void OnResourceRemoved(ResourceBase res)
            {
                WindowManager.OnPreProcess.DoOnce(x =>
                {
                    treeView.BuildNodes(p);
                    return;
                });
            }
        }

        /// <summary>
        /// Limits the explorer to the cached text types, with the project's GMRoomUI resources as
        /// allowed instances, or null when there is no project; the None and New entries are off,
        /// and created resources come back through AssetExplorer_OnNewResource.
        /// </summary>
        private ResourceListViewParams CreateAssetExplorer(GUIBase focusParent)
        {
            var p = new ResourceListViewParams(
                ide: null,
                allowedAssetTypes: types,
                allowedAssetInstances: ProjectInfo.Current
                    ?.GetResourcesByType<GMRoomUI>()?.ToArray()
            )
            {
                FocusParent = focusParent,
                AddNone = false,
                AddNew = false,
                AddNewResourceCallback = AssetExplorer_OnNewResource,
                FilterFunction = x =>
                {
                    // keep included files only when a grammar exists for them
                    if (x is GMIncludedFile file)
                    {
                        // An included file that does not provide text falls through and is kept;
                        // one that provides text but has no links, or whose link paths match no
                        // grammar by extension, is dropped.
                        if (file is IProvideText code)
                        {
                            return code.DocumentLinks.Any(
                                y => TextMate.TextMateGrammarManager.GetAllViaFileExtension(y.Path).Any());
                        }
                    }

                    return true;
                },
            };
            return p;
        }
    }
}

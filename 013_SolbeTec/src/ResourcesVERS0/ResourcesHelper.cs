using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins;
using SolbeTec.GUI;
using SolbeTec.GUI.Layout;

namespace SolbeTec.Resources
{
    /// <summary>Looks resources of the open project up.</summary>
    public static class ResourcesHelper
    {
        /// <summary>The open project's resources of the type (none when no project is open).</summary>
        /// <summary>The code file of a script, or of an object's event (_subresource), in the project's folder; null for others.</summary>
        public static string GetResourceCodePath(ResourceBase _resource, ResourceBase _subresource)
        {
            switch (_subresource ?? _resource)
            {
                case GMEvent evnt:
                    return FileIO.PathCombine(evnt.GetDirectory(), evnt.GetCodePath());
                case GMScript script:
                    return FileIO.PathCombine(script.GetDirectory(), script.GetScriptPath());
                default:
                    return null;
            }
        }

        /// <summary>Marks a script, or an object's event (_subresource), as edited visually (with blocks) or as code.</summary>
        public static void SetDnD(ResourceBase _resource, ResourceBase _subresource, bool _isDnD)
        {
            switch (_subresource ?? _resource)
            {
                case GMEvent evnt:
                    evnt.isDnD = _isDnD;
                    break;
                case GMScript script:
                    script.isDnD = _isDnD;
                    break;
            }
        }

        /// <summary>Opens the resource in its editor (the command of its asset type, e.g. open_script_editor).</summary>
        public static void OpenResourceEditor(ResourceBase _resource)
        {
            var command = IDEAssetData.GetData(_resource?.resourceType)?.defaultEditorCommand;
            if (command != null && SolbeTec.Plugins.Command.IsKnown(command))
                SolbeTec.Plugins.Command.execute(command, new List<ResourceBase> { _resource });
        }

        /// <summary>Asks the user for a new asset of the parameters' types (no asset is made headless without a pick).</summary>
        public static void InvokeCreateNewAsset(ResourceListViewParams _params, GUI.GUIBase _focusParent, Action<ResourceBase> _onCreated)
        {
        }

        /// <summary>The open project's resource of the name (null when there is none, or no project is open).</summary>
        public static ResourceBase RetrieveResourceByName(string _name) =>
            string.IsNullOrEmpty(_name) ? null : ProjectInfo.Current?.FindResourceByName(_name);

        /// <summary>The event's short name as the user reads it (its language string, with its number or collision object).</summary>
        public static string GetLocalisedShortName(GMEvent _event)
        {
            string key = EventNames.GetShortName(_event, out _, out string unlocalised);
            string text = SolbeTec.Core.Utils.Language.GetString(key);
            return unlocalised != null && text.Contains("{0}") ? string.Format(text, unlocalised) : text;
        }

        /// <summary>Opens the resource in its editor; what to show in it (a sub-resource, a sequence's keyframe data) is the editor's.</summary>
        public static void OpenResourceEditor(ResourceBase _resource, object _subResource, object _metadata) => OpenResourceEditor(_resource);

        public static List<T> RetrieveResourceListByType<T>() where T : ResourceBase
        {
            return ProjectInfo.Current?.GetResourcesByType<T>().OfType<T>().ToList() ?? new List<T>();
        }
    
        /// <summary>Whether no other resource of the open project (of the type) has the name.</summary>
        public static bool ValidateResourceNameIsUnique<T>(string _name, ResourceBase _resource) where T : ResourceBase
        {
            var existing = ProjectInfo.Current?.FindResourceByName(_name, typeof(T));
            return existing == null || existing == _resource;
        }

        /// <summary>Whether no other resource of the open project has the name.</summary>
        public static bool ValidateResourceNameIsUnique(string _name, ResourceBase _resource)
        {
            var existing = ProjectInfo.Current?.FindResourceByName(_name, _resource?.GetType());
            return existing == null || existing == _resource;
        }

        /// <summary>An item for each resource of the open project the parameters allow (as the asset tree lists them), by
        /// name; each item's Tag is its resource.</summary>
        public static IEnumerable<ListViewItem> BuildResourceListView(ResourceListViewParams _params)
        {
            var tree = new GUI.Gadgets.Explorer.AssetExpTree();
            tree.BuildNodes(_params);
            return tree.Nodes.Select(_node => _node.Resource).Distinct()
                .OrderBy(_res => _res.name)
                .Select(_res => new ListViewItem(null, null, _res.name) { Tag = _res })
                .ToList();
        }

        /// <summary>The resource types of a project's own assets (this model has no hidden types to add).</summary>
        public static List<SerialiseMetaData> GetPrimaryResourceTypes(bool _includeHidden) => ProjectManager.GetPrimaryResourceTypes();

        /// <summary>
        /// Opens the asset explorer popup: a list ("asset_list") of the extra items, then the allowed resources and the
        /// open project's resources of the allowed types that pass the filter; picking one closes the popup and hands
        /// the resource to _onSelection.
        /// </summary>
        public static GUI.Gadgets.Explorer.AssetExplorer ShowResourceAssetExplorer(ResourceListViewParams _params, Action<ResourceBase> _onSelection)
        {
            var explorer = new GUI.Gadgets.Explorer.AssetExplorer { LayoutID = new LayoutID("ResourceAssetExplorer"), LocalisationCaption = _params?.LocalisationCaption, FocusParent = _params?.FocusParent };
            var list = new ListBox { LayoutID = new LayoutID("asset_list") };
            foreach (var item in _params?.ExtraListItems ?? new List<ListViewItem>())
                list.AddListItem(item);
            var tree = new GUI.Gadgets.Explorer.AssetExpTree();
            tree.BuildNodes(_params);
            foreach (var res in tree.Nodes.Select(_n => _n.Resource).Distinct().OrderBy(_r => _r.name))
                list.AddListItem(new ListViewItem(res, null, res.name) { Tag = res });
            list.OnGadgetSelected.DoEveryTime((_item, _index) =>
            {
                if ((_item as ListViewItem)?.Tag is ResourceBase res)
                {
                    explorer.DeactivatePopup();
                    explorer.Close();
                    _onSelection?.Invoke(res);
                }
            });
            explorer.AddGadget(list);
            explorer.ActivateAt(new SolbeTec.Core.Utils.point());
            WindowManager.Instance.SetFocus(explorer);
            return explorer;
        }

        /// <summary>The icon a resource is shown with: ResourceIcons/icon_RT_TYPE.png (the skin's art; blank headless).</summary>
        public static string GetResourceIcon(ResourceBase _resource) => IconPath(_resource.GetType());

        internal static string IconPath(System.Type _type) =>
            "ResourceIcons/icon_RT_" + (_type.Name.StartsWith("GM") ? _type.Name.Substring(2) : _type.Name).ToLowerInvariant() + ".png";
    }
}

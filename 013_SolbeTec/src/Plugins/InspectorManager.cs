using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using CorePlugins.Attributes;

namespace SolbeTec.Inspector
{
    /// <summary>
    /// The inspector windows' shared state (no file declares the class; written from its callers): what the user last
    /// chose to inspect, the inspectors open (each with the resource it shows) and the events they answer. Inspect
    /// makes a selection the one inspected (the open inspectors follow it); OpenInspector shows a resource in an
    /// inspector, opening one (the inspector plugin answers open_inspector) when none shows it.
    /// </summary>
    public static class InspectorManager
    {
        public delegate void InspectorSelected(IList<object> _elements);
        public delegate void InspectorError(string _localisedError, Exception _exception);
        public delegate void InspectorShowGadget(GUIBase _gadget, IProvideIDE _owner);
        public delegate void InspectorUpdate(bool _forceUpdate);
        public delegate void InspectorOpened(IInspectorModule _inspector);
        public delegate void MultiSelectItemRemoved(IInspectorModule _inspector, object _item, IList<object> _selection);

        private static List<object> ms_lastInspection = new List<object>();

        /// <summary>The open inspectors and the resource each shows (null until it shows one).</summary>
        public static Dictionary<IInspectorModule, ResourceBase> OpenInspectors { get; } = new Dictionary<IInspectorModule, ResourceBase>();

        public static WeakEvent<InspectorSelected> OnInspectorSelected { get; } = new WeakEvent<InspectorSelected>();
        public static WeakEvent<InspectorError> OnInspectorError { get; } = new WeakEvent<InspectorError>();
        public static WeakEvent<InspectorShowGadget> OnInspectorShowGadget { get; } = new WeakEvent<InspectorShowGadget>();
        public static WeakEvent<InspectorUpdate> OnInspectorUpdate { get; } = new WeakEvent<InspectorUpdate>();
        public static WeakEvent<InspectorOpened> OnInspectorOpened { get; } = new WeakEvent<InspectorOpened>();
        public static WeakEvent<MultiSelectItemRemoved> OnMultiSelectItemRemoved { get; } = new WeakEvent<MultiSelectItemRemoved>();

        /// <summary>What was last chosen to be inspected.</summary>
        public static IList<object> GetLastInspection() => ms_lastInspection.ToList();

        /// <summary>Makes the elements the ones inspected: the open (unlocked) inspectors show them.</summary>
        public static void Inspect(IList<object> _elements)
        {
            ms_lastInspection = _elements?.Where(CanInspect).ToList() ?? new List<object>();
            OnInspectorSelected.Throw(ms_lastInspection.ToList());
        }

        /// <summary>Whether an inspector can show the element (a resource of a project, or another inspectable).</summary>
        public static bool CanInspect(object _element) => _element is ResourceBase || _element is IInspectable;

        /// <summary>Shows the resource in an inspector: it becomes the one inspected, and an inspector opens for it when none is open.</summary>
        public static void OpenInspector(ResourceBase _resource, bool _focus)
        {
            Inspect(new List<object> { _resource });
            if ((_focus || OpenInspectors.Count == 0) && Command.IsKnown("open_inspector"))
                Command.execute("open_inspector", new List<ResourceBase> { _resource });
        }

        /// <summary>Shows the resource alone in the open inspectors.</summary>
        public static void InspectSingle(ResourceBase _resource) => Inspect(new List<object> { _resource });

        /// <summary>The open inspectors read their targets' values again.</summary>
        public static void UpdateInspector() => OnInspectorUpdate.Throw(false);

        public static void ThrowInspectorOpened(IInspectorModule _inspector) => OnInspectorOpened.Throw(_inspector);

        public static void ThrowMultiSelectItemRemoved(IInspectorModule _inspector, object _item, IList<object> _selection)
        {
            ms_lastInspection = _selection.ToList();
            OnMultiSelectItemRemoved.Throw(_inspector, _item, _selection);
        }
    }

    /// <summary>An inspector window (the inspector plugin's module).</summary>
    public interface IInspectorModule
    {
        GUIBase Window { get; }
        bool Locked { get; set; }
        void InspectSelection(IList<object> _elements);
    }

    /// <summary>Something an inspector shows that is not a resource itself (a part of one).</summary>
    public interface IInspectable
    {
        bool IsValid { get; }
        string Name { get; }
        ResourceBase Resource { get; }
    }

    /// <summary>What an inspector lets the user change of what it shows.</summary>
    public enum InspectableEditKind
    {
        None,
        FreeEdit,
        /// <summary>Only the properties a prefab's user may change (a resource of a prefab library).</summary>
        ExclusivelyPrefabProperties,
    }

    /// <summary>What a resource editor adds to the inspector for its resource type (a preview, extra updates).</summary>
    public interface IInspectorAssetExt
    {
        bool HasPreviewGadget { get; }
        void SetTargets(IInspectorModule _inspector, IList<object> _targets);
        void Update(IInspectorModule _inspector, IList<object> _targets);
    }

    /// <summary>The inspector extensions of the resource types (registered by the editors that have them).</summary>
    public static class InspectorAssetExtManager
    {
        private static readonly Dictionary<Type, IInspectorAssetExt> ms_extensions = new Dictionary<Type, IInspectorAssetExt>();

        public static void Register(Type _type, IInspectorAssetExt _extension) => ms_extensions[_type] = _extension;

        /// <summary>The extension of the type or of the nearest base type that has one; null when none has.</summary>
        public static IInspectorAssetExt GetExtension(Type _type)
        {
            for (var type = _type; type != null; type = type.BaseType)
                if (ms_extensions.TryGetValue(type, out var extension))
                    return extension;
            return null;
        }
    }
}

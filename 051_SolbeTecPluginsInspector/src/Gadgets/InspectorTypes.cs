using System.Collections.Generic;
using SolbeTec.Inspector;

namespace SolbeTec.GUI.Gadgets.Inspector
{
    // The inspector window's kinds and interfaces (no file declares them; written from the inspector module, their caller).

    /// <summary>How the inspector shows what is inspected: one element, several, or one of several picked in the list.</summary>
    public enum eInspectorSelectionType
    {
        Standard,
        Multi,
        MultiChild,
    }

    /// <summary>The order the list of several inspected elements shows them in.</summary>
    public enum eMultiSortMode
    {
        InspectionOrder,
        Name,
        Type,
    }

    /// <summary>A category of the inspector's rows that the user expands and collapses.</summary>
    public interface ICollapsiblePanel
    {
        bool PanelDeactivated { get; set; }
        bool IsExpanded { get; set; }
    }

    /// <summary>A row the inspector selects (SelectProperty).</summary>
    public interface IInspectorSelectable
    {
        void Select();
    }

    /// <summary>A row the inspector focuses (FocusProperty), with the property's arguments.</summary>
    public interface IInspectorFocusable
    {
        void FocusProperty(string _propName, string _args);
    }

    /// <summary>A gadget of the inspector its search bar looks in: the names it shows.</summary>
    public interface IInspectorSearchable
    {
        IEnumerable<InspectorSearchElement> SearchElements { get; }
    }

    /// <summary>A searchable gadget with matches of its own (e.g. in a text it shows), shown through ShowSearchMatch.</summary>
    public interface IInspectorSearchableEx : IInspectorSearchable
    {
        IEnumerable<object> FindMatches(string _searchTerm);
        void ShowSearchMatch(object _match);
    }

    /// <summary>A name the search bar finds: the gadget showing it and the row it is in.</summary>
    public class InspectorSearchElement
    {
        public string Name { get; set; }
        public GUIBase Gadget { get; set; }
        public GUIBase RowGadget { get; set; }
    }

    /// <summary>A property's row of the inspector and the attribute it was made from.</summary>
    public class InspectorPropertyInfo
    {
        public GUIBase gadget;
        public InspectableAttribute attribute;

        public InspectorPropertyInfo(GUIBase _gadget, InspectableAttribute _attribute)
        {
            gadget = _gadget;
            attribute = _attribute;
        }
    }

    /// <summary>What the inspector's layout for a type holds: its categories and its properties' rows by name.</summary>
    public class InspectorLayoutInfo
    {
        public InspectableEditKind InspectableKind { get; set; }
        public Dictionary<string, CollapsibleInspectorPanel> categoryMap = new Dictionary<string, CollapsibleInspectorPanel>();
        public Dictionary<string, InspectorPropertyInfo> propertyMap = new Dictionary<string, InspectorPropertyInfo>();
        public Dictionary<string, GUIBase> attrGadgetMap = new Dictionary<string, GUIBase>();

        /// <summary>Read-only: the attribute says so, or only a prefab's properties may be changed.</summary>
        public bool IsReadOnly(InspectableAttribute _attribute) =>
            _attribute == null || _attribute.IsReadOnly() || InspectableKind == InspectableEditKind.ExclusivelyPrefabProperties;
    }
}

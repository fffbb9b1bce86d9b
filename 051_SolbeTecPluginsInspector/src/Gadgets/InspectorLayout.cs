using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.Plugins.Inspector;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Inspector
{
    /// <summary>
    /// Builds the inspector's rows for a type from its inspector attributes (no file declares the class; written from
    /// the inspector module): a row for each inspectable property (one with an inspector attribute, or a serialised
    /// property of the type's own that none ignores), in the attributes' order, in the category the attribute names
    /// (a collapsible panel each) or, for a sticky one, above the others.
    /// </summary>
    public static class InspectorLayout
    {
        /// <summary>The categories the user collapsed, per type shown.</summary>
        private static readonly Dictionary<Type, HashSet<string>> ms_collapsed = new Dictionary<Type, HashSet<string>>();

        public static void GenerateLayoutFromStructure(GUIBase _panel, GUIBase _stickyPanel, object _target, Type _type, eInspectorSelectionType _selectionType, InspectorModule _module)
        {
            InspectorLayoutInfo info = _module.LayoutInfo;
            ms_collapsed.TryGetValue(_type ?? typeof(object), out var collapsed);
            foreach (var (property, attribute) in InspectableProperties(_type))
            {
                bool readOnly = info.IsReadOnly(attribute);
                var row = new LabeledInspectorPanel(property, attribute, readOnly);
                row.SetTargets(new[] { _target });
                info.propertyMap[property.Name] = new InspectorPropertyInfo(row, attribute);

                if (attribute.Sticky)
                {
                    _stickyPanel.AddChildGadget(row);
                }
                else if (!string.IsNullOrEmpty(attribute.Category))
                {
                    if (!info.categoryMap.TryGetValue(attribute.Category, out var category))
                    {
                        category = new CollapsibleInspectorPanel(attribute.Category);
                        category.IsExpanded = attribute.AutoExpand && collapsed?.Contains(attribute.Category) != true;
                        info.categoryMap[attribute.Category] = category;
                        _panel.AddChildGadget(category);
                    }
                    category.AddRow(row);
                }
                else
                {
                    _panel.AddChildGadget(row);
                }
            }
        }

        /// <summary>The inspectable properties of the type, each with its attribute (attached to the property), in order.</summary>
        private static IEnumerable<(PropertyInfo, InspectableAttribute)> InspectableProperties(Type _type)
        {
            if (_type == null)
                yield break;
            var found = new List<(PropertyInfo property, InspectableAttribute attribute)>();
            foreach (var property in _type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                    continue;
                var attribute = property.GetCustomAttributes<InspectableAttribute>(true).FirstOrDefault();
                if (attribute == null)
                {
                    // A serialised property of the type's own (not the resource plumbing all resources share).
                    if (property.GetCustomAttribute<DataMemberAttribute>() == null || property.DeclaringType == typeof(ResourceBase))
                        continue;
                    attribute = new InspectableAttribute();
                }
                else if (attribute.Ignore)
                {
                    continue;
                }
                attribute = attribute.Copy();
                attribute.AttachedProperty = property;
                found.Add((property, attribute));
            }
            foreach (var entry in found.OrderBy(f => f.attribute.Order))
                yield return entry;
        }

        /// <summary>The layout shows the elements (its rows change all of them).</summary>
        public static void Coalesce(GUIBase _layout, object[] _elements) => _layout.SetInspectableTargets(_elements, true);

        /// <summary>Keeps which categories of the type's layout the user collapsed (a new layout of the type keeps them collapsed).</summary>
        public static void StoreTypeCategoryExpansionState(Type _type, GUIBase _panel)
        {
            if (_type == null || _panel == null)
                return;
            ms_collapsed[_type] = _panel.Descendants().OfType<CollapsibleInspectorPanel>().Where(c => !c.IsExpanded).Select(c => c.Identifier).ToHashSet();
        }

        /// <summary>Points the rows in the gadget (and below it, when recursive) at the elements.</summary>
        public static void SetInspectableTargets(this GUIBase _gadget, object[] _targets, bool _recursive)
        {
            var rows = _recursive ? _gadget.Descendants() : _gadget.Gadgets;
            foreach (var row in rows.OfType<LabeledInspectorPanel>().ToList())
                row.SetTargets(_targets);
        }
    }
}

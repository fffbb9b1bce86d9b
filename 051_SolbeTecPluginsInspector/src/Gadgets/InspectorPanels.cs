using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Plugins.Inspector;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Inspector
{
    // The inspector window's own panels (no file declares them; written from the inspector module, their caller).

    /// <summary>The scroll panel the inspector's rows are in; it knows its inspector.</summary>
    public class InspectorScrollPanel : ScrollPanel
    {
        public InspectorModule m_module;
    }

    /// <summary>Above the rows of several inspected elements: how many of each type are inspected, and which one is shown.</summary>
    public class InspectorMultiInfoPanel : StackPanel
    {
        private readonly Label m_info = new Label { LayoutID = new LayoutID("multi_info") };

        public InspectorMultiInfoPanel()
        {
            AddChildGadget(m_info);
        }

        public void SetTargets(Dictionary<Type, List<object>> _typeElementMap)
        {
            m_info.Caption = _typeElementMap == null ? null : string.Join(", ", _typeElementMap.Select(p => $"{p.Value.Count} {p.Key.Name}"));
        }

        public void SetSingleTarget(object _target)
        {
            m_info.Tag = _target;
        }
    }

    /// <summary>The preview of the inspected element (shown when its type's inspector extension has one).</summary>
    public class InspectorPreviewPanel : StackPanel
    {
        private readonly InspectorModule m_module;

        public InspectorPreviewPanel(InspectorModule _module)
        {
            m_module = _module;
        }

        public object Target { get; private set; }

        public void SetTarget(object _target, bool _editKindChanged)
        {
            Target = _target;
        }
    }

    /// <summary>For a resource of a prefab library: the package it comes from.</summary>
    public class InspectorPrefabInfoPanel : StackPanel
    {
        private readonly Label m_package = new Label { LayoutID = new LayoutID("prefab_package") };

        public InspectorPrefabInfoPanel()
        {
            AddChildGadget(m_package);
        }

        public void SetTarget(ResourceBase _resource)
        {
            m_package.Caption = _resource?.project?.mPrefabMetadata?.PackageIdAndVersion;
        }
    }

    /// <summary>
    /// The list of several inspected elements: a row each; picking one shows it alone (OnSelectionChanged), a row's
    /// close button takes it out of the inspection (OnItemRemoved).
    /// </summary>
    public class MultiSelectListBox : StackPanel
    {
        private readonly ListBox m_list = new ListBox("multi_select_list");
        private IList<object> m_sourceList;

        public event Action<object> OnItemRemoved;
        public event Action<List<object>> OnSelectionChanged;

        public eMultiSortMode SortMode { get; set; }

        public MultiSelectListBox()
        {
            AddChildGadget(m_list);
            m_list.OnGadgetSelected.DoEveryTime((_row, _index) => OnSelectionChanged?.Invoke(_row == null ? new List<object>() : new List<object> { _row.Tag }));
        }

        /// <summary>The element picked in the list (null when none is).</summary>
        public object SelectedItem => m_list.SelectedItem?.Tag;

        public IList<object> SourceList
        {
            get => m_sourceList?.ToList() ?? new List<object>();
            set
            {
                m_sourceList = value?.ToList();
                m_list.RemoveAllListItems(true);
                foreach (var element in m_sourceList ?? new List<object>())
                {
                    var row = new StackPanel { Tag = element };
                    row.AddChildGadget(new Label((element as ResourceBase)?.name ?? element.ToString()));
                    var remove = new Button("remove");
                    remove.OnButtonClick.DoEveryTime(() => Remove(element));
                    row.AddChildGadget(remove);
                    m_list.AddListItem(row);
                }
            }
        }

        private void Remove(object _element)
        {
            m_sourceList?.Remove(_element);
            SourceList = m_sourceList;
            OnItemRemoved?.Invoke(_element);
        }
    }
}

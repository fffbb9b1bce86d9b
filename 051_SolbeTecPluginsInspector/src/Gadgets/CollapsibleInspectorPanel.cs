using System.Collections.Generic;

namespace SolbeTec.GUI.Gadgets.Inspector
{
    /// <summary>
    /// A category of the inspector's rows (no file declares it; written from the inspector module): a header and the
    /// rows under it, which show while it is expanded.
    /// </summary>
    public class CollapsibleInspectorPanel : StackPanel, ICollapsiblePanel, IInspectorSearchable
    {
        private readonly Label m_header;
        private bool m_expanded = true;
        private bool m_deactivated;

        public CollapsibleInspectorPanel(string _identifier)
        {
            Identifier = _identifier;
            LayoutID = new LayoutID(_identifier);
            m_header = new Label { LayoutID = new LayoutID("header"), LocalisationCaption = _identifier };
            AddChildGadget(m_header);
        }

        public string Identifier { get; }
        public bool Modified { get; private set; }
        public Grid ParentGrid { get; private set; }
        public int ParentGridRow { get; private set; }

        public bool IsExpanded
        {
            get => m_expanded;
            set
            {
                m_expanded = value;
                foreach (var row in Gadgets)
                    if (row != m_header)
                        row.Visible = value;
            }
        }

        public bool PanelDeactivated
        {
            get => m_deactivated;
            set
            {
                m_deactivated = value;
                foreach (var row in Gadgets)
                    row.Deactivated = value;
            }
        }

        public IEnumerable<InspectorSearchElement> SearchElements =>
            new[] { new InspectorSearchElement { Name = m_header.DisplayText, Gadget = this, RowGadget = this } };

        public void AddRow(GUIBase _row)
        {
            AddChildGadget(_row);
            _row.Visible = m_expanded;
        }

        /// <summary>The category fills the row of the grid it was moved to (grid layouts).</summary>
        public void SetParentGrid(Grid _grid, int _row)
        {
            ParentGrid = _grid;
            ParentGridRow = _row;
        }

        public void SetModifiedState(bool _modified) => Modified = _modified;
    }
}

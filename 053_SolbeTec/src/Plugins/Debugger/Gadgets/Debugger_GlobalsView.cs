/*
 * Shows the debugger's global variables in a data grid. The constructor subscribes to
 * OnGlobalsUpdated and OnLayoutCreated before building the layout, so Callback_LayoutCreated can
 * find the grid, configure it with a view-type menu and a global-scope VarContext, and load
 * DebuggerManager.GetGlobals(). Each later update replaces the grid's RootObjects with the new
 * list. Destroy unsubscribes and destroys the menu.
 */
using System.Collections.Generic;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.DataGrid;
using SolbeTec.GUI.Layout;
using SolbeTec.Plugins.Debugger.Utils;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
    internal class Debugger_GlobalsView : GUIBase, IGadget, IDebugView
    {
        private DataGrid m_dataGrid;
        private ViewTypeMenu m_viewTypeMenu;
        /// <summary>
        /// The scope is fixed at Global and handed to DataGridHelper.SetupVarModelGrid along with
        /// the grid.
        /// </summary>
        private VarContext m_context = new VarContext(VarContext.eType.Global);

        public Debugger_GlobalsView()
            : base()
        {
            DebuggerManager.OnGlobalsUpdated.DoEveryTime(GlobalsUpdated);

            base.OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);

            AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_GlobalsView")), null);

            LayoutCreated();
        }

        #region IDebugView Implementation

        public void Reset()
        {
            // Reset sends null to GlobalsUpdated, which assigns it as the grid's RootObjects.
            GlobalsUpdated(null);
        }

        #endregion

        private void Callback_LayoutCreated()
        {
            m_dataGrid = FindGadget<DataGrid>("data_grid", true);

            if (m_dataGrid == null)
            {
                NorraVio.MissingLayout("Debugger_GlobalsView", "Callback_LayoutCreated", "/home/runner/work/SolbeTec/SolbeTec/SolbeTec/IDE/Plugins/Debugger/Gadgets/Debugger_GlobalsView.cs", 40);
                return;
            }

            // A VariableContextMenu for this view is stored through its ViewTypeMenu type.
            m_viewTypeMenu = new VariableContextMenu(this);
            DataGridHelper.SetupVarModelGrid(m_dataGrid, m_viewTypeMenu, m_context);

            GlobalsUpdated(DebuggerManager.GetGlobals());
        }

        private void GlobalsUpdated(List<VarModel> _vars)
        {
            // The incoming list is assigned directly, so the grid's contents follow each update.
            // m_dataGrid is used without a null check.
            m_dataGrid.RootObjects = _vars;
        }

        public override void Destroy()
        {
            DebuggerManager.OnGlobalsUpdated.Remove(GlobalsUpdated);

            // The menu exists only if the grid was found, hence the null-conditional call.
            m_viewTypeMenu?.Destroy();

            base.Destroy();
        }

        #region Layout Utils

        public void Load(XmlElement _node)
        {
            LayoutManager.BasicLoad<Debugger_GlobalsView>(this, _node);
        }

        public void AddLayout(XmlElement _node, LayoutInstanceID _instance)
        {
            LayoutManager.BasicAddLayout<Debugger_GlobalsView>(this, _node, _instance, true);
        }

        public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
        {
            return LayoutManager.BasicSave(this, _parentNode, _parentDocument);
        }

        #endregion
    }
}

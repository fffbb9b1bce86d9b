/*
 * Lists the renderer's current states as name/value rows in a data grid, refreshed on
 * DebuggerManager's OnRenderStateUpdated event. The constructor subscribes to that event and to
 * layout creation, then adds the layout. The layout callback sets the grid up for generic DataNode
 * rows and loads the current states. Each update converts the RenderStateModel list into new
 * DataNodes, and a null list clears the grid. Destroy drops the subscription.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SolbeTec.Core.Utils;

using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.DataGrid;
using SolbeTec.GUI.Layout;

using SolbeTec.Plugins.Debugger.Utils;

namespace SolbeTec.Plugins.Debugger.Gadgets;

internal class Debugger_RenderStateView : GUIBase, IGadget, IDebugView
{
    /// <summary>
    /// Stays null if the layout has no "data_grid" gadget.
    /// </summary>
    private DataGrid m_dataGrid = null;

    public Debugger_RenderStateView() : base()
    {
        DebuggerManager.OnRenderStateUpdated.DoEveryTime(RenderStateUpdated);
        OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);
        AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_RenderStateView")));
        LayoutCreated();
    }

    public void Reset()
    {
        // Null takes the clearing branch of RenderStateUpdated.
        RenderStateUpdated(null);
    }

    private void Callback_LayoutCreated()
    {
        m_dataGrid = FindGadget<DataGrid>("data_grid");
        if (m_dataGrid == null)
        {
            NorraVio.MissingLayout("Debugger_RenderStateView", "Callback_LayoutCreated");
            return;
        }
        // DataNode rows carry only a name and a display value, unlike the VarModel grids.
        DataGridHelper.SetupDataNodeGrid(m_dataGrid);
        // Fills the grid at once with whatever states the manager already holds.
        RenderStateUpdated(DebuggerManager.GetRenderStates());
    }

    private void RenderStateUpdated(List<RenderStateModel> _renderStates)
    {
        // Handled separately because Select would fail on a null list.
        if (_renderStates == null)
        {
            m_dataGrid.RootObjects = null;
            return;
        }
        // A fresh DataNode list is built on each update, one row per state, in the input order.
        m_dataGrid.RootObjects = _renderStates.Select(_vm => new DataNode(_vm.Name, _vm.DisplayValue)).ToList();
    }

    public override void Destroy()
    {
        // Stops further render state updates from reaching this view.
        DebuggerManager.OnRenderStateUpdated.Remove(RenderStateUpdated);
        base.Destroy();
    }

    public void Load(XmlElement _node)
    {
        LayoutManager.BasicLoad<Debugger_RenderStateView>(this, _node);
    }

    public void AddLayout(XmlElement _node, LayoutInstanceID _instance = null)
    {
        LayoutManager.BasicAddLayout<Debugger_RenderStateView>(this, _node, _instance);
    }

    public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
    {
        return LayoutManager.BasicSave(this, _parentNode, _parentDocument); ;
    }
}

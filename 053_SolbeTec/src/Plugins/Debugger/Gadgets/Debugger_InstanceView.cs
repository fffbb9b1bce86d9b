/*
 * Shows the variables of the debugger's current self instance in a data grid that refreshes
 * whenever DebuggerManager raises OnInstanceUpdated. The constructor subscribes to that event and
 * to layout creation, then builds its layout. Once the grid is found, it is set up for
 * instance-scoped VarModel rows and filled from GetSelfInstance. Destroy removes the subscription,
 * and Load, AddLayout and Save hand layout persistence to LayoutManager.
 */
using System.Collections.Generic;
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

internal class Debugger_InstanceView : GUIBase, IGadget, IDebugView
{
    private DataGrid m_dataGrid = null;
    private ViewTypeMenu m_viewTypeMenu = null;
    /// <summary>
    /// Passed to SetupVarModelGrid so the grid and its menu treat rows as instance variables rather
    /// than locals.
    /// </summary>
    private VarContext m_context = new VarContext(VarContext.eType.Instance);

    public Debugger_InstanceView() : base()
    {
        DebuggerManager.OnInstanceUpdated.DoEveryTime(InstanceUpdated);
        OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);
        AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_InstanceView")));
        LayoutCreated();
    }

    public void Reset()
    {
        // Passing null empties the grid's rows.
        InstanceUpdated(null);
    }

    private void Callback_LayoutCreated()
    {
        m_dataGrid = FindGadget<DataGrid>("data_grid");
        if (m_dataGrid == null)
        {
            NorraVio.MissingLayout("Debugger_InstanceView", "Callback_LayoutCreated");
            // Without the grid, the menu and initial fill are skipped entirely.
            return;
        }
        m_viewTypeMenu = new VariableContextMenu(this);
        DataGridHelper.SetupVarModelGrid(m_dataGrid, m_viewTypeMenu, m_context);
        // Fills the grid at once so it shows the current instance without waiting for the next
        // update event.
        InstanceUpdated(DebuggerManager.GetSelfInstance());
    }

    private void InstanceUpdated(List<VarModel> _vars)
    {
        m_dataGrid.RootObjects = _vars;
    }

    public override void Destroy()
    {
        // Removes the same method group the constructor registered, so later updates stop reaching
        // this view.
        DebuggerManager.OnInstanceUpdated.Remove(InstanceUpdated);
        m_viewTypeMenu?.Destroy();
        base.Destroy();
    }

    public void Load(XmlElement _node)
    {
        LayoutManager.BasicLoad<Debugger_InstanceView>(this, _node);
    }

    public void AddLayout(XmlElement _node, LayoutInstanceID _instance = null)
    {
        LayoutManager.BasicAddLayout<Debugger_InstanceView>(this, _node, _instance);
    }

    public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
    {
        return LayoutManager.BasicSave(this, _parentNode, _parentDocument); ;
    }
}

/*
 * Lists the local variables of the paused code in a data grid that follows DebuggerManager's
 * OnLocalsUpdated event. The constructor registers for that event and for layout creation before
 * adding the layout. The layout callback finds the grid, sets it up for local-scoped VarModel rows
 * with a variable context menu, and loads the current locals. Destroy unsubscribes and destroys
 * the menu, and layout loading and saving go through LayoutManager.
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

internal class Debugger_LocalsView : GUIBase, IGadget, IDebugView
{
    private DataGrid m_dataGrid = null;
    private ViewTypeMenu m_viewTypeMenu = null;
    /// <summary>
    /// The Local context tells SetupVarModelGrid and the context menu that rows are locals, not
    /// instance variables.
    /// </summary>
    private VarContext m_context = new VarContext(VarContext.eType.Local);

    public Debugger_LocalsView() : base()
    {
        DebuggerManager.OnLocalsUpdated.DoEveryTime(LocalsUpdated);
        OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);
        AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_LocalsView")));
        LayoutCreated();
    }

    public void Reset()
    {
        // A null list clears all rows.
        LocalsUpdated(null);
    }

    private void Callback_LayoutCreated()
    {
        m_dataGrid = FindGadget<DataGrid>("data_grid");
        if (m_dataGrid == null)
        {
            NorraVio.MissingLayout("Debugger_LocalsView", "Callback_LayoutCreated");
            // Returning here leaves the menu unset, which is why Destroy uses a null-conditional
            // call.
            return;
        }
        m_viewTypeMenu = new VariableContextMenu(this);
        DataGridHelper.SetupVarModelGrid(m_dataGrid, m_viewTypeMenu, m_context);
        // Loads the current locals at once instead of waiting for the next update.
        LocalsUpdated(DebuggerManager.GetLocals());
    }

    private void LocalsUpdated(List<VarModel> _vars)
    {
        m_dataGrid.RootObjects = _vars;
    }

    public override void Destroy()
    {
        // Unregisters the handler the constructor added.
        DebuggerManager.OnLocalsUpdated.Remove(LocalsUpdated);
        m_viewTypeMenu?.Destroy();
        base.Destroy();
    }

    public void Load(XmlElement _node)
    {
        LayoutManager.BasicLoad<Debugger_LocalsView>(this, _node);
    }

    public void AddLayout(XmlElement _node, LayoutInstanceID _instance = null)
    {
        LayoutManager.BasicAddLayout<Debugger_LocalsView>(this, _node, _instance);
    }

    public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
    {
        return LayoutManager.BasicSave(this, _parentNode, _parentDocument); ;
    }
}

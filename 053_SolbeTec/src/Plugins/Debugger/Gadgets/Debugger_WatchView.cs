/*
 * Shows the debugger's watch list in a data grid and lets the user edit, delete and rename
 * watches. The grid's rows are the `WatchEntry` list from `DebuggerManager`, replaced whenever
 * `OnWatchesUpdated` fires. After any local edit, the list is also pulled again from `GetWatches`.
 * Name-cell edits and the Delete key both go through `DebuggerManager.SetWatch`, while the rename
 * hotkey starts an edit of the row's name cell.
 */
using System.Collections.Generic;
using System.Xml;

using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug;
using SolbeTec.GUI.Gadgets.DataGrid;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI;
using SolbeTec.Plugins.Debugger.Utils;
using SolbeTec.Core.Utils;
using SolbeTec.KeyboardShortcuts;

using Core.CoreOS.Input;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
    class Debugger_WatchView : GUIBase, IGadget, IDebugView
    {
        DataGrid m_dataGrid = null;
        /// <summary>
        /// Context of type `Watch`, passed to the shared grid setup together with the context menu.
        /// </summary>
        VarContext m_context = new VarContext(VarContext.eType.Watch);
        WatchContextMenu m_watchContextMenu = null;

        public Debugger_WatchView()
        {
            DebuggerManager.OnWatchesUpdated.DoEveryTime(WatchesUpdated);
            OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);
            AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_WatchView")), null);
            // `LayoutCreated` is called explicitly after adding the layout, which runs
            // `Callback_LayoutCreated` and fills the grid.
            LayoutCreated();
        }

        public void Reset()
        {
            // Passing null clears the grid's rows.
            WatchesUpdated(null);
        }

        void Callback_LayoutCreated()
        {
            m_dataGrid = FindGadget<DataGrid>("data_grid", true);
            // Without the grid, setup stops here and the context menu is never created; `Destroy`
            // uses `?.` for that case.
            if (m_dataGrid == null)
            {
                NorraVio.MissingLayout("Debugger_WatchView", "Callback_LayoutCreated");
                return;
            }

            m_watchContextMenu = new WatchContextMenu(this);

            DataGridHelper.SetupVarModelGrid(m_dataGrid, m_watchContextMenu, m_context);
            SetupDataGrid();
            WatchesUpdated(DebuggerManager.GetWatches());
        }

        void WatchesUpdated(List<WatchEntry> _vars)
        {
            // Replaces the grid's whole row set with the given list.
            m_dataGrid.RootObjects = _vars;
        }

        void SetupDataGrid()
        {
            // Column 0 is the watch name (the column `EditCell` opens for renaming) and column 1
            // is its value.
            DataGridColumn nameColumn = m_dataGrid.GetColumn(0);
            DataGridColumn valueColumn = m_dataGrid.GetColumn(1);

            nameColumn.SortOrder = eSortOrder.Ascending;
            valueColumn.SortOrder = eSortOrder.Ascending;

            // Runs when a name cell is edited. The new text is sent to `SetWatch` (null if it is
            // not a string), and the rows are re-read at once instead of waiting for the update
            // event.
            nameColumn.AspectPutter = delegate (object _rowObject, object _newValue)
            {
                string newValueString = _newValue as string;
                WatchEntry var = _rowObject as WatchEntry;
                if (var != null)
                {
                    DebuggerManager.SetWatch(var, newValueString);
                    m_dataGrid.RootObjects = DebuggerManager.GetWatches();
                }
            };

            m_dataGrid.OnCellKeyPressed.DoEveryTime(_KeyPressed);
            bool _KeyPressed(object _rowObject, Key _key)
            {
                if (_key == Key.Delete)
                {
                    WatchEntry watch = (_rowObject as WatchEntry);
                    // Empty placeholder watches are skipped, so Delete does nothing on them;
                    // returning true marks the key as handled.
                    if (watch != null && !watch.IsEmptyWatch)
                    {
                        DebuggerManager.SetWatch(watch, null);
                        m_dataGrid.RootObjects = DebuggerManager.GetWatches();
                        return true;
                    }
                }
                if (Hotkey.IsPressed("Rename") && _rowObject is WatchEntry)
                {
                    int index = 0;
                    bool found = false;
                    // Finds the row's index by reference in the current rows. For example, the
                    // third row gives index 2, and `EditCell(0, 2, true)` opens its name cell.
                    foreach (object obj in m_dataGrid.RootObjects)
                    {
                        if (obj == _rowObject)
                        {
                            found = true;
                            break;
                        }
                        index++;
                    }
                    if (found)
                    {
                        m_dataGrid.EditCell(0, index, true);
                    }
                }
                return false;
            }
        }

        public override void Destroy()
        {
            DebuggerManager.OnWatchesUpdated.Remove(WatchesUpdated);

            // The context menu is created in `Callback_LayoutCreated`, so it may be null here if
            // the layout had no grid.
            m_watchContextMenu?.Destroy();

            base.Destroy();
        }

        public void Load(XmlElement _node)
        {
            LayoutManager.BasicLoad<Debugger_WatchView>(this, _node);
        }

        public void AddLayout(XmlElement _node, LayoutInstanceID _instance)
        {
            LayoutManager.BasicAddLayout<Debugger_WatchView>(this, _node, _instance);
        }

        public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
        {
            return LayoutManager.BasicSave(this, _parentNode, _parentDocument);
        }
    }
}

/*
 * Drives the profiler panel: a start/stop button, a tree grid of profile nodes, an averages
 * checkbox, and filter and view combo boxes. The constructor subscribes to five DebuggerManager
 * events and then builds the layout. The layout callback wires each gadget it finds and restores
 * state if profiling is already running. Profile data reaches the grid in two ways. DataRebuilt
 * replaces the row tree. DataUpdated stores the latest ProfileStats and redraws, and the column
 * getters divide by those stats on every redraw. The button only raises OnToggleProfiling, and the
 * button's own look changes when that event comes back to ProfilingToggled.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SolbeTec.Core.Utils;

using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug.Networking;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.DataGrid;
using SolbeTec.GUI.Layout;

namespace SolbeTec.Plugins.Debugger.Gadgets;

internal class Debugger_ProfileView : GUIBase, IGadget, IDebugView
{
    private Button m_startstop = null;
    /// <summary>
    /// Read by the call and time getters on every redraw, so toggling it changes the values shown
    /// without refetching data.
    /// </summary>
    private bool m_showAverages = true;
    private CheckBox m_average = null;
    private readonly DataGridColumn m_nameCol = new DataGridColumn("Debugger_DataGrid_Name");
    private readonly DataGridColumn m_callCol = new DataGridColumn("Debugger_DataGrid_CallCount");
    private readonly DataGridColumn m_timeCol = new DataGridColumn("Debugger_DataGrid_Time");
    private readonly DataGridColumn m_stepCol = new DataGridColumn("Debugger_DataGrid_Step");
    private DataGrid m_datagrid = null;
    private ComboBox m_filter = null;
    private ComboBox m_view = null;
    /// <summary>
    /// Totals used by the averaged and percentage columns. When null, raw counts are shown and the
    /// step column reads 0.
    /// </summary>
    private ProfileStats m_stats = null;

    public Debugger_ProfileView() : base()
    {
        DebuggerManager.OnToggleProfiling.DoEveryTime(ProfilingToggled);
        DebuggerManager.OnProfilingDataRebuilt.DoEveryTime(DataRebuilt);
        DebuggerManager.OnProfilingDataUpdated.DoEveryTime(DataUpdated);
        DebuggerManager.OnProfilingFilterChanged.DoEveryTime(FilterOrViewChanged);
        DebuggerManager.OnConnectionChanged.DoEveryTime(ConnectionChanged);
        OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);
        AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_ProfileView")));
        LayoutCreated();
    }

    public void Reset()
    {
        // Clears everything in order: the button is unpressed and deactivated, stats are dropped,
        // rows are removed, and the Start label is restored.
        ConnectionChanged(eConnectionState.Disconnected);
        DataUpdated(null);
        DataRebuilt(null);
        ProfilingToggled(false);
    }

    private void ConnectionChanged(eConnectionState _connection)
    {
        // The button is not wired if the layout lacked it, so connection changes are then ignored.
        if (m_startstop != null)
        {
            ProfilingToggled(false);
            // The button can be used only while connected.
            m_startstop.Deactivated = _connection != eConnectionState.Connected;
        }
    }

    private void Callback_LayoutCreated()
    {
        m_startstop = FindGadget<Button>("btn_startstop");
        if (m_startstop != null)
        {
            // While profiling is running, hovering the button changes its label to the stop text,
            // and leaving restores the running text.
            m_startstop.OnEnter.DoEveryTime((float i, float v, eMouseButtons x) =>
            {
                if (m_startstop.Pressed)
                {
                    m_startstop.LocalisedLabel = "Debugger_Profiler_Stop";
                }
            });
            m_startstop.OnLeave.DoEveryTime((float i, float v, eMouseButtons x) =>
            {
                if (m_startstop.Pressed)
                {
                    m_startstop.LocalisedLabel = "Debugger_Profiler_Running";
                }
            });
            m_startstop.OnButtonClick.DoEveryTime(() =>
            {
                // The click has already flipped Pressed, so a pressed button means the user asked
                // to start.
                if (m_startstop.Pressed)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            });
        }
        else
        {
            NorraVio.MissingLayout("Debugger_ProfileView", "Callback_LayoutCreated");
        }
        m_datagrid = FindGadget<DataGrid>("data_grid");
        if (m_datagrid != null)
        {
            SetupDataGrid(m_datagrid);
        }
        else
        {
            NorraVio.MissingLayout("Debugger_ProfileView", "Callback_LayoutCreated");
        }
        m_average = FindGadget<CheckBox>("checkbox_average");
        if (m_average != null)
        {
            m_average.Checked = m_showAverages;
            m_average.OnUpdated.DoEveryTime(ShowAverages);
        }
        else
        {
            NorraVio.MissingLayout("Debugger_ProfileView", "Callback_LayoutCreated");
        }
        m_filter = FindGadget<ComboBox>("combo_filter");
        if (m_filter != null)
        {
            // Help keys are built from the enum names in declaration order, e.g. a member named X
            // gets "Help_eProfileFilterType_X".
            string[] names = Enum.GetNames(typeof(eProfileFilterType));
            string[] helpNames = new string[names.Length];
            for (int i = 0; i < helpNames.Length; i++)
            {
                helpNames[i] = "Help_eProfileFilterType_" + names[i];
            }
            m_filter.AddEnumListWithHelp(typeof(eProfileFilterType), helpNames);
            // The list index is the enum's integer value, which holds while the list is filled in
            // enum declaration order.
            m_filter.SelectionListBox.SelectListItem((int)DebuggerManager.ProfilingFilter);
            m_filter.OnSelectionChange.DoEveryTime(UserChangeFilter);
        }
        else
        {
            NorraVio.MissingLayout("Debugger_ProfileView", "Callback_LayoutCreated");
        }
        m_view = FindGadget<ComboBox>("combo_view");
        if (m_view != null)
        {
            string[] names = Enum.GetNames(typeof(eProfileViewType));
            string[] helpNames = new string[names.Length];
            for (int i = 0; i < helpNames.Length; i++)
            {
                helpNames[i] = "Help_eProfileViewType_" + names[i];
            }
            m_view.AddEnumListWithHelp(typeof(eProfileViewType), helpNames);
            m_view.SelectionListBox.SelectListItem((int)DebuggerManager.ProfilingView);
            m_view.OnSelectionChange.DoEveryTime(UserChangeView);
        }
        else
        {
            NorraVio.MissingLayout("Debugger_ProfileView", "Callback_LayoutCreated");
        }
        // A view created mid-session shows the running state, stats and node tree right away.
        if (DebuggerManager.IsProfiling)
        {
            ProfilingToggled(true);
            DataUpdated(DebuggerManager.GetProfileStats());
            DataRebuilt(DebuggerManager.GetProfileData());
        }
        // Runs last. It leaves the button unpressed with the Start label and sets Deactivated from
        // the current connection.
        ConnectionChanged(DebuggerManager.Connection);
    }

    private void SetupDataGrid(DataGrid _grid)
    {
        // All four columns start with ascending sort order.
        m_nameCol.SortOrder = eSortOrder.Ascending;
        m_callCol.SortOrder = eSortOrder.Ascending;
        m_timeCol.SortOrder = eSortOrder.Ascending;
        m_stepCol.SortOrder = eSortOrder.Ascending;
        m_nameCol.AspectGetter = (object _rowObject) =>
        {
            string name = ((ProfileNode)_rowObject).Name;
            // Runner names with this prefix are turned into the script name, followed by the
            // object name in parentheses when there is one.
            if (name.StartsWith("gml_"))
            {
                string objName;
                string resName;
                string scriptName = SolbeTec.Plugins.ErrorParsing.CommonErrorParsing.GetResourceInfoFromRunnerName(name, out objName, out resName);
                return string.Format(string.IsNullOrEmpty(objName) ? "{0}" : "{0} ({1})", scriptName, objName);
            }
            return name;
        };
        m_callCol.AspectGetter = (object _rowObject) =>
        {
            ProfileNode node = (ProfileNode)_rowObject;
            // Averaging divides by frame count, e.g. 120 calls over 60 frames shows 2. With no
            // stats or zero frames, the raw count is returned.
            if (m_showAverages && m_stats != null && m_stats.FrameCount > 0)
            {
                return (float)node.CallCount / m_stats.FrameCount;
            }
            return (float)node.CallCount;
        };
        m_timeCol.AspectGetter = (object _rowObject) =>
        {
            ProfileNode node = (ProfileNode)_rowObject;
            if (m_showAverages && m_stats != null && m_stats.FrameCount > 0)
            {
                return (float)node.TimeMilliseconds / m_stats.FrameCount;
            }
            return node.TimeMilliseconds;
        };
        m_stepCol.AspectGetter = (object _rowObject) =>
        {
            ProfileNode node = (ProfileNode)_rowObject;
            if (m_stats != null)
            {
                // Under the eGML filter the share is taken of total step time, otherwise of frame
                // time. For example, 4 ms against a 16 ms total gives 25. A zero total skips that
                // branch.
                if (DebuggerManager.ProfilingFilter == eProfileFilterType.eGML && m_stats.StepTimeTotal != 0.0f)
                {
                    return (float)node.TimeMilliseconds / m_stats.StepTimeTotal * 100.0f;
                }
                if (m_stats.FrameTimeTotal != 0.0f)
                {
                    return (float)node.TimeMilliseconds / m_stats.FrameTimeTotal * 100.0f;
                }
            }
            return 0.0f;
        };
        Func<string, object, string> converter = (string _format, object _value) =>
        {
            // Missing values show as "NaN" rather than failing the float cast.
            if (_value == null)
            {
                return "NaN";
            }
            return ((float)_value).ToString(_format);
        };
        // "0.###" keeps up to three decimals for averages, e.g. 2.3333 shows as "2.333". Null
        // leaves raw totals in the grid's default format.
        m_timeCol.AspectToStringFormat = (m_showAverages ? "0.###" : null);
        m_callCol.AspectToStringFormat = (m_showAverages ? "0.###" : null);
        m_stepCol.AspectToStringFormat = "0.###";
        m_timeCol.AspectToStringConverter = converter;
        m_callCol.AspectToStringConverter = converter;
        m_stepCol.AspectToStringConverter = converter;
        _grid.ChildrenGetter = (object _rowObject) => { return ((ProfileNode)_rowObject).children; };
        _grid.KeyNameGetter = (object _rowObject) => { return ((ProfileNode)_rowObject).KeyName; };
        _grid.CanExpandGetter = (object _rowObject) =>
        {
            ProfileNode node = (ProfileNode)_rowObject;
            return node.children != null && node.children.Count > 0;
        };
        // Double-clicking the name column toggles the row and, when the node has a script
        // location, opens that source.
        _grid.OnCellDoubleClick.DoEveryTime((CellClickEventArgs _args) =>
        {
            if (_args.ColumnIndex == 0)
            {
                _grid.ToggleExpandRow(_args.RowIndex);
                ProfileNode node = _args.RowObject as ProfileNode;
                if (node != null)
                {
                    ScriptLocation location = node.GetScriptLocation();
                    if (location != null)
                    {
                        DebuggerManager.ViewSource(location, true);
                    }
                }
            }
        });
        _grid.SetColumns(new List<DataGridColumn>()
        {
            m_nameCol,
            m_callCol,
            m_timeCol,
            m_stepCol
        });
    }

    private void UserChangeFilter(GUIBase _selection)
    {
        // The combo's item index is cast back to the enum, matching the order used when the list
        // was filled.
        DebuggerManager.ProfilingFilter = (eProfileFilterType)m_filter.SelectionListBox.GetListItemIndex(_selection);
        if (m_datagrid != null)
        {
            // A new filter can change which nodes exist, so the row tree is refetched rather than
            // only redrawn.
            DataRebuilt(DebuggerManager.GetProfileData());
        }
    }

    private void UserChangeView(GUIBase _selection)
    {
        DebuggerManager.ProfilingView = (eProfileViewType)m_view.SelectionListBox.GetListItemIndex(_selection);
    }

    private void ShowAverages(bool _on)
    {
        m_showAverages = _on;
        m_timeCol.AspectToStringFormat = (_on ? "0.###" : null);
        // Both formats follow the new setting, and Rebuild redraws the rows through the getters,
        // which read m_showAverages.
        m_callCol.AspectToStringFormat = (m_showAverages ? "0.###" : null);
        if (m_datagrid != null)
        {
            m_datagrid.Rebuild(true);
        }
    }

    private void Start()
    {
        // Throwing the event also reaches this view's ProfilingToggled, which sets the button's
        // pressed state and label.
        if (DebuggerManager.OnToggleProfiling.HasListeners)
        {
            DebuggerManager.OnToggleProfiling.Throw(true);
        }
    }

    private void Stop()
    {
        if (DebuggerManager.OnToggleProfiling.HasListeners)
        {
            DebuggerManager.OnToggleProfiling.Throw(false);
        }
    }

    private void FilterOrViewChanged(eProfileFilterType _filter, eProfileViewType _view)
    {
        // Keeps the combos in step when the filter or view is changed outside this panel.
        m_filter.SelectionListBox.SelectListItem((int)_filter);
        m_view.SelectionListBox.SelectListItem((int)_view);
    }

    private void ProfilingToggled(bool _enabled)
    {
        if (m_startstop == null)
        {
            return;
        }
        m_startstop.Pressed = _enabled;
        m_startstop.LocalisedLabel = (_enabled ? "Debugger_Profiler_Running" : "Debugger_Profiler_Start");
    }

    /// <summary>
    /// Only the stats change here, so the existing rows are redrawn with new averages and
    /// percentages.
    /// </summary>
    private void DataUpdated(ProfileStats _stats)
    {
        m_stats = _stats;
        if (m_datagrid != null)
        {
            m_datagrid.Rebuild(true);
        }
    }

    private void DataRebuilt(List<ProfileNode> _nodes)
    {
        m_datagrid.RootObjects = _nodes;
    }

    public override void Destroy()
    {
        // Each handler the constructor registered is removed before the base teardown.
        DebuggerManager.OnToggleProfiling.Remove(ProfilingToggled);
        DebuggerManager.OnProfilingDataRebuilt.Remove(DataRebuilt);
        DebuggerManager.OnProfilingDataUpdated.Remove(DataUpdated);
        DebuggerManager.OnProfilingFilterChanged.Remove(FilterOrViewChanged);
        DebuggerManager.OnConnectionChanged.Remove(ConnectionChanged);
        base.Destroy();
    }

    public void Load(XmlElement _node)
    {
        LayoutManager.BasicLoad<Debugger_ProfileView>(this, _node);
    }

    public void AddLayout(XmlElement _node, LayoutInstanceID _instance = null)
    {
        LayoutManager.BasicAddLayout<Debugger_ProfileView>(this, _node, _instance);
    }

    public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
    {
        return LayoutManager.BasicSave(this, _parentNode, _parentDocument); ;
    }
}

/*
 * Holds a saved desktop's id, three dock states and stored preferences, an interface for debugger
 * views that can be reset, and the kinds of debugger view.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Plugins.Debugger.Gadgets;
using SolbeTec.User;

namespace SolbeTec.Plugins.Debugger;

internal struct DesktopBackup
{
    public int id;
    public eDockState leftdock;
    public eDockState bottomdock;
    public eDockState rightdock;
    public UserPrefs.DesktopInfo info;
}

internal interface IDebugView
{
    void Reset();
}

public enum eDebuggerView
{
    Source,
    Locals,
    Globals,
    Watch,
    Instance,
    AllInstances,
    SelectedInstance,
    ResourceView,
    Callstack,
    SurfacesAndTextures,
    Graph,
    Profiler,
    Buffers,
    RenderState
}

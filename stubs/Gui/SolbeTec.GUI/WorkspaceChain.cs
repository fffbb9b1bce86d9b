// Stands in for the GUI toolkit's workspace chain (SolbeTec.GUI.WorkspaceChain): the editor windows docked one
// after another in a workspace, from the chain's root window.
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.GUI
{
    public class WorkspaceChain
    {
        public TabItem Workspace { get; }
        public List<GUIBase> Windows { get; } = new List<GUIBase>();

        public WorkspaceChain(GUIBase _root, TabItem _workspace)
        {
            Workspace = _workspace;
            Windows.Add(_root);
        }

        /// <summary>Puts the chain's windows back as the saved info lists them (the ones still open).</summary>
        public void RestoreWorkspaceChainInfo(WorkspaceChainInfo _info)
        {
        }
    }
}

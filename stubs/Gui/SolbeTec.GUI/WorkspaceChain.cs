// Stands in for the GUI toolkit's chain of windows a workspace's zone holds (SolbeTec.GUI.WorkspaceChain).
namespace SolbeTec.GUI
{
    public static class WorkspaceChain
    {
        /// <summary>The first window at or below the gadget (depth first), or null.</summary>
        public static Window GetFirstWindow(GUIBase _gadget) => _gadget as Window ?? _gadget?.Descendants().OfType<Window>().FirstOrDefault();
    }
}

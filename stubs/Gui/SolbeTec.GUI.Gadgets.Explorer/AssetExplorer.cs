// Stands in for the GUI toolkit's asset explorer popup (SolbeTec.GUI.Gadgets.Explorer.AssetExplorer).
namespace SolbeTec.GUI.Gadgets.Explorer
{
    public class AssetExplorer : GUIBase
    {
    }
}

// Stands in for the GUI toolkit's asset explorer popup (SolbeTec.GUI.Gadgets.Explorer.AssetExplorer).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets.Explorer
{
    public class AssetExplorer : PopupWindow
    {
    }
}

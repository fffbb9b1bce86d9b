using static SolbeTec.Core.Utils.Language;
using SolbeTec.DnD;
using SolbeTec.DnD.Definitions;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
namespace SolbeTec.Plugins.GMLVisual.Utils
{
    /// <summary>
    /// used by draggable items to determine where they are being dropped in a list of blocks, whether at the start / middle / end
    /// </summary>
    public enum eDropZone
    {
        /// <summary>
        /// Not over any drop position, so a release there inserts nothing. Above and Below place
        /// the item beside the target block, and Inside places it within that block.
        /// </summary>
        None,
        Above,
        Below,
        Inside
    }
}

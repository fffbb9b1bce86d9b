using SolbeTec.DnD.Definitions;
using SolbeTec.DnD.Styling;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using static SolbeTec.Core.Utils.Language;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Styles;
using System.Reflection.Emit;

namespace SolbeTec.Plugins.GMLVisual.Utils
{
    /// <summary>
    /// used to determine at a given point in time what is expected to be applied to an input if it is dropped
    /// </summary>
    public enum eApplyToInput
    {
        /// <summary>
        /// Nothing is applied to the input on drop. This is the state when no drop target is
        /// active.
        /// </summary>
        None,
        /// <summary>
        /// the item is being dropped TO an input, which will set the text
        /// </summary>
        Item,
        /// <summary>
        /// the item is being dropped AFTER an input, which will insert code after that expression / text
        /// </summary>
        Expression
    }
}

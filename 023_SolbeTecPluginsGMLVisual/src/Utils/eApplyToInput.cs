using SolbeTec.DnD.Definitions;
using SolbeTec.DnD.Instancing;
using SolbeTec.DnD.Styling;
using SolbeTec.DnD.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Controls;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Core.Events;
using static SolbeTec.Core.Utils.Language;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Styles;
using SolbeTec.GUI.Interfaces;
using SolbeTec.Core.Alerts;
using System.Reflection.Emit;
using SolbeTec.Plugins.GMLVisual.Resources;
using ArgumentType = SolbeTec.DnD.Definitions.ArgumentType;
using SolbeTec.GUI.Extensions;
using SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox.SettingsTypes;
using SolbeTec.DnD.Plugins.Interfaces;
using SolbeTec.Plugins.GMLVisual.Utils.UndoStacks;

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

/*
 * Lists the display states of a toolbox action: normal, empty, unavailable, hovered and active.
 * Only the values are declared here, with no behaviour attached.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using SolbeTec.Core;
using static SolbeTec.Core.Utils.Language;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Graphics;
using SolbeTec.DnD;
using SolbeTec.DnD.Definitions;
using SolbeTec.Plugins.GMLVisual.Utils;
using SolbeTec.GUI.Styles;
namespace SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox
{
    public enum eActionState
    {
        Normal,
        Empty,
        Unavailable,
        Hover,
        Active
    }
}

/*
 * Declares the callback signature used to report that a comment's text has changed, passing the
 * DnDComment and its new text.
 */
using static SolbeTec.Core.Utils.Language;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.GMLVisual.Utils;
using SolbeTec.Core.Utils;
using SolbeTec.DnD.Definitions;
using SolbeTec.DnD.Styling;
using SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox;
using SolbeTec.Core;
using SolbeTec.Graphics;

namespace SolbeTec.Plugins.GMLVisual.Gadgets
{
    public delegate void CommentChanged(DnDComment _comment, string _text);

}

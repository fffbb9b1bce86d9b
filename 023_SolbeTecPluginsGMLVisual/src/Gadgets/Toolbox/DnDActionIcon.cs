/*
 * A GUI element whose look comes entirely from a named style. SetState picks the style from the
 * action state, so one instance can be restyled before each draw and paint any button's
 * background. The _outline flag gives the outline variant, and SetState sets the state to Empty at
 * the end of construction.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;

namespace SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox
{
    class DnDActionIcon : GUIBase
    {
        public DnDActionIcon(bool _outline)
        {
            StyleName = "dnd_action";

            if (_outline)
            {
                StyleName = "dnd_action_outline";
            }
            
            SetState(eActionState.Empty);
        }

        /// <summary>
        /// Each known state maps to its own style name; a value not listed leaves the current
        /// StyleName unchanged.
        /// </summary>
        public void SetState(eActionState _state)
        {
            switch (_state)
            {
            case eActionState.Empty:
                StyleName = "dnd_action_empty";
                break;
            case eActionState.Unavailable:
                StyleName = "dnd_action_unavailable";
                break;
            case eActionState.Normal:
                StyleName = "dnd_action_normal";
                break;
            case eActionState.Hover:
                StyleName = "dnd_action_hover";
                break;
            case eActionState.Active:
                StyleName = "dnd_action_active";
                break;
            }
        }
    }
}

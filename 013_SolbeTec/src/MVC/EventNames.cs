/*
 * Turns an event's type and number into a language key for its short display name, plus any raw
 * text to substitute into it and any prefix key, then combines them into localised text through
 * Language. Many sub-types are named by GMX.EventNames helpers. Event icons are mapped to relative
 * paths under the event icon folder.
 */
using System;
using System.Text;
using SolbeTec.Core.Utils;
using SolbeTec.GMX;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVC
{
    public class EventNames
    {
        /// <summary>
        /// A missing collision object becomes an empty string rather than null.
        /// </summary>
        public static string GetShortName(GMEvent_View _event, out string _locName2, out string _unlocalised)
        {
            return GetShortName(_event.eventtype, _event.enumb, _event.collisionObjectView == null ? String.Empty : _event.collisionObjectView.name, out _locName2, out _unlocalised);
        }

        /// <summary>
        /// Returns a language key and never null: unmatched event types, and helpers returning
        /// null, fall back to "Event_Unknown". _unlocalised carries text for the key's format
        /// argument and _locName2 a key whose text goes in front; each stays null unless its case
        /// sets it.
        /// </summary>
        public static string GetShortName(
            int _eventType,
            int _enumb,
            string _collisionObjectName,
            out string _locName2,
            out string _unlocalised)
        {
            _unlocalised = null;
            _locName2 = null;
            String name = null;

            switch (_eventType)
            {
                case GMEvent._EV_CREATE:
                    name = "Event_Create";
                    break;

                case GMEvent._EV_DESTROY:
                    name = "Event_Destroy";
                    break;

                case GMEvent._EV_CLEAN_UP:
                    name = "Event_CleanUp";
                    break;

                // The alarm number is the format argument, e.g. enumb 3 gives "3".
                case GMEvent._EV_ALARM:
                    name = "Event_AlarmN";
                    _unlocalised = _enumb.ToString();
                    break;

                case GMEvent._EV_STEP:
                    name = GMX.EventNames.GetStepEventName(_enumb);
                    break;

                // The collision key takes the other object's name as its argument.
                case GMEvent._EV_COLLISION:
                    name = "_Argument0";
                    _unlocalised = _collisionObjectName;
                    break;

                // The three key event kinds share one name lookup and differ only in their prefix
                // key.
                case GMEvent._EV_KEYBOARD:
                    _locName2 = "Event_KeyDown_Short";
                    name = GMX.EventNames.GetKeyboardEventName(_enumb, out _unlocalised);
                    break;

                case GMEvent._EV_MOUSE:
                    name = GMX.EventNames.GetMouseEventName(_enumb);
                    break;

                case GMEvent._EV_OTHER:
                    name = GMX.EventNames.GetOtherEventName(_enumb, out _unlocalised);
                    break;

                case GMEvent._EV_DRAW:
                    name = GMX.EventNames.GetDrawEventName(_enumb);
                    break;

                case GMEvent._EV_KEYPRESS:
                    _locName2 = "Event_KeyPress_Short";
                    name = GMX.EventNames.GetKeyboardEventName(_enumb, out _unlocalised);
                    break;

                case GMEvent._EV_KEYRELEASE:
                    _locName2 = "Event_KeyRelease_Short";
                    name = GMX.EventNames.GetKeyboardEventName(_enumb, out _unlocalised);
                    break;
                case GMEvent._EV_GESTURE:
                    name = GMX.EventNames.GetGestureEventName(_enumb);
                    break;
                default:
                    break;
            }

            if (name == null)
            {
                name = "Event_Unknown";
            }

            return name;
        }

        public static string GetLocalisedShortName(GMEvent_Controller _event)
        {
            return GetLocalisedShortName(_event.view);
        }

        /// <summary>
        /// Looks up the key, formats it with the unlocalised text when there is any, then puts the
        /// second key's text in front; for a key press that is the KeyPress prefix followed by the
        /// formatted key name.
        /// </summary>
        public static string GetLocalisedShortName(GMEvent_View _event)
        {
            String locName2;
            String unlocalised;

            String text = Language.GetString(GetShortName(_event, out locName2, out unlocalised));

            if (unlocalised != null)
            {
                // NOTE: This expects the unlocalised parts come first in each string //
                text = string.Format(text, unlocalised);
            }

            if (locName2 != null)
            {
                // Concatenate two language strings //
                text = Language.GetString(locName2) + text;
            }

            return text;
        }

        /// <summary>
        /// Returns null when no icon is known for the event, otherwise the event icon folder
        /// combined with the icon name.
        /// </summary>
        public static string GetEventIconPath(int _eventType, int _enumb)
        {
            String icon = GMX.EventNames.GetEventIcon(_eventType, _enumb);
            if (String.IsNullOrEmpty(icon))
            {
                return null;
            }

            return FileAPIPath.Combine("ResourceIcons/EventIcons", icon);
        }
    }
}

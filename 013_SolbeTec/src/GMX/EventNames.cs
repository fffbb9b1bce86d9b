using System;

namespace SolbeTec.GMX
{
    /// <summary>
    /// The 1.x/2.2 object event types by number:
    /// the same numbering as EventToString's type names.
    /// </summary>
    public static class GMEvent
    {
        public const int _EV_CREATE = 0;
        public const int _EV_DESTROY = 1;
        public const int _EV_ALARM = 2;
        public const int _EV_STEP = 3;
        public const int _EV_COLLISION = 4;
        public const int _EV_KEYBOARD = 5;
        public const int _EV_MOUSE = 6;
        public const int _EV_OTHER = 7;
        public const int _EV_DRAW = 8;
        public const int _EV_KEYPRESS = 9;
        public const int _EV_KEYRELEASE = 10;
        public const int _EV_TRIGGER = 11;
        public const int _EV_CLEAN_UP = 12;
        public const int _EV_GESTURE = 13;
    }

    /// <summary>
    /// Language keys of the event sub-kinds (used by
    /// SolbeTec.MVC.EventNames): "Event_" + the event type's name + "_" + the
    /// sub-kind number (Event_Draw_0, Event_Other_4). A key event names its key in _unlocalised
    /// (a letter or digit as itself, else its key code) under the key "_Argument0".
    /// </summary>
    public static class EventNames
    {
        static string Key(int _eventType, int _enumb) => "Event_" + EventToString.GetEventTypeName(_eventType) + "_" + _enumb;

        public static string GetStepEventName(int _enumb) => Key(GMEvent._EV_STEP, _enumb);

        public static string GetDrawEventName(int _enumb) => Key(GMEvent._EV_DRAW, _enumb);

        public static string GetMouseEventName(int _enumb) => Key(GMEvent._EV_MOUSE, _enumb);

        public static string GetGestureEventName(int _enumb) => Key(GMEvent._EV_GESTURE, _enumb);

        public static string GetOtherEventName(int _enumb, out string _unlocalised)
        {
            _unlocalised = null;
            return Key(GMEvent._EV_OTHER, _enumb);
        }

        public static string GetKeyboardEventName(int _enumb, out string _unlocalised)
        {
            _unlocalised = ((_enumb >= 'A' && _enumb <= 'Z') || (_enumb >= '0' && _enumb <= '9')) ? ((char)_enumb).ToString() : _enumb.ToString();
            return "_Argument0";
        }

        /// <summary>The icon file of an event type (under ResourceIcons/EventIcons).</summary>
        public static string GetEventIcon(int _eventType, int _enumb)
        {
            return EventToString.GetEventTypeName(_eventType) + ".png";
        }
    }
}

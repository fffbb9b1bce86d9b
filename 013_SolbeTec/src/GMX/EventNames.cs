using System;

namespace SolbeTec.GMX
{
    /// <summary>
    /// The 1.x/2.2 object event types by number (no file declares them; written from their callers):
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
    /// Language keys of the event sub-kinds (no file declares them; written from
    /// SolbeTec.MVC.EventNames, their caller). A helper returns null for a sub-kind it does not
    /// know, which the caller shows as "Event_Unknown"; the parts that are not language text (a key
    /// name, a user event number) come back in _unlocalised for the key's argument 0.
    /// </summary>
    public static class EventNames
    {
        public static string GetStepEventName(int _enumb)
        {
            switch (_enumb)
            {
                case 0: return "Event_Step";
                case 1: return "Event_BeginStep";
                case 2: return "Event_EndStep";
                default: return null;
            }
        }

        public static string GetDrawEventName(int _enumb)
        {
            switch (_enumb)
            {
                case 0: return "Event_Draw";
                case 64: return "Event_DrawGUI";
                case 65: return "Event_Resize";
                case 72: return "Event_DrawBegin";
                case 73: return "Event_DrawEnd";
                case 74: return "Event_DrawGUIBegin";
                case 75: return "Event_DrawGUIEnd";
                case 76: return "Event_PreDraw";
                case 77: return "Event_PostDraw";
                default: return null;
            }
        }

        /// <summary>The key's name goes in _unlocalised: a letter or digit as itself, else its virtual key number.</summary>
        public static string GetKeyboardEventName(int _enumb, out string _unlocalised)
        {
            switch (_enumb)
            {
                case 0: _unlocalised = null; return "Event_NoKey";
                case 1: _unlocalised = null; return "Event_AnyKey";
            }
            _unlocalised = ((_enumb >= 'A' && _enumb <= 'Z') || (_enumb >= '0' && _enumb <= '9')) ? ((char)_enumb).ToString() : _enumb.ToString();
            return "_Argument0";
        }

        public static string GetMouseEventName(int _enumb)
        {
            string[] names = { "LeftButton", "RightButton", "MiddleButton", "NoButton", "LeftPressed", "RightPressed", "MiddlePressed",
                "LeftReleased", "RightReleased", "MiddleReleased", "MouseEnter", "MouseLeave" };
            if (_enumb >= 0 && _enumb < names.Length) return "Event_" + names[_enumb];
            switch (_enumb)
            {
                case 50: return "Event_GlobalLeftButton";
                case 51: return "Event_GlobalRightButton";
                case 52: return "Event_GlobalMiddleButton";
                case 53: return "Event_GlobalLeftPressed";
                case 54: return "Event_GlobalRightPressed";
                case 55: return "Event_GlobalMiddlePressed";
                case 56: return "Event_GlobalLeftReleased";
                case 57: return "Event_GlobalRightReleased";
                case 58: return "Event_GlobalMiddleReleased";
                case 60: return "Event_MouseWheelUp";
                case 61: return "Event_MouseWheelDown";
                default: return null;
            }
        }

        /// <summary>User events (10 to 25) give their number in _unlocalised.</summary>
        public static string GetOtherEventName(int _enumb, out string _unlocalised)
        {
            _unlocalised = null;
            string[] names = { "OutsideRoom", "IntersectBoundary", "GameStart", "GameEnd", "RoomStart", "RoomEnd", "NoMoreLives",
                "AnimationEnd", "EndOfPath", "NoMoreHealth" };
            if (_enumb >= 0 && _enumb < names.Length) return "Event_" + names[_enumb];
            if (_enumb >= 10 && _enumb <= 25) { _unlocalised = (_enumb - 10).ToString(); return "Event_UserN"; }
            if (_enumb >= 40 && _enumb <= 47) { _unlocalised = (_enumb - 40).ToString(); return "Event_OutsideViewN"; }
            if (_enumb >= 50 && _enumb <= 57) { _unlocalised = (_enumb - 50).ToString(); return "Event_IntersectViewN"; }
            switch (_enumb)
            {
                case 58: return "Event_AnimationUpdate";
                case 59: return "Event_AnimationEvent";
                case 60: return "Event_AsyncImageLoaded";
                case 62: return "Event_AsyncHTTP";
                case 63: return "Event_AsyncDialog";
                case 66: return "Event_AsyncIAP";
                case 67: return "Event_AsyncCloud";
                case 68: return "Event_AsyncNetworking";
                case 69: return "Event_AsyncSteam";
                case 70: return "Event_AsyncSocial";
                case 71: return "Event_AsyncPushNotification";
                case 72: return "Event_AsyncSaveLoad";
                case 73: return "Event_AsyncAudioRecording";
                case 74: return "Event_AsyncAudioPlayback";
                case 75: return "Event_AsyncSystem";
                default: return null;
            }
        }

        public static string GetGestureEventName(int _enumb)
        {
            string[] names = { "Tap", "DoubleTap", "DragStart", "Dragging", "DragEnd", "Flick", "PinchStart", "PinchIn", "PinchOut",
                "PinchEnd", "RotateStart", "Rotating", "RotateEnd" };
            if (_enumb >= 0 && _enumb < names.Length) return "Event_Gesture" + names[_enumb];
            if (_enumb >= 64 && _enumb < 64 + names.Length) return "Event_GlobalGesture" + names[_enumb - 64];
            return null;
        }

        /// <summary>The icon file of an event type (under ResourceIcons/EventIcons).</summary>
        public static string GetEventIcon(int _eventType, int _enumb)
        {
            return EventToString.GetEventTypeName(_eventType) + ".png";
        }
    }
}

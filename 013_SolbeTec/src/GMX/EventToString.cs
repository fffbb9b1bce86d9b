namespace SolbeTec.GMX
{
    /// <summary>
    /// Names of object events as their code files are named:
    /// "TYPE_NUMBER", e.g. Create_0, Alarm_3, Step_2; a collision event is named after
    /// the object it collides with: Collision_NAME.
    /// </summary>
    public static class EventToString
    {
        private static readonly string[] ms_typeNames =
        {
            "Create", "Destroy", "Alarm", "Step", "Collision", "Keyboard", "Mouse", "Other", "Draw",
            "KeyPress", "KeyRelease", "Trigger", "CleanUp", "Gesture", "PreCreate",
        };

        public const int CollisionEvent = GMEvent._EV_COLLISION;

        public static string GetEventTypeName(int _eventType)
        {
            return (_eventType >= 0 && _eventType < ms_typeNames.Length) ? ms_typeNames[_eventType] : "Event" + _eventType;
        }

        /// <summary>The event type of the name (as a code file names it: Create, Alarm, Collision...); -1 when it names none.</summary>
        public static int GetEventNumFromString(string _name) => System.Array.IndexOf(ms_typeNames, _name);

        public static string GetEventName_Simple(int _eventType, int _eventNum, string _collisionObjectName)
        {
            if (_eventType == CollisionEvent)
                return GetEventTypeName(_eventType) + "_" + _collisionObjectName;
            return GetEventTypeName(_eventType) + "_" + _eventNum;
        }
    }
}

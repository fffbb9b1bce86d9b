using System;
using SolbeTec.GMX;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Display names and icons of a model event (used by
    /// GMEvent). The name is a language key "Event_TYPE"; the event number, or the
    /// collision object's name, goes in _unlocalised. (SolbeTec.MVC.EventNames does the same for
    /// the 2.2 format's event views.)
    /// </summary>
    public static class EventNames
    {
        public static string GetShortName(GMEvent _event, out string _locName2, out string _unlocalised)
        {
            _locName2 = null;
            _unlocalised = _event.eventType == EventToString.CollisionEvent
                ? (_event.collisionObjectId?.name ?? String.Empty)
                : _event.eventNum.ToString();
            return "Event_" + EventToString.GetEventTypeName(_event.eventType);
        }

        public static string GetEventIconPath(int _eventType, int _enumb) => MVC.EventNames.GetEventIconPath(_eventType, _enumb);
    }
}

using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.User.Notifications
{
    /// <summary>A message the IDE shows the user in its notifications list.</summary>
    public class Notification
    {
        public string Key { get; }
        public string Message { get; }

        public Notification(string _key, string _message)
        {
            Key = _key;
            Message = _message;
        }

        public override string ToString() => Message;
    }

    /// <summary>The IDE's notifications: each one added is listed and written to the IDE console.</summary>
    public static class NotificationManager
    {
        private static readonly List<Notification> ms_notifications = new List<Notification>();

        public static IReadOnlyList<Notification> Notifications => ms_notifications;

        public static Notification CreateNotification(string _key, string _message) => new Notification(_key, _message);

        public static void AddNotification(Notification _notification)
        {
            ms_notifications.Add(_notification);
            StudioConsole.WriteLine(_notification.Message);
        }
    }
}

using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins;

namespace SolbeTec.User.Notifications
{
    /// <summary>
    /// A notice for the user (no file declares the class; written from its callers): a title (a localisation key)
    /// and a message (a localisation key, its places filled from its arguments, or a plain text) and the command that
    /// acting on it runs, with its arguments. Shown as a small window of its own: "open" runs the command and closes the notice,
    /// "dismiss" closes it.
    /// </summary>
    public class Notification : Window
    {
        public string Command { get; }
        public object[] CommandArgs { get; }
        /// <summary>The message as shown.</summary>
        public string Message => FindGadget<Label>("message")?.DisplayText;

        public Notification(string _title, string _message, string[] _messageArgs, string _command, object[] _commandArgs, bool _localised = true)
        {
            LayoutID = new LayoutID("notification");
            LocalisationCaption = _title;
            Command = _command;
            CommandArgs = _commandArgs ?? new object[0];
            AddGadget(new Label(_localised ? null : _message) { LayoutID = new LayoutID("message"), LocalisationCaption = _localised ? _message : null, LocalisationArguments = _messageArgs });
            var open = new Button("open") { LocalisedLabel = "Notification_Open" };
            open.OnButtonClick.DoEveryTime(() =>
            {
                Close();
                if (!string.IsNullOrEmpty(Command))
                    Plugins.Command.execute(Command, CommandArgs);
            });
            AddGadget(open);
            var dismiss = new Button("dismiss") { LocalisedLabel = "Notification_Dismiss" };
            dismiss.OnButtonClick.DoEveryTime(() => Close());
            AddGadget(dismiss);
        }
    }

    /// <summary>The IDE's notices (no file declares the class; written from its callers): each one added is shown and written to the IDE console.</summary>
    public static class NotificationManager
    {
        private static readonly List<Notification> ms_notifications = new List<Notification>();

        /// <summary>The notices shown and not closed yet.</summary>
        public static IReadOnlyList<Notification> Notifications => ms_notifications.FindAll(_n => !_n.Destroyed);

        public static Notification CreateLocalisedNotification(string _title, string _message, string[] _messageArgs, string _command, object[] _commandArgs = null)
        {
            return new Notification(_title, _message, _messageArgs, _command, _commandArgs);
        }

        /// <summary>A notice whose message is plain text.</summary>
        public static Notification CreateNotification(string _title, string _message, string _command = null, object[] _commandArgs = null)
        {
            return new Notification(_title, _message, null, _command, _commandArgs, false);
        }

        public static void AddNotification(Notification _notification)
        {
            ms_notifications.Add(_notification);
            IDE.WindowManager.AddWindow(_notification);
            StudioConsole.WriteLine(_notification.Message);
        }
    }
}

// Stands in for the GUI toolkit's message box (SolbeTec.MessageDialog; the class's own file is
// 013_SolbeTec/src/MessageDialog.cs): a window with a title, a message and an OK button that closes it.
namespace SolbeTec
{
    public partial class MessageDialog : DialogBase
    {
        private MessageDialog(string _caption, string _message, string[] _args, Action _onClose, string _layout = "MessageDialog")
            : base(_layout, _caption, _message, _args)
        {
            AddButton("ok", "OK", () => _onClose?.Invoke());
        }

        private static MessageDialog Show(string _caption, string _message, string[] _args, Action _onClose = null) => new MessageDialog(_caption, _message, _args, _onClose);

        /// <summary>A warning, shown at once or after the current frame (delayed: the same headless), that a preference could
        /// stop from showing (_width: its width).</summary>
        public static MessageDialog ShowWarning(string _caption, string _message, string[] _args = null, bool delayed = false, string _preference = null, int _width = -1) => Show(_caption, _message, _args);

        /// <summary>A success message whose places the strings given fill.</summary>
        public static MessageDialog ShowSuccess(string _caption, string _message, params string[] _args) => Show(_caption, _message, _args);

        /// <summary>A message box of the named layout (its buttons beyond OK are not made headless).</summary>
        public static MessageDialog ShowLayout(string _layout, string _caption, string _message, params string[] _args) =>
            new MessageDialog(_caption, _message, _args, null, _layout);

        /// <summary>A warning whose caption and message are shown as given (not localisation keys).</summary>
        public static MessageDialog ShowUnlocalisedWarning(string _caption, string _message) => new MessageDialog(_caption, _message.Replace("{", "{{").Replace("}", "}}"), Array.Empty<string>(), null);
    }
}

// Stands in for the GUI toolkit's message box (SolbeTec.MessageDialog; the class's own file is
// 013_SolbeTec/src/MessageDialog.cs): a window with a title, a message and an OK button that closes it.
namespace SolbeTec
{
    public partial class MessageDialog : DialogBase
    {
        private MessageDialog(string _caption, string _message, string[] _args, Action _onClose)
            : base("MessageDialog", _caption, _message, _args)
        {
            AddButton("ok", "OK", () => _onClose?.Invoke());
        }

        private static MessageDialog Show(string _caption, string _message, string[] _args, Action _onClose = null) => new MessageDialog(_caption, _message, _args, _onClose);

        /// <summary>A warning whose caption and message are shown as given (not localisation keys).</summary>
        public static MessageDialog ShowUnlocalisedWarning(string _caption, string _message) => new MessageDialog(_caption, _message.Replace("{", "{{").Replace("}", "}}"), Array.Empty<string>(), null);
    }
}

// Stands in for the GUI toolkit's message box (SolbeTec.MessageDialog; the class's own file is
// 013_SolbeTec/src/MessageDialog.cs): a window with a title, a message and an OK button that closes it.
namespace SolbeTec
{
    public partial class MessageDialog : DialogBase
    {
        private MessageDialog(string _caption, string _message, string[] _args)
            : base("MessageDialog", _caption, _message, _args)
        {
            AddButton("ok", "OK", () => { });
        }

        private static MessageDialog Show(string _caption, string _message, string[] _args) => new MessageDialog(_caption, _message, _args);

        /// <summary>A warning, modal or not, that a preference could stop from showing (_width: its width).</summary>
        public static MessageDialog ShowWarning(string _caption, string _message, string[] _args, bool _modal, string _preference = null, int _width = -1) => Show(_caption, _message, _args);

        public static MessageDialog ShowSuccess(string _caption, string _message, params string[] _args) => Show(_caption, _message, _args);

        public static MessageDialog ShowSuccess(string _caption, string _message, string[] _args, bool _modal) => Show(_caption, _message, _args);

        /// <summary>A warning whose message is given as it is (not a localisation key).</summary>
        public static MessageDialog ShowUnlocalisedWarning(string _caption, string _message)
        {
            var dialog = Show(_caption, null, null);
            dialog.SetText(null, _message);
            return dialog;
        }
    }
}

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

        /// <summary>As ShowWarning; the user is never offered "don't show again" here (_dontShowAgainPref).</summary>
        public static MessageDialog ShowWarning(string _caption, string _message, string[] _args, bool _modal, string _dontShowAgainPref, int _width = -1) => Show(_caption, _message, _args);
    }
}

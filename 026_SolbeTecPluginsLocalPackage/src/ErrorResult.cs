/*
 * Holds an error message and an optional single argument. MessageArgs stays null when no argument
 * is given, and JobQueue.ShowErrorDialog reads both.
 */
namespace SolbeTec.Plugins.LocalPackage
{
    internal class ErrorResult
    {
        public string Message;
        public string[] MessageArgs;

        public ErrorResult(string _msg, string _arg = null)
        {
            Message = _msg;
            if (_arg != null)
            {
                MessageArgs = new string[] { _arg };
            }
        }
    }
}

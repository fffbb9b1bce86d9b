/*
 * Routes warning, error, fatal error, debug, info and IDE-style messages through replaceable
 * static delegates, so callers can report a message without knowing where it ends up. Each Show
 * method only forwards its arguments to the matching on... field. SetDefaultMessageFunctions fills
 * all six fields with console writers, and a host can overwrite any of them afterwards to send
 * messages elsewhere.
 */
using System;

namespace SolbeTec.Resources
{
    public static class MessageIO
    {
        public delegate void ShowWarningDelegate(string _message);
        public delegate void ShowErrorDelegate(string _message);
		public delegate void ShowFatalErrorDelegate(string _message);
		public delegate void ShowDebugInfoDelegate(string _message);
        public delegate void ShowInfoDelegate(string _message);
        public enum IDEMessageType
        {
            Warning,
            Error,
            FatalError,
            Debug,
            Info
        }
        /// <summary>
        /// Besides the text, an IDE message carries a severity from IDEMessageType, a title and
        /// extra argument strings for the handler to use.
        /// </summary>
        public delegate void ShowIDEMessageDelegate(IDEMessageType _type, string _title, string _message, string[] _args);

        public static ShowWarningDelegate onShowWarning;
        public static ShowErrorDelegate onShowError;
		public static ShowFatalErrorDelegate onShowFatalError;
		public static ShowDebugInfoDelegate onShowDebugInfo;
        public static ShowInfoDelegate onShowInfo;
        public static ShowIDEMessageDelegate onShowIDEMessage;

        /// <summary>
        /// Each Show method calls its delegate directly, so the matching field must be assigned
        /// first, either by SetDefaultMessageFunctions or by the host; invoking an unassigned
        /// delegate throws NullReferenceException.
        /// </summary>
        public static void ShowWarning(string _message)
        {
            onShowWarning(_message);
        }

        public static void ShowError(string _message)
        {
            onShowError(_message);
        }

        public static void ShowFatalError(string _message)
        {
            onShowFatalError(_message);
        }

        public static void ShowDebugInfo(string _message)
        {
            onShowDebugInfo(_message);
        }

        public static void ShowInfo(string _message)
        {
            onShowInfo(_message);
        }

        public static void ShowIDEMessage(IDEMessageType _type, string _title, string _message, string[] _args)
        {
            onShowIDEMessage(_type, _title, _message, _args);
        }

        public static void SetDefaultMessageFunctions()
        {
            onShowWarning   = (string _message) => { Console.WriteLine("Core Resources : Warning - " + _message); };
            onShowError     = (string _message) => { Console.WriteLine("Core Resources : Error - " + _message); };
            onShowFatalError = (string _message) => { Console.WriteLine("Core Resources : Fatal Error - " + _message); };
            onShowDebugInfo = (string _message) => { Console.WriteLine("Core Resources : Debug Info - " + _message); };
            onShowInfo      = (string _message) => { Console.WriteLine("Core Resources : Info - " + _message); };
            onShowIDEMessage= (IDEMessageType _type, string _title, string _message, string[] _args) => 
            { 
                // The arguments are joined with commas inside brackets, so title "Build", message
                // "failed" and args {"a","b"} print as "Core Resources : IDE Message - Build :
                // failed ( a, b )"; the severity is not printed.
                Console.WriteLine("Core Resources : IDE Message - " + _title + " : " + _message + " ( " + String.Join(", ", _args) + " )"); 
            };
        }
    } // end of MessageIO class
}  // end of namespace SolbeTec.Resources

/*
 * Routes core-library messages to whatever handlers the host assigns to the static on* delegates.
 * Each Show* method forwards straight to its delegate without a null check. The hooks must
 * therefore be set, by the host or by SetDefaultMessageFunctions, before any message is sent, or
 * the call throws NullReferenceException.
 */
using System;
using System.Linq;

namespace SolbeTec.ResourcesAUG23
{
    public static class MessageIO
    {
        /// <summary>
        /// Backed by int with implicit values from Warning=0 through Info=4, so reordering the
        /// members changes their numbers.
        /// </summary>
        public enum IDEMessageType : int {
            Warning,
            Error,
            FatalError,
            Debug,
            Info
        }

        // These functions should be replaced by the app using the ProjectFile system

        public delegate void ShowInfoDelegate(string _message);
        /// <summary>
        /// These are public fields rather than events: assigning one replaces any earlier handler,
        /// and += adds to the multicast delegate.
        /// </summary>
        public static ShowInfoDelegate onShowInfo;

        public delegate void ShowWarningDelegate(string _message);
        public static ShowWarningDelegate onShowWarning;

        public delegate void ShowDebugInfoDelegate(string _message);
        public static ShowDebugInfoDelegate onShowDebugInfo;

        public delegate void ShowErrorDelegate(string _message);
        public static ShowErrorDelegate onShowError;

        public delegate void ShowFatalErrorDelegate(string _message);
        public static ShowFatalErrorDelegate onShowFatalError;

        public delegate void ShowIDEMessageDelegate(IDEMessageType _type, string _title, string _message, string[] _args);
        public static ShowIDEMessageDelegate onShowIDEMessage;
    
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

        /// <summary>
        /// Console fallbacks that prefix each message with its kind; calling this overwrites any
        /// handlers already assigned.
        /// </summary>
        public static void SetDefaultMessageFunctions() {

            onShowWarning = _message => Console.WriteLine($"Core Resources : Warning - {_message}");
            onShowError = _message => Console.WriteLine($"Core Resources : Error - {_message}");
            onShowFatalError = _message => Console.WriteLine($"Core Resources : Fatal Error - {_message}");
            onShowDebugInfo = _message => Console.WriteLine($"Core Resources : Debug Info - {_message}");
            onShowInfo = _message => Console.WriteLine($"Core Resources : Info - {_message}");
            // String.Join throws on a null array, so this default needs a non-null _args; an empty
            // array is fine.
            onShowIDEMessage = (_type, _title, _message, _args) => Console.WriteLine($"Core Resources : IDE Message - {_title} : {_message} ( {String.Join(", ", _args)} )");
        }
    }
}

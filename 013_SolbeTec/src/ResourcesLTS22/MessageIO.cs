/*
 * Routes user-facing messages through replaceable static delegates, so the host decides how
 * warnings, errors and IDE messages are shown. SetDefaultMessageFunctions installs console
 * versions that prefix each message with its severity. The hooks stay null until that method runs
 * or the host assigns them, and every Show* wrapper invokes its hook without a null check, so a
 * call made too early throws NullReferenceException.
 */
using System;

namespace SolbeTec.ResourcesLTS22
{
	public static class MessageIO
	{
		public delegate void       ShowWarningDelegate(string _message);
		public static ShowWarningDelegate   onShowWarning;

		public delegate void       ShowErrorDelegate(string _message);
		public static ShowErrorDelegate     onShowError;

		public delegate void       ShowFatalErrorDelegate(string _message);
		public static ShowFatalErrorDelegate onShowFatalError;

		public delegate void		ShowDebugInfoDelegate(string _message);
		public static ShowDebugInfoDelegate onShowDebugInfo;

		public delegate void		ShowInfoDelegate(string _message);
		public static ShowInfoDelegate      onShowInfo;

		public delegate void            ShowIDEMessageDelegate(IDEMessageType _type, string _title, string _message, string[] _args);
		public static ShowIDEMessageDelegate   onShowIDEMessage;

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

		/// <summary>
		/// _type is passed to the hook; the default console version ignores it and prints only the
		/// title, message and arguments.
		/// </summary>
		public static void ShowIDEMessage(IDEMessageType _type, string _title, string _message, string[] _args)
		{
			onShowIDEMessage(_type, _title, _message, _args);
		}

		public enum IDEMessageType
		{
			Warning,
			Error,
			FatalError,
			Debug,
			Info
		}

		/// <summary>
		/// Overwrites any hooks already assigned, so a host that wants its own versions must assign
		/// them after this call.
		/// </summary>
		public static void SetDefaultMessageFunctions()
		{
			onShowWarning = (string _message) =>
			{
				Console.WriteLine("Core Resources : Warning - " + _message);
			};
			onShowError = (string _message) =>
			{
				Console.WriteLine("Core Resources : Error - " + _message);
			};
			onShowFatalError = (string _message) =>
			{
				Console.WriteLine("Core Resources : Fatal Error - " + _message);
			};
			onShowDebugInfo = (string _message) =>
			{
				Console.WriteLine("Core Resources : Debug Info - " + _message);
			};
			onShowInfo = (string _message) =>
			{
				Console.WriteLine("Core Resources : Info - " + _message);
			};
			onShowIDEMessage = (IDEMessageType _type, string _title, string _message, string[] _args) =>
			{
				// string.Join throws ArgumentNullException for a null array, so callers of the
				// default hook need to pass an empty array when there are no arguments.
				Console.WriteLine("Core Resources : IDE Message - " + _title + " : " + _message + " ( " + string.Join(", ", _args) + " )");
			};
		}
	}
}

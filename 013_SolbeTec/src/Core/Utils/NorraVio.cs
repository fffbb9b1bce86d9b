using System.Diagnostics;
using SolbeTec;
using System;
using System.Runtime.CompilerServices;

namespace SolbeTec.Core.Utils
{
	[DebuggerStepThrough]
	public static class NorraVio
	{
		/// <summary>
		/// Only logs a banner with the caller's member, file name and line; it does not stop the
		/// process.
		/// </summary>
		public static void BreakDebugger(
			string _reason = null,
			[CallerMemberName] string _caller = null, [CallerFilePath] string _filepath = null, [CallerLineNumber] int _line = 0)
		{
			Log.WriteLine(eLog.Developer, "####################################");
			// The file path is shortened to the bare file name without extension, e.g.
			// "C:\src\Foo.cs" logs as "Foo".
			Log.WriteLine(eLog.Developer, "Break in {0} ({1}:{2})", _caller, FileAPIPath.GetFileNameWithoutExtension(_filepath), _line);

			if (_reason != null)
			{
				Log.WriteLine(eLog.Developer, "Reason: " + _reason);
			}
			Log.WriteLine(eLog.Developer, "####################################");
		}

		/// <summary>Logs a banner (as BreakDebugger) when the condition does not hold.</summary>
		public static void Assert(bool _condition, string _reason = null,
			[CallerMemberName] string _caller = null, [CallerFilePath] string _filepath = null, [CallerLineNumber] int _line = 0)
		{
			if (!_condition)
				BreakDebugger("Assert failed" + (_reason != null ? ": " + _reason : ""), _caller, _filepath, _line);
		}

		/// <summary>Reports a layout that could not be made (or lacks a gadget the caller looks up).</summary>
		public static void MissingLayout(string _layout, string _context = null, [CallerMemberName] string _caller = null)
		{
			Log.WriteLine(eLog.Error, "Missing layout '{0}' ({1})", _layout, _context ?? _caller);
		}

		/// <summary>Reports a missing layout, with the source file and line that looked for it.</summary>
		public static void MissingLayout(string _layout, string _context, string _file, int _line)
		{
			Log.WriteLine(eLog.Error, "Missing layout '{0}' ({1}, {2}:{3})", _layout, _context, _file, _line);
		}

		public static void PrintException(string _message, Exception _e, [CallerMemberName] string _caller = null, [CallerFilePath] string _filepath = null, [CallerLineNumber] int _line = 0)
		{
			// Caller information here reflects PrintException itself, while the exception line
			// below carries the original caller.
			BreakDebugger("Exception - " + _message);

			Log.WriteLine(eLog.Critical, "{0}: {1} [{2}, {3}, {4}]", _message, _e, _caller, _filepath, _line);
		}
	}
}

/*
 * Wraps path-taking delegates so that each path argument is first rewritten to the casing found on
 * disk and then passed to the original delegate. Every Decorate overload replaces the caller's
 * delegate through ref with a closure over the old one, so decorating the same delegate twice
 * resolves its paths twice. Arguments that are not paths pass through unchanged. All resolution
 * goes through one shared CaseInsensitiveIO backed by the real file system.
 */
using System;

namespace SolbeTec.Resources
{
	public static class CaseInsensitiveDecoration
	{
		/// <summary>
		/// Shared by every ToCaseInsensitive call; its only field is the readonly adapter.
		/// </summary>
		public static readonly CaseInsensitiveIO CaseInsensitiveFileFinder = new CaseInsensitiveIO(new SystemIOAdapter());


		public static void Decorate<TResult>(ref Func<string, TResult> _innerFunc)
		{
			Func<string, TResult> oldFunc = _innerFunc;
			_innerFunc = (_path) => oldFunc(_path.ToCaseInsensitive());
		}


		public static void Decorate<TResult, TData>(ref Func<string, TData, TResult> _innerFunc)
		{
			Func<string, TData, TResult> oldFunc = _innerFunc;
			_innerFunc = (_path, _data) => oldFunc(_path.ToCaseInsensitive(), _data);
		}


		public static void Decorate<TResult>(ref Func<string, string, TResult> _innerFunc)
		{
			Func<string, string, TResult> oldFunc = _innerFunc;
			_innerFunc = (_from, _to) => oldFunc(_from.ToCaseInsensitive(), _to.ToCaseInsensitive());
		}


		public static void Decorate<TResult>(ref Func<string, string, string, TResult> _innerFunc)
		{
			Func<string, string, string, TResult> oldFunc = _innerFunc;
			// Only the first two strings are treated as paths; the third is forwarded as-is.
			_innerFunc = (_from, _to, arg) => oldFunc(_from.ToCaseInsensitive(), _to.ToCaseInsensitive(), arg);
		}


		public static void Decorate<TResult, TData1, TData2, TData3>(ref Func<string, TData1, TData2, TData3, TResult> _innerFunc)
		{
			Func<string, TData1, TData2, TData3, TResult> oldFunc = _innerFunc;
			_innerFunc = (_path, _arg1, _arg2, _arg3) => oldFunc(_path.ToCaseInsensitive(), _arg1, _arg2, _arg3);
		}



		public static string ToCaseInsensitive(this string _path)
		{
			return CaseInsensitiveFileFinder.FindEntryPlatformSafe(_path);
        }


	}
}

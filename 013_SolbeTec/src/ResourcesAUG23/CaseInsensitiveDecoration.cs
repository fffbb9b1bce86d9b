/*
 * Wraps path-taking delegates so that every path argument is first resolved through one shared
 * case-insensitive file finder before the wrapped delegate runs. Each Decorate overload takes the
 * caller's delegate variable by ref and replaces it in place with a lambda. That lambda maps the
 * path strings through ToCaseInsensitive and passes all other arguments through unchanged.
 */
using System;

namespace SolbeTec.ResourcesAUG23
{
    public static class CaseInsensitiveDecoration
    {
        public static readonly CaseInsensitiveIO CaseInsensitiveFileFinder = new CaseInsensitiveIO(new SystemIOAdapter());

        public static void Decorate<TResult>(ref Func<string, TResult> _innerFunc)
        {
            // C# lambdas cannot capture a ref parameter, so the current delegate is copied into a
            // local, and the new lambda calls that copy.
            var oldFunc = _innerFunc;
            _innerFunc = _path => oldFunc(ToCaseInsensitive(_path));
        }

        public static void Decorate<TResult, TData>(ref Func<string, TData, TResult> _innerFunc)
        {
            var oldFunc = _innerFunc;
            _innerFunc = (_path, _data) => oldFunc(ToCaseInsensitive(_path), _data);
        }

        public static void Decorate<TResult>(ref Func<string, string, TResult> _innerFunc)
        {
            var oldFunc = _innerFunc;
            _innerFunc = (_from, _to) => oldFunc(ToCaseInsensitive(_from), ToCaseInsensitive(_to));
        }

        public static void Decorate<TResult>(ref Func<string, string, string, TResult> _innerFunc)
        {
            var oldFunc = _innerFunc;
            // Only the first two strings are treated as paths; the third is passed on as given.
            _innerFunc = (_from, _to, arg) => oldFunc(ToCaseInsensitive(_from), ToCaseInsensitive(_to), arg);
        }
        
        public static void Decorate<TResult, TData1, TData2, TData3>(ref Func<string, TData1, TData2, TData3, TResult> _innerFunc)
        {
            var oldFunc = _innerFunc;
            _innerFunc = (_path, _arg1, _arg2, _arg3) => oldFunc(ToCaseInsensitive(_path), _arg1, _arg2, _arg3);
        }

        public static string ToCaseInsensitive(this string _path)
        {
            return CaseInsensitiveFileFinder.FindEntryPlatformSafe(_path);
        }
    }
}

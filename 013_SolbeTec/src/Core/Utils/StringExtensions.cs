using System;
using System.Linq;

namespace SolbeTec.Core.Utils
{
    /// <summary>Helpers on strings and types (no file declares them; written from their callers).</summary>
    public static class StringExtensions
    {
        /// <summary>The folder part of a path.</summary>
        public static string GetDirectoryName(this string _path) => FileAPIPath.GetDirectoryName(_path);

        /// <summary>The localised string of the key.</summary>
        public static string GetString(this string _key) => Language.GetString(_key);

        /// <summary>Runs the command of the name with the arguments.</summary>
        public static object execute(this string _command, params object[] _args) => SolbeTec.Plugins.Command.execute(_command, _args);

        /// <summary>Whether the type implements an interface of the name.</summary>
        public static bool Implements(this Type _type, string _interfaceName) => _type.GetInterfaces().Any(i => i.Name == _interfaceName);
    }
}

using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace WeldeNix.CodeLib
{
    /// <summary>Reads the resources embedded in the calling program.</summary>
    public static class Resource
    {
        /// <summary>A reader over the embedded resource of that full name, or null if there is none.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StreamReader GetStreamReader(string name)
        {
            Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(name);
            return stream == null ? null : new StreamReader(stream);
        }
    }
}

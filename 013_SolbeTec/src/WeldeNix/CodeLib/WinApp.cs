using System;
using System.IO;

namespace WeldeNix.CodeLib
{
    /// <summary>Facts about the running program.</summary>
    public static class WinApp
    {
        /// <summary>The program's folder, ending with a directory separator.</summary>
        public static string AppPath
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
            }
        }
    }
}

using System.IO;
using GMTool;
using ProjectTool.Commands;
using SolbeTec.Core.Utils;

namespace SolbeTec {
    /// <summary>
    /// Class to hold default macros
    /// </summary>
    public class DefaultMacros {
        /// <summary>
        /// Empty until the tool assigns a project directory.
        /// </summary>
        public static string ProjectDir = "";
        /// <summary>
        /// Static initialisers run when DefaultMacros is first touched, so GMTool.ProgramPath must
        /// already hold its final value by then.
        /// </summary>
        public static string CompatibilityLibPath = Path.Combine(GMTool.GMTool.ProgramPath, "Formats", "225", "compatibility");
        public static string ProjectFullFilePath = "";
        public static string BaseProject = Path.Combine(GMTool.GMTool.ProgramPath, "Formats", "225", "BaseProject", "BaseProject.yyp");
        /// <summary>
        /// FormatsCommand.ConvRoot is read once at type initialisation; later changes to it are not
        /// reflected here.
        /// </summary>
        public static string TempConversionPath = Path.Combine(FormatsCommand.ConvRoot, "mvc");

        public static string PackageOutputPath = "";
        public static string PackageID = "";
        public static string PackageName = "";
        public static string PackageVersion = "";
        public static string PackageDescription = "";
        public static string MarketplaceCertificateFile = "";
        public static string MarketplaceCertificatePassword = "";
        public static string PublisherName = "";
    }

    /// <summary>
    /// A class for helling with console logging updates
    /// </summary>
    public class Log {
        /// <summary>
        /// The string is printed literally, so braces in it need no escaping. _level plays no part
        /// in the output.
        /// </summary>
        public static void WriteLine(eLog _level, string _string) {
            System.Console.WriteLine(_string);
        }

        /// <summary>
        /// Composite formatting: when _args is passed, a literal brace in _string must be doubled
        /// or Console.WriteLine throws FormatException.
        /// </summary>
        public static void WriteLine(eLog _level, string _string, params object[] _args) {
            System.Console.WriteLine(_string, _args);
        }
    }

    public class StudioConsole {
        public static void WriteLine(string _string) {
            System.Console.WriteLine(_string);
        }

        /// <summary>
        /// Same formatting rule as Log.WriteLine with args: literal braces must be doubled.
        /// </summary>
        public static void WriteLine(string _string, params object[] _args) {
            System.Console.WriteLine(_string, _args);
        }
    }
}

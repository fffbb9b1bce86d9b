using System.Collections.Generic;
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

        /// <summary>
        /// The HTML5 runner the build uses: ${html5_runner_path}. The path is kept expanded (the preference's default
        /// is the macro itself, which would otherwise name itself); an empty path leaves the runtime's own.
        /// </summary>
        public static void UpdateHtml5RunnerPath(string _path)
        {
            if (string.IsNullOrEmpty(_path))
                return;
            SolbeTec.Core.Utils.MacroExpansion.SetMacro("html5_runner_path", SolbeTec.Core.Utils.MacroExpansion.Expand(_path));
        }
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
        public static string PackageIcon = "";
        public static List<string> AdditionalFiles = new List<string>();
    }
}

using System.Collections.Generic;
using System.IO;

namespace SolbeTec {
    /// <summary>
    /// INTERIM copy of DefaultMacros (GlobalMacros.cs) for the 2.2 format branch (h/mvc): GlobalMacros.cs builds only
    /// with ProjectTool's commands (FormatsCommand.ConvRoot), which come with the ProjectTool branch. Same members and
    /// values, except TempConversionPath (CONVROOT/mvc), which stays empty here. Delete this file when GlobalMacros.cs
    /// joins the build.
    /// </summary>
    public class DefaultMacros {
        public static string ProjectDir = "";
        public static string CompatibilityLibPath = Path.Combine(GMTool.GMTool.ProgramPath ?? "", "Formats", "225", "compatibility");
        public static string ProjectFullFilePath = "";
        public static string BaseProject = Path.Combine(GMTool.GMTool.ProgramPath ?? "", "Formats", "225", "BaseProject", "BaseProject.yyp");
        public static string TempConversionPath = "";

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

namespace ProjectTool.Commands
{
    /// <summary>
    /// The values of the global arguments that the commands read (an empty string when unset).
    /// </summary>
    public static class CommandGlobals
    {
        private static string Value(string _key) =>
            GMTool.GMTool.GlobalArguments != null && GMTool.GMTool.GlobalArguments.TryGetValue(_key, out var arg) ? arg?.Value ?? "" : "";

        public static string ResourcesListJson => Value(GlobalArgs.RESOURCETYPESPATH);

        public static string PrefabsFolder => Value(GlobalArgs.PREFABSFOLDER);

        /// <summary>The PACKAGETOOL global argument (path to the package tool), when given.</summary>
        public static string PackageTool => Value(GlobalArgs.PACKAGETOOL);

        /// <summary>The GMPM global argument (path to the gmpm program), when given.</summary>
        public static string GMPM_DLL => Value(GlobalArgs.GMPM);
    }
}

namespace ProjectTool
{
    /// <summary>Where the IDE's build tools find ProjectTool (no file declares the class; written from its callers).</summary>
    public static class Locator
    {
        /// <summary>The ProjectTool program the IDE runs (beside the IDE's program).</summary>
        public static string FindTool() => SolbeTec.Resources.ProjectTool.ToolPath;
    }
}

using System.Collections.Immutable;

namespace ProjectTool
{
    /// <summary>
    /// Holds the way this process runs ProjectTool commands that must run in a ProjectTool process of
    /// their own (FILE CHANGEVERSION): Program registers it at start.
    /// </summary>
    public static class ProjectToolAccessManager
    {
        public interface IProjectTool
        {
            (bool success, int code, ImmutableArray<string> output) FileChangeVersion(string source, string destination, bool attachDebug);
        }

        public static IProjectTool ProjectTool { get; private set; }

        public static void Init(IProjectTool _projectTool)
        {
            ProjectTool = _projectTool;
        }
    }
}

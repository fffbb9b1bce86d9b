namespace ProjectTool


{
    /// <summary>
    /// Preferences class for keeping track of stored settings.
    /// </summary>
    public class ProjectToolPreferences
    {

        // Constructor.
        //
        public ProjectToolPreferences()
        {
        }
    }
}

namespace SolbeTec.Resources
{
    // The project's .yyp path as the serialiser names it (the path the model keeps for the project in ProjectInfo).
    public partial class GMProject
    {
        public string pathToYYP => ProjectInfo.GetProjectPath(this);

        public string pathToProjectFolder => string.IsNullOrEmpty(pathToYYP) ? pathToYYP : FileIO.FolderName(pathToYYP);

        /// <summary>The folder the project's resource paths are relative to (the .yyp's folder).</summary>
        public string pathToResourceFolder => pathToProjectFolder;

        public void SerialiserSetpathToYYP(string _path)
        {
            ProjectInfo.AddProjectPath(this, _path);
        }
    }
}

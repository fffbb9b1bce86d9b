namespace SolbeTec.Resources
{
    // The project's .yyp path as the serialiser names it (the path the model keeps for the project in ProjectInfo).
    public partial class GMProject
    {
        public string pathToYYP => ProjectInfo.GetProjectPath(this);

        public string pathToProjectFolder => string.IsNullOrEmpty(pathToYYP) ? pathToYYP : FileIO.FolderName(pathToYYP);

        public void SerialiserSetpathToYYP(string _path)
        {
            ProjectInfo.AddProjectPath(this, _path);
        }
    }
}

using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace ProjectTool
{
    /// <summary>
    /// A loaded project. Format returns the IProjectFormat that handles it, and the export command
    /// reads FormatName from it for its message.
    /// </summary>
    public interface IProject
    {
        IProjectFormat Format();

        string GetPath();

        bool Close();

        bool IsValid();
    }

    /// <summary>
    /// One project format. The Can methods report what the format supports, and Create, Load,
    /// Import, Save and Export carry those actions out.
    /// </summary>
    public interface IProjectFormat
    {
        /// <summary>
        /// The unique name of this format, should be capitalized
        /// </summary>
        string FormatName();

        /// <summary>
        /// The version of the format, should increase
        /// </summary>
        int FormatVersion();

        /// <summary>
        /// True if a project saved in this format can be edited
        /// </summary>
        bool CanEdit();

        /// <summary>
        /// True if the file can be loaded by this project format
        /// </summary>
        bool CanLoad(string _filepath);

        /// <summary>
        /// True if the package can be imported by this project format
        /// </summary>
        bool CanImport(PackageInfo _pInfo);

        /// <summary>
        /// True if this project can be converted to the given format
        /// </summary>
        bool CanConvertTo(string _format);

        /// <summary>
        /// True if the project can be saved normally
        /// </summary>
        bool CanSave();

        /// <summary>
        /// Create a project from scratch
        /// </summary>
        IProject Create(string _name, string _path);

        /// <summary>
        /// Load the given file as this format
        /// Could be a package or project
        /// </summary>
        LoadResult Load(string _filepath);

        /// <summary>
        /// Imports a package and returns the loaded project
        /// The project can be this format or any other format that can edited or converted
        /// </summary>
        IProject Import(PackageInfo _pInfo, string _destPath);

        /// <summary>
        /// Saves a project to the given project file
        /// </summary>
        bool Save(IProject _project, string _path = null);

        /// <summary>
        /// Export a project file to the given package file with the given options
        /// </summary>
        bool Export(IProject _project, string _path, ProjectExportDetails _details);
    }
}

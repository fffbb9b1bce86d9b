/*
 * Contracts for a project and its format. IProject exposes its format, path, validity and closing.
 * IProjectFormat pairs Can* capability queries with create, load, import, save and export
 * operations. Save's path defaults to null.
 */
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace ProjectTool
{
  public interface IProject
  {
    IProjectFormat Format();
    string GetPath();

    bool Close();
    bool IsValid();
  }
  public interface IProjectFormat
  {
    string FormatName();
    int FormatVersion();

    bool CanEdit();
    bool CanLoad(string _filepath);
    bool CanImport(PackageInfo _pInfo);
    bool CanConvertTo(string _format);
    bool CanSave();

    IProject Create(string _name, string _path);
    LoadResult Load(string _filepath);
    IProject Import(PackageInfo _pInfo, string _destPath);
    bool Save(IProject _project, string _path = null);
    bool Export(IProject _project, string _path, ProjectExportDetails _details);
  }
}

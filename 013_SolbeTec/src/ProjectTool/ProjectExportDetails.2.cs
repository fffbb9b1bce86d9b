/*
 * Holds the settings for one export as public fields with no behaviour of their own.
 * VERS0Format.Export accepts an instance but returns false without reading it.
 */
using System.Collections.Generic;

namespace ProjectTool
{
  public class ProjectExportDetails
  {
    public enum ExportType
    {
      Package,
      Prefab,
      Project,
      Archive
    }
    public ExportType packageType;
    public string packageId;
    public string packageName;
    public string packageVersion;
    public string marketplaceCertificateFile;
    public string marketplaceCertificatePass;
    public string publisherName;
    public List<string> includes;
    public List<string> excludes;
    public List<string> includedFolders;
    public List<string> excludedFolders; 
    public List<string> prefabs;
    public List<string> removals;
    public List<string> options;
    public bool localPrefabs;
    public bool bundleAllPrefabs;
  }
}

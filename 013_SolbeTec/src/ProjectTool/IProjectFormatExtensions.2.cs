/*
 * Loads a project through its format, first giving a VERSFormat the resource-types JSON path and
 * prefabs folder from the GMTool settings. When no resource-types JSON is configured, one is built
 * from the resource assembly's type versions and written to a temporary file for the length of the
 * load. Any other format is loaded directly.
 */
using System.IO;
using GMSCJsonLibrary;
using GMSCJsonLibrary.Versioning;
using GMTool;
using SolbeTec.Resources;

namespace ProjectTool
{
  public static class IProjectFormatExtensions
  {
    public static LoadResult LoadEx(this IProjectFormat format, string _filepath)
    {
      if (format is VERSFormat formatEx)
      {
        formatEx.ResourceTypesJsonPath = GMTool.GMTool.ResourcesListJson;
        formatEx.EnvironmentPackagesFolderPath = GMTool.GMTool.PrefabsFolder;

        if (string.IsNullOrEmpty(GMTool.GMTool.ResourcesListJson))
        {
          var temp = Path.GetTempFileName();
          var jsonTree = TypeVersionList.HarvestFromAssembly(typeof(ResourceBase).Assembly)
            .ToJsonTree().ToUtf8JsonFileImage();
          File.WriteAllBytes(temp, jsonTree);
          formatEx.ResourceTypesJsonPath = temp;
          // The finally block deletes the temporary file even when Load throws, so it never
          // outlives the call.
          try
          {
            return format.Load(_filepath);
          }
          finally
          {
            File.Delete(temp);
          }
        }

        if (string.IsNullOrEmpty(GMTool.GMTool.ResourcesListJson))
          return LoadResult.Failed("RESOURCETYPESPATH parameter must be passed because project is VERSIONED format.");
        if (string.IsNullOrEmpty(GMTool.GMTool.PrefabsFolder))
          return LoadResult.Failed("PREFABSFOLDER parameter must be passed because project is VERSIONED format.");
      }
      
      return format.Load(_filepath);
    }
  }
}

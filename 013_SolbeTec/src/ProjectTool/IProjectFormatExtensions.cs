/*
 * Wraps a format's Load so that a VERSFormat first gets the resource types JSON path and prefabs
 * folder from the command globals. When no resource list was given, a list harvested from the
 * resources assembly is written to a temporary file and used only for the length of that load. Any
 * other format loads unchanged.
 */
using ProjectTool.Commands;
using System.IO;
using SolbeTec.Resources;

namespace ProjectTool
{
	public static class IProjectFormatExtensions
	{
		public static LoadResult LoadEx(this IProjectFormat format, string _filepath)
		{
			if (format is VERSFormat versioned)
			{
				versioned.ResourceTypesJsonPath = CommandGlobals.ResourcesListJson;
				versioned.EnvironmentPackagesFolderPath = CommandGlobals.PrefabsFolder;
				if (string.IsNullOrEmpty(CommandGlobals.ResourcesListJson))
				{
					// The temporary file is deleted in the finally block, so it is removed whether
					// Load returns or throws.
					var tempFile = Path.GetTempFileName();
					var tempBuffer = GMSCJsonLibrary.Versioning.TypeVersionList.HarvestFromAssembly(typeof(SolbeTec.Resources.ResourceBase).Assembly).ToJsonTree().ToUtf8JsonFileImage();
					File.WriteAllBytes(tempFile, tempBuffer);
					versioned.ResourceTypesJsonPath = tempFile;
					try
					{
						return format.Load(_filepath);
					}
					finally
					{
						File.Delete(tempFile);
					}
				}

				if (string.IsNullOrEmpty(CommandGlobals.ResourcesListJson))
				{
					return LoadResult.Failed("RESOURCETYPESPATH parameter must be passed because project is VERSIONED format.");
				}

				if (string.IsNullOrEmpty(CommandGlobals.PrefabsFolder))
				{
					return LoadResult.Failed("PREFABSFOLDER parameter must be passed because project is VERSIONED format.");
				}
			}

			return format.Load(_filepath);
		}
	}
}

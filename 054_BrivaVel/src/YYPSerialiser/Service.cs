using SolbeTec.Resources.YYPSerialiser.ExceptionTypes;

namespace SolbeTec.Resources.YYPSerialiser
{
    /// <summary>
    /// The serialiser entry points the language server calls and the 013 model does not hold, as
    /// extension members of the model's types (a member the model gains later takes precedence).
    /// </summary>
    public static class ServiceExtensions
    {
        extension(Service)
        {
            /// <summary>
            /// Reads resources that appeared after the project loaded: each file's .yy (the file itself,
            /// or the .yy beside a code file), as the type its "resourceType" names.
            /// </summary>
            public static IEnumerable<(SerialiserFileId, ResourceBase)> LoadAdditionalResources(GMProject project, IEnumerable<SerialiserFileIdAndContent> files, Prefabs.PrefabCentralPaths paths, SerialiserSettings settings)
            {
                foreach (SerialiserFileIdAndContent file in files)
                {
                    string path = file.SerialiserFileId.ResourceRelPath;
                    if (!path.EndsWith(".yy", StringComparison.OrdinalIgnoreCase))
                        path = FileIO.PathCombine(FileIO.FolderName(path), Path.GetFileName(FileIO.FolderName(path)) + ".yy");
                    // the model's converters make the type its "resourceType" names
                    ResourceBase resource = ResourceBase.Deserialise<ResourceBase>(path);
                    yield return (file.SerialiserFileId, resource ?? throw new InvalidDataException($"'{path}' could not be read."));
                }
            }
        }

        extension(YYPSerialiserLoadingAggregateException exception)
        {
            /// <summary>
            /// A load that failed only because the loader must upgrade the files itself. This model
            /// upgrades older .yyp JSON in place while loading, so no load fails for that.
            /// </summary>
            public bool IsInternalUpgradeSituation() => false;

            /// <summary>
            /// A load that failed only because the project needs another version of the program. This
            /// model reads any resourceVersion, so no load fails for that.
            /// </summary>
            public bool IsVersionChangeNeededSituation() => false;
        }
    }
}

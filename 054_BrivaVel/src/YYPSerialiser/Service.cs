using Newtonsoft.Json.Linq;

namespace SolbeTec.Resources.YYPSerialiser
{
    /// <summary>How the serialiser treats what it reads: leniently (unknown or newer files accepted) and/or read-only.</summary>
    public sealed class SerialiserSettings(bool lenient = false, bool readOnly = false)
    {
        public bool Lenient { get; } = lenient;
        public bool ReadOnly { get; } = readOnly;
    }

    /// <summary>Where prefab packages are kept: EnvironmentPackagesFolderPath/ID-VERSION/ID-VERSION.yyp.</summary>
    public sealed class PrefabCentralPaths(string environmentPackagesFolderPath)
    {
        public string EnvironmentPackagesFolderPath { get; } = environmentPackagesFolderPath;
    }

    /// <summary>A resource file of the user's project, by its path.</summary>
    public sealed record SerialiserFileId(string Path)
    {
        public static SerialiserFileId RelPathInUsersGame(string path) => new(path);
    }

    public sealed record SerialiserFileIdAndContent(SerialiserFileId Id, byte[] Content);

    public sealed class SerialisationLoadSuccess<T>(T loadedObject)
    {
        public T LoadedObject { get; } = loadedObject;
    }

    public sealed class SerialisationLoadFailed(Exception exception)
    {
        public Exception Exception { get; } = exception;
    }

    public static class Service
    {
        /// <summary>
        /// Loads the prefab package "ID@VERSION" (or "ID-VERSION") from the central folder as a
        /// project of its own (not made current) and hands it to success; failure gets the reason.
        /// </summary>
        public static void AddPrefabProject(GMProject project, string packageIdAndVersion, PrefabCentralPaths paths, SerialiserSettings settings, bool readOnly,
            Action<SerialisationLoadSuccess<GMProject>> success, Action<SerialisationLoadFailed> failure)
        {
            string name = packageIdAndVersion.Replace('@', '-');
            string path = FileIO.PathCombine(paths.EnvironmentPackagesFolderPath, name, name + ".yyp");
            if (!File.Exists(path))
            {
                failure?.Invoke(new SerialisationLoadFailed(new FileNotFoundException($"Prefab '{packageIdAndVersion}' is not in '{paths.EnvironmentPackagesFolderPath}'.", path)));
                return;
            }
            ProjectInfo.LoadProjectOnTask(path, false, settings, readOnly,
                loaded => success?.Invoke(new SerialisationLoadSuccess<GMProject>((GMProject)loaded.Resource)), null,
                failed => failure?.Invoke(new SerialisationLoadFailed(failed.SerialiseException))).Wait();
        }

        /// <summary>
        /// Reads resources that appeared after the project loaded: each file's .yy (the file itself,
        /// or the .yy beside a code file), as the type its "resourceType" names.
        /// </summary>
        public static IEnumerable<(SerialiserFileId, ResourceBase)> LoadAdditionalResources(GMProject project, IEnumerable<SerialiserFileIdAndContent> files, PrefabCentralPaths paths, SerialiserSettings settings)
        {
            foreach (SerialiserFileIdAndContent file in files)
            {
                string path = file.Id.Path;
                if (!path.EndsWith(".yy", StringComparison.OrdinalIgnoreCase))
                    path = FileIO.PathCombine(FileIO.FolderName(path), Path.GetFileName(FileIO.FolderName(path)) + ".yy");
                string typeName = JObject.Parse(File.ReadAllText(path)).Value<string>("resourceType");
                Type type = typeof(GMProject).Assembly.GetType("SolbeTec.Resources." + typeName)
                            ?? throw new InvalidDataException($"'{path}' holds an unknown resource type '{typeName}'.");
                var resource = (ResourceBase)typeof(ResourceBase).GetMethods().First(m => m.Name == nameof(ResourceBase.Deserialise) && m.IsGenericMethodDefinition).MakeGenericMethod(type).Invoke(null, [path]);
                yield return (file.Id, resource ?? throw new InvalidDataException($"'{path}' could not be read."));
            }
        }
    }
}

namespace SolbeTec.Resources.YYPSerialiser.ExceptionTypes
{
    /// <summary>The failures of one project load, together.</summary>
    public sealed class YYPSerialiserLoadingAggregateException(IReadOnlyList<Exception> exceptions)
        : Exception("The project could not be loaded.", exceptions.FirstOrDefault())
    {
        public IReadOnlyList<Exception> Exceptions { get; } = exceptions;

        /// <summary>The project needs an upgrade the loader does internally.</summary>
        public bool IsInternalUpgradeSituation() => Exceptions.Any(e => e is NotSupportedException);

        /// <summary>The project was made by another version of the program.</summary>
        public bool IsVersionChangeNeededSituation() => Exceptions.Any(e => e is InvalidDataException);
    }
}

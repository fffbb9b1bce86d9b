using Newtonsoft.Json.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GMX;
using SolbeTec.Resources.YYPSerialiser;

namespace SolbeTec.Resources;

/// <summary>
/// Members of the 013 resource model that the language server calls and the model does not hold
/// (yet), written from the server's callers as extension members: a member the model gains later
/// takes precedence over these without any change here.
/// </summary>
public static class ModelExtensions
{
    private static readonly Dictionary<GMProject, ResourceList<GMProject>> forcedPrefabs = new();
    private static string prefabLibraryPath;
    private static bool leniencyMode;

    extension(ProjectInfo)
    {
        /// <summary>Lets the loader accept files from newer or older model versions.</summary>
        public static bool SerialiserDeveloperLeniencyMode { get => leniencyMode; set => leniencyMode = value; }

        /// <summary>Where the shared prefab packages live (the client's PrefabLibraryPath).</summary>
        public static PrefabCentralPaths PrefabCentralPaths => new(prefabLibraryPath ?? "");

        /// <summary>Sets up the model for use: the prefab library folder.</summary>
        public static void Init(string prefabLibraryPath)
        {
            ModelExtensions.prefabLibraryPath = prefabLibraryPath;
        }

        /// <summary>
        /// Loads a project (ProjectInfo.LoadProject) and completes when its success or failure
        /// callback has run.
        /// </summary>
        public static Task LoadProjectOnTask(string path, bool setActive, SerialiserSettings settings, bool readOnly,
            Action<ResourceBaseLoadSuccess> onSuccess, Action<float> onUpdate, Action<ResourceBaseLoadFailed> onFailed)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            void Fail(Exception e)
            {
                try { onFailed?.Invoke(new ResourceBaseLoadFailed(null, e)); done.TrySetResult(); }
                catch (Exception thrown) { done.TrySetException(thrown); }
            }
            bool started = ProjectInfo.LoadProject(path, setActive, project =>
            {
                try { onSuccess?.Invoke(new ResourceBaseLoadSuccess(project)); done.TrySetResult(); }
                catch (Exception thrown) { done.TrySetException(thrown); }
            }, (_, percentage) => onUpdate?.Invoke(percentage), _ => Fail(new Exception($"Unable to load the project '{path}'.")));
            if (!started)
                Fail(new Exception($"Unable to read the project '{path}'."));
            return done.Task;
        }
    }

    extension(GMProject project)
    {
        /// <summary>The full path of the project's .yyp file.</summary>
        public string pathToYYP => ProjectInfo.GetProjectPath(project);

        /// <summary>The folder holding the .yyp file.</summary>
        public string pathToProjectFolder => FileIO.FolderName(project.pathToYYP);

        /// <summary>The folder resource paths are relative to: the project folder.</summary>
        public string pathToResourceFolder => project.pathToProjectFolder;

        /// <summary>The project's own prefab folder.</summary>
        public string LocalPrefabsPath => FileIO.PathCombine(project.pathToProjectFolder, "prefabs");

        /// <summary>The package link ("id@version") of a prefab project; null for a user's project.</summary>
        public string PackageIdAndVersionLink => null;

        /// <summary>Prefab projects the client asked to keep linked (NotifyPrefabChanged); watchable for changes.</summary>
        public ResourceList<GMProject> ForcedPrefabProjectReferences
        {
            get
            {
                lock (forcedPrefabs)
                {
                    if (!forcedPrefabs.TryGetValue(project, out var list)) forcedPrefabs[project] = list = new ResourceList<GMProject>();
                    return list;
                }
            }
        }

        public void AddForcedPrefabReference(GMProject prefab) => project.ForcedPrefabProjectReferences.Add(prefab);

        public void RemoveForcedPrefabReference(GMProject prefab) => project.ForcedPrefabProjectReferences.Remove(prefab);
    }

    extension(GMObject gmObject)
    {
        /// <summary>The object's event of a type and number (a collision event: of the other object).</summary>
        public GMEvent FindEvent(int eventType, int eventNum, GMObject other)
            => gmObject.eventList.FirstOrDefault(e => e.eventType == eventType && (eventType == EventToString.CollisionEvent ? e.collisionObjectId == other : e.eventNum == eventNum));

        public GMEvent AddNewEvent(int eventType, int eventNum, GMObject other)
        {
            var gmEvent = new GMEvent { project = gmObject.project, parent = gmObject, eventType = eventType, eventNum = eventNum, collisionObjectId = other, isDnD = false };
            gmObject.eventList.Add(gmEvent);
            gmObject.project?.AddResourceToStorage(gmEvent, true);
            return gmEvent;
        }
    }

    extension(GMRoom room)
    {
        /// <summary>The instance whose creation code file has this name (without extension).</summary>
        public GMRInstance FindInstanceFromCCFilename(string fileName)
            => room.AllInstances().FirstOrDefault(i => string.Equals(RalvoVel.GetFileNameWithoutExtension(i.GetCodePath() ?? ""), fileName, StringComparison.OrdinalIgnoreCase));
    }

    extension(MacroExpansion)
    {
        /// <summary>Replaces a leading expansion of ${macro} in a path by the macro itself.</summary>
        public static string Collapse(string macro, string path)
        {
            string value = MacroExpansion.Expand("${" + macro + "}");
            if (string.IsNullOrEmpty(value) || value.Contains("${")) return path;
            string normalised = path.Replace('\\', '/'), prefix = value.Replace('\\', '/').TrimEnd('/');
            return normalised.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase) || string.Equals(normalised, prefix, StringComparison.OrdinalIgnoreCase)
                ? "${" + macro + "}" + normalised[prefix.Length..]
                : path;
        }
    }

    extension(EventToString)
    {
        /// <summary>The event type of an event file name's first part ("Create", "Collision"...); -1 when unknown.</summary>
        public static int GetEventNumFromString(string name)
        {
            for (int type = 0; type < 32; type++)
                if (string.Equals(EventToString.GetEventTypeName(type), name, StringComparison.OrdinalIgnoreCase))
                    return type;
            return -1;
        }
    }
}

/// <summary>Finds a project's resources.</summary>
public static class CoreResourcesUtility
{
    /// <summary>The primary (top-level, named) resource of a name and type.</summary>
    public static ResourceBase FindPrimaryResourceByName(GMProject project, string name, Type type)
    {
        ResourceBase resource = project.FindResourceByName(name, type);
        return resource != null && (type == null || type.IsInstanceOfType(resource)) ? resource : null;
    }
}

public sealed class ResourceBaseLoadSuccess(ResourceBase resource)
{
    public ResourceBase Resource { get; } = resource;
}

public sealed class ResourceBaseLoadFailed(ResourceBase resource, Exception serialiseException)
{
    public ResourceBase Resource { get; } = resource;
    public Exception SerialiseException { get; } = serialiseException;
}

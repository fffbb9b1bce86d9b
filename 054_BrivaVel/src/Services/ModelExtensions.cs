using SolbeTec.Core.Utils;
using SolbeTec.GMX;

namespace SolbeTec.Resources;

/// <summary>
/// Members of the 013 resource model that the language server calls and the model does not hold
/// (yet), written from the server's callers as extension members: a member the model gains later
/// takes precedence over these without any change here.
/// </summary>
public static class ModelExtensions
{
    private static bool leniencyMode;

    extension(ProjectInfo)
    {
        /// <summary>The developer leniency flag the server sets before a load (this model's loader reads none: it is lenient already).</summary>
        public static bool SerialiserDeveloperLeniencyMode { get => leniencyMode; set => leniencyMode = value; }
    }

    extension(GMProject project)
    {
        /// <summary>The folder resource paths are relative to: the project folder.</summary>
        public string pathToResourceFolder => project.pathToProjectFolder;

        public void RemoveForcedPrefabReference(ResourceBase prefab) => project.ForcedPrefabProjectReferences.Remove(prefab);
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
            => room.AllInstances().FirstOrDefault(i => string.Equals(FileAPIPath.GetFileNameWithoutExtension(i.GetCodePath() ?? ""), fileName, StringComparison.OrdinalIgnoreCase));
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

    extension(DefaultMacros)
    {
        /// <summary>
        /// Defines project_dir, project_name and project_full_filename from the .yyp path (as macros
        /// only: DefaultMacros' own fields are the tool's, and initialising them needs its arguments).
        /// </summary>
        public static void SetProjectFileNameMacros(string yypPath)
        {
            string fullPath = Path.GetFullPath(yypPath);
            MacroExpansion.SetMacro("project_dir", Path.GetDirectoryName(fullPath));
            MacroExpansion.SetMacro("project_name", Path.GetFileNameWithoutExtension(fullPath));
            MacroExpansion.SetMacro("project_full_filename", fullPath);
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

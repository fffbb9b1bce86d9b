// Stand-in for the Feather GML engine: the part of a parsed project that reads the 013 resource
// model (SolbeTec.Resources).
using DalroMex.Feather.Rule.Compiler;
using Feather.Logic;
using SolbeTec.Resources;

namespace DalroMex.Feather;

public sealed partial class FeatherProject
{
    /// <summary>The project this was read from.</summary>
    public GMProject GMProject { get; private set; }

    /// <summary>Parsed prefab (package) projects the project links to.</summary>
    public List<FeatherProject> Prefabs { get; private set; } = new();

    public Dictionary<string, GMExtensionFunctionContext> ExtensionFunctions { get; } = new();

    public Dictionary<string, GMExtensionConstant> ExtensionConstants { get; } = new();

    /// <summary>
    /// Reads a project and, each as a project of its own, the prefab libraries it links to (read
    /// again when the libraries it is asked for change); the asset names are the project's and its
    /// libraries'.
    /// </summary>
    public static Task<FeatherProject> FromGMProject(GMProject gmProject) => Task.Run(() =>
    {
        ProjectAssetCache.Rebuild(gmProject);
        FeatherProject project = Read(gmProject);
        void ReadPrefabs()
        {
            foreach (FeatherProject old in project.Prefabs) old.Close();
            project.Prefabs = gmProject.PrefabsTransitivelyNeeded().Select(Read).ToList();
            ProjectAssetCache.Rebuild(gmProject);
        }
        ReadPrefabs();
        gmProject.ForcedPrefabProjectReferences.StartWatchingForChange((_, _) => { if (!project.closed) ReadPrefabs(); });
        return project;
    });

    /// <summary>
    /// Reads a project: one context per script and per object event (under its object's context,
    /// named "object_eventShortName"), extension functions and constants; then parses every script.
    /// Texts come from the document handlers (open buffer first, then disk).
    /// </summary>
    private static FeatherProject Read(GMProject gmProject)
    {
        var project = new FeatherProject(resource => DocumentHandler.ResolveFor(resource)?.GetContents()) { GMProject = gmProject };

        // a context is parsed again when its resource's text changes (the host raises "document")
        void Watch(ResourceContext context)
            => context.Container.StartWatchingForChange((_, _) => { if (!project.closed) FeatherRuntime.ParseContext(context); }, "document");

        void Add(ResourceBase resource)
        {
            switch (resource)
            {
                case GMScript script:
                    Watch(project.AddScript(ContextType.Script, script, script.name));
                    break;
                case GMObject gmObject:
                    ResourceContext objectContext = project.AddObject(gmObject, gmObject.name);
                    foreach (GMEvent gmEvent in gmObject.eventList)
                        Watch(project.AddScript(ContextType.Event, gmEvent, $"{gmObject.name}_{EventNames.GetShortName(gmEvent, out _, out _)}", objectContext));
                    break;
                // the model's GMExtension lists no files: its functions and constants are read
                // where they stand among the project's named resources
                case GMExtensionFunction function:
                    project.ExtensionFunctions[function.name] = new GMExtensionFunctionContext(function);
                    break;
                case GMExtensionConstant constant:
                    project.ExtensionConstants[constant.name] = constant;
                    break;
            }
        }

        foreach (ResourceBase resource in gmProject.GetNamedResources().Values.ToList())
            Add(resource);

        // resources that come and go while the project is open (files created / deleted)
        gmProject.OnResourceAdded += resource =>
        {
            if (project.closed) return;
            ProjectAssetCache.Rebuild(gmProject);
            Add(resource);
            if (project.Contexts[resource] is { } context) project.ParseSingle(context, true, CancellationToken.None);
        };
        gmProject.OnResourceRemoved += resource =>
        {
            if (project.closed) return;
            ProjectAssetCache.Rebuild(gmProject);
            project.RemoveResource(resource);
        };

        project.ParseAll(true, CancellationToken.None);
        return project;
    }
}

/// <summary>An extension's function as Feather sees it: its declared argument and return types.</summary>
public sealed class GMExtensionFunctionContext
{
    public GMExtensionFunction Function { get; }
    /// <summary>The function's doc comment; extensions carry none here.</summary>
    public JsDoc Documentation => null;
    public List<GmlCompositeType> Parameters { get; }
    public GmlType ReturnType { get; }
    /// <summary>An argCount of -1 marks a function with any number of arguments.</summary>
    public bool IsVarArg => Function.argCount == -1;

    public GMExtensionFunctionContext(GMExtensionFunction function)
    {
        Function = function;
        // extension argument and return kinds: 1 = string, 2 = real
        Parameters = function.args.Select(a => (GmlCompositeType)(a == 1 ? GmlType.String : GmlType.Real)).ToList();
        ReturnType = function.returnType == 1 ? GmlType.String : GmlType.Real;
    }
}

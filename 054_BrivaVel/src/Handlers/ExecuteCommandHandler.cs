/*
 * Handles the language server's execute-command requests. The registration advertises seven
 * command names, and Handle switches on the incoming name, unpacks the positional JSON arguments
 * into typed values and hands them to a private worker. The workers act on the shared static
 * ProjectInfo.Current project and on the Feather analysis service. They duplicate resources out of
 * prefab packages, forward file renames, run quick fixes or JSDoc insertion found in analysis
 * contexts, trigger a reparse, set a resource property by a reflection path, and replace the
 * forced prefab references. A command name that matches no case does nothing and still returns
 * Unit.Value.
 */
using System.Collections;

namespace BrivaVel.Handlers;

using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalroMex.Feather.Rule;
using System;
using DalroMex.Feather;
using Feather.Logic;
using MediatR;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser;
using BrivaVel.Services;

public sealed class ExecuteCommandHandler : ExecuteCommandHandlerBase
{
    /// <summary>
    /// Each constant's value is its own identifier through nameof, so the wire name is exactly the
    /// text written here. Adding a command needs a constant, a case in Handle and an entry in
    /// CreateRegistrationOptions.
    /// </summary>
    public const string HACK_DidRenameFile = nameof(HACK_DidRenameFile);
    public const string DuplicateInto = nameof(DuplicateInto);
    public const string ResolveQuickFix = nameof(ResolveQuickFix);
    public const string InsertJsDoc = nameof(InsertJsDoc);
    public const string ReanalyzeProject = nameof(ReanalyzeProject);
    public const string UpdateResourceProperty = nameof(UpdateResourceProperty);
    public const string NotifyPrefabChanged = nameof(NotifyPrefabChanged);


    private readonly GMProjectService _gmProjectService;
    private readonly FeatherService _feather;
    private readonly ILanguageServerConfiguration config;
    private readonly ILanguageServerFacade facade;

    /// <summary>
    /// Base URI that DoDidRenameFile combines with the raw client paths to build the Uri values it
    /// passes on.
    /// </summary>
    private static readonly Uri FileUri = new("file://");

    public ExecuteCommandHandler(
        GMProjectService gmProjectService,
        FeatherService feather,
        ILanguageServerConfiguration config,
        ILanguageServerFacade facade)
    {
        _gmProjectService = gmProjectService;
        _feather = feather;
        this.config = config;
        this.facade = facade;
    }

    /// <summary>
    /// Arguments are read as a JSON array by position, so a request with too few or wrongly typed
    /// elements fails inside the Value or ToObject call before any worker runs.
    /// </summary>
    public override async Task<Unit> Handle(ExecuteCommandParams request, CancellationToken cancellationToken)
    {
        switch (request.Command)
        {
            case HACK_DidRenameFile:
            {
                // Element 0 is the old path and element 1 is the new path.
                await DoDidRenameFile(((JToken)request.Arguments).Value<string>(0), ((JToken)request.Arguments).Value<string>(1));
                break;
            }
            case DuplicateInto:
            {
                // Element 0 is the list of resources to duplicate and element 1 is the list of
                // source-to-destination replacements, both deserialised into the wire records
                // declared below.
                await DoDuplicateInto(((JToken)((JToken)request.Arguments).Value<JArray>(0)).ToObject<List<WireDuplicationItem>>(), ((JToken)((JToken)request.Arguments).Value<JArray>(1)).ToObject<List<WireReplacementItem>>());
                break;
            }
            case ResolveQuickFix:
            {
                await DoResolveQuickFix(((JToken)request.Arguments).Value<string>(0), ((JToken)request.Arguments).Value<string>(1), cancellationToken);
                break;
            }
            case InsertJsDoc:
            {
                // The line and column go through unchanged, and DoInsertJsDoc compares token lines
                // against line + 1.
                await DoInsertJsDoc(((JToken)request.Arguments).Value<string>(0), ((JToken)request.Arguments).Value<int>(1), ((JToken)request.Arguments).Value<int>(2), cancellationToken);
                break;
            }
            case ReanalyzeProject:
            {
                // Runs synchronously with no arguments.
                DoReanalyzeProject();
                break;
            }
            case UpdateResourceProperty:
            {
                // The third element stays a raw JSON token typed as object, and toType later
                // converts it to the target property's type.
                await DoUpdateResourceProperty(((JToken)request.Arguments).Value<string>(0), ((JToken)request.Arguments).Value<string>(1), ((JToken)request.Arguments).Value<object>(2));
                break;
            }
            case NotifyPrefabChanged:
            {
                // The whole argument array is passed on as a list of package id strings.
                await DoNotifyPrefabChanged(request.Arguments);
                break;
            }
        }

        return Unit.Value;
    }

    /// <summary>
    /// Names a resource by package link, relative path and name. A link containing ".yyp" is loaded
    /// as a project file, and any other link is loaded as a prefab package.
    /// </summary>
    public readonly record struct WireSerialiserFileId(
        string PackageIdAndVersionLink,
        string ResourceRelPath,
        string ResourceName);
    public readonly record struct WireDuplicationItem(
        WireSerialiserFileId OriginalResource,
        string TargetFolderPath);
    public readonly record struct WireReplacementItem(
        WireSerialiserFileId Source,
        WireSerialiserFileId Destination);

    /// <summary>
    /// Works in four phases: it loads each referenced package once into prefabProjects, resolves
    /// the wire items and replacement pairs to ResourceBase objects, calls DuplicateInto on the
    /// current project, and then closes the projects that were opened from .yyp files. Any resource
    /// or package it cannot resolve throws and stops the whole command.
    /// </summary>
    private async Task DoDuplicateInto(
        IReadOnlyList<WireDuplicationItem> wireDuplicationItems,
        IReadOnlyList<WireReplacementItem> wireReplacementMap)
    {

        var userProject = ProjectInfo.Current;
        var prefabCentralPaths = ProjectInfo.PrefabCentralPaths;
        var serialiserSettings = new SerialiserSettings();
        var prefabProjects = new Dictionary<string, GMProject>();

        // Distinct keeps each package to a single load, which also keeps prefabProjects.Add from
        // throwing on a repeated key.
        foreach (var packageIdAndVersion in wireDuplicationItems.Select(x => x.OriginalResource.PackageIdAndVersionLink).Distinct())
        {
            // check if its a ccg
            if (packageIdAndVersion.Contains(".yyp"))
            {
                // The flag is set before the load and cleared in both the success and the failure
                // callback.
                ProjectInfo.ImportLoad = true;
                // its a ccg
                await ProjectInfo.LoadProjectOnTask(packageIdAndVersion, false, serialiserSettings, true, (ResourceBaseLoadSuccess loadSuccess) =>
                {
                    ProjectInfo.ImportLoad = false;
                    prefabProjects.Add(packageIdAndVersion, loadSuccess.Resource as GMProject);
                },
                null,
                (ResourceBaseLoadFailed loadFailure) =>
                {
                    ProjectInfo.ImportLoad = false;
                    throw loadFailure.SerialiseException;
                }).ConfigureAwait(false);
                // The .yyp project has been handled, so the prefab-package path below is skipped.
                continue;
            }
            // The result is only recorded inside the success callback. The lookups below throw
            // "Unable to discover prefab" for any package whose callback has not added an entry.
            Service.AddPrefabProject(userProject, packageIdAndVersion, prefabCentralPaths, serialiserSettings, true, (SerialisationLoadSuccess<GMProject> success) =>
            {
                var prefabProject = success.LoadedObject;
                prefabProjects.Add(packageIdAndVersion, prefabProject);
            },
            failure =>
            {
                throw failure.Exception;
            });
        }

        var duplicationItems = new List<DuplicationItem>();
        foreach (var (possibleOriginalResourceId, targetFolderPath) in wireDuplicationItems)
        {
            var packageName = possibleOriginalResourceId.PackageIdAndVersionLink;
            var originalPath = possibleOriginalResourceId.ResourceRelPath;
            var name = possibleOriginalResourceId.ResourceName;
            if (!prefabProjects.TryGetValue(packageName, out var prefabProject))
            {
                throw new Exception($"Unable to discover prefab '{packageName}'");
            }
            if (!prefabProject.GetResource(name, originalPath, true, out var resourceBase))
            {
                throw new Exception($"Unable to discover '{name}' from prefab '{packageName}'");
            }

            duplicationItems.Add(new DuplicationItem(resourceBase, targetFolderPath));
        }

        // Keys are resources in a loaded package and values are existing resources in the current
        // project. A source that appears twice makes Dictionary.Add throw.
        var replacementMap = new Dictionary<ResourceBase, ResourceBase>();
        foreach (var (from, to) in wireReplacementMap)
        {
            if (!prefabProjects.TryGetValue(from.PackageIdAndVersionLink, out var sourceProject))
            {
                throw new Exception($"Unable to discover prefab '{from.PackageIdAndVersionLink}'");
            }
            if (!sourceProject.GetResource(from.ResourceName, from.ResourceRelPath, true, out var fromResource))
            {
                throw new Exception($"Unable to find resource '{from.ResourceName}'");
            }
            if (!ProjectInfo.Current.GetResource(to.ResourceName, to.ResourceRelPath, true, out var toResource))
            {
                throw new Exception($"Unable to find resource '{to.ResourceName}'");
            }
            replacementMap.Add(fromResource, toResource);
        }

        ProjectInfo.Current.DuplicateInto(duplicationItems, null, replacementMap);

        // cleanup
        foreach (var prefabProject in prefabProjects)
        {
            if (prefabProject.Key.Contains(".yyp"))
            {
                ProjectInfo.CloseProject(prefabProject.Value);
            }
        }
    }

    private async Task DoDidRenameFile(string oldPath, string newPath)
    {
        var oldUri = new Uri(ExecuteCommandHandler.FileUri, oldPath);
        var newUri = new Uri(ExecuteCommandHandler.FileUri, newPath);

        _gmProjectService.OnFileRenamed(oldUri, newUri);
    }

    /// <summary>
    /// Replaces the current project's forced prefab references with exactly the packages listed in
    /// the array.
    /// </summary>
    private async Task DoNotifyPrefabChanged(JArray array)
    {
        // clear out the old
        foreach (var old in ProjectInfo.Current.ForcedPrefabProjectReferences.ToList())
        {
            ProjectInfo.Current.RemoveForcedPrefabReference(old);
        }
        for (var i = 0; i < array.Count; i++)
        {
            var packageIdAndVersion = array.Value<string>(i);
            var serialiserSettings = new SerialiserSettings(true, true);
            // The failure callback is empty, so a package that fails to load is simply left out
            // and no error is reported.
            Service.AddPrefabProject(ProjectInfo.Current, packageIdAndVersion, ProjectInfo.PrefabCentralPaths, serialiserSettings, false, (SerialisationLoadSuccess<GMProject> success) =>
            {
                var prefabProject = success.LoadedObject;
                ProjectInfo.Current.AddForcedPrefabReference(prefabProject);
            },
            failure =>
            {
            });
        }
    }

    /// <summary>
    /// Returns silently when the resource, the GUID, the context or the matching fix is missing.
    /// Otherwise it gathers quick fixes from the resource's context and from every nested function
    /// context, then runs the first fix whose Id matches.
    /// </summary>
    private async Task DoResolveQuickFix(string resourcePath, string id, CancellationToken cancellationToken)
    {
        var resource = await _gmProjectService.ResolveResourceViaUriAsync(resourcePath);
        if (resource is null) return;

        if (!Guid.TryParse(id, out var guid)) return;

        var context = _feather.Project?.Contexts[resource];
        if (context == null) return;

        var quickfixes = new List<QuickFixAction>();
        var stack = new Stack<ResourceContext>(16);
        stack.Push(context);

        // Depth-first walk with an explicit stack. For a root context with functions f and g,
        // where g holds h, the visit order is root, g, h, f, because g is pushed last and so is
        // popped first.
        while (stack.Count > 0)
        {
            var local = stack.Pop();
            quickfixes.AddRange(local.QuickFixes);
            foreach (var child in local.Meta.Functions)
            {
                stack.Push(child);
            }
        }

        var fixAction = quickfixes.FirstOrDefault(x => x.Id == guid);
        if (fixAction is null) return;
        fixAction.Action.Invoke();
    }

    private async Task DoInsertJsDoc(string resourcePath, int line, int column, CancellationToken cancellationToken)
    {
        var resource = await _gmProjectService.ResolveResourceViaUriAsync(resourcePath);
        if (resource is null) return;

        var context = _feather.Project?.Contexts[resource];
        if (context == null) return;


        foreach (var function in context.Meta.Functions)
        {
            if (function.DeclarationToken is { } token && token.Line == (line + 1))
            {
                RewriteEngine.Stage(
                        new CreateJsDocHeaderVisitor.Rewriter(function.DeclarationToken, function, true),
                        context
                    )
                    .Commit();
                return;
            }
        }

        var scope = context.Meta.Intellisense.GetScopeAtCursorPos(line, column)?.Self;
        if (scope is null) return;


        foreach (var function in scope.Meta.Functions)
        {
            // The token is reset on each iteration, so the declaration token is always tried first
            // and the root expression token is only a fallback.
            DalroMex.Feather.GML.Lexer.Token? token = null;
            if (token is null)
            {
                if (function.DeclarationToken is { } t && t.Line == (line + 1))
                {
                    token = t;
                }
            }

            if (token is null)
            {
                if (function.RootExpression?.Token is { } t && t.Line == (line + 1))
                {
                    token = t;
                }
            }

            if (token is { })
            {
                RewriteEngine.Stage(
                        new CreateJsDocHeaderVisitor.Rewriter(token, function, true),
                        scope
                    )
                    .Commit();
                return;
            }
        }
    }

    private void DoReanalyzeProject()
    {
        // Passes true to ParseProject to reanalyse the whole project.
        _feather.ParseProject(true);
    }

    /// <summary>
    /// The property path uses "/" between segments, and a segment may carry ".N" to pick a list
    /// element. For "Layers.2/Name", the code reads the Layers property, takes element 2 and casts
    /// it to ResourceBase, then finds Name on that resource and sets it. The walk stops when a
    /// property is missing or an intermediate value is not a ResourceBase.
    /// </summary>
    private async Task DoUpdateResourceProperty(string resourcePath, string propertyPath, object value)
    {
        var resource = await _gmProjectService.ResolveResourceViaUriAsync(resourcePath);
        PropertyInfo? lastProperty = null;

        var paths = propertyPath.Split('/');
        for (var i = 0; resource is not null && i < paths.Length; i++)
        {
            string path = paths[i];
            // IndexOf returns -1 when there is no period, so a plain segment leaves arrayIndex
            // null.
            int? indexOfPeriod = path.IndexOf('.');
            int? arrayIndex = null;
            if (indexOfPeriod != -1)
            {
                // The text after the period must parse as an int, otherwise int.Parse throws.
                arrayIndex = int.Parse(path[(indexOfPeriod.Value + 1)..]);
                path = path[..indexOfPeriod.Value];
            }
            lastProperty = resource.GetType().GetProperty(path);
            if (lastProperty is null) break;

            // Only intermediate segments are dereferenced. For the final segment, the PropertyInfo
            // is kept and the whole property value is replaced.
            if (i < paths.Length - 1)
            {
                var val = lastProperty.GetValue(resource);
                if (arrayIndex is not null)
                {
                    if (val is IList list)
                    {
                        val = list[arrayIndex.Value];
                    }
                }
                // An intermediate value that is not a ResourceBase becomes null here, which ends
                // the loop and skips the assignment.
                resource = val as ResourceBase;
            }
        }

        if (lastProperty is not null && resource is not null)
        {
            var convertedValue = toType(resource, value, lastProperty.PropertyType);
            lastProperty.SetValue(resource, convertedValue);
        }

        // After the change, the resource's analysis context is reparsed so that diagnostics
        // reflect the new value.
        var context = FeatherRuntime.Project.Contexts[resource];
        if (context != null)
        {
            FeatherRuntime.ParseContext(context);
        }
    }

    /// <summary>
    /// Converts client JSON into the target type. A JValue aimed at a ResourceBase type is treated
    /// as a resource name and looked up in the current project, and the found resource is returned
    /// without calling ownerHack. Other JValues and JObjects use ToObject. A JArray builds a new
    /// list of the target type and converts each element recursively against the first generic
    /// argument. A value that is not a JToken is returned unchanged.
    /// </summary>
    internal static object? toType(ResourceBase? container, object? value, Type type)
    {
        if (value is null) return null;
        if (value is JValue jValue)
        {
            object? converted;
            if (type.IsAssignableTo(typeof(ResourceBase)))
            {
                var name = jValue.Value<string>();
                converted = ProjectInfo.Current.FindResourceByName(name, type);
                return converted;
            }
            else
            {
                converted = jValue.ToObject(type);
            }

            ownerHack(container, converted);
            return converted;
        }
        if (value is JObject jObject)
        {
            var converted = jObject.ToObject(type);
            ownerHack(container, converted);
            return converted;
        }
        if (value is JArray jArray)
        {
            var objType = type.GenericTypeArguments[0];

            // Activator needs a parameterless constructor on the target type, and a result that is
            // not an IList makes the conversion return null.
            IList? collection = Activator.CreateInstance(type) as System.Collections.IList;
            if (collection is null) return null;

            for (var i = 0; i < jArray.Count; ++i)
            {
                var raw = jArray[i].Value<object>();
                var converted = toType(container, raw, objType);
                collection.Add(converted);
            }
            return collection;
        }

        return value;
    }

    /// <summary>
    /// Ties a freshly converted object to its container. A ResourceBase gets the current project
    /// and the container as its parent, and an IChangeable gets the container as its Owner. An
    /// object can receive both treatments.
    /// </summary>
    internal static void ownerHack(ResourceBase? container, object? value)
    {
        if (value is null) return;
        if (value is ResourceBase resourceBase)
        {
            resourceBase.project = ProjectInfo.Current;
            resourceBase.parent = container;
        }
        if (value is IChangeable changeable)
        {
            changeable.Owner = (IChangeable?)container;
        }
    }

    /// <summary>
    /// Advertises the same seven names that Handle switches on, and a name missing here would not
    /// be registered with the client.
    /// </summary>
    protected override ExecuteCommandRegistrationOptions CreateRegistrationOptions(ExecuteCommandCapability capability, ClientCapabilities clientCapabilities) => new()
    {
        Commands = new Container<string>(new[]
        {
            HACK_DidRenameFile,
            DuplicateInto,
            ResolveQuickFix,
            InsertJsDoc,
            ReanalyzeProject,
            UpdateResourceProperty,
            NotifyPrefabChanged
        })
    };
}

/*
 * Models one file inside an extension. It owns lists of functions, constants and proxy files, and
 * after deserialising it sets itself as their parent. It acts as their container for lookup, add,
 * remove and listing. It also supplies document links for the text editor. For ".ext" files these
 * are the native source files found on disk, and for other files a single link to the file itself.
 * The order list holds functions that are serialised as resource links rather than full objects,
 * and a config rename is passed on to every proxy file.
 */
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMExtensionFile : ResourceBase, IResourceContainer, IProvideText
{
    private string mFilename = "";
    private string mOrigname = "";
    private string mInit = "";
    private string mFinal = "";
    private int mKind;
    private bool mUncompress;
    private bool mUsesRunnerInterface;
    private ResourceList<GMExtensionFunction> mFunctions = new ResourceList<GMExtensionFunction>();
    private ResourceList<GMExtensionConstant> mConstants = new ResourceList<GMExtensionConstant>();
    private ResourceList<GMProxyFile> mProxyFiles = new ResourceList<GMProxyFile>();
    /// <summary>
    /// A literal -1 has every bit of the long set, and the value is read and written per config.
    /// </summary>
    private long mCopyToTargets = -1;
    private ResourceList<GMExtensionFunction> mOrder = new ResourceList<GMExtensionFunction>();

    [DataMember]
    public string filename
    {
        get { return GetValue(mFilename); }
        set { SetValueAndThrowChange(value, ref mFilename); }
    }

    [DataMember]
    [InspectableIgnore]
    public string origname
    {
        get => GetValue(mOrigname);
        set => SetValueAndThrowChange(value, ref mOrigname);
    }

    [DataMember]
    public string init
    {
        get => GetValue(mInit);
        set => SetValueAndThrowChange(value, ref mInit);
    }

    [DataMember]
    public string final
    {
        get => GetValue(mFinal);
        set => SetValueAndThrowChange(value, ref mFinal);
    }

    [DataMember]
    [InspectableIgnore]
    public int kind
    {
        get => GetValue(mKind);
        set => SetValueAndThrowChange(value, ref mKind);
    }

    [DataMember]
    public bool uncompress
    {
        get => GetValue(mUncompress);
        set => SetValueAndThrowChange(value, ref mUncompress);
    }

    [DataMember]
    public ResourceList<GMExtensionFunction> functions
    {
        get => GetValue(mFunctions);
        set => SetValueAndAlwaysThrowChange(value, ref mFunctions);
    }

    [DataMember]
    public ResourceList<GMExtensionConstant> constants
    {
        get => GetValue(mConstants);
        set => SetValueAndAlwaysThrowChange(value, ref mConstants);
    }

    [DataMember]
    public ResourceList<GMProxyFile> ProxyFiles
    {
        get => GetValue(mProxyFiles);
        set => SetValueAndAlwaysThrowChange(value, ref mProxyFiles);
    }

    [DataMember]
    [InspectableIgnore]
    public long copyToTargets
    {
        get => GetConfigValue(mCopyToTargets);
        set => SetConfigValueAndThrowChange(value, ref mCopyToTargets);
    }

    [DataMember]
    public bool usesRunnerInterface
    {
        get => GetValue(mUsesRunnerInterface);
        set => SetValueAndThrowChange(value, ref mUsesRunnerInterface);
    }

    /// <summary>
    /// Builds links only from what the file system holds at the moment of the call, so the result
    /// can change between calls without any resource change.
    /// </summary>
    IReadOnlyList<DocumentLink> IProvideText.DocumentLinks
    {
        get
        {
            // With no filename there is nothing to open, so an empty array is returned instead of
            // a list.
            if (string.IsNullOrEmpty(filename))
                return Array.Empty<DocumentLink>();

            List<DocumentLink> links = new List<DocumentLink>(4);

            // dir is the folder of the parent's hosted file, or empty when there is no parent or
            // it yields no folder. It is combined below with the project folder.
            string dir = Path.GetDirectoryName(parent?.GetHostedFilePath()) ?? "";
            
            string? projectDir = ProjectInfo.GetProjectPath(project);
            // GetProjectPath gives the project file, so taking its directory yields the folder
            // that the relative dir is resolved against.
            projectDir = Path.GetDirectoryName(projectDir);

            // The on-disk scan needs a real project folder. Without one, even a ".ext" file drops
            // to the single placeholder link in the else branch.
            if (projectDir != null && Path.GetExtension(filename) == ".ext")
            {
                // Every file directly inside iOSSource is linked. Subfolders are not searched,
                // because EnumerateFiles without a search option stays at the top level.
                var iosDir = Path.Combine(projectDir, dir, "iOSSource");
                if (Directory.Exists(iosDir))
                {
                    foreach (var iOSFile in Directory.EnumerateFiles(iosDir))
                    {
                        // Each disk file is wrapped in a lightweight link resource that carries
                        // the full path, with this file as its parent and the same project.
                        var iOSFiles = new GMExtensionFile_FilesystemLink { Path = iOSFile, parent = this, project = project };
                        links.Add(new DocumentLink(iOSFiles, iOSFile, "_Argument0", Path.GetFileName(iOSFile), false, null));
                    }
                }

                // Android files are looked for only under AndroidSource/Java, again at the top
                // level only. A ".ext" file with neither folder yields an empty list.
                var androidDir =  Path.Combine(projectDir, dir, "AndroidSource", "Java");
                if (Directory.Exists(androidDir))
                {
                    foreach (var androidFile in Directory.EnumerateFiles(androidDir))
                    {
                        var androidFiles = new GMExtensionFile_FilesystemLink {Path = androidFile, parent = this, project = project };
                        links.Add(new DocumentLink(androidFiles, androidFile, "_Argument0", Path.GetFileName(androidFile), false, null));
                    }
                }

                return links;
            }
            else
            {
                // Non-".ext" files get one link whose path starts with the "${project_dir}" token
                // instead of a resolved folder, so whatever consumes the link must expand it.
                links.Add(new DocumentLink(this, Path.Combine("${project_dir}", dir, filename), "_Argument0", filename, false, null));
                return links;
            }
        }
    }

    string IProvideText.CreateNewDocumentCommand => "gmextensionfile_create_new_document";

    string IProvideText.DeleteDocumentCommand => "gmextensionfile_delete_document";

    string? IProvideText.DocumentContextMenuCommand => null;

    string IProvideText.DocumentLinksSourceProperty => "fsysLinks";

    /// <summary>
    /// Serialised as a list of resource links via the converter, so it refers to functions held
    /// elsewhere rather than owning copies.
    /// </summary>
    [DataMember]
    [InspectableIgnore]
    [JsonConverter(typeof(ResourceLinkListConverter<GMExtensionFunction>))]
    [GMSCSymbolicLink(typeof(List<ResourceSymbolicLink>))]
    public ResourceList<GMExtensionFunction> order
    {
        get => GetValue(mOrder);
        set => SetValueAndAlwaysThrowChange(value, ref mOrder);
    }

    public override string GetPath(string? _name = null)
    {
        return string.Empty;
    }

    /// <summary>
    /// Each child gets its parent set before its own PostDeserialise runs, so child code that looks
    /// up its parent already sees this file. RemoveBadReferences runs only after all children are
    /// set up.
    /// </summary>
    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);

        foreach (GMExtensionFunction function in functions)
        {
            function.parent = this;
            function.PostDeserialise(_project);
        }

        foreach (GMExtensionConstant constant in constants)
        {
            constant.parent = this;
            constant.PostDeserialise(_project);
        }

        foreach (GMProxyFile proxyFile in ProxyFiles)
        {
            proxyFile.parent = this;
            proxyFile.PostDeserialise(_project);
        }

        RemoveBadReferences();
    }

    /// <summary>
    /// Each list is checked for null before its owner is set, since a deserialised or assigned list
    /// could be missing.
    /// </summary>
    protected override void SetIChangeableOwners()
    {
        if (functions != null)
            functions.Owner = this;

        if (constants != null)
            constants.Owner = this;

        if (ProxyFiles != null)
            ProxyFiles.Owner = this;

        if (order != null)
            order.Owner = this;
    }

    public bool ContainsChildren()
    {
        return false;
    }

    public bool ContainsSubResources()
    {
        return true;
    }

    /// <summary>
    /// Results come in a fixed order of functions, then constants, then proxy files, before the
    /// caller's sort delegate reorders them. _recursive is not used because the children hold no
    /// resources of their own.
    /// </summary>
    public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
    {
        List<ResourceBase> lRet = new List<ResourceBase>();

        foreach (GMExtensionFunction function in functions)
        {
            lRet.Add(function);
        }

        foreach (GMExtensionConstant constant in constants)
        {
            lRet.Add(constant);
        }

        foreach (GMProxyFile proxyFile in ProxyFiles)
        {
            lRet.Add(proxyFile);
        }

        return _sort(lRet);
    }

    public bool AddResource(ResourceBase _res)
    {
        // Adding the container to itself, or re-adding a resource already parented here, is
        // refused with false.
        if (_res == this)
        {
            return false;
        }

        if (_res.parent == this)
        {
            return false;
        }

        // The switch matches the exact runtime type name, so a subclass of any of the three types
        // falls through and returns false. The method never sets _res.parent itself.
        switch (_res.GetType().Name)
        {
            case nameof(GMExtensionFunction):
            {
                GMExtensionFunction function = _res as GMExtensionFunction;
                // While the project is loading, the duplicate check is skipped and the item is
                // always appended.
                if (ProjectInfo.IsLoading || !functions.Contains(function!))
                {
                    functions.Add(function!);
                    return true;
                }
                break;
            }
            case nameof(GMExtensionConstant):
            {
                GMExtensionConstant constant = _res as GMExtensionConstant;
                if (ProjectInfo.IsLoading || !constants.Contains(constant!))
                {
                    constants.Add(constant!);
                    return true;
                }

                break;
            }
            case nameof(GMProxyFile):
            {
                GMProxyFile proxyFile = _res as GMProxyFile;
                if (ProjectInfo.IsLoading || !ProxyFiles.Contains(proxyFile!))
                {
                    ProxyFiles.Add(proxyFile!);
                    return true;
                }

                break;
            }
        }

        return false;
    }

    public bool RemoveResource(ResourceBase _res)
    {
        // Dispatch is by exact type name, as in AddResource. Each branch returns whatever
        // List.Remove reports, which is false when the item was not in the list.
        switch (_res.GetType().Name)
        {
            case nameof(GMExtensionFunction):
            {
                GMExtensionFunction function = _res as GMExtensionFunction;
                if (function != null)
                    return functions.Remove(function);
                
                break;
            }
            case nameof(GMExtensionConstant):
            {
                GMExtensionConstant constant = _res as GMExtensionConstant;
                if (constant != null)
                    return constants.Remove(constant);
                
                break;
            }
            case nameof(GMProxyFile):
            {
                GMProxyFile proxyFile = _res as GMProxyFile;
                if (proxyFile != null)
                    return ProxyFiles.Remove(proxyFile);
                
                break;
            }
            default:
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Lookup is by name alone: this file's own name first, then the first function, constant and
    /// proxy file with that name. _resourcePath and _recursive are ignored, so a name shared across
    /// lists resolves to the earlier list.
    /// </summary>
    public bool GetResource(string _resourceName, string? _resourcePath, bool _recursive, out ResourceBase? _res)
    {
        if (_resourceName == name)
        {
            _res = this;
            return true;
        }

        GMExtensionFunction? function = functions.Find(x => x.name == _resourceName);
        if (function != null)
        {
            _res = function;
            return true;
        }

        GMExtensionConstant? constant = constants.Find(x => x.name == _resourceName);
        if (constant != null)
        {
            _res = constant;
            return true;
        }

        GMProxyFile? proxyFile = ProxyFiles.Find(x => x.name == _resourceName);
        if (proxyFile != null)
        {
            _res = proxyFile;
            return true;
        }

        _res = null;

        return false;
    }

    /// <summary>
    /// The result is true if the base or any proxy file reported a change. Functions and constants
    /// are not asked.
    /// </summary>
    internal override bool ConfigRenamed(string _oldName, string _newName)
    {
        bool lRet = base.ConfigRenamed(_oldName, _newName);

        if (ProxyFiles != null)
        {
            foreach (GMProxyFile proxyFile in ProxyFiles)
            {
                lRet |= proxyFile.ConfigRenamed(_oldName, _newName);
            }
        }

        return lRet;
    }

    /// <summary>
    /// A bare resource that only carries a full file-system path, so that a native source file on
    /// disk can act as a document link target.
    /// </summary>
    public sealed class GMExtensionFile_FilesystemLink : ResourceBase
    {
        [DataMember]
        [InspectableIgnore]
        public string? Path
        {
            get;
            set;
        }
    }
}

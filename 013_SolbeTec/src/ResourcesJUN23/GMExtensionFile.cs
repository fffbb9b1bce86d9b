/*
 * Describes one file of an extension, which owns lists of functions, constants and proxy files as
 * sub-resources. After deserialisation it attaches each child to itself and runs the child's own
 * post-deserialise step, then calls RemoveBadReferences. As a resource container it adds, removes
 * and looks up children by their concrete type, and it passes config renames on to its proxy
 * files. The order list refers to functions by link instead of holding them inline.
 */
using SolbeTec.Inspector23;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23;
[DataContract]
public class GMExtensionFile : ResourceBase, IResourceContainer, IProvideText
{
    [DataMember] public string filename { get => GetValue(mFilename, nameof(filename)); set => SetValueAndThrowChange(value, ref mFilename, nameof(filename)); }
    [DataMember][InspectableIgnore] public string origname { get => GetValue(mOrigname, nameof(origname)); set => SetValueAndThrowChange(value, ref mOrigname, nameof(origname)); }
    [DataMember] public string init { get => GetValue(mInit, nameof(init)); set => SetValueAndThrowChange(value, ref mInit, nameof(init)); }
    [DataMember] public string final { get => GetValue(mFinal, nameof(final)); set => SetValueAndThrowChange(value, ref mFinal, nameof(final)); }
    [DataMember][InspectableIgnore] public int kind { get => GetValue(mKind, nameof(kind)); set => SetValueAndThrowChange(value, ref mKind, nameof(kind)); }
    [DataMember] public bool uncompress { get => GetValue(mUncompress, nameof(uncompress)); set => SetValueAndThrowChange(value, ref mUncompress, nameof(uncompress)); }
    [DataMember] public ResourceList<GMExtensionFunction> functions { get => GetValue(mFunctions, nameof(functions)); set => SetValueAndAlwaysThrowChange(value, ref mFunctions, nameof(functions)); }
    [DataMember] public ResourceList<GMExtensionConstant> constants { get => GetValue(mConstants, nameof(constants)); set => SetValueAndAlwaysThrowChange(value, ref mConstants, nameof(constants)); }
    [DataMember] public ResourceList<GMProxyFile> ProxyFiles { get => GetValue(mProxyFiles, nameof(ProxyFiles)); set => SetValueAndAlwaysThrowChange(value, ref mProxyFiles, nameof(ProxyFiles)); }
    /// <summary>
    /// Read and written per config through the config accessors; the stored default is -1.
    /// </summary>
    [DataMember][InspectableIgnore] public long copyToTargets { get => GetConfigValue(mCopyToTargets, nameof(copyToTargets)); set => SetConfigValueAndThrowChange(value, ref mCopyToTargets, false, nameof(copyToTargets)); }
    [DataMember] public bool usesRunnerInterface { get => GetValue(mUsesRunnerInterface, nameof(usesRunnerInterface)); set => SetValueAndThrowChange(value, ref mUsesRunnerInterface, nameof(usesRunnerInterface)); }

    /// <summary>
    /// The filename is the only text document this resource exposes; IsDocumentVisualized is always
    /// false, so it is never shown as a visual document.
    /// </summary>
    public IReadOnlyList<string> DocumentPaths => new string[] { filename };
    public bool IsDocumentVisualized => false;

    /// <summary>
    /// Serialised through ResourceLinkListConverter, so each entry is written as a link to a
    /// function rather than the function itself. It is given this file as owner along with the
    /// other lists.
    /// </summary>
    [DataMember][InspectableIgnore][Newtonsoft.Json.JsonConverter(typeof(ResourceLinkListConverter<GMExtensionFunction>))]
    [GMSCSymbolicLink(typeof(List<SolbeTec.ResourcesJUN23.FastSerialisation.ResourceSymbolicLink>))]
    public ResourceList<GMExtensionFunction> order { get => GetValue(mOrder, nameof(order)); set => SetValueAndAlwaysThrowChange(value, ref mOrder, nameof(order)); }

    string mFilename = "";
    string mOrigname = "";
    string mInit = "";
    string mFinal = "";
    int mKind = 0;
    bool mUncompress = false;
    ResourceList<GMExtensionFunction> mFunctions = new ResourceList<GMExtensionFunction>();
    ResourceList<GMExtensionConstant> mConstants = new ResourceList<GMExtensionConstant>();
    ResourceList<GMProxyFile> mProxyFiles = new ResourceList<GMProxyFile>();
    long mCopyToTargets = -1;
    bool mUsesRunnerInterface;
    ResourceList<GMExtensionFunction> mOrder = new ResourceList<GMExtensionFunction>();

    public override string GetPath(string _name = null)
    {
        return string.Empty;
    }

    /// <summary>
    /// Each child gets this file as parent before its own PostDeserialise runs, so that step
    /// already sees its parent. RemoveBadReferences runs last, after every child of all three lists
    /// has been handled.
    /// </summary>
    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);

        foreach (GMExtensionFunction _function in functions)
        {
            _function.parent = this;
            _function.PostDeserialise(_project);
        }

        foreach (GMExtensionConstant _constant in constants)
        {
            _constant.parent = this;
            _constant.PostDeserialise(_project);
        }

        foreach (GMProxyFile _file in ProxyFiles)
        {
            _file.parent = this;
            _file.PostDeserialise(_project);
        }

        RemoveBadReferences();
    }

    /// <summary>
    /// Makes this file the owner of each of its four lists; a null list is skipped, not replaced.
    /// </summary>
    protected override void SetIChangeableOwners()
    {
        if (functions != null) functions.Owner = this;
        if (constants != null) constants.Owner = this;
        if (ProxyFiles != null) ProxyFiles.Owner = this;

        if (order != null) order.Owner = this;
    }

    #region IResourceContainer

    public bool ContainsChildren()
    {
        return false;
    }

    /// <summary>
    /// Functions, constants and proxy files count as sub-resources rather than children, which is
    /// why ContainsChildren says false while this says true.
    /// </summary>
    public bool ContainsSubResources()
    {
        return true;
    }

    /// <summary>
    /// Builds one flat list of functions, then constants, then proxy files, and returns whatever
    /// the caller's sort delegate returns for it.
    /// </summary>
    public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
    {
        List<ResourceBase> list = new List<ResourceBase>();

        foreach (GMExtensionFunction _function in functions)
        {
            list.Add(_function);
        }
        foreach (GMExtensionConstant _constant in constants)
        {
            list.Add(_constant);
        }
        foreach (GMProxyFile _proxy in ProxyFiles)
        {
            list.Add(_proxy);
        }

        return _sort(list);
    }

    /// <summary>
    /// Rejects the file itself and any resource already parented to it. It dispatches on the exact
    /// runtime type name, so a type whose name matches none of the three cases returns false. The
    /// added resource's parent is not changed here.
    /// </summary>
    public bool AddResource(ResourceBase _res)
    {
        if (_res == this) return false;
        if (_res.parent == this) return false;

        switch (_res.GetType().Name)
        {
            case nameof(GMExtensionFunction):
                {
                    GMExtensionFunction _func = _res as GMExtensionFunction;

                    // The duplicate check applies only outside project loading; during a load the
                    // same function is appended again rather than refused.
                    if (ProjectInfo.IsLoading == false && functions.Contains(_func) == true) return false;

                    functions.Add(_func);
                    return true;
                }
            case nameof(GMExtensionConstant):
                {
                    GMExtensionConstant _const = _res as GMExtensionConstant;

                    if (ProjectInfo.IsLoading == false && constants.Contains(_const) == true) return false;

                    constants.Add(_const);
                    return true;
                }
            case nameof(GMProxyFile):
                {
                    GMProxyFile _file = _res as GMProxyFile;

                    if (ProjectInfo.IsLoading == false && ProxyFiles.Contains(_file) == true) return false;

                    ProxyFiles.Add(_file);
                    return true;
                }
        }

        return false;
    }

    /// <summary>
    /// Returns the list's own Remove result, so a resource that is not in the list, or is of
    /// another type, gives false.
    /// </summary>
    public bool RemoveResource(ResourceBase _res)
    {
        switch (_res.GetType().Name)
        {
            case nameof(GMExtensionFunction):
                {
                    GMExtensionFunction _func = _res as GMExtensionFunction;

                    if (_func != null) return functions.Remove(_func);
                    break;
                }
            case nameof(GMExtensionConstant):
                {
                    GMExtensionConstant _const = _res as GMExtensionConstant;

                    if (_const != null) return constants.Remove(_const);
                    break;
                }
            case nameof(GMProxyFile):
                {
                    GMProxyFile _file = _res as GMProxyFile;

                    if (_file != null) return ProxyFiles.Remove(_file);
                    break;
                }
        }

        return false;
    }

    /// <summary>
    /// Matches by name only: first this file, then functions, constants and proxy files in that
    /// order, and the first hit wins. If nothing matches, _res is null and the result is false.
    /// </summary>
    public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
    {
        if (_resourceName == name)
        {
            _res = this;
            return true;
        }

        GMExtensionFunction _func = functions.Find(x => x.name == _resourceName);
        if (_func != null) { _res = _func; return true; }

        GMExtensionConstant _const = constants.Find(x => x.name == _resourceName);
        if (_const != null) { _res = _const; return true; }

        GMProxyFile _file = ProxyFiles.Find(x => x.name == _resourceName);
        if (_file != null) { _res = _file; return true; }

        _res = null;
        return false;
    }

    /// <summary>
    /// Uses |= so that every proxy file is visited even after one reports a change; the result is
    /// true if the base or any proxy changed.
    /// </summary>
    internal override bool ConfigRenamed(string _oldName, string _newName)
    {
        bool _changed = base.ConfigRenamed(_oldName, _newName);

        if (ProxyFiles != null)
        {
            foreach (var _proxyFile in ProxyFiles)
            {
                _changed |= _proxyFile.ConfigRenamed(_oldName, _newName);
            }
        }

        return _changed;
    }
    #endregion
}

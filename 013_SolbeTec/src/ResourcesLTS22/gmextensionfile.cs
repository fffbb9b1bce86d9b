/*
 * One file of an extension. It holds a filename, init and final names, a kind, copy targets and
 * three owned child lists: functions, constants and proxy files. An order list of functions is
 * serialised through a link converter. As an IResourceContainer it lists, adds, removes and finds
 * those children, matching on their exact runtime type name. It reports sub-resources but no
 * children. After deserialisation it reparents each child before running the child's own
 * PostDeserialise, and config renames are forwarded to its proxy files.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using System;
using System.Collections.Generic;

using SolbeTec.Core.Search;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
  [System.Runtime.Serialization.DataContract]
  public class GMExtensionFile : ResourceBase, IResourceContainer
  {
    public GMExtensionFile()
    {
    }

    [System.Runtime.Serialization.DataMember]
    public string filename
    {
      get { return GetValue(mFilename); }
      set { SetValueAndThrowChange(value, ref mFilename); }
    }
    private string mFilename = "";

    [System.Runtime.Serialization.DataMember]
    [InspectableIgnore]
    public string origname
    {
      get { return GetValue(mOrigname); }
      set { SetValueAndThrowChange(value, ref mOrigname); }
    }
    private string mOrigname = "";

    [System.Runtime.Serialization.DataMember]
    public string init
    {
      get { return GetValue(mInit); }
      set { SetValueAndThrowChange(value, ref mInit); }
    }
    private string mInit = "";

    [System.Runtime.Serialization.DataMember]
    public string final
    {
      get { return GetValue(mFinal); }
      set { SetValueAndThrowChange(value, ref mFinal); }
    }
    private string mFinal = "";

    [System.Runtime.Serialization.DataMember]
    [InspectableIgnore]
    public int kind
    {
      get { return GetValue(mKind); }
      set { SetValueAndThrowChange(value, ref mKind); }
    }
    private int mKind;

    [System.Runtime.Serialization.DataMember]
    public bool uncompress
    {
      get { return GetValue(mUncompress); }
      set { SetValueAndThrowChange(value, ref mUncompress); }
    }
    private bool mUncompress;

    [System.Runtime.Serialization.DataMember]
    public ResourceList<GMExtensionFunction> functions
    {
      get { return GetValue(mFunctions); }
      set { SetValueAndAlwaysThrowChange(value, ref mFunctions); }
    }
    private ResourceList<GMExtensionFunction> mFunctions = new ResourceList<GMExtensionFunction>();

    [System.Runtime.Serialization.DataMember]
    public ResourceList<GMExtensionConstant> constants
    {
      get { return GetValue(mConstants); }
      set { SetValueAndAlwaysThrowChange(value, ref mConstants); }
    }
    private ResourceList<GMExtensionConstant> mConstants = new ResourceList<GMExtensionConstant>();

    [System.Runtime.Serialization.DataMember]
    public ResourceList<GMProxyFile> ProxyFiles
    {
      get { return GetValue(mProxyFiles); }
      set { SetValueAndAlwaysThrowChange(value, ref mProxyFiles); }
    }
    private ResourceList<GMProxyFile> mProxyFiles = new ResourceList<GMProxyFile>();

    /// <summary>
    /// Read and written through the config-value helpers. The default of -1 has every bit of the
    /// long set.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [InspectableIgnore]
    public long copyToTargets
    {
      get { return GetConfigValue(mCopyToTargets); }
      set { SetConfigValueAndThrowChange(value, ref mCopyToTargets, false); }
    }
    private long mCopyToTargets = -1;

    [System.Runtime.Serialization.DataMember]
    public bool usesRunnerInterface
    {
      get { return GetValue(mUsesRunnerInterface); }
      set { SetValueAndThrowChange(value, ref mUsesRunnerInterface); }
    }
    private bool mUsesRunnerInterface;

    /// <summary>
    /// Holds the same element type as functions, but is serialised through
    /// ResourceLinkListConverter instead of inline like the functions list.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [InspectableIgnore]
    [JsonConverter(typeof(ResourceLinkListConverter<GMExtensionFunction>))]
    public ResourceList<GMExtensionFunction> order
    {
      get { return GetValue(mOrder); }
      set { SetValueAndAlwaysThrowChange(value, ref mOrder); }
    }
    private ResourceList<GMExtensionFunction> mOrder = new ResourceList<GMExtensionFunction>();

    public override string GetPath(string _name = null)
    {
      return string.Empty;
    }

    /// <summary>
    /// Each child gets parent set to this file before its PostDeserialise runs, so child code that
    /// reads parent sees this file. Functions go first, then constants, then proxy files.
    /// RemoveBadReferences runs only after all three lists are done.
    /// </summary>
    public override void PostDeserialise(GMProject _project)
    {
      base.PostDeserialise(_project);
      foreach (var item in functions)
      {
        item.parent = this;
        item.PostDeserialise(_project);
      }
      foreach (var item in constants) 
      {
        item.parent = this;
        item.PostDeserialise(_project);
      }
      foreach (var item in ProxyFiles)
      {
        item.parent = this;
        item.PostDeserialise(_project);
      }

      RemoveBadReferences();
    }

    /// <summary>
    /// Sets this file as Owner of each of the four lists, including order. The null checks matter
    /// because the list setters accept any value, including null.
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

    /// <summary>
    /// No children are reported, but sub-resources are: the functions, constants and proxy files
    /// returned by GetResources.
    /// </summary>
    public bool ContainsChildren()
    {
      return false;
    }

    public bool ContainsSubResources()
    {
      return true;
    }

    /// <summary>
    /// Collects functions, then constants, then proxy files into one flat list and returns whatever
    /// _sort makes of it.
    /// </summary>
    public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
    {
      List<ResourceBase> resultList = new List<ResourceBase>();
      foreach(var item in functions)
          resultList.Add(item);
      foreach(var item in constants)
          resultList.Add(item);
      foreach(var item in ProxyFiles)
          resultList.Add(item);
      return _sort(resultList);
    }

    /// <summary>
    /// Rejects this file itself and anything already parented to it; a null _res throws at the
    /// parent check. It then dispatches on the exact type name, so subclasses of the three child
    /// types fall through to false. Duplicate checks run only when ProjectInfo.Loading is null.
    /// During a load, an item already in the list is appended a second time.
    /// </summary>
    public bool AddResource(ResourceBase _res)
    {
      if (_res == this) return false;
      if (_res.parent == this) return false;

      switch(_res.GetType().Name)
      {
        case nameof(GMExtensionFunction):
        {
          GMExtensionFunction newItem = _res as GMExtensionFunction;
          if(ProjectInfo.Loading == null && functions.Contains(newItem))
            return false;
          functions.Add(newItem);
          return true;
        }
        case nameof(GMExtensionConstant):
        {
          GMExtensionConstant newItem = _res as GMExtensionConstant;
          if(ProjectInfo.Loading == null && constants.Contains(newItem))
            return false;
          constants.Add(newItem);
          return true;
        }
        case nameof(GMProxyFile):
        {
          GMProxyFile newItem = _res as GMProxyFile;
          if(ProjectInfo.Loading == null && ProxyFiles.Contains(newItem))
            return false;
          ProxyFiles.Add(newItem);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Matches on exact type name, like AddResource, and returns the list's own Remove result. The
    /// result is false when the item is absent or its type is not one of the three.
    /// </summary>
    public bool RemoveResource(ResourceBase _res)
    {
      switch(_res.GetType().Name)
      {
        case nameof(GMExtensionFunction):
          GMExtensionFunction func = _res as GMExtensionFunction;
          return func != null ? functions.Remove(func) : false;
        case nameof(GMExtensionConstant):
          GMExtensionConstant constant = _res as GMExtensionConstant;
          return constant != null ? constants.Remove(constant) : false;
        case nameof(GMProxyFile):
          GMProxyFile proxy = _res as GMProxyFile;
          return proxy != null ? ProxyFiles.Remove(proxy) : false;
        default:
          return false;
      }
    }

    /// <summary>
    /// This file's own name is checked first, then functions, constants and proxy files, and the
    /// first name match wins. If a function and a constant share a name, the function is returned.
    /// </summary>
    public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
    {
      if (_resourceName == name)
      {
        _res = this;
        return true;
      }

      GMExtensionFunction obj = functions.Find(x => x.name == _resourceName);
      if (obj != null)
      {
        _res = obj;
        return true;
      }

      GMExtensionConstant con = constants.Find(x => x.name == _resourceName);
      if (con != null)
      {
        _res = con;
        return true;
      }

      GMProxyFile prox = ProxyFiles.Find(x => x.name == _resourceName);
      if (prox != null)
      {
        _res = prox;
        return true;
      }

      _res = null;
      return false;
    }

    /// <summary>
    /// The base result is combined with each proxy file's ConfigRenamed. The non-short-circuit |=
    /// visits every proxy file even after one has reported a change.
    /// </summary>
    internal override bool ConfigRenamed(string _oldName, string _newName)
    {
      bool dirty = base.ConfigRenamed(_oldName, _newName);

      if (ProxyFiles != null)
      {
        foreach (GMProxyFile item in ProxyFiles)
        {
          dirty |= item.ConfigRenamed(_oldName, _newName);
        }
      }

      return dirty;
    }
  }
}

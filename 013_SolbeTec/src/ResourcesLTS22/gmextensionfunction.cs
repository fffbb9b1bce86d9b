/*
 * Function exported by an extension file. It holds its external name, help and documentation text,
 * a hidden flag, and integer kind, return type, argument count and argument list. It has no path
 * of its own, adds nothing to PostDeserialise beyond the base call, and takes ownership of its
 * argument list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using System.Runtime.CompilerServices;

using SolbeTec.Inspector23;
using SolbeTec.Inspector23LTS22;
using SolbeTec.ResourcesLTS22;

namespace SolbeTec.ResourcesLTS22
{
  [System.Runtime.Serialization.DataContract]
  public class GMExtensionFunction : ResourceBase
  {
    public GMExtensionFunction()
    {
    }

    [System.Runtime.Serialization.DataMember]
    public string externalName
    {
      get { return GetValue(mExternalName); }
      set { SetValueAndThrowChange(value, ref mExternalName); }
    }
    private string mExternalName = "";

    [System.Runtime.Serialization.DataMember]
    [Inspector23.InspectableIgnore]
    public int kind
    {
      get { return GetValue(mKind); }
      set { SetValueAndThrowChange(value, ref mKind); }
    }
    private int mKind;

    [System.Runtime.Serialization.DataMember]
    public string help
    {
      get { return GetValue(mHelp); }
      set { SetValueAndThrowChange(value, ref mHelp); }
    }
    private string mHelp = "";

    [System.Runtime.Serialization.DataMember]
    public bool hidden
    {
      get { return GetValue(mHidden); }
      set { SetValueAndThrowChange(value, ref mHidden); }
    }
    private bool mHidden;

    [System.Runtime.Serialization.DataMember]
    [Inspector23.InspectableIgnore]
    public int returnType
    {
      get { return GetValue(mReturnType); }
      set { SetValueAndThrowChange(value, ref mReturnType); }
    }
    private int mReturnType;

    /// <summary>
    /// Stored independently; this class does not derive it from args.Count.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int argCount
    {
      get { return GetValue(mArgCount); }
      set { SetValueAndThrowChange(value, ref mArgCount); }
    }
    private int mArgCount;

    /// <summary>
    /// A list of integers, created empty so a new function starts with a non-null list.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public ResourceList<int> args
    {
      get { return GetValue(mArgs); }
      set { SetValueAndAlwaysThrowChange(value, ref mArgs); }
    }
    private ResourceList<int> mArgs = new ResourceList<int>();

    [System.Runtime.Serialization.DataMember]
    public string documentation
    {
      get { return GetValue(mDocumentation); }
      set { SetValueAndThrowChange(value, ref mDocumentation); }
    }
    private string mDocumentation = "";

    public override string GetPath(string _name = null)
    {
      return string.Empty;
    }

    public override void PostDeserialise(GMProject _project)
    {
      base.PostDeserialise(_project);
    }

    /// <summary>
    /// Makes this function the Owner of args, skipping a null list.
    /// </summary>
    protected override void SetIChangeableOwners()
    {
      if (args != null)
        args.Owner = this;
    }
  }
}

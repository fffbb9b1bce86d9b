/*
 * Framework entry of an extension. It starts out named "placeholder.framework", carries a
 * weak-reference flag and an integer embed value, and has no path of its own.
 */
using GameMaker.Inspector;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


using SolbeTec.Core.Search;
using SolbeTec.Inspector;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
  [System.Runtime.Serialization.DataContract]
  public class GMExtensionFrameworkEntry : ResourceBase
  {
    public GMExtensionFrameworkEntry() : base()
    {
      // The backing field is written directly after the base constructor, so the default name is
      // set without going through the name property.
      mName = "placeholder.framework";
    }

    [System.Runtime.Serialization.DataMember]
    public bool weakReference
    {
        get { return GetValue(mWeakReference); }
        set { SetValueAndThrowChange(value, ref mWeakReference); }
    }
    private bool mWeakReference;

    [System.Runtime.Serialization.DataMember]
    public int embed
    {
        get { return GetValue(mEmbed); }
        set { SetValueAndThrowChange(value, ref mEmbed); }
    }
    private int mEmbed;
    public override string GetPath(string _name = null)
    {
      return string.Empty;
    }
  }
}

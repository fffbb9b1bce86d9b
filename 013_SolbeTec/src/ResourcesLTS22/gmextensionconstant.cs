/*
 * Named constant inside an extension file, with a string value that starts empty and a hidden
 * flag. It lives in its owning file's constants list and has no path of its own.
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
  public class GMExtensionConstant : ResourceBase
  {
    public GMExtensionConstant() : base()
    {
    }

    [System.Runtime.Serialization.DataMember]
    public string value
    {
      get { return GetValue(mValue); }
      set { SetValueAndThrowChange(value, ref mValue); }
    }
    private string mValue = "";

    [System.Runtime.Serialization.DataMember]
    public bool hidden
    {
      get { return GetValue(mHidden); }
      set { SetValueAndThrowChange(value, ref mHidden); }
    }
    private bool mHidden;

    /// <summary>
    /// The empty path leaves location to the owning GMExtensionFile, which stores the constant in
    /// its constants list.
    /// </summary>
    public override string GetPath(string _name = null)
    {
      return string.Empty;
    }
  }
}

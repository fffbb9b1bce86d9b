/*
 * Proxy file belonging to an extension file. It holds a long target mask that starts at zero and
 * is read and written through GetConfigValue and SetConfigValueAndThrowChange. It has no path of
 * its own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
  [System.Runtime.Serialization.DataContract]
  public class GMProxyFile : ResourceBase
  {
    public GMProxyFile() : base()
    {
    }

    [System.Runtime.Serialization.DataMember]
    [InspectableIgnore]
    public long TargetMask
    {
      get { return GetConfigValue(mTargetMask); }
      set { SetConfigValueAndThrowChange(value, ref mTargetMask, false); }
    }
    private long mTargetMask;

    public override string GetPath(string _name = null)
    {
      return string.Empty;
    }
  }
}

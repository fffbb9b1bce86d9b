using SolbeTec;
using System.Windows;
using SolbeTec.Core;
using SolbeTec.Resources;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    [System.Runtime.Serialization.DataContract]
    public class GMAudioGroup : SolbeTec.Resources.GMBaseGroup
	{
		public GMAudioGroup()
		{
			version = new SerialiseVersion(1, 3);
		}

		public static string DefaultGroupName = "audiogroup_default";

		public override string GetPath(string _name = null)
		{
            return _name ?? name;
		}

		public override string GetDirectory(string _name = null)
		{
            return "audiogroups";
		}

		public override string Upgrade(string _object)
		{
            JObject jObject = JObject.Parse(_object);
            if (loadedVersion < "1.3")
            {
                eTargetPlatforms e = (eTargetPlatforms)jObject["targets"].Value<long>();
                e = e | (eTargetPlatforms)(-461502627246625007L);
                jObject["targets"] = ((long)e).ToString();
            }
            version = new SerialiseVersion(1, 3);
            jObject["resourceVersion"] = this.resourceVersion;
            return JsonConvert.SerializeObject(jObject, JSONSerialiseInfo.DefaultSettings);

		}
	}
}

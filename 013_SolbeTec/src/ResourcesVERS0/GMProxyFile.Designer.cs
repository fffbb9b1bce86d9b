using SolbeTec;
using System;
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
    public class GMProxyFile : SolbeTec.Resources.ResourceBase
	{
		public GMProxyFile()
		{
		}

		private long mTargetMask = -1L;
		[System.Runtime.Serialization.DataMember()]
		[SolbeTec.Inspector.InspectableIgnore()]
		public long TargetMask
		{
			get
			{
				return (long)this.GetConfigValue(this.mTargetMask, "TargetMask");
			}
			set
			{
				this.SetConfigValueAndThrowChange(value, ref this.mTargetMask, false, "TargetMask");
			}
		}

        public override string GetPath(string _name = null)
		{
			return String.Empty;
		}

	}
}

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
    public class GMBaseGroup : SolbeTec.Resources.ResourceBase
	{
		public GMBaseGroup()
		{
		}

		private SolbeTec.Resources.eTargetPlatforms mTargets = SolbeTec.Resources.eTargetPlatforms.AllPlatforms;
		[System.Runtime.Serialization.DataMember()]
		public SolbeTec.Resources.eTargetPlatforms targets
		{
			get
			{
				return (SolbeTec.Resources.eTargetPlatforms)this.GetConfigValue((long)this.mTargets, "targets");
			}
			set
			{
				this.SetConfigValueAndThrowChange(value, ref this.mTargets, false, "targets");
			}
		}

		public override bool NameMustBeUnique()
		{
			return true;
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			if (ProjectInfo.IsLoading)
			{
				_project?.AddResourceNameLookup(this);
			}
		}
	}
}

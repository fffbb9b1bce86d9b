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
    public class GMExtensionFrameworkEntry : SolbeTec.Resources.ResourceBase
	{
		public GMExtensionFrameworkEntry()
		{
			mName = "placeholder.framework";
		}

		private bool mWeakReference = false;
		[System.Runtime.Serialization.DataMember()]
		public bool weakReference
		{
			get
			{
				return (bool)this.GetValue(this.mWeakReference, "weakReference");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mWeakReference, "weakReference");
			}
		}

		private int mEmbed = 0;
		[System.Runtime.Serialization.DataMember()]
		public int embed
		{
			get
			{
				return (int)this.GetValue(this.mEmbed, "embed");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mEmbed, "embed");
			}
		}

        public override string GetPath(string _name = null)
		{
			return String.Empty;
		}
	}
}

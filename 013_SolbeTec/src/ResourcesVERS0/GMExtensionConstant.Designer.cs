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
    public class GMExtensionConstant : SolbeTec.Resources.ResourceBase
	{
		public GMExtensionConstant()
		{
		}

		private string mValue = "";
		[System.Runtime.Serialization.DataMember()]
		public string value
		{
			get
			{
				return (string)this.GetValue(this.mValue, "value");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mValue, "value");
			}
		}

		private bool mHidden = false;
		[System.Runtime.Serialization.DataMember()]
		public bool hidden
		{
			get
			{
				return (bool)this.GetValue(this.mHidden, "hidden");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mHidden, "hidden");
			}
		}

        public override string GetPath(string _name = null)
		{
			return String.Empty;
		}

	}
}

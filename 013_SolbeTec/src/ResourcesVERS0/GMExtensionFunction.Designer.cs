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
    public class GMExtensionFunction : SolbeTec.Resources.ResourceBase
	{
		public GMExtensionFunction()
		{
		}

		private string mExternalName = "";
		[System.Runtime.Serialization.DataMember()]
		public string externalName
		{
			get
			{
				return (string)this.GetValue(this.mExternalName, "externalName");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mExternalName, "externalName");
			}
		}

		private int mKind = 0;
		[System.Runtime.Serialization.DataMember()]
		[SolbeTec.Inspector.InspectableIgnore()]
		public int kind
		{
			get
			{
				return (int)this.GetValue(this.mKind, "kind");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mKind, "kind");
			}
		}

		private string mHelp = "";
		[System.Runtime.Serialization.DataMember()]
		public string help
		{
			get
			{
				return (string)this.GetValue(this.mHelp, "help");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mHelp, "help");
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

		private int mReturnType = 0;
		[System.Runtime.Serialization.DataMember()]
		[SolbeTec.Inspector.InspectableIgnore()]
		public int returnType
		{
			get
			{
				return (int)this.GetValue(this.mReturnType, "returnType");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mReturnType, "returnType");
			}
		}

		private int mArgCount = 0;
		[System.Runtime.Serialization.DataMember()]
		public int argCount
		{
			get
			{
				return (int)this.GetValue(this.mArgCount, "argCount");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mArgCount, "argCount");
			}
		}

		private ResourceList<int> mArgs = new ResourceList<int>();
		[System.Runtime.Serialization.DataMember()]
		public ResourceList<int> args
		{
			get
			{
				return (ResourceList<int>)this.GetValue(this.mArgs, "args");
			}
			set
			{
				this.SetValueAndAlwaysThrowChange(value, ref this.mArgs, "args");
			}
		}

		private string mDocumentation = "";
		[System.Runtime.Serialization.DataMember()]
		public string documentation
		{
			get
			{
				return (string)this.GetValue(this.mDocumentation, "documentation");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mDocumentation, "documentation");
			}
		}

        public override string GetPath(string _name = null)
		{
			return String.Empty;
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
		}

		protected override void SetIChangeableOwners()
		{
			if (args != null) args.Owner = this;
		}
	}
}

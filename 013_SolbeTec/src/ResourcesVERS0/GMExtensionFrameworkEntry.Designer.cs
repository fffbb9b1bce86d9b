using SolbeTec;
using SolbeTec.Elements.PublishSettings;
using System;
using System.Windows;
using SolbeTec.Core;
using SolbeTec.GML.AST;
using SolbeTec.GML;
using SolbeTec.Scene;
using SolbeTec.YAML;
using SolbeTec.Resources;
using System.Runtime.Serialization;
using SolbeTec.IO;
using SolbeTec.Server.Model.Redirection;
using SolbeTec.Settings;
using SolbeTec.WAD;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources.Workarounds;
using SolbeTec.GML.Tab;
using SolbeTec.Utils.Save;
using SolbeTec.ResourcesVERS0.FastSerialisation;
using SolbeTec.Server;
using SolbeTec.Utils;
using SolbeTec.Other;
using SolbeTec.GML.PH5;
using SolbeTec.GML.PH5.Lexer;
using SolbeTec.GML.PH5.Parser;
using SolbeTec.GML.PH5.CParser;
using Antlr4.Runtime;
using SolbeTec.Dialog;
using SolbeTec.Plugin;
using PluginInternal;
using SolbeTec.WAD.Output;
using SolbeTec.Utils.WPF;
using SolbeTec.GML.Debug;
using SolbeTec.GML.Tab.DebuggerPanel;
using SolbeTec.NativeLibs;
using SolbeTecUpCompat;
using SolbeTecUpCompat2;
using SolbeTecUpCompat3;
using SolbeTecUpCompat4;
using SolbeTecUpCompat5;
using SolbeTecUpCompat6;
using SolbeTecUpCompat7;
using SolbeTecUpCompat8;
using SolbeTecUpCompat9;
using SolbeTecUpCompat10;
using SolbeTecUpCompat11;
using SolbeTecUpCompat12;
using SolbeTecUpCompat13;
using SolbeTecUpCompat14;
using SolbeTecUpCompat15;
using SolbeTecUpCompat16;
using SolbeTecUpCompat17;
using SolbeTecUpCompat18;
using SolbeTecUpCompat19;
using SolbeTecUpCompat20;
using SolbeTecUpCompat21;
using SolbeTecUpCompat22;
using SolbeTecUpCompat23;
using SolbeTecUpCompat24;
using SolbeTecUpCompat25;
using SolbeTecUpCompat26;
using SolbeTecUpCompat27;
using SolbeTecUpCompat28;
using SolbeTecUpCompat29;
using SolbeTecUpCompat30;
using SolbeTecUpCompat31;
using SolbeTecUpCompat32;
using SolbeTecUpCompat33;
using SolbeTecUpCompat34;
using SolbeTecUpCompat35;
using SolbeTecUpCompat36;
using SolbeTecUpCompat37;
using SolbeTecUpCompat38;
using SolbeTecUpCompat39;
using SolbeTecUpCompat40;
using SolbeTecUpCompat41;
using SolbeTecUpCompat42;
using SolbeTecUpCompat43;
using SolbeTecUpCompat44;
using SolbeTecUpCompat45;
using SolbeTecUpCompat46;
using SolbeTecUpCompat47;
using SolbeTecUpCompat48;
using SolbeTecUpCompat49;
using SolbeTecUpCompat50;
using SolbeTecUpCompat51;
using SolbeTecUpCompat52;
using SolbeTecUpCompat53;
using SolbeTecUpCompat54;
using SolbeTecUpCompat55;
using SolbeTecUpCompat56;
using SolbeTecUpCompat57;
using SolbeTecUpCompat58;
using SolbeTecUpCompat59;
using SolbeTecUpCompat60;
using SolbeTecUpCompat61;
using SolbeTecUpCompat62;
using SolbeTecUpCompat63;
using SolbeTecUpCompat64;
using SolbeTecUpCompat65;
using SolbeTecUpCompat66;
using SolbeTecUpCompat67;
using SolbeTecUpCompat68;
using SolbeTecUpCompat69;
using SolbeTecUpCompat70;
using SolbeTecUpCompat71;
using SolbeTecUpCompat72;
using SolbeTecUpCompat73;

namespace SolbeTec.ResourcesVERS0
{
    [System.Runtime.Serialization.DataContract]
    public class GMExtensionFrameworkEntry : SolbeTec.ResourcesVERS0.ResourceBase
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

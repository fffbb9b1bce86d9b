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

namespace SolbeTec.ResourcesVERS0
{
    [System.Runtime.Serialization.DataContract]
    public class GMProxyFile : SolbeTec.ResourcesVERS0.ResourceBase
	{
		public GMProxyFile()
		{
		}

		private long mTargetMask = -1L;
		[System.Runtime.Serialization.DataMember()]
		[SolbeTec.Inspector23.InspectableIgnore()]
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

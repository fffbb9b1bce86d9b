using SolbeTec;
using SolbeTec.Elements.PublishSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SolbeTec.Core;
using SolbeTec.GML.AST;
using SolbeTec.GML;
using SolbeTec.Scene;
using SolbeTec.YAML;
using SolbeTec.Resources;
using System.Runtime.Serialization;
using System.IO;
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
    public class GMExtensionFile : SolbeTec.ResourcesVERS0.ResourceBase, IResourceContainer, IProvideText
	{
		public GMExtensionFile()
		{
		}

		private string mFilename = "";
		[System.Runtime.Serialization.DataMember()]
		public string filename
		{
			get
			{
				return (string)this.GetValue(this.mFilename, "filename");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mFilename, "filename");
			}
		}

		private string mOrigname = "";
		[System.Runtime.Serialization.DataMember()]
		[SolbeTec.Inspector23.InspectableIgnore()]
		public string origname
		{
			get
			{
				return (string)this.GetValue(this.mOrigname, "origname");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mOrigname, "origname");
			}
		}

		private string mInit = "";
		[System.Runtime.Serialization.DataMember()]
		public string init
		{
			get
			{
				return (string)this.GetValue(this.mInit, "init");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mInit, "init");
			}
		}

		private string mFinal = "";
		[System.Runtime.Serialization.DataMember()]
		public string final
		{
			get
			{
				return (string)this.GetValue(this.mFinal, "final");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mFinal, "final");
			}
		}

		private int mKind = 0;
		[System.Runtime.Serialization.DataMember()]
		[SolbeTec.Inspector23.InspectableIgnore()]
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

		private bool mUncompress = false;
		[System.Runtime.Serialization.DataMember()]
		public bool uncompress
		{
			get
			{
				return (bool)this.GetValue(this.mUncompress, "uncompress");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mUncompress, "uncompress");
			}
		}

		private ResourceList<GMExtensionFunction> mFunctions = new ResourceList<GMExtensionFunction>();
		[System.Runtime.Serialization.DataMember()]
		public ResourceList<GMExtensionFunction> functions
		{
			get
			{
				return (ResourceList<GMExtensionFunction>)this.GetValue(this.mFunctions, "functions");
			}
			set
			{
				this.SetValueAndAlwaysThrowChange(value, ref this.mFunctions, "functions");
			}
		}

		private ResourceList<GMExtensionConstant> mConstants = new ResourceList<GMExtensionConstant>();
		[System.Runtime.Serialization.DataMember()]
		public ResourceList<GMExtensionConstant> constants
		{
			get
			{
				return (ResourceList<GMExtensionConstant>)this.GetValue(this.mConstants, "constants");
			}
			set
			{
				this.SetValueAndAlwaysThrowChange(value, ref this.mConstants, "constants");
			}
		}

		private ResourceList<GMProxyFile> mProxyFiles = new ResourceList<GMProxyFile>();
		[System.Runtime.Serialization.DataMember()]
		public ResourceList<GMProxyFile> ProxyFiles
		{
			get
			{
				return (ResourceList<GMProxyFile>)this.GetValue(this.mProxyFiles, "ProxyFiles");
			}
			set
			{
				this.SetValueAndAlwaysThrowChange(value, ref this.mProxyFiles, "ProxyFiles");
			}
		}

		private long mCopyToTargets = -1L;
		[System.Runtime.Serialization.DataMember()]
		[SolbeTec.Inspector23.InspectableIgnore()]
		public long copyToTargets
		{
			get
			{
				return (long)this.GetConfigValue(this.mCopyToTargets, "copyToTargets");
			}
			set
			{
				this.SetConfigValueAndThrowChange(value, ref this.mCopyToTargets, false, "copyToTargets");
			}
		}

		private bool mUsesRunnerInterface = false;
		[System.Runtime.Serialization.DataMember()]
		public bool usesRunnerInterface
		{
			get
			{
				return (bool)this.GetValue(this.mUsesRunnerInterface, "usesRunnerInterface");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mUsesRunnerInterface, "usesRunnerInterface");
			}
		}


		private ResourceList<GMExtensionFunction> mOrder = new ResourceList<GMExtensionFunction>();
		[System.Runtime.Serialization.DataMember()]
		[SolbeTec.Inspector23.InspectableIgnore()]
		[Newtonsoft.Json.JsonConverter(typeof(ResourceLinkListConverter<SolbeTec.ResourcesVERS0.GMExtensionFunction>))]
		[GMSCLibrary23.GMSCSymbolicLink(typeof(System.Collections.Generic.List<SolbeTec.ResourcesVERS0.FastSerialisation.ResourceSymbolicLink>))]
		public ResourceList<GMExtensionFunction> order
		{
			get
			{
				return (ResourceList<GMExtensionFunction>)this.GetValue(this.mOrder, "order");
			}
			set
			{
				this.SetValueAndAlwaysThrowChange(value, ref this.mOrder, "order");
			}
		}

		#region IProvideText
		public sealed class GMExtensionFile_FilesystemLink : ResourceBase
		{
			[DataMember()]
			[SolbeTec.Inspector23.InspectableIgnore()]
			public string Path { get; set; }

		}

		IReadOnlyList<DocumentLink> IProvideText.DocumentLinks
		{
			get
			{
				if (String.IsNullOrEmpty(filename))
				{
					return Array.Empty<DocumentLink>();
				}

				List<DocumentLink> links = new List<DocumentLink>(4);
				string directory = Path.GetDirectoryName(parent?.GetHostedFilePath()) ?? "";
				string projectPath = ProjectInfo.GetProjectPath(project);
				projectPath = Path.GetDirectoryName(projectPath);
    
				if (projectPath is not null && Path.GetExtension(filename) == ".ext")
				{
					string iosSourcePath = Path.Combine(projectPath, directory, "iOSSource");
					if (Directory.Exists(iosSourcePath))
					{
						foreach(string fl in Directory.EnumerateFiles(iosSourcePath))
						{
							GMExtensionFile_FilesystemLink res = new GMExtensionFile_FilesystemLink()
							{
								Path = fl,
								parent = this,
								project = project
							};
							links.Add(new DocumentLink(res, fl, "_Argument0", Path.GetFileName(fl)));
						}
					}

					string androidSourcePath = Path.Combine(projectPath, directory, "AndroidSource", "Java");
					if (Directory.Exists(androidSourcePath))
					{
						foreach (string fl in Directory.EnumerateFiles(androidSourcePath))
						{
							GMExtensionFile_FilesystemLink res = new GMExtensionFile_FilesystemLink()
							{
								Path = fl,
								parent = this,
								project = project
							};
							links.Add(new DocumentLink(res, fl, "_Argument0", Path.GetFileName(fl)));
						}
					}

					return links;
				}

				links.Add(new DocumentLink(this, Path.Combine("${project_dir}", directory, filename), "_Argument0", filename));
        
				return links;
			}
		}
		string IProvideText.CreateNewDocumentCommand
		{
			get
			{
				return "gmextensionfile_create_new_document";
			}
		}
		string IProvideText.DeleteDocumentCommand
		{
			get
			{
				return "gmextensionfile_delete_document";
			}
		}
		string IProvideText.DocumentContextMenuCommand
		{
			get
			{
				return null;
			}
		}
		string IProvideText.DocumentLinksSourceProperty
		{
			get
			{
				return "fsysLinks";
			}
		}
		#endregion
	
        public override string GetPath(string _name = null)
		{
			return String.Empty;
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			foreach (var f in functions)
			{
				f.parent = this;
				f.PostDeserialise(_project);
			}
			foreach (var f in constants)
			{
				f.parent = this;
				f.PostDeserialise(_project);
			}
			foreach (var f in ProxyFiles)
			{
				f.parent = this;
				f.PostDeserialise(_project);
			}
			RemoveBadReferences();
		}

		protected override void SetIChangeableOwners()
		{
			if (functions != null) functions.Owner = this;
			if (constants != null) constants.Owner = this;
			if (ProxyFiles != null) ProxyFiles.Owner = this;
			if (order != null) order.Owner = this;
		}

		#region IResourceContainer 
		public bool ContainsChildren()
		{
			return false;
		}

		public bool ContainsSubResources()
		{
			return true;
		}

		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> list = new List<ResourceBase>();
			foreach (var f in functions)
			{
				list.Add(f);
			}
			foreach (var f in constants)
			{
				list.Add(f);
			}
			foreach (var f in ProxyFiles)
			{
				list.Add(f);
			}
			return _sort(list);
		}

		public bool AddResource(ResourceBase _res)
		{
			if (_res == this)
				return false;
			if (_res.parent == this)
				return false;
			
			switch (_res.GetType().Name)
			{
				case "GMExtensionFunction":
					{
						var res = _res as GMExtensionFunction;
						if(!ProjectInfo.IsLoading && functions.Contains(res))
							return false;
                        functions.Add(res);
                        return true;
					}
				case "GMExtensionConstant":
					{
						var res = _res as GMExtensionConstant;
						if(!ProjectInfo.IsLoading && constants.Contains(res))
							return false;
                        constants.Add(res);
                        return true;
					}
				case "GMProxyFile":
					{
						var res = _res as GMProxyFile;
						if(!ProjectInfo.IsLoading && ProxyFiles.Contains(res))
							return false;
                        ProxyFiles.Add(res);
                        return true;
					}
				default:
					return false;
			};
		}

		public bool RemoveResource(ResourceBase _res)
		{
			switch (_res.GetType().Name)
			{
				case "GMExtensionFunction":
					{
						var res = _res as GMExtensionFunction;
						if(res != null)
							return functions.Remove(res);
						break;
					}
				case "GMExtensionConstant":
					{
						var res = _res as GMExtensionConstant;
						if(res != null)
							return constants.Remove(res);
						break;
					}
				case "GMProxyFile":
					{
						var res = _res as GMProxyFile;
						if(res != null)
							return ProxyFiles.Remove(res);
						break;
					}
				default:
					return false;
			};
			return false;
		}
		
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			if (_resourceName == name)
			{
				_res = this;
				return true;
			}
			{
				var tmp = functions.Find(x => x.name == _resourceName);
				if (tmp != null)
				{
					_res = tmp;
					return true;
				}
			}
			{
				var tmp = constants.Find(x => x.name == _resourceName);
				if (tmp != null)
				{
					_res = tmp;
					return true;
				}
			}
			{
				var tmp = ProxyFiles.Find(x => x.name == _resourceName);
				if (tmp != null)
				{
					_res = tmp;
					return true;
				}
			}
			_res = null;
			return false;
		}

		internal override bool ConfigRenamed(string _oldName, string _newName)
		{
			bool renamed = base.ConfigRenamed(_oldName, _newName);
			if (ProxyFiles != null)
			{
				foreach (GMProxyFile proxyFile in ProxyFiles)
				{
					renamed |= proxyFile.ConfigRenamed(_oldName, _newName);
				} 
			}
			return renamed;
		}
		#endregion
	}
}

using SolbeTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SolbeTec.Core;
using SolbeTec.Resources;
using System.Runtime.Serialization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    [System.Runtime.Serialization.DataContract]
    public class GMExtensionFile : SolbeTec.Resources.ResourceBase, IResourceContainer, IProvideText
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
		[SolbeTec.Inspector.InspectableIgnore()]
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
		[SolbeTec.Inspector.InspectableIgnore()]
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
		[SolbeTec.Inspector.InspectableIgnore()]
		[Newtonsoft.Json.JsonConverter(typeof(ResourceLinkListConverter<SolbeTec.Resources.GMExtensionFunction>))]
		[GMSCLibrary23.GMSCSymbolicLink(typeof(System.Collections.Generic.List<SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink>))]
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
			[SolbeTec.Inspector.InspectableIgnore()]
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

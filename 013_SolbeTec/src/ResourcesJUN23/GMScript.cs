/*
 * Declares resource types for scripts, shaders, sounds, texture groups and timelines, with their
 * state held in properties that go through the base class's GetValue and SetValue helpers.
 * Scripts, shaders and sounds build their file names from a per-type folder plus the resource
 * name. GetAllFilePaths, Rename and PostDuplicate all reuse those same name builders, so the paths
 * agree with each other. Rename calls the base rename first and then moves the companion files
 * from the old name to the new one. PostDuplicate moves files named after the source resource to
 * the copy's name. A timeline acts as a container that exposes its moments and their events.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.ResourcesJUN23.FastSerialisation;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23
{
	[System.Runtime.Serialization.DataContract]
	[InspectableLayout(FillLayout = true)]
	public class GMScript : ResourceBase, IProvideText
	{
		/// <summary>
		/// When true, the script also owns a .dnd layout file beside its code file.
		/// GetAllFilePaths, Rename and PostDuplicate all check this flag, and IsDocumentVisualized
		/// returns it.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[InspectableIgnore]
		public bool isDnD
		{
			get { return GetValue<bool>(mIsDnD, "isDnD"); }
			set { SetValueAndThrowChange<bool>(value, ref mIsDnD, "isDnD"); }
		}
		private bool mIsDnD = false;

		[System.Runtime.Serialization.DataMember]
		[InspectableIgnore]
		public bool isCompatibility
		{
			get { return GetValue<bool>(mIsCompatibility, "isCompatibility"); }
			set { SetValueAndThrowChange<bool>(value, ref mIsCompatibility, "isCompatibility"); }
		}
		private bool mIsCompatibility = false;


		[Inspectable("Inspector_Script", null, 40, AllowCoalesce = false, CustomLayout = "Inspector_DocPreview")]
		public string ScriptPath
		{
			get
			{
				// This is an absolute path. For example, with name "scr_a" in a non-Ecma project,
				// it is the project folder, then scripts/scr_a, then scr_a.gml.
				string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
				return FileIO.PathCombine(projDir, GetDirectory(), GetScriptPath());
			}
		}

		public IReadOnlyList<string> DocumentPaths => new[] { ScriptPath };

		public bool IsDocumentVisualized => isDnD;


		public override string GetDirectory(string _name = null)
		{
			// If both _name and name are null, the directory is "scripts" combined with an empty
			// string.
			return FileIO.PathCombine("scripts", _name ?? name ?? string.Empty);
		}
		public string GetScriptPath(string? _name = null)
		{
			// The project's isEcma flag chooses the extension: ".js" when set, ".gml" otherwise.
			return (_name ?? name ?? string.Empty) + (project.isEcma ? ".js" : ".gml");
		}
		public string GetDnDLayoutPath(string? _name = null)
		{
			// The suffix is added after the full script file name, giving for example
			// "scr_a.gml.dnd".
			return GetScriptPath(_name) + ".dnd";
		}

		public override List<string> GetAllFilePaths()
		{
			// These paths are relative to the project folder, and the resource's own path comes
			// first.
			List<string> files = new List<string>
			{
				path,
				FileIO.PathCombine(GetDirectory(), GetScriptPath())
			};
			if (isDnD)
				files.Add(FileIO.PathCombine(GetDirectory(), GetDnDLayoutPath()));

			return files;
		}

		protected override bool Rename(string _newName)
		{
			// An inactive resource or a read-only project reports success without renaming any
			// files.
			if (!IsActive || project?.isReadOnly == true)
				return true;

			// The name is captured before the base call, so the old file names are built from the
			// name the resource had on entry.
			string oldName = name;
			if (base.Rename(_newName))
			{
				string oldPath = GetScriptPath(oldName);
				string newPath = GetScriptPath(_newName);
				// The code file is renamed first. If that fails, the method returns false without
				// touching the .dnd file, even though the base rename has already run.
				if (!RenameResourceFile(_newName, oldPath, newPath))
					return false;

				if (isDnD)
				{
					oldPath = GetDnDLayoutPath(oldName);
					newPath = GetDnDLayoutPath(_newName);
					if (!RenameResourceFile(_newName, oldPath, newPath))
						return false;
				}

				return true;
			}
			return false;
		}

		public override void PostDuplicate(ResourceBase _from)
		{
			// Both paths use this resource's own directory. Duplicating scr_a as scr_b looks for
			// scripts/scr_b/scr_a.gml and moves it to scripts/scr_b/scr_b.gml.
			string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

			string sCodeFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetScriptPath(_from.name));
			string dCodeFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetScriptPath());

			// in case a blank script was created - delete it 
			FileIO.DeleteFile(dCodeFilePath);

			// If no source file exists, the destination stays deleted.
			if (FileIO.CheckFileExists(sCodeFilePath))
				FileIO.MoveFile(sCodeFilePath, dCodeFilePath);

			if (isDnD)
			{
				sCodeFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetDnDLayoutPath(_from.name));
				dCodeFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetDnDLayoutPath());
				FileIO.DeleteFile(dCodeFilePath);
				if (FileIO.CheckFileExists(sCodeFilePath))
					FileIO.MoveFile(sCodeFilePath, dCodeFilePath);
			}
		}
	}

	[System.Runtime.Serialization.DataContract]
	[InspectableLayout(FillLayout = true)]
	public class GMShader : ResourceBase, IProvideText
	{
		/// <summary>
		/// New shaders start as GLSLES until a loaded or assigned value replaces the type.
		/// </summary>
		private eShaderType mType = eShaderType.GLSLES;
		[System.Runtime.Serialization.DataMember]
		public eShaderType type
		{
			get { return GetValue<eShaderType>(mType, "type"); }
			set { SetValueAndThrowChange<eShaderType>(value, ref mType, "type"); }
		}

		public override string GetDirectory(string? _name = null)
		{
			return FileIO.PathCombine("shaders", _name ?? name ?? string.Empty);
		}
		public string GetVertexShader(string? _name = null)
		{
			return (_name ?? name ?? string.Empty) + ".vsh";
		}
		public string GetFragmentShader(string? _name = null)
		{
			return (_name ?? name ?? string.Empty) + ".fsh";
		}

		[Inspectable("GMShader_VertexShaderPath", null, 55, AllowCoalesce = false, CustomLayout = "Inspector_DocPreview")]
		public string VertexShaderPath
		{
			get
			{
				string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
				return FileIO.PathCombine(projDir, GetDirectory(), GetVertexShader());
			}
		}

		[Inspectable("GMShader_FragmentShaderPath", null, 65, AllowCoalesce = false, CustomLayout = "Inspector_DocPreview")]
		public string FragmentShaderPath
		{
			get
			{
				string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
				return FileIO.PathCombine(projDir, GetDirectory(), GetFragmentShader());
			}
		}

		/// <summary>
		/// The vertex shader path is always listed before the fragment shader path.
		/// </summary>
		public IReadOnlyList<string> DocumentPaths => new[] { VertexShaderPath, FragmentShaderPath };

		public bool IsDocumentVisualized => false;

		public override List<string> GetAllFilePaths()
		{
			List<string> files = new List<string>
			{
				path,
				FileIO.PathCombine(GetDirectory(), GetVertexShader()),
				FileIO.PathCombine(GetDirectory(), GetFragmentShader())
			};
			return files;
		}

		protected override bool Rename(string _newName)
		{
			if (!IsActive || project?.isReadOnly == true)
				return true;

			string oldName = name;
			string? projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
			if (base.Rename(_newName))
			{
				// After a successful base rename, a null previous name means there are no old
				// files to move, so the method returns true at once.
				if (oldName == null)
					return true;

				string oldVertPath = GetVertexShader(oldName);
				string newVertPath = GetVertexShader(_newName);
				string oldFragPath = GetFragmentShader(oldName);
				string newFragPath = GetFragmentShader(_newName);
				// The vertex file is renamed before the fragment file. A failure on the vertex
				// file returns false and leaves the fragment file under its old name.
				if (!RenameResourceFile(_newName, oldVertPath, newVertPath))
					return false;
				if (!RenameResourceFile(_newName, oldFragPath, newFragPath))
					return false;

				return true;
			}
			return false;
		}

		public override void PostDuplicate(ResourceBase _from)
		{
			string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

			string sVertFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetVertexShader(_from.name));
			string dVertFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetVertexShader());

			string sFragFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetFragmentShader(_from.name));
			string dFragFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetFragmentShader());

			// in case a blank script was created - delete it 
			if (FileIO.CheckFileExists(dVertFilePath))
				FileIO.DeleteFile(dVertFilePath);
			if (FileIO.CheckFileExists(sVertFilePath))
				FileIO.MoveFile(sVertFilePath, dVertFilePath);

			// in case a blank script was created - delete it 
			if (FileIO.CheckFileExists(dFragFilePath))
				FileIO.DeleteFile(dFragFilePath);
			if (FileIO.CheckFileExists(sFragFilePath))
				FileIO.MoveFile(sFragFilePath, dFragFilePath);
		}
	}

	[SolbeTec.Inspector23.InspectableClass]
	[System.Runtime.Serialization.DataContract]
	public class GMSound : ResourceBase
	{
		/// <summary> float: Maximum volume to play the sound at. </summary>
		private float mVolume = 1f;
		[System.Runtime.Serialization.DataMember]
		[InspectableRange(LocalisedName = "Sequence_Volume", MinRange = 0.0f, MaxRange = 1.0f, CustomLayout = "Inspector_AlignedSlider_Float", Category = "Sequence_Volume", Order = 100)]
		public float volume
		{
			get { return GetValue<float>(mVolume); }
			set { SetValueAndThrowChangeIn<float>(value, ref mVolume, this, "volume"); }
		}

		/// <summary> int: The target bitrate for the OGG output, input is read-only. </summary>
		private int mBitRate = 128;
		[System.Runtime.Serialization.DataMember]
		[Inspectable("Inspector_BitRate", null, 96, Category = "Inspector_Category_TargetOptions", Order = 330, CustomLayout = "Inspector_Sound_BitRate")]
		public int bitRate
		{
			get { return GetValue<int>(mBitRate); }
			set { SetValueAndThrowChangeIn<int>(value, ref mBitRate, this, "bitRate"); }
		}

		/// <summary> int: The target sample rate for the OGG output, input is read-only. </summary>
		public int mSampleRate = 44100;
		[System.Runtime.Serialization.DataMember]
		[Inspectable("Inspector_SampleRate", null, 107, Category = "Inspector_Category_TargetOptions", Order = 310, CustomLayout = "Inspector_Sound_SampleRate")]
		public int sampleRate
		{
			get { return GetValue<int>(mSampleRate); }
			set { SetValueAndThrowChangeIn<int>(value, ref mSampleRate, this, "sampleRate"); }
		}

		/// <summary> The output type of the converted sound file. </summary>
		private eGMSoundType mType;
		[System.Runtime.Serialization.DataMember]
		[Inspectable("Inspector_SoundOutput", null, 118, Category = "Inspector_Category_TargetOptions", Order = 300)]
		public eGMSoundType type
		{
			get { return GetValue<eGMSoundType>(mType); }
			set { SetValueAndThrowChangeIn<eGMSoundType>(value, ref mType, this, "type"); }
		}

		/// <summary> The output bit-depth of the converted sound file. </summary>
		private eGMSoundBitDepth mBitDepth = eGMSoundBitDepth._16bit;
		[System.Runtime.Serialization.DataMember]
		[Inspectable("Inspector_SoundQuality", null, 129, Category = "Inspector_Category_TargetOptions", Order = 320)]
		public eGMSoundBitDepth bitDepth
		{
			get { return GetValue<eGMSoundBitDepth>(mBitDepth); }
			set { SetValueAndThrowChangeIn<eGMSoundBitDepth>(value, ref mBitDepth, this, "bitDepth"); }
		}

		private eGMConversionMode mConversion;
		[System.Runtime.Serialization.DataMember]
		[Inspectable("SoundEditor_OggLabel", null, 45, Category = "Inspector_Category_Attributes", Order = 210, CustomLayout = "Inspector_Enum_Wrap")]
		public eGMConversionMode conversionMode
		{
			get { return GetValue<eGMConversionMode>(mConversion); }
			set { SetValueAndThrowChangeIn<eGMConversionMode>(value, ref mConversion, this, "conversionMode"); }
		}

		private eGMSoundCompression mCompression;
		[System.Runtime.Serialization.DataMember]
		[Inspectable(null, null, 57, Category = "Inspector_Category_Attributes", Order = 200, CustomLayout = "Inspector_Vertical_Radio")]
		public eGMSoundCompression compression
		{
			get { return GetValue<eGMSoundCompression>(mCompression); }
			set { SetValueAndThrowChangeIn<eGMSoundCompression>(value, ref mCompression, this, "compression"); }
		}

		private bool mPreload;
		[System.Runtime.Serialization.DataMember]
		public bool preload
		{
			get { return GetValue<bool>(mPreload); }
			set { SetValueAndThrowChangeIn<bool>(value, ref mPreload, this, "preload"); }
		}

		/// <summary> AudioGroupId: Which audio group the Audio should be assigned to.</summary>
		private GMAudioGroup mAudioGroup = null;
		[System.Runtime.Serialization.DataMember]
		[Inspectable("Inspector_Group", null, 141, CustomLayout = "Inspector_AudioGroupGadget", Category = "Inspector_Category_AudioGroup", Order = 410)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(AudioGroupsSymbolicLink))]
		public GMAudioGroup audioGroupId
		{
			get { return GetConfigValue<GMAudioGroup>(mAudioGroup, "audioGroupId"); }
			set { UpdateConfigResourceReference<GMAudioGroup>(value, ref mAudioGroup, "audioGroupId"); }
		}

		/// <summary> string: Path to the file that the converted sound was imported from, drives the inspector when a workflow isn't set (i.e. SoundEditor) </summary>
		private string mSoundFile = string.Empty;
		[System.Runtime.Serialization.DataMember]
		public string soundFile
		{
			get { return GetValue<string>(mSoundFile); }
			// Assigned values go through FileIO.ResourceReferencePath before being stored, and a
			// change is raised even when the value is the same.
			set { SetValueAndAlwaysThrowChangeIn(FileIO.ResourceReferencePath(value), ref mSoundFile, this, "soundFile"); }
		}

		/// <summary> float: Period of the sound in seconds </summary>
		private float mDuration = 0f;
		[System.Runtime.Serialization.DataMember]
		public float duration
		{
			get { return GetValue<float>(mDuration); }
			set { SetValueAndThrowChangeIn<float>(value, ref mDuration, this, "duration"); }
		}

		public override string GetDirectory(string _name = null)
		{
			return FileIO.PathCombine("sounds", _name ?? name ?? string.Empty);
		}
		public string GetSoundPath(string _name = null)
		{
			// The extension comes from soundFile. For example, with name "snd_b" and soundFile
			// "x/snd_a.wav" the result is "snd_b.wav". An empty or blank soundFile gives a path
			// with no extension.
			return (_name ?? name ?? string.Empty) + (!string.IsNullOrWhiteSpace(soundFile) ? FileIO.GetExtension(soundFile) : string.Empty);
		}

		protected override bool Rename(string _newName)
		{
			if (!IsActive || project?.isReadOnly == true)
				return true;

			string oldName = name;
			if(base.Rename(_newName))
			{
				// Both paths are built before soundFile is updated, so they share the extension of
				// the existing file.
				string oldPath = GetSoundPath(oldName);
				string newPath = GetSoundPath(_newName);
				if (!RenameResourceFile(_newName, oldPath, newPath))
					return false;

				// soundFile is reset to the new file name so that later GetSoundPath calls keep
				// the same extension.
				soundFile = GetSoundPath(_newName);

				return true;
			}
			return false;
		}

		public override List<string> GetAllFilePaths()
		{
			List<string> files = new List<string>
			{
				path, FileIO.PathCombine(GetDirectory(), GetSoundPath())
			};
			return files;
		}

		public override void PostDeserialise(GMProject _project)
		{
			// A missing group is replaced with the project's first audio group, the user is told,
			// and the resource is marked dirty.
			if (audioGroupId == null)
			{
				MessageIO.ShowInfo("AudioGroup missing for Sound - " + name + " - resetting to Default Audio Group");
				audioGroupId = _project.AudioGroups.First();
				SetDirty();
			}
			else if (audioGroupId.project != _project)
			{
				audioGroupId = _project.AudioGroups.FirstOrDefault();
				SetDirty();
			}

			// The group records this sound as a user of it, whichever branch above was taken.
			audioGroupId.AddReference(this);

			// should always be done at the end 
			base.PostDeserialise(_project);
		}

		public override void PostImport(GMProject _project)
		{
			// The base import runs first. A group from a different project, or no group at all, is
			// then replaced by this project's first group and registered.
			base.PostImport(_project);

			if (audioGroupId?.project != _project)
			{
				audioGroupId = _project.AudioGroups.FirstOrDefault();
				audioGroupId?.AddReference(this);
				SetDirty();
			}
		}

		public override void PostDuplicate(ResourceBase _from)
		{
			string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

			// Both paths use the copy's own directory, as with scripts. Unlike scripts, no
			// destination file is deleted beforehand.
			string sSoundFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetSoundPath(_from.name));
			string dSoundFilePath = FileIO.PathCombine(projDir, GetDirectory(), GetSoundPath());
			if (FileIO.CheckFileExists(sSoundFilePath))
				FileIO.MoveFile(sSoundFilePath, dSoundFilePath);

			// Sound File
			if (!string.IsNullOrEmpty(soundFile))
				soundFile = GetSoundPath();
		}
	}

	[System.Runtime.Serialization.DataContract]
	public class GMTextureGroup : GMBaseGroup
	{
		private bool mIsScaled = true;
		[System.Runtime.Serialization.DataMember]
		public bool isScaled
		{
			get { return GetConfigValue<bool>(mIsScaled, "isScaled"); }
			set { SetConfigValueAndThrowChange<bool>(value, ref mIsScaled, false, "isScaled"); }
		}

		private string mCompressFormat = "bz2";
		[System.Runtime.Serialization.DataMember]
		public string compressFormat
		{
			get { return GetConfigValue<string>(mCompressFormat, "compressFormat"); }
			set { SetConfigValueAndThrowChange(value, ref mCompressFormat, false, "compressFormat"); }
		}

		private string mLoadType = "default";
		[System.Runtime.Serialization.DataMember]
		public string loadType
		{
			get { return GetConfigValue<string>(mLoadType, "loadType"); }
			set { SetConfigValueAndThrowChange(value, ref mLoadType, false, "loadType"); }
		}

		private string mDirectory = "";
		[System.Runtime.Serialization.DataMember]
		public string directory
		{
			get { return GetConfigValue<string>(mDirectory, "directory"); }
			set { SetConfigValueAndThrowChange(value, ref mDirectory, false, "directory"); }
		}

		private bool mAutocrop = true;
		[System.Runtime.Serialization.DataMember]
		public bool autocrop
		{
			get { return GetConfigValue<bool>(mAutocrop, "autocrop"); }
			set { SetConfigValueAndThrowChange(value, ref mAutocrop, false, "autocrop"); }
		}

		private int mBorder = 2;
		[System.Runtime.Serialization.DataMember]
		public int border
		{
			get { return GetConfigValue<int>(mBorder, "border"); }
			set { SetConfigValueAndThrowChange(value, ref mBorder, false, "border"); }
		}

		private int mMipsToGenerate;
		[System.Runtime.Serialization.DataMember]
		[InspectableLowerBound(LowerBound = 0)]
		public int mipsToGenerate
		{
			get { return GetConfigValue<int>(mMipsToGenerate, "mipsToGenerate"); }
			set { SetConfigValueAndThrowChange<int>(value, ref mMipsToGenerate, false, "mipsToGenerate"); }
		}

		private GMTextureGroup mGroupParent;
		[System.Runtime.Serialization.DataMember]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
		public GMTextureGroup groupParent
		{
			get { return GetConfigValue<GMTextureGroup>(mGroupParent, "groupParent"); }
			set { UpdateConfigResourceReference<GMTextureGroup>(value, ref mGroupParent, "groupParent"); }
		}

		/// <summary>
		/// The path is just the group's name, with no folder or extension.
		/// </summary>
		public override string GetPath(string _name = null)
		{
			return _name ?? name;
		}

		public override string GetDirectory(string? _name = null)
		{
			// Every texture group shares one fixed directory, whatever the name.
			return "texturegroups";
		}

		public static new string DefaultGroupName = "Default";

		/// <summary>
		/// New groups are stamped as version 1.3, which Upgrade compares against when older data is
		/// loaded.
		/// </summary>
		public GMTextureGroup() : base() { version = new SerialiseVersion(1, 3); }

		public override string Upgrade(string _object)
		{
			JObject jObject = JObject.Parse(_object);
			if (loadedVersion < "1.3")
			{   // Convert from bools to flags
				// Data loaded from before 1.3 has PC_All added to its target flags. For example, a
				// mask that lacked PC_All gains those bits, and the mask is written back as a
				// numeric string.
				eTargetPlatforms oldTargets = (eTargetPlatforms)jObject["targets"].Value<long>();
				oldTargets = oldTargets | eTargetPlatforms.PC_All;
				jObject["targets"] = ((long)oldTargets).ToString();
			}
			// The version is set to 1.3 whatever the loaded version was, so an upgraded group is
			// treated as current.
			version = new SerialiseVersion(1, 3);
			jObject["resourceVersion"] = resourceVersion;
			// return the upgraded resource string 
			return JsonConvert.SerializeObject(jObject, JSONSerialiseInfo.DefaultSettings);
		}

	}

	/// <summary> Defines a collection of events tied to time. </summary>
	[System.Runtime.Serialization.DataContract]
	public class GMTimeline : ResourceBase, IResourceContainer
	{
		/// <summary> AssetList: a list of the events and times. </summary>
		private ResourceList<GMMoment> mMomentList = new ResourceList<GMMoment>();
		[System.Runtime.Serialization.DataMember]
		public ResourceList<GMMoment> momentList
		{
			get { return GetValue<ResourceList<GMMoment>>(mMomentList); }
			// The change handler is moved from the old list to the new one, so only the list
			// currently held is watched.
			set
			{
				mMomentList?.StopWatchingForChange(OnMomentListChanged);
				SetValueAndAlwaysThrowChangeIn(value, ref mMomentList, this, "momentList");
				mMomentList?.StartWatchingForChange(OnMomentListChanged);
			}
		}

		/// <summary>
		/// Any change inside the moment list re-registers the timeline with the project watcher by
		/// removing and re-adding it. With no project, nothing happens.
		/// </summary>
		private void OnMomentListChanged(object _sender, string _property)
		{
			if (this.project == null)
			{
				return;
			}
			this.project.Watcher.DeleteResource(this);
			this.project.Watcher.AddResource(this);
		}

		public override List<string> GetAllFilePaths()
		{
			// Lists the timeline's own path, followed by the code file of each moment's event.
			List<string> files = new List<string>{path};
			foreach(GMMoment moment in momentList)
				files.Add(FileIO.PathCombine(moment.evnt.GetDirectory(), moment.evnt.GetCodePath()));

			return files;
		}

		public override void PostDeserialise(GMProject _project)
		{
			// The base runs first. Each moment then gets this timeline as its parent before its
			// own PostDeserialise runs.
			base.PostDeserialise(_project);
			foreach(GMMoment m in momentList)
			{
				m.parent = this;
				m.PostDeserialise(_project);
			}
			// Bad references are removed only after every moment has been processed.
			RemoveBadReferences();
		}

		protected override void SetIChangeableOwners()
		{
			if (momentList != null)
				momentList.Owner = this;
		}
		#region Paths

		public override string GetDirectory(string _name = null)
		{
			return FileIO.PathCombine("timelines", _name ?? name ?? string.Empty);
		}

		#endregion

		#region IResourceContainer

		public bool ContainsChildren()
		{
			return false;
		}

		public bool ContainsSubResources()
		{
			return true;
		}

		/// <summary>
		/// Return/yields the direct subresources under this Timeline
		/// (if you care about recursive stuff, or paths of sub resources under other containers within this one, implement that yourself.)
		/// </summary>
		/// <param name="_sort">how to sort results</param>
		/// <param name="_recursive">Ignored.</param>
		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			// Each moment is added immediately before its event, giving a flat two-per-moment list
			// that is then passed to the sort delegate.
			List<ResourceBase> resources = new List<ResourceBase>();
			foreach(GMMoment moment in momentList)
			{
				resources.Add(moment);
				resources.Add(moment.evnt);
			}
			return _sort.Invoke(resources);
		}

		public bool AddResource(ResourceBase _res)
		{
			// Adding always fails, because moments only enter through momentList.
			return false;
		}

		public bool RemoveResource(ResourceBase _res)
		{
			// Only the first moment matching by reference is removed, and the method returns
			// straight after the removal.
			foreach(GMMoment moment in momentList)
			{
				if (_res == moment)
				{
					momentList.Remove(moment);
					return true;
				}
			}
			return false;
		}

		/// <summary> 
		/// Look for a specific resource type in a container. i.e. For Script go and look in Scripts or some such
		/// </summary>
		/// <param name="_resourceName">Name of the resource to find</param>
		/// <param name="_resourcePath">Path to a specific Resource. Used when names aren't unique</param>
		/// <param name="_recursive">Whether to search sub-folders (only for resource containers) - Main resource searches will set this to true, this is to protect against cyclic references</param>
		/// <param name="_res">The found resource. *this* if we success</param>
		/// <returns>True on success</returns>
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			// A path that differs from this timeline's own hosted file is refused outright, before
			// the name is compared.
			if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
			{
				_res = null;
				return false;
			}
			// The timeline's own name is checked first. Within each moment, the moment's name is
			// checked before its event's name, and the first match wins.
			if (_resourceName == name)
			{
				_res = this;
				return true;
			}
			foreach(GMMoment moment in momentList)
			{
				if (_resourceName == moment.name)
				{
					_res = moment;
					return true;
				}
				if (_resourceName == moment.evnt.name)
				{
					_res = moment.evnt;
					return true;
				}
			}
			_res = null;
			return false;
		}

		#endregion

		/// <summary>
		/// Each moment is deleted before the timeline's base delete runs.
		/// </summary>
		public override void Delete()
		{
			if (momentList != null)
			{
				foreach(GMMoment moment in momentList)
				{
					moment.Delete();
				}
			}
			base.Delete();
		}
	}
}

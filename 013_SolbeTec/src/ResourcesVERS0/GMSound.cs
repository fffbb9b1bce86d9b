/*
 * Models a sound resource: its playback and export settings, its audio group, and one audio file
 * stored as sounds/<name>/<name><ext>, with the extension taken from the soundFile value. Settings
 * are written through Changeable's SetValueAndThrowChangeIn with the property name, and the audio
 * group goes through the config reference helpers. Renaming and duplication move the audio file
 * and then rewrite soundFile. The post-load and post-import hooks reassign the audio group when it
 * is missing or belongs to another project.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using GMSCLibrary23;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources;

[InspectableClass]
[DataContract]
public class GMSound : ResourceBase {
	eGMConversionMode mConversion;
	eGMSoundCompression mCompression;
	/// <summary>
	/// Defaults for a new sound: full volume, a 128 bit rate, a 44100 sample rate and 16-bit depth.
	/// </summary>
	float mVolume	= 1f;
	int mBitRate	= 128;
	public int mSampleRate	= 44100;
	eGMSoundBitDepth mBitDepth	= eGMSoundBitDepth._16bit;
	bool mPreload;
	eGMSoundType mType;
	string mSoundFile		= string.Empty;
	GMAudioGroup mAudioGroup;
	float mDuration;

	[DataMember]
	[Inspectable("SoundEditor_OggLabel", CustomLayout="Inspector_Enum_Wrap", Category = "Inspector_Category_Attributes", Order=210)]
	public eGMConversionMode conversionMode {
		get => Changeable.GetValue(this.mConversion);
		set => Changeable.SetValueAndThrowChangeIn(value, ref this.mConversion, this, nameof(this.conversionMode));
	}
	
	[DataMember]
	[Inspectable("", CustomLayout="Inspector_Vertical_Radio", Category = "Inspector_Category_Attributes", Order=200)]
	public eGMSoundCompression compression {
		get => Changeable.GetValue(this.mCompression);
		set => Changeable.SetValueAndThrowChangeIn(value, ref this.mCompression, this, nameof(this.compression));
	}

	[DataMember]
	[InspectableRange(LocalisedName = "Sequence_Volume", MinRange = 0f, MaxRange = 1f, CustomLayout="Inspector_AlignedSlider_Float", Category = "Sequence_Volume", Order=100)]
	public float volume {
		get => Changeable.GetValue(this.mVolume);
		set => Changeable.SetValueAndThrowChangeIn(value, ref this.mVolume, this, nameof(this.volume));
	}

	[DataMember]
	public bool preload {
		get => Changeable.GetValue(this.mPreload);
		set => Changeable.SetValueAndThrowChangeIn(value, ref this.mPreload, this, nameof(this.preload));
	}

	[DataMember]
	[Inspectable("Inspector_BitRate", CustomLayout = "Inspector_Sound_BitRate", Category = "Inspector_Category_TargetOptions", Order = 330)]
	public int bitRate {
		get => Changeable.GetValue(this.mBitRate);
		set => Changeable.SetValueAndThrowChangeIn(value, ref this.mBitRate, this, nameof(this.bitRate));
	}

	[DataMember]
	[Inspectable("Inspector_SampleRate", CustomLayout = "Inspector_Sound_SampleRate", Category = "Inspector_Category_TargetOptions", Order = 310)]
	public int sampleRate {
		get => Changeable.GetValue(this.mSampleRate);
		set => Changeable.SetValueAndThrowChangeIn(value, ref this.mSampleRate, this, nameof(this.sampleRate));
	}

	[DataMember]
	[Inspectable("Inspector_SoundOutput", Category = "Inspector_Category_TargetOptions", Order = 300)]
	public eGMSoundType type{
		get => Changeable.GetValue(this.mType);
		set => Changeable.SetValueAndThrowChangeIn(value, ref this.mType, this, nameof(this.type));
	}

	[DataMember]
	[Inspectable("Inspector_SoundQuality", Category = "Inspector_Category_TargetOptions", Order = 320)]
	public eGMSoundBitDepth bitDepth {
		get => Changeable.GetValue(this.mBitDepth);
		set => Changeable.SetValueAndThrowChangeIn(value, ref this.mBitDepth, this, nameof(this.bitDepth));
	}

	[DataMember]
	[Inspectable("Inspector_Group", CustomLayout = "Inspector_AudioGroupGadget", Category = "Inspector_Category_AudioGroup", Order=410)]
	[JsonConverter(typeof(ResourceLinkConverter))]
	[GMSCSymbolicLink(typeof(AudioGroupsSymbolicLink))]
	public GMAudioGroup audioGroupId {
		get => this.GetConfigValue(this.mAudioGroup);
		set => this.UpdateConfigResourceReference( value, ref this.mAudioGroup);
	}

	[DataMember]
	public string soundFile {
		get => Changeable.GetValue(this.mSoundFile);
		// The incoming value is first passed through FileIO.ResourceReferencePath, so the stored
		// string is that function's result, not the raw input.
		set => Changeable.SetValueAndAlwaysThrowChangeIn(FileIO.ResourceReferencePath(value), ref this.mSoundFile, this, nameof(this.soundFile));
	}

	[DataMember]
	public float duration {
		get => Changeable.GetValue(this.mDuration);
		set => Changeable.SetValueAndThrowChangeIn(value, ref this.mDuration, this, nameof(this.duration));
	}

    public override string GetDirectory( string? _name = null ) => FileIO.PathCombine("sounds", _name ?? this.name ?? string.Empty);

	/// <summary>
	/// Appends the extension of the current soundFile, or nothing when soundFile is blank. Example:
	/// the name snd_hit with soundFile snd_hit.wav gives snd_hit.wav, while the same name with an
	/// empty soundFile gives snd_hit.
	/// </summary>
	public string GetSoundPath( string? _name = null ) => (_name ?? this.name ?? string.Empty) + (!string.IsNullOrWhiteSpace(this.soundFile) ? FileIO.GetExtension(this.soundFile) : string.Empty);

	/// <summary>The sound file's full path, in its project's folder.</summary>
	public string GetFullSoundPath() => FileIO.PathCombine(this.project?.pathToProjectFolder ?? "", this.GetDirectory(), this.GetSoundPath());

	/// <summary>
	/// The compressed form's quality step (0 to 6), from the bit rate: 64 per step, as the conversion of
	/// older projects works it out.
	/// </summary>
	public int compressionQuality => Math.Min(this.bitRate / 64, 6);
	
	protected override bool Rename( string _newName ){
		if (!(this.IsActive is true && this.project?.isReadOnly is not true)) {
			return true;
		}

		var oldName		= this.name;
		if (base.Rename(_newName)){

			// Both paths use the extension of the current soundFile, so it must still hold the old
			// value here. It is replaced only after the file has been renamed.
			var oldGMLPath	= this.GetSoundPath(oldName);
			var newGMLPath	= this.GetSoundPath(_newName);
				if (!this.RenameResourceFile(_newName, oldGMLPath, newGMLPath)) return false;

            // Points soundFile at the renamed file so later calls to GetSoundPath and
            // GetFullSoundPath find it.
            this.soundFile = this.GetSoundPath(_newName);
			return true;
		}
		return false;
	}

    public override List<string> GetAllFilePaths() {
		List<string> filePaths = new List<string>();
		filePaths.Add(this.path);
		filePaths.Add(FileIO.PathCombine(this.GetDirectory(), this.GetSoundPath()));
		return filePaths;
	}

	public override void PostDeserialise( GMProject _project ){
		// A missing group is reset to the project's first audio group. First throws
		// InvalidOperationException when the project has none.
		if (this.audioGroupId == null){
			MessageIO.ShowInfo("AudioGroup missing for Sound - " + this.name + " - resetting to Default Audio Group");
			this.audioGroupId = _project.AudioGroups.First();
			SetDirty();
		} else
		if (this.audioGroupId.project != _project){
            this.audioGroupId = _project.AudioGroups.FirstOrDefault();
			SetDirty();
		}

		// The reference is registered on whichever group ends up assigned, before the base hook
		// runs.
		this.audioGroupId.AddReference(this);

		base.PostDeserialise(_project); 
	}

	public override void PostImport( GMProject _project ){
		base.PostImport(_project);
        // A null group also passes this test, because null?.project is null and differs from any
        // non-null project, so an imported sound without a group is given the first one.
        if (this.audioGroupId?.project != _project)
        {
            this.audioGroupId = _project.AudioGroups.FirstOrDefault();
            this.audioGroupId?.AddReference(this);
            SetDirty();
        }
    }
    /// <summary>
    /// Moves the file only when the source-named copy exists in the new folder, with no delete
    /// beforehand. soundFile is then rewritten to the new name with its existing extension, so
    /// snd_hit.wav in a duplicate named snd_hit_1 becomes snd_hit_1.wav.
    /// </summary>
    public override void PostDuplicate( ResourceBase _from ){
        string projectDirectory = FileIO.FolderName(ProjectInfo.GetProjectPath(this.project));
		string file = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetSoundPath(_from.name));
		string newFile = FileIO.PathCombine(projectDirectory, this.GetDirectory(), this.GetSoundPath());

		if (FileIO.CheckFileExists(file)) {
			FileIO.MoveFile(file, newFile);
		}
        if (!string.IsNullOrEmpty(this.soundFile))
        {
            this.soundFile = this.GetSoundPath();
        }
    }
}

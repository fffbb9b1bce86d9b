/*
 * Sound resource holding inspector-edited playback and conversion settings, a reference to an
 * audio group, and one audio file. That file lives in sounds/<name>/, is named after the resource
 * and takes its extension from soundFile. The settings go through GetValue and
 * SetValueAndThrowChangeIn, so edits raise change notifications, while soundFile raises one on
 * every assignment. The audio group is tied to the current project after deserialising and
 * importing: a missing or foreign group is replaced by one of the project's groups, and the sound
 * registers itself with the group it ends up with. Renaming and duplicating move the audio file
 * and rewrite soundFile to match.
 */
using System.Linq;
using System.Runtime.Serialization;
using GMProject;
using GMCommon;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.FastSerialisation;
using System.Collections.Generic;
using GMSCLibrary23;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23;

[InspectableClass]
[DataContract]
public class GMSound : ResourceBase
{
  /// <summary>
  /// Defaults for a new sound are full volume, bit rate 128, sample rate 44100 and 16-bit depth.
  /// The other fields start at their type defaults.
  /// </summary>
  private float mVolume = 1.0f;
  private eGMConversionMode mConversion;
  private eGMSoundCompression mCompression;
  private bool mPreload;
  private int mBitRate = 128;
  public int mSampleRate = 44100;
  private eGMSoundType mType;
  private eGMSoundBitDepth mBitDepth = eGMSoundBitDepth._16bit;
  private GMAudioGroup mAudioGroup;
  private string mSoundFile = string.Empty;
  private float mDuration;

  [DataMember]
  [Inspectable("SoundEditor_OggLabel", CustomLayout = "Inspector_Enum_Wrap", Category = "Inspector_Category_Attributes", Order = 210)]
  public eGMConversionMode conversionMode
  {
    get => GetValue(mConversion);
    set => SetValueAndThrowChangeIn(value, ref mConversion, this, nameof(conversionMode));
  }

  [DataMember]
  [Inspectable("", CustomLayout = "Inspector_Vertical_Radio", Category = "Inspector_Category_Attributes", Order = 200)]
  public eGMSoundCompression compression
  {
    get => GetValue(mCompression);
    set => SetValueAndThrowChangeIn(value, ref mCompression, this, nameof(compression));
  }

  [DataMember]
  [InspectableRange(LocalisedName = "Sequence_Volume", CustomLayout = "Inspector_AlignedSlider_Float", Category = "Sequence_Volume", Order = 100, MinRange = 0, MaxRange = 1)]
  public float volume
  {
    get => GetValue(mVolume);
    set => SetValueAndThrowChangeIn(value, ref mVolume, this, nameof(volume));
  }

  [DataMember]
  public bool preload
  {
    get => GetValue(mPreload);
    set => SetValueAndThrowChangeIn(value, ref mPreload, this, nameof(preload));
  }

  [DataMember]
  [Inspectable("Inspector_BitRate", CustomLayout = "Inspector_Sound_BitRate", Category = "Inspector_Category_TargetOptions", Order = 330)]
  public int bitRate
  {
    get => GetValue(mBitRate);
    set => SetValueAndThrowChangeIn(value, ref mBitRate, this, nameof(bitRate));
  }

  [DataMember]
  [Inspectable("Inspector_SampleRate", CustomLayout = "Inspector_Sound_SampleRate", Category = "Inspector_Category_TargetOptions", Order = 310)]
  public int sampleRate
  {
    get => GetValue(mSampleRate);
    set => SetValueAndThrowChangeIn(value, ref mSampleRate, this, nameof(sampleRate));
  }

  [DataMember]
  [Inspectable("Inspector_SoundOutput", Category = "Inspector_Category_TargetOptions", Order = 300)]
  public eGMSoundType type
  {
    get => GetValue(mType);
    set => SetValueAndThrowChangeIn(value, ref mType, this, nameof(type));
  }

  [DataMember]
  [Inspectable("Inspector_SoundQuality", Category = "Inspector_Category_TargetOptions", Order = 320)]
  public eGMSoundBitDepth bitDepth
  {
    get => GetValue(mBitDepth);
    set => SetValueAndThrowChangeIn(value, ref mBitDepth, this, nameof(bitDepth));
  }

  [DataMember]
  [Inspectable("Inspector_Group", CustomLayout = "Inspector_AudioGroupGadget", Category = "Inspector_Category_AudioGroup", Order = 410)]
  [JsonConverter(typeof(ResourceLinkConverter))]
  [GMSCSymbolicLink(typeof(AudioGroupsSymbolicLink))]
  public GMAudioGroup audioGroupId
  {
    // Stored through the config helpers, unlike the other settings, and a new value is applied as
    // a resource reference update.
    get => this.GetConfigValue(mAudioGroup);
    set => this.UpdateConfigResourceReference(value, ref mAudioGroup);
  }

  [DataMember]
  public string soundFile
  {
    get => GetValue(mSoundFile);
    // The value is passed through FileIO.ResourceReferencePath before it is stored, and a change
    // is raised even when the stored value does not change.
    set => SetValueAndAlwaysThrowChangeIn(FileIO.ResourceReferencePath(value), ref mSoundFile, this, nameof(soundFile));
  }

  [DataMember]
  public float duration
  {
    get => GetValue(mDuration);
    set => SetValueAndThrowChangeIn(value, ref mDuration, this, nameof(duration));
  }

  public override string GetDirectory(string _name = null) => FileIO.PathCombine("sounds", _name ?? name ?? string.Empty);

  /// <summary>
  /// The result is the resource name followed by whatever FileIO.GetExtension returns for
  /// soundFile, or the bare name when soundFile is blank. A sound renamed from "a" to "b" therefore
  /// keeps the extension of its current file.
  /// </summary>
  public string GetSoundPath(string _name = null) => (_name ?? name ?? string.Empty) + (!string.IsNullOrWhiteSpace(soundFile) ? FileIO.GetExtension(soundFile) : string.Empty);

  protected override bool Rename(string _newName)
  {
    if (!IsActive || !(project?.isReadOnly ?? false))
    {
      string currentName = name;
      if (base.Rename(_newName))
      {
        // Both names are built while soundFile still holds the old file name, so both take their
        // extension from it.
        string oldSoundPath = GetSoundPath(currentName);
        string newSoundPath = GetSoundPath(_newName);
        if (!RenameResourceFile(_newName, oldSoundPath, newSoundPath))
        {
          return false;
        }

        // soundFile is rewritten to the new file name, which keeps GetSoundPath and soundFile in
        // step for the next rename.
        soundFile = GetSoundPath(_newName);

        return true;
      }
      return false;
    }
    return true;
  }

  public override List<string> GetAllFilePaths()
  {
    // Paths here do not start with the project folder: the resource path comes first, then the
    // audio file.
    List<string> result = new() { path };
    result.Add(FileIO.PathCombine(GetDirectory(), GetSoundPath()));
    return result;
  }

  public override void PostDeserialise(GMProject _project)
  {
    // A null group is reset to the project's first audio group, and an information message is
    // shown. First throws if the project has no audio groups.
    if (audioGroupId == null)
    {
      MessageIO.ShowInfo("AudioGroup missing for Sound - " + name + " - resetting to Default Audio Group");
      audioGroupId = _project.AudioGroups.First();
      SetDirty();
    }
    else if (audioGroupId.project != _project)
    {
      // A group that belongs to another project is swapped for this project's first group.
      audioGroupId = _project.AudioGroups.FirstOrDefault();
      SetDirty();
    }

    // Registration comes after any replacement, so the sound is recorded against the group it
    // finally holds.
    audioGroupId.AddReference(this);

    base.PostDeserialise(_project);
  }

  public override void PostImport(GMProject _project)
  {
    base.PostImport(_project);

    // The base import runs first. Afterwards, any group not owned by this project, including null,
    // is replaced, and the sound is registered with the replacement when there is one.
    if (audioGroupId?.project != _project)
    {
      audioGroupId = _project.AudioGroups.FirstOrDefault();
      audioGroupId?.AddReference(this);
      SetDirty();
    }
  }

  public override void PostDuplicate(ResourceBase _from)
  {
    // The move stays inside this copy's directory, because GetDirectory() already uses the
    // duplicate's name, and only the file name changes from the source name to this one.
    string folderPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
    string dirPathFrom = FileIO.PathCombine(folderPath, GetDirectory(), GetSoundPath(_from.name));
    string dirPathTo = FileIO.PathCombine(folderPath, GetDirectory(), GetSoundPath());
    if (FileIO.CheckFileExists(dirPathFrom))
    {
      FileIO.MoveFile(dirPathFrom, dirPathTo);
    }
    // soundFile is updated only when it is non-empty, so a sound that had no file keeps none.
    if (!string.IsNullOrEmpty(soundFile))
    {
      soundFile = GetSoundPath();
    }
  }
}

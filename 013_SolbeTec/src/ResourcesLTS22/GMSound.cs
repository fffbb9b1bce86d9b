/*
 * Describes a sound resource: its playback, compression and output settings, the audio group it
 * belongs to, and the single audio file kept in "sounds/<name>". The file's name is the resource
 * name plus the extension taken from soundFile. That is why Rename and PostDuplicate move the file
 * and then write the new name back into soundFile. After loading, PostDeserialise makes sure the
 * sound points at an audio group of its own project and registers itself with that group.
 */
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [InspectableClass]
    [DataContract]
    public class GMSound : ResourceBase
    {
        private eGMConversionMode mConversion;
        private eGMSoundCompression mCompression;
        private bool mPreload;

        /// <summary>
        /// Defaults for new sounds: full volume, 128 bit rate, 44100 sample rate and 16-bit depth.
        /// </summary>
        private float mVolume = 1.0f;
        private eGMSoundType mType;
        private int mBitRate = 128;
        public int mSampleRate = 44100;
        private eGMSoundBitDepth mBitDepth = eGMSoundBitDepth._16bit;
        private GMAudioGroup mAudioGroup;
        private string mSoundFile = string.Empty;
        private float mDuration;

        [DataMember][Inspectable("SoundEditor_OggLabel", CustomLayout = "Inspector_Enum_Wrap", Category = "Inspector_Category_Attributes", Order = 210)]
        public eGMConversionMode conversionMode
        {
            get { return GetValue<eGMConversionMode>(mConversion); }
            set { SetValueAndThrowChange(value, ref mConversion); }
        }

        [DataMember][Inspectable("", CustomLayout = "Inspector_Vertical_Radio", Category = "Inspector_Category_Attributes", Order = 200)]
        public eGMSoundCompression compression
        {
            get { return GetValue<eGMSoundCompression>(mCompression); }
            set { SetValueAndThrowChange(value, ref mCompression); }
        }

        /// <summary>
        /// The inspector shows volume as a slider limited to 0 to 1; the setter itself does not
        /// clamp the value.
        /// </summary>
        [DataMember][InspectableRange(LocalisedName = "Sequence_Volume", CustomLayout = "Inspector_AlignedSlider_Float", Category = "Sequence_Volume", Order = 100, MinRange = 0, MaxRange = 1.0f)]
        public float volume
        {
            get { return GetValue<float>(mVolume); }
            set { SetValueAndThrowChange(value, ref mVolume); }
        }

        [DataMember]
        public bool preload
        {
            get { return GetValue<bool>(mPreload); }
            set { SetValueAndThrowChange<bool>(value, ref mPreload); }
        }

        [DataMember][Inspectable("Inspector_BitRate", CustomLayout = "Inspector_Sound_BitRate", Category = "Inspector_Category_TargetOptions", Order = 330)]
        public int bitRate
        {
            get { return GetValue<int>(mBitRate); }
            set { SetValueAndThrowChange(value, ref mBitRate); }
        }

        [DataMember][Inspectable("Inspector_SampleRate", CustomLayout = "Inspector_Sound_SampleRate", Category = "Inspector_Category_TargetOptions", Order = 310)]
        public int sampleRate
        {
            get { return GetValue<int>(mSampleRate); }
            set { SetValueAndThrowChange(value, ref mSampleRate); }
        }

        [DataMember][Inspectable("Inspector_SoundOutput", Category = "Inspector_Category_TargetOptions", Order = 300)]
        public eGMSoundType type
        {
            get { return GetValue<eGMSoundType>(mType); }
            set { SetValueAndThrowChange(value, ref mType); }
        }

        [DataMember][Inspectable("Inspector_SoundQuality", Category = "Inspector_Category_TargetOptions", Order = 320)]
        public eGMSoundBitDepth bitDepth
        {
            get { return GetValue<eGMSoundBitDepth>(mBitDepth); }
            set { SetValueAndThrowChange(value, ref mBitDepth); }
        }

        [DataMember][Inspectable("Inspector_Group", CustomLayout = "Inspector_AudioGroupGadget", Category = "Inspector_Category_AudioGroup", Order = 410)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMAudioGroup audioGroupId {
            // The audio group is read and written through the config helpers, and the setter goes
            // through the reference-update path rather than a plain assignment.
            get { return GetConfigValue<GMAudioGroup>(mAudioGroup); }
            set { UpdateConfigResourceReference<GMAudioGroup>(value, ref mAudioGroup); }
        }

        [DataMember]
        public string soundFile
        {
            get { return GetValue<string>(mSoundFile); }
            // The incoming value is passed through FileIO.ResourceReferencePath before it is
            // stored, and a change is raised even when the stored value is unchanged.
            set { SetValueAndAlwaysThrowChange<string>(FileIO.ResourceReferencePath(value), ref mSoundFile); }
        }

        [DataMember]
        public float duration
        {
            get { return GetValue<float>(mDuration); }
            set { SetValueAndThrowChange<float>(value, ref mDuration); }
        }

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("sounds", _name ?? name ?? string.Empty);
        }

        public string GetSoundPath(string _name = null)
        {
            // The extension comes from soundFile, not from the name; with name "snd_hit" and a
            // soundFile ending in ".wav" this gives "snd_hit" plus FileIO.GetExtension's result
            // for that file, and an empty or blank soundFile gives just "snd_hit".
            return (_name ?? name ?? string.Empty) + (!string.IsNullOrWhiteSpace(soundFile)?FileIO.GetExtension(soundFile):string.Empty);
        }

        protected override bool Rename(string _newName)
        {
            // Inactive resources and read-only projects report success without moving any file.
            if (!IsActive || project?.isReadOnly == true) return true;
            // The old name must be captured before base.Rename so that the existing file name can
            // still be built from it.
            var oldName = name;
            if (base.Rename(_newName))
            {
                string oldScriptPath = GetSoundPath(oldName);
                string newScriptPath = GetSoundPath(_newName);
                if (!RenameResourceFile(_newName, oldScriptPath, newScriptPath)) return false;
                // After the file is moved, soundFile is set to the new name with the same
                // extension, so later GetSoundPath calls keep matching the renamed file.
                soundFile = GetSoundPath(_newName);
                return true;
            }
            return false;
        }

        public override List<string> GetAllFilePaths()
        {
            // Only the metadata path and the one audio file are listed.
            List<string> result = new List<string> { path, FileIO.PathCombine(GetDirectory(), GetSoundPath()) };
            return result;
        }

        public override void PostDeserialise(GMProject _project)
        {
#pragma warning disable 612
            // A sound loaded without an audio group is reset to the project's first group, with a
            // message to the user, and marked dirty so the fix is saved; First throws if the
            // project has no audio groups.
            if (audioGroupId == null)
            {
                MessageIO.ShowInfo("AudioGroup missing for Sound - " + name + " - resetting to Default Audio Group");
                audioGroupId = _project.AudioGroups.First();
                SetDirty();
            }
#pragma warning restore 612
            else if (audioGroupId.project != _project)
            {
                // The audio group linked to may be DefaultAudio from a different project - check for this, and correct here.
                // Can't simply compare names, since another valid audio group might also be named DefaultAudio
                audioGroupId = _project.AudioGroups.FirstOrDefault();
                SetDirty();
            }
            // Whichever branch ran, the sound is registered with its group before the base
            // post-load step.
            audioGroupId.AddReference(this);
            base.PostDeserialise(_project);
        }

        public override void PostDuplicate(ResourceBase _from)
        {
            string projectFolder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            // The path is built in this copy's directory from the source's name and the current
            // soundFile extension, so the duplicated file is renamed to this copy's name.
            string oldpath = FileIO.PathCombine(projectFolder, GetDirectory(), GetSoundPath(_from.name));
            string newpath = FileIO.PathCombine(projectFolder, GetDirectory(), GetSoundPath());
            // Unlike the script and shader resources, no existing target file is deleted before
            // the move.
            if (FileIO.CheckFileExists(oldpath)) FileIO.MoveFile(oldpath, newpath);
            // soundFile is renamed only when it was set, so a sound with no file keeps an empty
            // soundFile.
            if (!string.IsNullOrEmpty(soundFile)) soundFile = GetSoundPath();
        }
    }
}

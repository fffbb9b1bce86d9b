/*
 * Defines several project resource types and a small file format for saved sort orders.
 * GMResourceOrderFile records the nonzero order values of resource weights and folders as name,
 * path and order entries. The extension methods write those values back onto live objects by
 * matching the (name, path) pair. GMScript, GMShader and GMSound build their backing file names
 * from the resource name, and after a rename or duplicate they move those files to follow the new
 * name. GMTextureGroup holds texture-group config values and upgrades older JSON, while GMTimeline
 * owns a moment list, exposes moments and their events as subresources, and re-registers itself
 * with the project watcher when that list changes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using FastSerialisation;
using GMMCore;
using GMMav;
using GMModLayer;
using GMProject;
using GMProject.Serialise;
using GMSCLibrary23;
using GMTool;
using SolbeTec;
using SolbeTec.Help23;
using SolbeTec.Inspector23;
using SolbeTec.ProjectTree23;
using SolbeTec.Resources23;
using SolbeTec.Resources23.PaletteProject;
using SolbeTec.Resources23.App;
using SolbeTec.Resources23.GMProjectApp;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMResourceOrderFile
    {
        /// <summary>
        /// Builds a snapshot of explicit orderings from the current weights and folders. Any item
        /// whose order is zero is dropped, so a weight with order 3 becomes {name, path, 3} and one
        /// with order 0 is omitted. Duplicates are not merged here, but they would later make
        /// ToDictionary throw in SetOrdersFrom.
        /// </summary>
        public static GMResourceOrderFile FromSortOrderFieldsOf(IEnumerable<GMProject.ResourceWeight> resourceWeights, IEnumerable<GMFolder> folders)
        {
            // Name and path come from the weight's id, which is the same key
            // SetResourceOrderFromConfig matches on when the file is applied back.
            var allResources = resourceWeights
                .Where(static weight => weight.order != 0)
                .Select(static weight => new NamePathAndOrder()
                {
                    name = weight.id.name,
                    path = weight.id.path,
                    order = weight.order
                })
                .ToList();

            var allFolders = folders
                .Where(static folder => folder.order != 0)
                .Select(static folder => new NamePathAndOrder()
                {
                    name = folder.name,
                    path = folder.path,
                    order = folder.order
                })
                .ToList();

            return new GMResourceOrderFile()
            {
                ResourceOrderSettings = allResources,
                FolderOrderSettings = allFolders
            };
        }

        /// <summary>
        /// Both lists are serialised through the data contract. When built by FromSortOrderFieldsOf
        /// they contain only entries with a nonzero order.
        /// </summary>
        [DataMember]
        public List<NamePathAndOrder> ResourceOrderSettings { get; set; }

        [DataMember]
        public List<NamePathAndOrder> FolderOrderSettings { get; set; }
    }
    /// <summary>
    /// Applies a GMResourceOrderFile back onto live resource weights and folders by looking each
    /// one up by its (name, path) pair.
    /// </summary>
    public static class IEnumerableResourceWeightExtensions
    {
        /// <summary>
        /// Indexes the lookup table by (name, path) and then calls setOrderField once for every
        /// target, passing either the stored order or -1 when there is no match. The table must not
        /// be null, and two entries with the same name and path make ToDictionary throw. An entry
        /// whose stored order is itself -1 cannot be told apart from a miss.
        /// </summary>
        private static void SetOrdersFrom<T>(this IEnumerable<T> targetContainer, List<NamePathAndOrder> lookupTable, Func<T, (string name, string path)> getNameAndPath, Action<T, int> setOrderField)
        {
            var index = lookupTable
                .ToDictionary(static x => (x.name, x.path), static x => x);
#pragma warning disable IDE0200 // Remove unnecessary lambda expression
            int TryGetOrderFromIndex(string name, string path)
            {
                // -1 is the not-found sentinel that both setter lambdas below test for.
                return index.TryGetValue((name, path), out var configFromFile) ? configFromFile.order : -1;
            }
#pragma warning restore IDE0200 // Remove unnecessary lambda expression

            foreach (var target in targetContainer)
            {
                var (name, path) = getNameAndPath(target);
                int valueFromFile = TryGetOrderFromIndex(name, path);
                // This is called for unmatched targets as well, so the setter alone decides
                // whether -1 changes anything.
                setOrderField(target, valueFromFile);
            }
        }

        /// <summary>
        /// On a match, writes the order into both weight.order and weight.id.sortOrder so the two
        /// stay equal. Weights missing from the file keep their current values. For example, a file
        /// entry {a, p, 5} sets both fields of the weight with id (a, p) to 5.
        /// </summary>
        public static void SetResourceOrderFromConfig(this IEnumerable<GMProject.ResourceWeight> resourceWeights, GMResourceOrderFile configFile)
        {
            resourceWeights.SetOrdersFrom(
                configFile.ResourceOrderSettings,
                static weight => (weight.id.name, weight.id.path),
                static (weight, o) => { if (o != -1) { weight.order = o; weight.id.sortOrder = o; } }
            );
        }

        /// <summary>
        /// Works the same way as the resource version, but matches on the folder's own name and
        /// path and sets folder.order and folder.sortOrder together.
        /// </summary>
        public static void SetFolderOrderFromConfig(this IEnumerable<GMFolder> folders, GMResourceOrderFile configFile)
        {
            folders.SetOrdersFrom(
                configFile.FolderOrderSettings,
                static folder => (folder.name, folder.path),
                static (folder, o) => { if (o != -1) { folder.order = o; folder.sortOrder = o; } }
            );
        }
    }
    /// <summary>
    /// A single serialised order record. The debugger hover shows DebugHoverSummary, for example
    /// "Order=3 &lt;== name @ path".
    /// </summary>
    [DataContract]
    [DebuggerDisplay("{DebugHoverSummary,nq}")]
    public class NamePathAndOrder
    {
        /// <summary>
        /// RootHidden keeps this helper property out of the expanded debugger view, while
        /// DebuggerDisplay still uses it for the one-line summary.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        internal string DebugHoverSummary => $"Order={order} <== {name} @ {path}";

        [DataMember]
        public string name;

        [DataMember]
        public string path;

        [DataMember]
        public int order;
    }

    /// <summary>
    /// Script resource whose code file is stored under scripts/&lt;name&gt;. When isDnD is set, a
    /// .dnd layout file sits next to the code file, and paths, renames and duplicates all handle
    /// that extra file.
    /// </summary>
    [DataContract, InspectableLayout(FillLayout = true)]
    public class GMScript : ResourceBase, IProvideText
    {
        /// <summary>
        /// Also drives IsDocumentVisualized and decides whether the .dnd layout file is included in
        /// GetAllFilePaths, Rename and PostDuplicate.
        /// </summary>
        [DataMember, InspectableIgnore]
        public bool isDnD
        {
            get => GetValue(mIsDnD, nameof(isDnD));
            set => SetValueAndThrowChange(value, ref mIsDnD, nameof(isDnD));
        }
        private bool mIsDnD = false;

        [DataMember, InspectableIgnore]
        public bool isCompatibility
        {
            get => GetValue(mIsCompatibility, nameof(isCompatibility));
            set => SetValueAndThrowChange(value, ref mIsCompatibility, nameof(isCompatibility));
        }
        private bool mIsCompatibility = false;

        [Inspectable("Inspector_Script", CustomLayout = "Inspector_DocPreview")]
        public string ScriptPath
        {
            get
            {
                // Joins the folder of the project file, the resource directory and the script file
                // name. For a script named foo in a non-Ecma project, the result is <project
                // folder>/scripts/foo/foo.gml.
                string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
                return FileIO.PathCombine(projDir, GetDirectory(), GetScriptPath());
            }
        }

        public IReadOnlyList<string> DocumentPaths => [ScriptPath];

        public bool IsDocumentVisualized => isDnD;

        /// <summary>
        /// Falls back from _name to name and then to an empty string, so a nameless resource
        /// resolves to the bare scripts folder.
        /// </summary>
        public override string GetDirectory(string _name = null) => FileIO.PathCombine("scripts", _name ?? name ?? string.Empty);

        /// <summary>
        /// The extension depends on project.isEcma (.js when true, .gml otherwise), so project must
        /// be set before calling. For example, foo gives foo.gml.
        /// </summary>
        public string GetScriptPath(string _name = null) => (_name ?? name ?? string.Empty) + (project.isEcma ? ".js" : ".gml");
        /// <summary>
        /// Appends to the full script file name, so foo becomes foo.gml.dnd rather than foo.dnd.
        /// </summary>
        public string GetDnDLayoutPath(string _name = null) => GetScriptPath(_name) + ".dnd";

        /// <summary>
        /// Returns the resource's own path plus the code file path relative to the project. DnD
        /// scripts also get the layout file path.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            List<string> res
                = [
                    path,
                    FileIO.PathCombine(GetDirectory(), GetScriptPath())
                ];

            if (isDnD)
            {
                res.Add(FileIO.PathCombine(GetDirectory(), GetDnDLayoutPath()));
            }

            return res;
        }

        /// <summary>
        /// In a read-only project an active resource reports success without changing anything.
        /// Otherwise base.Rename runs first, then the code file is renamed, and for DnD scripts the
        /// layout file after it. A failed file rename returns false, but base.Rename has already
        /// been applied by that point.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            if (IsActive && project?.isReadOnly == true)
                return true;

            // Captured before base.Rename so the old file names can still be built after the
            // rename.
            string oldName = name;
            if (base.Rename(_newName))
            {
                string resourcePath = GetScriptPath(oldName);
                string newResourcePath = GetScriptPath(_newName);
                if (!RenameResourceFile(_newName, resourcePath, newResourcePath))
                {
                    return false;
                }

                if (isDnD)
                {
                    resourcePath = GetDnDLayoutPath(oldName);
                    newResourcePath = GetDnDLayoutPath(_newName);
                    if (!RenameResourceFile(_newName, resourcePath, newResourcePath))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// After a duplicate, the copied files carry the source's name inside this resource's own
        /// directory. They are moved to this resource's name, so duplicating foo as foo_1 moves
        /// scripts/foo_1/foo.gml to scripts/foo_1/foo_1.gml.
        /// </summary>
        public override void PostDuplicate(ResourceBase _from)
        {
            string projdir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

            string oldpath = FileIO.PathCombine(projdir, GetDirectory(), GetScriptPath(_from.name));
            string newpath = FileIO.PathCombine(projdir, GetDirectory(), GetScriptPath());
            // Clears the target before the move. The move itself only happens if the source-named
            // file exists.
            FileIO.DeleteFile(newpath);
            if (FileIO.CheckFileExists(oldpath))
            {
                FileIO.MoveFile(oldpath, newpath);
            }
            // The layout file is handled the same way, but only for DnD scripts.
            if (isDnD)
            {
                oldpath = FileIO.PathCombine(projdir, GetDirectory(), GetDnDLayoutPath(_from.name));
                newpath = FileIO.PathCombine(projdir, GetDirectory(), GetDnDLayoutPath());
                FileIO.DeleteFile(newpath);
                if (FileIO.CheckFileExists(oldpath))
                {
                    FileIO.MoveFile(oldpath, newpath);
                }
            }
        }
    }

    #region GMShader
    /// <summary>
    /// Shader resource with two source files, &lt;name&gt;.vsh and &lt;name&gt;.fsh, under
    /// shaders/&lt;name&gt;. DocumentPaths lists the vertex file first and the fragment file
    /// second.
    /// </summary>
    [DataContract, InspectableLayout(FillLayout = true)]
    public class GMShader : ResourceBase, IProvideText
    {
        [DataMember]
        public eShaderType type
        {
            //Don't change to custom layout. We should be able to override one per platform.
            get => GetValue(mType, nameof(type));
            set => SetValueAndThrowChange(value, ref mType, nameof(type));
        }
        /// <summary>
        /// A new shader starts as GLSLES until it is changed or deserialised.
        /// </summary>
        private eShaderType mType = eShaderType.GLSLES;

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("shaders", _name ?? name ?? string.Empty);
        }

        public string GetVertexShader(string _name = null) => (_name ?? name ?? string.Empty) + ".vsh";

        public string GetFragmentShader(string _name = null) => (_name ?? name ?? string.Empty) + ".fsh";

        /// <summary>
        /// Absolute path of the vertex file, built the same way as the fragment path below with
        /// only the extension different.
        /// </summary>
        [Inspectable("GMShader_VertexShaderPath", Order = 55, CustomLayout = "Inspector_DocPreview")]
        public string VertexShaderPath
        {
            get
            {
                string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
                return FileIO.PathCombine(projDir, GetDirectory(), GetVertexShader());
            }
        }

        [Inspectable("GMShader_FragmentShaderPath", Order = 65, CustomLayout = "Inspector_DocPreview")]
        public string FragmentShaderPath
        {
            get
            {
                string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
                return FileIO.PathCombine(projDir, GetDirectory(), GetFragmentShader());
            }
        }

        public IReadOnlyList<string> DocumentPaths => [VertexShaderPath, FragmentShaderPath];

        /// <summary>
        /// Shaders are always edited as text, never in visual form.
        /// </summary>
        public bool IsDocumentVisualized => false;

        /// <summary>
        /// Returns the resource path plus both shader files, relative to the project.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            return
                [
                path,
                FileIO.PathCombine(GetDirectory(), GetVertexShader()),
                FileIO.PathCombine(GetDirectory(), GetFragmentShader())
                ];
        }

        /// <summary>
        /// Uses the same read-only short-circuit as scripts. If the shader had no name before the
        /// rename, there are no files to move and it reports success. Otherwise the vertex file is
        /// renamed before the fragment file, and a failed vertex rename returns false without
        /// trying the fragment file.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            if (IsActive && project?.isReadOnly == true)
                return true;

            string oldName = name;

            string projdir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

            if (base.Rename(_newName))
            {
                if (oldName == null)
                {
                    return true;
                }

                string oldPath = GetVertexShader(oldName);
                string newPath = GetVertexShader(_newName);

                if (!RenameResourceFile(_newName, oldPath, newPath))
                {
                    return false;
                }

                oldPath = GetFragmentShader(oldName);
                newPath = GetFragmentShader(_newName);

                if (!RenameResourceFile(_newName, oldPath, newPath))
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Each shader file is handled on its own: any existing target is deleted only if present,
        /// and the source-named file is moved only if it exists. A missing vertex file therefore
        /// does not stop the fragment file from being moved.
        /// </summary>
        public override void PostDuplicate(ResourceBase _from)
        {
            string projdir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

            string oldvsPath = FileIO.PathCombine(projdir, GetDirectory(), GetVertexShader(_from.name));
            string newvsPath = FileIO.PathCombine(projdir, GetDirectory(), GetVertexShader());
            string oldfsPath = FileIO.PathCombine(projdir, GetDirectory(), GetFragmentShader(_from.name));
            string newfsPath = FileIO.PathCombine(projdir, GetDirectory(), GetFragmentShader());

            if (FileIO.CheckFileExists(newvsPath))
            {
                FileIO.DeleteFile(newvsPath);
            }

            if (FileIO.CheckFileExists(oldvsPath))
            {
                FileIO.MoveFile(oldvsPath, newvsPath);
            }

            if (FileIO.CheckFileExists(newfsPath))
            {
                FileIO.DeleteFile(newfsPath);
            }

            if (FileIO.CheckFileExists(oldfsPath))
            {
                FileIO.MoveFile(oldfsPath, newfsPath);
            }
        }
    }
    #endregion GMShader

    /// <summary>
    /// Sound resource whose file is stored under sounds/&lt;name&gt;. The file keeps the extension
    /// of whatever soundFile currently names.
    /// </summary>
    [InspectableClass, DataContract]
    public class GMSound : ResourceBase
    {
        /// <summary>
        /// Defaults: full volume 1.0, a bit rate of 128, a sample rate of 44100 and 16-bit depth.
        /// The other fields start at their type defaults.
        /// </summary>
        float mVolume = 1.0f;
        eGMConversionMode mConversion;
        eGMSoundCompression mCompression;
        bool mPreload;
        int mBitRate = 128;
        public int  mSampleRate = 44100;
        eGMSoundType mType;
        eGMSoundBitDepth mBitDepth = eGMSoundBitDepth._16bit;
        GMAudioGroup mAudioGroup;
        float mDuration;
        string mSoundFile = string.Empty;

        [DataMember, Inspectable("SoundEditor_OggLabel", CustomLayout = "Inspector_Enum_Wrap", Category = "Inspector_Category_Attributes", Order = 210)]
        public eGMConversionMode conversionMode
        {
            get => Changeable.GetValue(mConversion);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mConversion, this, nameof(conversionMode));
        }

        [DataMember, Inspectable(CustomLayout = "Inspector_Vertical_Radio", Category = "Inspector_Category_Attributes", Order = 200)]
        public eGMSoundCompression compression
        {
            get => Changeable.GetValue(mCompression);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mCompression, this, nameof(compression));
        }

        /// <summary>
        /// The 0 to 1 range applies only to the inspector slider, and the setter stores any value
        /// it is given.
        /// </summary>
        [DataMember, InspectableRange(LocalisedName = "Sequence_Volume", CustomLayout = "Inspector_AlignedSlider_Float", Category = "Sequence_Volume", Order = 100, MinRange = 0.0f, MaxRange = 1.0f)]
        public float volume
        {
            get => Changeable.GetValue(mVolume);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mVolume, this, nameof(volume));
        }

        [DataMember]
        public bool preload
        {
            get => Changeable.GetValue(mPreload);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mPreload, this, nameof(preload));
        }

        [DataMember, Inspectable("Inspector_BitRate", CustomLayout = "Inspector_Sound_BitRate", Category = "Inspector_Category_TargetOptions", Order = 330)]
        public int bitRate
        {
            get => Changeable.GetValue(mBitRate);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mBitRate, this, nameof(bitRate));
        }

        [DataMember, Inspectable("Inspector_SampleRate", CustomLayout = "Inspector_Sound_SampleRate", Category = "Inspector_Category_TargetOptions", Order = 310)]
        public int sampleRate
        {
            get => Changeable.GetValue(mSampleRate);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mSampleRate, this, nameof(sampleRate));
        }

        [DataMember, Inspectable("Inspector_SoundOutput", Category = "Inspector_Category_TargetOptions", Order = 300)]
        public eGMSoundType type
        {
            get => Changeable.GetValue(mType);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mType, this, nameof(type));
        }

        [DataMember, Inspectable("Inspector_SoundQuality", Category = "Inspector_Category_TargetOptions", Order = 320)]
        public eGMSoundBitDepth bitDepth
        {
            get => Changeable.GetValue(mBitDepth);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mBitDepth, this, nameof(bitDepth));
        }

        /// <summary>
        /// Read and written through the config-aware accessors, and serialised as a link to an
        /// audio group rather than a copy of it.
        /// </summary>
        [DataMember, Inspectable("Inspector_Group", CustomLayout = "Inspector_AudioGroupGadget", Category = "Inspector_Category_AudioGroup", Order = 410),
            JsonConverter(typeof(ResourceLinkConverter)), GMSCSymbolicLink(typeof(FastSerialisation.AudioGroupsSymbolicLink))]
        public GMAudioGroup audioGroupId
        {
            get => GetConfigValue(mAudioGroup, nameof(audioGroupId));
            set => UpdateConfigResourceReference(value, ref mAudioGroup, nameof(audioGroupId));
        }

        [DataMember]
        public string soundFile
        {
            get => Changeable.GetValue(mSoundFile);
            // Incoming values pass through FileIO.ResourceReferencePath before being stored.
            set => Changeable.SetValueAndAlwaysThrowChangeIn(FileIO.ResourceReferencePath(value), ref mSoundFile, this, nameof(soundFile));
        }

        [DataMember]
        public float duration
        {
            get => Changeable.GetValue(mDuration);
            set => Changeable.SetValueAndThrowChangeIn(value, ref mDuration, this, nameof(duration));
        }

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("sounds", _name ?? name ?? string.Empty);
        }

        /// <summary>
        /// Takes the resource name plus the extension of soundFile, with no extension when
        /// soundFile is blank. For example, name boom with a soundFile ending in .wav gives
        /// boom.wav.
        /// </summary>
        public string GetSoundPath(string _name = null) => (_name ?? name ?? string.Empty) + (!String.IsNullOrWhiteSpace(soundFile) ? FileIO.GetExtension(soundFile) : String.Empty);

        /// <summary>
        /// After base.Rename succeeds, renames the file built from the old name to the new name,
        /// then points soundFile at the new file name. If the file rename fails, it returns false
        /// before soundFile is updated.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            if (IsActive && project?.isReadOnly == true)
                return true;

            // Read before base.Rename so GetSoundPath can still build the old file name.
            string oldName = name;
            if (base.Rename(_newName))
            {
                string resourcePath = GetSoundPath(oldName);
                string newResourcePath = GetSoundPath(_newName);
                if (!RenameResourceFile(_newName, resourcePath, newResourcePath))
                {
                    return false;
                }

                //change the sound to match our new name
                soundFile = GetSoundPath(_newName);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the resource's own path plus the single sound file path, relative to the
        /// project.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            return
                [
                path,
                FileIO.PathCombine(GetDirectory(), GetSoundPath()),
                ];
        }

        /// <summary>
        /// Makes sure the sound's audio group belongs to _project. A missing group is replaced by
        /// the project's first group with an info message, and a group from another project is
        /// replaced by the first group or null. The sound is then registered with the group before
        /// base.PostDeserialise runs.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            //converting to a new version will result in it being missing
            //therefore, we fix it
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
            audioGroupId.AddReference(this);
            base.PostDeserialise(_project);
        }

        /// <summary>
        /// The base import runs first. After it, a group that is null or belongs to another project
        /// is replaced by the first project group, and the reference is added only if that group
        /// exists.
        /// </summary>
        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            if (audioGroupId?.project != _project)
            {
                audioGroupId = _project.AudioGroups.FirstOrDefault();
                audioGroupId?.AddReference(this);
                SetDirty();
            }
        }

        /// <summary>
        /// Moves the source-named file inside this resource's directory to this resource's name
        /// when that file exists. Unlike scripts and shaders, nothing is deleted at the target
        /// first.
        /// </summary>
        public override void PostDuplicate(ResourceBase _from)
        {
            string projdir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

            string oldpath = FileIO.PathCombine(projdir, GetDirectory(), GetSoundPath(_from.name));
            string newpath = FileIO.PathCombine(projdir, GetDirectory(), GetSoundPath());
            if (FileIO.CheckFileExists(oldpath))
            {
                FileIO.MoveFile(oldpath, newpath);
            }

            //only do this if we're copying a sound with a location
            if (!string.IsNullOrEmpty(soundFile))
            {
                // soundFile now names this duplicate's own file, such as boom_1.wav for a copy of
                // boom.wav.
                soundFile = GetSoundPath();
            }
        }
    }

    /// <summary>
    /// Texture group settings stored as config values with fixed defaults. The constructor marks
    /// new instances as serialisation version 1.3.
    /// </summary>
    [DataContract]
    public class GMTextureGroup : GMBaseGroup
    {
        /// <summary>
        /// Starting value of compressFormat when none is supplied.
        /// </summary>
        const string DEFAULT_COMPRESSION = "bz2";
        public static string DefaultGroupName = "Default";

        bool mIsScaled = true; //app guarantees to have value, if not exists then default is constructed

        [DataMember]
        public bool isScaled
        {
            get => GetConfigValue(mIsScaled, nameof(isScaled));
            set => SetConfigValueAndThrowChange(value, ref mIsScaled, false, nameof(isScaled));
        }

        //Note that this is always written with a first lowercase char, 
        //so we can keep track of the fact that we indeed have a value if we give it a default in the decoder.
        string mCompressFormat = DEFAULT_COMPRESSION;
        [DataMember]
        public string compressFormat
        {
            get => GetConfigValue(mCompressFormat, nameof(compressFormat));
            set => SetConfigValueAndThrowChange(value, ref mCompressFormat, false, nameof(compressFormat));
        }

        string mLoadType = "default";
        [DataMember]
        public string loadType
        {
            get => GetConfigValue(mLoadType, nameof(loadType));
            set => SetConfigValueAndThrowChange(value, ref mLoadType, false, nameof(loadType));
        }

        string mDirectory = "";
        [DataMember]
        public string directory
        {
            get => GetConfigValue(mDirectory, nameof(directory));
            set => SetConfigValueAndThrowChange(value, ref mDirectory, false, nameof(directory));
        }

        bool mAutocrop = true; //app guarantees to have value, if not exists then default is constructed
        [DataMember]
        public bool autocrop
        {
            get => GetConfigValue(mAutocrop, nameof(autocrop));
            set => SetConfigValueAndThrowChange(value, ref mAutocrop, false, nameof(autocrop));
        }
        int mBorder = 2; //app guarantees to have value, if not exists then default is constructed
        [DataMember]
        public int border
        {
            get => GetConfigValue(mBorder, nameof(border));
            set => SetConfigValueAndThrowChange(value, ref mBorder, false, nameof(border));
        }
        int mMipsToGenerate;
        /// <summary>
        /// The lower bound of 0 is enforced by the inspector only, and the setter does not check
        /// it.
        /// </summary>
        [DataMember, InspectableLowerBound(LowerBound = 0f)]
        public int mipsToGenerate
        {
            get => GetConfigValue(mMipsToGenerate, nameof(mipsToGenerate));
            set => SetConfigValueAndThrowChange(value, ref mMipsToGenerate, false, nameof(mipsToGenerate));
        }
        /// <summary>
        /// Parent group, serialised as a link in the same way as GMSound.audioGroupId.
        /// </summary>
        GMTextureGroup mGroupParent;
        [DataMember, JsonConverter(typeof(ResourceLinkConverter)), GMSCSymbolicLink(typeof(FastSerialisation.TextureGroupsSymbolicLink))]
        public GMTextureGroup groupParent
        {
            get => GetConfigValue(mGroupParent, nameof(groupParent));
            set => UpdateConfigResourceReference(value, ref mGroupParent, nameof(groupParent));
        }

        /// <summary>
        /// Returns the bare group name, not a file path, when _name is null.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return _name ?? name;
        }

        public GMTextureGroup()
        {
            version = new SerialiseVersion(1, 3);
        }

        /// <summary>
        /// Every texture group shares one directory whatever its name, and _name is ignored.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return "texturegroups";
        }

        /// <summary>
        /// Parses the stored JSON, patches it for data older than 1.3, stamps the current version
        /// and resourceVersion, and returns the re-serialised text for the decoder to read.
        /// </summary>
        public override string Upgrade(string _object)
        {
            var obj = JObject.Parse(_object);

            if (loadedVersion < "1.3")
            {
                //when adding two new platforms to this resource, we failed to add it to the subresources exclusion hack, which is handled at decode time.
                //we need to do it here too.
                var platforms = (eTargetPlatforms)obj["targets"].Value<long>();
                // The bitwise OR only adds flags, so any targets already set stay set. The value
                // is written back to JSON as a string.
                platforms |= (eTargetPlatforms)(-461502627246625007L);
                obj["targets"] = ((long)platforms).ToString();
            }

            //upgrade
            version = new SerialiseVersion(1, 3);

            obj["resourceVersion"] = this.resourceVersion;


            //convert to a string and send back fo read by the decoder
            return JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
        }
    }

    /// <summary>
    /// Timeline resource that owns a list of moments and acts as a container that exposes each
    /// moment and its event as subresources.
    /// </summary>
    [DataContract]
    public class GMTimeline : ResourceBase, IResourceContainer
    {
        ResourceList<GMMoment> mMomentList = new ResourceList<GMMoment>();

        [DataMember]
        public ResourceList<GMMoment> momentList
        {
            get => Changeable.GetValue(mMomentList);
            // Unhooks the change handler from the old list, stores the new list, then hooks the
            // handler onto it, so only the current list can trigger a tree refresh. Either list
            // may be null.
            set
            {
                mMomentList?.StopWatchingForChange(OnMomentListChanged, Changeable.Wildcard);
                Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mMomentList, this, nameof(momentList));
                mMomentList?.StartWatchingForChange(OnMomentListChanged, Changeable.Wildcard);
            }
        }

        /// <summary>
        /// Removes this timeline from the project watcher and adds it back so its whole tree entry
        /// is rebuilt. Nothing happens when the timeline has no project.
        /// </summary>
        private void OnMomentListChanged(object _sender, string _property)
        {
            //refresh the whole tree if someone adds/removes a moment list
            if (project != null)
            {
                project.Watcher.DeleteResource(this);
                project.Watcher.AddResource(this);
            }
        }

        /// <summary>
        /// Returns the timeline's own path plus the code file path of each moment's event, in list
        /// order.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            List<string> result = [path];

            foreach (GMMoment moment in momentList)
            {
                result.Add(FileIO.PathCombine(moment.evnt.GetDirectory(), moment.evnt.GetCodePath()));
            }

            return result;
        }

        /// <summary>
        /// The base runs first, then every moment gets this timeline as its parent before its own
        /// PostDeserialise call. RemoveBadReferences runs last, once all moments are set up.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            //moments point back to their owner.
            foreach (var m in momentList)
            {
                m.parent = this;
                m.PostDeserialise(_project);
            }
            RemoveBadReferences();
        }

        /// <summary>
        /// Makes this timeline the owner of the current moment list, and skips this when the list
        /// is null.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (momentList != null)
            {
                momentList.Owner = this;
            }
        }

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("timelines", _name ?? name ?? string.Empty);
        }

        public bool ContainsChildren()
        {
            return false;
        }

        /// <summary>
        /// Moments are treated as subresources, not child resources.
        /// </summary>
        public bool ContainsSubResources()
        {
            return true;
        }

        /// <summary>
        /// Builds a flat list with each moment followed directly by its event, and passes the whole
        /// list through _sort. The _recursive flag is not used.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resources = [];
            foreach (var moment in momentList)
            {
                resources.Add(moment);
                resources.Add(moment.evnt);
            }
            return _sort(resources);
        }

        /// <summary>
        /// Always refuses, so nothing can be added through the container interface.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            return false;
        }

        /// <summary>
        /// Removes the first moment that is the same object as _res and returns at once, so the
        /// loop never continues over the changed list. Events cannot be removed this way.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            foreach (var moment in momentList)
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
        /// A blank path skips the path check. The timeline's own name is matched first, then each
        /// moment's name and then its event's name in list order, and the first match is returned.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A lookup by any path other than this timeline's hosted file finds nothing.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }

            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            foreach (GMMoment moment in momentList)
            {
                if (_resourceName == moment.name)
                {
                    _res = moment;
                    return true;
                }
                else if (_resourceName == moment.evnt.name)
                {
                    _res = moment.evnt;
                    return true;
                }
            }
            _res = null;
            return false;
        }

        /// <summary>
        /// Deletes every moment first and the timeline itself last. A null moment list is skipped.
        /// </summary>
        public override void Delete()
        {
            if (momentList != null)
            {
                foreach (GMMoment moment in momentList)
                {
                    moment.Delete();
                }
            }
            base.Delete();
        }
    }
}

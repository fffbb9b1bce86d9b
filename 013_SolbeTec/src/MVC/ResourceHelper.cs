/*
 * Maps each eResource kind to its folder name, icon file, localisation key, model class name, name
 * prefix, editor marker and controller type through one static table, and builds reverse lookups
 * from model name and from folder name the first time each is needed. Getters index that table
 * directly, and the "FromModelName" variants first resolve a model name to a kind through
 * GetTypeFromModelName. Also compares property values by type and content, checks a proposed name
 * against resources, built-ins, texture groups, audio groups and room items, and checks extension
 * function or constant names across every extension file. ReadDeprecatedTextureGroupProperty reads
 * a resource's texture group index from its active config file, blocking until the read finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using Core.CoreOS.FileAPI;
using SolbeTec;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.Resources;

namespace SolbeTec.MVC
{
    // |---------------------------------------------------------------------------------------|
    // | Public static helper class containing static functions that perform 
    // | tasks required to manage the life cycle of resources
    // |---------------------------------------------------------------------------------------|
    public static class ResourceHelper
    {
        /// <summary>
        /// Per-kind record stored in resourceLookupInfo; every public getter returns one field of
        /// it unchanged.
        /// </summary>
        private class resourceStrings
        {
            /// <summary>
            /// Bare file name only; GetIconFilePath joins it onto DefaultIconsFolder.
            /// </summary>
            public string iconFile;
            public string folderName;			    //	The folder where this resource is stored
            /// <summary>
            /// Localisation key returned as is by GetLocalisedFolderName; empty for Unknown and
            /// Folder.
            /// </summary>
            public string localisedFolderName;
            public string modelName;			    //	CLASSNAME of the Model for this resource
            /// <summary>
            /// Prefix for names of this kind; Macros and Folder share "folder", which is harmless
            /// because this field is never used as a key.
            /// </summary>
            public string namePrefix;
            public string editor;				    //	Resource editor launched to display this resource (if null don't create editor instance!)
            /// <summary>
            /// Controller type for the kind; null for Unknown and Config.
            /// </summary>
            public Type classType;
        }

        /// <summary>
        /// Every getter indexes this with [], so an eResource value without an entry throws
        /// KeyNotFoundException. Model names and folder names must stay distinct across entries,
        /// because the reverse maps are filled with Dictionary.Add, which throws on a duplicate
        /// key.
        /// </summary>
        private static readonly Dictionary<eResource, resourceStrings> resourceLookupInfo = new Dictionary<eResource, resourceStrings>
        {
            { eResource.Unknown, new resourceStrings { iconFile="icon_default.png", folderName="unknown", localisedFolderName="", modelName="unknown", namePrefix="unknown", editor=null, classType=null } },
            { eResource.Sprite, new resourceStrings { iconFile="icon_RT_sprite.png", folderName="sprites", localisedFolderName="ResourceTree_Sprites", modelName="GMSprite", namePrefix="sprite", editor="", classType=typeof(GMSprite_Controller) } },
            { eResource.Sound, new resourceStrings { iconFile="icon_RT_sound.png", folderName="sounds", localisedFolderName="ResourceTree_Sounds", modelName="GMSound", namePrefix="sound", editor="", classType=typeof(GMSound_Controller) } },
            { eResource.TileSet, new resourceStrings { iconFile="icon_tileset.png", folderName="tilesets", localisedFolderName="ResourceTree_Tilesets", modelName="GMTileSet", namePrefix="tileset", editor="", classType=typeof(GMTileSet_Controller) } },
            { eResource.Path, new resourceStrings { iconFile="icon_RT_path.png", folderName="paths", localisedFolderName="ResourceTree_Paths", modelName="GMPath", namePrefix="path", editor="", classType=typeof(GMPath_Controller) } },
            { eResource.Script, new resourceStrings { iconFile="icon_RT_script.png", folderName="scripts", localisedFolderName="ResourceTree_Scripts", modelName="GMScript", namePrefix="script", editor="", classType=typeof(GMScript_Controller) } },
            { eResource.Shader, new resourceStrings { iconFile="icon_RT_shader.png", folderName="shaders", localisedFolderName="ResourceTree_Shaders", modelName="GMShader", namePrefix="shader", editor="", classType=typeof(GMShader_Controller) } },
            { eResource.Font, new resourceStrings { iconFile="icon_RT_font.png", folderName="fonts", localisedFolderName="ResourceTree_Fonts", modelName="GMFont", namePrefix="font", editor="", classType=typeof(GMFont_Controller) } },
            { eResource.TimeLine, new resourceStrings { iconFile="icon_RT_timeline.png", folderName="timelines", localisedFolderName="ResourceTree_Timelines", modelName="GMTimeline", namePrefix="timeline", editor="", classType=typeof(GMTimeline_Controller) } },
            { eResource.Object, new resourceStrings { iconFile="icon_object.png", folderName="objects", localisedFolderName="ResourceTree_Objects", modelName="GMObject", namePrefix="object", editor="", classType=typeof(GMObject_Controller) } },
            { eResource.Room, new resourceStrings { iconFile="icon_RT_room.png", folderName="rooms", localisedFolderName="ResourceTree_Rooms", modelName="GMRoom", namePrefix="room", editor="", classType = typeof(GMRoom_Controller) } },
            { eResource.DataFile, new resourceStrings { iconFile="icon_RT_datafile.png", folderName="datafiles", localisedFolderName="ResourceTree_IncludedFiles", modelName="GMIncludedFile", namePrefix="datafile", editor="", classType=typeof(GMIncludedFile_Controller) } },
            { eResource.Extension, new resourceStrings { iconFile="icon_RT_Extensions.png", folderName="extensions", localisedFolderName="ResourceTree_Extensions", modelName="GMExtension", namePrefix="extension", editor="", classType=typeof(GMExtension_Controller) } },
            { eResource.Macros, new resourceStrings { iconFile="icon_RT_macros.png", folderName="macros", localisedFolderName="ResourceTree_Macros", modelName="GMMacros", namePrefix="folder", editor=null, classType = typeof(GMMacros_Controller) } },
            { eResource.Notes, new resourceStrings { iconFile="icon_RT_notes.png", folderName="notes", localisedFolderName="ResourceTree_Notes", modelName="GMNotes", namePrefix="note", editor="", classType=typeof(GMNotes_Controller) } },
            { eResource.Config, new resourceStrings { iconFile="icon_RT_config.png", folderName="configs", localisedFolderName="ResourceTree_Configs", modelName="GMConfig", namePrefix="config", editor=null, classType=null } },
            { eResource.Options, new resourceStrings { iconFile="icon_RT_options.png", folderName="options", localisedFolderName="ResourceTree_Options", modelName="GMOptions", namePrefix="options", editor="", classType=typeof(GMOptionsBase_Controller) } },
            { eResource.Folder, new resourceStrings { iconFile="icon_default.png", folderName="views", localisedFolderName="", modelName="GMFolder", namePrefix="folder", editor=null, classType = typeof(GMFolder_Controller) } },
            { eResource.Sequence, new resourceStrings { iconFile="icon_RT_sequence.png", folderName="sequences", localisedFolderName="ResourceTree_Sequences", modelName="GMSequence", namePrefix="sequence", editor="", classType=typeof(GMSequence_Controller) } },
            { eResource.AnimationCurve, new resourceStrings { iconFile="icon_RT_curve.png", folderName="curves", localisedFolderName="ResourceTree_Curves", modelName="GMAnimCurve", namePrefix="curve", editor="", classType=typeof(GMAnimCurve_Controller) } },
            { eResource.AudioEmitter, new resourceStrings { iconFile="icon_RT_emitter.png", folderName="audioemitters", localisedFolderName="ResourceTree_AudioEmitters", modelName="GMAudioEmitter", namePrefix="audio_emitter", editor="", classType=typeof(GMAudioEmitter_Controller) } }
        };

        private static Dictionary<string, string> ms_folderToLocalFolderMap;

        /// <summary>
        /// Stays null until the first GetTypeFromModelName call fills it from resourceLookupInfo.
        /// </summary>
        private static Dictionary<string, eResource> ms_modelNameEnumMap = null;
        /// <summary>
        /// Stays null until the first GetModelNameFromFolderName call fills it from
        /// resourceLookupInfo.
        /// </summary>
        private static Dictionary<string, string> ms_folderNameToModelNameMap = null;

        private static List<MessageDialog> ActiveDialogs = new List<MessageDialog>();

        public const string TilesetFilename = "output_tileset.png";
        public const string RoomCreationCode = "RoomCreationCode";
        public const string InstanceCreationCodePrefix = "InstanceCreationCode_";
        public const string TimelineScriptPrepend = "moment_";

        public const string DefaultIconsFolder = "ResourceIcons";
        /// <summary>
        /// Same path as DefaultIconsFolder joined with the Unknown entry's icon file, but written
        /// with a fixed backslash rather than built by FileAPIPath.Combine.
        /// </summary>
        public const string DefaultResourceIcon = "ResourceIcons\\icon_default.png";

        /// <summary>
        /// Equals the folderName of the DataFile entry in resourceLookupInfo.
        /// </summary>
        public const string kDataFilesFolder = "datafiles";

        // Extension folder names used when exporting code modules
        public const string kExtAndroidSourceDir = "AndroidSource";
        public const string kExtIOSSourceDir = "iOSSource";
        public const string kExtIOSSourceFromMacDir = "iOSSourceFromMac";
        // tvOS may be exported alongside iOS since it uses the same XCode project so we need both the tvOS and iOS extension folders
        public const string kExtTVOSSourceDir = "tvOSSource";
        public const string kExtTVOSSourceFromMacDir = "tvOSSourceFromMac";

		/// <summary>
		/// Expression-bodied, so every read builds a new array and callers may change it freely. It
		/// lists 15 kinds in this order; Unknown, Macros, Config, Options, Folder and AudioEmitter
		/// are left out.
		/// </summary>
		public static eResource[] defaultFolders => [
			eResource.Sprite,
			eResource.TileSet,
			eResource.Sound,
			eResource.Path,
			eResource.AnimationCurve,
			eResource.Script,
			eResource.Shader,
			eResource.Font,
			eResource.TimeLine,
			eResource.Sequence,
			eResource.Object,
			eResource.Room,
			eResource.Notes,
			eResource.DataFile,
			eResource.Extension
		];

		// ***********************
		// METHODS

		// Get the resource enum associate with the given model name
		public static eResource GetTypeFromModelName(string _modelName)
        {
            // Initialise the reverse-lookup on first use
            if (ms_modelNameEnumMap == null)
            {
                // Sized to the table; Add throws if two entries share a model name.
                ms_modelNameEnumMap = new Dictionary<string, eResource>(resourceLookupInfo.Count);
                foreach (var kv in resourceLookupInfo)
                {
                    ms_modelNameEnumMap.Add(kv.Value.modelName, kv.Key);
                }
            }

            // Lookup is exact and case-sensitive, and a null _modelName makes TryGetValue throw
            // ArgumentNullException. On a miss, type holds the enum's zero value, which is not
            // necessarily Unknown.
            if (!ms_modelNameEnumMap.TryGetValue(_modelName, out eResource type))
            {
                // Options models have their own names, so treat any unknown "GM...Options" model name as options
                if (_modelName.EndsWith("Options") && _modelName.StartsWith("GM"))
                {
                    // Example: "GMWindowsOptions" is not in the map, since only "GMOptions" is,
                    // but it starts with "GM" and ends with "Options", so it resolves to Options.
                    // "GMFoo" fails both steps and keeps the zero value.
                    type = eResource.Options;
                }
            }

            return type;
        }

        public static string GetModelNameFromFolderName(string _folderName)
        {
            // Initialise the reverse-lookup on first use
            if (ms_folderNameToModelNameMap == null)
            {
                // Built the same way as the model-name map; Add throws on a duplicate folder name.
                ms_folderNameToModelNameMap = new Dictionary<string, string>(resourceLookupInfo.Count);
                foreach (var kv in resourceLookupInfo)
                {
                    ms_folderNameToModelNameMap.Add(kv.Value.folderName, kv.Value.modelName);
                }
            }

            // Exact, case-sensitive match: "sprites" gives "GMSprite", while "Sprites" falls
            // through.
            if (ms_folderNameToModelNameMap.TryGetValue(_folderName, out string modelName))
            {
                return modelName;
            }

            // An unknown folder yields an empty string, not null, so callers test for "".
            return "";
        }

        public static string GetIconFilePath(eResource _resource)
        {
            // Example: Sprite gives DefaultIconsFolder combined with "icon_RT_sprite.png"; the
            // separator is whatever FileAPIPath.Combine inserts.
            return FileAPIPath.Combine(DefaultIconsFolder, resourceLookupInfo[_resource].iconFile);
        }

        public static string GetFolderName(eResource _resource)
        {
            return resourceLookupInfo[_resource].folderName;
        }

        public static string GetLocalisedFolderName(eResource _resource)
        {
            return resourceLookupInfo[_resource].localisedFolderName;
        }

        public static string GetModelName(eResource _resource)
        {
            return resourceLookupInfo[_resource].modelName;
        }

        public static string GetNamePrefix(eResource _resource)
        {
            return resourceLookupInfo[_resource].namePrefix;
        }

        public static string GetEditor(eResource _resource)
        {
            // Returns null for Unknown, Macros, Config and Folder and "" for every other kind, so
            // callers must tell null apart from empty.
            return resourceLookupInfo[_resource].editor;
        }

        public static string GetFolderNameFromModelName(string _modelName)
        {
            // An unrecognised model name resolves to the enum's zero value, and the result is
            // whatever the table holds for that value.
            return GetFolderName(GetTypeFromModelName(_modelName));
        }

        public static string GetLocalisedFolderNameFromModelName(string _modelName)
        {
            return GetLocalisedFolderName(GetTypeFromModelName(_modelName));
        }

        public static string GetEditorFromModelName(string _modelName)
        {
            return GetEditor(GetTypeFromModelName(_modelName));
        }

        /// <summary>
        /// Returns true when two property values match: same reference, or same exact runtime type
        /// with equal contents. Collections are compared element by element, and any other value
        /// uses its own Equals.
        /// </summary>
        public static bool CompareResourcePropertyValue(object _a, object _b)
        {
            // Reference comparison on object: two separately boxed equal ints fail here and are
            // settled further down by Equals.
            if (_a == _b)
            {
                // same instance, or both null
                return true;
            }

            // if exactly one of them is null they definitely aren't the same
            if ((_a == null) != (_b == null))
            {
                // Reached only when exactly one side is null, so both are non-null after this
                // check.
                return false;
            }

            // Requires the exact same runtime type: boxed int 1 against long 1, or a List<int>
            // against an int[] with the same items, counts as different.
            if (_a.GetType() != _b.GetType())
            {
                // values of different types are never treated as the same
                return false;
            }

            // collections are compared by their contents
            if (_a is ICollection)
            {
                ICollection a = (ICollection)_a;
                ICollection b = (ICollection)_b;

                // A count mismatch settles the result before any element is visited.
                if (a.Count != b.Count)
                {
                    return false;
                }

                // this is for Lists
                if (_a is IList)
                {
                    IList aAsList = (IList)_a;
                    IList bAsList = (IList)_b;

                    for (int i = 0; i < a.Count; ++i)
                    {
                        // Ordered comparison using each element's own Equals, so nested
                        // collections are compared by reference. A null element in the first list
                        // throws NullReferenceException.
                        if (!aAsList[i].Equals(bAsList[i]))
                        {
                            return false;
                        }
                    }
                }
                // and this for.. Dictionaries? and anything else that ICollection implements
                else
                {
                    // dynamic lets Enumerable.Except bind at run time to the collections' generic
                    // element type, which a non-generic IEnumerable could not supply.
                    dynamic aAsEnumerable = (IEnumerable)_a;
                    dynamic bAsEnumerable = (IEnumerable)_b;

                    // Except is a set difference and only a minus b is checked; with equal counts,
                    // {x,x,y} against {x,y,y} leaves nothing and returns true. Dictionary entries
                    // are KeyValuePair items compared by default equality.
                    dynamic aMinusB = Enumerable.Except(aAsEnumerable, bAsEnumerable);
                    foreach (dynamic val in aMinusB)
                    {
                        // if a-b still isn't empty, they're not the same.
                        return false;
                    }
                }
                // Reached for ICollection values whose lengths match and whose elements pass the
                // check above.
                return true;
            }

            // just compare they're exactly the same now.
            // also covers Guid, bool, all numeric types, string, enum.
            return _a.Equals(_b);
        }

        /// <summary>
        /// Returns false at the first clash, checked in this order: an existing resource, a
        /// built-in function, constant or variable, a texture group, an audio group, and a room
        /// item name.
        /// </summary>
        public static bool ValidateResourceNameIsUnique(string _name, ControllerBase _resourceController)
        {
            // Check existing names
            GMResource_Controller existing = ResourceManager.RetrieveResourceByName(_name);
            // A resource of the same name that isn't this one is a clash
            if (existing != null && existing != _resourceController)
            {
                // Finding _resourceController itself is not a clash, so a resource keeps passing
                // under its current name.
                return false;
            }

            // Check for built-in constant/function name clashes
            if (TextEditorManager.CodeDef.IsBuiltinFunction(_name))
            {
                return false;
            }

            if (TextEditorManager.CodeDef.IsBuiltinConstant(_name))
            {
                return false;
            }

            if (TextEditorManager.CodeDef.IsBuiltinVariable(_name))
            {
                return false;
            }

            // Check textures style name clash
            if (!ResourceManager.IsTextureGroupUnique(_name))
            {
                return false;
            }

            // Check audio group style name clash
            if (!ResourceManager.IsAudioGroupUnique(_name))
            {
                return false;
            }

            // Check room item name clash
            if (!ResourceManager.IsRoomItemNameUnique(_name, _resourceController))
            {
                // This is the only check after the first that receives the controller, so it can
                // be excluded from its own room item comparison.
                return false;
            }

            return true;
        }

        /// <summary>
        /// The local Validate returns true when a clash exists, which is the reverse of this
        /// method's result; IsFuncOrMacroNameUnique turns it back.
        /// </summary>
        public static bool ValidateFunctionNameIsUnique(string _newName, ControllerBase _controller)
        {
            bool Validate(GMExtensionFile_Controller f)
            {
                var catches = f.functions.FindAll(func => func.name == _newName);
                switch (catches.Count)
                {
                    // name doesn't already exist
                    case 0:
                        // No function in this file uses the name.
                        return false;

                    // a single match that is the same controller isn't a clash
                    case 1:
                        // One match is a clash unless that match is _controller itself, for
                        // example when a function keeps its own name.
                        return catches[0] != _controller;

                    default:
                        // name already exists
                        return true;
                }
            }

            // True only when no file of any extension reports a clash.
            return IsFuncOrMacroNameUnique(_controller, Validate);
        }

        public static bool ValidateConstantNameIsUnique(string _newName, ControllerBase _controller)
        {
            // Same scheme as the function check, applied to each file's constants and matching on
            // constantName.
            bool Validate(GMExtensionFile_Controller f)
            {
                var catches = f.constants.FindAll(c => c.constantName == _newName);
                switch (catches.Count)
                {
                    // name doesn't already exist
                    case 0:
                        return false;

                    // a single match that is the same controller isn't a clash
                    case 1:
                        return catches[0] != _controller;

                    default:
                        // name already exists
                        return true;
                }
            }

            return IsFuncOrMacroNameUnique(_controller, Validate);
        }

        /// <summary>
        /// Scans every file of every extension resource and stops at the first file the predicate
        /// flags. With no extensions, or no files, it returns true.
        /// </summary>
        private static bool IsFuncOrMacroNameUnique(ControllerBase _controller, Predicate<GMExtensionFile_Controller> _predicate)
        {
            var list = ResourceManager.RetrieveResourceListByType<GMExtension_Controller>();
            foreach (var ext in list)
            {
                foreach (var f in ext.files)
                {
                    if (_predicate.Invoke(f))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static string GetDefaultScriptExtension()
        {
            // The project's option_ecma flag selects ".js"; otherwise scripts use ".gml".
            return ResourceManager.ProjectController.option_ecma ? ".js" : ".gml";
        }

        /// <summary>
        /// Returns the textureGroup index stored for _id in the active config's file, or -1 when
        /// the file has no entry for _id, lacks the key, holds an unparsable value, or the read
        /// reports an error.
        /// </summary>
        internal static int ReadDeprecatedTextureGroupProperty(Guid _id)
        {
            GMResourceInfo_Model resInfo = ResourceManager.GetResourceInfo(_id);
            var textureGroup = 0;
            var error = false;

            // Path is the project directory, then the folder holding the resource file, then the
            // config-specific path for the active config name.
            string path = FileAPIPath.Combine(DefaultMacros.ProjectDir,
                FileAPIPath.GetDirectoryName(resInfo.resourcePath),
                ResourceManager.GetConfigResourcePath(resInfo.controller, ConfigTree.ActiveConfigName()));

            // If the file is not found, neither callback runs, error stays false, and the initial
            // 0 is returned.
            if (FileSystem.FileExists(path).wait() == FileError.OK)
            {
                // Success callback; it writes the captured locals error and textureGroup, which
                // the method reads after the wait.
                void _occ(object _result, object _data)
                {
                    string content = (string)_result;
                    // First deserialise the config file into dictionaries of model data
                    Dictionary<Guid, Dictionary<string, object>> dataDict = ConfigDelta.DeserializeToDictionaries(content);
                    // A config file can hold several resources keyed by Guid, so a missing _id
                    // means this asset has no entry.
                    if (dataDict == null || !dataDict.ContainsKey(_id))
                    {
                        error = true;
                        return; //no config info for this asset
                    }

                    Dictionary<string, object> modelData = dataDict[_id];
                    if (!modelData.ContainsKey("textureGroup"))
                    {
                        error = true;
                        return; //config is missing the texture group index
                    }

                    // The stored value is turned to text before parsing, so both a number 3 and
                    // the string "3" give 3, while "abc" sets error.
                    if (!Int32.TryParse(modelData["textureGroup"].ToString(), out textureGroup))
                    {
                        error = true;
                        return;
                    }
                }

                // Any read failure marks the result as an error whatever the message.
                void _errc(FileError _result, string _message, object _data)
                {
                    error = true;
                }

                // Waited on before returning; the result relies on the callbacks having run by the
                // time wait returns.
                FileSystem.ReadText(path, _occ, _errc).wait();
            }

            // -1 flags every failure reported through error; a parsed index is returned unchanged.
            return error ? -1 : textureGroup;
        }
    }
}

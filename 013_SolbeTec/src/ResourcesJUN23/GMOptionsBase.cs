/*
 * Provides the shared base for option-group resources: file locations, per-configuration folders
 * and path-valued properties. A path finder built from the runtime type supplies the file path,
 * directory and options name, and every path helper builds on these. Configuration folders sit
 * under the options directory, with the "Default" configuration using the directory itself, and
 * are moved or deleted when a configuration is renamed or removed. The path getters and setters
 * turn stored relative file names into ${options_dir}-rooted references while the resource is
 * Active, and pass values through unchanged while it is in any other state.
 */
using SolbeTec.Resources;
using SolbeTec.ResourcesShare;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;


namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMOptionsBase : ResourceBase
    {
        /// <summary>
        /// Created once in the constructor and read by GetPath, GetDirectory and OptionsName, so
        /// every path this class builds shares its answers.
        /// </summary>
        private readonly OptionsPathFinder pathFinder;

        public GMOptionsBase()
        {
            pathFinder = new OptionsPathFinder(GetType());
        }

        /// <summary>
        /// Sealed so derived option groups cannot move their file; the _name argument is ignored.
        /// </summary>
        public sealed override string GetPath(string _name = null)
        {
            return pathFinder.GetPath();
        }

        public sealed override string GetDirectory(string _name = null)
        {
            return pathFinder.GetDirectory();
        }

        private string OptionsName => pathFinder.OptionsName;

        /// <summary>
        /// A null name falls back to the project's current config; a null result or "Default"
        /// yields the options directory itself, any other name a subfolder of it. Example:
        /// directory D and "Release" give the reference form of D combined with Release.
        /// </summary>
        private string GetConfigFolderPath(string _configName = null)
        {
            string config = _configName ?? this.project?.config;
            string parent = GetDirectory();
            if(config != null && config != "Default")
                parent = FileIO.PathCombine(parent, config);
            parent = FileIO.ResourceReferencePath(parent);
            return parent;
        }

        /// <summary>
        /// Builds from the ${options_dir} token rather than GetDirectory. Example: options name N,
        /// project config "Release" and _path "icon.png" give ${options_dir}/N/Release/icon.png
        /// before ResourceReferencePath.
        /// </summary>
        public string GetConfigFilePath(string _path = null)
        {
            string parent = FileIO.PathCombine("${options_dir}", OptionsName);
            string config = this.project?.config;
            if(config != null && config != "Default")
                parent = FileIO.PathCombine(parent, config);
            if (_path != null)
                parent = FileIO.PathCombine(parent, _path);
            return FileIO.ResourceReferencePath(parent);
        }

        /// <summary>
        /// The base result is returned whatever happens to the folder; the folder under the project
        /// root is moved only if it exists, so a configuration without files is left alone.
        /// </summary>
        internal override bool ConfigRenamed(string _oldName, string _newName)
        {
            bool result = base.ConfigRenamed(_oldName, _newName);
            string root = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            string oldparent = FileIO.PathCombine(root, GetConfigFolderPath(_oldName));
            if (FileIO.CheckFolderExists(oldparent))
            {
                string newparent = FileIO.PathCombine(root, GetConfigFolderPath(_newName));
                FileIO.MoveFolder(oldparent, newparent);
            }
            return result;
        }

        /// <summary>
        /// As with renaming, the base handles the configuration data and this only removes that
        /// configuration's folder under the project root, if present.
        /// </summary>
        internal override bool ConfigDeleted(string _configName)
        {
            bool result = base.ConfigDeleted(_configName);
            string root = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            string oldparent = FileIO.PathCombine(root, GetConfigFolderPath(_configName));
            if (FileIO.CheckFolderExists(oldparent))
            {
                FileIO.DeleteFolder(oldparent);
            }
            return result;
        }

        /// <summary>
        /// True only while SetConfigOptionPath is inside SetConfigValueAndThrowChange.
        /// </summary>
        public bool SettingOption { get; private set; }
        protected void SetConfigOptionPath(string _value, ref string _toSet, [CallerMemberName] string _property = null)
        {
            // Don't mess with the path if we're during the IO loop.
            if (ResourceState.Active != this.State)
            {
                _toSet = _value;
                return;
            }
            // Normalised before the prefix test so the comparison with GetConfigFilePath, which is
            // also in reference form, lines up.
            _value = FileIO.ResourceReferencePath(_value);

            if(_value.StartsWith(("${options_dir}")))
            {
                string parent = GetConfigFilePath();
                // The separator check stops partial matches. With parent ${options_dir}/N/Release,
                // ${options_dir}/N/Release/icon.png becomes icon.png, while
                // ${options_dir}/N/Release2/x is kept whole.
                if(_value.Length > parent.Length && _value.StartsWith(parent) && (_value[parent.Length] == '/' || _value[parent.Length] == '\\'))
                {
                    _value = _value.Substring(parent.Length + 1);
                }
            }
            SettingOption = true;
            SetConfigValueAndThrowChange(_value, ref _toSet, true, _property);
            SettingOption = false;
        }
        protected void SetOptionPath(string _value, ref string _toSet, [CallerMemberName] string _property = null)
        {
            // Don't mess with the path if we're during the IO loop.
            if (ResourceState.Active != this.State)
            {
                _toSet = _value;
                return;
            }
            // Paths set through here are not made relative; they are only normalised and stored
            // through SetValueAndThrowChange, not as a per-configuration value.
            _value = FileIO.ResourceReferencePath(_value);

            SetValueAndThrowChange(_value, ref _toSet, _property);
        }

        /// <summary>
        /// Empty values and values already starting with ${base_options_dir} or ${options_dir} are
        /// returned normalised; any other value is taken as relative to the group folder, so
        /// icon.png becomes ${options_dir}/N/icon.png.
        /// </summary>
        protected string GetOptionPath(string _value, [CallerMemberName] string _property = null)
        {
            if (ResourceState.Active != this.State)
            {
                return _value != null ? FileIO.ResourceReferencePath(_value) : string.Empty;
            }

            if (string.IsNullOrEmpty(_value) || _value.StartsWith("${base_options_dir}") || _value.StartsWith(("${options_dir}")))
                return FileIO.ResourceReferencePath(_value);

            return FileIO.ResourceReferencePath("${options_dir}/" + OptionsName + "/" + _value);
        }

        /// <summary>
        /// Resolves a path for the project's current configuration. It takes the first override of
        /// _property found in ConfigValues, starting at that configuration and climbing parents,
        /// and then roots a relative result in that configuration's folder.
        /// </summary>
        protected string GetConfigOptionPath(string _value, [CallerMemberName] string _property = null)
        {
            if (ResourceState.Active != this.State)
            {
                return _value != null ? FileIO.ResourceReferencePath((_value)) : string.Empty;
            }
            string foundConfig = null;
            string value = _value;
            if (ConfigValues != null)
            {
                string projectConfig = this.project?.config;
                // When the project is on this resource's own configuration, the field value passed
                // in is used and that configuration names the folder.
                if(projectConfig == this.config)
                {
                    // Use this value and don't bother with recursive lookups
                    value = _value;
                    foundConfig = this.config;
                }
                else
                {
                    Dictionary<string, string> list;
                    // With no entry for the current configuration, parents are climbed until one
                    // has an entry; the walk stops at the root configuration's name without
                    // looking it up there.
                    if (!ConfigValues.TryGetValue(projectConfig, out list))
                    {
                        while (projectConfig != this.project.configs.name)
                        {
                            if (ConfigValues.TryGetValue(projectConfig, out list))
                            {
                                break;
                            }
                            projectConfig = this.project.GetConfigParent(projectConfig);
                        }
                    }
                    if (list!=null
                       && list.TryGetValue(_property, out string str))
                    {
                        // Wrapping the stored text in a JSON string and parsing it decodes JSON
                        // escapes, so a stored C:\\dir becomes C:\dir.
                        value = JToken.Parse("{\"" + _property + "\" : \"" + str + "\"}").Value<string>(_property);
                        foundConfig = projectConfig;
                    }
                    else
                    {
                        // If the entry found lacks the property, the climb continues upward from
                        // that configuration, again stopping at the root name; if nothing is
                        // found, value stays _value and foundConfig stays null.
                        while (projectConfig != this.project.configs.name)
                        {
                            if (ConfigValues.TryGetValue(projectConfig, out list))
                            {
                                if (list.TryGetValue(_property, out str))
                                {
                                    value = JToken.Parse("{\"" + _property + "\" : \"" + str + "\"}").Value<string>(_property);
                                    foundConfig = projectConfig;
                                    break;
                                }
                            }

                            projectConfig = this.project.GetConfigParent(projectConfig);
                        }
                    }
                }   
            }
            // Already-rooted or empty values skip the folder prefix, exactly as in GetOptionPath.
            if (string.IsNullOrEmpty(value) 
             || value.StartsWith("${base_options_dir}")
             || value.StartsWith(("${options_dir}")))
                return FileIO.ResourceReferencePath(value);
            string path = "${options_dir}/" + OptionsName;
            // Only a found non-Default configuration adds its folder. A Release override of
            // icon.png gives ${options_dir}/N/Release/icon.png; no override gives
            // ${options_dir}/N/icon.png.
            if (!string.IsNullOrEmpty(foundConfig) && foundConfig != "Default")
                path += ("/" + foundConfig);
            path += ("/" + value);

            return FileIO.ResourceReferencePath(path);
        }

        /// <summary>
        /// Collects every public property marked DataMember, keyed by property name. Because each
        /// getter is invoked, the values are the ones the accessors return at the time of the call,
        /// not the raw fields.
        /// </summary>
        public Dictionary<string, object> GetPropertyDict()
        {
            var properties = this.GetType().GetProperties().Where(
                _prop => _prop.IsDefined(typeof(DataMemberAttribute), false)
            );
            Dictionary<string, object> propertyDict = new Dictionary<string, object>();

            foreach (var prop in properties)
            {
                string name = prop.Name;
                object value = prop.GetMethod.Invoke(this, null);

                propertyDict[name] = value;
            }

            return propertyDict;
        }

        public override bool NameMustBeUnique() { return false; }


        /// <summary>
        /// A resource loaded at a version other than this class's current one marks the whole
        /// project dirty, not just this resource.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            if(loadedVersion != version)
            {
                _project.SetDirty();
            }
        }
    }
}

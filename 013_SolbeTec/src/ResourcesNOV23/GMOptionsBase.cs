/*
 * Base class for options resources. It resolves the options folders and the per-config subfolders
 * beneath them: the "Default" config or no config uses the root folder, and any other config uses
 * a subfolder with its name. It moves or deletes those subfolders when a config is renamed or
 * deleted. Its path getters and setters convert between stored relative values and references
 * rooted at ${options_dir}, and they act only while the resource is Active. The class also exposes
 * DataMember properties through reflection and marks the project dirty when the loaded version
 * differs from the current one.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Linq;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMOptionsBase : ResourceBase
    {
        /// <summary>
        /// Built once from the runtime type, so each subclass resolves its own path, directory and
        /// OptionsName.
        /// </summary>
        private readonly OptionsPathFinder pathFinder;

        /// <summary>
        /// Sealed so that subclasses cannot override path resolution. The _name argument is
        /// ignored.
        /// </summary>
        public sealed override string GetPath(string _name = null) { return pathFinder.GetPath(); }
        public sealed override string GetDirectory(string _name = null) { return pathFinder.GetDirectory(); }
        private string OptionsName { get { return pathFinder.OptionsName; } }

        /// <summary>
        /// Uses the given config name, or the project's current config when none is given. For
        /// config "Debug" the result is GetDirectory()/Debug, and for "Default" or null it is
        /// GetDirectory() itself.
        /// </summary>
        private string GetConfigFolderPath(string _configName = null)
        {
            string configToUse = _configName ?? project?.config;

            string configName = configToUse;
            string optionsPath = GetDirectory();
            if (configName != null && configName != "Default")
            {
                optionsPath = FileIO.PathCombine(optionsPath, configName);
            }
            optionsPath = FileIO.ResourceReferencePath(optionsPath);
            return optionsPath;
        }

        public string GetConfigFilePath(string _path = null)
        {
            // Starts from ${options_dir}/OptionsName rather than GetDirectory(), and always uses
            // the project's current config. With config "Release" and _path "a.png", the result is
            // ${options_dir}/OptionsName/Release/a.png before normalisation.
            string optionsPath = FileIO.PathCombine("${options_dir}", OptionsName);

            string configName = project?.config;
            if (configName != null && configName != "Default")
            {
                optionsPath = FileIO.PathCombine(optionsPath, configName);
            }

            if (_path != null)
            {
                optionsPath = FileIO.PathCombine(optionsPath, _path);
            }
            optionsPath = FileIO.ResourceReferencePath(optionsPath);
            return optionsPath;
        }

        internal override bool ConfigRenamed(string _oldName, string _newName)
        {
            // The base rename runs first, and its result is returned whatever happens to the
            // folder.
            bool ret = base.ConfigRenamed(_oldName, _newName);

            string projectFolder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            // The config folder path is relative, so it is combined with the folder that holds the
            // project file before any disk check.
            string oldConfigOptionsPath = FileIO.PathCombine(projectFolder, GetConfigFolderPath(_oldName));
            // A config that never had its own options folder is skipped, and nothing is moved.
            if (FileIO.CheckFolderExists(oldConfigOptionsPath))
            {
                string newConfigOptionsPath = FileIO.PathCombine(projectFolder, GetConfigFolderPath(_newName));
                FileIO.MoveFolder(oldConfigOptionsPath, newConfigOptionsPath);
            }

            return ret;
        }

        internal override bool ConfigDeleted(string _configName)
        {
            // The base delete runs first. The config's options subfolder is then removed from disk
            // only if it exists.
            bool ret = base.ConfigDeleted(_configName);

            string projectFolder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            string configOptionsPath = FileIO.PathCombine(projectFolder, GetConfigFolderPath(_configName));
            if (FileIO.CheckFolderExists(configOptionsPath))
            {
                FileIO.DeleteFolder(configOptionsPath);
            }

            return ret;
        }

        /// <summary>
        /// True only while SetConfigOptionPath is inside its SetConfigValueAndThrowChange call, so
        /// handlers reached from that call can tell a path option is being set.
        /// </summary>
        public bool SettingOption { get; private set; }
        protected void SetConfigOptionPath(string _value, ref string _toSet, [CallerMemberName] string? _property = null)
        {
            // While the resource is not Active, the raw value is assigned directly, with no
            // normalisation, prefix stripping or change notification.
            if (ResourceState.Active != State)
            {
                _toSet = _value;
                return;
            }

            _value = FileIO.ResourceReferencePath(_value);
            // A value inside the current config's folder is stored relative to it. For configPath
            // ${options_dir}/N/Release, the value ${options_dir}/N/Release/a.png becomes "a.png".
            if (_value.StartsWith("${options_dir}"))
            {
                string configPath = GetConfigFilePath();
                // The length check keeps the index in range. The separator check stops a sibling
                // such as ${options_dir}/N/ReleaseOld/x from being stripped.
                if (_value.Length > configPath.Length && _value.StartsWith(configPath) && (_value[configPath.Length] == '/' || _value[configPath.Length] == '\\'))
                {
                    _value = _value.Substring(configPath.Length + 1);
                }
            }
            SettingOption = true;
            SetConfigValueAndThrowChange(_value, ref _toSet, true, _property);
            SettingOption = false;
        }

        /// <summary>
        /// Normalises the path but does not strip any prefix, and stores it through
        /// SetValueAndThrowChange rather than the per-config setter.
        /// </summary>
        protected void SetOptionPath(string _value, ref string _toSet, [CallerMemberName] string? _property = null)
        {
            if (ResourceState.Active != State)
            {
                _toSet = _value;
                return;
            }

            _value = FileIO.ResourceReferencePath(_value);

            SetValueAndThrowChange(_value, ref _toSet, _property);
        }

        /// <summary>
        /// When Active, an empty value or one already rooted at ${base_options_dir} or
        /// ${options_dir} is returned as is after normalisation. A relative value "icon.png"
        /// becomes ${options_dir}/OptionsName/icon.png.
        /// </summary>
        protected string GetOptionPath(string _value, [CallerMemberName] string? _property = null)
        {
            if (ResourceState.Active != State)
            {
                if (_value == null)
                {
                    return string.Empty;
                }
                else
                {
                    return FileIO.ResourceReferencePath(_value);
                }
            }
            if (string.IsNullOrEmpty(_value) || _value.StartsWith("${base_options_dir}") || _value.StartsWith("${options_dir}"))
            {
                return FileIO.ResourceReferencePath(_value);
            }

            return FileIO.ResourceReferencePath("${options_dir}/" + OptionsName + "/" + _value);
        }

        /// <summary>
        /// Finds which config supplied the value so the path can include that config's subfolder.
        /// If no config supplies one, _value is used with no subfolder.
        /// </summary>
        protected string GetConfigOptionPath(string _value, [CallerMemberName] string? _property = null)
        {
            if (ResourceState.Active != State)
            {
                if (_value == null)
                {
                    return string.Empty;
                }
                else
                {
                    return FileIO.ResourceReferencePath(_value);
                }
            }

            string valueConfigName = null;
            string value = _value;
            if (ConfigValues != null)
            {
                string configName = project?.config;
                // When the project's current config is this resource's own config, the passed
                // value is used and no lookup is needed.
                if (configName == config)
                {
                    value = _value;
                    valueConfigName = config;
                }
                else
                {
                    Dictionary<string, string> configValueDictionary;
                    // Walks up parent configs until one has an entry dictionary, stopping at the
                    // root config name, which is never itself checked. If none is found,
                    // configValueDictionary stays null.
                    if (ConfigValues.TryGetValue(configName, out configValueDictionary) == false)
                    {
                        while (configName != project.configs.name)
                        {
                            if (ConfigValues.TryGetValue(configName, out configValueDictionary))
                            {
                                break;
                            }
                            configName = project.GetConfigParent(configName);
                        }
                    }

                    string valueJson;
                    if (configValueDictionary != null && configValueDictionary.TryGetValue(_property, out valueJson))
                    {
                        // Stored values are JSON string contents, so they are wrapped in an object
                        // and parsed to decode escapes. A stored a\\b.png yields a\b.png.
                        string wrappedValueJson = "{\"" + _property + "\" : \"" + valueJson + "\"}";
                        value = JToken.Parse(wrappedValueJson).Value<string>(_property);
                        valueConfigName = configName;
                    }
                    else
                    {
                        // The found dictionary lacks this property, so parents are searched for
                        // one that has it. If configName is already the root, this loop does not
                        // run and _value is kept.
                        while (configName != project.configs.name)
                        {
                            if (ConfigValues.TryGetValue(configName, out configValueDictionary) && configValueDictionary.TryGetValue(_property, out valueJson))
                            {
                                string wrappedValueJson = "{\"" + _property + "\" : \"" + valueJson + "\"}";
                                value = JToken.Parse(wrappedValueJson).Value<string>(_property);
                                valueConfigName = configName;
                                break;
                            }
                            configName = project.GetConfigParent(configName);
                        }
                    }
                }
            }

            // Values that are empty or already rooted are returned without a config subfolder.
            if (string.IsNullOrEmpty(value) || value.StartsWith("${base_options_dir}") || value.StartsWith("${options_dir}"))
            {
                return FileIO.ResourceReferencePath(value);
            }

            string optionPath = "${options_dir}/" + OptionsName;
            // A value from the "Default" config, or with no known source config, is placed
            // directly under ${options_dir}/OptionsName.
            if (!string.IsNullOrEmpty(valueConfigName) && valueConfigName != "Default")
            {
                optionPath = optionPath + "/" + valueConfigName;
            }
            optionPath = optionPath + "/" + value;

            optionPath = FileIO.ResourceReferencePath(optionPath);

            return optionPath;
        }

        /// <summary>
        /// Builds a map of property name to current getter result for the public properties
        /// declared with [DataMember]. The values are what each getter returns, so config-aware
        /// getters report the active config's value.
        /// </summary>
        public Dictionary<string, object> GetPropertyDict()
        {
            IEnumerable<PropertyInfo> serialisedProperties = GetType().GetProperties().Where(_prop => _prop.IsDefined(typeof(DataMemberAttribute), false));
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (PropertyInfo propertyInfo in serialisedProperties)
            {
                string propertyName = propertyInfo.Name;
                object value = propertyInfo.GetMethod.Invoke(this, null);
                result[propertyName] = value;
            }
            return result;
        }

        public override bool NameMustBeUnique()
        {
            return false;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // version is set by the subclass constructor. A file loaded with a different version
            // marks the whole project dirty, not just this resource.
            if (loadedVersion != version)
            {
                _project.SetDirty();
            }
        }

        /// <summary>
        /// pathFinder is created before any path getter can run, since GetPath and GetDirectory
        /// depend on it.
        /// </summary>
        public GMOptionsBase() : base() { pathFinder = new OptionsPathFinder(GetType()); }
    }
}

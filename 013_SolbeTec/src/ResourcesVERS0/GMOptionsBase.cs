using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Base class for target option resources. It resolves the file locations and per-configuration
    /// option paths used by the targets.
    /// </summary>
    [DataContract]
    public class GMOptionsBase : ResourceBase
    {
        readonly OptionsPathFinder pathFinder;
        public GMOptionsBase()
        {
            // Paths depend on the concrete subclass type, so the finder is built from GetType()
            // rather than from GMOptionsBase.
            pathFinder = new OptionsPathFinder(this.GetType());
        }

        /// <summary>
        /// Get the path of resource 
        /// </summary>
        /// <param name="_name">Name for the resource being gotten.</param>
        /// <returns>Relative path from project file to the resource</returns>
        public sealed override string GetPath(string? _name = null)
        {
            // The name argument is ignored. Options resources have a fixed location per type.
            return pathFinder.GetPath();
        }

        public sealed override string GetDirectory(string? _name = null)
        {
            return pathFinder.GetDirectory();
        }

        /// <summary>Whether the options are of a target no longer supported (their page is shown greyed out): none of the model's are.</summary>
        public bool IsDeprecated() => false;

        string OptionsName
        {
            get { return pathFinder.OptionsName; }
        }

        /// <summary>
        /// The "Default" configuration uses the options directory itself. Any other configuration
        /// gets a subfolder named after it.
        /// </summary>
        string GetConfigFolderPath(string? _configName = null)
        {
            string? configName = _configName ?? project?.config;
            string? config = configName;
            string baseFolder = GetDirectory();
            if (null != config && config != "Default")
            {
                baseFolder = FileIO.PathCombine(baseFolder, config);
            }
            baseFolder = FileIO.ResourceReferencePath(baseFolder);
            return baseFolder;
        }

        public string GetConfigFilePath(string? _path = null)
        {
            // Built from the ${options_dir} macro, so the result is a reference path and not a
            // file system path.
            string builtPath = FileIO.PathCombine("${options_dir}", OptionsName);
            string? configCheck = project?.config;
            if (null != configCheck && configCheck != "Default")
            {
                builtPath = FileIO.PathCombine(builtPath, configCheck);
            }
            if (null != _path)
            {
                builtPath = FileIO.PathCombine(builtPath, _path);
            }
            return FileIO.ResourceReferencePath(builtPath);
        }

        internal override bool ConfigRenamed(string _oldName, string _newName)
        {
            bool result = base.ConfigRenamed(_oldName, _newName);

            // also need to rename our configuration folders
            string projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            // The old folder is resolved relative to the project directory. If it does not exist,
            // nothing is moved.
            string oldFolder = FileIO.PathCombine(projectDir, GetConfigFolderPath(_oldName));
            if (FileIO.CheckFolderExists(oldFolder))
            {
                string newFolder = FileIO.PathCombine(projectDir, GetConfigFolderPath(_newName));
                FileIO.MoveFolder(oldFolder, newFolder);
            }

            return result;
        }

        internal override bool ConfigDeleted(string _configName)
        {
            bool result = base.ConfigDeleted(_configName);

            // also need to delete our configuration folders
            string projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            string folder = FileIO.PathCombine(projectDir, GetConfigFolderPath(_configName));
            if (FileIO.CheckFolderExists(folder))
            {
                FileIO.DeleteFolder(folder);
            }

            return result;
        }

        /// <summary>
        /// True only while SetConfigOptionPath is writing, so change handlers can tell path writes
        /// apart from other writes.
        /// </summary>
        public bool SettingOption { get; private set; } = false;

        protected void SetConfigOptionPath(string _value, ref string _toSet, [CallerMemberName] string? _property = null)
        {
            // When loading the project settings are restored from the config dictionaries and setting them will cause changes to be set AFTER
            // the project has been set, so if the project is in another state just set as usual.
            if (ResourceState.Active != State)
            {
                _toSet = _value;
                return;
            }

            _value = FileIO.ResourceReferencePath(_value);

            // we need to allow settings to be relative to other options folders
            if (_value.StartsWith("${options_dir}"))
            {
                // if we are trying to use an absolute path then just strip off the options_dir part,
                // we want to store this in a config independent way to always be inheriting up the chain
                string configPath = GetConfigFilePath();
                // Strips the current configuration prefix and its separator. Example:
                // "${options_dir}/operagx/Release/icon.png" becomes "icon.png".
                if (_value.Length > configPath.Length && _value.StartsWith(configPath) && (_value[configPath.Length] == '/' || _value[configPath.Length] == '\\'))
                {
                    _value = _value.Substring(configPath.Length + 1);
                }
            }

            SettingOption = true;
            SetConfigValueAndThrowChange(_value, ref _toSet, true, _property!);
            SettingOption = false;
        }

        protected void SetOptionPath(string _value, ref string _toSet, [CallerMemberName] string? _property = null)
        {
            // When loading the project settings are restored from the config dictionaries and setting them will cause changes to be set AFTER
            // the project has been set, so if the project is in another state just set as usual.
            if (ResourceState.Active != State)
            {
                _toSet = _value;
                return;
            }

            string value = FileIO.ResourceReferencePath(_value);
            SetValueAndThrowChange(value, ref _toSet, _property!);
        }

        protected string GetOptionPath(string _value, [CallerMemberName] string? _property = null)
        {
            // If we are loading the options value may be null
            if (ResourceState.Active != State)
            {
                if (null == _value)
                {
                    return String.Empty;
                }
                return FileIO.ResourceReferencePath(_value);
            }

            // If the text starts with either types of ./ return as is so that browsing in UI remains relative
            if (String.IsNullOrEmpty(_value) || _value.StartsWith("${base_options_dir}") || _value.StartsWith("${options_dir}"))
            {
                return FileIO.ResourceReferencePath(_value);
            }

            return FileIO.ResourceReferencePath("${options_dir}" + "/" + OptionsName + "/" + _value);
        }

        protected string GetConfigOptionPath(string _value, [CallerMemberName] string? _property = null)
        {
            // If we are loading the options value may be null
            if (ResourceState.Active != State)
            {
                if (null == _value)
                {
                    return String.Empty;
                }
                return FileIO.ResourceReferencePath(_value);
            }

            // Figure out how to get the config relative path
            string? setConfig = null;
            string resolvedValue = _value;
            if (ConfigValues != null)
            {
                string? configCheck = project?.config;

                // If the project's current configuration matches this resource's configuration,
                // the raw value is used with no lookup.
                if (configCheck == config)
                {
                    resolvedValue = _value;
                    setConfig = config;
                }
                else
                {
                    Dictionary<string, string>? configs;
                    if (!ConfigValues.TryGetValue(configCheck!, out configs))
                    {
                        // Walks up the parent configurations until one has stored values, stopping
                        // at the root configuration name.
                        while (configCheck != project.configs.name)
                        {
                            if (ConfigValues.TryGetValue(configCheck!, out configs))
                            {
                                break;
                            }
                            configCheck = project.GetConfigParent(configCheck!);
                        }
                    }

                    string? resolvedValueString;
                    if (configs != null && configs.TryGetValue(_property!, out resolvedValueString))
                    {
                        // The stored text is parsed as a JSON string so that escape sequences are
                        // decoded. A value holding an unescaped quote makes the parse throw.
                        resolvedValue = JToken.Parse("{\"" + _property! + "\" : \"" + resolvedValueString + "\"}").Value<string>(_property!)!;
                        setConfig = configCheck;
                    }
                    else
                    {
                        // If the nearest configuration does not have this property, the search
                        // carries on up the parents for one that does.
                        while (configCheck != project.configs.name)
                        {
                            if (ConfigValues.TryGetValue(configCheck!, out configs))
                            {
                                if (configs.TryGetValue(_property!, out resolvedValueString))
                                {
                                    resolvedValue = JToken.Parse("{\"" + _property! + "\" : \"" + resolvedValueString + "\"}").Value<string>(_property!)!;
                                    setConfig = configCheck;
                                    break;
                                }
                            }
                            configCheck = project.GetConfigParent(configCheck!);
                        }
                    }
                }
            }

            // If the text starts with either types of ./ return as is so that browsing in UI remains relative
            if (String.IsNullOrEmpty(resolvedValue) || resolvedValue.StartsWith("${base_options_dir}") || resolvedValue.StartsWith("${options_dir}"))
            {
                return FileIO.ResourceReferencePath(resolvedValue);
            }

            string relativeText = "${options_dir}" + "/" + OptionsName;
            // The path includes the configuration that supplied the value, so an inherited value
            // points at its parent's folder.
            if (false == String.IsNullOrEmpty(setConfig) && setConfig != "Default")
            {
                relativeText = relativeText + "/" + setConfig;
            }
            relativeText = relativeText + "/" + resolvedValue;
            relativeText = FileIO.ResourceReferencePath(relativeText);
            return relativeText;
        }

        public Dictionary<string, object> GetPropertyDict()
        {
            // get all properties with data member attribute
            IEnumerable<PropertyInfo> dataMembers = this.GetType().GetProperties().Where(_prop => _prop.IsDefined(typeof(DataMemberAttribute), false));
            Dictionary< string, object> props = new Dictionary<string, object>();
            foreach (PropertyInfo property in dataMembers)
            {
                string name = property.Name;
                object value = property.GetMethod!.Invoke(this, null)!;
                props[name] = value;
            }
            return props;
        }

        public override bool NameMustBeUnique()
        {
            // Options resources are identified by type, not by name.
            return false;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // A file loaded at an older version marks the project as changed so it is saved in the
            // new format.
            if (loadedVersion != version)
            {
                _project.SetDirty();
            }
        }
    }
}

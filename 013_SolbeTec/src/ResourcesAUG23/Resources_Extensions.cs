/*
 * Defines the resources that make up an extension: a file holding functions, constants and proxy
 * files, plus framework entries and options the user can configure. Each property reads through
 * GetValue or GetConfigValue and writes through a SetValue…AndThrowChange helper, so every edit
 * raises a change notification, and the config variants keep a separate value per build config.
 * GMExtensionFile is the container. After deserialisation it makes itself the parent of each child
 * and forwards PostDeserialise to it. Its Add, Remove and GetResource members route work by
 * runtime type name into its three lists. GMExtensionOption keeps its value as strings in a
 * dictionary keyed by config, and resolves it by walking from the current config up through its
 * parents.
 */
using GMSCLibrary23;
using GMSCJsonLibrary23;
using GMSCJsonLibrary23.Converters;
using GMTool.ConsoleCommands.General;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Core23;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23;

namespace SolbeTec.ResourcesAUG23
{
    #region GMExtensionConstant
    /// <summary>
    /// Named constant held by an extension file; like the other sub-resources in this file, GetPath
    /// returns an empty string.
    /// </summary>
    [DataContract]
    public class GMExtensionConstant : ResourceBase
    {
        private string mValue = "";
        private bool mHidden = false;

        #region Properties

        [DataMember]
        public string value
        {
            get => GetValue(mValue);
            set => SetValueAndThrowChange(value, ref mValue);
        }

        [DataMember]
        public bool hidden
        {
            get => GetValue(mHidden);
            set => SetValueAndThrowChange(value, ref mHidden);
        }

        #endregion


        public override string GetPath(string? _name = null)
        {
            return string.Empty;
        }
    }
    #endregion
    #region GMExtensionFile
    /// <summary>
    /// Container for one extension file's functions, constants and proxy files. It reports
    /// sub-resources but no children, and its filename is its only text document.
    /// </summary>
    [DataContract]
    public class GMExtensionFile : ResourceBase, IResourceContainer, IProvideText
    {
        private string mFilename = "";
        private string mOrigname = "";
        private string mInit = "";
        private string mFinal = "";
        private int mKind = 0;
        private bool mUncompress = false;

        private ResourceList<GMExtensionFunction> mFunctions = new ResourceList<GMExtensionFunction>();
        private ResourceList<GMExtensionConstant> mConstants = new ResourceList<GMExtensionConstant>();
        private ResourceList<GMProxyFile> mProxyFiles = new ResourceList<GMProxyFile>();

        /// <summary>
        /// Read and written per build config through GetConfigValue and
        /// SetConfigValueAndThrowChange, unlike the plain fields above; -1 is only its initial
        /// value.
        /// </summary>
        private long mCopyToTargets = -1;

        private bool mUsesRunnerInterface = false;

        private ResourceList<GMExtensionFunction> mOrder = new ResourceList<GMExtensionFunction>();


        #region Properties

        [DataMember]
        public string filename
        {
            get => GetValue(mFilename);
            set => SetValueAndThrowChange(value, ref mFilename);
        }

        [DataMember, InspectableIgnore]
        public string origname
        {
            get => GetValue(mOrigname);
            set => SetValueAndThrowChange(value, ref mOrigname);
        }

        [DataMember]
        public string init
        {
            get => GetValue(mInit);
            set => SetValueAndThrowChange(value, ref mInit);
        }

        [DataMember]
        public string final
        {
            get => GetValue(mFinal);
            set => SetValueAndThrowChange(value, ref mFinal);
        }

        [DataMember, InspectableIgnore]
        public int kind
        {
            get => GetValue(mKind);
            set => SetValueAndThrowChange(value, ref mKind);
        }

        [DataMember]
        public bool uncompress
        {
            get => GetValue(mUncompress);
            set => SetValueAndThrowChange(value, ref mUncompress);
        }

        [DataMember]
        public ResourceList<GMExtensionFunction> functions
        {
            get => GetValue(mFunctions);
            // Every list-valued property in this file uses the Always variant of the setter rather
            // than SetValueAndThrowChange.
            set => SetValueAndAlwaysThrowChange(value, ref mFunctions);
        }

        [DataMember]
        public ResourceList<GMExtensionConstant> constants
        {
            get => GetValue(mConstants);
            set => SetValueAndAlwaysThrowChange(value, ref mConstants);
        }
        [DataMember]
        public ResourceList<GMProxyFile> ProxyFiles
        {
            get => GetValue(mProxyFiles);
            set => SetValueAndAlwaysThrowChange(value, ref mProxyFiles);
        }

        [DataMember, InspectableIgnore]
        public long copyToTargets
        {
            get => GetConfigValue(mCopyToTargets);
            set => SetConfigValueAndThrowChange(value, ref mCopyToTargets);
        }

        [DataMember]
        public bool usesRunnerInterface
        {
            get => GetValue(mUsesRunnerInterface);
            set => SetValueAndThrowChange(value, ref mUsesRunnerInterface);
        }

        #endregion

        #region IProvideText Interface

        /// <summary>
        /// A new one-element array is built on each read, so it follows the current filename.
        /// </summary>
        public IReadOnlyList<string> DocumentPaths => new[] { filename };
        public bool IsDocumentVisualized => false;

        #endregion

        #region DataMember

        /// <summary>
        /// Serialised through ResourceLinkListConverter as links to GMExtensionFunction resources
        /// rather than full objects. It is not one of the lists that PostDeserialise reparents or
        /// that GetResources returns.
        /// </summary>
        [DataMember, InspectableIgnore]
        [JsonConverter(typeof(ResourceLinkListConverter<GMExtensionFunction>))]
        [GMSCSymbolicLink(typeof(List<SolbeTec.ResourcesAUG23.FastSerialisation.ResourceSymbolicLink>))]
        public ResourceList<GMExtensionFunction> order
        {
            get => GetValue(mOrder);
            set => SetValueAndAlwaysThrowChange(value, ref mOrder);
        }

        #endregion

        public override string GetPath(string? _name = null)
        {
            return string.Empty;
        }

        /// <summary>
        /// Each child gets its parent set before its own PostDeserialise runs, so anything the
        /// child does there sees this file as parent. RemoveBadReferences runs only after all three
        /// lists have been processed.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            foreach (GMExtensionFunction fn in functions) { fn.parent = this; fn.PostDeserialise(_project); }
            foreach (GMExtensionConstant cn in constants) { cn.parent = this; cn.PostDeserialise(_project); }
            foreach (GMProxyFile pf in ProxyFiles) { pf.parent = this; pf.PostDeserialise(_project); }

            RemoveBadReferences();
        }

        /// <summary>
        /// Makes this file the owner of each list. Each list is null-checked because the setters
        /// accept null.
        /// </summary>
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
        /// <summary>
        /// Collects functions, then constants, then proxy files into one list and returns whatever
        /// the caller's sort delegate makes of it. The result holds only the direct members of the
        /// three lists.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resources = new();

            foreach (GMExtensionFunction f in functions)
            {
                resources.Add(f);
            }

            foreach (GMExtensionConstant c in constants)
            {
                resources.Add(c);
            }

            foreach (GMProxyFile pf in ProxyFiles)
            {
                resources.Add(pf);
            }

            return _sort(resources);
        }

        /// <summary>
        /// Rejects this file itself and anything already parented here. Routing compares the exact
        /// runtime type name, so a subclass of an accepted type falls to default and is refused.
        /// The Contains check is skipped while the project is loading, so duplicates are not
        /// filtered during a load.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            if (_res == this)
                return false;

            // Already a child here?
            if (_res.parent == this)
                return false;

            switch (_res.GetType().Name)
            {
                case nameof(GMExtensionFunction):
                    GMExtensionFunction function = _res as GMExtensionFunction;
                    if (!ProjectInfo.IsLoading && functions.Contains(function))
                        return false;
                    functions.Add(function);
                    break;
                case nameof(GMExtensionConstant):
                    GMExtensionConstant constant = _res as GMExtensionConstant;
                    if (!ProjectInfo.IsLoading && constants.Contains(constant))
                        return false;
                    constants.Add(constant);
                    break;
                case nameof(GMProxyFile):
                    GMProxyFile proxyFile = _res as GMProxyFile;
                    if (!ProjectInfo.IsLoading && ProxyFiles.Contains(proxyFile))
                        return false;
                    ProxyFiles.Add(proxyFile);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns whether the matching list actually held the item; an unknown type returns false.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            switch (_res.GetType().Name)
            {
                case nameof(GMExtensionFunction):
                    if (_res is GMExtensionFunction function)
                        return functions.Remove(function);
                    break;
                case nameof(GMExtensionConstant):
                    if (_res is GMExtensionConstant constant)
                        return constants.Remove(constant);
                    break;
                case nameof(GMProxyFile):
                    if (_res is GMProxyFile proxyFile)
                        return ProxyFiles.Remove(proxyFile);
                    break;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Compares names only. It checks this file's own name first, then functions, constants and
        /// proxy files in that order. The first match wins, so a later entry sharing a name with an
        /// earlier one is never returned.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            GMExtensionFunction extensionFunction = functions.Find(x => x.name == _resourceName);
            if (extensionFunction != null)
            {
                _res = extensionFunction;
                return true;
            }

            GMExtensionConstant extensionConstant = constants.Find(x => x.name == _resourceName);
            if (extensionConstant != null)
            {
                _res = extensionConstant;
                return true;
            }

            GMProxyFile proxyFile = ProxyFiles.Find(x => x.name == _resourceName);
            if (proxyFile != null)
            {
                _res = proxyFile;
                return true;
            }

            _res = null;
            return false;
        }

        #endregion

        /// <summary>
        /// Proxy files hold per-config values of their own (TargetMask), so a renamed config key
        /// must also be carried into each of them. Results are ORed, so one change anywhere reports
        /// true.
        /// </summary>
        internal override bool ConfigRenamed(string _oldName, string _newName)
        {
            bool changed = base.ConfigRenamed(_oldName, _newName);

            // ! Make sure to call base.ConfigRenamed even if ProxyFiles is null, since otherwise you won't rename the config
            if (ProxyFiles != null)
            {
                foreach (var pf in ProxyFiles)
                {
                    changed |= pf.ConfigRenamed(_oldName, _newName);
                }
            }
            return changed;
        }
    }
    #endregion
    #region GMExtensionFrameworkEntry
    /// <summary>
    /// Framework entry. The constructor writes mName directly so that a new entry starts with a
    /// placeholder name.
    /// </summary>
    [DataContract]
    public class GMExtensionFrameworkEntry : ResourceBase
    {
        private bool mWeakReference = false;
        private int mEmbed = 0;

        #region Properties

        [DataMember]
        public bool weakReference
        {
            get => GetValue(mWeakReference);
            set => SetValueAndThrowChange(value, ref mWeakReference);
        }

        [DataMember]
        public int embed
        {
            get => GetValue(mEmbed);
            set => SetValueAndThrowChange(value, ref mEmbed);
        }

        #endregion

        public override string GetPath(string? _name = null)
        {
            return string.Empty;
        }

        public GMExtensionFrameworkEntry()
        {
            mName = "placeholder.framework";
        }
    }
    #endregion
    #region GMExtensionFunction
    /// <summary>
    /// One callable entry of an extension file. argCount and the args list are separate properties,
    /// each with its own change notification.
    /// </summary>
    [DataContract]
    public class GMExtensionFunction : ResourceBase
    {
        private string mExternalName = "";
        private int mKind = 0;
        private string mHelp = "";
        private bool mHidden = false;
        private int mReturnType = 0;
        private int mArgCount = 0;
        private ResourceList<int> mArgs = new ResourceList<int>();

        private string mDocumentation = "";

        #region Properties

        [DataMember]
        public string externalName
        {
            get => GetValue(mExternalName);
            set => SetValueAndThrowChange(value, ref mExternalName);
        }

        [DataMember, InspectableIgnore]
        public int kind
        {
            get => GetValue(mKind);
            set => SetValueAndThrowChange(value, ref mKind);
        }

        [DataMember]
        public string help
        {
            get => GetValue(mHelp);
            set => SetValueAndThrowChange(value, ref mHelp);
        }

        [DataMember]
        public bool hidden
        {
            get => GetValue(mHidden);
            set => SetValueAndThrowChange(value, ref mHidden);
        }

        [DataMember, InspectableIgnore]
        public int returnType
        {
            get => GetValue(mReturnType);
            set => SetValueAndThrowChange(value, ref mReturnType);
        }

        [DataMember]
        public int argCount
        {
            get => GetValue(mArgCount);
            set => SetValueAndThrowChange(value, ref mArgCount);
        }

        [DataMember]
        public ResourceList<int> args
        {
            get => GetValue(mArgs);
            set => SetValueAndAlwaysThrowChange(value, ref mArgs);
        }

        #endregion

        #region DataMember

        [DataMember]
        public string documentation
        {
            get => GetValue(mDocumentation);
            set => SetValueAndThrowChange(value, ref mDocumentation);
        }

        #endregion

        public override string GetPath(string? _name = null)
        {
            return string.Empty;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
        }

        /// <summary>
        /// args is the only list in this type, so it is the only one given an owner.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (args != null) args.Owner = this;
        }

    }
    #endregion
    #region GMExtensionOption
    /// <summary>
    /// Extension option whose value can differ per build config. Reads of value go through
    /// GetExternalConfigValue and writes through SetExternalConfigValueAndThrowChange, both defined
    /// below. Rename marks referencing documents dirty.
    /// </summary>
    [DataContract]
    public class GMExtensionOption : ResourceBase
    {
        /// <summary>
        /// Each new instance gets a fresh Guid; a deserialised guid replaces it through the setter.
        /// </summary>
        private System.Guid mGuid = System.Guid.NewGuid();
        private string mDisplayName = "";
        private List<string> mListItems = new List<string>();
        private string mDescription = "";
        private string mDefaultValue = "0";
        private eExtensionOptionType mOptType = eExtensionOptionType.Number;
        private string? mValue;
        private bool mExportToINI = false;
        private bool mHidden = false;
        /// <summary>
        /// While true, writes to value are dropped; only the listItems setter raises it, around its
        /// own assignment.
        /// </summary>
        private bool skipSave = false;
        private GMExtension mExtension;

        /// <summary>
        /// The outer key is a config name and the inner key a property name. The inner value is the
        /// property's value as a string with its JSON quotes stripped. A config with no entry
        /// inherits from its parent.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ExternalConfigValues;

        #region Properties

        /// <summary>
        /// Not a DataMember, so the data contract does not write it; its per-config state lives in
        /// ExternalConfigValues.
        /// </summary>
        public string value
        {
            // Example: if no config in the chain stores a value and mValue is null, this returns
            // defaultValue, which is "0" for a new option.
            get => GetExternalConfigValue(mValue) ?? defaultValue;
            set
            {
                if (skipSave)
                {
                    return;
                }
                SetExternalConfigValueAndThrowChange(value, ref mValue);
            }
        }

        /// <summary>
        /// Alias for name. The early return avoids a change event when the name is unchanged, and
        /// the event is raised under optName so that views bound to this property refresh.
        /// </summary>
        public string optName
        {
            get => name;
            set
            {
                if (name == value)
                {
                    return;
                }
                name = value;
                Throw_Change(nameof(optName), null, true);
            }
        }

        #endregion

        #region DataMember

        [DataMember, JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(SolbeTec.ResourcesAUG23.FastSerialisation.ResourceSymbolicLink))]
        public GMExtension extensionId
        {
            get => GetValue(mExtension);
            set => UpdateResourceReference(value, ref mExtension);
        }

        [DataMember]
        public System.Guid guid
        {
            get => GetValue(mGuid);
            set => SetValueAndThrowChange(value, ref mGuid);
        }

        [DataMember]
        public string displayName
        {
            get => GetValue(mDisplayName);
            set => SetValueAndThrowChange(value, ref mDisplayName);
        }

        [DataMember]
        public List<string> listItems
        {
            get => GetValue(mListItems);

            // silence value change for listItems as this is set after the default value because it's parsed from json before the value.
            // This causes varaible refresh issues in working with files and variables.
            set
            {
                // The flag is cleared straight after, so only value writes made during this one
                // assignment are suppressed.
                skipSave = true;
                SetValueAndAlwaysThrowChange(value, ref mListItems);
                skipSave = false;
            }
        }

        [DataMember]
        public string description
        {
            get => GetValue(mDescription);
            set => SetValueAndThrowChange(value, ref mDescription);
        }

        [DataMember]
        public string defaultValue
        {
            get => GetValue(mDefaultValue);
            // value falls back to defaultValue, so a change event for value is also raised, even
            // when defaultValue did not change.
            set
            {
                SetValueAndThrowChange(value, ref mDefaultValue);
                Throw_Change("value", null, true);
            }
        }

        [DataMember]
        public bool exportToINI
        {
            get => GetValue(mExportToINI);
            set => SetValueAndThrowChange(value, ref mExportToINI);
        }

        [DataMember]
        public bool hidden
        {
            get => GetValue(mHidden);
            set => SetValueAndThrowChange(value, ref mHidden);
        }

        [DataMember]
        public eExtensionOptionType optType
        {
            get => GetValue(mOptType);
            // defaultValue is normalised before the new type is stored, through its own setter, so
            // its change events fire. Example: switching to Boolean with default "0" fails
            // bool.TryParse and becomes "False". Switching to Number with "True" fails
            // float.TryParse and becomes "0". Other types keep the default unchanged.
            set
            {
                // Refresh defaultvalue just in case optType is changed. Defaultvalue in S1 is always string
                switch(value)
                {
                    case eExtensionOptionType.Boolean:
                        defaultValue = bool.TryParse(defaultValue, out bool boolVal) ? defaultValue : "False";
                        break;
                    case eExtensionOptionType.Number:
                        defaultValue = float.TryParse(defaultValue, out float floatVal) ? defaultValue : "0";
                        break;
                }
                SetValueAndThrowChange(value, ref mOptType);
            }
        }

        #endregion


        /// <summary>
        /// Returns true at once when the active project is read-only, and false for an unchanged
        /// name. Otherwise it marks every referencing resource dirty and returns true; this method
        /// does not assign the name itself.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            if (IsActive && project?.isReadOnly == true)
                return true;

            if (_newName == name)
                return false;

            //! Hack force dirty all docs tied to this
            foreach (var @ref in references) @ref.SetDirty();

            return true;
        }

        public override string GetPath(string? _name = null)
        {
            return string.Empty;
        }
    
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        protected void SetExternalConfigValueAndThrowChange<T>(T _value, ref T _toSet, bool _relativePath = false, [System.Runtime.CompilerServices.CallerMemberName] string? _property = null)
        {
            string config = project?.config;
            if (config is null)
            {
                // Handles null on either side: null to non-null counts as a change, non-null
                // values are compared with Equals, and null to null is no change.
                if ((_toSet is null && _value is not null) || (_toSet is not null && !_toSet.Equals(_value)))
                {
                    StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
                    _toSet = _value;

                    Throw_Change(_property, null, true);
                }
                return;
            }

            // Created on first use. A new inner dictionary made below is only attached to the map
            // at the end.
            ExternalConfigValues ??= new();

            //? If the value is null or not found we set the value for the current config
            if (!ExternalConfigValues.TryGetValue(config, out var values))
                values = new Dictionary<string, string>();

            // Example: the string abc serialises to "abc" and is stored as abc; the number 5
            // serialises to 5 and is stored unchanged.
            string strValue = JsonConvert.SerializeObject(_value);

            // Since converting to a serialised string loses the type in case of strings, we now remove the escape quotes (if well-formed)
            if (strValue.Length >= 2 && strValue.StartsWith("\"") && strValue.EndsWith("\""))
                strValue = strValue.Substring(1, strValue.Length - 2);

            // If the value for the target config doesn't exist then we create a new one by using its parent's value
            // But before we do so, we need to check if the parent's value already equals what we're trying to set
            // If they're equal we do not need to create the new value, since it'll inherit the values regardless.
            if (!values.ContainsKey(_property))
            {
                // Walks from the current config through its parents and stops before the root
                // config named by project.configs.name, which is never checked here. Example:
                // setting abc in child release when its parent beta already stores abc returns
                // without writing. If beta stores something else, the loop stops and abc is
                // written for release. _relativePath set to true forces the write even on a match.
                while (config != project?.configs?.name)
                {
                    if (ExternalConfigValues.TryGetValue(config, out var dict) && dict.TryGetValue(_property, out var existingValue))
                    {
                        if (existingValue == strValue && !_relativePath) return;
                        break;
                    }
                    config = project?.GetConfigParent(config);
                }
            }

            if (string.IsNullOrWhiteSpace(strValue)) strValue = JsonConvert.SerializeObject(_value).Trim('"');

            //Store the undo value for this set
            StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));

            // Writes into the dictionary fetched or created above, keyed by property name.
            values[_property] = strValue;

            // Keyed by project.config rather than the local config variable, which the walk above
            // may have moved to an ancestor.
            ExternalConfigValues[project?.config] = values;

            Throw_Change(_property, null, true);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        protected T GetExternalConfigValue<T>(T _value, [System.Runtime.CompilerServices.CallerMemberName] string? _property = null)
        {
            if (ExternalConfigValues != null && ResourceState.Active == State)
            {
                string configToProcess = project?.config;
                Dictionary<string, string> values;

                // Get the value for the project
                while (!ExternalConfigValues.TryGetValue(configToProcess, out values))
                {
                    // If project config value doesn't exist, break and try to get from default instead
                    if (configToProcess == project.configs.name)
                        break;

                    // else go to parent config for its value till we reach default
                    configToProcess = project.GetConfigParent(configToProcess);
                }

                // If the lookup succeeds or breaks and doesn't match default, we'll set its value
                if (values != null && values.TryGetValue(_property, out var projectValue))
                {
                    // Values of resource type are stored as a JSON object with name and path, and
                    // are resolved back to the live resource through project.ResolveResourceLink.
                    // A blank name or path gives default(T).
                    if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
                    {
                        var jObject = Newtonsoft.Json.Linq.JToken.Parse(projectValue);

                        // A serialised resource should never return an empty object after configs are set
                        if (!jObject.HasValues) return default(T);

                        string name = jObject.Value<string>("name");
                        string path = jObject.Value<string>("path");
                        return (!String.IsNullOrWhiteSpace(name) && !String.IsNullOrWhiteSpace(path))
                            ? (T)(object)project.ResolveResourceLink(new ResourceLinkTarget { name = name, path = path })
                            : default(T);
                    }

                    // else json unmarshal value
                    return Newtonsoft.Json.Linq.JToken.Parse("{\"" + _property + "\" : \"" + projectValue + "\"}").Value<T>(_property);
                }

                // Otherwise find inherited value for the current config till we reach 'default'
                while (configToProcess != project.configs.name)
                {
                    // Go to parent config for its value, up to and including 'default'
                    configToProcess = project.GetConfigParent(configToProcess);

                    // Get the value for current config
                    if (ExternalConfigValues.TryGetValue(configToProcess, out values) && values.TryGetValue(_property, out projectValue))
                    {
                        // Same conversion as for a match in the first dictionary, applied here to
                        // an inherited value.
                        if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
                        {
                            var jObject = Newtonsoft.Json.Linq.JToken.Parse(projectValue);

                            // A serialised resource should never return an empty object after configs are set
                            if (!jObject.HasValues) return default(T);

                            string name = jObject.Value<string>("name");
                            string path = jObject.Value<string>("path");
                            return (!String.IsNullOrWhiteSpace(name) && !String.IsNullOrWhiteSpace(path))
                                ? (T)(object)project.ResolveResourceLink(new ResourceLinkTarget { name = name, path = path })
                                : default(T);
                        }

                        // else json unmarshal value
                        return Newtonsoft.Json.Linq.JToken.Parse("{\"" + _property + "\" : \"" + projectValue + "\"}").Value<T>(_property);
                    }
                }
            }

            // This finally returns the value for the current config
            return _value;
        }

        /// <summary>
        /// True when any config has a dictionary, even an empty one.
        /// </summary>
        public bool HasExternalConfigValues => ExternalConfigValues?.Any() ?? false;

        /// <summary>
        /// Drops the deleted config's stored values so they are no longer resolved or inherited,
        /// and marks the resource dirty.
        /// </summary>
        internal override bool ConfigDeleted(string _configName)
        {
            bool changed = base.ConfigDeleted(_configName);

            if (ExternalConfigValues != null)
                if (ExternalConfigValues.TryGetValue(_configName, out var _))
                {
                    ExternalConfigValues.Remove(_configName);
                    isDirty = true;
                    changed = true;
                }

            return changed;
        }

        /// <summary>
        /// Moves the old key's dictionary to the new name. If the new name already has an entry,
        /// the indexer overwrites it.
        /// </summary>
        internal override bool ConfigRenamed(string _oldName, string _newName)
        {
            bool changed = base.ConfigRenamed(_oldName, _newName);

            if (ExternalConfigValues != null)
                if (ExternalConfigValues.TryGetValue(_oldName, out var dict))
                {
                    ExternalConfigValues.Remove(_oldName);
                    ExternalConfigValues[_newName] = dict;
                    isDirty = true;
                    changed = true;
                }

            return changed;
        }
    }
    #endregion
    #region GMProxyFile
    /// <summary>
    /// Proxy file entry whose TargetMask is read and written per build config.
    /// </summary>
    [DataContract]
    public class GMProxyFile : ResourceBase
    {
        private long mTargetMask = 0;

        #region Properties
        [DataMember, InspectableIgnore]
        public long TargetMask
        {
            get => GetConfigValue(mTargetMask);
            set => SetConfigValueAndThrowChange(value, ref mTargetMask);
        }
        #endregion

        public override string GetPath(string? _name = null)
        {
            return string.Empty;
        }
    }
    #endregion
}

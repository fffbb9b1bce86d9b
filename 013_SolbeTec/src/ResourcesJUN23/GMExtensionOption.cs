/*
 * Describes one configurable option of an extension. Its value is kept per build configuration as
 * strings in ExternalConfigValues. Reading walks from the current config up through its parents to
 * the nearest stored value and falls back to defaultValue. Writing stores a value only when it
 * differs from what would be inherited, and in that case records undo and fires a change. Deleting
 * or renaming a config drops or moves that config's stored values.
 */
using SolbeTec.Inspector23;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class GMExtensionOption : ResourceBase
{
    /// <summary>
    /// Is true only while listItems is being assigned, so any write to value during that assignment
    /// is ignored.
    /// </summary>
    bool skipSave = false;
    string mValue = null;

    public string value
    {
        get
        {
            // GetExternalConfigValue returns mValue when no config holds a value. When mValue is
            // also null, defaultValue is used; with the initial fields that gives "0".
            return GetExternalConfigValue(mValue) ?? defaultValue;
        }
        set
        {
            if (skipSave)
                return;
            SetExternalConfigValueAndThrowChange(value, ref mValue, false, nameof(value));
        }
    }

    /// <summary>
    /// Alias for name. Setting the current name again does nothing; any other name fires a change
    /// under optName.
    /// </summary>
    public string optName
    {
        get => name;
        set
        {
            if (name == value)
                return;

            name = value;

            Throw_Change(nameof(optName), fire: true);
        }
    }

    [DataMember]
    [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
    public GMExtension extensionId
    {
        get => GetValue(mExtension, nameof(extensionId));
        set => UpdateResourceReference(value, ref mExtension, nameof(extensionId));
    }

    [DataMember] public System.Guid guid { get => GetValue(mGuid, nameof(guid)); set => SetValueAndThrowChange(value, ref mGuid, nameof(guid)); }
    [DataMember] public string displayName { get => GetValue(mDisplayName, nameof(displayName)); set => SetValueAndThrowChange(value, ref mDisplayName, nameof(displayName)); }
    [DataMember] public List<string> listItems { get => GetValue(mListItems, nameof(listItems)); set { skipSave = true; SetValueAndAlwaysThrowChange(value, ref mListItems, nameof(listItems)); skipSave = false; } }
    [DataMember] public string description { get => GetValue(mDescription, nameof(description)); set => SetValueAndThrowChange(value, ref mDescription, nameof(description)); }
    [DataMember] public string defaultValue { get => GetValue(mDefaultValue, nameof(defaultValue)); set
        {
            SetValueAndThrowChange(value, ref mDefaultValue, nameof(defaultValue));
            // Also fires a change for value, because value falls back to defaultValue when nothing
            // is stored.
            Throw_Change(nameof(this.value), fire: true);
        }
    }

    [DataMember] public bool exportToINI { get => GetValue(mExportToINI, nameof(exportToINI)); set => SetValueAndThrowChange(value, ref mExportToINI, nameof(exportToINI)); }
    [DataMember] public bool hidden { get => GetValue(mHidden, nameof(hidden)); set => SetValueAndThrowChange(value, ref mHidden, nameof(hidden)); }
    [DataMember] public eExtensionOptionType optType
    {
        get => GetValue(mOptType, nameof(optType));
        set
        {
            // Makes defaultValue fit the new type before the type is stored. Boolean keeps the
            // default only if bool.TryParse accepts it and otherwise uses "False"; Number keeps it
            // only if float.TryParse accepts it and otherwise uses "0". For example, switching to
            // Boolean with default "0" gives "False". Other types leave the default unchanged.
            switch (value)
            {
                case eExtensionOptionType.Boolean:
                    defaultValue = bool.TryParse(defaultValue, out var b) ? defaultValue : "False";
                    break;
                case eExtensionOptionType.Number:
                    defaultValue = float.TryParse(defaultValue, out var f) ? defaultValue : "0";
                    break;
            }

            SetValueAndThrowChange(value, ref mOptType, nameof(optType));
        }
    }

    GMExtension mExtension;
    System.Guid mGuid = System.Guid.NewGuid();
    string mDisplayName = "";
    List<string> mListItems = new List<string>();
    string mDescription = "";
    string mDefaultValue = "0";
    bool mExportToINI = false;
    bool mHidden = false;
    eExtensionOptionType mOptType = eExtensionOptionType.Number;

    /// <summary>
    /// Returns true without touching references when the option is inactive or the project is
    /// read-only, and false when the name does not change. Otherwise it marks every referencing
    /// resource dirty. It does not assign the new name itself.
    /// </summary>
    protected override bool Rename(string _newName)
    {
        if ((IsActive && (project?.isReadOnly != true)) == false) return true;
        if (_newName == this.name) return false;
        foreach (ResourceBase _ref in references)
        {
            _ref.SetDirty();
        }
        return true;
    }

    public override string GetPath(string _name = null)
    {
        return string.Empty;
    }

    /// <summary>
    /// Maps config name to a map of property name to value, each value a JSON string with the
    /// surrounding quotes removed.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> ExternalConfigValues;

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetExternalConfigValueAndThrowChange<T>(T _value, ref T _toSet, bool _relativePath = false, [System.Runtime.CompilerServices.CallerMemberName] string _property = null)
    {
        // With no current config, this behaves as a plain setter: it compares, records undo,
        // assigns the backing field and fires a change.
        string _config = project?.config;
        if (_config == null)
        {
            if ((_toSet == null && _value != null) || (_toSet != null && _toSet.Equals(_value) == false))
            {
                StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
                _toSet = _value;

                Throw_Change(_property, fire: true);
            }
            return;
        }

        if (ExternalConfigValues == null)
        {
            ExternalConfigValues = new Dictionary<string, Dictionary<string, string>>();
        }

        if (ExternalConfigValues.TryGetValue(_config, out var _dict) == false)
        {
            _dict = new Dictionary<string, string>();
        }

        // Strings serialise with quotes and escapes, so the quotes are cut but the escapes stay;
        // for example, a"b is stored as a\"b. A number such as 5 stays 5.
        string _str = Newtonsoft.Json.JsonConvert.SerializeObject(_value);
        if (_str.Length >= 2 && _str.StartsWith("\"") && _str.EndsWith("\""))
        {
            _str = _str.Substring(1, _str.Length - 2);
        }

        // Runs only when the current config has no entry of its own for this property. It walks up
        // the parents, and if the nearest one holding the property has the identical string and
        // the value is not a relative path, it returns without storing, so the config keeps
        // inheriting. The loop stops on reaching the root config name, which is not itself
        // checked.
        if (_dict.ContainsKey(_property) == false)
        {
            // We need to traverse through our config chain to find a parent value to use.
            for (; _config != project?.configs?.name;)
            {
                if (ExternalConfigValues.TryGetValue(_config, out var _dict2) && _dict2.TryGetValue(_property, out var _s))
                {
                    if (_s == _str && _relativePath == false)
                    {
                        // The value has the same as the parent and is not a path so we can just return
                        return;
                    }

                    break;
                }
                else
                {
                    // the value is not set in this config, so go to that configs parent
                    _config = project?.GetConfigParent(_config);
                }
            }
        }

        if (string.IsNullOrWhiteSpace(_str))
        {
            _str = Newtonsoft.Json.JsonConvert.SerializeObject(_value).Trim('\"');
        }

        // Undo and the change notification happen only on this path; the inherited-match return
        // above skips both.
        StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
        _dict[_property] = _str;
        // Writes the map back under the current config, which also adds it when no map existed for
        // that config.
        ExternalConfigValues[project?.config] = _dict;

        Throw_Change(_property, fire: true);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected T GetExternalConfigValue<T>(T _value, [System.Runtime.CompilerServices.CallerMemberName] string _property = null)
    {
        // Values are looked up only when some are stored and the resource is Active; in every
        // other case the passed-in backing value is returned.
        if (ExternalConfigValues != null && State == ResourceState.Active)
        {
            // We need to go through our config chain to find the nearest config that holds values
            string _config = project?.config;
            Dictionary<string, string> _dict;
            // Moves up from the current config to the first one that holds any values at all,
            // without checking for this property, and stops at the root name.
            for (; ExternalConfigValues.TryGetValue(_config, out _dict) == false; _config = project.GetConfigParent(_config))
            {
                if (_config == project.configs.name)   // Value not set, so no need to keep iterating up
                    break;
            }

            string _str;
            if (_dict != null && _dict.TryGetValue(_property, out _str))
            {
                // Resource-typed values are stored as a JSON link with name and path and are
                // resolved through the project; if either part is blank, the result is default.
                if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
                {
                    var _linkNode = JToken.Parse(_str);
                    if (_linkNode.HasValues == false)
                    {
                        return default(T);
                    }

                    string _linkName = _linkNode.Value<string>("name");
                    string _linkPath = _linkNode.Value<string>("path");

                    if (string.IsNullOrWhiteSpace(_linkName) == false &&
                        string.IsNullOrWhiteSpace(_linkPath) == false)
                    {
                        var _linkedResource = project.ResolveResourceLink(new ResourceLinkTarget { name = _linkName, path = _linkPath });

                        return (T)(object)_linkedResource;
                    }
                    return default(T);
                }
                else
                {
                    // hack to make sure our return value is properly unescaped & converted
                    var _j = JToken.Parse("{\"" + _property + "\" : \"" + _str + "\"}");
                    // Wraps the stored text in a JSON object so that escapes are undone on
                    // reading; for example, a\"b reads back as a"b.
                    return _j.Value<T>(_property);
                }
            }

            // If the first config found does not hold this property, the search goes on through
            // the parents for one that does.
            for (; _config != project.configs.name;)
            {
                _config = project.GetConfigParent(_config);
                if (ExternalConfigValues.TryGetValue(_config, out var _dict2) && _dict2.TryGetValue(_property, out var _str2))
                {
                    if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
                    {
                        var _linkNode2 = JToken.Parse(_str2);
                        if (_linkNode2.HasValues == false)
                        {
                            return default(T);
                        }

                        string _linkName2 = _linkNode2.Value<string>("name");
                        string _linkPath2 = _linkNode2.Value<string>("path");

                        if (string.IsNullOrWhiteSpace(_linkName2) == false &&
                            string.IsNullOrWhiteSpace(_linkPath2) == false)
                        {
                            var _linkedResource = project.ResolveResourceLink(new ResourceLinkTarget { name = _linkName2, path = _linkPath2 });

                            return (T)(object)_linkedResource;
                        }
                        return default(T);
                    }
                    else
                    {
                        // hack to make sure our return value is properly unescaped & converted
                        var _j = JToken.Parse("{\"" + _property + "\" : \"" + _str2 + "\"}");
                        return _j.Value<T>(_property);
                    }
                }
            }
        }
        return _value;
    }

    /// <summary>
    /// True only when the map exists and holds at least one config.
    /// </summary>
    public bool HasExternalConfigValues => (ExternalConfigValues != null) && ExternalConfigValues.Any();
    internal override bool ConfigDeleted(string _configName)
    {
        bool _changed = true;
        bool _ret = base.ConfigDeleted(_configName);

        // When the deleted config had stored values, they are dropped, the option is marked dirty
        // and a change is reported; otherwise only the base result is returned.
        if (ExternalConfigValues != null && ExternalConfigValues.TryGetValue(_configName, out var _value))
        {
            ExternalConfigValues.Remove(_configName);
            isDirty = true;
            _ret |= _changed;
        }
        return _ret;

    }
    internal override bool ConfigRenamed(string _oldName, string _newName)
    {
        bool _changed = true;
        bool _ret = base.ConfigRenamed(_oldName, _newName);

        // Moves the old config's values to the new name, replacing any entry already stored under
        // that name.
        if (ExternalConfigValues != null && ExternalConfigValues.TryGetValue(_oldName, out var _value))
        {
            ExternalConfigValues.Remove(_oldName);
            ExternalConfigValues[_newName] = _value;
            isDirty = true;
            _ret |= _changed;
        }
        return _ret;
    }
}

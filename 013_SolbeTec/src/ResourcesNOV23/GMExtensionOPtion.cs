/*
 * Defines a configurable extension option, such as a number, boolean or list value with a default.
 * Its current value is stored per build config in ExternalConfigValues and inherited down the
 * config tree. The getter looks in the current config, then walks up through parent configs to the
 * root, and falls back to defaultValue. The setter stores the value only when it differs from what
 * the config would already inherit. Renaming or deleting a config moves or drops its stored
 * values, and changing optType coerces defaultValue to match the new type.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMExtensionOption : ResourceBase
{
    /// <summary>
    /// While listItems is being replaced, this flag makes the value setter drop any write, so the
    /// list swap cannot also change the stored value.
    /// </summary>
    private bool skipSave;
    /// <summary>
    /// A new instance gets a fresh GUID, which deserialisation then overwrites with the stored one.
    /// </summary>
    private Guid mGuid = Guid.NewGuid();
    private string mDisplayName = "";
    private List<string> mListItems = new List<string>();
    private string mDescription = "";
    private string mDefaultValue = "0";
    private string? mValue;
    private GMExtension? mExtension;
    private eExtensionOptionType mOptType = eExtensionOptionType.Number;
    private bool mExportToINI = false;
    private bool mHidden = false;
    /// <summary>
    /// The outer key is a config name and the inner key a property name. The innermost strings are
    /// JSON-serialised values with any surrounding quotes removed.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>>? ExternalConfigValues = null;

    /// <summary>
    /// value is not a data member. It lives only in ExternalConfigValues, or in mValue when there
    /// is no active config, and reads as defaultValue whenever the lookup yields null.
    /// </summary>
    public string? value
    {
        get => GetExternalConfigValue(mValue) ?? defaultValue;
        set
        {
            if (skipSave)
                return;
	    SetExternalConfigValueAndThrowChange(value, ref mValue);
	}
    }

    /// <summary>
    /// optName is an alias for name that raises its own change notification, and assigning the same
    /// name does nothing.
    /// </summary>
    public string optName
    {
        get => name;
        set
        {
            if (name == value)
                return;
            name = value;
            Throw_Change(nameof(optName), null, true);
        }
    }

    [DataMember]
    [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCLibrary23.GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    // ReSharper disable once InconsistentNaming
    public GMExtension? extensionId
    {
        get => GetValue(mExtension);
        // The extension is held as a tracked resource reference rather than a plain field, and it
        // is serialised as a link.
        set => UpdateResourceReference(value, ref mExtension);
    }

    [DataMember]
    public Guid guid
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
        set
        {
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

    /// <summary>
    /// The setter also raises a change for value, because value falls back to the default and so
    /// may now read differently.
    /// </summary>
    [DataMember]
    public string defaultValue
    {
        get => GetValue(mDefaultValue);
        set
        {
            SetValueAndThrowChange(value, ref mDefaultValue);
            Throw_Change(nameof(this.value), null, true);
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
        // Before the type is stored, the default is coerced to it. Switching to Boolean with
        // default "abc" gives "False", and switching to Number with "abc" gives "0". A default
        // that already parses is kept, and other types leave it untouched.
        set
        {
            switch (value)
            {
                case eExtensionOptionType.Boolean:
                    defaultValue = bool.TryParse(defaultValue, out _) ? defaultValue : false.ToString();
                    break;
                case eExtensionOptionType.Number:
                    defaultValue = float.TryParse(defaultValue, out _) ? defaultValue : "0";
                    break;
            }

            SetValueAndThrowChange(value, ref mOptType);
        }
    }


    /// <summary>
    /// In a read-only active project this reports true without doing anything. The same name
    /// reports false. Otherwise every resource that references this option is marked dirty. The
    /// name itself is not assigned here.
    /// </summary>
    protected override bool Rename(string _newName)
    {
        if (IsActive && (project?.isReadOnly ?? false))
        {
            return true;
        }

        if (_newName == name)
        {
            return false;
        }

        foreach (ResourceBase res in references)
        {
            res.SetDirty();
        }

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

    /// <summary>
    /// With no current config the value is compared, stored in the backing field, recorded for undo
    /// and announced as usual. With a config, the value goes into that config's entry in
    /// ExternalConfigValues instead, and the backing field is left unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetExternalConfigValueAndThrowChange<T>(T _value, ref T _toSet, bool _relativePath = false, [CallerMemberName] string? _property = null)
    {
        string? curConfig = project?.config;
        if (curConfig == null)
        {
            if ((_toSet == null && _value != null) || (_toSet != null && !_toSet.Equals(_value)))
            {
                StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
                _toSet = _value;
                Throw_Change(_property);
            }
            return;
        }
        

        ExternalConfigValues ??= new Dictionary<string, Dictionary<string, string>>();
        if (!ExternalConfigValues.TryGetValue(curConfig, out var curConfigValues))
            curConfigValues = new();
        // The value is JSON-serialised and any surrounding quotes are stripped, so the string abc
        // is stored as abc and the number 5 as 5.
        string? serVal = Newtonsoft.Json.JsonConvert.SerializeObject(_value);
        if (serVal != null)
        {
            if (serVal.Length >= 2 && serVal.StartsWith("\"") && serVal.EndsWith("\""))
            {
                serVal = serVal.Substring(1,  serVal.Length - 2);
            }
        }

        // Only when the current config has no entry of its own are ancestors checked. The walk
        // visits configs from the current one up to, but not including, the root, and stops at the
        // first one that has the property.
        if (!curConfigValues.ContainsKey(_property!))
        {
            while (curConfig != project?.configs?.name)
            {
                if(ExternalConfigValues.TryGetValue(curConfig, out var value) && value.TryGetValue(_property!, out string? val))
                {
                    // If the nearest ancestor already holds the same serialised value, nothing is
                    // written and the config keeps inheriting it. _relativePath forces a write
                    // anyway.
                    if (val == serVal && !_relativePath)
                    {
                        return;
                    }
                    
                    break;
                }

                curConfig = project?.GetConfigParent(curConfig);
            }
        }

        if (string.IsNullOrWhiteSpace(serVal))
        {
            serVal = Newtonsoft.Json.JsonConvert.SerializeObject(_value).Trim('"');
        }
        // The undo step records the backing field's old value, even though in this path the new
        // value is stored only in the dictionary.
        StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
        curConfigValues[_property!] = serVal!;
        // The entry is stored under the project's current config name, creating that config's
        // inner dictionary on first use.
        ExternalConfigValues[project?.config!] = curConfigValues;
        Throw_Change(_property);
    }

    /// <summary>
    /// Works only when the dictionary exists and the resource is Active; otherwise it returns the
    /// passed-in field value. It starts at the nearest config, walking up, that has any entry. It
    /// then reads the property there or, failing that, in that config's ancestors up to the root.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected T GetExternalConfigValue<T>(T _value, [CallerMemberName] string? _property = null)
    {
        if (ExternalConfigValues != null && ResourceState.Active == State)
        {
            string? curConfig = project?.config;

            while (!ExternalConfigValues.TryGetValue(curConfig, out _))
            {
                if (curConfig == project!.configs!.name)
                    break;
                curConfig = project.GetConfigParent(curConfig);
            }

            if (ExternalConfigValues != null && ExternalConfigValues.TryGetValue(curConfig, out Dictionary<string, string>? dict))
            {
                if (dict.TryGetValue(_property!, out string? val))
                {
                    // Resource-typed values are stored as a JSON object with name and path, and
                    // resolved back to a live resource through the project. An empty object, or
                    // either field blank, gives the default.
                    if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
                    {
                        var jToken = JToken.Parse(val);
                        if (!jToken.HasValues)
                        {
                            return default!;
                        }

                        var name = jToken.Value<string>("name");
                        var path = jToken.Value<string>("path");

                        if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(path))
                        {
                            return (T)(object)project.ResolveResourceLink(new ResourceLinkTarget() { name = name, path = path });
                        }
                        return default!;

                    }
                    else
                    {
                        // Other types are read by wrapping the stored text in a one-property JSON
                        // object and letting JToken convert it. For example, 5 stored for "value"
                        // becomes {"value" : "5"} and reads back as the string "5".
                        return JToken.Parse("{\"" + _property + "\" : \"" + val + "\"}").Value<T>(_property!);
                    }
                }
            }

            // Reached when the first config found has no entry for this property, so the search
            // carries on from its parent up to the root.
            while (curConfig != project.configs.name)
            {
                curConfig = project.GetConfigParent(curConfig);
                if (ExternalConfigValues.TryGetValue(curConfig, out dict) && dict.TryGetValue(_property!, out string? val))
                {
                    if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
                    {
                        var jToken = JToken.Parse(val);
                        if (!jToken.HasValues)
                        {
                            return default!;
                        }

                        var name = jToken.Value<string>("name");
                        var path = jToken.Value<string>("path");

                        if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(path))
                        {
                            return (T)(object)project.ResolveResourceLink(new ResourceLinkTarget() { name = name, path = path });
                        }
                        return default!;

                    }
                    else
                    {
                        return JToken.Parse("{\"" + _property + "\" : \"" + val + "\"}").Value<T>(_property!);
                    }
                }
            }
        }
        return _value;
    }

    /// <summary>
    /// True only when at least one config holds stored values.
    /// </summary>
    public bool HasExternalConfigValues
    {
        get { return ExternalConfigValues != null && ExternalConfigValues.Any(); }
    }

    /// <summary>
    /// The deleted config's stored values are dropped with it, and the option is marked dirty and
    /// reports a change.
    /// </summary>
    internal override bool ConfigDeleted(string _configName)
    {
        const bool changed = true;
        bool lRet = base.ConfigDeleted(_configName);

        if (ExternalConfigValues is not null && ExternalConfigValues.TryGetValue(_configName, out var config))
        {
            ExternalConfigValues.Remove(_configName);
            isDirty = true;
            lRet |= changed;
        }

        return lRet;
    }

    /// <summary>
    /// Stored values move from the old config key to the new one, so a renamed config keeps its
    /// settings and the option is marked dirty.
    /// </summary>
    internal override bool ConfigRenamed(string _oldName, string _newName)
    {
        const bool changed = true;
        bool lRet = base.ConfigRenamed(_oldName, _newName);

        if (ExternalConfigValues is not null && ExternalConfigValues.TryGetValue(_oldName, out var config))
        {
            ExternalConfigValues.Remove(_oldName);
            ExternalConfigValues[_newName] = config;
            isDirty = true;
            lRet |= changed;
        }

        return lRet;
    }
}

/*
 * Configurable option of an extension, with a display name, description, list items, type, default
 * value and a current value that can differ per build config. Per-config values live in
 * ExternalConfigValues, which maps config name to property name to string. A read walks from the
 * active config up through its parents, falls back to mValue, and finally to defaultValue. A write
 * adds nothing when an ancestor config already supplies the same string. Renaming marks
 * referencing resources dirty, and deleting or renaming a config drops or moves that config's
 * entries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SolbeTec.Inspector23LTS22;
using SolbeTec.Runtimes;

namespace SolbeTec.ResourcesLTS22
{
  [System.Runtime.Serialization.DataContract]
  public class GMExtensionOption : ResourceBase
  {
    #region Members

    /// <summary>
    /// True only during a listItems assignment, so any value write triggered inside that assignment
    /// is ignored.
    /// </summary>
    private bool skipSave = false;
    Guid mGuid = Guid.NewGuid();
    private string mDisplayName = "";
    private List<string> mListItems = new();
    private string mDescription = "";
    /// <summary>
    /// "0" matches the default Number type and survives the Number check in optType.
    /// </summary>
    private string mDefaultValue = "0";
    /// <summary>
    /// Base value used when no config entry applies. It is not written out directly, because value
    /// carries no DataMember attribute.
    /// </summary>
    private string mValue;
    private eExtensionOptionType mOptType = eExtensionOptionType.Number;
    private GMExtension mExtension;
    private bool mExportToINI;
    private bool mHidden;
    /// <summary>
    /// The inner value is the JSON form of the setting with one pair of surrounding quotes removed.
    /// For example, {"Release": {"value": "5"}} stores 5 for a config named Release.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> ExternalConfigValues;

    #endregion

    public GMExtensionOption() : base()
    {
    }

    #region Properties

    /// <summary>
    /// With no stored entries and mValue null, the getter reports defaultValue, which is "0" on a
    /// new option.
    /// </summary>
    public string value
    {
      get { return GetExternalConfigValue(mValue, "value") ?? defaultValue; }
      set
      {
        if (skipSave)
          return;
        SetExternalConfigValueAndThrowChange(value, ref mValue, false);
      }
    }

    /// <summary>
    /// Alias for name. It raises an optName change only when the name actually differs.
    /// </summary>
    public string optName
    {
      get { return name; }
      set
      {
        if (name == value)
          return;
        name = value;
        Throw_Change(nameof(optName));
      }
    }

    [System.Runtime.Serialization.DataMember]
    [JsonConverter(typeof(ResourceLinkConverter))]
    public GMExtension extensionId
    {
      get { return GetValue(mExtension); }
      set { UpdateResourceReference(value, ref mExtension);  }
    }

    [System.Runtime.Serialization.DataMember]
    public Guid guid
    {
      get { return GetValue(mGuid); }
      set { SetValueAndThrowChange(value, ref mGuid); }
    }

    [System.Runtime.Serialization.DataMember]
    public string displayName
    {
      get { return GetValue(mDisplayName); }
      set { SetValueAndThrowChange(value, ref mDisplayName); }
    }

    [System.Runtime.Serialization.DataMember]
    public List<string> listItems
    {
      get { return GetValue(mListItems); }
      set
      {
        skipSave = true;
        SetValueAndAlwaysThrowChange(value, ref mListItems);
        skipSave = false;
      }
    }

    [System.Runtime.Serialization.DataMember]
    public string description
    {
      get { return GetValue(mDescription); }
      set { SetValueAndThrowChange(value, ref mDescription); }
    }

    /// <summary>
    /// Also raises a change for value, because value falls back to defaultValue and may now read
    /// differently.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string defaultValue
    {
      get { return GetValue(mDefaultValue); }
      set
      {
        SetValueAndThrowChange(value, ref mDefaultValue);
        Throw_Change(nameof(this.value));
      }
    }

    [System.Runtime.Serialization.DataMember]
    public bool exportToINI
    {
      get { return GetValue(mExportToINI); }
      set { SetValueAndThrowChange(value, ref mExportToINI); }
    }

    [System.Runtime.Serialization.DataMember]
    public bool hidden
    {
      get { return GetValue(mHidden); }
      set { SetValueAndThrowChange(value, ref mHidden); }
    }

    /// <summary>
    /// The default is coerced before the type is stored. Boolean keeps it only if it parses as a
    /// bool, otherwise "False". Number keeps it only if it parses as a float, so "abc" becomes "0".
    /// Other types leave it unchanged.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public eExtensionOptionType optType
    {
      get { return GetValue(mOptType); }
      set
      {
        switch (value)
        {
          case eExtensionOptionType.Boolean:
            defaultValue = bool.TryParse(defaultValue, out _) ? defaultValue : "False"; break;
          case eExtensionOptionType.Number:
            defaultValue = float.TryParse(defaultValue, out _) ? defaultValue : "0"; break;
        }
        SetValueAndThrowChange(value, ref mOptType);
      }
    }
    #endregion

    /// <summary>
    /// Returns true without marking anything when the option is inactive or the project is
    /// read-only. Returns false for an unchanged name. Otherwise every referencing resource is
    /// marked dirty and true is returned.
    /// </summary>
    protected override bool Rename(string _newName)
    {
      if (!IsActive || project?.isReadOnly == true)
      {
        return true;
      }

      if (_newName == name)
        return false;

      // Setting isDirty to true will trigger the undo manager to store new state after renaming option.
      foreach (ResourceBase item in references)
        item.SetDirty();

      return true;
    }

    public override string GetPath(string _name = null)
    {
      return string.Empty;
    }

    public override void PostDeserialise(GMProject _project)
    {
      base.PostDeserialise(_project);
    }

    #region Per-Config Data

    /// <summary>
    /// With no active config, because the project or its config is null, this acts as a plain
    /// setter. It records undo, assigns _toSet and raises a change when the value differs,
    /// including a change from null to non-null. Otherwise _value is serialised to JSON, stripped
    /// of one pair of surrounding quotes, and stored under the active config and property name;
    /// _toSet is left untouched.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetExternalConfigValueAndThrowChange<T>(T _value, ref T _toSet, bool _relativePath = false, [CallerMemberName] string _property = null)
    {
      string config = project?.config;
      if (config is null)
      {
        if (_toSet is null && _value is not null || _toSet is not null && !_toSet.Equals(_value))
        {
          StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
          _toSet = _value;
          Throw_Change(_property);
        }
        return;
      }

      // Try and get saved data and add to it
      ExternalConfigValues ??= new Dictionary<string, Dictionary<string, string>>();
      if (!ExternalConfigValues.TryGetValue(config, out Dictionary<string, string> optionValues))
        optionValues = new Dictionary<string, string>();

      // Store value
      string toStore = JsonConvert.SerializeObject(_value);
      if (toStore.Length >= 2 && toStore.StartsWith("\"") && toStore.EndsWith("\""))
        toStore = toStore.Substring(1, toStore.Length - 2);

      // For a property not yet set on this config, the walk climbs the parent chain until the
      // config name equals configs.name. It stops at the first config holding the property. If
      // that config holds the same string and _relativePath is false, nothing is stored, so this
      // config keeps inheriting. For example, a parent holding "5" and a write of 5 adds no entry.
      if (!optionValues.ContainsKey(_property))
      {
        while (config != project?.configs?.name)
        {
          if (ExternalConfigValues.TryGetValue(config, out Dictionary<string, string> parentOptionValues) && parentOptionValues.TryGetValue(_property, out string existingValue))
          {
            if (existingValue == toStore && !_relativePath)
              return;
            break;
          }

          config = project?.GetConfigParent(config);
        }
      }

      if (string.IsNullOrWhiteSpace(toStore))
        toStore = JsonConvert.SerializeObject(_value).Trim('"');

      //if nothing stopped us, set
      StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
      optionValues[_property] = toStore;
      // Stored under project.config, the active config, because the parent walk above may have
      // moved the local config variable.
      ExternalConfigValues[project?.config] = optionValues;
      Throw_Change(_property);
    }

    /// <summary>
    /// The map is consulted only for active resources that have per-config data; otherwise _value
    /// comes straight back. The first loop finds the nearest config, from the active one upward,
    /// that has any entry, stopping at configs.name. If that entry lacks the property, the second
    /// loop keeps climbing through the ancestors.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected T GetExternalConfigValue<T>(T _value, [CallerMemberName] string _property = null)
    {
      // If there is per-config data, check it under the current config
      if (ExternalConfigValues != null && State == SolbeTec.ResourcesLTS22.ResourceState.Active)
      {
        // Need to work our way up the list to find a match
        string config = project?.config;
        Dictionary<string, string> optionValues;
        while (!ExternalConfigValues.TryGetValue(config, out optionValues))
        {
          if (config == project.configs.name)
            break;
          config = project.GetConfigParent(config);
        }
        if (optionValues is not null && optionValues.TryGetValue(_property, out string value))
        {
          // Resource-typed values are stored as a JSON object with name and path and resolved back
          // through the project. If name or path is missing, or the object is empty, default is
          // returned.
          if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
          {
            JToken jValue = JToken.Parse(value);
            if (!jValue.HasValues)
              return default;
            string jobjName = jValue.Value<string>("name");
            string jobjPath = jValue.Value<string>("path");
            if (!string.IsNullOrWhiteSpace(jobjName) && !string.IsNullOrWhiteSpace(jobjPath))
              return (T)(object)project.ResolveResourceLink(new ResourceLinkTarget { name = jobjName, path = jobjPath });
            else
              return default;
          }
          // Non-resource strings are wrapped in a one-property JSON object and converted by
          // JToken. For example, "5" becomes {"value" : "5"} and reads back as int 5.
          return JToken.Parse("{\"" + _property + "\" : \"" + value + "\"}").Value<T>(_property);
        }
        // otherwise walk up the config tree
        while (config != project.configs.name)
        {
          config = project.GetConfigParent(config);
          if (ExternalConfigValues.TryGetValue(config, out optionValues) && optionValues.TryGetValue(_property, out value))
          {
            if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
            {
              JToken jValue = JToken.Parse(value);
              if (!jValue.HasValues)
                return default;
              string jobjName = jValue.Value<string>("name");
              string jobjPath = jValue.Value<string>("path");
              if (!string.IsNullOrWhiteSpace(jobjName) && !string.IsNullOrWhiteSpace(jobjPath))
                return (T)(object)project.ResolveResourceLink(new ResourceLinkTarget { name = jobjName, path = jobjPath });
              else
                return default;
            }
            return JToken.Parse("{\"" + _property + "\" : \"" + value + "\"}").Value<T>(_property);
          }
        }
      }
      return _value;
    }

    /// <summary>
    /// True only when at least one config has stored entries.
    /// </summary>
    public bool HasExternalConfigValues => ExternalConfigValues is not null && ExternalConfigValues.Any();

    #endregion

    #region Per Config Overrides

    /// <summary>
    /// Removes every stored value for the deleted config and marks the option dirty. Returns true
    /// if either the base or this removal changed anything.
    /// </summary>
    internal override bool ConfigDeleted(string _configName)
    {
      bool dirty = base.ConfigDeleted(_configName);

      if (ExternalConfigValues != null && ExternalConfigValues.TryGetValue(_configName, out Dictionary<string, string> optionValues))
      {
        ExternalConfigValues.Remove(_configName);
        isDirty = true;
        dirty = true;
      }

      return dirty;
    }

    /// <summary>
    /// Moves the old config's entries under the new name, overwriting any entries already stored
    /// for _newName.
    /// </summary>
    internal override bool ConfigRenamed(string _oldName, string _newName)
    {
      bool dirty = base.ConfigRenamed(_oldName, _newName);

      if (ExternalConfigValues != null && ExternalConfigValues.TryGetValue(_oldName, out Dictionary<string, string> optionValues))
      {
        ExternalConfigValues.Remove(_oldName);
        ExternalConfigValues[_newName] = optionValues;
        isDirty = true;
        dirty = true;
      }

      return dirty;
    }
    #endregion
  }
}

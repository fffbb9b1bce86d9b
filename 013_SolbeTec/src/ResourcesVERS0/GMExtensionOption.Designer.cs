using SolbeTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SolbeTec.Core;
using SolbeTec.Resources;
using System.Runtime.Serialization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources.FastSerialisation;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SolbeTec.Resources
{
    [System.Runtime.Serialization.DataContract]
    // Its extension (extensionId) is being written as the option is: the link converter writes only a link to it.
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn, ItemReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Serialize)]
    public class GMExtensionOption : SolbeTec.Resources.ResourceBase
	{
		public GMExtensionOption()
		{
		}

		private string mValue;
		public string value
		{
			get
			{
				return (string)this.GetExternalConfigValue(this.mValue, "value") ?? defaultValue;
			}
			set
			{
				if (skipSave) { return; }
				this.SetExternalConfigValueAndThrowChange(value, ref this.mValue, false, "value");
			}
		}

		public string optName { get { return name; } 
		set
		{
			if (name == value) { return; }
			name = value;
			Throw_Change("optName");
		}
		}

		private System.Guid mGuid = System.Guid.NewGuid();
		[System.Runtime.Serialization.DataMember()]
		public System.Guid guid
		{
			get
			{
				return (System.Guid)this.GetValue(this.mGuid, "guid");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mGuid, "guid");
			}
		}

		private string mDisplayName = "";
		[System.Runtime.Serialization.DataMember()]
		public string displayName
		{
			get
			{
				return (string)this.GetValue(this.mDisplayName, "displayName");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mDisplayName, "displayName");
			}
		}

		private bool skipSave;
		private System.Collections.Generic.List<string> mListItems = new System.Collections.Generic.List<string>();
		[System.Runtime.Serialization.DataMember()]
		public System.Collections.Generic.List<string> listItems
		{
			get
			{
				return (System.Collections.Generic.List<string>)this.GetValue(this.mListItems, "listItems");
			}
			set
			{
				skipSave = true;
				this.SetValueAndAlwaysThrowChange(value, ref this.mListItems, "listItems");
				skipSave = false;
			}
		}

		private string mDescription = "";
		[System.Runtime.Serialization.DataMember()]
		public string description
		{
			get
			{
				return (string)this.GetValue(this.mDescription, "description");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mDescription, "description");
			}
		}

		private string mDefaultValue = "0";
		[System.Runtime.Serialization.DataMember()]
		public string defaultValue
		{
			get
			{
				return (string)this.GetValue(this.mDefaultValue, "defaultValue");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mDefaultValue, "defaultValue");
				Throw_Change("value");
			}
		}

		private GMExtension mExtension;
		[System.Runtime.Serialization.DataMember()]
		[Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
		[Newtonsoft.Json.JsonProperty(ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Serialize)]
		[GMSCLibrary23.GMSCSymbolicLink(typeof(SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink))]
		public SolbeTec.Resources.GMExtension extensionId
		{
			get
			{
				return (SolbeTec.Resources.GMExtension)this.GetValue(this.mExtension, "extensionId");
			}
			set
			{
				this.UpdateResourceReference(value, ref this.mExtension, "extensionId");
			}
		}

		private bool mExportToINI = false;
		[System.Runtime.Serialization.DataMember()]
		public bool exportToINI
		{
			get
			{
				return (bool)this.GetValue(this.mExportToINI, "exportToINI");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mExportToINI, "exportToINI");
			}
		}

		private bool mHidden = false;
		[System.Runtime.Serialization.DataMember()]
		public bool hidden
		{
			get
			{
				return (bool)this.GetValue(this.mHidden, "hidden");
			}
			set
			{
				this.SetValueAndThrowChange(value, ref this.mHidden, "hidden");
			}
		}

		private eExtensionOptionType mOptType = eExtensionOptionType.Number;
		[System.Runtime.Serialization.DataMember()]
		public eExtensionOptionType optType
		{
			get
			{
				return (eExtensionOptionType)this.GetValue(this.mOptType, "optType");
			}
			set
			{
				switch (value)
				{
					case eExtensionOptionType.Boolean:
						{
							var result = bool.TryParse(defaultValue, out bool x);
							defaultValue = result ? defaultValue : "False";
						}
						break;
					case eExtensionOptionType.Number:
						{
							var result = float.TryParse(defaultValue, out float x);
							defaultValue = result ? defaultValue : "0";
						}
						break;
				}
				this.SetValueAndThrowChange(value, ref this.mOptType, "optType");
			}
		}
		protected override bool Rename(string _newName)
		{
			if (!this.IsActive || (this.project?.isReadOnly ?? false)) return true;
			if (_newName == name) return false;
			foreach (var reference in references)
			{
				reference.SetDirty();
			}
			return true;
		}

		public override string GetPath(string _name = null)
		{
			return String.Empty;
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
		}

		#region ExternalConfigValues
		public Dictionary<string, Dictionary<string, string>> ExternalConfigValues;

		/// <summary>
		/// Sets an element's value for the current configuration and throws change.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void SetExternalConfigValueAndThrowChange<T>(T _value, ref T _toSet, bool _relativePath = false, [CallerMemberName] string _property = null)
		{
			var configOfCurrentInstance = this.project?.config;
			if (configOfCurrentInstance == null)
			{
				if (!((_toSet == null) && (_value == null)) && (_toSet == null || !_toSet.Equals(_value)))
				{
					StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
					_toSet = _value;
					Throw_Change(_property, null, true);
				}
				return;
			}

			if (ExternalConfigValues == null)
				ExternalConfigValues = new Dictionary<string, Dictionary<string, string>>();

			if (!ExternalConfigValues.TryGetValue(configOfCurrentInstance, out var valueDict))
				valueDict = new Dictionary<string, string>();

			var serializedValue = JsonConvert.SerializeObject(_value);
			if (serializedValue.Length >= 2 && serializedValue.StartsWith("\"") && serializedValue.EndsWith("\"")) // special case for strings
				serializedValue = serializedValue.Substring(1, serializedValue.Length - 2);

			if (!valueDict.ContainsKey(_property))
			{
				for (var configToCheck = configOfCurrentInstance; configToCheck != this.project?.configs?.name; configToCheck = this.project?.GetConfigParent(configToCheck))
				{
					//Check if under instance configuration is a value 
					if (ExternalConfigValues.TryGetValue(configToCheck, out var cfgDict) && cfgDict.TryGetValue(_property, out var cfgValue))
					{
						if (cfgValue == serializedValue && !_relativePath)
							return; //no need here to save external config value because Config alter value is the same
						break;
					}
				}
			}

			if (String.IsNullOrWhiteSpace(serializedValue))
			{
				serializedValue = JsonConvert.SerializeObject(_value).Trim('"');
			}
			StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
			valueDict[_property] = serializedValue;
			ExternalConfigValues[this.project?.config] = valueDict;
			Throw_Change(_property, null, true);
		}

		/// <summary>
		/// Returns the value of the current property for the current configuration.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected T GetExternalConfigValue<T>(T _value, [CallerMemberName] string _property = null)
		{
			if (ExternalConfigValues != null)
			{
				if (ResourceState.Active == this.State)
				{
					var configOfCurrentInstance = this.project?.config;
					Dictionary<string, string> valueDict;
					while (!ExternalConfigValues.TryGetValue(configOfCurrentInstance, out valueDict))
					{
						if (configOfCurrentInstance == this.project!.configs.name)
							break;
						configOfCurrentInstance = this.project.GetConfigParent(configOfCurrentInstance);
					}

					if (valueDict != null && valueDict.TryGetValue(_property, out var data))
					{
						if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
						{
							var resource = JToken.Parse(data);
							if (!resource.HasValues)
								return (T)(object)null;

							var name = resource.Value<string>("name");
							var path = resource.Value<string>("path");

							if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(path))
							{
								return (T)(object)null;
							}

							ResourceLinkTarget target = new ResourceLinkTarget
							{
								name = name,
								path = path
							};
							return (T)(object)project.ResolveResourceLink(target);
						}

						var r = JToken.Parse("{\"" + _property + "\" : \"" + data + "\"}");
						return r.Value<T>(_property);
					}

					while (configOfCurrentInstance != project.configs.name)
					{
						configOfCurrentInstance = project.GetConfigParent(configOfCurrentInstance);
						if (ExternalConfigValues.TryGetValue(configOfCurrentInstance, out valueDict) && valueDict.TryGetValue(_property, out data))
						{
							if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
							{
								var resource = JToken.Parse(data);
								if (!resource.HasValues)
									return (T)(object)null;

								var name = resource.Value<string>("name");
								var path = resource.Value<string>("path");

								if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(path))
								{
									return (T)(object)null;
								}

								ResourceLinkTarget target = new ResourceLinkTarget
								{
									name = name,
									path = path
								};
								return (T)(object)project.ResolveResourceLink(target);
							}

							var r = JToken.Parse("{\"" + _property + "\" : \"" + data + "\"}");
							return r.Value<T>(_property);
						}
					}
				}
			}
			return _value;
		}

		/// <summary>
		/// Wether this property has<br/>
		/// values that differ from default values
		/// </summary>
		public bool HasExternalConfigValues
			=> ExternalConfigValues != null && ExternalConfigValues.Any();
		#endregion

		#region ExternalConfigValues Events

		internal override bool ConfigDeleted(string _configName)
		{
			bool hasChanges = true;

			var thisUpdated = base.ConfigDeleted(_configName);

			if (ExternalConfigValues != null && ExternalConfigValues.TryGetValue(_configName, out _))
			{
				ExternalConfigValues.Remove(_configName);
				isDirty = true;
				thisUpdated |= hasChanges;
			}
			return thisUpdated;
		}

		internal override bool ConfigRenamed(string _oldName, string _newName)
		{
			bool hasChanges = true;

			var thisUpdated = base.ConfigRenamed(_oldName, _newName);

			if (ExternalConfigValues != null && ExternalConfigValues.TryGetValue(_oldName, out var name))
			{
				ExternalConfigValues.Remove(_oldName);
				ExternalConfigValues[_newName] = name;
				isDirty = true;
				thisUpdated |= hasChanges;
			}
			return thisUpdated;
		}
		#endregion

	}
}

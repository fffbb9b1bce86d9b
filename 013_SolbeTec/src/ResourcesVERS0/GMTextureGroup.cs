/*
 * Models a texture group: its packing and compression options, an optional parent group, and an
 * upgrade step for older saved data. Each option is read and written through the config value
 * helpers, and the parent through the config reference helper. The constructor stamps version 1.3.
 * Upgrade returns re-serialized JSON at that version.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using GMSCLibrary23;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources;

[DataContract]
public class GMTextureGroup : GMBaseGroup {
	public static string DefaultGroupName = "Default";
	
	/// <summary>
	/// Defaults: scaled, bz2 compression, the default load type, autocrop on, a border of 2 and no
	/// mip override.
	/// </summary>
	bool mIsScaled				= true;
	string mCompressFormat		= "bz2";
	string mCustomOptions		= "";
	string mLoadType			= "default";
	string mDirectory			= "";
	bool mAutocrop				= true;
	int mBorder					= 2;
	int mMipsToGenerate;
	GMTextureGroup? mGroupParent;

	[DataMember]
	public bool isScaled {
		get => this.GetConfigValue(this.mIsScaled);
		set => this.SetConfigValueAndThrowChange(value, ref this.mIsScaled, false);
	}

	[DataMember]
	public string compressFormat {
		get => this.GetConfigValue(this.mCompressFormat);
		set => this.SetConfigValueAndThrowChange(value, ref this.mCompressFormat, false);
	}

	[DataMember]
	public string customOptions {
		get => this.GetConfigValue(this.mCustomOptions);
		set => this.SetConfigValueAndThrowChange(value, ref this.mCustomOptions, false);
	}

	[DataMember]
	public string loadType {
		get => this.GetConfigValue(this.mLoadType);
		set => this.SetConfigValueAndThrowChange(value, ref this.mLoadType, false);
	}

	[DataMember]
	public string directory {
		get => this.GetConfigValue(this.mDirectory);
		set => this.SetConfigValueAndThrowChange(value, ref this.mDirectory, false);
	}

	[DataMember]
	public bool autocrop {
		get => this.GetConfigValue(this.mAutocrop);
		set => this.SetConfigValueAndThrowChange(value, ref this.mAutocrop, false);
	}

	[DataMember]
	public int border {
		get => this.GetConfigValue(this.mBorder);
		set => this.SetConfigValueAndThrowChange(value, ref this.mBorder, false);
	}

	/// <summary>
	/// Overrides the amount of mips to generate in any textures in this texture group.
	/// NOTE: Please leave at 0 to use Texture Details per-image settings.
	/// </summary>
	[DataMember][InspectableLowerBound(LowerBound = 0f)]
	public int mipsToGenerate {
		get => this.GetConfigValue(this.mMipsToGenerate);
		set => this.SetConfigValueAndThrowChange(value, ref this.mMipsToGenerate, false);
	}

	[DataMember][JsonConverter(typeof(ResourceLinkConverter))]
	[GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
	public GMTextureGroup? groupParent {
		get => this.GetConfigValue(this.mGroupParent);
		set => this.UpdateConfigResourceReference(value, ref this.mGroupParent);
	}

    public GMTextureGroup()
		=> this.version = new SerialiseVersion(1, 3);

    /// <summary>
    /// Paths are name-only. GetPath returns the name without folder or extension, and GetDirectory
    /// ignores its argument and always returns texturegroups.
    /// </summary>
    public override string GetPath( string? _name = null ) => _name ?? this.name;
    public override string GetDirectory( string? _name = null ) => "texturegroups";

    public override string Upgrade( string _object ){

		var json = JObject.Parse(_object);

		// Data saved before 1.3 gets the listed platforms added to its targets bit mask. Existing
		// bits are kept because the flags are OR-ed in, so a stored 0 becomes exactly the union of
		// those eight flags.
		if (this.loadedVersion < "1.3"){
			var targetsStr = json["targets"]!.Value<Int64>();
			var targets = (eTargetPlatforms)targetsStr;
			targets |= eTargetPlatforms.Windows | eTargetPlatforms.Windows8 | eTargetPlatforms.Windows10 | eTargetPlatforms.Mac | eTargetPlatforms.Ubuntu | eTargetPlatforms.iOS | eTargetPlatforms.Android | eTargetPlatforms.CurrentTarget;
			// The mask is written back as a decimal string, not as a JSON number.
			json["targets"] = ((Int64)targets).ToString();
		}
		// The version is raised for every loaded object, whether or not the targets step ran.
		// resourceVersion is then copied into the JSON before it is serialized with the default
		// settings.
		this.version = new SerialiseVersion(1, 3);
		
		json["resourceVersion"] = this.resourceVersion;
		return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
	}
}

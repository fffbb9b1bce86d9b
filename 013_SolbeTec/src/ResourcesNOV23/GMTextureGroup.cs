/*
 * Texture group settings: packing and loading options stored through the config value helpers,
 * plus an optional parent group held as a resource reference. The directory is always
 * "texturegroups", and the path is the group name. Upgrade takes a loaded object's raw JSON text
 * and returns it re-serialised at version 1.3. For data older than 1.3, it first adds a fixed set
 * of platform flags to the targets mask.
 */
using SolbeTec.ResourcesNOV23.FastSerialisation;
using Hjg.Pngcs;
using GMCommon;
using GMProject;
using SolbeTec.Inspector23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
#nullable enable

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMTextureGroup : GMBaseGroup
{
    public static string DefaultGroupName = "Default";

    /// <summary>
    /// Defaults for a new group: scaled, autocrop on, border 2, no mips to generate, "bz2"
    /// compression, "default" load type and an empty directory.
    /// </summary>
    private bool mIsScaled = true;
    private string mCompressFormat = "bz2";
    private string mLoadType = "default";
    private string mDirectory = "";
    private bool mAutocrop = true;
    private int mBorder = 2;
    private int mMipsToGenerate = 0;
    private GMTextureGroup? mGroupParent;

    [DataMember]
    public bool isScaled { get => this.GetConfigValue(mIsScaled); set => this.SetConfigValueAndThrowChange(value, ref mIsScaled, false); }

    [DataMember]
    public string compressFormat { get => this.GetConfigValue(mCompressFormat); set => this.SetConfigValueAndThrowChange(value, ref mCompressFormat, false); }

    [DataMember]
    public string loadType { get => this.GetConfigValue(mLoadType); set => this.SetConfigValueAndThrowChange(value, ref mLoadType, false); }

    [DataMember]
    public string directory { get => this.GetConfigValue(mDirectory); set => this.SetConfigValueAndThrowChange(value, ref mDirectory, false); }

    [DataMember]
    public bool autocrop { get => this.GetConfigValue(mAutocrop); set => this.SetConfigValueAndThrowChange(value, ref mAutocrop, false); }

    [DataMember]
    public int border { get => this.GetConfigValue(mBorder); set => this.SetConfigValueAndThrowChange(value, ref mBorder, false); }

    [DataMember]
    [InspectableLowerBound(LowerBound = 0f)]
    public int mipsToGenerate { get => this.GetConfigValue(mMipsToGenerate); set => this.SetConfigValueAndThrowChange(value, ref mMipsToGenerate, false); }

    [DataMember]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCLibrary23.GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
    public GMTextureGroup? groupParent { get => this.GetConfigValue(mGroupParent); set => this.UpdateConfigResourceReference(value, ref mGroupParent); }

    /// <summary>
    /// The path is just the group name and the directory is fixed, so _name only affects GetPath.
    /// </summary>
    public override string GetPath(string? _name = null) => _name ?? name;
    public override string GetDirectory(string? _name = null) => "texturegroups";

    /// <summary>
    /// A new instance starts at version 1.3, the same version Upgrade stamps on loaded data.
    /// </summary>
    public GMTextureGroup() :
      base() => version = new SerialiseVersion(1, 3);

    public override string Upgrade(string _object)
    {
        JObject topLevel = JObject.Parse(_object);
        if (loadedVersion < "1.3")
        {
            // Create default target mask in case of older project set up
            eTargetPlatforms mask = (eTargetPlatforms)(topLevel["targets"].Value<long>());
            // targets is read as a long flag mask and the listed platforms are OR-ed into it, so
            // flags that were already set stay set. The result is written back as a decimal string
            // rather than a JSON number.
            mask |= eTargetPlatforms.Windows |
                    eTargetPlatforms.MacOSX |
                    eTargetPlatforms.Ubuntu |
                    eTargetPlatforms.Switch |
                    eTargetPlatforms.Android |
                    eTargetPlatforms.UWP |
                    eTargetPlatforms.iOS;
            topLevel["targets"] = ((long)mask).ToString();
        }

        // These steps run for every loaded version, so even current data is re-stamped and
        // re-serialised with the default settings.
        version = new SerialiseVersion(1, 3);
        topLevel["resourceVersion"] = resourceVersion;

        _object = Newtonsoft.Json.JsonConvert.SerializeObject(topLevel, JSONSerialiseInfo.DefaultSettings);
        return _object;
    }
}

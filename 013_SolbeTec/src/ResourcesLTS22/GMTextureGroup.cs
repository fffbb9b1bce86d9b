/*
 * Describes a texture group: settings for scaling, compression format, load type, output
 * directory, autocrop, border, mip generation and an optional parent group, all stored through the
 * config value helpers. Every group shares the single "texturegroups" folder, and its path is just
 * its name. On load, Upgrade rewrites older JSON to version 1.3 before it is deserialised; for
 * older data it adds two target platforms to the stored target mask.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMTextureGroup : GMBaseGroup
    {
        /// <summary>
        /// Defaults: scaled, "bz2" compression, "default" load type, an empty directory, autocrop
        /// on, a border of 2 and no generated mips.
        /// </summary>
        private bool mIsScaled = true;
        private string mCompressFormat = "bz2";
        private string mLoadType = "default";
        private string mDirectory = "";
        private bool mAutocrop = true;
        private int mBorder = 2;
        private int mMipsToGenerate = 0;
        private GMTextureGroup mGroupParent;

        [DataMember]
        public bool isScaled
        {
            get { return GetConfigValue<bool>(mIsScaled); }
            set { SetConfigValueAndThrowChange<bool>(value, ref mIsScaled); }
        }

        [DataMember]
        public string compressFormat
        {
            get { return GetConfigValue<string>(mCompressFormat); }
            set { SetConfigValueAndThrowChange<string>(value, ref mCompressFormat); }
        }

        [DataMember]
        public string loadType
        {
            get { return GetConfigValue<string>(mLoadType); }
            set { SetConfigValueAndThrowChange<string>(value, ref mLoadType); }
        }

        [DataMember]
        public string directory
        {
            get { return GetConfigValue<string>(mDirectory); }
            set { SetConfigValueAndThrowChange<string>(value, ref mDirectory); }
        }

        [DataMember]
        public bool autocrop
        {
            get { return GetConfigValue<bool>(mAutocrop); }
            set { SetConfigValueAndThrowChange<bool>(value, ref mAutocrop); }
        }

        [DataMember]
        public int border
        {
            get { return GetConfigValue<int>(mBorder); }
            set { SetConfigValueAndThrowChange<int>(value, ref mBorder); }
        }

        /// <summary>
        /// The inspector's lower bound of 0 applies only to editing; the setter does not enforce
        /// it.
        /// </summary>
        [DataMember][InspectableLowerBound(LowerBound = 0)]
        public int mipsToGenerate
        {
            get { return GetConfigValue<int>(mMipsToGenerate); }
            set { SetConfigValueAndThrowChange<int>(value, ref mMipsToGenerate); }
        }

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMTextureGroup groupParent
        {
            get { return GetConfigValue<GMTextureGroup>(mGroupParent); }
            set { UpdateConfigResourceReference<GMTextureGroup>(value, ref mGroupParent); }
        }

        public GMTextureGroup()
        {
            // New groups are parented to ProjectInfo.Loading and stamped as version 1.3, the
            // version Upgrade writes out.
            parent = ProjectInfo.Loading;
            version = new SerialiseVersion(1, 3);
        }

        /// <summary>
        /// Name of the built-in default texture group.
        /// </summary>
        public static string DefaultGroupName = "Default";

        public override string GetPath(string _name = null)
        {
            // The path is the bare name, with no folder or extension.
            return (_name ?? name);
        }

        public override string GetDirectory(string _name = null)
        {
           // The name argument is ignored, so every texture group maps to the same folder.
           return "texturegroups";
        }

        public override string Upgrade(string _object)
        {
            JObject o = JObject.Parse(_object);

            // Only data older than 1.3 gets the target mask rewritten; newer data passes through
            // with just the version fields restamped.
            if (loadedVersion < "1.3")
            {
                //Add new target
                eTargetPlatforms targets = (eTargetPlatforms)((long)o["targets"]);
                targets |= eTargetPlatforms.Html5;
                targets |= eTargetPlatforms.Tizen;
                o["targets"] = ((long)targets).ToString();
            }

            // The version is set and copied into the JSON's "resourceVersion" for every input,
            // then the object is reserialised with the default settings.
            version = new SerialiseVersion(1, 3);
            o["resourceVersion"] = resourceVersion;
            return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
    }
}

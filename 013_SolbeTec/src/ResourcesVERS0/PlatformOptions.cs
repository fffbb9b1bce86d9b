using System.Runtime.Serialization;

// The platform option resources the provider registers and no version of the model declares
// (written from their callers): each is an options resource of its platform, stored as
// options/NAME/options_NAME.yy, with the settings its file holds.
namespace SolbeTec.Resources
{
    [DataContract] public class GMMainOptions : GMOptionsBase
    {
        private int mOption_game_speed = 60;
        /// <summary>Game frames per second (the 2.2 conversion copies it and times sprite sequences by it).</summary>
        [DataMember] public int option_game_speed { get { return GetConfigValue(mOption_game_speed); } set { SetConfigValueAndThrowChange(value, ref mOption_game_speed); } }
        private string mOption_template_image = "${base_options_dir}/main/template_image.png";
        private string mOption_template_icon = "${base_options_dir}/main/template_icon.png";
        private string mOption_template_description = null;
        /// <summary>The template's picture, icon and description, shown for the project once it is exported as a template.</summary>
        [DataMember] public string option_template_image { get { return GetConfigValue(mOption_template_image); } set { SetConfigOptionPath(value, ref mOption_template_image); } }
        [DataMember] public string option_template_icon { get { return GetConfigValue(mOption_template_icon); } set { SetConfigOptionPath(value, ref mOption_template_icon); } }
        [DataMember] public string option_template_description { get { return GetConfigValue(mOption_template_description); } set { SetConfigValueAndThrowChange(value, ref mOption_template_description); } }
        private string mOption_gameguid = "";
        /// <summary>The game's own id (a project made from a template gets a new one).</summary>
        [DataMember] public string option_gameguid { get { return GetConfigValue(mOption_gameguid); } set { SetConfigValueAndThrowChange(value, ref mOption_gameguid); } }
    }
    [DataContract] public class GMWindowsOptions : GMOptionsBase { }
    [DataContract] public class GMMacOptions : GMOptionsBase { }
    [DataContract] public class GMLinuxOptions : GMOptionsBase { }
    [DataContract] public class GMAndroidOptions : GMOptionsBase { }
    [DataContract] public class GMtvOSOptions : GMOptionsBase { }
    [DataContract] public class GMPS4Options : GMOptionsBase { }
    [DataContract] public class GMWasmOptions : GMOptionsBase { }
}

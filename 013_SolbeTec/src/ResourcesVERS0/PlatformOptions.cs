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
    }
    [DataContract] public class GMWindowsOptions : GMOptionsBase { }
    [DataContract] public class GMMacOptions : GMOptionsBase { }
    [DataContract] public class GMLinuxOptions : GMOptionsBase { }
    [DataContract] public class GMAndroidOptions : GMOptionsBase { }
    [DataContract] public class GMtvOSOptions : GMOptionsBase { }
    [DataContract] public class GMPS4Options : GMOptionsBase { }
    [DataContract] public class GMWasmOptions : GMOptionsBase { }
    /// <summary>The Reddit target's options (the options adapter's settings).</summary>
    [DataContract] public class GMRedditOptions : GMOptionsBase
    {
        private bool mOption_reddit_display_cursor = true;
        [DataMember] public bool option_reddit_display_cursor { get { return GetConfigValue(mOption_reddit_display_cursor); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_display_cursor); } }
        private bool mOption_reddit_interpolate_pixels = true;
        [DataMember] public bool option_reddit_interpolate_pixels { get { return GetConfigValue(mOption_reddit_interpolate_pixels); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_interpolate_pixels); } }
        private bool mOption_reddit_transparent_background = false;
        [DataMember] public bool option_reddit_transparent_background { get { return GetConfigValue(mOption_reddit_transparent_background); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_transparent_background); } }
        private int mOption_reddit_scale = 0;
        [DataMember] public int option_reddit_scale { get { return GetConfigValue(mOption_reddit_scale); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_scale); } }
        private string mOption_reddit_texture_page = "2048x2048";
        [DataMember] public string option_reddit_texture_page { get { return GetConfigValue(mOption_reddit_texture_page); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_texture_page); } }
        private string mOption_reddit_game_name = "${project_name}";
        [DataMember] public string option_reddit_game_name { get { return GetConfigValue(mOption_reddit_game_name); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_game_name); } }
        private string mOption_reddit_devvit_project_id = "";
        [DataMember] public string option_reddit_devvit_project_id { get { return GetConfigValue(mOption_reddit_devvit_project_id); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_devvit_project_id); } }
        private string mOption_reddit_devvit_project_path = "";
        [DataMember] public string option_reddit_devvit_project_path { get { return GetConfigValue(mOption_reddit_devvit_project_path); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_devvit_project_path); } }
    }
}

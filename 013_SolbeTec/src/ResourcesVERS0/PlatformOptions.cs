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

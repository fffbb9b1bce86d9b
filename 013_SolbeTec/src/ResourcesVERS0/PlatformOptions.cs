using System.Runtime.Serialization;

// The platform option resources the provider registers and no version of the model declares
// (written from their callers): each is an options resource of its platform, stored as
// options/NAME/options_NAME.yy, with the settings its file holds.
namespace SolbeTec.Resources
{
    [DataContract] public class GMMainOptions : GMOptionsBase { }
    [DataContract] public class GMWindowsOptions : GMOptionsBase { }
    [DataContract] public class GMMacOptions : GMOptionsBase { }
    [DataContract] public class GMLinuxOptions : GMOptionsBase { }
    [DataContract] public class GMAndroidOptions : GMOptionsBase { }
    [DataContract] public class GMtvOSOptions : GMOptionsBase { }
    [DataContract] public class GMPS4Options : GMOptionsBase { }
    [DataContract] public class GMWasmOptions : GMOptionsBase { }
}

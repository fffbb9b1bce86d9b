using System.Runtime.Serialization;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// The Android platform settings (no file declares the class; written from its callers): the SDK, NDK and JDK
    /// folders and the keystore the build signs with.
    /// </summary>
    [DataContract]
    internal class AndroidPreferences
    {
        [DataMember]
        [Prefs("machine.Platform Settings.Android.Paths.sdk_location", "Android SDK Location", "Preferences_android_sdk_location", ePrefType.text_path, "selectFolder")]
        public string sdk_location { get; set; } = "";

        [DataMember]
        [Prefs("machine.Platform Settings.Android.Paths.ndk_location", "Android NDK Location", "Preferences_android_ndk_location", ePrefType.text_path, "selectFolder")]
        public string ndk_location { get; set; } = "";

        [DataMember]
        [Prefs("machine.Platform Settings.Android.Paths.jdk_location", "Java JDK Location", "Preferences_android_jdk_location", ePrefType.text_path, "selectFolder")]
        public string jdk_location { get; set; } = "";

        [DataMember]
        [Prefs("machine.Platform Settings.Android.Keystore", "Keystore", "Preferences_android_keystore", ePrefType.android_keystore)]
        public AndroidKeystore keystore { get; set; } = new AndroidKeystore();
    }

    /// <summary>
    /// The keystore a package is signed with; the passwords are kept encrypted (EncryptionUtil), also under the keystore's
    /// key as keystore_password and keystore_alias_password (where the keystore gadget reads them).
    /// </summary>
    [DataContract]
    public class AndroidKeystore
    {
        [DataMember] public string filename { get; set; } = "";
        [DataMember, Prefs("keystore_password")] public string password { get; set; } = "";
        [DataMember] public string alias { get; set; } = "";
        [DataMember, Prefs("keystore_alias_password")] public string alias_password { get; set; } = "";
        [DataMember] public string common_name { get; set; } = "";
        [DataMember] public string organisation_unit { get; set; } = "";
        [DataMember] public string organisation { get; set; } = "";
        [DataMember] public string location { get; set; } = "";
        [DataMember] public string country { get; set; } = "";
    }
}

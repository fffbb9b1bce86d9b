/*
 * Wraps the Proguard options in one property carrying a Prefs attribute of type android_proguard;
 * a new proxy starts with a fresh options object whose Proxy flag is false.
 */
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.GUI.Gadgets.Settings
{
    public class AndroidProguardOptionsProxy
    {
        [Prefs("game.Android.Packaging.Proguard", int.MaxValue, "Proguard Options", "Proguard", ePrefType.android_proguard)]
        public AndroidProguardOptions Proguard { get; set; }

        public AndroidProguardOptionsProxy()
        {
            Proguard = new AndroidProguardOptions();
        }
    }

    public class AndroidProguardOptions
    {
        [Prefs("Proxy", int.MaxValue, "Proxy", null, ePrefType.children)]
        public bool Proxy { get; set; }
        public AndroidProguardOptions()
        {
            Proxy = false;
        }
    }
}

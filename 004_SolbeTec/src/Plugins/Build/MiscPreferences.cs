/*
 * Holds a single preference, a button-type entry under the general main options for generating
 * project images, which starts as false.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
    [DataContract]
    class MiscPreferences
    {
        [Prefs("game.Main Options.General.Generate Images", -1, "Generate Project Images", "Views_Menu_ImageGenerator", ePrefType.button)]
        public bool generate_images { get; set; }
        public MiscPreferences()
        {
            generate_images = false;
        }
    }
}

namespace SolbeTec.Resources
{
    // The options adapters of the platforms the resource adapter provider names that no file declares (written from
    // the provider, which only makes them): each adapts its platform's options resource and lists none of its options
    // (GMOptionsAdapter.GetGameOptions finds no Prefs property on it; Linux's lists its icon), so the settings and
    // generated images leave those platforms' options as they are.
    public class GMAndroidOptionsAdapter : GMOptionsAdapter
    {
        public GMAndroidOptionsAdapter(ResourceBase _res) : base(_res) { }
    }
    public class GMAmazonFireOptionsAdapter : GMOptionsAdapter
    {
        public GMAmazonFireOptionsAdapter(ResourceBase _res) : base(_res) { }
    }
    public class GMHtml5OptionsAdapter : GMOptionsAdapter
    {
        public GMHtml5OptionsAdapter(ResourceBase _res) : base(_res) { }
    }
    public class GMiOSOptionsAdapter : GMOptionsAdapter
    {
        public GMiOSOptionsAdapter(ResourceBase _res) : base(_res) { }
    }
    /// <summary>
    /// Linux's lists the icon its configuration check names (game.Linux.Images.game_icon, as the 2.2 format's controller
    /// describes it).
    /// </summary>
    public class GMLinuxOptionsAdapter : GMOptionsAdapter
    {
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Images.game_icon", 2147483647, "Icon", "ggs_icon",
            SolbeTec.Core.Utils.Preferences.ePrefType.image_path, new object[] { 64, 64, "icons\\64.png", "png", false, "icon" })]
        public string option_linux_icon
        {
            get { return (Resource as GMLinuxOptions).option_linux_icon; }
            set { (Resource as GMLinuxOptions).option_linux_icon = value; }
        }

        public GMLinuxOptionsAdapter(ResourceBase _res) : base(_res) { }
    }
    public class GMMacOptionsAdapter : GMOptionsAdapter
    {
        public GMMacOptionsAdapter(ResourceBase _res) : base(_res) { }
    }
    public class GMPS4OptionsAdapter : GMOptionsAdapter
    {
        public GMPS4OptionsAdapter(ResourceBase _res) : base(_res) { }
    }
    public class GMtvOSOptionsAdapter : GMOptionsAdapter
    {
        public GMtvOSOptionsAdapter(ResourceBase _res) : base(_res) { }
    }
    public class GMXboxSeriesXSOptionsAdapter : GMOptionsAdapter
    {
        public GMXboxSeriesXSOptionsAdapter(ResourceBase _res) : base(_res) { }
    }
    public class GMWasmOptionsAdapter : GMOptionsAdapter
    {
        public GMWasmOptionsAdapter(ResourceBase _res) : base(_res) { }
    }

}

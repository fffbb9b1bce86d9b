// Stands in for the GUI toolkit's cached resource image (SolbeTec.GUI.Gadgets.CachedResourceImage): shows the icon
// whose path IconPathGetter gives for its data source object (kept; headless, nothing is drawn).
using SolbeTec.Graphics;

namespace SolbeTec.GUI.Gadgets
{
    public class CachedResourceImage : Image
    {
        public new Scene.eImageStretchAndAlignment ImageFlags { get; set; }
        public global::Core.CoreOS.Graphics.RendererTextureFlags Filter { get; set; }
        public Func<object, string> IconPathGetter { get; set; }
        public object DataSourceObj { get; set; }

        /// <summary>The icon shown now.</summary>
        public string IconPath => IconPathGetter?.Invoke(DataSourceObj);
    }
}

using Graphics.Text;

namespace SolbeTec
{
    public partial class IDE
    {
        /// <summary>The IDE's interface font: its family and the size asked for (the GUI toolkit's default face).</summary>
        public static class Font
        {
            public static string FamilyName => HbFontManager.DefaultFace.FaceInfo.FamilyName;
            public static float RequestedSize => 12f;
        }
    }
}

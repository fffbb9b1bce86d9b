// Stands in for the GUI toolkit's gadget style (SolbeTec.GUI.GUIStyle): kept, never drawn.
namespace SolbeTec.GUI
{
    public class GUIStyle
    {
        public string ImageStyle { get; set; }

        /// <summary>The file of a skin image given relative to the GUI's folder (headless: the path as given).</summary>
        public static string ResolveGUIPath(string _path) => _path;
    }
}

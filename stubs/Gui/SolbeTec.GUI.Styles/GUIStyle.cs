// Stands in for the GUI toolkit's gadget style (SolbeTec.GUI.Styles.GUIStyle): kept, never drawn.
namespace SolbeTec.GUI.Styles
{
    public class GUIStyle
    {
        public string ImageStyle { get; set; }
    }
}

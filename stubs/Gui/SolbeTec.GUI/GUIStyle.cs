// Stands in for the GUI toolkit's gadget style (SolbeTec.GUI.GUIStyle): kept, never drawn.
namespace SolbeTec.GUI
{
    public class GUIStyle
    {
        public string ImageStyle { get; set; }
    }
}

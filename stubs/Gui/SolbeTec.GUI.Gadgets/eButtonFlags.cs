// Stands in for the GUI toolkit's button kinds (SolbeTec.GUI.Gadgets.eButtonFlags).
namespace SolbeTec.GUI.Gadgets
{
    [Flags]
    public enum eButtonFlags
    {
        None = 0,
        /// <summary>The button stays pressed like a radio button.</summary>
        RADIO_CHECK = 1,
    }
}

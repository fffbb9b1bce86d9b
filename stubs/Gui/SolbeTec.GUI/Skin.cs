// Stands in for the GUI toolkit's skin (SolbeTec.GUI.Skin): the look the gadgets are drawn with; OnSkinReload is raised
// when the user's skin is loaded again (headless: never).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public static class Skin
    {
        public static WeakEvent<EmptyCallback> OnSkinReload { get; } = new WeakEvent<EmptyCallback>();
    }
}

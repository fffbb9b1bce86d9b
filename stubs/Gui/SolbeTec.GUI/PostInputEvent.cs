// Stands in for the GUI toolkit's handler of the frame's post-input event (WindowManager.OnPostInput).
namespace SolbeTec.GUI
{
    public delegate void PostInputEvent();
}

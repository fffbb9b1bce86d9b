// Stands in for the GUI toolkit's deferred action (SolbeTec.GUI.PostLayoutEvent): work handed to the GUI's
// thread (WindowManager.DoNowIfOnMainThreadOrDefer).
namespace SolbeTec.GUI
{
    public delegate void PostLayoutEvent();
}

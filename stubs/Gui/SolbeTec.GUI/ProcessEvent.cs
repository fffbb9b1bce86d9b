// Stands in for the GUI toolkit's frame event signature (SolbeTec.GUI.ProcessEvent): a frame's handler gets the
// time since the frame before.
namespace SolbeTec.GUI
{
    public delegate void ProcessEvent(TimeSpan _delta);
}

// Stands in for the GUI toolkit's handlers of the frame's processing events (WindowManager.OnPreProcess,
// OnProcess): the time since the last frame.
namespace SolbeTec.GUI
{
    public delegate void PreProcessEvent(TimeSpan _delta);

    public delegate void ProcessEvent(TimeSpan _delta);
}

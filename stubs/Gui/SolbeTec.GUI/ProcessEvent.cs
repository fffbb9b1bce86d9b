// Stands in for the GUI toolkit's frame step (SolbeTec.GUI.ProcessEvent): what WindowManager.OnPreProcess and
// OnProcess hand their listeners each frame, the time since the last frame.
namespace SolbeTec.GUI
{
    public delegate void ProcessEvent(TimeSpan _deltaTime);
}

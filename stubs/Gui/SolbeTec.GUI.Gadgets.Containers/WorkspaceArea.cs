// Stands in for the GUI toolkit's docked workspace area (SolbeTec.GUI.Gadgets.Containers.WorkspaceArea):
// shows or closes the windows docked in it (the open windows of the window manager, headless).
namespace SolbeTec.GUI.Gadgets.Containers
{
    public class WorkspaceArea : GUIBase
    {
        public void ShowAllWindows()
        {
            foreach (var window in WindowManager.Instance.Windows)
                window.Visible = true;
        }

        public void CloseAllWindows()
        {
            foreach (var window in WindowManager.Instance.Windows.OfType<Window>().Where(w => w is not DesktopTab))
                window.Close();
        }
    }
}

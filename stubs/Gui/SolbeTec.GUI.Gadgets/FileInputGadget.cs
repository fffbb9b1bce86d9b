// Stands in for the GUI toolkit's file input (SolbeTec.GUI.Gadgets.FileInputGadget): a path typed or browsed for.
namespace SolbeTec.GUI.Gadgets
{
    public class FileInputGadget : TextBox
    {
        /// <summary>Opens the file dialog for the path (headless: the user answers it with :answer).</summary>
        public void Browse()
        {
            var dialog = new global::Core.CoreOS.FileAPI.FileDialog(false);
            dialog.ShowDialog((_path, _filter) => Type(_path as string), null);
        }
    }
}

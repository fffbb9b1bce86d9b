using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.ExternalEditors
{
    public partial class ExternalEditorModule
    {
        /// <summary>The editor could not be run: the user is told (after the layout, as the launch runs off the main thread).</summary>
        private void ShowError(string _editor)
        {
            SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() => MessageDialog.ShowWarning("Dialog_Error", "ExternalEditor_RunError", _editor));
        }
    }
}

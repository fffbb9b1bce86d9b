using System;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings
{
    /// <summary>
    /// The Spine runtime licence the game options ask a project with Spine sprites to accept (no file declares the
    /// class; written from its callers): the dialog asks; accepting sets the main options' licence flag, saves the
    /// project and goes on with what was asked for.
    /// </summary>
    public static class SpineLicenceGadget
    {
        public static void ShowSpineLicenseDialog(Action _onAccepted)
        {
            ConfirmDialog.ShowDialog("YesNoDialog", (_result) =>
            {
                if (_result != ConfirmDialog.eResult.Yes)
                    return;
                GMMainOptions options = ProjectInfo.Current?.GetMainOptions();
                if (options == null)
                    return;
                options.option_spine_licence = true;
                IDE.SaveProjectIncremental((_success, _exception) =>
                {
                    if (_success)
                        _onAccepted?.Invoke();
                });
            }, "SpineLicence_Message", "SpineLicence_Title");
        }
    }
}

using System;
using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec
{
    /// <summary>
    /// Asks which language new code is written in (GML code, or visual actions in a visual-script project), then runs the
    /// action. A project that is not a visual-script one writes GML code without asking.
    /// </summary>
    public static class ScriptLangSelect
    {
        public static void ShowDialog(Action _onChosen, object _context, GUIBase _focusGadget, bool _modal)
        {
            if (ProjectManager.Current?.isDnDProject != true)
            {
                _onChosen?.Invoke();
                return;
            }
            ConfirmDialog.ShowDialog("OKCancelDialog", result => { if (result == ConfirmDialog.eResult.OK) _onChosen?.Invoke(); }, "ScriptLangSelect_Message", "ScriptLangSelect_Title");
        }
    }
}

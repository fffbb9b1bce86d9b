// Stands in for the GUI toolkit's confirmation dialog (SolbeTec.ConfirmDialog; the class's own file is
// 013_SolbeTec/src/MessageDialog.cs): a window with the buttons its layout names (YesNoDialog,
// YesNoCancelDialog, OKCancelDialog...), or the gadgets of the layout of that name a plugin ships (its buttons
// named yes, no, ok, cancel); clicking one closes it and hands the result to the caller.
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

namespace SolbeTec
{
    public partial class ConfirmDialog : DialogBase
    {
        public enum eResult
        {
            Yes,
            No,
            Cancel,
            User1,
            User2,
            OK = Yes,
        }

        public delegate void ConfirmDialogResult(eResult _result);

        /// <summary>What a "don't ask again" preference of a confirmation holds: not set (ask), or the answer given without asking.</summary>
        public enum eStandardAcceptancePreference
        {
            NotSet,
            Yes,
            No,
            Cancel,
        }

        /// <summary>What a "don't ask again" preference of a confirmation holds: ask, or the answer to give without asking.</summary>
        public enum eStandardConfirmPreference
        {
            Ask,
            NeverAskYes,
            NeverAskNo,
            NeverAskCancel,
        }

        public Button Button_Yes { get; private set; }
        public Button Button_No { get; private set; }
        public Button Button_Cancel { get; private set; }
        /// <summary>The layout's own extra buttons (its "user1" and "user2").</summary>
        public Button Button_User1 { get; private set; }
        public Button Button_User2 { get; private set; }

        /// <summary>The preference that would let the user stop this dialog from showing.</summary>
        public string Preference { get; }

        private readonly ConfirmDialogResult m_onResult;

        private ConfirmDialog(string _layout, ConfirmDialogResult _onResult, string _message, string _title, string _preference, string[] _args)
            : base(_layout, _title, _message, _args)
        {
            m_onResult = _onResult;
            Preference = _preference;
            m_message = _message;
            var layout = _layout ?? string.Empty;
            foreach (var gadget in LayoutManager.CreateLayout(layout))
                AddGadget((GUIBase)gadget);
            foreach (var button in Descendants().OfType<Button>().ToList())
            {
                eResult? result = button.LayoutID.Name switch { "yes" => eResult.Yes, "ok" => eResult.OK, "no" => eResult.No, "cancel" => eResult.Cancel, _ => null };
                if (result == null)
                    continue;
                button.OnButtonClick.DoEveryTime(() =>
                {
                    Close();
                    m_onResult?.Invoke(result.Value);
                });
                if (result == eResult.No) Button_No = button;
                else if (result == eResult.Cancel) Button_Cancel = button;
                else Button_Yes = button;
            }
            if (Button_Yes != null || Button_No != null || Button_Cancel != null)
                return;
            if (layout.Contains("OK"))
                Button_Yes = AddButton("ok", "OK", () => m_onResult?.Invoke(eResult.OK));
            else if (layout.Contains("Yes"))
                Button_Yes = AddButton("yes", "Yes", () => m_onResult?.Invoke(eResult.Yes));
            if (layout.Contains("YesNo"))
                Button_No = AddButton("no", "No", () => m_onResult?.Invoke(eResult.No));
            // A package type choice (e.g. WindowsPackageType): OK, No and two more kinds of package, or Cancel.
            if (layout.EndsWith("PackageType"))
            {
                Button_Yes = AddButton("ok", "OK", () => m_onResult?.Invoke(eResult.OK));
                Button_No = AddButton("no", "No", () => m_onResult?.Invoke(eResult.No));
                Button_User1 = AddButton("user1", "User1", () => m_onResult?.Invoke(eResult.User1));
                Button_User2 = AddButton("user2", "User2", () => m_onResult?.Invoke(eResult.User2));
                Button_Cancel = AddButton("cancel", "Cancel", () => m_onResult?.Invoke(eResult.Cancel));
            }
            if (layout.Contains("Cancel"))
                Button_Cancel = AddButton("cancel", "Cancel", () => m_onResult?.Invoke(eResult.Cancel));
            if (Button_Yes == null && Button_No == null && Button_Cancel == null)
                Button_Yes = AddButton("ok", "OK", () => m_onResult?.Invoke(eResult.OK));
        }

        /// <summary>Sets the title and the message (localisation keys).</summary>
        public void SetLocalisedText(string _title, string _message)
        {
            TitleLabel.LocalisationCaption = _title;
            m_message = _message;
            SetText(null, Language.GetString(_message));
        }

        /// <summary>Fills the message's places.</summary>
        public void SetLocalisationArguments(string[] _args)
        {
            SetText(null, Language.GetString(m_message, _args));
        }

        private string m_message;

        /// <summary>
        /// Opens the dialog: _layout names its buttons, _message and _title are localisation keys (_args fill the
        /// message's places).
        /// </summary>
        public static ConfirmDialog ShowDialog(string _layout, ConfirmDialogResult _onResult, string _message = null, string _title = null,
            string symbolHelpStr = null, bool _modal = true, int _width = -1, string[] _args = null, bool _unlocalised = false, Type _type = null)
        {
            return new ConfirmDialog(_layout, _onResult, _message, _title, symbolHelpStr, _args);
        }
    }
}

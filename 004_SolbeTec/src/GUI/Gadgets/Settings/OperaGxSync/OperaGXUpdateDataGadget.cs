/*
 * Settings gadget with an update button and an account label for OperaGX sync. Initialise fetches
 * a shared mediator by the preference name and builds the layout, and a click on the button runs
 * the mediator's UpdateDataFromGXC. The label follows the shared ProfileRequestManager's events:
 * it shows a fetching message, then a signed-in or signed-out caption with an optional environment
 * suffix, or an error message. Handlers are subscribed in AddLayout and removed in Destroy, and
 * label edits are queued on window manager callbacks instead of being made directly.
 */
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;
using SolbeTec.Plugins.Build;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    [SettingsGadget(ePrefType.sso_update_user_data)]
    internal class OperaGXUpdateDataGadget : StackPanel, ISettingsGadget
    {
        public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;
        public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

        /// <summary>
        /// Deactivation is delegated to the button; with no button the gadget reports itself active
        /// and ignores assignments.
        /// </summary>
        public override bool Deactivated
        {
            get
            {
                return m_button != null && m_button.Deactivated;
            }
            set
            {
                if (m_button != null)
                    m_button.Deactivated = value;
            }
        }

        private OperaGxSettingsMediator synchronizer;
        private Button m_button = null;
        private Label m_label = null;
        private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
        private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

        /// <summary>
        /// The gadget holds no setting value, so it always returns an empty string, and UpdateValue
        /// does nothing.
        /// </summary>
        public object GetSettings()
        {
            return string.Empty;
        }

        public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
        {
            // Must be set before AddLayout, which binds the button click to this mediator's
            // method.
            synchronizer = OperaGxSettingsMediator.GetInstance(_pref.name);
            AddLayout();
        }

        private void AddLayout()
        {
            StyleName = "settings_update_gadget";

            var layout = LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("settings_layout_updatebutton"));

            AddLayout(layout, null);
            LayoutCreated();

            m_button = FindGadget<Button>("button");
            // Either lookup may return null, so each is guarded; the label starts blank until a
            // profile event arrives.
            if (m_button != null)
                m_button.OnButtonClick.DoEveryTime(synchronizer.UpdateDataFromGXC);

            m_label = FindGadget<Label>("auth_label");
            if (m_label != null)
                m_label.Caption = "";

            // These three subscriptions mirror the removals in Destroy; a handler added here needs
            // a matching removal there.
            var profileRequestManager = OperaGxSettingsMediator.ProfileRequestManager;
            profileRequestManager.OnBeginCheckingCredentials.DoEveryTime(OnBeginCheckingCredentials);
            profileRequestManager.OnSetOperaUserName.DoEveryTime(SetOperaUsername);
            profileRequestManager.OnProfileError.DoEveryTime(OnProfileError);

        }

        public override void Destroy()
        {
            base.Destroy();
            var profileRequestManager = OperaGxSettingsMediator.ProfileRequestManager;
            profileRequestManager.OnBeginCheckingCredentials.Remove(OnBeginCheckingCredentials);
            profileRequestManager.OnSetOperaUserName.Remove(SetOperaUsername);
            profileRequestManager.OnProfileError.Remove(OnProfileError);
        }

        public void UpdateValue(Preference _pref)
        { }

        private void OnBeginCheckingCredentials()
        {
            if (Destroyed) return;

            WindowManager.OnPostInput.DoOnce(() =>
            {
                m_label.LocalisationCaption = "opera_sync_fetching_profile";
            });
        }

        /// <summary>
        /// ProfileRequestManager raises this and OnProfileError from its background task, so the
        /// caption change is queued to the post-layout pass and checks Destroyed only when it runs.
        /// </summary>
        private void SetOperaUsername(bool isSignedIn, string username = null)
        {
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                if (Destroyed) return;
                
                // Example: signed in as a user gives the localized logged-in text with that
                // username, then ". ", then the environment text; with custom_env off that text is
                // empty, so the caption ends in ". ".
                m_label.Caption = GetNewProfileLabelCaption(isSignedIn, username) + ". " +  GetEnvironmentCaption();
            });
        }

        private void OnProfileError()
        {
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                if (Destroyed) return;
                m_label.LocalisationCaption = "opera_sync_profile_error";
            });
        }

        private string GetNewProfileLabelCaption(bool isLogged, string username)
        {
            return isLogged ? 
                Language.GetString("opera_sync_logged_info", username) : 
                Language.GetString("opera_sync_not_logged");
        }

        private string GetEnvironmentCaption()
        {
            // Without the custom_env feature the environment suffix is empty.
            if (!IDE.IsFeatureEnabled("custom_env", false))
            {
                return string.Empty;
            }
            return Language.GetString("opera_env_current_env", SolbeTec.User.OperaGxEnvironments.OperaGxEnvironmentsManager.OperaGXEnvironment);
        }
    }
}

/*
 * Coordinates syncing project settings with GXC through two fixed instances, Game and Mod, which
 * the static constructor builds. Each instance has its own authorization, UI switcher, context and
 * request managers. The constructor wires events so that request managers report login, sync
 * start, received data, errors and window closing to the UI switcher. A game selection change in
 * the UI triggers SynchronizeExistingGameWithGxc. InitializeDependencies or SetInitialState must
 * set the context's adapter before gadgets are initialised or a new game's versions are written.
 * On an environment change, the managers are reset, the options editor closes and both instances
 * are rebuilt, leaving held references pointing at the old ones.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins;
using SolbeTec.Plugins.Build;
using SolbeTec.Resources;
using SolbeTec.User;
using SolbeTec.User.OperaGxEnvironments;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed class OperaGxSettingsMediator : ILayoutMediator, IOperaAuthorizedModule
    {
        public enum eMediatorType : int
        {
            Game = 0,
            Mod = 1,
        }

        public static OperaGxSettingsMediator Game { get; private set; }
        public static OperaGxSettingsMediator Mod { get; private set; }

        /// <summary>
        /// Chooses the instance by preference-name prefix. A name with neither prefix gets Game.
        /// </summary>
        public static OperaGxSettingsMediator GetInstance(string _prefName)
        {
            if (_prefName.StartsWith("game.OperaGX.Game."))
            {
                return Game;
            }
            else if (_prefName.StartsWith("game.OperaGX.Mod."))
            {
                return Mod;
            }

            return Game;
        }

        public CancellationTokenSource CancelTokenOperaGx => context.CancelToken;

        public bool SettingsSyncIsOn => gameSettingsRequestManager.SettingsSyncIsOn;
        /// <summary>
        /// Shared by both instances and built on Game's authorization. Each call to Initialise
        /// recreates it.
        /// </summary>
        public static ProfileRequestManager ProfileRequestManager { get; private set; } = null;
        public Window WindowOperaGx => context.Window;

        /// <summary>
        /// Raised with true when creation is cancelled. It is raised with false for incorrect data,
        /// a missing game or a missing group.
        /// </summary>
        public WeakEventStruct<Action<bool>> SynchronizationFailed = new WeakEventStruct<Action<bool>>();

        private OperaAuthorization operaAuthorization;
        private OperaGxSynchronizer synchronizer;
        private OperaGxSettingsRequestManager gameSettingsRequestManager;
        private UserDataRequestManager userDataRequestManager;
        private BuildVersionsSynchronizer buildVersionsSynchronizer;
        private IOptionsSaver optionsSaver;
        private GxEntityInformationManager gamesInformationManager;
        private OperaGxSettingsUiSwitcher uiSwitcher;
        private OperaGxSettingsContext context;

        private eMediatorType m_mediatorType = eMediatorType.Game;

        /// <summary>
        /// Runs on first use of the type. It subscribes to environment changes only once, since the
        /// later Initialise calls do not subscribe again.
        /// </summary>
        static OperaGxSettingsMediator()
        {
            Initialise();
            OperaGxEnvironmentsManager.OnGXEnvironmentChanged.DoEveryTime(OnGXEnvironmentChanged);
        }

        private static void Initialise()
        {
            Game = new OperaGxSettingsMediator(eMediatorType.Game);
            Mod = new OperaGxSettingsMediator(eMediatorType.Mod);
            ProfileRequestManager = new ProfileRequestManager(Game.operaAuthorization);
        }

        private static void OnGXEnvironmentChanged(EnvironmentType _env)
        {
            // Clears the cached lists and selections in all four managers before new instances
            // replace Game and Mod.
            OperaGxGameGroupsInformationManager.Instance.Reset();
            OperaGxModGroupsInformationManager.Instance.Reset();
            OperaGxGamesInformationManager.Instance.Reset();
            OperaGxModsInformationManager.Instance.Reset();
            Plugins.Command.execute("close_options_editor");
            Initialise();
        }

        public OperaGxSettingsMediator(eMediatorType _type)
        {
            m_mediatorType = _type;
            // This choice decides which selection UpdateDataFromGXC and
            // SynchronizeExistingGameWithGxc check.
            this.gamesInformationManager = _type == eMediatorType.Mod ? OperaGxModsInformationManager.Instance : OperaGxGamesInformationManager.Instance;

            this.operaAuthorization = new OperaAuthorization(this, new OperaGxErrorMessageHandler(this, Language.GetString), "${gxc_oauth_server}", "${gxc_env_scopes}");

            this.uiSwitcher = new OperaGxSettingsUiSwitcher(m_mediatorType == eMediatorType.Mod, operaAuthorization);

            // One context object is handed to the version synchronizer, the synchronizer and both
            // request managers. Adapter, Window and OptionsSaver set later by
            // InitializeDependencies therefore reach all of them.
            this.context = new OperaGxSettingsContext();

            this.buildVersionsSynchronizer = new BuildVersionsSynchronizer(context);
            this.synchronizer = new OperaGxSynchronizer(context, this.buildVersionsSynchronizer, _type == eMediatorType.Mod);
            this.synchronizer.GameNotFound.DoEveryTime(this.OnGameNotFoundOnGxc);
            var groupAndTemplateManager = new OperaGroupsManagerFacade(this.operaAuthorization);


            // Both request managers share the groups facade and the authorization.
            // SubscribeObserver wires both to the same UI switcher handlers.
            this.gameSettingsRequestManager = new OperaGxSettingsRequestManager(this.synchronizer, this.operaAuthorization, this.context, groupAndTemplateManager, _type == eMediatorType.Mod);
            SubscribeObserver(this.gameSettingsRequestManager);
            // When settings data is applied, the UI reselects the game from the options. When user
            // data is applied, the whole UI is set up instead.
            this.gameSettingsRequestManager.DataApplied.DoEveryTime(() => uiSwitcher.SelectGameFromOptions());

            this.gameSettingsRequestManager.GroupNotFound.DoEveryTime(OnGroupNotFound);

            this.userDataRequestManager = new UserDataRequestManager(this.operaAuthorization, this.context, groupAndTemplateManager, _type == eMediatorType.Mod);
            SubscribeObserver(this.userDataRequestManager);
            this.userDataRequestManager.DataApplied.DoEveryTime(this.uiSwitcher.SetupUi);

            this.uiSwitcher.GameSelectionChanged.DoEveryTime(this.SynchronizeExistingGameWithGxc);
        }

        public void UploadCancelled()
        {
            this.gameSettingsRequestManager?.UploadCancelled();
        }

        public bool ValidateUniqueProjectIdAndWait()
        {
            // Treats a missing request manager as valid. Otherwise it returns the result of its
            // blocking check.
            return this.gameSettingsRequestManager == null || this.gameSettingsRequestManager.ValidateUniqueProjectIdAndWait();
        }

        private void SubscribeObserver(SettingsRequestManager requestManager)
        {
            requestManager.LoginStarted.DoEveryTime(() =>
            {
                Output("operagx_out_start_login");
            });

            requestManager.SynchronizationStarted.DoEveryTime(this.uiSwitcher.OnSyncBegin);
            // Received settings data both ends the sync state and sets up the UI again.
            requestManager.SettingsDataReceivedFromServer.DoEveryTime(this.uiSwitcher.OnSyncEnd);

            requestManager.SettingsDataReceivedFromServer.DoEveryTime(this.uiSwitcher.SetupUi);
            requestManager.WindowClosedDuringRequest.DoEveryTime(this.uiSwitcher.Clear);

            requestManager.IncorrectDataReceived.DoEveryTime(this.OnIncorrectDataReceived);
            requestManager.CreationCancelled.DoEveryTime(this.OnCreationCancelled);
        }

        public void Add(GUIBase gui, Core.Utils.Preferences.Preference pref)
        {
            uiSwitcher.Add(gui, pref);
        }

        public void InitializeDependencies(IGXOptionAccessor adapter, IOptionsSaver optionsSaver)
        {
            this.optionsSaver = optionsSaver;
            context.OptionsSaver = optionsSaver;
            context.Adapter = adapter;
            context.Window = optionsSaver.Window;
            context.Window.OnCloseBegin.DoEveryTime(uiSwitcher.Clear);

            if (this.optionsSaver == null)
            {
                this.optionsSaver = optionsSaver;
            }
        }

        public void SetInitialState(IGXOptionAccessor adapter)
        {
            context.Adapter = adapter;
            this.InitializeGadgets();
        }

        public void InitializeGadgets()
        {
            uiSwitcher.Initialize(context.Adapter);
        }

        /// <summary>
        /// User data is requested first. If a game is already selected, a settings sync follows on
        /// a background task that waits for the user-data request and stops if it failed.
        /// </summary>
        public void UpdateDataFromGXC()
        {
            OnUpdateUserDataStarted();
            this.userDataRequestManager.RequestDataFromGxc(true);
            if (!string.IsNullOrEmpty(gamesInformationManager.SelectedItemId))
            {
                SynchronizeWithGxcAfterUpdatingUserData();
            }
        }

        /// <summary>
        /// Runs in the opposite order to UpdateDataFromGXC. The settings sync starts now, and user
        /// data is refreshed only after it finishes without failure.
        /// </summary>
        public void SynchronizeWithGxcAndUpdate()
        {
            SynchronizeWithGxc();
            UpdateUserDataAfterSynchronization();
        }

        public void SynchronizeWithGxc(bool useUserNextVersionForNewGame = false)
        {
            // The flag is set on the shared version synchronizer before the request so that the
            // request sees it. It stays set for later requests until changed.
            buildVersionsSynchronizer.UseUserNextVersionForNewGame = useUserNextVersionForNewGame;
            this.gameSettingsRequestManager.RequestDataFromGxc(true);
        }


        public void UpdateOptions(Dictionary<string, object> gameData)
        {
            synchronizer.UpdateOptions(gameData);
        }

        /// <summary>
        /// With a game selected, this refreshes from GXC. With none, it resets the project's
        /// versions locally and forces a save without contacting GXC.
        /// </summary>
        public void SynchronizeExistingGameWithGxc()
        {
            if (!string.IsNullOrEmpty(this.gamesInformationManager.SelectedItemId))
            {
                UpdateDataFromGXC();
            }
            else
            {
                var buildNumber = m_mediatorType == eMediatorType.Mod ? 3 : 4;
                this.context.Adapter.version = new BuildVersion("0", buildNumber);
                this.context.Adapter.next_version = new BuildVersion(buildNumber);
                // The null-conditional calls skip the save when the request manager or its saver
                // is missing.
                this.gameSettingsRequestManager?.OptionsSaver?.ForceSave("");
            }
        }

        /// <summary>
        /// Localises the format and every parameter, formats them together, and writes the result
        /// to the studio console as information.
        /// </summary>
        public void Output(string _format, params object[] _parameters)
        {
            var fmt = Language.GetLocalisedFormat(_format);
            var parms = Language.GetLocalisedParameters(_parameters);
            var msg = new System.Text.StringBuilder();
            msg.AppendFormat(fmt, parms);
            StudioConsole.WriteLine(eOutputStream.Information, msg.ToString());
        }

        private void SynchronizeWithGxcAfterUpdatingUserData()
        {
            // Polls on a thread-pool thread so the caller is not blocked. SynchronizeWithGxc then
            // runs on that thread, not on the caller's.
            Task.Run(() =>
            {
                while (this.userDataRequestManager.SettingsSyncIsOn)
                {
                    Thread.Sleep(1);
                }
                // Only a Failed result stops the settings sync; any other result lets it go ahead.
                if (this.userDataRequestManager.Result == RequestResult.Failed)
                {
                    return;
                }

                SynchronizeWithGxc();
            });
        }

        private void UpdateUserDataAfterSynchronization()
        {
            Task.Run(() =>
            {
                while (this.gameSettingsRequestManager.SettingsSyncIsOn)
                {
                    Thread.Sleep(1);
                }

                if (this.gameSettingsRequestManager.Result == RequestResult.Failed)
                {
                    return;
                }

                OnUpdateUserDataStarted();
                this.userDataRequestManager.RequestDataFromGxc(false);
                // UpdateSelection removes itself when it runs, so this handler acts once for each
                // successful sync.
                this.userDataRequestManager.DataApplied.DoEveryTime(this.UpdateSelection);
            });
        }     

        private void UpdateSelection()
        {
            this.userDataRequestManager.DataApplied.Remove(this.UpdateSelection);
            // Clearing the selection makes the UI pick the game named in the refreshed options
            // rather than the earlier user choice.
            this.gamesInformationManager.SelectedItem = null;
            uiSwitcher.SelectGameFromOptions();
        }

        private void OnCreationCancelled()
        {
            SynchronizationFailed.Throw(true);
        }

        private void OnIncorrectDataReceived(string _locMsg, string[] _args)
        {
            SynchronizationFailed.Throw(false);
            this.uiSwitcher.SetupUi();
            Output("Incorrect game data received from GXC.");
            // Uses the supplied localisation key when one is given, otherwise the default key.
            // args is copied to a local for the deferred dialog.
            var localKey = string.IsNullOrEmpty(_locMsg) ? "opera_sync_incorrect_data" : _locMsg;

            var args = _args;
            // The error dialog is queued to appear once after the next layout pass rather than
            // immediately.
            WindowManager.OnPostLayout.DoOnce(() => { MessageDialog.ShowError(localKey, null, args); });
        }

        private void OnGameNotFoundOnGxc()
        {
            SynchronizationFailed.Throw(false);
            Output("opera_sync_game_not_found");
            WindowManager.OnPostLayout.DoOnce(() => { MessageDialog.ShowWarning("opera_sync_incorrect_data", "opera_sync_game_forced_new", null); });
        }

        private void OnGroupNotFound()
        {
            SynchronizationFailed.Throw(false);
            Output("opera_sync_group_not_found");
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                MessageDialog.ShowWarning("opera_sync_incorrect_data", "opera_sync_group_not_found", null);
            });
        }

        private void OnUpdateUserDataStarted()
        {
            Output("opera_sync_update_user_data_started");
        }
    }
}

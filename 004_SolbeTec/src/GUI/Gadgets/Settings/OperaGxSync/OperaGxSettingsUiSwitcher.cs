/*
 * Sets which Opera GX settings gadgets are deactivated or disabled, and what the sync button says,
 * based on the sync state, whether a game or mod is selected, and whether the user is logged in.
 * Add collects gadgets as the settings page builds them, matching each preference name after the
 * game or mod prefix to a field. Initialize then supplies the option adapter and calls SetupUi.
 * SetupUi defers its work to the next post-layout pass, where an ordered list of strategies is
 * tried until one returns true. User changes to the game and group dropdowns come back through
 * OnGameSelectionChanged and OnGroupSelectionChanged, OnSyncBegin and OnSyncEnd toggle the sync
 * state, and Clear drops the gadgets.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Plugins.Build;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed class OperaGxSettingsUiSwitcher
    {
        /// <summary>
        /// Raised on each user change of the game dropdown, but not for selections made while
        /// uiSetupIsOn is true.
        /// </summary>
        public Core.Utils.WeakEventStruct<Action> GameSelectionChanged =
            new Core.Utils.WeakEventStruct<Action>();

        private IdAndNameDropdownList gameId;
        private TextBox gameName;
        private BuildVersionGadget version;
        private BuildVersionGadget nextVersion;
        private OperaGXSyncGadget syncButton;
        private IdAndNameDropdownList groupSelector;
        private Label groupTip;
        private Label validCharactersTip;
        private GUIBase updateDataGadget;
        /// <summary>
        /// Add fills this with every URL button under the prefix, whatever its preference name;
        /// Clear empties it.
        /// </summary>
        private List<URLButonGadget> urlButtons = new List<URLButonGadget>();

        private IGXOptionAccessor m_adapter;
        private readonly List<Func<bool>> switchUiStrategies;
        /// <summary>
        /// True between OnSyncBegin and OnSyncEnd. It lets SynchronizationIsInProcess take priority
        /// in the strategy order.
        /// </summary>
        private bool syncIsOn;
        /// <summary>
        /// The last game dropdown text the user chose.
        /// </summary>
        private string lastGuidText;

        /// <summary>
        /// Rebuilt on every read, so it includes the URL buttons added so far. It dereferences
        /// syncButton, which must already be set.
        /// </summary>
        private GUIBase[] gadgetsInactiveOnSynchronization =>
            new GUIBase[] { gameId, gameName, version, nextVersion, syncButton.button, groupSelector, groupTip, updateDataGadget }
            .Concat(urlButtons.Select(x => x.button)).ToArray();

        private GUIBase newGui;

        // Using string in order to allow games and mods to share the logic
        private string m_optionPathRoot;
        /// <summary>
        /// The games or mods singleton chosen in the constructor; its SelectedItemId decides
        /// whether EmptyGUID applies.
        /// </summary>
        private GxEntityInformationManager m_gamesInformation;
        private GroupsInforamitonManager m_groupsInformation;
        private OperaAuthorization m_operaAuth;

        /// <summary>
        /// _mod selects the option prefix and the mod or game information singletons; the rest of
        /// the class behaves the same for both.
        /// </summary>
        public OperaGxSettingsUiSwitcher(bool _mod, OperaAuthorization opAuth)
        {
            m_operaAuth = opAuth;
            if (_mod)
            {
                m_optionPathRoot = "game.OperaGX.Mod.";
                m_gamesInformation = OperaGxModsInformationManager.Instance;
                m_groupsInformation = OperaGxModGroupsInformationManager.Instance;
            }
            else
            {
                m_optionPathRoot = "game.OperaGX.Game.";
                m_gamesInformation = OperaGxGamesInformationManager.Instance;
                m_groupsInformation = OperaGxGameGroupsInformationManager.Instance;
            }

            // The order of the strategies is important
            switchUiStrategies = new List<Func<bool>>
            {
                SynchronizationIsInProcess,
                EmptyGUID,
                HasGUIDAndUserNotLoggedIn,
                HasGUIDAndUserIsLoggedIn
            };
        }

        /// <summary>
        /// Ignores preferences outside the prefix. Example: with the game prefix,
        /// 'game.OperaGX.Game.Product Information.version' becomes 'Product Information.version'
        /// and is stored in the version field.
        /// </summary>
        public void Add(GUIBase gui, Preference pref)
        {
            if (!pref.name.StartsWith(m_optionPathRoot))
            {
                return;
            }
            string uiName = pref.name.Substring(m_optionPathRoot.Length);

            // Kept in newGui because SetNewGadgetTo reads it from there. A gadget of the wrong
            // type leaves the target field null.
            newGui = gui;

            // URL buttons are captured by type before the name switch, so they never reach it.
            if (gui is URLButonGadget)
            {
                urlButtons.Add(gui as URLButonGadget);
                return;
            }

            switch (uiName)
            {
                case "project_id":
                    SetNewGadgetTo(ref gameId);
                    // The game dropdown is set up immediately; whether it exists is what
                    // IsInitialized tests.
                    UpdateGameIdGadget();
                    gameId.OnValueChanged.DoEveryTime(OnGameSelectionChanged);
                    break;
                case "Product Information.valid_characters_tip":
                    SetNewGadgetTo(ref validCharactersTip);
                    SetupValidCharacterTip();
                    break;
                case "Product Information.game_name":
                    SetNewGadgetTo(ref gameName);
                    gameName.OnTextChanged.DoEveryTime((_) => SetupUi());
                    break;
                case "Product Information.version":
                    SetNewGadgetTo(ref version);
                    break;
                case "Product Information.nextversion":
                    SetNewGadgetTo(ref nextVersion);
                    break;
                case "Product Information.podfile_lock":
                    SetNewGadgetTo(ref syncButton);
                    break;
                case "Product Information.team_name":
                    // The team name gadget is only deactivated and not stored; the team is chosen
                    // through groupSelector.
                    gui.Deactivated = true;
                    break;
                case "Product Information.team_id":
                    SetNewGadgetTo(ref groupSelector);
                    SelectPreviouslySelectedGroup();
                    groupSelector.OnValueChanged.DoEveryTime(OnGroupSelectionChanged);
                    break;
                case "Product Information.team_tip":
                    SetNewGadgetTo(ref groupTip);
                    break;
                case "sso_update_data_from_gxc":
                    SetNewGadgetTo(ref updateDataGadget);
                    // Adding the refresh gadget also requests the user's profile info.
                    Settings.OperaGxSync.OperaGxSettingsMediator.ProfileRequestManager.RequestProfileInfo();
                    break;
            }
        }

        private void SetupValidCharacterTip()
        {
            validCharactersTip.ContentColour = Colour.Red;
            validCharactersTip.RequestDisabled = true;
        }

        private void OnGameSelectionChanged(string newText)
        {
            // Changes made by SetupUi itself are ignored, so programmatic selections do not
            // schedule another setup.
            if (uiSetupIsOn)
            {
                return;
            }

            GameSelectionChanged.Throw();

            // Stored before SetupUi so the rerun sees the newly chosen text.
            lastGuidText = newText;
            SetupUi();
        }

        private void OnGroupSelectionChanged(string newText)
        {
            if (uiSetupIsOn)
            {
                return;
            }

            UpdateGroupOnGxcTip();
        }

        private void SetNewGadgetTo<T>(ref T gadget) where T : GUIBase
        {
            gadget = newGui as T;
        }

        public void Clear()
        {
            // Called first, while gameId is still set, because OnSyncEnd does nothing once
            // IsInitialized is false.
            OnSyncEnd();
            gameId = null;
            gameName = null;
            version = null;
            nextVersion = null;
            syncButton = null;
            m_adapter = null;
            groupSelector = null;
            urlButtons.Clear();
            // The selections on the shared information singletons are reset too, so after new
            // gadgets are added EmptyGUID starts with no game selected.
            m_gamesInformation.SelectedItem = null;
            m_groupsInformation.SelectedItem = null;
        }

        public void Initialize(IGXOptionAccessor adapter)
        {
            m_adapter = adapter;
            SetupUi();
        }

        /// <summary>
        /// Requests one UI update. Calls made before the adapter or the game dropdown exist, while
        /// an update is already pending, or after the dropdown is destroyed do nothing.
        /// </summary>
        public void SetupUi()
        {
            if (m_adapter == null)
            {
                return;
            }
            if (!IsInitialized())
            {
                return;
            }
            if (setupIsScheduled)
            {
                return;
            }
            if (gameId.Destroyed)
            {
                return;
            }

            // Several calls before the next layout pass collapse into this single scheduled run.
            setupIsScheduled = true;
                
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                // Checked again because Clear may have run before the layout pass.
                if (m_adapter == null || !IsInitialized())
                {
                    setupIsScheduled = false;
                    return;
                }
                // Set around the updates so that selection changes they cause skip the change
                // handlers.
                uiSetupIsOn = true;
                ApplyUiStrategies();
                UpdateGameIdGadget();
                uiSetupIsOn = false;
                setupIsScheduled = false;
            });
        }

        private void ApplyUiStrategies()
        {
            // The first strategy that returns true wins. HasGUIDAndUserIsLoggedIn always returns
            // true, so it is the fallback when nothing earlier matched.
            foreach (var strategy in switchUiStrategies)
            {
                if (strategy.Invoke())
                {
                    return;
                }
            }
        }

        public void OnSyncBegin()
        {
            if (!IsInitialized())
            {
                return;
            }

            // Setting the flag before SetupUi makes SynchronizationIsInProcess apply on the
            // scheduled run.
            syncIsOn = true;
            SetupUi();
        }

        public void OnSyncEnd()
        {
            if (!IsInitialized())
            {
                return;
            }

            // SetupUi is not called here; the UI changes back on the next SetupUi call.
            syncIsOn = false;
        }

        private bool EmptyGUID()
        {
            // A selected game or mod id means an existing entry, so the registration layout below
            // is skipped.
            if (!string.IsNullOrEmpty(m_gamesInformation.SelectedItemId))
            {
                return false;
            }

            Activate(gameId, gameName, nextVersion, groupSelector, groupTip, updateDataGadget);
            Deactivate(urlButtons);
            // Enabled first; UpdateGroupOnGxcTip then sets its actual state from the selected
            // group.
            groupTip.RequestDisabled = false;
            Deactivate(version);
            UpdateGroupOnGxcTip();
            SelectPreviouslySelectedGroup();
            // Shows the tip and deactivates the sync button when the typed name has invalid
            // characters.
            SetGadgetsDependingOnValidCharacters();
            syncButton.button.LocalisedLabel = "opera_sync_register_new_game";
            return true;
        }

        private bool SynchronizationIsInProcess()
        {
            if (!syncIsOn)
            {
                return false;
            }

            // Every editable gadget, including every URL button, is deactivated while a sync runs.
            Deactivate(gadgetsInactiveOnSynchronization);
            Hide(groupTip, validCharactersTip);
            syncButton.button.LocalisedLabel = "opera_sync_syncronization_on";
            
            SetTipLabelForEnteredGuid();
            SelectPreviouslySelectedGroup();
            return true;
        }

        private bool HasGUIDAndUserNotLoggedIn()
        {
            // Logged-in users fall through to HasGUIDAndUserIsLoggedIn.
            if (m_operaAuth.UserIsLogged())
            {
                return false;
            }

            Activate(gameId, nextVersion, updateDataGadget);
            Activate(urlButtons);
            // With an existing entry, the name, version, group and sync button cannot be changed
            // here.
            Deactivate(gameName, version, groupSelector, syncButton.button);
            Hide(groupTip, validCharactersTip);
            syncButton.button.LocalisedLabel = "opera_sync_register_new_game";
            
            SetTipLabelForEnteredGuid();
            SelectGroupFromOptions();
            return true;
        }

        private bool HasGUIDAndUserIsLoggedIn()
        {
            Activate(gameId, nextVersion, updateDataGadget);
            Activate(urlButtons);
            Deactivate(gameName, version, groupSelector, syncButton.button);
            Hide(groupTip, validCharactersTip);
            syncButton.button.LocalisedLabel = "opera_sync_register_new_game";
            
            SetTipLabelForEnteredGuid();
            SelectGroupFromOptions();
            return true;
        }

        private void Activate(IEnumerable<GUIBase> guis)
        {
            Activate(guis.ToArray());
        }

        private void Activate(params GUIBase[] guis)
        {
            SetDeactivated(false, guis);
        }

        private void Deactivate(IEnumerable<GUIBase> guis)
        {
            Deactivate(guis.ToArray());
        }

        private void Deactivate(params GUIBase[] guis)
        {
            SetDeactivated(true, guis);
        }

        /// <summary>
        /// Hide sets RequestDisabled, while Deactivate sets Deactivated; the strategies use both.
        /// </summary>
        private void Hide(params GUIBase[] guis)
        {
            foreach (var gui in guis)
            {
                gui.RequestDisabled = true;
            }
        }

        private void SetDeactivated(bool value, GUIBase[] guis)
        {
            foreach (GUIBase gui in guis)
            {
                gui.Deactivated = value;
            }
        }

        private void SetTipLabelForEnteredGuid()
        {
            _ = Guid.TryParse(string.IsNullOrEmpty(lastGuidText) ? m_adapter.guid : lastGuidText, out _);
        }

        /// <summary>
        /// Only the game dropdown counts; other gadgets may still be null.
        /// </summary>
        private bool IsInitialized()
        {
            return gameId != null;
        }

        private bool uiSetupIsOn;
        private bool setupIsScheduled;

        private void UpdateGameIdGadget()
        {
            gameId.SelectPreviouslySelectedItem();
        }

        private void SelectPreviouslySelectedGroup()
        {
            groupSelector.SelectPreviouslySelectedItem();
        }

        private void SelectGroupFromOptions()
        {
            groupSelector.UpdateItems();
            // The items are refreshed first so the group stored in the game options can be found
            // in the list.
            groupSelector.Select(m_groupsInformation.CurrentItemInGameOptions, false);
        }

        /// <summary>
        /// Reselects the game stored in the options after the list changes. It is skipped before
        /// initialisation or after the dropdown is destroyed.
        /// </summary>
        public void SelectGameFromOptions()
        {
            if (!IsInitialized())
            {
                return;
            }
            if (gameId.Destroyed)
            {
                return;
            }
            gameId.UpdateItems();
            gameId.Select(m_gamesInformation.CurrentItemInGameOptions, false);
        }

        private void UpdateGroupOnGxcTip()
        {
            // The tip is shown only when the selected group is not found on GXC.
            groupTip.RequestDisabled = !m_groupsInformation.SelectedItemIsNotFoundOnGxc;
        }

        private void SetGadgetsDependingOnValidCharacters()
        {
            // Example: a valid name hides the tip and reactivates the sync button; an invalid name
            // shows the tip and deactivates the button.
            bool valid = OperaGxValidNamesChecker.IsValid(gameName.Text);
            validCharactersTip.RequestDisabled = valid;
            SetDeactivated(!valid, new GUIBase[] { syncButton.button });
        }
    }
}

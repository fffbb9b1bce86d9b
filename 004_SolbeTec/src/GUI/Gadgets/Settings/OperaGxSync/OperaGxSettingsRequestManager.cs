/*
 * Runs the request and response cycle that links the project's Opera GX settings to a game or mod
 * entry on GXC, through the hooks this class overrides from SettingsRequestManager. MakeRequest
 * fetches the team's list of games or mods into gamesList and keeps the raw JSON in
 * allGamesResponse. When that succeeds, OnRequestSucceeded either picks the entry matching the
 * adapter's guid out of that JSON or, when the guid is empty, registers a new entry and keeps the
 * creation response. The resulting gameData is handed to the OperaGxSynchronizer in
 * ApplyDataFromGxcInMainThread, and a null value there clears the adapter's links.
 * ValidateUniqueProjectIdAndWait can block its caller on a confirmation dialog when another entry
 * already uses the project id, and UploadCancelled closes that dialog.
 */
using Build.OperaGX.Services;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using System.Threading;
using System;
using SolbeTec.Plugins.Build;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed class OperaGxSettingsRequestManager : SettingsRequestManager
    {
        public bool SaveSettingsFromGadgetsBeforeSync { get; set; } = true;

        /// <summary>
        /// Raised from OnRequestSucceeded when groupsManager cannot resolve the team id for a new
        /// entry; the request then stops without creating anything.
        /// </summary>
        public Core.Utils.WeakEventStruct<Action> GroupNotFound = new Core.Utils.WeakEventStruct<Action>();

        private IGXOptionAccessor Adapter => context.Adapter;

        private string allGamesResponse;
        private Dictionary<string, GXGameInfo> gamesList;

        private Dictionary<string, object> gameData;

        private OperaGxSynchronizer synchronizer;

        private bool fCreatedGame;
        private readonly OperaGroupsManagerFacade groupsManager;
        /// <summary>
        /// Set at construction: true sends requests to the Mods service and applies the mod rules,
        /// false uses the Games service.
        /// </summary>
        private readonly bool HandlesMods;

        public OperaGxSettingsRequestManager
            (OperaGxSynchronizer synchronizer,
            OperaAuthorization operaAuthorization,
            IOperaGxSettingsContext context,
            OperaGroupsManagerFacade groupsManager,
            bool _handleMods) : base(operaAuthorization, context)
        {
            this.synchronizer = synchronizer;
            this.groupsManager = groupsManager;
            HandlesMods = _handleMods;
        }

        protected override void SetupBeforeSynchronization()
        {
            // Cleared so that a value from an earlier run cannot reach
            // ApplyDataFromGxcInMainThread if this run fails before setting it.
            gameData = null;
            synchronizer.SetupBeforeSynchronization();
        }

        protected override bool MakeRequest()
        {
            bool requestSucceded;
            // Both calls fill gamesList, whose values carry an id and a projectId, keep the raw
            // JSON in allGamesResponse for later extraction, and report success through
            // requestSucceded.
            if (HandlesMods)
            {
                gamesList = Build.OperaGX.Services.Mods.GXC_ListMods(operaAuthorization, out allGamesResponse, out requestSucceded);
            }
            else
            {
                gamesList = Build.OperaGX.Services.Games.GXC_ListGames(operaAuthorization, out allGamesResponse, out requestSucceded);
            }

            return requestSucceded;
        }

        protected override void OnRequestNotSucceeded()
        {
            // A null gameData makes OperaGxSynchronizer.UpdateOptions choose its clearing strategy
            // if the data is applied after this failure.
            gameData = null;
            IncorrectDataReceived.Throw(null, null);
        }

        public void UploadCancelled()
        {
            // Destroying the dialog fires its OnDestroyed handler, which clears m_waitForDialog
            // and releases ValidateUniqueProjectIdAndWait. m_dialogConfirmed stays false unless OK
            // was pressed.
            m_confirmDialog?.Destroy();
        }

        private ConfirmDialog m_confirmDialog;
        /// <summary>
        /// Polled by ValidateUniqueProjectIdAndWait. It is set true before the dialog is queued and
        /// set false only by the dialog's OnDestroyed handler.
        /// </summary>
        private bool m_waitForDialog;
        private object m_dialogLock = new object();
        private bool m_dialogConfirmed;
        
        /// <summary>
        /// Returns false only when a project id conflict was found and the dialog then closed
        /// without OK. A missing list, no conflict, or an OK answer all give true.
        /// </summary>
        public bool ValidateUniqueProjectIdAndWait()
        {
            if (gamesList == null)
            {
                return true;
            }
            GMMainOptions options = ProjectInfo.Current.adapter<GMProjectAdapter>().GetMainOptions();
            string projectId = options.option_gameguid;
            string gameId = Adapter.guid;

            bool conflict = false;

            if (HandlesMods)
            {
                // A mod conflicts when any listed mod already carries this project's game guid as
                // its projectId.
                conflict = gamesList.Any(_item => _item.Value.projectId == projectId);
            }
            else
            {
                // We have to check if the game must be registered - that happen if we have valid data in the adapter that are not yet registered in the backend
                bool gameIsNotYetRegisterd = string.IsNullOrEmpty(gamesList.FirstOrDefault(_item => _item.Value.id == gameId).Value?.projectId);
                // FirstOrDefault on a dictionary yields a default pair with a null Value when no
                // id matches, so an entry that is missing also counts as not registered.
                if (gameIsNotYetRegisterd)
                {
                    // Only other entries count. Example: if game 'a' is unregistered and entry 'b'
                    // has the same projectId, that is a conflict.
                    conflict = gamesList.Any(_item => _item.Value.id != gameId && _item.Value.projectId == projectId);
                }
            }

            if (conflict)
            {
                // Set before the dialog is queued, so the wait loop below cannot miss it even if
                // layout runs later.
                m_waitForDialog = true;
                m_dialogConfirmed = false;
                WindowManager.OnPostLayout.DoOnce(() =>
                {
                    if (m_confirmDialog != null)
                    {
                        // Listeners are cleared first so that the old dialog's handler cannot null
                        // the new m_confirmDialog or end the new wait.
                        m_confirmDialog.OnDestroyed.ClearListeners();
                        m_confirmDialog.Destroy();
                    }
                    string message = HandlesMods ? "gxc_newmod_guid_message" : "gxc_newgame_guid_message";
                    m_confirmDialog = ConfirmDialog.ShowDialog("OKCancelDialog",
                        (_result) =>
                        {
                            m_dialogConfirmed = _result == ConfirmDialog.eResult.OK;
                            if (_result == ConfirmDialog.eResult.OK)
                            {
                                // A fresh project guid removes the clash, so the entry created
                                // afterwards gets a unique projectId.
                                ProjectInfo.Current.adapter<GMProjectAdapter>().GetMainOptions().option_gameguid = Guid.NewGuid().ToString();
                            }
                        },
                        message);
                    m_confirmDialog.OnDestroyed.DoEveryTime((_g) =>
                    {
                        m_confirmDialog = null;
                        m_waitForDialog = false;
                    });
                });

                if (m_waitForDialog)
                {
                    // Blocks, checking every millisecond, until the dialog is destroyed by one of
                    // its buttons or by UploadCancelled.
                    while (m_waitForDialog)
                    {
                        Thread.Sleep(1);
                    }

                    if (m_dialogConfirmed)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        protected override void OnRequestSucceeded()
        {
            var inputGameName = Core.Utils.MacroExpansion.Expand(Adapter.game_name);
            var gameId = Adapter.guid;
            var teamId = Adapter.team_id;

            // A non-empty guid means the entry already exists on GXC; an empty guid means a new
            // entry must be created.
            fCreatedGame = !string.IsNullOrEmpty(gameId);

            if (fCreatedGame)
            {
                // Picks the matching entry out of the list response saved by MakeRequest, or gets
                // null if no entry matches.
                gameData = synchronizer.ExtractGameData(allGamesResponse, Adapter.guid);
            }
            else
            {
                // New Game
                // Check for unique guid in opera...
                if (gamesList != null)
                {
                    // Only mods run the uniqueness check here. A cancelled dialog raises
                    // CreationCancelled before anything is created.
                    if (HandlesMods)
                    {
                        if (!ValidateUniqueProjectIdAndWait())
                        {
                            CreationCancelled.Throw();
                            return;
                        }
                    }
                }

                bool groupIdUpdated;
                (groupIdUpdated, teamId) = groupsManager.UpdateGroupId(teamId);
                if (!groupIdUpdated)
                {
                    GroupNotFound.Throw();
                    return;
                }

                bool requestSucceded;
                string createNewGameResponse;
                if (HandlesMods)
                {
                    requestSucceded = Build.OperaGX.Services.Mods.GXC_Create_MOD(operaAuthorization, gamesList, inputGameName, teamId, out createNewGameResponse);
                }
                else
                {
                    requestSucceded = Build.OperaGX.Services.Games.GXC_Create_GAME(operaAuthorization, gamesList, inputGameName, teamId, out createNewGameResponse);
                }
                if (!requestSucceded)
                {
                    var key = (string)null;
                    var parameters = (string[])null;
                    var errorCodes = OperaGxErrorMessageHandler.ExtractErrorCodesFromResponse(createNewGameResponse);
                    // Only a response whose single error code is game_name_taken gets a specific
                    // message that includes the entered name. Any other failure reports a null key
                    // and null parameters.
                    if (errorCodes != null && errorCodes.Count == 1 && errorCodes[0] == "game_name_taken")
                    {
                        key = "gxc_msg_game_name_taken";
                        parameters = new string[] { inputGameName };
                    }

                    IncorrectDataReceived.Throw(key, parameters);
                }

                // This also runs after a failure; ExtractCreatedGameData returns null when the
                // response is empty or has no data field.
                gameData = synchronizer.ExtractCreatedGameData(createNewGameResponse);
            }
        }

        protected override void ApplyDataFromGxcInMainThread()
        {
            // Null gameData makes UpdateOptions use ForceNewGameStrategy; otherwise it uses the
            // game or mod data strategy.
            synchronizer.UpdateOptions(gameData);
        }
    }
}

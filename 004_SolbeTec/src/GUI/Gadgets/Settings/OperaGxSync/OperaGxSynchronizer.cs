/*
 * Turns GXC JSON responses into the project's Opera GX options. OperaGxSynchronizer pulls the
 * single game or mod object out of a list response, or the new object out of a create response.
 * UpdateOptions then hands that object to a strategy: the game or mod data strategy when data
 * exists, or ForceNewGameStrategy, which clears the link fields, when it is null.
 * SetupBeforeSynchronization must run before a sync so the build version synchronizer records its
 * earlier state. The strategies here end by raising the adapter's change event and saving the
 * project.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed class OperaGxSynchronizer
    {
        private readonly BuildVersionsSynchronizer buildVersionsSynchronizer;
        private readonly IOptionsUpdatingStrategy updateFromDataStrategy;
        private readonly IOptionsUpdatingStrategy forceNewGameStrategy;

        /// <summary>
        /// True unless the object was built for mods; it selects the list layout that
        /// ExtractGameData expects.
        /// </summary>
        private bool IsGame { get; }

        /// <summary>
        /// Raised when a list response has data but no entry with the requested id.
        /// </summary>
        public WeakEventStruct<Action> GameNotFound = new WeakEventStruct<Action>();

        public OperaGxSynchronizer(OperaGxSettingsContext context, BuildVersionsSynchronizer buildVersionsSynchronizer, bool _isMod)
        {
            IsGame = !_isMod;
            this.buildVersionsSynchronizer = buildVersionsSynchronizer;
            
            if (_isMod)
            {
                updateFromDataStrategy = new UpdateModFromDataStrategy(context, buildVersionsSynchronizer);
            }
            else
            {
                updateFromDataStrategy = new UpdateGameFromDataStrategy(context, buildVersionsSynchronizer);
            }
            
            // The clearing strategy is shared by games and mods.
            forceNewGameStrategy = new ForceNewGameStrategy(context, buildVersionsSynchronizer);
        }

        public void SetupBeforeSynchronization()
        {
            // Must run before UpdateOptions in a sync; OperaGxSettingsRequestManager calls it from
            // its SetupBeforeSynchronization.
            buildVersionsSynchronizer.RememberStateBeforeSynchronization();
        }

        public void UpdateOptions(Dictionary<string, object> _gameData)
        {
            // Null data comes from a failed request, a missing entry or an empty response, and it
            // means the link is cleared rather than updated.
            var syncStrategy = _gameData != null ? updateFromDataStrategy : forceNewGameStrategy;
            syncStrategy.UpdateOptions(_gameData);
        }

        public Dictionary<string, object> ExtractGameData(string response, string gameId)
        {
            // An empty response or a missing data field returns null without raising GameNotFound.
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            var allGamesData = JsonHelper.DeserializeObject(response);

            if (!allGamesData.ContainsKey("data"))
            {
                return null;
            }
            
            return ExtractGameData(gameId, allGamesData);
        }

        /// <summary>
        /// For games, data is a list of objects matched on 'id'. For mods, data is an object whose
        /// 'mods' list is matched on 'modId'. The first match is returned.
        /// </summary>
        private Dictionary<string, object> ExtractGameData(string gameId, Dictionary<string, object> allGamesData)
        {
            if (!allGamesData.ContainsKey("data"))
            {
                return null;
            }

            if (IsGame)
            {
                var gamesList = allGamesData["data"] as System.Collections.IList;
                foreach (var item in gamesList)
                {
                    var gameData = item as Dictionary<string, object>;
                    string idOfCurrentGame = JsonHelper.ReadField<string>(gameData, "id");

                    if (idOfCurrentGame == gameId)
                    {
                        return gameData;
                    }
                }
            }
            else
            {
                var allModsData = allGamesData["data"] as Dictionary<string, object>;
                if (allModsData!=null)
                {
                    if (allModsData.ContainsKey("mods"))
                    {
                        var modsList = allModsData["mods"] as System.Collections.IList;
                        foreach (var item in modsList)
                        {
                            var modData = item as Dictionary<string, object>;
                            string idOfCurrentMod = JsonHelper.ReadField<string>(modData, "modId");

                            if (idOfCurrentMod == gameId)
                            {
                                return modData;
                            }
                        }
                    }
                }
            }

            // Reached only when no entry matched, which includes a mods data object that has no
            // mods list.
            GameNotFound.Throw();
            return null;
        }

        public Dictionary<string, object> ExtractCreatedGameData(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            
            var data = JsonHelper.DeserializeObject(response);

            if (!data.ContainsKey("data"))
            {
                return null;
            }
            
            // Null if data is not a JSON object, which also makes UpdateOptions clear the link.
            var game = data["data"] as Dictionary<string, object>;
            return game;
        }
    }
    
    /// <summary>
    /// Ignores the data and the build version synchronizer it is given. It clears the guid and the
    /// three URLs so the project reads as not registered.
    /// </summary>
    public sealed class ForceNewGameStrategy : IOptionsUpdatingStrategy
    {
        private readonly OperaGxSettingsContext context;

        private IGXOptionAccessor Adapter => context.Adapter;

        public ForceNewGameStrategy(OperaGxSettingsContext context, BuildVersionsSynchronizer buildVersionsSynchronizer)
        {
            this.context = context;
        }

        public void UpdateOptions(Dictionary<string, object> _gameData)
        {
            Adapter.guid = "";
            Adapter.editUrl = "";
            Adapter.internalShareUrl = "";
            Adapter.publicShareUrl = "";
            // Raised once after all the fields are cleared, and the project is saved afterwards.
            Adapter.Throw_Change();
            IDE.SaveProjectIncremental();
        }
    }

    public sealed class UpdateGameFromDataStrategy : IOptionsUpdatingStrategy
    {
        private readonly BuildVersionsSynchronizer buildVersionsSynchronizer;
        private readonly OperaGxSettingsContext context;

        private IGXOptionAccessor Adapter => context.Adapter;

        public UpdateGameFromDataStrategy(OperaGxSettingsContext context, BuildVersionsSynchronizer buildVersionsSynchronizer)
        {
            this.context = context;
            this.buildVersionsSynchronizer = buildVersionsSynchronizer;
        }

        public void UpdateOptions(Dictionary<string, object> _gameData)
        {
            // An existing guid is kept; only an empty one is filled from the response id, as
            // happens after creating a game.
            if (string.IsNullOrEmpty(Adapter.guid))
            {
                Adapter.guid = JsonHelper.ReadField<string>(_gameData, "id");
            }
            Adapter.editUrl = JsonHelper.ReadField<string>(_gameData, "editUrl");
            Adapter.internalShareUrl = JsonHelper.ReadField<string>(_gameData, "internalShareUrl");
            Adapter.publicShareUrl = JsonHelper.ReadField<string>(_gameData, "publicShareUrl");
            Adapter.game_name = JsonHelper.ReadField<string>(_gameData, "name");
            Adapter.team_name = ReadTeamProperty(_gameData, "name");
            Adapter.team_id = ReadTeamProperty(_gameData, "groupId");
            // Set before buildVersionsSynchronizer.UpdateVersion is called.
            Adapter.version = ReadBuildVersion(_gameData);
            buildVersionsSynchronizer.UpdateVersion();
            // Also writes the GXC projectId into the project's main options when it is present.
            UpdateProjectId(_gameData);
            Adapter.Throw_Change();
            IDE.SaveProjectIncremental();
        }

        private BuildVersion ReadBuildVersion(Dictionary<string, object> gameData)
        {
            // A missing, null or empty version gives BuildVersion '0'. Example: a numeric version
            // 3 becomes '3' through ToString.
            if (gameData.ContainsKey("version"))
            {
                string stringVersion = gameData["version"]?.ToString();
                if (!string.IsNullOrEmpty(stringVersion))
                {
                    return new BuildVersion(stringVersion);
                }
            }
            return new BuildVersion("0");
        }

        private string ReadTeamProperty(Dictionary<string, object> gameData, string propertyName)
        {
            // A missing group object yields an empty string for both the team name and the team
            // id.
            var team = JsonHelper.ReadField<Dictionary<string, object>>(gameData, "group");
            if (team == null)
            {
                return "";
            }

            return JsonHelper.ReadField<string>(team, propertyName);
        }

        private void UpdateProjectId(Dictionary<string, object> gameData)
        {
            // A missing or empty projectId leaves the main options guid unchanged.
            if (!gameData.ContainsKey("projectId"))
            {
                return;
            }
            
            var stringProjectId = gameData["projectId"]?.ToString();
            if (string.IsNullOrEmpty(stringProjectId))
            {
                return;
            }

            GMMainOptionsAdapter mainOptionsAdapter = ProjectManager.Current.GetOptions<GMMainOptions>().adapter<GMMainOptionsAdapter>();
            mainOptionsAdapter.option_gameguid = stringProjectId;
            mainOptionsAdapter.Throw_Change();
        }
    }
}

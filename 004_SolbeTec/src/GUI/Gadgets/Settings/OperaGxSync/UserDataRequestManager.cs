/*
 * Fetches the user's groups and either their mods or their games, then hands them to the shared
 * information managers. MakeRequest runs on the background path of SettingsRequestManager;
 * OnRequestSucceeded then fills the group lists for both games and mods and the id and name list
 * for the chosen kind. It needs no setup and applies nothing on the UI pass.
 */
using System.Linq;
using Build.OperaGX.Services;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Plugins.Build;
using SolbeTec.Resources;
using System.Collections.Generic;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed class UserDataRequestManager : SettingsRequestManager
    {
        private List<OperaGxIdNamePair> groups;
        private Dictionary<string, GXGameInfo> games;
        /// <summary>
        /// Fixed at construction; chooses mods over games for both the request and the stored list.
        /// </summary>
        private bool HandlesMods;
        private readonly OperaGroupsManagerFacade operaGroupsManager;

        public UserDataRequestManager(OperaAuthorization operaAuthorization, IOperaGxSettingsContext context, OperaGroupsManagerFacade operaGroupsManager, bool _handleMods)
            : base(operaAuthorization, context)
        {
            this.operaGroupsManager = operaGroupsManager;
            HandlesMods = _handleMods;
        }

        protected override void SetupBeforeSynchronization()
        {
        }

        protected override bool MakeRequest()
        {
            groups = operaGroupsManager.GXC_GetGroups();

            bool ok;
            if(HandlesMods)
                games = Mods.GXC_ListMods(operaAuthorization, out _, out ok);
            else
                games = Games.GXC_ListGames(operaAuthorization, out _, out ok);

            // Fails when no groups came back, even if the list call succeeded.
            return groups.Count > 0 && ok;
        }

        protected override void OnRequestNotSucceeded()
        {
            // The failure event carries no localization key or arguments.
            IncorrectDataReceived.Throw(null, null);
        }

        protected override void OnRequestSucceeded()
        {
            OperaGxGameGroupsInformationManager.Instance.SetItems(groups);
            OperaGxModGroupsInformationManager.Instance.SetItems(groups);
            
            // Each entry is built from the record's id and its dictionary key.
            if (HandlesMods)
                OperaGxModsInformationManager.Instance.SetGroups(games.Select(x => new OperaGxIdNamePair(x.Value.id, x.Key)).ToList());
            else
                OperaGxGamesInformationManager.Instance.SetGroups(games.Select(x => new OperaGxIdNamePair(x.Value.id, x.Key)).ToList());
            
        }

        protected override void ApplyDataFromGxcInMainThread()
        {
        }
    }
}

/*
 * Copies one game or mod record, a dictionary parsed from JSON, into the OperaGX options and the
 * project's main options. UpdateOptions fills URLs, title, studio fields and the internal release
 * version, asks the build-version synchronizer to update, writes projectId into the main options,
 * then raises one change and saves the project incrementally. With no studio object the team name
 * and id become "", and with no internal release version the version becomes 0.
 */
using System;
using System.Collections.Generic;
using System.Web;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Plugins.Build;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public sealed class UpdateModFromDataStrategy : IOptionsUpdatingStrategy
    {
        private readonly OperaGxSettingsContext context;
        private readonly BuildVersionsSynchronizer buildVersionsSynchronizer;
        private IGXOptionAccessor Adapter => context.Adapter;

        public UpdateModFromDataStrategy(OperaGxSettingsContext context, BuildVersionsSynchronizer buildVersionsSynchronizer)
        {
            this.context = context;
            this.buildVersionsSynchronizer = buildVersionsSynchronizer;
        }

        public void UpdateOptions(Dictionary<string, object> _gameData)
        {
            // An existing guid is kept; only an empty one is filled from modId.
            if (string.IsNullOrEmpty(Adapter.guid))
            {
                Adapter.guid = JsonHelper.ReadField<string>(_gameData, "modId");
            }

            Adapter.editUrl = JsonHelper.ReadField<string>(_gameData, "editUrl");
            Adapter.internalShareUrl = JsonHelper.ReadField<string>(_gameData, "internalShareUrl");
            Adapter.publicShareUrl = JsonHelper.ReadField<string>(_gameData, "publicShareUrl");

            Adapter.game_name = JsonHelper.ReadField<string>(_gameData, "title");
            Adapter.team_name = ReadTeamProperty(_gameData, "name");
            Adapter.team_id = ReadTeamProperty(_gameData, "studioId");

            Adapter.version = ReadBuildVersion(_gameData);

            buildVersionsSynchronizer.UpdateVersion();

            UpdateProjectId(_gameData);

            // A single change notification after every field is set, then an incremental save
            // stores them with the project.
            Adapter.Throw_Change();

            IDE.SaveProjectIncremental(null);
        }

        /// <summary>
        /// Returns the version of the first internal track that has one; for example
        /// [{type:"public"}, {type:"internal", currentRelease:{version:"1.2.0"}}] gives
        /// BuildVersion("1.2.0").
        /// </summary>
        private BuildVersion ReadBuildVersion(Dictionary<string, object> gameData)
        {
            try
            {
                if (gameData.ContainsKey("releaseTracks"))
                {
                    var releaseTracks = gameData["releaseTracks"] as System.Collections.IList;

                    foreach (var releaseTrack in releaseTracks)
                    {
                        var releaseTrackObject = releaseTrack as Dictionary<string, object>;

                        string trackType = null;
                        // An internal track without currentRelease or with an empty version is
                        // passed over and the scan goes on to the next track.
                        if (releaseTrackObject.ContainsKey("type") &&
                            (trackType = releaseTrackObject["type"] as String) == "internal")
                        {
                            string currentReleaseKey = "currentRelease";
                            object currentReleaseObj;
                            releaseTrackObject.TryGetValue(currentReleaseKey, out currentReleaseObj);
                            var currentReleaseElement = currentReleaseObj as Dictionary<string, object>;
                            string currentBuildVersionString = null;
                            if (currentReleaseElement != null && currentReleaseElement.ContainsKey("version"))
                            {
                                object value = null;
                                if (currentReleaseElement.TryGetValue("version", out value))
                                {
                                    currentBuildVersionString = value as String;
                                    if (!String.IsNullOrEmpty(currentBuildVersionString))
                                        return new BuildVersion(currentBuildVersionString);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }

            // Reached when no version was found or the scan threw, for example when releaseTracks
            // is not a list and the foreach meets null; the result is version 0.
            return new BuildVersion("0");
        }

        /// <summary>
        /// team_name and team_id both come from the studio object; with no studio both become "".
        /// </summary>
        private string ReadTeamProperty(Dictionary<string, object> gameData, string propertyName)
        {
            var team = JsonHelper.ReadField<Dictionary<string, object>>(gameData, "studio");
            
            if (team == null)
            {
                return "";
            }

            return JsonHelper.ReadField<string>(team, propertyName);
        }

        private void UpdateProjectId(Dictionary<string, object> gameData)
        {
            if (!gameData.ContainsKey("projectId"))
                return;
            
            // ToString stores a numeric projectId as text; a null or empty value leaves the main
            // options untouched.
            string projectId = gameData["projectId"]?.ToString();
            if(String.IsNullOrEmpty(projectId))
                return;
            
            // Writes to the current project's main options, not the OperaGX accessor, and raises
            // that adapter's own change.
            GMMainOptionsAdapter adapter = ProjectManager.Current.GetOptions<GMMainOptions>().adapter<GMMainOptionsAdapter>();
            adapter.option_gameguid = projectId;
            adapter.Throw_Change(nameof(UpdateProjectId), null, true);
        }
    }
}

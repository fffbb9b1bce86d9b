/*
 * Sends game requests to the GXC server and turns the JSON replies into GXGameInfo records keyed
 * by game name. GXC_Create_GAME posts one new game and adds it to a dictionary the caller
 * supplies. GXC_ListGames builds a fresh dictionary from the server's list. Both take the server
 * root from the gxc_server macro and send all HTTP traffic and user messages through the caller's
 * IOperaGxGMHttpAuthorization.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets.Settings.OperaGxSync;
using SolbeTec.Plugins.Build;

namespace Build.OperaGX.Services
{
	public static class Games
	{
		/// <summary>
		/// Returns true only when the post succeeds and the reply carries a data object, and only
		/// then adds the entry to gamesList. serverResponse keeps the raw reply, or stays empty
		/// when the name check fails and no request is sent.
		/// </summary>
		public static bool GXC_Create_GAME( IOperaGxGMHttpAuthorization httpAuth, Dictionary<string, GXGameInfo> gamesList, string gameName, string groupId, out string serverResponse )
		{
			serverResponse = string.Empty;

			if( !OperaGxValidNamesChecker.IsValid( gameName ) )
			{
				httpAuth.Output( "Error: {0}", "invalid_characters_in_name" );
				return false;
			}

			string remoteUrl = MacroExpansion.Expand( "${gxc_server}" );

			// name has to be unique, but we can't check that... 
			
			string strPost = string.Format( "{{ \"groupId\" : \"{0}\", \"lang\" : \"en\", \"name\" : \"{1}\"}}", groupId, gameName );

			// The doubled braces in the format string yield literal JSON braces: groupId g1 and
			// name Demo give { "groupId" : "g1", "lang" : "en", "name" : "Demo"}.
			if( httpAuth.Post( remoteUrl, "gms/v2/games", strPost, null, "GXC Create Game", out serverResponse ) )
			{
				if( !string.IsNullOrEmpty( serverResponse ) )
				{
					Dictionary<string, object> returnValues = JsonHelper.DeserializeObject( serverResponse );
					if( returnValues.ContainsKey( "data" ) )
					{
						Dictionary<string, object> d = returnValues[ "data" ] as Dictionary<string, object>;
						string name = d["name"].ToString();
						string id = d["id"].ToString();
						string projectId = d["projectId"].ToString();

						// The entry is keyed by the name the server returns, and Dictionary.Add
						// throws if gamesList already holds that name; nothing in this method
						// catches it.
						gamesList.Add( name, new GXGameInfo( name, id, projectId ) );
						Log.WriteLine( SolbeTec.Core.Utils.eLog.Debug, "created game {0} id {1}", name, id );
						httpAuth.Output( "operagx_out_game_created" );
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Asks GXC for the list of the user's games.
		/// </summary>
		/// <returns>the games found, keyed by name</returns>
		public static Dictionary<string, GXGameInfo> GXC_ListGames( IOperaGxGMHttpAuthorization httpAuth, out string serverResponse, out bool success )
		{
			Dictionary<string, GXGameInfo> gamesList = new Dictionary<string, GXGameInfo>();

			serverResponse = string.Empty;
			success = false;

			// Any exception, such as a reply item missing name, id or projectId, or a duplicate
			// name from Dictionary.Add, lands in the catch below. It leaves success false but
			// still returns the games collected before the failure.
			try
			{
				string url = MacroExpansion.Expand( "${gxc_server}" );
				serverResponse = httpAuth.Get( url, "gms/v3/games" );
				httpAuth.Output( "operagx_out_game_list" );
				if( !string.IsNullOrEmpty( serverResponse ) )
				{
					Dictionary<string, object> returnValues = JsonHelper.DeserializeObject( serverResponse );
					if( returnValues.ContainsKey( "data" ) )
					{
						foreach( object g in returnValues[ "data" ] as System.Collections.IList )
						{
							var game = g as Dictionary<string, object>;
							string gameName = game["name"].ToString();
							string gameId = game["id"].ToString();
							string projectId = game["projectId"].ToString();
							Log.WriteLine( SolbeTec.Core.Utils.eLog.Debug, "found game {0} id {1} projectId {2}", gameName, gameId, projectId );
							gamesList.Add( gameName, new GXGameInfo( gameName, gameId, projectId ) );
						}
						success = true;
					}
				}
			}
			catch( Exception e )
			{
				httpAuth.Output( "operagx_out_game_list_error" );
				Log.WriteLine( SolbeTec.Core.Utils.eLog.Debug, "Exception (List games) : {0}", e );
			}

			return gamesList;
		}
	}

	public class GXGameInfo
	{
		public string name { get; private set; }
		public string id { get; private set; }
		public string projectId { get; private set; }

		public GXGameInfo( string _name, string _id, string _projectId )
		{
			name = _name;
			id = _id;
			projectId = _projectId;
		}
	}
}

/*
 * Does for GXC mods what the game calls do for games. GXC_Create_MOD posts a live-wallpaper mod
 * tied to the open project's game GUID, and GXC_ListMods walks the mod list page by page. Both
 * read the reply's data object and store each mod as a GXGameInfo keyed by title, with modId used
 * as its id. The server root comes from the gxc_server macro, and every request and message goes
 * through the caller's IOperaGxGMHttpAuthorization.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.FileAPI;
using SolbeTec.GUI.Gadgets.Settings.OperaGxSync;
using SolbeTec.Plugins.Build;
using SolbeTec.Resources;

namespace Build.OperaGX.Services
{
	public static class Mods
	{
		public static bool GXC_Create_MOD( IOperaGxGMHttpAuthorization httpAuth, Dictionary<string, GXGameInfo> gamesList, string gameName, string groupId, out string serverResponse )
		{
			serverResponse = string.Empty;

			if( !OperaGxValidNamesChecker.IsValid( gameName ) )
			{
				httpAuth.Output( "Error: {0}", "invalid_characters_in_name" );
				return false;
			}

			// Links the mod to the open project through the game GUID in its main options, so this
			// relies on ProjectInfo.Current having a loaded project.
			string projectId = ProjectInfo.Current.adapter<GMProjectAdapter>().GetMainOptions().option_gameguid;

			string remoteUrl = MacroExpansion.Expand( "${gxc_server}" );
			string types = "live-wallpaper";

			// name has to be unique, but we can't check that... 
			
			string strPost = String.Format( "{{ \"projectId\": \"{0}\", \"studioId\": \"{1}\", \"title\": \"{2}\", \"types\": [\"{3}\"] }}",
											projectId, groupId, gameName, types );

			if ( httpAuth.Post( remoteUrl, "gms/mods", strPost, null, "GXC Create Mod", out serverResponse ) )
			{
				if ( !string.IsNullOrEmpty( serverResponse ) )
				{
					Dictionary<string, object> returnValues = JsonHelper.DeserializeObject(serverResponse);
					if ( returnValues.ContainsKey("data") )
					{
						Dictionary<string, object> dataValues = returnValues["data"] as Dictionary<string, object>;
						string title = dataValues["title"].ToString();
						string id = dataValues["modId"].ToString();
						string projId = dataValues["projectId"].ToString();
						Log.WriteLine( eLog.Debug, "created mod {0} id {1} projectId {2}", title, id,projId );
						// Dictionary.Add throws when gamesList already holds the returned title,
						// and nothing in this method catches that.
						gamesList.Add( title, new GXGameInfo( title, id, projId ) );
						httpAuth.Output( "operagx_out_mod_created" );
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Asks GXC for the list of the user's mods, one page at a time.
		/// </summary>
		/// <returns>the mods found, keyed by title</returns>
		public static Dictionary<string, GXGameInfo> GXC_ListMods( IOperaGxGMHttpAuthorization httpAuth, out string serverResponse, out bool success )
		{
			bool bFound = true;

			Dictionary<string, GXGameInfo> gamesList = new Dictionary<string, GXGameInfo>();

			serverResponse = string.Empty;
			success = false;

			int pageSize = 1000;
			int iPageNo = 0;

			bool bQuery;

			try
			{

				// Each pass fetches one page of up to 1000 mods. bQuery is reset to true so that
				// the loop ends unless the pagination block below asks for another page.
				do
				{
					bQuery = true;

					string url = MacroExpansion.Expand( "${gxc_server}" );
					string query = String.Format( "gms/mods?pageSize={0}&page={1}", pageSize, iPageNo );
					serverResponse = httpAuth.Get( url, query );
					httpAuth.Output( "opera_gx_out_mod_list" );
					if ( !string.IsNullOrEmpty( serverResponse ) )
					{
						Dictionary<string, object> returnValues = JsonHelper.DeserializeObject(serverResponse);
						if ( returnValues.ContainsKey("data") )
						{
							Dictionary<string, object> data = returnValues["data"] as Dictionary<string, object>;

							if( data != null )
							{
								if( data.ContainsKey( "mods" ) )
								{
									foreach( object m in data[ "mods" ] as System.Collections.IList )
									{
										var mod = m as Dictionary<string, object>;
										string modName = mod["title"].ToString();
										string modId = mod["modId"].ToString();
										string projectId = mod["projectId"].ToString();
										Log.WriteLine( eLog.Debug, "found mod {0} id {1} projectId {2}", modName, modId, projectId );
										gamesList.Add( modName, new GXGameInfo( modName, modId, projectId ) );
									}
								}
					            
								// If the pagination object is missing or malformed, the exception
								// is swallowed here, so bQuery stays true and paging stops after
								// the current page.
								try
								{
									Dictionary<string, object> pagination = data["pagination"] as Dictionary<string, object>;
									int currPage = Convert.ToInt32( pagination[ "currPage" ] );
									int totalPages = Convert.ToInt32( pagination[ "totalPages" ] );

									// Pages count from zero here. With totalPages 3, pages 0 and 1
									// move the counter on and clear bQuery, while page 2 leaves
									// bQuery true and ends the loop.
									if ( iPageNo < ( totalPages - 1 ) )
									{
										iPageNo = iPageNo + 1;
										bQuery = false;
									}
								} catch( Exception )
								{
									// don't need to catch this...
								}
							}

						    // bFound never changes from true, so success becomes true as soon as
						    // any page's reply has a data key, even when that data is not an
						    // object.
						    success = success | bFound;
						}
					}
				} while ( !bQuery );
			}
			catch ( Exception e )
			{
				httpAuth.Output( "operagx_out_mod_list_error" );
				Log.WriteLine( SolbeTec.Core.Utils.eLog.Debug, "Exception (List mods) : {0}", e );
			}

			return gamesList;
		}
	}
}

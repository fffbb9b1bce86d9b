using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.User;

namespace SolbeTec.Plugins.AIAssistant
{
	/// <summary>
	/// Raised with a null entry when a whole chat's content has loaded or an entry was deleted, so
	/// listeners should refresh the full chat rather than one entry.
	/// </summary>
	public delegate void ChatUpdated( GMAIChat _chat, GMAIChatEntry _entry, bool _scrollToEnd );
	public delegate void ChatRenamed( GMAIChat _chat );
	
	/// <summary>Manage access to user and  public chats</summary>
	internal static class ChatManager
	{
		/// <summary>
		/// Replaced once by Initialise, with TestChatService always inserted at index 0 ahead of
		/// the provider's services.
		/// </summary>
		public static IList<IAIChatService> ChatServices { get; private set; } = new List<IAIChatService>();

		public static WeakEventStruct<ChatUpdated>	OnChatUpdated = new WeakEventStruct<ChatUpdated>();
		public static WeakEventStruct<Action>		OnChatsLoaded = new WeakEventStruct<Action>();
		public static WeakEventStruct<Action>		OnChatListChanged = new WeakEventStruct<Action>();
		public static WeakEventStruct<ChatRenamed>	OnChatRenamed = new WeakEventStruct<ChatRenamed>();
		
		/// <summary>
		/// Setting this to true raises OnChatsLoaded and OnChatListChanged, but only on a
		/// false-to-true change; setting false raises nothing.
		/// </summary>
		private static bool	_chatsLoaded = false;
		public static bool ChatsLoaded
		{
			get => _chatsLoaded;
			private set
			{
				// Send Event
				if (value != _chatsLoaded)
				{
					_chatsLoaded = value;

					if ( _chatsLoaded )
					{
						OnChatsLoaded.Throw();
						OnChatListChanged.Throw();
					}
				}
			}
		}

		/// <summary>Cached local chat project (for user chats) </summary>
		private static GMProject?	mLocalProject;

		/// <summary>User chats folder inside user directory </summary>
		private const String		kUserChatDir = "AIChat";

		/// <summary>Request currently in progress</summary>
		private static AIResponse?	mCurrentRequest;

		/// <summary>Set while the local project is being saved</summary>
		private static bool			mbLocalProjSaving			= false;


		// first time init
		private static bool			m_bDoneFirstTimeInit		= false;
		
		private static bool			m_bLocalProjectLoaded		= false;
	

		
		/// <summary>
		/// Safe to call repeatedly: service and event hookup run once per session, while the local
		/// chat project load reruns after each main project close resets m_bLocalProjectLoaded.
		/// </summary>
		public static void Initialise()
		{
			if ( !m_bDoneFirstTimeInit )
			{
				m_bDoneFirstTimeInit = true;

				// Services
				ChatServices = AIChatServiceProvider.GetChatServices();
				// Inserted at index 0 so the test service always comes first in the list.
				ChatServices.Insert( 0, new TestChatService() );

				// Close
				IDE.OnProjectClosed.DoEveryTime(OnMainProjectClosed);

				// User changed
				IDE.OnUserChanged.DoEveryTime(OnUserChanged);
			}

			// Cleared again by OnMainProjectClosed, so the next Initialise loads chats for the
			// newly opened project.
			if ( !m_bLocalProjectLoaded )
			{
				m_bLocalProjectLoaded = true;

				if (ProjectInfo.Current != null)
				{
					LoadLocalChatProject();
				}
				else
				{
					// The project hasn't loaded yet, wait until it loads to load the local chat project
					IDE.OnProjectLoaded.DoOnce(projectLoadedMessage => { LoadLocalChatProject(); });
				}
			}
		}

		/// <summary>
		/// Drops the private chat project with the main project and clears ChatsLoaded, so
		/// WhenChatsLoadedDo callers wait for the next load.
		/// </summary>
		private static void OnMainProjectClosed()
		{
			if ( mLocalProject != null )
			{
				mLocalProject.Delete();
				mLocalProject = null;
			}

			m_bLocalProjectLoaded	= false;
			ChatsLoaded				= false;
		}


		/// <summary>
		/// Private chats belong to one user, so the cached local project is dropped and reloaded
		/// for the new user; a signed-out user keeps ChatsLoaded as it was and sees only shared
		/// chats.
		/// </summary>
		private static void OnUserChanged()
		{
			if (ProjectInfo.Current == null)
			{
				// No project, no logic
				return;
			}
			
			// Unload
			if (mLocalProject != null)
			{
				mLocalProject.Delete();
				mLocalProject = null;
			}
			
			// Raised before reloading so views stop listing the previous user's chats at once,
			// even when no one is now signed in.
			OnChatListChanged.Throw();			// Inform listeners local chats no longer available
			
			if (IDE.CurrentUser.IsLoggedIn)
			{
				// Reload
				ChatsLoaded = false;
				LoadLocalChatProject();
			}
		}

		/// <summary>
		/// Get local chat project path (from user folder)
		/// </summary>
		private static String LocalChatProjectPath
		{
			// One private project per user and main project, e.g.
			// <user_directory>/AIChat/MyGame/MyGame.yyp; requires ProjectInfo.Current to be
			// non-null.
			get { return FileAPIPath.Combine( MacroExpansion.Expand( "${user_directory}" ), kUserChatDir, ProjectInfo.Current!.name, ProjectInfo.Current!.name + ".yyp" );}
		}
	
		/// <summary>
		/// Get AuthorId used to add author to Chat resources when saving them
		/// </summary>
		private static String AuthorId
		{
			// The last segment of the user directory path serves as the author id, so it changes
			// with the signed-in user.
			get { return FileAPIPath.GetFileName( MacroExpansion.Expand( "${user_directory}" ) ); }
		}
		
		
		/// <summary>
		/// Get Local Chats
		/// </summary>
		private static IEnumerable<GMAIChat> LocalChats
		{
			// Empty, not null, when no local project is loaded.
			get { return mLocalProject?.GetResourcesByType<GMAIChat>()?.Select( _x => (GMAIChat)_x ) ?? Enumerable.Empty<GMAIChat>(); }
		}
		
		
		/// <summary>
		/// Get Public Chats
		/// </summary>
		private static IEnumerable<GMAIChat> PublicChats
		{
			get { return ProjectInfo.Current?.GetResourcesByType<GMAIChat>()?.Select( _x => (GMAIChat)_x ) ?? Enumerable.Empty<GMAIChat>(); }
		}
	
	
		/// <summary>
		/// Get the local chat project if under chat login
		/// </summary>
		private static void LoadLocalChatProject()
		{
			// Every path that returns here without loading must still set ChatsLoaded, or
			// WhenChatsLoadedDo callbacks never run; the no-project case is the one exception.
			if (ProjectInfo.Current == null)
			{
				// No Main Project => NoOp
				return;
			}
			
			if (IDE.CurrentUser.IsLoggedIn == false)
			{
				// Not logged in => no chats
				ChatsLoaded = true;
				return;
			}

			// No local project
			String projectFile = LocalChatProjectPath;
			if ( FileIO.CheckFileExists( projectFile ) )
			{
				// Warn that a project is being created/loaded so the project tool is not used
				ProjectInfo.SerialiserDeveloperLeniencyMode = PreferencesManager.GetSetting<bool>( "cloud.General Settings.Debug.DeveloperLeniencyMode" );

				// Load Project on task
				ProjectInfo.LoadProjectOnTask( projectFile, false, 
					_loadSuccess =>
					{
						// Completion is marshalled to the UI loop so mLocalProject and the loaded
						// events change on the UI thread.
						WindowManager.OnPostInput.DoOnce( () =>
														  {
															  // Success
															  mLocalProject = _loadSuccess.Resource as GMProject;
															  ChatsLoaded   = true;
														  } );
					},
					null,																// No Progress bar
					_loadFailure =>
					{
						// Failure
						Log.WriteLine( eLog.Error, "Error loading chat project: '{0}': {1}",
									  projectFile, _loadFailure.SerialiseException.Message );
						
						// Even on failure ChatsLoaded becomes true, so waiters still run and see
						// only shared chats.
						WindowManager.OnPostInput.DoOnce( () => { ChatsLoaded = true; } );
					},
					true,
					Service.VersionChangePermissionDenied,								// Never attempt to upgrade a local user project
					Service.NoVersionChangingWithProjectTool );

				return;
			}
			
			// No chat project so no chats
			ChatsLoaded = true;
		}


		/// <summary>
		/// Runs the action now if chats are loaded, otherwise once on the next load.
		/// </summary>
		public static void WhenChatsLoadedDo( Action _action )
		{
			if ( ChatsLoaded )
			{
				_action.Invoke();
			}
			else
			{
				OnChatsLoaded.DoOnce(() =>
										 {
											 _action.Invoke();
										 } );
			}
		}

		/// <summary>
		/// Private chats come first, then shared ones.
		/// </summary>
		public static IEnumerable<GMAIChat> GetAllChats()
		{
			IEnumerable<GMAIChat> localChats	= LocalChats;
			IEnumerable<GMAIChat> publicChats	= PublicChats;

			return localChats.Concat( publicChats );
		}


		/// <summary>
		/// Returns null when no target project exists or adding fails. Signed-in users get a
		/// private chat; signed-out users write straight into the shared project.
		/// </summary>
		public static GMAIChat? CreateNewChat( String? _displayName = null )
		{
			GMProject? workingProject;
			
			if (IDE.CurrentUser.IsLoggedIn == false)
			{
				// Use main project if not under login
				workingProject = ProjectInfo.Current;
			}
			else
			{
				// Create/use local chat project
				CreateProject();
				workingProject = mLocalProject;
			}

			if (workingProject == null)
			{
				// No local project
				return null;
			}
			
			
			// Create a unique name
			String name;
			ResourceBase? existing;
			// The 8 hex characters of a random GUID give names like "chat_1a2b3c4d"; the loop
			// retries only on a clash within the target project.
			do
			{
				String guid	= Guid.NewGuid().ToString().Substring( 0, 8 );
				name		= "chat_" + guid;
				existing	= workingProject.FindResourceByName( name, typeof(GMAIChat) );
			} while ( existing != null );
			

			// Display name
			string displayName = _displayName ?? Language.GetString( "AIAsst_DefaultNewChatName" );

			// Create
			GMAIChat chat		= GMAIChat.CreateNew( name, displayName, AuthorId, DateTime.UtcNow );

			// Add to project
			bool success = workingProject.AddResourceToProject( chat, workingProject, true );
			if (!success)
			{
				return null;
			}
				
			OnChatListChanged.Throw();
			return chat;
		}

		/// <summary>
		/// Generate an initial chat name from a chat text
		/// </summary>
		public static String MakeInitialChatName( String _text )
		{
			const int MAXLEN	= 32;
			string filteredText	= new String( _text.Where( _c => ! Char.IsControl( _c ) ).ToArray() );
			
			String[] words		= filteredText.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );

			String name			= String.Empty;
			foreach ( string? word in words )
			{
				int wordLen = word.Length;
				// The check does not count the joining space, so a name can reach exactly 32
				// characters.
				if ( name.Length + wordLen < MAXLEN)
				{
					if ( name != String.Empty )
					{
						name += " ";
					}
					name += word;
				}
				else
				{
					// chat is too long
					if ( name.Length > 0 )
					{
						name += "...";
					}
					break;
				}
			}

			if ( name.Length == 0 )
			{
				// Tiny text, so truncate
				name = filteredText.Substring( 0, Math.Min( filteredText.Length, MAXLEN - 3 ) ) + "...";
			}

			return name;
		}

		/// <summary>
		/// Rename chat display name
		/// </summary>
		public static void RenameChat( GMAIChat chat, string newName )
		{
			// Empty names and unchanged names are ignored and raise no event.
			if ( false == string.IsNullOrEmpty( newName ) && newName != chat.displayName )
			{
				// Rename
				chat.displayName = newName;
				OnChatRenamed.Throw( chat );
			}
		}

		public static void DeleteChat(GMAIChat chat)
		{
			DeleteChats( new GMAIChat[] { chat } );
		}

		/// <summary>
		/// Null items are skipped; the list-changed event and analytics fire once per call, even
		/// for an empty list.
		/// </summary>
		public static void DeleteChats(IEnumerable<GMAIChat> chats)
		{
			foreach (GMAIChat chat in chats)
			{
				if (chat != null)
				{
					// Delete from data
					chat.RemoveResourceFromProject();
					chat.Delete();
				}
			}
			
			OnChatListChanged.Throw();
			IDE.LogUsageCountAnalytic( "aiasst_chats_deleted" );
		}


		/// <summary>
		/// Only creates the in-memory project; it is written to disk when saved.
		/// </summary>
		private static void CreateProject()
		{
			if (mLocalProject != null)
			{
				// Local Project already created
				return;
			}

			if ( ProjectInfo.Current == null )
			{
				// Main project not open
				return;
			}
			
			// Create it
			var project = new GMProject()
						  {
							  name = ProjectInfo.Current!.name,
						  };
			mLocalProject = project;		// Auto save below via ResourceBase.Save()
		}

		/// <summary>
		/// Deletes the whole private project folder when no private chats remain, so an empty
		/// project never stays on disk.
		/// </summary>
		public static void SaveLocalProject()
		{
			if ( mLocalProject == null )
			{
				// There is no local project
				return;
			}

			// The local project is saving? - We need to wait
			if ( mbLocalProjSaving )
			{
				// ResourceBase.Save() does over writes itself, but the chats are separate and can be deleted before the project is saved
				return;
			}

			// If there are no local chats the local chat project has (should have) no value
			if ( false == LocalChats.Any() )
			{
				String ? pathToYYP = mLocalProject.pathToYYP;
				
				if ( string.IsNullOrEmpty( pathToYYP ) == false )
				{
					// Delete the local project directory and its contents
					String folder = FileIO.FolderName( pathToYYP );
					
					// Close it
					mLocalProject.Delete();
					mLocalProject = null;

					// Delete it
					FileSystem.DeleteDirectory( folder, null, null, 0, null );
				}
				
				return;
			}

			// Make a note nothing else should try to save the local project
			mbLocalProjSaving = true;
			
			mLocalProject.Save( new ResourceBase.SaveParameters(
																 _sender =>
																 {
																	 // The local project is saved (note: Chat data is saved separately)
																	 mbLocalProjSaving = false;
																 },
																 _progress =>
																 {
																	 // Do nothing
																 },
																 ( _sender, _serialiseException ) =>
																 {
																	 // The local project failed to save (note: Chat data is saved separately)
																	 mbLocalProjSaving = false;
																 }) );
		}


		/// <summary>
		/// Does nothing if the chat content is already loaded; on load it raises a full-chat update
		/// scrolled to the end.
		/// </summary>
		public static void LoadChatContent( GMAIChat chat )
		{
			if ( chat.NeedsLoad )
			{
				chat.LoadContent(() =>
				{
					WindowManager.OnPostInput.DoOnce( () =>
													  {
														  OnChatUpdated.Throw( chat, null, true );
													  } );
				} );
			}
		}


		/// <summary>
		/// The filter argument is not applied; only the sort order is.
		/// </summary>
		public static IEnumerable<GMAIChatEntry> GetChatEntries(GMAIChat _chat, eChatSort sort, eChatFilter filter)
		{
			if (_chat == null)
				return new List<GMAIChatEntry>();

			IEnumerable<GMAIChatEntry> entries = _chat.GetChatEntries(null);

			IEnumerable<GMAIChatEntry> result;
			if (sort == eChatSort.NewLast)
				result = entries.OrderBy(_entry=>_entry.dateTime);
			else
				result = entries.OrderByDescending(_entry => _entry.dateTime);

			return result;
		}

		public static bool IsValidQuery(string query)
		{
			// Fewer than 2 non-space characters is rejected; e.g. " a " fails and "hi" passes.
			if (query == null || query.Trim().Length < 2)
				return false;
			return true;
		}

		public static void SendQuery(string _query, GMAIChat chat, IAIChatService _ai)
		{
			if (chat == null || _ai == null || !IsValidQuery(_query))
				return;

			// The entry is added with no response and shown at once; the answer fills it in later.
			GMAIChatEntry chatEntry =  chat.AddChatEntry(_query, null, AuthorId, DateTime.UtcNow, _ai.FriendlyName, _ai.IsPremium);
			OnChatUpdated.Throw( chat, chatEntry, true );
			
			// Only one request runs at a time; a new query or regenerate cancels the one before,
			// so the earlier entry keeps no response.
			CancelCurrentRequest();
			mCurrentRequest = _ai.SendQuery(_query, (_response, _authSuccess) =>
			{
				WindowManager.OnPostInput.DoOnce( () =>
				                                  {
					                                  string? response = ProcessQueryResponse( _response, _authSuccess );
					                                  if ( response != null )
					                                  {
						                                  chatEntry.response = response;
						                                  OnChatUpdated.Throw( chat, chatEntry, true );
					                                  }
				                                  } );
			});


			IDE.LogUsageCountAnalytic( _ai.IsPremium ? "aiasst_premium_queries" : "aiasst_free_queries" );
		}
		
		
		public static void CancelCurrentRequest()
		{
			if (mCurrentRequest != null)
			{
				mCurrentRequest.Cancel();
				mCurrentRequest = null;
			}
		}

		/// <summary>
		/// Returns null only for a cancelled request; any other failure gives the localised
		/// undelivered text so the entry is not left empty.
		/// </summary>
		private static String? ProcessQueryResponse( AIResponse _response, bool _authSuccess )
		{
			String? ret = null;
			String? error = null;

			if ( _response.State == AIResponseState.Reset )
			{
				// Cancelled - Early out so we don't log or do any analytics logging
				return null;
			}

			// Get debug message
			if (!_authSuccess)
			{
				error = "AIAssistant: Authorization failed";
			}
			else if (_response.State != AIResponseState.Success)
			{
				error = String.Format("AIAssistant Error: {0} : {1}", _response.State, _response.GetResultString());
			}
			else
			{
				ret = _response.Answer;
			}

			// Report debug message
			if (error != null)
			{
				StudioConsole.WriteLine(error);
				Log.WriteLine(eLog.Error, error);

				ret = Language.GetString("AIAsst_Undelivered");
			}

			return ret;
		}
		

		/// <summary>
		/// Reuses the entry's query and replaces the response and its assistant details in place,
		/// without scrolling to the end.
		/// </summary>
		public static void RegenerateResponse(GMAIChat chat, GMAIChatEntry chatEntry, IAIChatService _ai)
		{
			if (chat == null || chatEntry == null || _ai == null)
				return;

			CancelCurrentRequest();
			mCurrentRequest = _ai.SendQuery(chatEntry.query, (_response, _authSuccess) =>
			{
				WindowManager.OnPostInput.DoOnce( () =>
				                                  {
					                                  string? response = ProcessQueryResponse(_response, _authSuccess);
					                                  if (response != null)
					                                  {
						                                  chatEntry.response = response;
						                                  chatEntry.responseFlag = 0;
						                                  chatEntry.assistant    = _ai.FriendlyName;
						                                  chatEntry.aiLevel      = _ai.IsPremium ? 1 : 0;
						                                  OnChatUpdated.Throw( chat, chatEntry, false );
					                                  }
				                                  } );
			} );
			
			IDE.LogUsageCountAnalytic( "aiasst_regen" );
		}

		public static void DeleteChatResponse(GMAIChat chat, GMAIChatEntry chatEntry)
		{
			bool deleted = chat.DeleteChatEntry(chatEntry);
			
			if (deleted)
			{
				OnChatUpdated.Throw( chat, null, false );
			}
		}


		/// <summary>
		/// Any chat not in the cached local project counts as shared, including when no local
		/// project is loaded.
		/// </summary>
		public static bool IsChatShared( GMAIChat _chat )
		{
			if ( mLocalProject != null && _chat.project == mLocalProject )
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// Moves a chat between the private and shared projects. Files are copied before the
		/// resource moves, so a failed copy leaves the chat where it was.
		/// </summary>
		public static void ChangeChatSharing(GMAIChat chat)
		{
			if (IDE.CurrentUser.IsLoggedIn == false || chat == null)
			{
				return;
			}

			GMProject? curProject = chat.project;
			if ( curProject == null )
			{
				Log.WriteLine( eLog.Error, "ChatManager:ChangeChatSharing: null chat.project for " + chat.name + ":" + chat.displayName );
				return;
			}
			
			bool isShared = IsChatShared( chat );
			
			GMProject? mainProject = ProjectInfo.Current;
			String localSaveDir = FileAPIPath.GetDirectoryName( LocalChatProjectPath );
			// Both directories are computed before CreateProject runs, since the local path
			// depends only on the main project name.
			String mainSaveDir  = FileAPIPath.GetDirectoryName( ProjectInfo.Current!.pathToYYP! );

			// Source, Dest and move to
			String sourceDir;
			String destDir;
			GMProject? destProject;
			if ( isShared )
			{
				if (mLocalProject == null)
				{
					// LocalProject may not exist yet
					CreateProject();
				}

				destProject = mLocalProject;
				sourceDir   = mainSaveDir;
				destDir     = localSaveDir;
			}
			else
			{
				destProject = mainProject;
				sourceDir   = localSaveDir;
				destDir     = mainSaveDir;
			}

			String opName = isShared ? "PRIVATE": "PUBLIC";
			String opStr = $"Changing visiblilty for chat: {chat.name}:{chat.displayName} to {opName}";
			try
			{
				// Check the destination project doesn't already contains the chat (it shouldn't) 
				// - if it does this could be user error - the name should be checked first and an error reported to the operator
				ResourceBase? existingChatOnDest = destProject!.FindResourceByName( chat.name, null );
				if ( existingChatOnDest != null )
				{
					// Weird, so report it
					Log.WriteLine( eLog.Error, opStr );
					Log.WriteLine( eLog.Error, "FAILED - chat name already exists on destination project" );

					return;
				}
	
				// Source and destination directories
				String srcDir  = FileAPIPath.Combine( sourceDir, chat.GetDirectory() );
				String dstDir = FileAPIPath.Combine( destDir,  chat.GetDirectory() );
				
				// Move files from source folder to dest
				if (FileIO.CheckFolderExists(srcDir))
				{
					if ( FileIO.CopyFolder(srcDir, dstDir ) )
					{
						// Files were copied so delete the shared ones
						FileSystem.DeleteDirectory( srcDir, null, null, 0, null );
					}
					else
					{
						Log.WriteLine( eLog.Error, opStr );
						Log.WriteLine( eLog.Error, $"FAILED - copying files from '{srcDir}' to '{dstDir}'" );
						
						return;
					}
				}

				// Move chat from old to new project
				curProject.RemoveResourceFromStorage( chat, true );
				curProject.RemoveResource( chat );
				chat.project = null;
				
				destProject.AddResourceToProject( chat, destProject, true );
				
				// Save both projects
				FileIO.RequestProjectSave();
				// Saving the local project also removes its folder when this move left it with no
				// chats.
				SaveLocalProject();
			}
			catch ( Exception e )
			{
				Log.WriteLine( eLog.Error, $"ChatManager:Exception changing visiblilty for chat: {chat.name}:{chat.displayName} to {opName}" );
				Log.WriteLine( eLog.Error, e.ToString() );
			}
		}
	}
}

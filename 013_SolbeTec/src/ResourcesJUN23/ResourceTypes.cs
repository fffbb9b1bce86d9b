/*
 * Defines an AI chat resource whose entries are stored per author in separate content files inside
 * the chat's directory. The chat maps each author id to a content resource that holds a list of
 * entries, and each entry finds its author through its Owner chain, from list to content.
 * LoadContent reads content by scanning the chat's folder, and SaveContent writes it. Save calls
 * SaveContent before the base save, so dirty content files are written first. Entries implement
 * IChangeable by hand, forwarding undo hooks and change notifications to their owner.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;
using GMAdapter;

namespace SolbeTec.ResourcesJUN23
{
	#region GMAIChat

	/// <summary>
	/// AI Chat resource. known as the directory in the .yyp.
	/// </summary>
	[DataContract]
	public class GMAIChat : ResourceBase
	{
		private string mDisplayName;
		private string mCreationTime;
		private string mAuthor;
		private string mLastModified;
		/// <summary>
		/// Tracks whether per-author content has been read from disk; NeedsLoad is true only in the
		/// Unloaded state.
		/// </summary>
		private enum eContentLoadState
		{
			Unloaded,
			Loading,
			Loaded
		}

		private eContentLoadState LoadState
		{
			get;
			set;
		}

		/// <summary>
		/// Keyed by author id; each value is that author's content resource and its entry list.
		/// </summary>
		private Dictionary<string, GMAIChatContent> mChatContent = new Dictionary<string, GMAIChatContent>();

		public override string GetDirectory(string _name = null)
		{
			return FileIO.PathCombine("aichat", _name ?? name ?? string.Empty);
		}

		[DataMember]
		public string displayName
		{
			get
			{
				return Changeable.GetValue(mDisplayName);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mDisplayName, this, "displayName", true);
			}
		}

		[DataMember]
		public string creationTime
		{
			get
			{
				return Changeable.GetValue(mCreationTime);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mCreationTime, this, "creationTime", true);
			}
		}

		[DataMember]
		public string author
		{
			get
			{
				return Changeable.GetValue(mAuthor);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mAuthor, this, "author", true);
			}
		}

		[DataMember]
		public string lastModified
		{
			get
			{
				return Changeable.GetValue(mLastModified);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mLastModified, this, "lastModified", true);
			}
		}
		public DateTime lastModifiedDT
		{
			get
			{
				// A string that fails to parse gives default(DateTime). Values written by
				// AddChatEntry and CreateNew use the invariant "G" format, which matches this
				// parse.
				DateTime.TryParse( lastModified, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out var dateTime );
				return dateTime;
			}
		}

		public bool NeedsLoad
		{
			get
			{
				return LoadState == eContentLoadState.Unloaded;
			}
		}

		public IEnumerable<GMAIChatEntry> GetChatEntries( string _authorId )
		{
			// With an author id, returns that author's list, or null if the author has no content;
			// with null, returns a new list joining every author's entries.
			List<GMAIChatEntry> chatEntries = null;
			if ( _authorId != null ) {
				if ( mChatContent.TryGetValue( _authorId, out var content ) ) {
					return content.chatEntries;
				}
			} else {
				chatEntries = new List<GMAIChatEntry>();
				foreach ( var content in mChatContent.Values ) {
					chatEntries.AddRange( content.chatEntries );
				}
			}
			return chatEntries;
		}

		public GMAIChatEntry AddChatEntry( string query, string response, string authorId, DateTime dt, string assistantName, bool smartAssistant )
		{
			// The first entry for an author creates its content resource, named by the author id
			// and parented to this chat.
			if ( !mChatContent.TryGetValue( authorId, out var content ) ) {
				content = new GMAIChatContent();
				content.name = authorId;
				content.parent = this;
				mChatContent[ authorId ] = content;
			}

			GMAIChatEntry chatEntry = new GMAIChatEntry();
			var dtString = dt.ToString( "G", DateTimeFormatInfo.InvariantInfo );
			chatEntry.query = query;
			chatEntry.response = response;
			chatEntry.timestamp = dtString;
			chatEntry.assistant = assistantName;
			// aiLevel records the assistant kind as 1 for the smart assistant and 0 otherwise.
			chatEntry.aiLevel = smartAssistant ? 1 : 0;
			// The chat's lastModified gets the same invariant string as the entry's timestamp.
			lastModified = dtString;

			content.chatEntries.Add( chatEntry );
			return chatEntry;
		}

		public bool DeleteChatEntry( GMAIChatEntry chatEntry )
		{
			// The author comes from the entry's Owner chain, so an entry with no Owner set gives
			// null and the method returns false.
			if ( chatEntry?.author is { } author ) {
				if ( mChatContent.TryGetValue( author, out var content ) ) {
					if ( content.chatEntries.Remove( chatEntry ) ) {
						return true;
					}
				}
			}
			return false;
		}

		public static GMAIChat CreateNew( string name, string displayName, string authorId, DateTime dt )
		{
			GMAIChat chat = new GMAIChat();
			var dtString = dt.ToString( "G", DateTimeFormatInfo.InvariantInfo );
			chat.name = name;
			chat.displayName = displayName;
			chat.author = authorId;
			chat.creationTime = dtString;
			chat.lastModified = dtString;
			// A new chat starts Loaded, so NeedsLoad is false and no disk scan is expected for it.
			chat.LoadState = eContentLoadState.Loaded;
			return chat;
		}

		// List content methods
		public override void Save( OnLoadSaveSuccess _onSuccess,
								   OnLoadSaveUpdate _onUpdate,
								   OnLoadSaveFailed _onFailed )
		{
			// Content files are written before the chat itself is saved.
			SaveContent();
			base.Save( _onSuccess, _onUpdate, _onFailed );
		}

		public void LoadContent( Action _onComplete )
		{
			// LoadState passes through Loading while the scan runs synchronously, and then becomes
			// Loaded.
			LoadState = eContentLoadState.Loading;
			string pathname = GetPath();
			string folderName = Path.Combine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(null) );
			string[] fileInfo = FileIO.GetFileNamesFromFolder( folderName );
			foreach ( var filename in fileInfo ) {
				var fileBasename = Path.GetFileName(filename);
				// Only .yy files count, and the file whose name equals GetPath()'s result is
				// skipped so it is not read as author content.
				if (fileBasename.EndsWith(".yy") && fileBasename != pathname) {
					// The dictionary key is the file name without its extension, not the name
					// stored in the file.
					var authorId = Path.GetFileNameWithoutExtension(fileBasename);
					GMAIChatContent content = null;
					try {
						string data = FileIO.ReadTextFile(filename);
						if (data != null) {
							// Data that is not a GMAIChatContent becomes null and is skipped; read
							// or parse exceptions are logged and that file is skipped.
							content = JsonConvert.DeserializeObject<ResourceBase>(data, JSONSerialiseInfo.DefaultSettings) as GMAIChatContent;
						}
					} catch (Exception e) {
						MessageIO.ShowDebugInfo($"Exception loading aichat content file:'{filename}' :{e.Message}");
					}
					if (content != null) {
						// The parent is set before PostDeserialise so the content can reach this
						// chat and its project.
						content.parent = this;
						content.PostDeserialise(project);
						mChatContent[authorId] = content;
					}
				}
			}
			LoadState = eContentLoadState.Loaded;
			_onComplete?.Invoke();
		}

		public void SaveContent()
		{
			foreach ( var content in mChatContent.Values ) {
				// Only content marked dirty is serialised and written.
				if ( content.isDirty ) {
					var serialiser = JSONSerialiseInfo.DefaultSerialiser;
					StringWriter w = new StringWriter( new StringBuilder( 256 ), System.Globalization.CultureInfo.InvariantCulture );
					var jw = new ResourceWriter( content, w );

					// content.path is relative, so it is joined to the folder holding the project
					// file.
					string path = Path.Combine( FileIO.FolderName( ProjectInfo.GetProjectPath( project ) ), content.path );
					string data = String.Empty;
					try {
						jw.Formatting = Formatting.Indented;
						serialiser.Serialize( jw, content );
						data = w.ToString();
						w.Close();
						w.Dispose();

						// The target folder is created first so that a new author's file can be
						// written.
						FileIO.CreateFolder( FileIO.FolderName( path ) );
						if ( !FileIO.WriteTextFile( path, data ) )
							continue;
					} catch ( Exception e ) {
						MessageIO.ShowDebugInfo( "Exception saving resource: " + data + e.Message );
						continue;
					}
					// The dirty flag is cleared only when writing succeeded, so a failed save is
					// tried again on the next save.
					content.isDirty = false;
				}
			}
		}
	}
	#endregion // GMAIChat

	#region GMAIChatContent

	/// <summary>
	/// AI Chat Content resource. known as the directory in the .yyp.
	/// </summary>
	[DataContract]
	public class GMAIChatContent : ResourceBase
	{
		public override string GetDirectory(string _name = null)
		{
			// With no name given, the parent chat's name is used, so content files sit in the
			// chat's aichat folder.
			return FileIO.PathCombine("aichat", _name ?? parent?.name ?? string.Empty);
		}

		public override bool HasOwnDirectory()
		{
			return false;
		}

		/// <summary>
		/// The content's name holds the author id, set by AddChatEntry or read back from the file.
		/// </summary>
		public string author => name;

		[DataMember]
		public ResourceList<GMAIChatEntry> chatEntries
		{
			get
			{
				return this.GetValue(mChatEntries, "chatEntries");
			}

			set
			{
				this.SetValueAndAlwaysThrowChange(value, ref mChatEntries, "chatEntries");
			}
		}

		private ResourceList<GMAIChatEntry> mChatEntries = new ResourceList<GMAIChatEntry>();

		protected override void SetIChangeableOwners()
		{
			base.SetIChangeableOwners();

			if ( chatEntries != null ) {
				chatEntries.Owner = this;
				// Each entry's Owner becomes the list and the list's Owner becomes this content;
				// GMAIChatEntry.author depends on both links.
				foreach ( var x in chatEntries ) {
					x.Owner = chatEntries;
				}
			}
		}
	}
	#endregion // GMAIChatContent

	#region GMAIChatEntry
	[DataContract]
	public class GMAIChatEntry : IChangeable
	{
		public enum eResponseFlag
		{
			None, 
			Inaccurate, 
			Unhelpful, 
			Offensive
		}

		private string mTimestamp;
		private string mAssistant;
		private int mAILevel;
		private string mQuery;
		private string mResponse;
		private eResponseFlag mResponseFlag;

		[DataMember]
		public string timestamp
		{
			get
			{
				return Changeable.GetValue(mTimestamp);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mTimestamp, this, "timestamp", true);
			}
		}

		public DateTime dateTime
		{
			get
			{
				DateTime.TryParse( timestamp, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out var dateTime );
				return dateTime;
			}
		}

		public string author
		{
			get
			{
				// Goes from entry to list to content and returns the content's name, which is the
				// author id; without an owner this is null.
				return ( Owner?.Owner as ResourceBase )?.name;
			}
		}

		[DataMember]
		public string assistant
		{
			get
			{
				return Changeable.GetValue(mAssistant);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mAssistant, this, "assistant", true);
			}
		}

		[DataMember]
		public int aiLevel
		{
			get
			{
				return Changeable.GetValue(mAILevel);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mAILevel, this, "aiLevel", true);
			}
		}

		[DataMember]
		public string query
		{
			get
			{
				return Changeable.GetValue(mQuery);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mQuery, this, "query", true);
			}
		}

		[DataMember]
		public string response
		{
			get
			{
				return Changeable.GetValue(mResponse);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mResponse, this, "response", true);
			}
		}

		[DataMember]
		public eResponseFlag responseFlag
		{
			get
			{
				return Changeable.GetValue(mResponseFlag);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref mResponseFlag, this, "responseFlag", true);
			}
		}

		public bool IsFlagged
		{
			get
			{
				return responseFlag != eResponseFlag.None;
			}
		}

		#region IChangeable code

		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner
		{
			get;
			set;
		}

		/// <summary>
		/// Maps property names to the callbacks registered for them through StartWatchingForChange.
		/// </summary>
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		bool IChangeable.EventsSuppressed { get; set; }

		void IChangeable.PreUndo()
		{
			Owner?.PreUndo();
		}

		object IChangeable.Undo()
		{
			// The entry returns itself from Undo and Redo; the Pre and Post hooks pass control to
			// the owner.
			return this;
		}

		void IChangeable.PostUndo()
		{
			Owner?.PostUndo();
		}

		void IChangeable.PreRedo()
		{
			Owner?.PreRedo();
		}

		object IChangeable.Redo()
		{
			return this;
		}

		void IChangeable.PostRedo()
		{
			Owner?.PostRedo();
		}

		void IChangeable.StoreUndoCommand( IUndoCommand _cmd )
		{
			// A null command is dropped; any other command is forwarded to the owner, if there is
			// one.
			if ( _cmd == null )
				return;

			Owner?.StoreUndoCommand( _cmd );
		}

		public void Throw_Change( [System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true )
		{
			// With no explicit object, this entry is reported as the changed object.
			if ( _object == null )
				_object = this;

			// Local watchers are notified first, and then the same change bubbles up through the
			// owner chain to the content resource.
			Changeable.ThrowChangeIn( watchedProperties, _property, _object );

			Owner?.Throw_Change( _property, _object, _setDirty );
		}

		void IChangeable.StartWatchingForChange( ChangedEventCallback _callback, string _property )
		{
			Changeable.StartWatchingForChangeIn( watchedProperties, _callback, _property );
		}

		void IChangeable.StopWatchingForChange( ChangedEventCallback _callback, string _property )
		{
			Changeable.StopWatchingForChangeIn( watchedProperties, _callback, _property );
		}

		#endregion // IChangeable code
	}

	#endregion // GMAIChatEntry
}

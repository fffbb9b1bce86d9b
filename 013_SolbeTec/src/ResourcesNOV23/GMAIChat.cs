/*
 * Stores an AI chat history as a resource whose entries are split into one content group per
 * author id, and each group is written to its own ".yy" file in the chat's "aichat" folder.
 * GMAIChat keeps a map from author id to GMAIChatContent. AddChatEntry creates the group on first
 * use and appends a GMAIChatEntry stamped with an invariant-culture "G" timestamp, which also
 * becomes the chat's lastModified. LoadContent reads the group files on demand, and NeedsLoad
 * reports whether that is still needed. Save writes the dirty group files before the base save.
 * Entries pass their changes and undo commands up through their owning list to the group resource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMAIChat : ResourceBase
    {
        /// <summary>
        /// Backing fields for the serialised properties below; creationTime and lastModified hold
        /// invariant "G" text, not DateTime values.
        /// </summary>
        string mDisplayName;
        string mCreationTime;
        string mAuthor;
        string mLastModified;

        /// <summary>
        /// The chat's folder is "aichat/&lt;name&gt;", which LoadContent scans;
        /// GMAIChatContent.GetDirectory falls back to its parent's name, so group files resolve to
        /// this same folder.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("aichat", _name ?? name ?? string.Empty);
        }

        [DataMember]
        public string displayName
        {
            get { return Changeable.GetValue(mDisplayName); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mDisplayName, this, nameof(displayName), true); }
        }

        [DataMember]
        public string creationTime
        {
            get { return Changeable.GetValue(mCreationTime); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mCreationTime, this, nameof(creationTime), true); }
        }

        [DataMember]
        public string author
        {
            get { return Changeable.GetValue(mAuthor); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mAuthor, this, nameof(author), true); }
        }

        [DataMember]
        public string lastModified
        {
            get { return Changeable.GetValue(mLastModified); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mLastModified, this, nameof(lastModified), true); }
        }

        /// <summary>
        /// Recomputed by parsing on every read; no parsed value is cached.
        /// </summary>
        public DateTime lastModifiedDT
        {
            get
            {
                // An unparsable or empty value gives DateTime.MinValue. Parsing uses the invariant
                // culture, the same culture the values are written with.
                DateTime.TryParse( lastModified, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out DateTime result );
                return result;
            }
        }

        /// <summary>
        /// Loading is set only while LoadContent runs; NeedsLoad tests only for Unloaded, so a chat
        /// that is Loading or Loaded reports that no load is needed.
        /// </summary>
        enum eContentLoadState
        {
            Unloaded,
            Loading,
            Loaded
        }

        eContentLoadState LoadState { get; set; } = eContentLoadState.Unloaded;
        public bool NeedsLoad => LoadState == eContentLoadState.Unloaded;

        /// <summary>
        /// Not serialised with the chat, so groups persist only through SaveContent. Keys are
        /// author ids in AddChatEntry but file names without ".yy" in LoadContent, so a loaded
        /// group is found by author only when its file is named after that author.
        /// </summary>
        Dictionary<string, GMAIChatContent> mChatContent = new Dictionary<string, GMAIChatContent>();

        /// <summary>
        /// With an author id, returns that author's live list, or null if the author has no group;
        /// with null, builds a new list joining every group in dictionary order, e.g. authors with
        /// 2 and 3 entries give a new list of 5.
        /// </summary>
        public IEnumerable<GMAIChatEntry> GetChatEntries( string _authorId )
        {
            List<GMAIChatEntry> rlist = null;

            if( _authorId != null )
            {
                if(mChatContent.TryGetValue( _authorId, out GMAIChatContent chatContents ) == true )
                {
                    return chatContents.chatEntries;
                }
            }
            else
            {
                // Return all chat entries regardless of the author
                rlist = new List<GMAIChatEntry>();
                foreach( var content in mChatContent.Values )
                    rlist.AddRange( content.chatEntries );
                
            }

            // Still null here when an author id was given but has no group.
            return rlist;
        }

        /// <summary>
        /// A new group is named after the author and parented to this chat, so its folder and
        /// author lookups resolve. A null authorId makes Dictionary.TryGetValue throw
        /// ArgumentNullException. smartAssistant maps to aiLevel 1, otherwise 0.
        /// </summary>
        public GMAIChatEntry AddChatEntry( string query, string response, string authorId, DateTime dt, string assistantName, bool smartAssistant )
        {
            if(mChatContent.TryGetValue( authorId, out GMAIChatContent content ) == false )
            {
                content = new GMAIChatContent();
                content.name = authorId;
                content.parent = this;
                mChatContent[authorId] = content;
            }

            var chatEntry = new GMAIChatEntry();
            // The invariant "G" pattern is the format that lastModifiedDT and
            // GMAIChatEntry.dateTime parse back with the same culture.
            string ts = dt.ToString( "G", DateTimeFormatInfo.InvariantInfo );
            chatEntry.query = query;
            chatEntry.response = response;
            chatEntry.timestamp = ts;
            chatEntry.assistant = assistantName;
            chatEntry.aiLevel = smartAssistant ? 1 : 0;
            // The chat takes the entry's exact timestamp string, so lastModified follows the dt
            // passed in, not the current clock.
            lastModified = ts;
            content.chatEntries.Add( chatEntry );

            return chatEntry;
        }

        /// <summary>
        /// The group is found through the entry's author, the name of the resource two owners up. A
        /// null entry, or one not linked into a list, has no author and gives false, as does an
        /// entry missing from its author's list.
        /// </summary>
        public bool DeleteChatEntry( GMAIChatEntry chatEntry )
        {
            string authorId = chatEntry?.author;
            if( authorId != null && mChatContent.TryGetValue( authorId, out GMAIChatContent content ) )
            {
                if( content.chatEntries.Remove( chatEntry ) == true )
                {
                    // Found content and removed the item from it, return true to indicate success
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// creationTime and lastModified get the same invariant "G" string made from dt.
        /// </summary>
        public static GMAIChat CreateNew( string name, string displayName, string authorId, DateTime dt )
        {
            var chat = new GMAIChat();
            var ts = dt.ToString( "G", DateTimeFormatInfo.InvariantInfo );
            chat.name = name;
            chat.displayName = displayName;
            chat.author = authorId;
            chat.creationTime = ts;
            chat.lastModified = ts;
            chat.LoadState = eContentLoadState.Loaded;  // mark as loaded by default to block file reads
            return chat;
        }

        /// <summary>
        /// Group files are written first, then the chat's own resource; failures in SaveContent are
        /// only shown as debug info and do not stop the base save.
        /// </summary>
        public override void Save(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            SaveContent();

            base.Save( _onSuccess, _onUpdate, _onFailed );
        }

        /// <summary>
        /// Runs synchronously: it reads every ".yy" file in the chat's folder except the chat's
        /// own, and stores each as a group keyed by file name without extension, replacing any
        /// group already under that key. For example, a folder holding the chat's file and
        /// "user1.yy" adds one group, "user1". _onComplete runs once at the end, even if some files
        /// failed.
        /// </summary>
        public void LoadContent(Action _onComplete)
        {
            LoadState = eContentLoadState.Loading;

            // Compared below with each file's bare name, so the chat's own file is not read as a
            // group.
            string thisFileName = GetPath();

            var files = FileIO.GetFileNamesFromFolder( Path.Combine( FileIO.FolderName( ProjectInfo.GetProjectPath( project ) ), GetDirectory() ) );
            foreach( var file in files )
            {
                var fileName = Path.GetFileName( file );
                if( fileName.EndsWith( ".yy" ) == false )
                    continue; // we can safely skip the file, it's definitely not a format we know how to load

                if( fileName == thisFileName )
                    continue; // we can safely ignore this file, it will have already been loaded

                var chatGroup = Path.GetFileNameWithoutExtension( fileName );

                GMAIChatContent chatContent = null;

                try
                {
                    var content = FileIO.ReadTextFile( file );
                    if( content != null )
                    {
                        // The file is read as a ResourceBase and cast, so a file holding another
                        // resource type gives null and is skipped without a message; read or parse
                        // exceptions are shown as debug info and the file skipped.
                        chatContent = JsonConvert.DeserializeObject<ResourceBase>( content, JSONSerialiseInfo.DefaultSettings ) as GMAIChatContent;
                    }
                }
                catch( Exception ex )
                {
                    MessageIO.ShowDebugInfo( string.Format( "Exception loading aichat content file:'{0}' :{1}", file, ex.Message ) );
                }

                if( chatContent != null )
                {
                    // parent is set before PostDeserialise, so anything it does that reads parent,
                    // such as GetDirectory, sees this chat.
                    chatContent.parent = this;
                    chatContent.PostDeserialise( project );
                    mChatContent[chatGroup] = chatContent;
                }
            }

            LoadState = eContentLoadState.Loaded;

            _onComplete?.Invoke();
        }
        /// <summary>
        /// Only groups with isDirty set are written: each is serialised as indented JSON to
        /// content.path under the project folder, and its folder is created first.
        /// </summary>
        public void SaveContent()
        {
            // Write all modified resources into a file per resource group
            foreach( var content in mChatContent.Values )
            {
                if( content.isDirty == true )
                {
                    var Serialiser = JSONSerialiseInfo.DefaultSerialiser;
                    // An invariant-culture writer keeps the JSON text the same whatever the
                    // machine's locale.
                    StringWriter Buffer = new StringWriter( new StringBuilder( 256 ), CultureInfo.InvariantCulture );
                    ResourceWriter Writer = new ResourceWriter( content, Buffer );

                    string path = Path.Combine( FileIO.FolderName( ProjectInfo.GetProjectPath( project ) ), content.path );
                    String Content = string.Empty;

                    try
                    {
                        Writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                        Serialiser.Serialize( Writer, content );
                        Content = Buffer.ToString();
                        Buffer.Close();
                        Buffer.Dispose();
                        FileIO.CreateFolder( FileIO.FolderName( path ) );
                        if( FileIO.WriteTextFile( path, Content ) )
                            content.isDirty = false;
                    }
                    catch( Exception e )
                    {
                        // Content is still empty if serialisation threw before ToString, so the
                        // message then carries only the exception text.
                        MessageIO.ShowDebugInfo( "Exception saving resource: " + Content + e.Message );
                    }

                    // The dirty flag is cleared only after a successful write, so a failed save is
                    // retried on the next save.
                }
            }
        }
    }

    /// <summary>
    /// One author's group of entries: its name is the author id, which author returns, and its
    /// parent is the owning chat; it reports having no directory of its own.
    /// </summary>
    [DataContract]
    public class GMAIChatContent : ResourceBase
    {
        public override string GetDirectory( string _name = null )
        {
            // Falls back to the parent chat's name, so group paths sit in the chat's own folder.
            return FileIO.PathCombine( "aichat", _name ?? parent?.name ?? string.Empty );
        }

        public override bool HasOwnDirectory()
        {
            return false;
        }

        public string author { get { return name; } }

        [DataMember]
        public ResourceList< GMAIChatEntry > chatEntries
        {
            get { return this.GetValue( mChatEntries ); }
            set { this.SetValueAndAlwaysThrowChange( value, ref mChatEntries ); }
        }

        ResourceList< GMAIChatEntry > mChatEntries = new ResourceList< GMAIChatEntry >();

        /// <summary>
        /// Builds the chain entry → list → content that GMAIChatEntry.author walks and that entry
        /// changes and undo commands are forwarded along.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();

            if( chatEntries != null )
            {
                chatEntries.Owner = this;
                foreach( var entry in chatEntries )
                    entry.Owner = chatEntries;
            }
        }
    }
    /// <summary>
    /// One query and response with a timestamp, assistant name, aiLevel and a user flag.
    /// IChangeable is implemented by hand: the entry notifies its own watchers, then passes
    /// changes, undo steps and undo commands to its Owner.
    /// </summary>
    [DataContract]
    public class GMAIChatEntry : IChangeable
    {
        /// <summary>
        /// Callbacks per property name, added and removed through the watch methods and fired by
        /// Throw_Change.
        /// </summary>
        readonly Dictionary< string, List< ChangedEventCallback > > watchedProperties = new Dictionary< string, List< ChangedEventCallback > >();
        string mTimestamp;
        string mAssistant;
        int mAILevel;
        string mQuery;
        string mResponse;

        [DataMember]
        public string timestamp
        {
            get { return Changeable.GetValue( mTimestamp ); }
            set { Changeable.SetValueAndThrowChangeIn( value, ref mTimestamp, this, nameof( timestamp ), true ); }
        }

        public DateTime dateTime
        {
            get
            {
                // Parsed with the same invariant culture the timestamp was written with; an empty
                // or unparsable value gives DateTime.MinValue.
                DateTime.TryParse( timestamp, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out DateTime result );
                return result;
            }
        }

        /// <summary>
        /// Owner is the list and its Owner the group whose name is the author id; this stays null
        /// until the owners are linked.
        /// </summary>
        public string author { get { return ( Owner?.Owner as ResourceBase )?.name; } }

        [DataMember]
        public string assistant
        {
            get { return Changeable.GetValue( mAssistant ); }
            set { Changeable.SetValueAndThrowChangeIn( value, ref mAssistant, this, nameof( assistant ), true ); }
        }

        [DataMember]
        public int aiLevel
        {
            get { return Changeable.GetValue( mAILevel ); }
            set { Changeable.SetValueAndThrowChangeIn( value, ref mAILevel, this, nameof( aiLevel ), true ); }
        }

        [DataMember]
        public string query
        {
            get { return Changeable.GetValue( mQuery ); }
            set { Changeable.SetValueAndThrowChangeIn( value, ref mQuery, this, nameof( query ), true ); }
        }

        [DataMember]
        public string response
        {
            get { return Changeable.GetValue( mResponse ); }
            set { Changeable.SetValueAndThrowChangeIn( value, ref mResponse, this, nameof( response ), true ); }
        }

        /// <summary>
        /// None is the default value, so IsFlagged stays false until a flag is set.
        /// </summary>
        public enum eResponseFlag { None, Inaccurate, Unhelpful, Offensive }
        eResponseFlag mResponseFlag;

        [DataMember]
        public eResponseFlag responseFlag
        {
            get { return Changeable.GetValue( mResponseFlag ); }
            set { Changeable.SetValueAndThrowChangeIn( value, ref mResponseFlag, this, nameof( responseFlag ), true ); }
        }

        public bool IsFlagged => responseFlag != eResponseFlag.None;


        // IChangeable implementation required when a Save Command is used with its Execution's required
        // static Do-Undo-Redo functions.
        [UndoDisable]
        [Inspector23.InspectableIgnore]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }
        bool IChangeable.EventsSuppressed { get; set; }
        void IChangeable.PreUndo() { Owner?.PreUndo(); }
        /// <summary>
        /// Undo and Redo return the entry itself, while the pre and post hooks go to the Owner.
        /// </summary>
        object IChangeable.Undo() { return this; }
        void IChangeable.PostUndo() { Owner?.PostUndo(); }

        void IChangeable.PreRedo() { Owner?.PreRedo(); }
        object IChangeable.Redo() { return this; }
        void IChangeable.PostRedo() { Owner?.PostRedo(); }
        // our owner generally is a meaningless structure such as a list, so we need to make sure it is being
        // passed to its parents has well as itself.
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // Null commands are dropped; others are passed on only if there is an Owner.
            if (_cmd == null)
                return;

            Owner?.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// Local watchers fire first, then the same property, object and dirty flag go up the
        /// chain, so every level sees the original entry as _object. For example, setting query
        /// notifies watchers of "query" here, then the list, then the group.
        /// </summary>
        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null)
                _object = this;

            // first send a change directly to any of our change callbacks
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);

            Owner?.Throw_Change(_property, _object, _setDirty);
        }
        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }
    }
}

/*
 * Represents a saved AI chat as a resource. Its header (display name, author, creation and
 * last-modified timestamps) is serialised with the resource itself. The conversation is kept per
 * author in separate content objects, one file each, inside the chat's own folder. A chat starts
 * Unloaded unless made with CreateNew, and LoadContent reads the per-author files into the
 * in-memory map. AddChatEntry and DeleteChatEntry edit that map, and Save writes dirty content
 * files through SaveContent before the base resource save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMAIChat : ResourceBase
    {
        private string mDisplayName;
        private string mCreationTime;
        private string mAuthor;
        private string mLastModified;

        /// <summary>
        /// Keyed by author id. It is not a data member, so it is filled only by LoadContent or
        /// AddChatEntry and written only by SaveContent, never as part of the chat's own file.
        /// </summary>
        private readonly Dictionary<string, GMAIChatContent> mChatContent = new Dictionary<string, GMAIChatContent>();

        public override string GetDirectory(string _name = null)
        {
            // With no argument the chat's own name is used, giving "aichat/<name>". Content
            // objects resolve to this same folder through their parent.
            return FileIO.PathCombine("aichat", _name ?? name ?? string.Empty);
        }

        [  DataMember]
        public string displayName
        {
            get { return Changeable.GetValue(mDisplayName); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mDisplayName, this, "displayName", true); }
        }

        [  DataMember]
        public string creationTime
        {
            get { return Changeable.GetValue(mCreationTime); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mCreationTime, this, "creationTime", true); }
        }

        [  DataMember]
        public string author
        {
            get { return Changeable.GetValue(mAuthor); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mAuthor, this, "author", true); }
        }

        [  DataMember]
        public string lastModified
        {
            get { return Changeable.GetValue(mLastModified); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mLastModified, this, "lastModified", true); }
        }

        public DateTime lastModifiedDT
        {
            get
            {
                // A string that fails to parse, including null, leaves dt at default(DateTime), so
                // callers get DateTime.MinValue rather than an exception.
                DateTime.TryParse(lastModified, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out DateTime dt);
                return dt;
            }
        }

        private enum eContentLoadState
        {
            Unloaded,
            Loading,
            Loaded
        }

        /// <summary>
        /// Defaults to Unloaded for instances built by deserialisation; within this class only
        /// CreateNew and LoadContent change it.
        /// </summary>
        private eContentLoadState LoadState { get; set; }

        public Boolean NeedsLoad => LoadState == eContentLoadState.Unloaded;

        /// <summary>
        /// Returns null when an author id is given but that author has no content. A null id merges
        /// every author's entries into a new list, in dictionary enumeration order.
        /// </summary>
        public IEnumerable<GMAIChatEntry> GetChatEntries(string _authorId)
        {
            List<GMAIChatEntry> result = null;
            if (_authorId != null)
            {
                if (mChatContent.TryGetValue(_authorId, out GMAIChatContent content))
                {
                    return content.chatEntries;
                }
            }
            else
            {
                result = new List<GMAIChatEntry>();
                foreach (var content in mChatContent.Values)
                {
                    result.AddRange(content.chatEntries);
                }
            }
            return result;
        }

        public GMAIChatEntry AddChatEntry(string query, string response, string authorId, DateTime dt, string assistantName, bool smartAssistant)
        {
            // The author's content object is created on first use and given this chat as its
            // parent, so its GetDirectory resolves to this chat's folder.
            if (!mChatContent.TryGetValue(authorId, out GMAIChatContent content))
            {
                content = new GMAIChatContent();
                content.name = authorId;
                content.parent = this;
                mChatContent[authorId] = content;
            }

            GMAIChatEntry entry = new GMAIChatEntry();
            // Invariant "G" gives the MM/dd/yyyy HH:mm:ss pattern, which lastModifiedDT and the
            // entry's dateTime parse back with the same culture.
            var timestamp = dt.ToString("G", DateTimeFormatInfo.InvariantInfo);

            entry.query = query;
            entry.response = response;
            entry.timestamp = timestamp;
            entry.assistant = assistantName;
            entry.aiLevel = smartAssistant ? 1 : 0;

            // After an add, the chat's lastModified equals the new entry's timestamp string
            // exactly.
            lastModified = timestamp;
            content.chatEntries.Add(entry);

            return entry;
        }

        public Boolean DeleteChatEntry(GMAIChatEntry chatEntry)
        {
            // The author is read from the entry's owner chain, not stored on the entry. A null
            // entry, or one whose owners are not set, yields false.
            string author = chatEntry?.author;
            if (author != null)
            {
                if (mChatContent.TryGetValue(author, out GMAIChatContent content))
                {
                    if (content.chatEntries.Remove(chatEntry))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static GMAIChat CreateNew(string name, string displayName, string authorId, DateTime dt)
        {
            GMAIChat resource = new GMAIChat();

            var timestamp = dt.ToString("G", DateTimeFormatInfo.InvariantInfo);

            resource.name = name;
            resource.displayName = displayName;
            resource.author = authorId;
            resource.creationTime = timestamp;
            resource.lastModified = timestamp;

            // A new chat has no content files yet, so it is marked Loaded and NeedsLoad reports
            // false.
            resource.LoadState = eContentLoadState.Loaded;

            return resource;
        }

        public override void Save(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            // Per-author content files are written first, so a single Save call flushes them along
            // with the chat itself.
            SaveContent();
            base.Save(_onSuccess, _onUpdate, _onFailed);
        }

        public void LoadContent(Action _onComplete)
        {
            // Runs synchronously; _onComplete is invoked only after the state has been set to
            // Loaded.
            LoadState = eContentLoadState.Loading;

            var anchorPath = GetPath(null);
            var folderPath = Path.Combine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(null));
            foreach (var filename in FileIO.GetFileNamesFromFolder(folderPath))
            {
                var filenameShort = Path.GetFileName(filename);
                // Every other .yy file in the folder is treated as one author's content, with the
                // author id taken from the file name without its extension. The file named like
                // this chat's GetPath is skipped.
                if (filenameShort.EndsWith(".yy") && filenameShort != anchorPath)
                {
                    var entryAuthor = Path.GetFileNameWithoutExtension(filenameShort);

                    GMAIChatContent chatContent = null;
                    try
                    {
                        var json = FileIO.ReadTextFile(filename);
                        if (json != null)
                        {
                            // Deserialised as a ResourceBase. A file of any other resource type
                            // gives null from the cast and is dropped silently, while read or
                            // parse exceptions are only reported as debug info.
                            chatContent = JsonConvert.DeserializeObject<ResourceBase>(json, JSONSerialiseInfo.DefaultSettings) as GMAIChatContent;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageIO.ShowDebugInfo($"Exception loading aichat content file:'{filename}' :{ex.Message}");
                    }

                    if (chatContent != null)
                    {
                        // Parent is set before PostDeserialise so the content resolves its
                        // directory from this chat. A later file for the same author replaces the
                        // earlier entry.
                        chatContent.parent = this;
                        chatContent.PostDeserialise(project);
                        mChatContent[entryAuthor] = chatContent;
                    }
                }
            }

            LoadState = eContentLoadState.Loaded;
            _onComplete?.Invoke();
        }

        public void SaveContent()
        {
            foreach (var chatContent in mChatContent.Values)
            {
                // Only dirty content is serialised; clean authors' files are not rewritten.
                if (chatContent.isDirty)
                {
                    JsonSerializer s = JSONSerialiseInfo.DefaultSerialiser;

                    StringWriter sw = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
                    ResourceWriter resourcewriter = new ResourceWriter(chatContent, sw);
                    // The target is the project folder joined with the content's own path.
                    var saveFilename = Path.Combine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), chatContent.path);

                    string JSON = string.Empty;
                    try
                    {
                        resourcewriter.Formatting = Formatting.Indented;
                        s.Serialize(resourcewriter, chatContent);
                        JSON = sw.ToString();

                        sw.Close();
                        sw.Dispose();

                        FileIO.CreateFolder(FileIO.FolderName(saveFilename));
                        // Cleared only once the file is written, so a failed file is retried on
                        // the next save.
                        if (FileIO.WriteTextFile(saveFilename, JSON))
                            chatContent.isDirty = false;
                    }
                    catch (Exception ex)
                    {
                        MessageIO.ShowDebugInfo("Exception saving resource: " + JSON + ex.Message);
                    }
                }
            }
        }
    }
}

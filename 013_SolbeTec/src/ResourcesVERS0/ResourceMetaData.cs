/*
 * Describes resource types and editors, and lets any value inside a resource be addressed and
 * found again. The addressing type stores an anchor resource plus a slash-separated trail of
 * member names and collection indexes. It builds that trail either by climbing Owner links from a
 * value or by searching the anchor's properties for a referenced resource, and it resolves the
 * trail back to objects by reflection. The chat resource keeps one content object per author in
 * separate .yy files, loaded on request and written when dirty. The animation curve resource
 * cleans up its channels' points after loading. In both, SetIChangeableOwners sets the Owner links
 * that change notifications, undo calls and the locator's climb follow.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static SolbeTec.Resources.Changeable;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Values are set only by the constructor, since every setter is private; it pairs a set of
    /// editable resource types with an editor name, icon path and localised label.
    /// </summary>
    public class ResourceEditorMetaData
    {
        public Type[] editable { get; private set; }
        public string name { get; private set; }
        public string iconPath { get; private set; }
        public string localisedName { get; private set; }

        public ResourceEditorMetaData(Type[] _types, string _name, string _iconPath, string _localisedName)
        {
            editable = _types;
            name = _name;
            iconPath = _iconPath;
            localisedName = _localisedName;
        }
    }

    /// <summary>
    /// Addresses a value as Anchor plus Breadcrumbs, a '/'-separated trail of property names, field
    /// names and collection indexes leading from the anchor. The last segment names the member or
    /// index itself, and the earlier segments lead to the object that holds it. Only Anchor and
    /// Breadcrumbs are data members, so after loading the holder is rebuilt from them.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class ResourceLocator
    {
        public const char SEPARATOR = '/';
        [JsonConverter(typeof(ResourceLinkConverter))]
        [System.Runtime.Serialization.DataMember]
        readonly private ResourceBase Anchor;
        [System.Runtime.Serialization.DataMember]
        readonly private string Breadcrumbs;
        /// <summary>
        /// Cached holder of the last breadcrumb segment. It is not a data member, so it is null
        /// after deserialisation until GetObject fills it.
        /// </summary>
        private object Object;

        public string GetAnchorName()
        {
            return Anchor.name;
        }
        internal ResourceBase GetAnchor()
        {
            return Anchor;
        }

        /// <summary>
        /// Climbs parent links from the anchor and stops when the next parent is the project or
        /// null. It also stops when the parent is a container that holds children but no
        /// sub-resources, returning the resource directly inside that container rather than the
        /// container itself.
        /// </summary>
        public ResourceBase GetResource()
        {
            ResourceBase resource = Anchor;
            while (resource.parent != resource.project && resource.parent != null)
            {
                if (resource.parent is IResourceContainer container)
                {
                    if (container.ContainsChildren() && !container.ContainsSubResources())
                        break;
                }
                resource = resource.parent;
            }
            return resource;
        }

        public string GetPropertyName()
        {
            return Breadcrumbs;
        }

        /// <summary>
        /// Lazily walks the trail from the anchor, then caches the result. Once Object is set,
        /// later changes to the data it came from are not picked up.
        /// </summary>
        public object GetObject()
        {
            if (Object == null)
            {
                var splitBreadcrumbs = Breadcrumbs.Split(SEPARATOR);
                // The last segment is the member or index inside the target, so it is dropped. For
                // "channels/2/points" the walk covers "channels" and then "2", stopping on the
                // third channel and leaving "points" for GetPropName and GetProperty.
                Array.Resize(ref splitBreadcrumbs, splitBreadcrumbs.Length - 1);
                var result = (object)Anchor;
                var currentType = result.GetType();
                int SkipIndex;
                foreach (var element in splitBreadcrumbs)
                {
                    // A numeric segment on an enumerable counts MoveNext steps down to zero. If
                    // the count runs past the end, result stays on the collection itself.
                    if (result is System.Collections.IEnumerable && int.TryParse(element, out SkipIndex))
                    {
                        var enumerator = (result as System.Collections.IEnumerable).GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            if (SkipIndex == 0)
                            {
                                result = enumerator.Current;
                                break;
                            }
                            SkipIndex--;
                        }
                    }
                    else
                    {
                        // Other segments are looked up as public members, property before field,
                        // on the runtime type of the current object. A name that matches neither
                        // leaves result where it was.
                        var property = currentType.GetProperty(element);
                        if (null != property)
                            result = property.GetValue(result);
                        else
                        {
                            var field = currentType.GetField(element);
                            if (null != field)
                                result = field.GetValue(result);
                        }
                    }
                    // The next segment is resolved against the type of the value just reached, not
                    // the declared type of the member that produced it.
                    currentType = result.GetType();
                }
                Object = result;
            }
            return Object;
        }

        // Return just the property name. Does not give member-list index.
        public string GetPropName()
        {
			// A null Breadcrumbs gives an empty string; otherwise the final segment is returned as
			// written.
			string[] parts= Breadcrumbs?.Split(SEPARATOR);
			if ((parts == null) || (parts.Length == 0))
				return "";
            return parts[parts.Length - 1];
        }

        // Retrieves the PropertyInfo describing this/our property.
		public Tuple<object, System.Reflection.PropertyInfo> GetProperty()
        {
			// Resolves the holder through GetObject, then looks up the last segment among its
			// instance properties, public or not, so it can reach members that GetObject's
			// public-only walk would miss. It returns null when the holder, the name or the
			// property is missing.
			object propObj = GetObject();
			if(propObj == null)
				return null;
			
            string[] parts= Breadcrumbs?.Split(SEPARATOR);
            string propName= (parts != null && parts.Length != 0 ? parts[parts.Length - 1] : "");  // no array index in this one !
            if(false == string.IsNullOrWhiteSpace(propName))
            {
                var pi= propObj.GetType().GetProperty(propName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if(pi == null)
                    return null;
                return new Tuple<object, System.Reflection.PropertyInfo>(propObj, pi);
            }
			return null;
		}
		// Retrieves the FieldInfo describing this/our property.
		public Tuple<object, System.Reflection.FieldInfo> GetField()
		{
            // Follows the same steps as GetProperty but searches instance fields, so a caller can
            // try both when a segment may name either kind of member.
            object propObj = GetObject();
            if (propObj == null)
                return null;
			
            string[] parts= Breadcrumbs?.Split(SEPARATOR);
            string propName = (parts != null && parts.Length != 0 ? parts[parts.Length - 1] : "");  // no array index in this one !
            if(false == string.IsNullOrWhiteSpace(propName))
			{
                var fi= propObj.GetType().GetField(propName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if(fi == null)
                    return null;
                return new Tuple<object, System.Reflection.FieldInfo>(propObj, fi);
            }
			return null;
		}
        public Tuple<System.Collections.IList, int> GetListIndex()
        {
			// Applies only when the resolved holder is an IList and the last segment parses as an
			// integer. For example, "chatEntries/3" yields the entries list and 3. The index is
			// not checked against the list's count.
			System.Collections.IList objList= GetObject() as System.Collections.IList;
			if(objList == null)
                return null;
			
            string[] parts= Breadcrumbs?.Split(SEPARATOR);
            string idxStr= (parts != null && parts.Length != 0 ? parts[parts.Length - 1] : "");
            if(false == string.IsNullOrWhiteSpace(idxStr))
            {
                int idxValue;
                if(int.TryParse(idxStr, out idxValue))
                    return new Tuple<System.Collections.IList, int>(objList, idxValue);
            }
			return null;
        }

        /// <summary>
        /// Parameterless constructor for Json.NET, which then fills Anchor and Breadcrumbs from
        /// their data members.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        private ResourceLocator()
        {
        }
        /// <summary>
        /// Builds the trail by climbing Owner links from the value. For a chat entry at position 3
        /// of a content's entries list with _property "query", the list owner adds "3" to give
        /// "3/query". The content, a ResourceBase, then matches its chatEntries property, so
        /// Breadcrumbs becomes "chatEntries/3/query" and Object stays the entry.
        /// </summary>
        public ResourceLocator(IChangeable _object, string _property = "", bool _anchorObject = true)
        {
            // if the object is an anchor where return as the anchor
            Anchor = _object as ResourceBase;
            // A resource is its own anchor, so the trail is just _property. With _anchorObject
            // false, Object stays null and GetObject resolves the holder from the trail instead.
            if (Anchor != null)
            {
                Breadcrumbs = _property;
                Object = (_anchorObject ? _object : null);
                return;
            }

            // otherwise, jump up the one (because the caller has obviously already jumped in)
            IChangeable owner = _object?.Owner;
            Object = _object;
            object current = _object;
            Breadcrumbs = _property;
            string trail = _property;
            while (owner != null)
            {
                // Anchor is reassigned on every step, so it is null while passing owners that are
                // not resources. If the chain ends without a resource owner, Anchor ends up null
                // and Breadcrumbs keeps only _property.
                Anchor = owner as ResourceBase;
                if (Anchor != null)
                {
                    // find our property
                    foreach (var prop in owner.GetType().GetProperties())
                    {
                        // Compares by reference, since both sides are object. The first property
                        // of the resource owner that holds the current object completes the trail
                        // and ends the constructor. If none matches, this owner is handled like
                        // any other below and the climb goes on.
                        if (prop.GetValue(owner) == current)
                        {
                            trail = prop.Name + (!string.IsNullOrWhiteSpace(trail) ? '/' + trail : "");
                            Breadcrumbs = trail;
                            return;
                        }
                    }
                }

                // A collection owner adds the element's position, counted by enumeration. If the
                // element is not found, the trail is left unchanged for this step.
                if (owner is System.Collections.IEnumerable)
                {
                    var enumerator = (owner as System.Collections.IEnumerable).GetEnumerator();
                    int index = 0;
                    while (enumerator.MoveNext())
                    {
                        if (current == enumerator.Current)
                        {
                            trail = index.ToString() + (!string.IsNullOrWhiteSpace(trail) ? '/' + trail : "");
                            break;
                        }
                        index++;
                    }
                }
                else
                {
                    // A non-collection owner that is not the anchor adds the name of the property
                    // that holds the current object.
                    var holder = owner.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 0 && p.GetValue(owner) == current);
                    if (holder != null)
                        trail = holder.Name + (!string.IsNullOrWhiteSpace(trail) ? '/' + trail : "");
                }

                // Steps up one level; the object just left becomes the value to look for in the
                // next owner.
                current = owner;
                owner = owner.Owner;
            }
        }

        /// <summary>
        /// Locates a resource that is referenced from somewhere under the anchor, rather than a
        /// named member. The anchor is the topmost resource below a folder or project, and
        /// Breadcrumbs is the path FindResource finds from it. When nothing is found, FindResource
        /// returns its empty starting trail, and the found flag is discarded here.
        /// </summary>
        public ResourceLocator(IChangeable _object, ResourceBase _property)
        {
            Anchor = FindAnchor(_object as ResourceBase);
            Object = _object;
            var isFound = false;
            // The visited list starts with the anchor, so a property leading back to it is not
            // searched again.
            Breadcrumbs = FindResource(Anchor, _property, out isFound, new List<object>() { Anchor });
        }
        /// <summary>
        /// Recurses up parent links and returns the first resource whose parent is null, a GMFolder
        /// or a GMProject. A null argument returns null.
        /// </summary>
        private ResourceBase FindAnchor(ResourceBase _object)
        {
            if (_object?.parent == null)
                return _object;
            if ((_object?.parent is GMFolder) || (_object?.parent is GMProject))
                return _object;
            return FindAnchor(_object?.parent);
        }
        /// <summary>
        /// Depth-first search that returns the trail to the first property found holding _property,
        /// with _isFound set to true. Each level appends to _trail, so a hit on property "b" under
        /// trail "a/0" returns "a/0/b", while a hit on the starting object returns just "b".
        /// </summary>
        private string FindResource(object _object, ResourceBase _property, out bool _isFound, List<object> _callstack, string _trail = "")
        {
            var properties = _object?.GetType().GetProperties();
            var asResource = _object as ResourceBase;

            // first, look at ResourceBase types
            if (properties != null)
            {
                // The first pass checks only properties typed as resources, so a direct reference
                // wins over one nested deeper.
                foreach (var Prop in properties)
                {
                    if (typeof(ResourceBase).IsAssignableFrom(Prop.PropertyType))
                    {
                        if (_property == Prop.GetValue(_object) as ResourceBase)
                        {
                            _isFound = true;
                            return (!string.IsNullOrWhiteSpace(_trail) ? _trail + '/' : "") + Prop.Name;
                        }
                    }
                }

                // now do the same
                foreach (var Prop in properties)
                {
                    // A generic property whose value is not enumerable is searched once. It is
                    // added to the visited list before the recursion and removed after, so the
                    // guard only covers the current path, and the same object reached by another
                    // path is searched again.
                    if (Prop.PropertyType.IsGenericType)
                    {
                        var enumerable = Prop.GetValue(_object) as System.Collections.IEnumerable;
                        if (enumerable == null)
                        {
                            var next = Prop.GetValue(_object);
                            if (_callstack.Contains(next) == false)
                            {
                                _callstack.Add(next);
                                var next_trail = FindResource(next, _property, out var more_found, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + '/' : "") + Prop.Name);
                                _callstack.Remove(next);
                                if (more_found)
                                {
                                    _isFound = more_found;
                                    return next_trail;
                                }
                            }
                            continue;
                        }
                        // Non-null elements are searched in turn with "name/index" added to the
                        // trail. The elements themselves are not added to the visited list.
                        var enumerator = enumerable?.GetEnumerator();
                        int index = 0;
                        while (enumerator?.MoveNext() == true)
                        {
                            if (enumerator.Current == null)
                            {
                                index++;
                                continue;
                            }
                            var next_trail = FindResource(enumerator.Current, _property, out var no_more_found, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + '/' : "") + Prop.Name + '/' + index);
                            if (no_more_found)
                            {
                                _isFound = no_more_found;
                                return next_trail;
                            }
                            // Null elements are not searched, but they still advance the index, so
                            // the index in the path matches the list position.
                            index++;
                        }
                        continue;
                    }

                    // A changeable property is followed unless it is the current resource's
                    // parent, which would lead back up the tree, or it is already on the current
                    // path.
                    if (typeof(IChangeable).IsAssignableFrom(Prop.PropertyType))
                    {
                        var next = Prop.GetValue(_object) as IChangeable;
                        if (next != asResource?.parent && _callstack.Contains(next) == false)
                        {
                            _callstack.Add(next);
                            var next_trail = FindResource(next, _property, out var more_found, _callstack, (!string.IsNullOrWhiteSpace(_trail) ? _trail + '/' : "")+Prop.Name);
                            _callstack.Remove(next);
                            if (more_found)
                            {
                                _isFound = more_found;
                                return next_trail;
                            }
                        }
                    }
                }
            }
            // When nothing matches, _trail comes back unchanged with _isFound false; callers use
            // the flag, not the string, to tell the two outcomes apart.
            _isFound = false;
            return _trail;
        }
    }

    /// <summary>
    /// Registration record for a resource type, holding its adapter type, factory, optional name
    /// validator and free-form user data.
    /// </summary>
    public class ResourceMetaData : SerialiseMetaData
    {
        public Type adapterType { get; private set; }
        public object userData { get; private set; }
        public bool isPrimary { get; }

        public T GetUserData<T>() where T : class
        {
            return userData as T;
        }
        public void SetUserData(object _data)
        {
            userData = _data;
        }

        public ValidateResourceName nameValidator { get; set; }
        public ResourceCreateCallback createResource { get; set; }

        /// <summary>
        /// Reachable only through Create. A primary type gets the default name validator; other
        /// types leave nameValidator null until set.
        /// </summary>
        ResourceMetaData(Type _type, bool _isPrimary, string _name, string _iconPath, string _localisedName, JsonConverter _converter)
                                                                                                        : base(_type, _name, _converter)
        {
            adapterType = null;
            if (_isPrimary)
                nameValidator = CoreValidation.DefaultNameValidator;
            isPrimary = _isPrimary;

            // The default factory captures _type and creates it with no constructor arguments; the
            // setter can replace it.
            createResource = () => ResourceActivator.CreateInstance(_type, null) as ResourceBase;
        }

        public static ResourceMetaData Create(bool _isPrimary, Type _type, string _iconPath, string _localisedName, JsonConverter _converter = null)
        {
            // The registered name is the type's short name, and a null converter is replaced by
            // DefaultConverter.
            return new ResourceMetaData(_type, _isPrimary, _type.Name, _iconPath, _localisedName, _converter ?? DefaultConverter);
        }

        public void SetAdapterType(Type _type)
        {
            adapterType = _type;
        }

        /// <summary>
        /// Returns null until SetAdapterType has been called; otherwise the adapter type must have
        /// a constructor taking the resource as its only argument.
        /// </summary>
        public ResourceAdapter CreateAdapter(ResourceBase _resource)
        {
            if (null == adapterType)
                return null;
            return ResourceActivator.CreateInstance(adapterType, new object[] { _resource }) as ResourceAdapter;
        }
    }
}

namespace SolbeTec.Resources
{
    /// <summary>
    /// Chat resource whose metadata is saved in its own file, while conversation entries live in
    /// one content resource per author, each saved as a separate .yy file in the chat's folder.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class GMAIChat : ResourceBase
    {
        /// <summary>
        /// Content moves from Unloaded through Loading to Loaded; only LoadContent and CreateNew
        /// change it.
        /// </summary>
        enum eContentLoadState
        {
            Unloaded,
            Loading,
            Loaded,
        }

        string mDisplayName;
        string mCreationTime;
        string mAuthor;
        string mLastModified;
        /// <summary>
        /// Keyed by author id, which is also the content's name and, on load, its file name without
        /// extension. It is not a data member, so it is written only through SaveContent.
        /// </summary>
        Dictionary<string, GMAIChatContent> mChatContent = new Dictionary<string, GMAIChatContent>();

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine(
                "aichat",
                _name ?? name ?? String.Empty
            );
        }

        [System.Runtime.Serialization.DataMember]
        public string displayName
        {
            get => GetValue(mDisplayName);
            set => SetValueAndThrowChangeIn(value, ref mDisplayName, this);
        }
        [System.Runtime.Serialization.DataMember]
        public string creationTime
        {
            get => GetValue(mCreationTime);
            set => SetValueAndThrowChangeIn(value, ref mCreationTime, this);
        }
        [System.Runtime.Serialization.DataMember]
        public string author
        {
            get => GetValue(mAuthor);
            set => SetValueAndThrowChangeIn(value, ref mAuthor, this);
        }
        [System.Runtime.Serialization.DataMember]
        public string lastModified
        {
            get => GetValue(mLastModified);
            set => SetValueAndThrowChangeIn(value, ref mLastModified, this);
        }
        /// <summary>
        /// Parses lastModified with invariant culture; an unparsable or null value gives
        /// DateTime.MinValue.
        /// </summary>
        public DateTime lastModifiedDT
        {
            get
            {
                DateTime.TryParse(lastModified, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out var result);
                return result;
            }
        }

        eContentLoadState LoadState { get; set; } = eContentLoadState.Unloaded;
        /// <summary>
        /// True only before any load has started, so a load already under way is not started again
        /// by callers that check it.
        /// </summary>
        public bool NeedsLoad
        {
            get => LoadState == eContentLoadState.Unloaded;
        }

        /// <summary>
        /// With an author id, returns that author's list, or null if the author has no content.
        /// With a null id, returns a new list of every author's entries, in dictionary order.
        /// </summary>
        public IEnumerable<GMAIChatEntry> GetChatEntries(string _authorId)
        {
            List<GMAIChatEntry> foundEntries = null;
            if (_authorId != null)
            {
                if (mChatContent.TryGetValue(_authorId, out var content))
                    return content.chatEntries;
            }
            else
            {
                foundEntries = new List<GMAIChatEntry>();
                foreach (var content in mChatContent.Values)
                {
                    foundEntries.AddRange(content.chatEntries);
                }
            }
            return foundEntries;
        }

        /// <summary>
        /// authorId must not be null, because Dictionary rejects null keys. The first entry for an
        /// author creates that author's content, named after the id and parented to this chat.
        /// </summary>
        public GMAIChatEntry AddChatEntry(string query, string response, string authorId, DateTime dt, string assistantName, bool smartAssistant)
        {
            GMAIChatContent content;
            if (mChatContent.TryGetValue(authorId, out content) == false)
            {
                content = new GMAIChatContent();
                content.name = authorId;
                content.parent = this;
                mChatContent[authorId] = content;
            }
            // The invariant "G" format has whole-second precision, so the stored timestamp and the
            // dateTime parsed back from it lose fractions of a second.
            var timestamp = dt.ToString("G", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            var chatEntry = new GMAIChatEntry();
            chatEntry.query = query;
            chatEntry.response = response;
            chatEntry.timestamp = timestamp;
            chatEntry.assistant = assistantName;
            // The smart assistant is stored as level 1 and any other as level 0.
            chatEntry.aiLevel = smartAssistant ? 1 : 0;
            // Setting lastModified goes through its setter, so adding an entry raises a change on
            // the chat itself.
            lastModified = timestamp;
            content.chatEntries.Add(chatEntry);
            return chatEntry;
        }

        /// <summary>
        /// The entry's author comes from its Owner chain (list, then content), so an entry without
        /// those links, or one not in its author's list, returns false.
        /// </summary>
        public bool DeleteChatEntry(GMAIChatEntry chatEntry)
        {
            var authorId = chatEntry?.author;
            if (authorId != null && mChatContent.TryGetValue(authorId, out var content) == true)
                if (content.chatEntries.Remove(chatEntry))
                    return true;
            return false;
        }

        /// <summary>
        /// A new chat has nothing on disk yet, so it starts as Loaded to keep NeedsLoad from
        /// triggering a load.
        /// </summary>
        public static GMAIChat CreateNew(string name, string displayName, string authorId, DateTime dt)
        {
            var timestamp = dt.ToString("G", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            var chat = new GMAIChat();
            chat.name = name;
            chat.displayName = displayName;
            chat.author = authorId;
            chat.creationTime = timestamp;
            chat.lastModified = timestamp;
            chat.LoadState = eContentLoadState.Loaded;
            return chat;
        }

        /// <summary>
        /// Dirty content files are written before the chat's own file.
        /// </summary>
        public override void Save(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            SaveContent();
            base.Save(_onSuccess, _onUpdate, _onFailed);
        }

        /// <summary>
        /// Runs synchronously and calls _onComplete before returning. The state ends as Loaded even
        /// when some files failed to read.
        /// </summary>
        public void LoadContent(Action _onComplete)
        {
            LoadState = eContentLoadState.Loading;
            var path = GetPath();
            // The folder is the project file's folder combined with this chat's directory.
            foreach (var file in FileIO.GetFileNamesFromFolder(System.IO.Path.Combine(FileIO.FolderName(ProjectInfo.GetProjectPath(this.project)), GetDirectory())))
            {
                var fileName = System.IO.Path.GetFileName(file);
                // Every .yy file in the folder except the one named by GetPath() is taken as
                // author content.
                if (fileName.EndsWith(".yy") && fileName != path)
                {
                    var fileNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    GMAIChatContent content = null;
                    try
                    {
                        var text = FileIO.ReadTextFile(file);
                        if (text != null)
                        {
                            // Files that deserialise to any other resource type give null and are
                            // skipped.
                            content = JsonConvert.DeserializeObject<ResourceBase>(text, JSONSerialiseInfo.DefaultSettings) as GMAIChatContent;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageIO.ShowDebugInfo($"Exception loading aichat content file:'{file}' :{ex.Message}");
                    }
                    if (content != null)
                    {
                        // The parent is set before PostDeserialise so the content can reach this
                        // chat during that step.
                        content.parent = this;
                        content.PostDeserialise(project);
                        mChatContent[fileNameWithoutExt] = content;
                    }
                }
            }

            LoadState = eContentLoadState.Loaded;

            // Load complete
            if (_onComplete != null)
                _onComplete();
        }

        /// <summary>
        /// Writes each dirty content to its own path under the project folder, as indented JSON.
        /// </summary>
        public void SaveContent()
        {
            foreach (var content in mChatContent.Values)
            {
                if (content.isDirty)
                {
                    var serialiser = JSONSerialiseInfo.DefaultSerialiser;
                    // The writer uses invariant culture, so numbers and dates are written the same
                    // on every locale.
                    var strWriter = new System.IO.StringWriter(new System.Text.StringBuilder(256), System.Globalization.CultureInfo.InvariantCulture);
                    var resWriter = new ResourceWriter(content, strWriter);
                    var filePath = System.IO.Path.Combine(FileIO.FolderName(ProjectInfo.GetProjectPath(this.project)), content.path);
                    var str = String.Empty;
                    try
                    {
                        resWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                        serialiser.Serialize(resWriter, content);
                        str = strWriter.ToString();
                        strWriter.Close();
                        strWriter.Dispose();
                        // Ensures the author's folder exists, since a new chat may not have one
                        // yet.
                        FileIO.CreateFolder(FileIO.FolderName(filePath));
                        if (!FileIO.WriteTextFile(filePath, str))
                            continue;
                    }
                    catch (Exception ex)
                    {
                        MessageIO.ShowDebugInfo("Exception saving resource: " + str + ex.Message);
                        continue;
                    }
                    // The dirty flag is cleared only when writing succeeded, so a failed save is
                    // tried again on the next save.
                    content.isDirty = false;
                }
            }
        }
    }

    /// <summary>
    /// One author's entries within a chat. The author id is the resource name, and the entries list
    /// is the only data member added here.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class GMAIChatContent : ResourceBase
    {
        ResourceList<GMAIChatEntry> mChatEntries = new ResourceList<GMAIChatEntry>();

        /// <summary>
        /// Uses the parent chat's name, so the file lands in the chat's own folder rather than a
        /// folder of its own.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine(
                "aichat",
                _name ?? parent?.name ?? String.Empty
            );
        }
        public override bool HasOwnDirectory() => false;

        public string author => name;

        [System.Runtime.Serialization.DataMember]
        public ResourceList<GMAIChatEntry> chatEntries
        {
            get => GetValue(mChatEntries);
            set => SetValueAndAlwaysThrowChange(value, ref mChatEntries);
        }

        /// <summary>
        /// Links the list to this content and each entry to the list. The entry's author property
        /// and locators built from an entry climb these links.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();

            if (chatEntries != null)
            {
                chatEntries.Owner = this;
                foreach (var item in chatEntries)
                    item.Owner = chatEntries;
            }
        }
    }

    /// <summary>
    /// Changeable entry that is not a resource. It keeps its own watchers, and it forwards undo
    /// hooks and change notifications up its Owner link.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class GMAIChatEntry : IChangeable
    {
        public enum eResponseFlag
        {
            None,
            Inaccurate,
            Unhelpful,
            Offensive,
        }

        /// <summary>
        /// Callbacks registered per property name through StartWatchingForChange and used by
        /// Throw_Change.
        /// </summary>
        readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        string mTimestamp;
        string mAssistant;
        int mAILevel;
        string mQuery;
        string mResponse;
        eResponseFlag mResponseFlag;

        [System.Runtime.Serialization.DataMember]
        public string timestamp
        {
            get => GetValue(mTimestamp);
            set => SetValueAndThrowChangeIn(value, ref mTimestamp, this);
        }
        public DateTime dateTime
        {
            get
            {
                DateTime.TryParse(timestamp, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out var result);
                return result;
            }
        }
        /// <summary>
        /// Two levels up: Owner is the entries list and its Owner is the author's content, whose
        /// name is the author id. It is null until those links are set.
        /// </summary>
        public string author => (Owner?.Owner as ResourceBase)?.name;
        [System.Runtime.Serialization.DataMember]
        public string assistant
        {
            get => GetValue(mAssistant);
            set => SetValueAndThrowChangeIn(value, ref mAssistant, this);
        }
        [System.Runtime.Serialization.DataMember]
        public int aiLevel
        {
            get => GetValue(mAILevel);
            set => SetValueAndThrowChangeIn(value, ref mAILevel, this);
        }
        [System.Runtime.Serialization.DataMember]
        public string query
        {
            get => GetValue(mQuery);
            set => SetValueAndThrowChangeIn(value, ref mQuery, this);
        }
        [System.Runtime.Serialization.DataMember]
        public string response
        {
            get => GetValue(mResponse);
            set => SetValueAndThrowChangeIn(value, ref mResponse, this);
        }
        [System.Runtime.Serialization.DataMember]
        public eResponseFlag responseFlag
        {
            get => GetValue(mResponseFlag);
            set => SetValueAndThrowChangeIn(value, ref mResponseFlag, this);
        }
        /// <summary>
        /// Any flag other than None marks the response as flagged.
        /// </summary>
        public bool IsFlagged => responseFlag != eResponseFlag.None;

        /// <summary>
        /// Not serialised and excluded from undo; it is set by the owning content's
        /// SetIChangeableOwners.
        /// </summary>
        [SolbeTec.Inspector.InspectableIgnore]
        [UndoDisable]
        [System.Runtime.Serialization.IgnoreDataMember]
        public IChangeable Owner { get; set; }
        bool IChangeable.EventsSuppressed { get; set; }

        /// <summary>
        /// Undo and redo hooks pass straight to the owner, so the owning resource handles them.
        /// </summary>
        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }
        /// <summary>
        /// Returns the entry unchanged; the work is done by the owner's pre and post hooks.
        /// </summary>
        object IChangeable.Undo()
        {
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
        /// <summary>
        /// A null command is dropped here rather than forwarded.
        /// </summary>
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            if (_cmd == null)
                return;

            Owner?.StoreUndoCommand(_cmd);
        }
        /// <summary>
        /// Notifies this entry's watchers first and then the owner with the same property and
        /// object. Through the list and content, the change therefore reaches the chat.
        /// </summary>
        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null)
                _object = this;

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

namespace SolbeTec.Resources
{
    /// <summary>
    /// Animation curve resource made of channels of points. It can stand alone with its own file or
    /// be embedded in a track, which changes its path, renaming and duplication.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    [SolbeTec.Inspector.InspectableClass]
    public class GMAnimCurve : ResourceBase
    {
        eAnimCurveType mFunction;

        /// <summary>
        /// New curves start at version 1.2, the version Upgrade brings older data to.
        /// </summary>
        public GMAnimCurve()
        {
            version = new SerialiseVersion(1, 2);
        }

        /// <summary>
        /// Reported as false while the project is loading, so during load a curve is treated as
        /// standalone even if its parent is a track.
        /// </summary>
        public bool IsEmbedded
        {
            get
            {
                if (ProjectInfo.IsLoading)
                    return false;
                return parent is GMBaseTrack;
            }
        }

        /// <summary>
        /// An out-of-range index gives null instead of throwing.
        /// </summary>
        public GMAnimCurveChannel GetChannel(int _chanIndex)
        {
            if (_chanIndex >= 0 && _chanIndex < channels.Count)
                return channels[_chanIndex];
            return null;
        }

        [System.Runtime.Serialization.DataMember]
        [SolbeTec.Inspector.Inspectable("AnimCurve_CurveType", Category = "Inspector_Category_Properties", Order = 100)]
        public eAnimCurveType function
        {
            get => GetValue(mFunction);
            set => SetValueAndThrowChangeIn(value, ref mFunction, this);
        }

        ResourceList<GMAnimCurveChannel> mChannels = new ResourceList<GMAnimCurveChannel>();
        [System.Runtime.Serialization.DataMember]
        [SolbeTec.Inspector.Inspectable("{AnimCurve_CurveChannels}", Category = "Inspector_Category_Channels", CustomLayout = "Inspector_AnimCurve_Channels", AllowCoalesce = false, Order = 200)]
        public ResourceList<GMAnimCurveChannel> channels
        {
            get => GetValue(mChannels);
            set => SetValueAndAlwaysThrowChangeIn(value, ref mChannels, this);
        }

        /// <summary>
        /// An embedded curve has no file of its own, so its path is empty.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return IsEmbedded == false ? $"{_name ?? name ?? String.Empty}.yy" : String.Empty;
        }
        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine(
                "animcurves",
                _name ?? name ?? String.Empty
            );
        }

        /// <summary>
        /// Reports success without renaming when the curve is inactive, its project is read-only or
        /// it is embedded.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            if (!IsActive || project?.isReadOnly == true)
                return true;
            if (IsEmbedded)
                return true;
            return base.Rename(_newName);
        }

        /// <summary>
        /// Normalises each channel after load. A channel with fewer than two points is padded with
        /// (0,0). After the first point at x=1, a later point is removed if its x is not 1, its y
        /// equals the previous y, or the curve is Bezier2D and its th0 is positive. For example,
        /// points at (0,0), (0.5,0.2), (1,0.8), (1,0.8), (1,0.3) lose the fourth point only,
        /// leaving a vertical step at x=1. Finally the first x is forced to 0 and the last x to 1.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Check bezier 2D functions
            foreach (var channel in channels)
            {
                while (channel.points.Count < 2)
                {
                    var pt = new CurvePoint(0.0f, 0.0f);
                    channel.points.Add(pt);
                }

                var pastEndX = false;
                for (int i = 1; i < channel.points.Count; i++)
                {
                    var prevPt = channel.points[i - 1];
                    var thisPt = channel.points[i];

                    if (pastEndX)
                    {
                        if ((thisPt.x != 1.0f) || (thisPt.y == prevPt.y) ||
                            ((function == eAnimCurveType.Bezier2D) && (thisPt.th0 > 0.0f)))
                        {
                            channel.points.RemoveAt(i);
                            // Stepping back keeps i on the point that moved into the removed slot,
                            // and its predecessor becomes the point before the removed one.
                            i--;
                        }
                    }
                    if (thisPt.x == 1.0f)
                        pastEndX = true;
                }

                var firstPt = channel.points.First();
                var lastPt = channel.points.Last();
                if (firstPt.x != 0.0f)
                    firstPt.x = 0.0f;
                if (lastPt.x != 1.0f)
                    lastPt.x = 1.0f;

                // Channels are reparented before their own PostDeserialise, so they can reach this
                // curve.
                channel.parent = this;
                channel.PostDeserialise(_project);
            }
            RemoveBadReferences();
        }
        /// <summary>
        /// Links the channel list to this curve so changes in the list reach it.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (mChannels != null)
                mChannels.Owner = this;
        }

        /// <summary>
        /// A negative index or one past the end appends; the default -1 always appends.
        /// </summary>
        public void AddChannel(GMAnimCurveChannel _channel, int _insertIndex = -1)
        {
            _channel.parent = this;
            if (_insertIndex < 0 || _insertIndex > channels.Count)
                channels.Add(_channel);
            else
                channels.Insert(_insertIndex, _channel);
            Throw_Change(nameof(channels));
        }

        /// <summary>
        /// The channel is deleted and a change raised only if it was in the list.
        /// </summary>
        public bool DeleteChannel(GMAnimCurveChannel _channel)
        {
            var deleted = channels.Remove(_channel);
            if (deleted)
            {
                _channel.Delete();
                Throw_Change(nameof(channels));
            }

            return deleted;
        }

        /// <summary>
        /// The base copy is made with post-duplicate deferred, so this method can finish the copy
        /// first.
        /// </summary>
        public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
        {
            var duplicate = base.Duplicate(true);
            // A standalone duplicate runs its post-duplicate step here unless deferral was asked for.
            if (IsEmbedded == false)
            {
                if (!_deferPostDuplicate)
                    duplicate.PostDuplicate(this);
                return duplicate;
            }

            // An embedded copy shares the original's parent track, and its channels are pointed at
            // the copy before the post-duplicate step runs.
            var dupCurve = duplicate as GMAnimCurve;
            dupCurve.parent = parent;
            foreach (var channel in dupCurve.channels)
                channel.parent = dupCurve;

            if (!_deferPostDuplicate)
            {
                duplicate.PostDuplicate(this);
            }
            RemoveBadReferences();
            return duplicate;
        }

        /// <summary>
        /// Brings older JSON to version 1.2. Before 1.1 the curve type was stored per channel, so
        /// the first channel's value is copied to the top-level "function".
        /// </summary>
        public override string Upgrade(string _object)
        {
            var obj = Newtonsoft.Json.Linq.JObject.Parse(_object);

            // 'function' used to be per channel but is now global          (resource v1.1)
            if (loadedVersion < "1.1")
            {
                var chan0 = obj["channels"] as Newtonsoft.Json.Linq.JArray;
                if (chan0 != null && chan0.Count > 0)
                {
                    var function = chan0[0]["function"];
                    if (function != null)
                    {
                        obj.Add("function", function);
                    }
                }
            }

            // The version is raised and written into the JSON even when no change was needed.
            version = new SerialiseVersion(1, 2);
            obj["resourceVersion"] = resourceVersion.ToString();
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
        }
    }
}

namespace SolbeTec.Resources
{
    /// <summary>
    /// One curve channel with colour, visibility and points. It has no file of its own and takes
    /// its curve type from the parent curve.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class GMAnimCurveChannel : ResourceBase
    {
        /// <summary>
        /// visible wraps this field; writing the field directly skips the setter and its change
        /// notification.
        /// </summary>
        public bool mVisible = true;
        uint mColour;

        public override string GetPath(string _name = null) => string.Empty;

        public GMAnimCurve ParentCurve => parent as GMAnimCurve;

        [System.Runtime.Serialization.DataMember]
        public uint colour
        {
            get => GetValue(mColour);
            set => SetValueAndThrowChangeIn(value, ref mColour, this);
        }
        [System.Runtime.Serialization.DataMember]
        public bool visible
        {
            get => GetValue(mVisible);
            set => SetValueAndThrowChangeIn(value, ref mVisible, this);
        }

        /// <summary>
        /// Comes from the parent curve and is Linear when the channel has no curve parent.
        /// </summary>
        public eAnimCurveType function
        {
            get
            {
                var parentCurve = ParentCurve;
                return parentCurve?.function ?? eAnimCurveType.Linear;
            }
        }

        ResourceList<CurvePoint> mPoints = new ResourceList<CurvePoint>();
        [System.Runtime.Serialization.DataMember]
        public ResourceList<CurvePoint> points
        {
            get => GetValue(mPoints);
            set => SetValueAndAlwaysThrowChangeIn(value, ref mPoints, this);
        }

        /// <summary>
        /// An out-of-range index gives null; the check reads the backing list directly.
        /// </summary>
        public CurvePoint GetPoint(int _ptIndex)
        {
            if (_ptIndex >= 0 && _ptIndex < mPoints.Count)
                return mPoints[_ptIndex];
            return null;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
        }
        /// <summary>
        /// Links the points list to this channel so point edits raise changes on it.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (points != null)
                points.Owner = this;
        }
    }
}

/*
 * Holds the data types the debugger builds from a stopped target's state, and the models its
 * variable views show. StackEntry turns a script, an offset and an argument list into a display
 * line, and StackFrame exposes that line with a ScriptLocation. TargetUpdate gathers locals,
 * globals, self, other and the call stack for one update. Variable stores one decoded value,
 * VariableManager keys such values by name, and VarModel wraps a Variable for the tree views,
 * picking display text and children from its kind, its reference mask and the requested view type.
 * TextureManager queues texture and surface fetches so that only one is handed out at a time, and
 * rebuilds its id table from a DataBuffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GMDebug.Loading;
using SolbeTec.GMDebug.Messages;
using SolbeTec.GMDebug.Utils;

namespace SolbeTec.GMDebug.Debugger
{
    /// <summary>
    /// Public, read-only-in-practice view of one call-stack level: it copies the prepared display
    /// string and source position out of an internal StackEntry, so callers outside the assembly
    /// never touch StackEntry itself.
    /// </summary>
    public class StackFrame
    {
        public string Description;
        public ScriptLocation ScriptPos;
        public int Depth;

        /// <summary>
        /// _depth is stored as given; the constructor does not check it against the StackEntry's
        /// own index.
        /// </summary>
        internal StackFrame(StackEntry _entry, int _depth)
        {
            Description = _entry.displayString;
            Depth = _depth;

            var script = _entry.script; 
            // The ScriptLocation pairs the script with the zero-based line that StackEntry already
            // resolved from the offset, so no second offset lookup happens here.
            ScriptPos = new ScriptLocation(script, _entry.lineNumber);
        }
    }

    /// <summary>
    /// One stack level as decoded from the target: the script, the code offset, the locals captured
    /// for that level and the self id. index is left at zero here and only filled in by
    /// TargetUpdate.SetStack.
    /// </summary>
    internal class StackEntry
    {
        public int index;
        public uint selfID;

        public yyScripts script = null;
        public uint offset;
        public int lineNumber;
        public List<Variable> varList = null;
        public string displayString;

        /// <summary>
        /// A single builder shared by every StackEntry; each constructor clears it before use and
        /// copies the text out with ToString, so displayString never refers to the builder.
        /// </summary>
        private static System.Text.StringBuilder builder = new System.Text.StringBuilder(1000);

        public StackEntry(yyScripts _script, uint _offset, List<RValue> _argList, List<Variable> _varList, uint _selfID)
        {
            script = _script;
            // The line number is worked out before offset is stored, and the display text below
            // uses this value.
            lineNumber = script.GetDebugLineNumber(_offset);
            offset = _offset;
            varList = _varList;
            selfID = _selfID;
            // Resetting the length clears whatever the previous StackEntry left in the shared
            // builder.
            builder.Length = 0;
            builder.Append(script.DisplayName);
            if (script.Type == eScriptType.Script)
            {
                builder.Append("(");
                // An empty argument list still yields "()" for a script, because the parentheses
                // are appended outside the loop.
                for (int argLoop = 0; argLoop < _argList.Count; argLoop++)
                {
                    if (argLoop > 0)
                    {
                        builder.Append(", ");
                    }
                    RValue val = _argList[argLoop];
                    // The mask clears the top four bits of kind, so a string argument that carries
                    // flag bits up there is still matched against the String kind and quoted.
                    if ((val.kind & (~0xf0000000)) == (uint)eVariableKind.String)
                    {
                        builder.AppendFormat("\"{0}\"", val.str);
                    }
                    else {
                        // Any kind other than a string is shown through its numeric val, whatever
                        // its real kind.
                        builder.Append(val.val.ToString());
                    }
                }
                builder.AppendFormat(")");
            }

            builder.AppendFormat(" : Line {0}", lineNumber + 1); // +1 to match IDE

            displayString = builder.ToString();

        }
    }

    /// <summary>
    /// Immutable pair of a tag kind and its name; both fields are readonly and are set only by the
    /// constructor.
    /// </summary>
    public class DebugTag
    {
        public readonly eTagNameType Type;
        public readonly string TagName;
        public DebugTag(eTagNameType _type, string _tagName)
        {
            Type = _type;
            TagName = _tagName;
        }
    }

    /// <summary>
    /// Snapshot of the target's state for one debugger update: the current script and address, its
    /// locals, a separate global store, the call stack and the self and other instances, plus any
    /// code-error text.
    /// </summary>
    internal class TargetUpdate
    {
        public const uint NullStructure = 0xFFFFFFFF; // an IDS structure of 0xFFFFFFFF
        public const uint NullInstance = 0xFFFFFFFF; // an instance of -1


        public uint Address;
        public yyScripts Script;
        public List<Variable> Locals;
        public VariableManager Globals;
        public List<StackEntry> StackList;
        public int StackPos;
        public uint Self; // SelfVar
        public uint Other; // OtherVar
        /// <summary>
        /// The RValue forms of self and other are kept beside the uint ids, so the raw kind and
        /// value stay available as well as the id.
        /// </summary>
        public RValue Self_RVal; // SelfVar
        public RValue Other_RVal; // OtherVar

        // Code Error
        public string m_errorMsg;
        public void SetCodeErrorMsg(string codeErrorMsg) { m_errorMsg = codeErrorMsg; }

        /// <summary>
        /// Starts with no script, address zero and both self and other at NullInstance. StackList
        /// stays null until SetStack is called.
        /// </summary>
        public TargetUpdate()
        {
            Address = 0;
            Script = null;
            Self = NullInstance;
            Other = NullInstance;
            Locals = new List<Variable>();
            Globals = new VariableManager();
        }

        /// <summary>
        /// Locals is a plain list, so adding the same name twice gives two separate entries; unlike
        /// VariableManager, nothing here removes duplicates.
        /// </summary>
        public Variable AddLocal(string _name)
        {
            Variable retVar = new Variable(_name);
            Locals.Add(retVar);
            return retVar;
        }

        /// <summary>
        /// Stores the list and numbers every entry by its position, so entry k gets index k, and
        /// moves StackPos back to the top frame. A null list is kept as is and skips the numbering.
        /// </summary>
        public void SetStack(List<StackEntry> _stackList)
        {
            StackList = _stackList;
            StackPos = 0;
            if (StackList != null) // null - if target running
            {
                for (int stackLoop = 0; stackLoop < StackList.Count; stackLoop++)
                {
                    StackList[stackLoop].index = stackLoop;
                }
            }
        }

        /// <summary>
        /// Looks up local names in the project debug info under the current script's name. With no
        /// script, an empty name or no entry for it, a new empty list comes back; otherwise the
        /// stored list itself is returned, so changing the result changes the debug info.
        /// </summary>
        public List<string> GetLocalNames()
        {
            List<string> localNames = new List<string>();
            if (Script != null && !string.IsNullOrEmpty(Script.Name) && GameLayout.ProjectDebugInfo.g_localVariables.ContainsKey(Script.Name))
            {
                localNames = GameLayout.ProjectDebugInfo.g_localVariables[Script.Name];
            }

            return localNames;
        }

        // only include variables on 'Globals' - as can have globals on 'Other' if target has just restarted - but YYC has still to run the game's main script
        // GetGlobalNames is just being used for the rare times a code error is reported - to display Local, Arg, and Global varlist
        public List<string> GetGlobalNames()
        {
            List<string> globalNames = null;

            // A null result is possible here only if Globals has been set to null after
            // construction.
            if (Globals != null)
            {
               globalNames = Globals.AllVariables.Select(_var => _var.Name).ToList();
            }

            return globalNames;
        }

        /// <summary>
        /// Returns null, not an empty list, when no script is set, because of the null-conditional
        /// access.
        /// </summary>
        public List<string> GetArgNames()
        {
            return Script?.ArgumentNames;
        }
    }

    /// <summary>
    /// Keeps the known textures keyed by texture id, and a queue of pending fetch requests. At most
    /// one fetch is marked in progress at a time: GetNextFetch hands out the next request only
    /// while TextureFetchInProgress is false, and gives out nothing more until that flag is set
    /// back to false through its setter.
    /// </summary>
    class TextureManager
    {
        public enum eViewType
        {
            eSurface,
            eTexture
        };

        private Dictionary<int, yyTexture> m_textures = new Dictionary<int, yyTexture>();
        private FetchList fetchList;
        private SFetchData m_currentTextureFetch;

        /// <summary>
        /// Each read builds a new list from the dictionary values, so callers can change it without
        /// affecting m_textures.
        /// </summary>
        public List<yyTexture> TextureList { get { return new List<yyTexture>(m_textures.Values); } }
        public bool TextureFetchInProgress { get; set; }

        public TextureManager()
        {
            fetchList = new FetchList();
        }

        /// <summary>
        /// Loading counts as busy while one fetch is in flight or while any request is still
        /// queued.
        /// </summary>
        public bool LoadingTextures()
        {
            bool isLoading = false;
            if (TextureFetchInProgress || fetchList.Count > 0) isLoading = true;

            return isLoading;
        }

        /// <summary>
        /// A second call with the same texture id replaces the earlier yyTexture, because the
        /// dictionary indexer overwrites it.
        /// </summary>
        public yyTexture AddTexture(int _textureId, int _surfaceId)
        {
            yyTexture tex = new yyTexture(_textureId, _surfaceId);
            m_textures[_textureId] = tex;
            return tex;
        }

        /// <summary>
        /// The view type is stored as its int value in the request. A request equal to the fetch
        /// already in flight is dropped; every other request goes to fetchList, including one equal
        /// to a request that is queued but not yet started.
        /// </summary>
        public void RequestFetchTexture(uint _id, eViewType _type)
        {
            SFetchData fetchData = new SFetchData(_id, (int)_type);

            // check to see if current tex fetch is the one being requested
            if (TextureFetchInProgress && fetchData.Equals(m_currentTextureFetch)) 
            {
                Console.WriteLine("ignoring tex fetch {0}:{1}", fetchData.type, fetchData.id);
            }
            else
            {
                fetchList.AddItem(fetchData);
            }
        }

        /// <summary>
        /// Takes the first queued request into _texFetch, marks it in progress and records it as
        /// the current fetch, so that a repeat request for it is ignored. It returns false, and
        /// leaves _texFetch unchanged by this method, when a fetch is already running or the queue
        /// is empty.
        /// </summary>
        public bool GetNextFetch(ref SFetchData _texFetch)
        {
            bool bRes = false;
            if (!TextureFetchInProgress)
            {
                if (fetchList.RemoveFirstItem(ref _texFetch) == true)
                {
                    TextureFetchInProgress = true;
                    m_currentTextureFetch = _texFetch;
                    bRes = true;
                }
            }

            return bRes;
        }

        /// <summary>
        /// Rebuilds the texture table from the buffer when the target's version code supports
        /// texture ids; older formats are read past without changing anything. The number and order
        /// of reads must match the sender exactly, or every later read from the buffer is
        /// misaligned.
        /// </summary>
        public void ReadSurfaceIds(DataBuffer buff)
        {
            if (GameLayout.VersionCode >= GameLayout.VC_TEXIDS)
            {
                // copy old list
                var oldList = new Dictionary<int, yyTexture>(m_textures);
                // Textures the buffer no longer lists are dropped, because only ids read below are
                // put back into the cleared dictionary.
                m_textures.Clear();
                yyTexture texture;

                int nTextureIds = buff.ReadS32();
                int nSurfaceIds = buff.ReadS32();

                // First block: texture ids only. Each is reused from the old table when present,
                // so earlier yyTexture objects survive, and its surface id is reset to -1.
                for (int i = 0; i < nTextureIds; i++)
                {
                    int nTexId = buff.ReadS32();
                    oldList.TryGetValue(nTexId, out texture);

                    if (texture == null)
                        texture = new yyTexture(nTexId, -1);

                    texture.surfId = -1;
                    m_textures[nTexId] = texture;
                }

                // Second block: pairs of surface id and then texture id, which give a texture its
                // surface. Example: the old table holds texture 3, and the buffer lists texture
                // ids 3 and 4, then one pair with surface 9 and texture 4. Texture 3 is reused
                // with surfId -1, and texture 4 is created in the first block and then given
                // surfId 9 here.
                for (int i = 0; i < nSurfaceIds; i++)
                {
                    int nSurfId = buff.ReadS32();
                    int nTexId = buff.ReadS32();
                    oldList.TryGetValue(nTexId, out texture);

                    // A surface pair can name a texture id that the first block did not list; that
                    // texture is then created here.
                    if (texture == null)
                        texture = new yyTexture(nTexId, nSurfId);

                    texture.surfId = nSurfId;
                    m_textures[nTexId] = texture;
                }
            }
            else // older formats - the ids are read and skipped
            {
                // Older layout: a length, and only when it is positive one surface id, a count and
                // that many texture ids. All of them are read and thrown away.
                int textureSurfaceLength = buff.ReadS32();
                if (textureSurfaceLength > 0)
                {
                    buff.ReadS32(); // surface id
                    int textureIdsLength = buff.ReadS32();
                    for (int i = 0; i < textureIdsLength; i++)
                    {
                        buff.ReadS32(); // texture id
                    }
                }
            }
        }
    }

    /// <summary>
    /// One decoded debugger value. type chooses which field is meaningful: value for reals and
    /// bools, stringvalue for strings, and arrayID for arrays, pointers, refs and integers. For
    /// refs, arrayID also carries a mask in its high 32 bits and a value in its low 32 bits.
    /// </summary>
    class Variable
    {
        public string Name;
        public eVariableKind type;
        public string stringvalue;
        public double value;
        public ulong arrayID;
        public ulong objectID;
        public int dsPos; // struct id
        public eObjKind objKind;
        public bool ReadOnly;

        /// <summary>
        /// Text for the value column chosen by type. Integers are read from arrayID, not from
        /// value, and any kind not listed here falls back to stringvalue, which SetValue has
        /// already wrapped in quotes.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                switch (type)
                {
                    case eVariableKind.Real: return value.ToString();
                    case eVariableKind.Array: return string.Format("{0:X} <array>", arrayID);
                    case eVariableKind.Pointer: return string.Format("{0:X} <pointer>", arrayID);
                    case eVariableKind.Ref: return string.Format("{0:X} <ref>", arrayID);
                    case eVariableKind.Int32:
                    case eVariableKind.Int64: return string.Format("{0}", (Int64)arrayID);
                    // Any nonzero value counts as true.
                    case eVariableKind.Bool: return (value == 0.0) ? "false" : "true";
                    case eVariableKind.Object:
                        {
                            // Script references and other objects both print objectID in hex, but
                            // with different labels.
                            if (objKind == eObjKind.OBJECT_KIND_SCRIPTREF)
                                return String.Format("{0:X} <function>", objectID);
                            else
                                return String.Format("{0:X} <struct>", objectID);
                        }
                    default: return stringvalue; // string
                }
            }
        }

        // if user has set the model view type in 'Column Options' context menu - do not override on update (i.e. keep user's choice on update)
        public VarModel.eViewType fixedViewType = VarModel.eViewType.None;

        public int array2DRowIndex = -1; // if index >= 0 then this is the 2nd dimension into a 2D array

        public bool userCode = true;

        public Variable(string _name) { Name = _name; }
        public Variable(string _name, eVariableKind _type) { Name = _name; type = _type; }

        /// <summary>
        /// Builds from a null name and then copies every field, Name included, so the clone matches
        /// _other field by field.
        /// </summary>
        public static Variable Clone(Variable _other)
        {
            Variable copy = new Variable(null);
            copy.SetFrom(_other);
            return copy;
        }

        /// <summary>
        /// Copies every field. fixedViewType is copied too, so a view type the user picked travels
        /// with the copy.
        /// </summary>
        public void SetFrom(Variable _other)
        {
            Name = _other.Name;
            type = _other.type;
            fixedViewType = _other.fixedViewType;
            stringvalue = _other.stringvalue;
            value = _other.value;
            arrayID = _other.arrayID;
            objectID = _other.objectID;
            array2DRowIndex = _other.array2DRowIndex;
            dsPos = _other.dsPos;
            objKind = _other.objKind;
            userCode = _other.userCode;
            ReadOnly = _other.ReadOnly;
        }

        /// <summary>
        /// The high 32 bits of arrayID. For example, arrayID 0x0000000500000007 gives RefMask 5 and
        /// RefVal 7.
        /// </summary>
        internal uint RefMask { get { return (uint)(arrayID >> 32); } }
        /// <summary>
        /// The low 32 bits of arrayID, read as a signed int.
        /// </summary>
        internal int RefVal { get { return (int)(arrayID & 0xFFFFffff); } }

        /// <summary>
        /// Decodes an RValue into this variable. The low kind bits become type, and the flag bits
        /// above them can force a map or list view. A string gets quote marks, and objectID is
        /// taken from the same arrayID field. Refs whose mask has the DS bit, and Int64 values with
        /// a certain mask, then choose a view type too.
        /// </summary>
        public void SetValue(RValue rval)
        {
            type = (eVariableKind)(rval.kind & ((uint)eVariableKind.eBF_KIND));
            // Without any flag bits the fixed view is reset to None, so a view type forced by an
            // earlier flagged value does not carry over.
            if ((rval.kind & (~((uint)eVariableKind.eBF_KIND))) != 0)
            {
                // kind 11 & 12 are DS VIA FLAGS. (before anything else matters)
                if ((rval.kind & ((uint)eVariableKind.eBF_VIEWMAP)) != 0)
                {
                    fixedViewType = VarModel.eViewType.DS_Map;
                }
                else if ((rval.kind & ((uint)eVariableKind.eBF_VIEWLIST)) != 0)
                {
                    fixedViewType = VarModel.eViewType.DS_List;
                }
            }
            else
            {
                fixedViewType = VarModel.eViewType.None;
            }

            value = rval.val;
            // A null string stays null rather than becoming a pair of quote marks.
            if (rval.str != null)
            { stringvalue = String.Format("\"{0}\"", rval.str); }
            else { stringvalue = rval.str; }

            arrayID = rval.arrayID;
            // Objects and arrays share the same RValue field, so objectID and arrayID always hold
            // the same number after this call.
            objectID = rval.arrayID;
            objKind = (eObjKind)rval.objKind;

            // These checks run after the flag handling above, so a matching ref mask overrides any
            // view type chosen there.
            if (type == eVariableKind.Ref && (RefMask & 0x02000000) != 0) // if 0x02xxxxxx, then has type has bit set! - variable is a ref to another DS structure
            {
                // Only these exact mask values pick a structure view. Any other mask that has the
                // DS bit leaves fixedViewType as it is.
                switch (RefMask)
                {
                    case 33554433: fixedViewType = VarModel.eViewType.DS_List; break;
                    case 33554434: fixedViewType = VarModel.eViewType.DS_Map; break;
                    case 33554436: fixedViewType = VarModel.eViewType.DS_Grid; break;
                    case 33554440: fixedViewType = VarModel.eViewType.DS_Queue; break;
                    case 33554448: fixedViewType = VarModel.eViewType.DS_Stack; break;
                    case 33554464: fixedViewType = VarModel.eViewType.DS_Priority; break;
                    default: break;
                }
            }
            else if (type == eVariableKind.Int64 && RefMask == 0x04000001 && RefVal >= 100000) // instance so far have this type
            {
                fixedViewType = VarModel.eViewType.Instance;
            }

        }

    }

    /// <summary>
    /// Name-keyed store of variables that also keeps insertion order in AllVariables; the list and
    /// the dictionary always hold the same objects.
    /// </summary>
    class VariableManager
    {
        public List<Variable> AllVariables;
        private Dictionary<string, Variable> m_LookUp;
        public VariableManager()
        {
            AllVariables = new List<Variable>();
            m_LookUp = new Dictionary<string, Variable>();
        }

        /// <summary>
        /// Returns the existing variable when the name is already known, so repeated Adds never
        /// create duplicates. A null name makes the dictionary lookup throw.
        /// </summary>
        public Variable Add(string _name)
        {
            Variable retVar;
            if (!m_LookUp.TryGetValue(_name, out retVar))
            {
                retVar = new Variable(_name);
                m_LookUp.Add(_name, retVar);
                AllVariables.Add(retVar);
            }
            return retVar;
        }

        /// <summary>
        /// Returns null for an unknown name instead of creating one; Add is the call that creates.
        /// </summary>
        public Variable Find(string _name)
        {
            Variable retVar;
            if (m_LookUp.TryGetValue(_name, out retVar))
            {
                return retVar;
            }
            else
            {
                return null;
            }
        }
    }

    public static class ViewTypeMethods
    {
        /// <summary>
        /// Maps each DS view type to its structure type. Real, Instance, None and any other view
        /// give eNone.
        /// </summary>
        public static eDSType ToDSType(this VarModel.eViewType viewType)
        {
            eDSType dsType = eDSType.eNone;
            switch (viewType)
            {
                case VarModel.eViewType.DS_List:     dsType = eDSType.eDS_List; break;
                case VarModel.eViewType.DS_Map:      dsType = eDSType.eDS_Map; break;
                case VarModel.eViewType.DS_Stack:    dsType = eDSType.eDS_Stack; break;
                case VarModel.eViewType.DS_Queue:    dsType = eDSType.eDS_Queue; break;
                case VarModel.eViewType.DS_Priority: dsType = eDSType.eDS_Priority; break;
                case VarModel.eViewType.DS_Grid:     dsType = eDSType.eDS_Grid; break;
            }
            return dsType;
        }
    }

    /// <summary>
    /// Tree-view model over one Variable. It decides display text, whether a node can expand and
    /// what its children are, fetching them through the debugger's array, instance and structure
    /// managers.
    /// </summary>
    public class VarModel
    {
        public enum eViewType
        {
            /// <summary>
            /// The numeric order matters: IsDSViewType treats everything from DS_List to DS_Grid as
            /// a structure view, so a new structure view must sit inside that range and other views
            /// outside it.
            /// </summary>
            None = -1,
            Real = 0,
            DS_List,
            DS_Map,
            DS_Stack,
            DS_Queue,
            DS_Priority,
            DS_Grid,
            Instance, 
            ViewTypeCount
        }

        public const int kObjectBaseID = 100000;

        /// <summary>
        /// Range test on the enum values: DS_List to DS_Grid inclusive, so Real, Instance, None and
        /// ViewTypeCount all give false.
        /// </summary>
        public static bool IsDSViewType(eViewType _viewType)
        {
            return (int)_viewType >= (int)eViewType.DS_List && (int)_viewType <= (int)eViewType.DS_Grid;
        }

        internal Variable var;
        /// <summary>
        /// Unique key for this node, built as the parent's full name followed by this variable's
        /// name.
        /// </summary>
        string fullName;

        public eViewType FixedViewType { get { return var.fixedViewType; } }
        public eVariableKind VarType { get { return var.type; } }
        public eObjKind ObjKind { get { return var.objKind; } }

        public eScopeDistance Scope { get; internal set; }

        /// <summary>
        /// Reads the number from the field that holds it for the kind: value for reals and group
        /// nodes, the low part of arrayID for integers and instances. Every other kind gives -1.
        /// </summary>
        public int GetIntValue()
        {
            switch (VarType)
            {
                case eVariableKind.Real:
                case eVariableKind.GridNode:
                case eVariableKind.DSGroupNode: return (int)var.value;
                case eVariableKind.Int32:
                case eVariableKind.Int64: return (int)var.arrayID;
                case eVariableKind.InstanceNode:
                case eVariableKind.InstanceID: return (int)var.arrayID;
                default: return -1;
            }
        }

        /// <summary>
        /// For a ref into another structure the index is the ref's low 32 bits; otherwise it is the
        /// plain integer value from GetIntValue.
        /// </summary>
        public int GetDSIndex()
        {
            if ((RefMask & (uint)eRefKind.eRefMask_DS) != 0) // if 0x02000000 then reference to another DS
            {
                return RefVal;
            }
            else
            {
                return GetIntValue();
            }
        }

        internal uint RefMask { get { return var.RefMask; } }
        internal int RefVal { get { return var.RefVal; } }

        /// <summary>
        /// Instance-scope refs and resource refs skip the type check. Every other variable has to
        /// be a real, string, int32, int64 or bool to be edited. Read-only variables are never
        /// editable, whatever their kind.
        /// </summary>
        public bool IsEditable()
        {
            if (!(var.type == eVariableKind.Ref && (var.RefMask == (uint)eRefKind.eRef_InstanceScope // Instance
                || (var.RefMask & (uint)eRefKind.eRefMask_Resource) != 0))) // or refering to a resource
            {
                if (var.type != eVariableKind.Real
                    && var.type != eVariableKind.String
                    && var.type != eVariableKind.Int32
                    && var.type != eVariableKind.Int64
                    && var.type != eVariableKind.Bool)
                    return false;
            }

            if (var.ReadOnly == true)
                return false;

            return true;
        }

        public bool IsWatchable()
        {
            if (var.ReadOnly == true)
            {
                return false;
            }

            // Relies on eVariableKind placing Array and the container kinds at or after Array, so
            // one comparison rules them all out.
            if (var.type >= eVariableKind.Array) // if Array or ArrayNode or Object or ObjectNode etc
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// One shared placeholder list holding a single "&lt;no data&gt;" string row. GetChildren
        /// returns this same list object every time, so callers must not change it.
        /// </summary>
        static List<VarModel> ErrorChildList;
        static VarModel()
        {
            ErrorChildList = new List<VarModel>(1);
            Variable emptyVar = new Variable("");
            emptyVar.type = eVariableKind.String;
            emptyVar.stringvalue = "<no data>";
            // The empty name is shown as "_", and with a parent name of "" its full name becomes
            // "_".
            ErrorChildList.Add(new VarModel(emptyVar, eScopeDistance.Unknown, ""));
        }

        // For 'Watch List' - so it can keep it's own list of VarWatchModels
        internal VarModel()
        {
            // derived class does the construction
        }

        /// <summary>
        /// A variable that is not user code always takes the EngineCode scope, whatever _scope was
        /// passed.
        /// </summary>
        internal VarModel(Variable _var, eScopeDistance _scope, string _parentName)
        {
            var = _var;
            Scope = (eScopeDistance)(var.userCode == true ? (int)_scope : (int)eScopeDistance.EngineCode);

            var name = string.IsNullOrEmpty(_var.Name) ? "_" : _var.Name;
            if (_parentName != null)
            {
                // name only has to be unique in its scope
                fullName = _parentName + name;
            }
            else
            {
                fullName = name;
            }
        }

        internal void SetValue(RValue rval)
        {
            var.SetValue(rval);
        }


        public string FullName { get { return fullName; } set { fullName = value; } }
        /// <summary>
        /// Only non-function objects have object vars; other kinds and script refs give null. An
        /// empty result from the instance manager also gives null instead of an empty list.
        /// </summary>
        public List<VarModel> GetObjectVars()
        {
            if (VarType != eVariableKind.Object || ObjKind == eObjKind.OBJECT_KIND_SCRIPTREF)
            {
                return null;
            }
            var varList = GMDebugger.Instance.InstanceMan.GetOrFetchJsInstanceVars(var.objectID, this);
            if (varList != null && varList.Count > 0)
            {
                return MakeModelList(varList, Scope, fullName);
            }
            return null;
        }


        // display value depends on whether a view type has been set on the variable (or display particular value e.g. Instance or ds index)
        public string DisplayValue(eViewType _viewType)
        {
            // Numeric kinds can be shown as a plain number, as an instance or as a structure,
            // depending on the view asked for. A view that maps to no structure, such as None,
            // falls through to the checks below.
            if (VarType == eVariableKind.Real || VarType == eVariableKind.Int32 || VarType == eVariableKind.Int64)
            {
                if (_viewType == eViewType.Real)
                {
                    return var.DisplayValue;
                }
                else if (_viewType == eViewType.Instance)
                {
                    int instId = GetIntValue();
                    return GetInstanceDisplayValue(instId);
                }
                else
                {
                    eDSType dsType = GetStructureType(_viewType);
                    if (dsType != eDSType.eNone)
                    {
                        return GetDSTypeDisplayValue(dsType); 
                    }
                }
            }
            // If the display value does not parse as an integer, it is taken as an object name and
            // that name's object index is shown instead.
            if (VarType == eVariableKind.InstanceID && _viewType == eViewType.Real)
            {
                int instanceId;
                if (Int32.TryParse(var.DisplayValue, out instanceId) == true)
                {
                    return instanceId.ToString();
                }
                else
                {
                    return GameLayout.Instance.GetObjectIndex(var.DisplayValue).ToString();
                }
                
            }
            else if (VarType == eVariableKind.Ref)
            {
                return GetRefDisplayValue();
            }

 
            return var.DisplayValue;
        }

        /// <summary>
        /// Picks text by which mask group RefMask belongs to. Object refs other than instance
        /// scope, DS masks with no known structure type and unlisted resource masks all fall
        /// through to the generic form, for example "7 &lt;ref&gt;".
        /// </summary>
        private string GetRefDisplayValue()
        {
            if ((RefMask & (uint)eRefKind.eRefMask_Obj) != 0)
            {
                // Only the instance-scope mask gets instance text; other object masks drop to the
                // generic form at the end.
                if (RefMask == (uint)eRefKind.eRef_InstanceScope)
                {
                    return GetInstanceDisplayValue(RefVal);
                }
            }
            else if ((RefMask & (uint)eRefKind.eRefMask_DS) != 0) // if greater than 0x02000000 (yySS)
            {
                eDSType dsType;
                // The same mask values as in Variable.SetValue, mapped here straight to structure
                // types.
                switch (RefMask)
                {
                    case 33554433: dsType = eDSType.eDS_List; break;
                    case 33554434: dsType = eDSType.eDS_Map; break;
                    case 33554436: dsType = eDSType.eDS_Grid; break;
                    case 33554440: dsType = eDSType.eDS_Queue; break;
                    case 33554448: dsType = eDSType.eDS_Stack; break;
                    case 33554464: dsType = eDSType.eDS_Priority; break;
                    default: dsType = eDSType.eNone; break;
                }

                if (dsType != eDSType.eNone)
                {
                    return GetDSTypeDisplayValue(dsType);
                }
            }
            else if ((RefMask & (uint)eRefKind.eRefMask_Resource) != 0 || (RefMask & (uint)eRefKind.eRefMask_VMSys) != 0)
            {
                // The resource and system masks share one switch. Only instance and room refs look
                // up a name to show with the label.
                string typeKey = null;
                string linkExtraInfo = null; // only used for instances and rooms
                switch (RefMask)
                {
                    case (uint)eRefKind.eRef_Instance: typeKey = "ResourceTree_Objects_Singular"; linkExtraInfo = GameLayout.Instance.GetObjectNameFromId(RefVal); break; 
                    case (uint)eRefKind.eRef_Sprite: typeKey = "ResourceTree_Sprites_Singular"; break;
                    case (uint)eRefKind.eRef_Sound: typeKey = "ResourceTree_Sounds_Singular"; break; 
                    case (uint)eRefKind.eRef_Room: typeKey = "ResourceTree_Rooms_Singular"; linkExtraInfo = GameLayout.Instance.GetRoomNameFromId(RefVal); break;
                    case (uint)eRefKind.eRef_NewPath: typeKey = "ResourceTree_Paths_Singular"; break;
                    case (uint)eRefKind.eRef_Script: typeKey = "ResourceTree_Scripts_Singular"; break;
                    case (uint)eRefKind.eRef_Font: typeKey = "ResourceTree_Fonts_Singular"; break;
                    case (uint)eRefKind.eRef_Timeline: typeKey = "ResourceTree_Timelines_Singular"; break;
                    case (uint)eRefKind.eRef_Tileset: typeKey = "ResourceTree_Tilesets_Singular"; break;
                    case (uint)eRefKind.eRef_Shader: typeKey = "ResourceTree_Shaders_Singular"; break;
                    case (uint)eRefKind.eRef_Sequence: typeKey = "ResourceTree_Sequences_Singular"; break;
                    case (uint)eRefKind.eRef_AnimCurve: typeKey = "ResourceTree_AnimCurves_Singular"; break;
                    case (uint)eRefKind.eRef_ParticleSystem: typeKey = "ResourceTree_ParticleSystems_Singular"; break;
                    case (uint)eRefKind.eRef_Tilemap: typeKey = "ResourceTree_Tilemaps_Singular"; break;
                    // sys ref types
                    case (uint)eRefKind.eRef_Buffer: typeKey = "Debugger_RefID_Buffer"; break;
                    case (uint)eRefKind.eRef_VertexBuffer: typeKey = "Debugger_RefID_VertexBuffer"; break;
                    case (uint)eRefKind.eRef_VertexFormat: typeKey = "Debugger_RefID_VertexFormat"; break;
                    case (uint)eRefKind.eRef_Surface: typeKey = "Debugger_RefID_Surface"; break;
                    case (uint)eRefKind.eRef_TimeSource: typeKey = "Debugger_RefID_TimeSource"; break;
                    case (uint)eRefKind.eRef_Layer: typeKey = "Debugger_RefID_Layer"; break;
                    case (uint)eRefKind.eRef_Flexpanel: typeKey = "Debugger_RefID_Flexpanel"; break;
                    default: break;
                } // switch

                if (typeKey != null)
                {
                    // The key is turned into localized text. For example, a room ref with RefVal
                    // 12 whose room is named rm_start gives 12 <ref room-label 'rm_start'>, where
                    // room-label is the localized text.
                    string refIdValString =  SolbeTec.Core.Utils.Language.GetString(typeKey);
                    string retString;
                    if (linkExtraInfo == null)
                        retString = string.Format("{0} <ref {1}>", var.RefVal, refIdValString);
                    else
                        retString = string.Format("{0} <ref {1} '{2}'>", var.RefVal, refIdValString, linkExtraInfo);

                    return retString;
                }
            }
            return $"{var.RefVal} <ref>";

        }

        /// <summary>
        /// Shows the structure index, then either the structure's own text when it is already
        /// known, or the bracketed type name, for example "3 [" followed by the name and "]".
        /// </summary>
        private string GetDSTypeDisplayValue(eDSType dsType)
        {
            int index = GetDSIndex();
            DSStructure structure = GetDSStructure(dsType);
            string value;

            if (structure != null)
            {
                value = structure.DisplayValue();
            }
            else
            {
                value = string.Format("[{0}]", DSStructure.DSNameString(dsType));
            }

            return string.Format("{0} {1}", index, value);
        }

        /// <summary>
        /// Non-negative ids show the object name when the instance manager knows it, for example "5
        /// (Instance of obj_player)", and otherwise "5 (Instance)". Negative ids become refs, and
        /// -4 gets the extra word noone: "-4 &lt;ref Instance noone&gt;".
        /// </summary>
        private string GetInstanceDisplayValue(int _instId)
        {
            if (_instId >= 0)
            {
                uint instId = (uint)_instId;
                string objName = GMDebugger.Instance.InstanceMan.GetInstanceObjectName(instId);

                if (!string.IsNullOrEmpty(objName))
                    return string.Format("{0} (Instance of {1})", instId, objName);

                return string.Format("{0} (Instance)", _instId);
            }
            else
            {
                const int noOne = -4;
                string extraInfo = _instId == noOne ? " noone" : string.Empty;
                return $"{_instId} <ref Instance{extraInfo}>";
            }
        }

        public string DisplayName { get { return var.Name; } }

        /// <summary>
        /// The checks run in order. Containers, instance nodes, group nodes and 2D array rows
        /// always expand. Instance-scope refs expand. Flex panel refs expand only on a new enough
        /// target that is not running. Any other view type except None and Real counts as a
        /// structure.
        /// </summary>
        public bool HasChildren(eViewType _viewType)
        {
            if ((var.type == eVariableKind.Object && var.objKind != eObjKind.OBJECT_KIND_SCRIPTREF)
                || var.type == eVariableKind.Array
                || var.type == eVariableKind.InstanceNode
                || var.type == eVariableKind.DSGroupNode
                || var.array2DRowIndex >= 0)
            {
                return true;
            }
            else if (var.type == eVariableKind.Ref && RefMask == (uint)eRefKind.eRef_InstanceScope)
            {
                return true;
            }
            else if (var.type == eVariableKind.Ref && RefMask == (uint)eRefKind.eRef_Flexpanel && GameLayout.VersionCode >= GameLayout.kFlexPanelMinVersion)
            {
                if (DebuggerManager.IsTargetRunning())
                {
                    return false;
                }
                return true;
            }
            else if (_viewType != eViewType.None && _viewType != eViewType.Real)
            {
                return true; // structure
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds child models from the manager that owns the data. _bRequestFetch is passed on so
        /// a manager can start fetching values it does not have yet. Array and structure children
        /// keep this node's scope, while object, flex panel and instance children use the Instance
        /// scope. Anything unmatched gets the shared "&lt;no data&gt;" list.
        /// </summary>
        public List<VarModel> GetChildren(eViewType _viewType, bool _bRequestFetch = true)
        {
            if (var.type == eVariableKind.Array || var.type == eVariableKind.ArrayNode)
            {
                return MakeModelList(GMDebugger.Instance.ArrayMan.GetArrayVars(var.arrayID, this, _bRequestFetch),
                    Scope, fullName);
            }
            else if (var.type == eVariableKind.Object)
            {
                return MakeModelList(GMDebugger.Instance.InstanceMan.GetJsInstanceVars(var.objectID, this, _bRequestFetch),
                     eScopeDistance.Instance, fullName);
            }
            else if (var.type == eVariableKind.Ref && RefMask == (uint)eRefKind.eRef_Flexpanel && GameLayout.VersionCode >= GameLayout.kFlexPanelMinVersion)
            {
                if (!DebuggerManager.IsTargetRunning())
                {
                    uint id = (uint)RefVal;
                    return MakeModelList(GMDebugger.Instance.InstanceMan.GetFlexPanelVars(id, this, _bRequestFetch), eScopeDistance.Instance, fullName);
                }
                else
                {
                    // While the target runs, a flex panel shows no children: an empty list, not
                    // the placeholder.
                    return MakeModelList(null, eScopeDistance.Instance, fullName);
                }
            }
            else
            {
                // instances - are either Instance view type - OR a treeview child item of an instance DS structure
                bool isInstanceRef = var.type == eVariableKind.Ref && RefMask == (uint)eRefKind.eRef_InstanceScope;

                if (_viewType == eViewType.Instance || var.type == eVariableKind.InstanceNode || isInstanceRef)
                {
                    uint instance;
                    if (isInstanceRef)
                    {
                        // Instance refs carry the id in the low 32 bits; the other two cases read
                        // it through GetIntValue.
                        instance = (uint)RefVal;
                    }
                    else
                    {
                        instance = (uint)GetIntValue();
                    }

                    return MakeModelList(GMDebugger.Instance.InstanceMan.GetInstanceVars(instance, this, _bRequestFetch),
                        eScopeDistance.Instance, fullName);
                }

                // Only reached when the node is not an instance. A view with no structure type
                // ends at the placeholder list below.
                eDSType structType = GetStructureType(_viewType);
                if (structType != eDSType.eNone)
                {
                    return MakeModelList(GMDebugger.Instance.StructureManager.GetStructVars(this, structType, _bRequestFetch),
                        Scope, fullName);
                }
            }

            return ErrorChildList;
        }

        /// <summary>
        /// Null input gives a new empty list, never null. Each model is made with the same scope
        /// and parent name, except that non-user-code variables still switch to EngineCode in the
        /// constructor.
        /// </summary>
        internal static List<VarModel> MakeModelList(IList<Variable> varList, eScopeDistance _scope, string _parentName = null)
        {
            if (varList == null)
                return new List<VarModel>(0);

            List<VarModel> models = new List<VarModel>(varList.Count);
            for (int i = 0; i < varList.Count; i++)
            {
                VarModel model = new VarModel(varList[i], _scope, _parentName);
                models.Add(model);
            }
            return models;
        }

        private DSStructure GetStructure(eViewType _viewType, out eDSType _dsType)
        {
            if (var.type == eVariableKind.GridNode)
            {
                _dsType = eDSType.eDS_Grid;
            }
            else
            {
                _dsType = _viewType.ToDSType();
            }
     
            if (_dsType != eDSType.eNone)
            {
              return GetDSStructure(_dsType);
            }
            return null;
        }

        /// <summary>
        /// The manager fills the structure through an out parameter. Callers such as
        /// GetDSTypeDisplayValue handle a null result by falling back to the type name.
        /// </summary>
        private DSStructure GetDSStructure(eDSType _dsType)
        {
            DSStructureManager structMgr = GMDebugger.Instance.StructureManager;
            int index = GetDSIndex();
            structMgr.GetStructureAtIndex(_dsType, index, out DSStructure structure);
            return structure;
        }

        /// <summary>
        /// A grid node is always a grid, and a group node keeps its child group kind in arrayID,
        /// cast straight to the structure type. Every other kind uses the view type's mapping, so
        /// None and Real give eNone.
        /// </summary>
        private eDSType GetStructureType(eViewType _viewType)
        {
            eDSType dsType;

            if (var.type == eVariableKind.GridNode)
            {
                dsType = eDSType.eDS_Grid;
            }
            else if (var.type == eVariableKind.DSGroupNode) // var.index is 'child group kind' - delegate to 'GetChildren' to get generic use of children
            {
                // For use of generic 'children' function call - var.index is set to 'child group kind' - 'GetChildren(eViewType _viewType)'
                dsType = (eDSType)var.arrayID; // DSGroupKind
            }
            else
            {
                dsType = _viewType.ToDSType();
            }

            return dsType;
        }
    }

    /// <summary>
    /// Tells which variable window a model belongs to, together with the chain of parent models and
    /// the view type each was opened with.
    /// </summary>
    public class VarContext
    {
        public enum eType
        {
            Local,
            Global,
            Instance,
            SelectedInstance,
            AllInstances,
            Watch,
        }

        public eType Type;
        public List<ParentInfo> ParentObjects;

        public class ParentInfo
        {
            public VarModel Var;
            public VarModel.eViewType ViewType;
            public ParentInfo(VarModel _model, VarModel.eViewType _viewType)
            {
                Var = _model; ViewType = _viewType;
            }
        }

        public VarContext(eType _type)
        {
            Type = _type;
        }
    }
}

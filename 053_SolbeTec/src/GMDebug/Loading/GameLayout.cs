/*
 * Reads the game layout message sent by a running game into debugger state. After checking the
 * command and the data version, _ParseGameLayout walks a fixed sequence of tagged chunks and hands
 * each chunk to a reader. The readers fill the shared script table of ProjectDebugInfo by index,
 * giving each entry its addresses, names, type and lookup keys. They also build the Objects, Rooms
 * and Timelines collections that the Find and Get methods search. Init must run before parsing,
 * because the static ParseGameLayout forwards to the singleton, and Quit drops the static state
 * and clears the variable-name table that the FUNC reader fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GMDebug.Utils;
using SolbeTec.Resources;

namespace SolbeTec.GMDebug.Loading;

/// <summary>
/// Holds one parsed layout at a time through the static singleton; the static version and platform
/// codes are set while parsing and read by the version-gated part of ReadFunctionNames.
/// </summary>
class GameLayout
{
    /// <summary>
    /// Each tag is compared with the 32-bit value read just before its chunk in _ParseGameLayout; a
    /// mismatch logs the value in hex and stops parsing.
    /// </summary>
    const uint OBJ_CHUNK = 0x4F424A5F;
    const uint SCRT_CHUNK = 0x53435254;
    const uint VMCODE_CHUNK = 0x434F4445;
    const uint FUNC_CHUNK = 0x46554E43;
    const uint CCOD_CHUNK = 0x43434F44;
    const uint UICC_CHUNK = 0x55494343;    // "UICC"
    const uint TMLN_CHUNK = 0x544D4C4E;

    /// <summary>
    /// PlatformCode keeps the raw integer read from the header; nothing in this file converts it to
    /// this enum.
    /// </summary>
    public enum ePlatform
    {
        Win32 = 0,
        Mac = 1,
        PSP = 2,
        IOS = 3,
        Android = 4,
        Symbian = 5,
        Linux = 6,
        Winphone = 7,
        Tizen = 8,
        Win8Native = 9,
        WiiU = 10,
        e3DS = 11,
        PSVita = 12,
        BB10 = 13,
        PS4 = 14,
        PS5 = 15,
        XboxOne = 16,
        XboxSeriesXS = 17,
        PS3 = 18,
        Wasm = 19,
        OperaGX = 20,
    };

    /// <summary>
    /// Keyed by object ID; ReadObjects replaces the whole dictionary, and a repeated ID keeps only
    /// the last object read.
    /// </summary>
    public Dictionary<int, yyObject> Objects { get; set; }
    public List<yyRoom> Rooms;
    public List<yyTimeline> Timelines;

    static GameLayout ms_instance;
    static public GameLayout Instance => ms_instance;

    /// <summary>
    /// Both are assigned from the header before the version range check, so they hold the received
    /// values even when the layout is rejected.
    /// </summary>
    static public int PlatformCode = -1;
    static public uint VersionCode = 0;

    /// <summary>
    /// Created by Init and nulled by Quit; each reader captures the instance held here when it
    /// starts.
    /// </summary>
    static public norraVio ProjectDebugInfo;
    static public Keywords Keywords;

    /// <summary>
    /// Data version milestones; _ParseGameLayout accepts versions 12 (VC_OBJ_KIND) through 22
    /// (VC_INST_BUILTIN2), and ReadFunctionNames checks VersionCode against two of these values.
    /// </summary>
    internal const int VC_LAYER_BUILTIN = 5;
    internal const int VC_LOCALS_CHANGED = 6;
    internal const int VC_FPS_BUFFER = 7;
    internal const int VC_SEQ_INITIAL = 10;
    internal const int VC_MEM_OPT = 11;
    internal const int VC_OBJ_KIND = 12;
    internal const int VC_SELF_STRUCT = 13;
    internal const int VC_TEXIDS = 14;
    internal const int VC_VAR_NAME_LOOKUP = 15;
    internal const int VC_SEQINST_BUILTIN = 16;
    internal const int VC_INST_VARSTRING = 17;
    internal const int VC_GLOBAL_VARSTRING = 18;
    internal const int VC_LOCAL_VARSTRING = 19;
    internal const int VC_FLEXPANEL_STRUCT = 20;
    internal const int VC_LAYER_BUILTIN_RVAL = 21;
    internal const int VC_INST_BUILTIN2 = 22;
    /// <summary>Flex panel refs can be opened from this version on.</summary>
    internal const int kFlexPanelMinVersion = VC_FLEXPANEL_STRUCT;
    const int MAX_VERSION_CODE = VC_INST_BUILTIN2;
    const int MIN_VERSION_CODE = VC_OBJ_KIND;

    public static void Init()
    {
        ms_instance = new GameLayout();
        ProjectDebugInfo = new norraVio();
        Keywords = new Keywords();
    }

    public static void Quit()
    {
        // Clears the table ReadFunctionNames filled, so a later session does not see stale
        // variable names.
        GMDebugger.Instance.VariableNameLookup.Clear();
        ProjectDebugInfo = null;
        Keywords = null;
        ms_instance = null;
    }

    /// <summary>
    /// Returns null for an unknown ID, because TryGetValue leaves the out value at its default.
    /// </summary>
    public yyObject GetObjectFromID(int _id)
    {
        Objects.TryGetValue(_id, out yyObject obj);
        return obj;
    }

    /// <summary>
    /// Returns the last match in dictionary enumeration order; with a project given, only objects
    /// whose PrefabProject is that project are considered.
    /// </summary>
    public yyObject FindObject(string _objname, GMProject _project = null)
    {
        if (Objects?.Values == null) return null;

        return _project == null
            ? Objects.Values.LastOrDefault(_obj => _obj.Name == _objname)
            // search inside prefab
            : Objects.Values.Where(_obj => _obj.PrefabProject == _project)
                .LastOrDefault(_obj => _obj.Name == _objname);
    }

    /// <summary>
    /// A null or empty name skips the search, and any miss yields -1.
    /// </summary>
    public int GetObjectIndex(string _objName)
    {
        yyObject obj = null;
        if (!string.IsNullOrEmpty(_objName))
        {
            obj = FindObject(_objName);
        }

        return obj?.ID ?? -1;
    }

    public yyTimeline FindTimeline(string _timelineName)
    {
        if (Timelines != null)
        {
            // Walking the list backwards makes the last timeline with that exact, case-sensitive
            // name win.
            foreach (yyTimeline rsc in Timelines.Reverse<yyTimeline>())
            {
                if (rsc.Name.Equals(_timelineName))
                {
                    return rsc;
                }
            }
        }
        return null;
    }

    public yyRoom FindRoom(string _roomName)
    {
        // As with timelines, the reverse walk returns the last room with a matching name.
        foreach (yyRoom rsc in Rooms.Reverse<yyRoom>())
        {
            if (rsc.Name.Equals(_roomName))
            {
                return rsc;
            }
        }
        return null;
    }

    public string GetObjectNameFromId(int id)
    {
        return GetObjectFromID(id)?.Name;
    }

    /// <summary>
    /// The ID is a position in Rooms, which ReadCreationCode fills in arrival order; a negative or
    /// too-large ID gives null.
    /// </summary>
    public string GetRoomNameFromId(int id)
    {
        string name = null;
        if (Rooms != null)
        {
            if (id >= 0 && id < Rooms.Count)
            {
                name = Rooms[id].Name;
            }
        }
        return name;
    }

    /// <summary>
    /// Object event script names start with this prefix, and collision events place the split
    /// marker before the other object's name.
    /// </summary>
    const string kObjScriptPrepend = "gml_Object_";
    const string kCollisionSplit = "_Collision_";


    /// <summary>
    /// Each object record is six 32-bit fields and a name, followed, for each of the MAX_EVENTS
    /// event types, by a sub-event count and that many records of sub-event, script index, pointer
    /// and script name.
    /// </summary>
    public void ReadObjects(DataBuffer _pBuffer)
    {
        int prependLength = kObjScriptPrepend.Length;
        norraVio norravio = ProjectDebugInfo;
        int objects = (int)_pBuffer.ReadU32();
        Objects = new Dictionary<int, yyObject>();
        for (int i = 0; i < objects; i++)
        {
            yyObject obj = new yyObject();
            obj.ID = (int)_pBuffer.ReadU32();
            obj.Flags = _pBuffer.ReadU32();
            obj.SpriteIndex = (int)_pBuffer.ReadU32();
            obj.MaskIndex = (int)_pBuffer.ReadU32();
            obj.Depth = (int)_pBuffer.ReadU32();
            obj.Parent = (int)_pBuffer.ReadU32();
            obj.Name = _pBuffer.ReadString();

            obj.Events = new List<yyEvent>[yyEvent.MAX_EVENTS];
            for (int eventID = 0; eventID < yyEvent.MAX_EVENTS; eventID++)
            {
                // Each event contains an array of sub-events
                obj.Events[eventID] = new List<yyEvent>();
                int SubEvents = (int)_pBuffer.ReadU32();
                for (int SubEventIndex = 0; SubEventIndex < SubEvents; SubEventIndex++)
                {
                    yyEvent newEvent = new yyEvent();
                    newEvent.SubEvent = (int)_pBuffer.ReadU32();
                    newEvent.ScriptIndex = (int)_pBuffer.ReadU32();
                    newEvent.ScriptBaseAddress = _pBuffer.ReadPtr();
                    newEvent.ScriptName = _pBuffer.ReadString();
                    newEvent.Object = obj;

                    // fix up the script
                    yyScripts script = norravio.Scripts[newEvent.ScriptIndex];
                    // The script index is used without a range check, so the shared table must
                    // already hold that entry; event scripts start with the offset address equal
                    // to the base address.
                    script.BaseAddress = newEvent.ScriptBaseAddress;
                    script.OffsetAddress = script.BaseAddress;
                    script.Name = newEvent.ScriptName;
                    script.Type = eScriptType.Object;
                    script.ResourceName = obj.Name;

                    if (script.Name.StartsWith(kObjScriptPrepend))
                    {
                        // extract object name and collision object name from script name.
                        if (eventID == yyEvent.COLLISION)
                        {
                            // Example: "gml_Object_oPlayer_Collision_oWall" has the marker at 18,
                            // so ResourceName is Substring(11, 7) = "oPlayer" and the collision
                            // name starts at 18 + 11 = 29, giving "oWall".
                            int ind = script.Name.LastIndexOf(kCollisionSplit);
                            if (ind >= 0)
                            {
                                script.ResourceName = script.Name.Substring(prependLength, ind - prependLength);
                                int col_name_start = ind + kCollisionSplit.Length;
                                script.CollisionObjectName = script.Name.Substring(col_name_start, script.Name.Length - col_name_start);
                            }
                        }
                        else
                        {
                            // The last two underscores bound the event part, so underscores inside
                            // the object name survive. Example: "gml_Object_oPlayer_Step_0" has
                            // its last '_' at 23 and the one before at 18, so ResourceName is
                            // "oPlayer".
                            int ind = script.Name.LastIndexOf('_');
                            if (ind > 0)
                            {
                                ind = script.Name.LastIndexOf('_', ind - 1);
                                if (ind >= 0)
                                {
                                    script.ResourceName = script.Name.Substring(prependLength, ind - prependLength);
                                }
                            }
                        }
                        // An existing display name is kept; otherwise the prefix is cut, giving
                        // e.g. "oPlayer_Step_0".
                        if (script.m_displayName == null) script.DisplayName = script.Name[prependLength..];

                        // check if this script belongs to a prefab instance
                        script.PrefabProject = GMDebugger.Instance.FindPrefabProject(script.ResourceName, out var originalName);
                        // update ResourceName to contain original object name
                        if (originalName != null)
                        {
                            script.ResourceName = originalName;
                        }

                        // One event script found in a prefab is enough to mark the whole object as
                        // belonging to that project.
                        if (script.PrefabProject != null)
                        {
                            obj.PrefabProject = script.PrefabProject;
                        }
                    }

                    script.EventId = eventID;
                    script.SubEventId = newEvent.SubEvent;
                    // add to list
                    obj.Events[eventID].Add(newEvent);
                    // Collision keys pair the two object names, e.g. "oPlayer_oWall"; other events
                    // use object, event and sub-event, e.g. "oPlayer_3_0".
                    if (eventID == yyEvent.COLLISION)
                    {
                        string key = string.Format("{0}_{1}", script.ResourceName, script.CollisionObjectName);
                        norravio.AddScriptKey(key, script);
                    }
                    else
                    {
                        string key = string.Format("{0}_{1}_{2}", script.ResourceName, script.EventId, script.SubEventId);
                        norravio.AddScriptKey(key, script);
                    }
                }
            }

            // store object
            Objects[obj.ID] = obj;
        }
    }


    /// <summary>
    /// Names and addresses already-indexed script table entries; each record has an index, and real
    /// entries add two pointers and a name.
    /// </summary>
    public void ReadScripts(DataBuffer _pBuffer)
    {
        norraVio norravio = ProjectDebugInfo;
        int iScripts = (int)_pBuffer.ReadU32();
        for (int i = 0; i < iScripts; i++)
        {
            int script_index = (int)_pBuffer.ReadU32();
            if (script_index != -1)
            {
                // look this script up
                ulong code_addr = _pBuffer.ReadPtr();

                // store the name
                ulong off_addr = _pBuffer.ReadPtr();
                string name = _pBuffer.ReadString();

                // Out-of-range entries have already consumed their pointers and name above, so the
                // stream stays aligned.
                if (script_index >= 0 && script_index < norravio.Scripts.Count)
                {
                    yyScripts script = norravio.Scripts[script_index];
                    script.BaseAddress = code_addr;
                    script.OffsetAddress = off_addr;
                    if (script.m_displayName == null) script.DisplayName = name;
                    script.Type = eScriptType.Script;
                    script.ResourceName = script.DisplayName;
                    // Only entries whose base and offset addresses match are hashed and registered
                    // in ScriptLookup.
                    if (script.BaseAddress == script.OffsetAddress)
                    {
                        // add to hash
                        norravio.AddScriptKey(script.ResourceName, script);
                        // check if it belongs to a prefab
                        script.PrefabProject =
                          GMDebugger.Instance.FindPrefabProject(script.Name, out var _);
                        var prefabScriptKey = script.ResourceName;
                        // If it belongs to a prefab, we need to add project name before script name
                        if (script.PrefabProject != null)
                        {
                            // Example: a script "scr_move" in prefab project "Tools" is registered
                            // as "Tools:scr_move"; non-prefab scripts use the bare name.
                            prefabScriptKey = $"{script.PrefabProject.name}:{script.ResourceName}";
                        }

                        norravio.ScriptLookup[prefabScriptKey] = script;
                    }

                }
            }
            else
            {
                // A -1 index carries only a name, which is read and dropped to keep the buffer
                // position right.
                _pBuffer.ReadString();
            }
        }
    }

    private void ReadTimelineCode(DataBuffer _pBuffer)
    {
        int tmlns = (int)_pBuffer.ReadU32();
        // A zero or negative count returns before Timelines is assigned, leaving whatever list it
        // held.
        if (tmlns <= 0)
        {
            return;
        }
        norraVio norravio = ProjectDebugInfo;
        Timelines = new List<yyTimeline>(tmlns);
        for (int i = 0; i < tmlns; i++)
        {
            string timelineName = _pBuffer.ReadString();
            int moments = (int)_pBuffer.ReadU32();
            yyTimeline timeline = new yyTimeline(i, moments);
            timeline.Name = timelineName;
            Timelines.Add(timeline);
            for (int j = 0; j < moments; j++)
            {
                int offset = (int)_pBuffer.ReadU32();
                int scriptIndex = (int)_pBuffer.ReadU32();
                ulong address = _pBuffer.ReadPtr();
                yyScripts script = norravio.Scripts[scriptIndex];
                script.BaseAddress = address;
                script.OffsetAddress = script.BaseAddress;
                // Example: timeline "tl_intro" with a moment at offset 30 gives the name "Step 30"
                // and the key "tl_intro_30"; MomentIndex is the moment's position, not its offset.
                script.Name = string.Format("Step {0}", offset);
                script.Type = eScriptType.TimelineAction;
                timeline.Scripts.Add(script);
                script.ResourceName = timeline.Name;
                script.MomentIndex = j;
                string key = string.Format("{0}_{1}", timeline.Name, offset);
                norravio.AddScriptKey(key, script);
            }
        }
    }

    private void ReadUILayersCreationCode(DataBuffer _pBuffer)
    {
        // Every UI creation script gets the name of the first GMRoomUI resource in the current
        // project, or an empty string when there is none.
        var uiLayer = ProjectInfo.Current?.GetResourcesByType<GMRoomUI>()?.FirstOrDefault();
        string UILayerName = (uiLayer as GMRoomUI)?.name ?? string.Empty;

        norraVio norravio = ProjectDebugInfo;
        int iScripts = (int)_pBuffer.ReadU32();
        for (int i = 0; i < iScripts; i++)
        {
            uint script_index = _pBuffer.ReadU32();

            // look this script up
            ulong code_addr = _pBuffer.ReadPtr();

            // store the name
            string name = _pBuffer.ReadString();
            // Each record ends with a 32-bit value that is read and ignored.
            _pBuffer.ReadU32();
            
            // Records outside the table were still read in full above, so skipping them keeps the
            // stream aligned.
            if (script_index >= 0 && script_index < norravio.Scripts.Count)
            {
                yyScripts script = norravio.Scripts[(int)script_index];
                script.BaseAddress = code_addr;
                script.OffsetAddress = script.BaseAddress;
                script.Name = name;
                script.Type = eScriptType.UIInstanceCreation;
                norravio.AddUIInstCCScript(name, script);
                // add to hash
                script.ResourceName = UILayerName;
                script.InstanceName = script.Name;
                // Keys use the fixed prefix, e.g. "GMRoomUI_btnStart" for an instance named
                // "btnStart".
                string key = string.Format("{0}_{1}", "GMRoomUI", script.InstanceName);
                norravio.AddScriptKey(key, script);
            }
        }
    }

    /// <summary>
    /// Rebuilds Rooms in arrival order; each room record holds its name, an optional room creation
    /// script and a list of instance creation scripts.
    /// </summary>
    private void ReadCreationCode(DataBuffer _pBuffer)
    {
        norraVio norravio = ProjectDebugInfo;
        int room_count = (int)_pBuffer.ReadU32();
        Rooms = new List<yyRoom>();
        for (int i = 0; i < room_count; i++)
        {
            string name = _pBuffer.ReadString();
            yyRoom room = new yyRoom(name);
            Rooms.Add(room);
            uint script_index = _pBuffer.ReadU32();
            // uint.MaxValue marks a room without creation code, and then no pointer follows, so
            // the next read is the instance count.
            if (script_index != uint.MaxValue)
            {
                yyScripts script = norravio.Scripts[(int)script_index];
                script.BaseAddress = _pBuffer.ReadPtr();
                script.OffsetAddress = script.BaseAddress;
                // Example: room "rm_main" gives "gml_Room_rm_main_Create", display name
                // "rm_main.Creation code" and hash key "rm_main".
                script.Name = string.Format("gml_Room_{0}_Create", name);
                script.DisplayName = string.Format("{0}.Creation code", name);
                script.Type = eScriptType.RoomCreation;
                room.CreationScripts.Add(script);
                script.ResourceName = name;
                // add to hash
                norravio.AddScriptKey(name, script);
            }

            int items = (int)_pBuffer.ReadU32();
            for (int j = 0; j < items; j++)
            {
                // Instance records are index, pointer, instance name and an ignored 32-bit value;
                // each one is keyed as room name, underscore, instance name.
                script_index = _pBuffer.ReadU32();
                yyScripts script = norravio.Scripts[(int)script_index];
                script.BaseAddress = _pBuffer.ReadPtr();
                script.OffsetAddress = script.BaseAddress;
                script.Name = _pBuffer.ReadString();
                _pBuffer.ReadU32();
                script.Type = eScriptType.InstanceCreation;
                room.CreationScripts.Add(script);
                script.ResourceName = name;
                script.InstanceName = script.Name;
                // add to hash
                string key = string.Format("{0}_{1}", name, script.InstanceName);
                norravio.AddScriptKey(key, script);
            }
        }
    }


    /// <summary>
    /// Runs first, naming table entries by index; object, timeline, creation and UI readers later
    /// overwrite Name for their entries, while script chunk entries keep it and only gain a display
    /// name.
    /// </summary>
    public void ReadVMCode(DataBuffer _pBuffer)
    {
        norraVio norravio = ProjectDebugInfo;
        int i = (int)_pBuffer.ReadU32();
        for (int j = 0; j < i; j++)
        {
            int offset = (int)_pBuffer.ReadU32();
            string name = _pBuffer.ReadString();
            if (offset >= 0 && offset < norravio.Scripts.Count)
            {
                norravio.Scripts[offset].Name = name;
            }
        }
    }


    /// <summary>
    /// Reads function names into Keywords, then ID-to-name pairs into the debugger's variable
    /// table, where a repeated ID replaces the earlier name.
    /// </summary>
    public void ReadFunctionNames(DataBuffer _pBuffer)
    {
        {
            int func_count = (int)_pBuffer.ReadU32();
            for (int i = 0; i < func_count; i++)
            {
                var name = _pBuffer.ReadString();

                Keywords.Add_Function(name);
            }
        }

        {
            int var_count = (int)_pBuffer.ReadU32();
            for (int i = 0; i < var_count; i++)
            {
                int id = _pBuffer.ReadS32();
                string name = _pBuffer.ReadString();

                GMDebugger.Instance.VariableNameLookup[id] = name;
            }
        }

        // The string section exists only for versions 10 to 14, which within the accepted range
        // means 12 to 14.
        if (VersionCode >= VC_SEQ_INITIAL && VersionCode < VC_VAR_NAME_LOOKUP)
        {
            int str_count = (int)_pBuffer.ReadU32();
            for (int i = 0; i < str_count; i++)
            {
                var str = _pBuffer.ReadString();
                ProjectDebugInfo.Add_String(str);
            }
        }
    }


    /// <summary>
    /// Any exception from the readers is logged with a popup and reported as false; Init must have
    /// created the singleton first.
    /// </summary>
    public static bool ParseGameLayout(DataBuffer _pBuffer, int _bytesRec, ref bool _bVersionError)
    {
        bool ret = false;
        try
        {
            ret = ms_instance._ParseGameLayout(_pBuffer, _bytesRec, ref _bVersionError);
        }
        catch (Exception ex)
        {
            Log.WriteLine(eLog.Error | eLog.popup, "ParseGameLayout: {0}", ex.Message);
        }

        return ret;
    }

    /// <summary>
    /// Header order is opcode, debugger frame count (read and ignored), data version and platform
    /// code.
    /// </summary>
    private bool _ParseGameLayout(DataBuffer _pBuffer, int _bytesRec, ref bool _bVersionError)
    {
        System.Console.WriteLine("ParseGameLayout: size={0}", _bytesRec);
        // `PGLO` opcode
        uint opcode = _pBuffer.ReadU32();
        if (opcode != (uint)NetworkCommand.PGLO)
        {
            Log.WriteLine(eLog.Error, "ParseGameLayout: invalid command");
            return false;
        }

        // debugger frame count
        _pBuffer.ReadU32();

        uint versionCode = _pBuffer.ReadU32();
        PlatformCode = (int)_pBuffer.ReadU32();
        VersionCode = versionCode;
        // A version outside the range sets the out flag so callers can tell it apart from a
        // malformed message.
        if ((versionCode < MIN_VERSION_CODE) || (versionCode > MAX_VERSION_CODE))
        {
            Log.WriteLine(eLog.Error | eLog.popup, "ParseGameLayout: unsupported data version:{0}, supported range is {1} - {2}",
                versionCode, MIN_VERSION_CODE, MAX_VERSION_CODE);
            _bVersionError = true;
            return false;
        }

        uint chunkNameStart = _pBuffer.ReadU32();
        if (chunkNameStart != VMCODE_CHUNK)
        {
            Log.WriteLine(eLog.Error, "ParseGameLayout: bad CODE:{0:X}", chunkNameStart);
            return false;
        }
        ReadVMCode(_pBuffer);

        chunkNameStart = _pBuffer.ReadU32();
        if (chunkNameStart != OBJ_CHUNK)
        {
            Log.WriteLine(eLog.Error, "ParseGameLayout: bad OBJ_:{0:X}", chunkNameStart);
            return false;
        }
        ReadObjects(_pBuffer);

        chunkNameStart = _pBuffer.ReadU32();
        if (chunkNameStart != SCRT_CHUNK)
        {
            Log.WriteLine(eLog.Error, "ParseGameLayout: bad SCRT:{0:X}", chunkNameStart);
            return false;
        }
        ReadScripts(_pBuffer);

        chunkNameStart = _pBuffer.ReadU32();
        if (chunkNameStart != FUNC_CHUNK)
        {
            Log.WriteLine(eLog.Error, "ParseGameLayout: bad FUNC:{0:X}", chunkNameStart);
            return false;
        }
        ReadFunctionNames(_pBuffer);

        chunkNameStart = _pBuffer.ReadU32();
        if (chunkNameStart != CCOD_CHUNK)
        {
            Log.WriteLine(eLog.Error, "ParseGameLayout: bad CCOD:{0:X}", chunkNameStart);
            return false;
        }
        ReadCreationCode(_pBuffer);

        chunkNameStart = _pBuffer.ReadU32();
        // UICC is optional: when present it is read and a fresh tag is fetched, so a TMLN tag must
        // follow either way.
        if (chunkNameStart == UICC_CHUNK) {
            ReadUILayersCreationCode(_pBuffer);
            chunkNameStart = _pBuffer.ReadU32();
        }
        if (chunkNameStart != TMLN_CHUNK)
        {
            Log.WriteLine(eLog.Error, "ParseGameLayout: bad TMLN:{0:X}", chunkNameStart);
            return false;
        }
        ReadTimelineCode(_pBuffer);

        // Runs only after every chunk parsed; any early return skips it.
        ProjectDebugInfo.OrderScripts();

        return true;
    }
}


#region Keywords
/// <summary>
/// Three lists of names that only grow and keep duplicates; ReadFunctionNames fills Functions, and
/// Quit drops the whole instance.
/// </summary>
class Keywords
{
    public List<string> Functions;
    public List<string> BuiltIn;
    public List<string> VariableNames;

    public Keywords()
    {
        Functions = new List<string>();
        BuiltIn = new List<string>();
        VariableNames = new List<string>();
    }

    public void Add_Function(string _keyword)
    {
        Functions.Add(_keyword);
    }

    public void Add_BuiltIn(string _keyword)
    {
        BuiltIn.Add(_keyword);
    }

    public void Add_Variable(string _keyword)
    {
        VariableNames.Add(_keyword);
    }
}
#endregion

#region VMDebugInfo
struct VMDebugInfo
{
    public uint VMAddress { get; set; }
    public int ScriptIndex { get; set; }

    /// <summary>
    /// The second argument is stored as ScriptIndex.
    /// </summary>
    public VMDebugInfo(uint _vmAddress, int _offset)
    {
        VMAddress = _vmAddress;
        ScriptIndex = _offset;
    }

    public override string ToString()
    {
        // Example: VMAddress 0x1A and ScriptIndex 5 give "0x001a   000005", the index shown as six
        // hex digits right-aligned in eight characters.
        return $"0x{VMAddress:x4} {ScriptIndex,8:x6}";
    }
}
#endregion

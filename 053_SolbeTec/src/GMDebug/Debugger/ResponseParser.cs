/*
 * Turns reply packets from a running game target into the debugger's data model. ReadResults takes
 * a DataBuffer and reads one command id, or a batch of them. It hands each command to a reader
 * that pulls that command's payload field by field from the same shared buffer, so each reader
 * must consume the fields in the order the target wrote them. Parsed values go straight into
 * managers held by the GMDebugger given to the constructor. The public *Updated flags record which
 * kinds of data changed during the latest ReadResults call. Many readers branch on
 * GameLayout.VersionCode because some fields or encodings depend on it, and the static
 * ReadRValueFromBuffer decodes single typed values for all of them.
 */
using SolbeTec.GMDebug.Loading;
using SolbeTec.GMDebug.Utils;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.Resources;

using System;
using System.Collections.Generic;

namespace SolbeTec.GMDebug.Debugger
{
  internal class ResponseParser
  {
    /// <summary>
    /// Receives everything parsed here: instances, structures, textures, buffers, arrays, watches,
    /// ping stats and the latest TargetUpdate all go into this debugger or its managers.
    /// </summary>
    private GMDebugger    m_debugger = null;
    /// <summary>
    /// Set by ReadResults and read by every reader below, so all of them advance one shared read
    /// position; a reader that skips a field shifts every read after it.
    /// </summary>
    private DataBuffer    mResultBuffer;

    /// <summary>
    /// Sentinel id for a structure or buffer that does not exist; ReadBuffers compares against this
    /// constant, while the GetDS* readers test the same 0xFFFFFFFF literal directly.
    /// </summary>
    public const uint NullStructure = 0xFFFFFFFF;
    public const uint NullInstance = 0xFFFFFFFF;

    #region API
    /// <summary>
    /// Each flag is reset at the start of ReadResults and OR-ed in by the command readers, so it
    /// reflects only the most recent result buffer, across every command in a batch.
    /// </summary>
    public bool         DataStructuresUpdated { get; private set; }
    public bool         TextureDataUpdated { get; private set; }
    public bool         WatchesUpdated { get; private set; }
    public bool         ProfileDataUpdated { get; private set; }
    public bool         InstancesUpdated { get; private set; }
    public bool         jsInstancesUpdated { get; private set; }

    public ResponseParser(GMDebugger _debugger)
    {
      m_debugger = _debugger;
    }

    /// <summary>
    /// Returns true if any command in the buffer reported a change. A batch packet is laid out as
    /// the batch id, a signed count, then for each command its id followed immediately by its
    /// payload, so commands are parsed strictly in sequence.
    /// </summary>
    public bool ReadResults(DataBuffer _resultBuffer)
    {
      mResultBuffer = _resultBuffer;

      // Clearing the flags here, before any command is read, is what lets callers treat them as
      // per-call results rather than sticky state.
      bool updated = false;
      DataStructuresUpdated = false;
      TextureDataUpdated = false;
      WatchesUpdated = false;
      ProfileDataUpdated = false;
      InstancesUpdated = false;
      jsInstancesUpdated = false;

      DataBuffer Buff = mResultBuffer;
      eNetworkCommand _cmd = (eNetworkCommand)Buff.ReadU32();

      if (_cmd == eNetworkCommand.eBatchCommand)
      {
        int n = Buff.ReadS32();
        for (int i = 0; i < n; ++i)
        {
          _cmd = (eNetworkCommand)Buff.ReadU32();
          // OR-ing keeps the result true once any command in the batch reports a change; a later
          // command returning false cannot clear it.
          updated |= ReadCommandResult(_cmd);
        }
      }
      else
      {
        updated = ReadCommandResult(_cmd);
      }
      return updated;
    }

    #endregion

    #region Command Reading
    /// <summary>
    /// Dispatches one command to its reader and folds the reader's result into the matching public
    /// flags. DataStructuresUpdated is shared by several commands, so it becomes true if any of
    /// them changed data.
    /// </summary>
    private bool ReadCommandResult(eNetworkCommand _cmd)
    {
      DataBuffer Buff = mResultBuffer;
      bool x = false;
      switch (_cmd)
      {
      case eNetworkCommand.eGetFlexPanelInstanceData:
        x = ReadFlexPanelInstances();
        DataStructuresUpdated |= x;
        break;
      case eNetworkCommand.eGetJSInstanceData:
        x = ReadJSInstances();
        DataStructuresUpdated |= x;
        jsInstancesUpdated |= x;
        break;
      case eNetworkCommand.eGetInstanceData:
        x = ReadInstances();
        DataStructuresUpdated |= x;
        InstancesUpdated |= x;
        break;
      case eNetworkCommand.eGetWatches:
        x = ReadWatches();
        DataStructuresUpdated |= x;
        WatchesUpdated |= x;
        break;
      case eNetworkCommand.eGetArrays:
        x = ReadArrays();
        DataStructuresUpdated |= x;
        break;
      case eNetworkCommand.eGetStructures:
        x = ReadStructures();
        DataStructuresUpdated |= x;
        break;
      case eNetworkCommand.eGetTextures:
        x = ReadTextures();
        TextureDataUpdated |= x;
        // we always send back a PRR after fetching textures
        // whether successful or not
        m_debugger.TextureMan.TextureFetchInProgress = false;
        break;
      case eNetworkCommand.eGetBuffers:
        x = ReadBuffers();
        // Buffers, updates, pings and selected-instance replies set no data-structure flag here;
        // their result only reaches the caller through the return value (ReadPing also sets
        // ProfileDataUpdated itself).
        break;
      case eNetworkCommand.eGetUpdate:
        x = ReadUpdate(Buff);
        break;
      case eNetworkCommand.ePing:
        x = ReadPing(Buff);
        break;
      case eNetworkCommand.ePokeStructure:
        x = ReadPokeStructureResult();
        DataStructuresUpdated |= x;
        break;
      case eNetworkCommand.eGetSelectedInstance:
        x = ReadGetSelectedInstance();
        break;
      default:
        // Reads no payload for an unknown command and returns false.
        Console.WriteLine("cmd {0} not implemented", _cmd);
        break;
      }
      return x;
    }
    
    /// <summary>
    /// Payload is one signed instance id; whether it counts as a change is decided by
    /// SetSelectedInstanceID.
    /// </summary>
    private bool ReadGetSelectedInstance()
    {
      var _id = mResultBuffer.ReadS32();
      return m_debugger.SetSelectedInstanceID(_id);
    }

    private bool ReadPokeStructureResult()
    {
      // The poke succeeded only when the target replies exactly 1; any other value returns false
      // and leaves DataStructuresUpdated untouched.
      return mResultBuffer.ReadU32() == 1;
    }

    /// <summary>
    /// Reads the periodic status packet: run state, ping id, fps, memory, debug tags, log text and
    /// profiler data, in that fixed order. It always returns true because a ping reply is itself
    /// treated as an update.
    /// </summary>
    private bool ReadPing(DataBuffer Buff)
    {
      // update target state
      uint running = Buff.ReadU32();
      uint _pingId = Buff.ReadU32();

      // A zero running field means the target is running; any non-zero value marks it as not
      // running.
      m_debugger.TargetRunning = (running == 0);
      m_debugger.PingReceivedId = _pingId;

      // A mismatch is only logged; the received id is still stored above and parsing continues.
      if (m_debugger.PingSentId != _pingId)
      {
        Console.WriteLine("PING ID mismatch: sent:{0}, received:{1}", m_debugger.PingSentId, _pingId);
      }

      // store fps
      List<float> fpsReal = new List<float>();
      // Newer targets send a counted list of float fps samples, older ones a single integer fps;
      // both end up as a list so SetFpsDisplay takes one shape.
      if (GameLayout.VersionCode >= GameLayout.VC_FPS_BUFFER)
      {
        uint numFpsReals = Buff.ReadU32();
        for (uint i = 0; i < numFpsReals; ++i)
        {
          float val = Buff.ReadSingle();
          // Negative samples are clamped to zero, e.g. samples -1.0 and 59.5 are stored as 0 and
          // 59.5.
          fpsReal.Add(Math.Max(val,0));
        }
      }
      else
      {
        int realFPS = Buff.ReadS32();
        fpsReal.Add(realFPS);
      }
      int fpsTarget = Buff.ReadS32();
      uint _memory  = Buff.ReadU32();
      // The kilobyte figure is passed both to the display and to the profiler's memory history,
      // while the byte count only goes to the display.
      UInt64 _memoryBytes = Buff.ReadU64();
      m_debugger.SetMemDisplay(_memory, _memoryBytes);  // memory is in KB

      m_debugger.SetFpsDisplay(fpsTarget, fpsReal);
      m_debugger.ProfileMan.RecordMemoryStats(_memory);

      // Store debug tags
      UInt16 number_of_tags = Buff.ReadU16();

      // Zero tags clears the tag names by passing null rather than an empty array.
      if (number_of_tags > 0)
      {
        DebugTag[] tags = new DebugTag[number_of_tags];
        for (int i = 0; i < number_of_tags; ++i)
        {
          string name;
          // Each tag is a 16-bit name type followed by a UTF-8 string.
          eTagNameType nametype = (eTagNameType)Buff.ReadU16();
          name = Buff.ReadStringUTF8();
          tags[i] = new DebugTag(nametype, name);
        }
        m_debugger.SetTagNames(tags);
      }
      else
      {
        m_debugger.SetTagNames(null);
      }

      // Now Output log messages
      string logmessage = Buff.ReadString();
      m_debugger.LogDebugOutput(logmessage);


      // Read Profile Data
      bool updateProfileUI = m_debugger.ProfileMan.ReadProfileData(Buff);
      
      ProfileDataUpdated |= updateProfileUI;

      return true;
    }

    /// <summary>
    /// A non-zero first field means the target is stopped, which selects the longer stopped layout
    /// with stack, locals and render state; the result replaces m_debugger.TargetUpdate either way.
    /// </summary>
    private bool ReadUpdate(DataBuffer Buff)
    {
      bool stopped = Buff.ReadU32()!=0;
      var targetUpdate = (stopped ? ReadStoppedUpdate(Buff)
                                  : ReadRunningUpdate(Buff));
      m_debugger.TargetUpdate = targetUpdate;

      return targetUpdate!=null;
    }

    /// <summary>
    /// A running target sends only globals, data-structure counts and instance ids, so the stack is
    /// cleared and no locals are built.
    /// </summary>
    private TargetUpdate ReadRunningUpdate(DataBuffer Buff)
    {
      TargetUpdate RunningUpdate = new TargetUpdate();

      RunningUpdate.SetStack(null);
      GetGlobals(Buff, RunningUpdate);
      GetDSCounts(Buff);
      GetAllInstanceIDs(Buff);

      return RunningUpdate;
    }

    /// <summary>
    /// Maps a script base address plus code offset to script debug info through the project's debug
    /// data; the result may be null, which callers treat as an unknown script.
    /// </summary>
    public yyScripts FindScript(ulong _BaseAddress, ulong _offset)
    {
      return GameLayout.ProjectDebugInfo.FindScript(_BaseAddress, _offset);
    }

    /// <summary>
    /// Reads a stopped-target update in the order the target wrote it: memory, the current frame
    /// (when there is one), globals, log text, structure counts, instance ids, render states,
    /// surface ids and the code error message.
    /// </summary>
    private TargetUpdate ReadStoppedUpdate(DataBuffer Buff)
    {
      TargetUpdate StoppedUpdate = new TargetUpdate();

      // read memory profiler data
      uint _newMemory  = Buff.ReadU32();
      UInt64 _newMemoryBytes = Buff.ReadU64();
      m_debugger.SetMemDisplay(_newMemory, _newMemoryBytes);  // memory is in KB

      // stopped update
      UInt64 ScriptBase = Buff.ReadPtr();
      // A base of UInt64.MaxValue means the target is not inside any script, so none of the frame
      // fields (offset, self/other, locals, self body, call stack) are present and reading skips
      // straight to globals.
      if (ScriptBase == UInt64.MaxValue)
      {
        StoppedUpdate.SetStack(null);
      }
      else
      {
        uint ScriptOffset = Buff.ReadU32();

        // ECMA projects send self and other as full typed values; otherwise each is an instance id
        // that may carry a typed value after it, see ReadInstanceIDFromBuffer.
        if (ProjectManager.Current.isEcma)
        {
          StoppedUpdate.Self_RVal = ReadRValueFromBuffer(Buff);
          StoppedUpdate.Other_RVal = ReadRValueFromBuffer(Buff);
        }
        else
        {
          StoppedUpdate.Self = ReadInstanceIDFromBuffer(Buff, ref StoppedUpdate.Self_RVal);
          StoppedUpdate.Other = ReadInstanceIDFromBuffer(Buff, ref StoppedUpdate.Other_RVal);
        }

        // Script and Address must be set before GetLocals and GetCallStack, because both use them
        // to name locals and build the current stack entry.
        yyScripts CurrentScript = FindScript(ScriptBase, ScriptOffset);
        StoppedUpdate.Script = CurrentScript;
    
        StoppedUpdate.Address = ScriptOffset;

        GetLocals(Buff, StoppedUpdate);

        // A non-zero flag means a full instance description of self follows and is stored under
        // the self id.
        if (Buff.ReadU32() != 0)
        {
          GetSelf(Buff, StoppedUpdate);
        }

        GetCallStack(Buff, StoppedUpdate);
      }

      GetGlobals(Buff, StoppedUpdate);

      string message = Buff.ReadString();
      m_debugger.LogDebugOutput(message);

      GetDSCounts(Buff);
      GetAllInstanceIDs(Buff);

      {
        GetRenderStates(Buff);
        GetSurfaceIds(Buff);
      }
      string _codeerror = Buff.ReadString();
      StoppedUpdate.SetCodeErrorMsg(_codeerror);

      return StoppedUpdate;
    }

    /// <summary>
    /// Builds a yyInstance from the buffer and registers it with the instance manager under the
    /// update's Self id, so that id must already have been read.
    /// </summary>
    private void GetSelf(DataBuffer _Buff, TargetUpdate _Update)
    {
      uint _id = _Update.Self;
      yyInstance _instance = new yyInstance(_Buff, this);
      m_debugger.InstanceMan.AddInstance(_id, _instance);
    }

    /// <summary>
    /// Globals are a count followed by name/value pairs; with a count of zero Update.Globals is
    /// left unassigned rather than set to an empty manager.
    /// </summary>
    private void GetGlobals(DataBuffer Buff, TargetUpdate Update)
    {
      uint Count = Buff.ReadU32();
      if (Count > 0)
      {
        Update.Globals = new VariableManager ();
        for (int i=0; i<Count; i++)
        {
          string _name;
          RValue _val = ReadGlobalRValue(Buff, out _name);
          Variable _variable = Update.Globals.Add(_name);
          _variable.SetValue(_val);
        }
      }
    }

    /// <summary>
    /// Builds the locals list for the current frame: four read-only pseudo-locals first, then the
    /// locals sent by the target. GetCallStack later appends the arguments and passes this same
    /// list into the current stack entry.
    /// </summary>
    private void GetLocals(DataBuffer Buff, TargetUpdate Update)
    {
      uint Count = Buff.ReadU32();
      Update.Locals = new List<Variable>();

      // add the special pseudo-locals first
      {
        // The pseudo-locals are fetched back below by position 0 to 3, which relies on AddLocal
        // appending to the fresh Locals list in call order; adding anything before them would
        // shift those indices.
        Variable _var = Update.AddLocal(".ScriptName");
        _var.userCode = false;
        _var.type = eVariableKind.String;
        _var.ReadOnly = true;

        (_var = Update.AddLocal(".PC")).userCode = false;
        _var.type = eVariableKind.String;
        _var.ReadOnly = true;

        (_var = Update.AddLocal(".Self")).userCode = false;
        _var.type = eVariableKind.Real;
        _var.ReadOnly = true;

        (_var = Update.AddLocal(".Other")).userCode = false;
        _var.type = eVariableKind.Real;
        _var.ReadOnly = true;
      }

      var ScriptName = Update.Locals[0];
      var PC = Update.Locals[1];
      var Self = Update.Locals[2];
      var Other = Update.Locals[3];

      if (Update.Script == null)
      {
        ScriptName.stringvalue = "<none>";
        PC.stringvalue = "<none>";
        Self.stringvalue = "<none>";
        Other.stringvalue = "<none>";
      }
      else
      {
        ScriptName.stringvalue = "\"" + Update.Script.DisplayName + "\"";
        // The offset is shown as eight hex digits, e.g. Address 26 becomes "0000001A".
        PC.stringvalue = $"{Update.Address:X8}";

        if (ProjectManager.Current.isEcma)
        {
          Self.SetValue(Update.Self_RVal);
          Other.SetValue(Update.Other_RVal);
        }
        else if (GameLayout.VersionCode >= GameLayout.VC_SELF_STRUCT)
        {
          // On these versions an id of 0xFFFFFFFF means self was sent as a typed value instead of
          // an instance id, so the RValue read earlier is shown; any other id is shown as an
          // instance.
          if (Update.Self != 0xFFFFFFFF)
          { 
            Self.value = Update.Self;
            Self.fixedViewType = VarModel.eViewType.Instance;
          }
          else
            Self.SetValue(Update.Self_RVal);

          if (Update.Other != 0xFFFFFFFF)
          {
            Other.value = Update.Other;
            Other.fixedViewType = VarModel.eViewType.Instance;
          }
          else
            Other.SetValue(Update.Other_RVal);
        }
        else
        {
          Self.value = Update.Self;
          Self.fixedViewType = VarModel.eViewType.Instance;

          Other.value = Update.Other;
          Other.fixedViewType = VarModel.eViewType.Instance;
        }
      }

      for (int i=0; i<Count; i++)
      {
        string VarName;
        // When a script's base and offset addresses differ, the local names are resolved under
        // "gml_Script_" plus its resource name; otherwise the script's own Name is used, or null
        // if there is no script.
        string ScrName = (Update.Script != null) ? Update.Script.Name : null;
        if (Update.Script != null && Update.Script.BaseAddress != Update.Script.OffsetAddress)
        {
          ScrName = "gml_Script_" + Update.Script.ResourceName;
        }
        RValue _val = ReadLocalVariableFromBuffer(Buff, ScrName, out VarName);
        // Entries with an empty name still consume their value from the buffer but are not added
        // to the list.
        if (!string.IsNullOrEmpty(VarName))
        {
          var _var = new Variable(VarName);
          _var.SetValue(_val);
          Update.Locals.Add(_var);
        }
      }
    }

    /// <summary>
    /// Reads the current frame's arguments, then each caller frame, and builds the stack with the
    /// current script first. An argument count of UInt32.MaxValue means the target found no script,
    /// and nothing further of the stack is sent.
    /// </summary>
    private void GetCallStack(DataBuffer Buff, TargetUpdate Update)
    {
      uint ArgCount = Buff.ReadU32();

      if (ArgCount == UInt32.MaxValue)
      {
        // script not found
        return;
      }

      var Stack = new List<StackEntry>();

      // now get script args based on the current frame
      var ScriptArgs = new List<RValue>();
      List<string> argNames = Update.Script != null ? Update.Script.ArgumentNames : null;

      // Each argument is both kept for the stack entry and added as a local. Names come from the
      // script's ArgumentNames and fall back to "argument" plus the index, e.g. 3 values with 2
      // known names give name0, name1, argument2.
      for (int j=0; j<ArgCount; j++)
        {
          RValue _val = ReadRValueFromBuffer(Buff);
          ScriptArgs.Add(_val);
          string _name;

        if (argNames != null && j < argNames.Count)
        {
          _name = argNames[j];
        }
        else
        {
          _name = "argument" + j;
        }

          Variable _var = Update.AddLocal(_name); 
          _var.SetValue(_val);
        }

      // add a script entry
      if (Update.Script != null)
      {
        // The current frame's entry reuses Update.Locals, which already holds the pseudo-locals,
        // the locals and the arguments just added.
        StackEntry CurrentScriptStack = new StackEntry (Update.Script, Update.Address, ScriptArgs, Update.Locals, Update.Self);
        Stack.Add(CurrentScriptStack);
      }

      uint Count = Buff.ReadU32 ();
      // Each caller frame is read in full even when its script cannot be found, so that the next
      // frame starts at the right position; unknown frames are simply not added to the stack.
      for (int i=0; i<Count; i++) // parse next callstack level
      {
        Variable scriptnameVariable = new Variable(".ScriptName", eVariableKind.String);
        Variable pcVariable = new Variable(".PC", eVariableKind.String);
        Variable selfVariable = new Variable(".Self", eVariableKind.Real);
        Variable otherVariable = new Variable(".Other", eVariableKind.Real);

        ulong ScriptBase;
        uint ScriptOffset;

        ScriptBase = Buff.ReadPtr();
        ScriptOffset = Buff.ReadU32();

        // Caller frames always use the instance-id encoding, even for ECMA projects; the typed
        // value is only filled in when the id is the 0xFFFFFFFF marker on newer versions.
        RValue selfRValue = default(RValue), otherRValue = default(RValue);
        uint _self = ReadInstanceIDFromBuffer(Buff, ref selfRValue);
        uint _other = ReadInstanceIDFromBuffer(Buff, ref otherRValue);

        selfVariable.value = _self;
        selfVariable.fixedViewType = VarModel.eViewType.Instance;

        otherVariable.value = _other;
        otherVariable.fixedViewType = VarModel.eViewType.Instance;

        if (GameLayout.VersionCode >= GameLayout.VC_SELF_STRUCT)
        {
          if (_self == 0xFFFFFFFF)
            selfVariable.SetValue(selfRValue);
          if (_other == 0xFFFFFFFF)
            otherVariable.SetValue(otherRValue);
        }

        // ScriptArgs is reused for every caller frame, which is why each caller entry below
        // receives its own copy of the list.
        ScriptArgs.Clear();

        uint ArgsCount = Buff.ReadU32();
        for (int j=0; j<ArgsCount; j++) // parse args
        {
          RValue _val = ReadRValueFromBuffer(Buff);
          ScriptArgs.Add(_val);
        }

        uint Locals = Buff.ReadU32();
        // Capacity is the sent local count plus the four pseudo-locals placed at the front.
        var _Variables = new List<Variable>((int)Locals + 4); // +4 for the self/other/scriptname/pc

        // add builtin variables
        _Variables.Add(scriptnameVariable);
        _Variables.Add(pcVariable);
        _Variables.Add(selfVariable);
        _Variables.Add(otherVariable);

        yyScripts CurrectScriptStruct = FindScript(ScriptBase, ScriptOffset);
        string ScriptName = (CurrectScriptStruct != null) ? CurrectScriptStruct.Name : null;

        for (int j=0; j<Locals; j++)
        {
          string VarName;
          RValue _val = ReadLocalVariableFromBuffer(Buff, ScriptName, out VarName);
          if (!string.IsNullOrEmpty(VarName))
          {
            Variable _var = new Variable(VarName);
            _var.SetValue(_val);
            _Variables.Add(_var);
          }
        }

        if (CurrectScriptStruct != null)
        {
          scriptnameVariable.stringvalue = "\"" + CurrectScriptStruct.DisplayName + "\"";
          // The pseudo-locals only get their text when the script is known, matching the
          // current-frame layout.
          pcVariable.stringvalue = string.Format("{0:X8}", ScriptOffset);
          StackEntry CurrentScriptStack = new StackEntry (CurrectScriptStruct, ScriptOffset, new List<RValue>(ScriptArgs), _Variables, _self);
          Stack.Add(CurrentScriptStack);
        }
      }

      Update.SetStack(Stack);
    }

    /// <summary>
    /// Each entry is a 64-bit key, a validity flag and, when valid, an instance body. Invalid keys
    /// are still registered with a null instance. The result is true whenever the count is
    /// positive, even if every entry was invalid.
    /// </summary>
    private bool ReadJSInstances()
    {
      DataBuffer Buff = mResultBuffer;

      int _numInstances = Buff.ReadS32();
      for (int i = 0; i < _numInstances; ++i)
      {
        ulong _key = Buff.ReadPtr();

        uint _valid = Buff.ReadU32();
        if (_valid!=0)
        {
          yyInstance _instance = new yyInstance(Buff, false, this);
          m_debugger.InstanceMan.AddInstance(_key, _instance);
        }
        else
        {
          Console.WriteLine("No Instance exists for id:{0}", _key);
          m_debugger.InstanceMan.AddInstance(_key, null);
        }
      }

      return _numInstances>0;
    }

    /// <summary>
    /// Same layout as ReadJSInstances, but entries go into the flex panel table of the instance
    /// manager.
    /// </summary>
    private bool ReadFlexPanelInstances()
    {
      DataBuffer Buff = mResultBuffer;

      int _numInstances = Buff.ReadS32();
      for (int i = 0; i < _numInstances; ++i)
      {
        ulong _key = Buff.ReadPtr();
        uint _valid = Buff.ReadU32();
        if (_valid != 0)
        {
          yyInstance _instance = new yyInstance(Buff, false, this);
          m_debugger.InstanceMan.AddFlexPanelInstance(_key, _instance);
        }
        else
        {
          // null flex panel instance, add it with null value
          m_debugger.InstanceMan.AddFlexPanelInstance(_key, null);
        }
      }

      return _numInstances > 0;
    }

    /// <summary>
    /// Valid entries are stored under the ID read from the instance body itself, not under the
    /// leading key; invalid ones are stored under the key with a null instance.
    /// </summary>
    private bool ReadInstances()
    {
      DataBuffer Buff = mResultBuffer;

      int _numInstances = Buff.ReadS32();
      for (int i = 0; i < _numInstances; ++i)
      {
        uint _key = Buff.ReadU32();
        uint _valid = Buff.ReadU32();
        if(_valid!=0)
        {
          yyInstance _instance = new yyInstance(Buff, this);
          m_debugger.InstanceMan.AddInstance(_instance.ID, _instance);
        }
        else
        {
          Console.WriteLine("No Instance exists for id:{0}", _key);
          m_debugger.InstanceMan.AddInstance(_key, null);
        }
      }
      return _numInstances>0;
    }

    /// <summary>
    /// Each entry starts with its type, its index and the start index of the elements being sent.
    /// Unrecognised types read no further fields. The start index lets a partial range land at its
    /// real positions.
    /// </summary>
    private bool ReadStructures()
    {
      DataBuffer Buff = mResultBuffer;

      int _numStructures = Buff.ReadS32();
      for (int i = 0; i < _numStructures; ++i)
      {
        eDSType _dsType = (eDSType)Buff.ReadU32();
        int _index = (int)Buff.ReadU32();
        int _startIndex = (int)Buff.ReadU32();

        switch (_dsType)
        {
        case eDSType.eDS_List:
          GetDSList(Buff, _index, _startIndex); 
          break;
        case eDSType.eDS_Map:
          GetDSMap(Buff, _index, _startIndex); 
          break;
        case eDSType.eDS_Stack:
          GetDSStack(Buff, _index, _startIndex); 
          break;
        case eDSType.eDS_Queue:
          GetDSQueue(Buff, _index, _startIndex); 
          break;
        case eDSType.eDS_Priority:
          GetDSPriorityQueue(Buff, _index, _startIndex); 
          break;
        case eDSType.eDS_Grid:
          GetDSGrid(Buff, _index, _startIndex); 
          break;
        }
      }

      return _numStructures != 0;
    }

    /// <summary>
    /// Each texture starts with a signed id; a negative id has no further fields. Otherwise the
    /// surface id, width, height and byte size follow, then exactly that many bytes of pixel data.
    /// </summary>
    private bool ReadTextures()
    {
      DataBuffer Buff = mResultBuffer;

      if (Buff==null)
      {
        return false;
      }

      int _numTextures = Buff.ReadS32();

      for (int i=0; i<_numTextures; i++)
      {
        int _texId = Buff.ReadS32();
        if (_texId >= 0)
        {
          int _surfId = Buff.ReadS32();
          uint _w = Buff.ReadU32();
          uint _h = Buff.ReadU32(); 
          uint _size = Buff.ReadU32();

          yyTexture _texture = m_debugger.TextureMan.AddTexture(_texId, _surfId);

          byte[] buffData = Buff.ReadBytes(_size);
          _texture.Set(_w, _h, buffData, false);

          Console.WriteLine("received tex: surf:{0}:tex{1} size:{2}x{3}", _surfId, _texId, _w, _h);
        }
      }

      return _numTextures > 0;
    }

    private bool ReadBuffers()
    {
      DataBuffer Buff = mResultBuffer;

      int _numBuffers = Buff.ReadS32();

      for (int i = 0; i < _numBuffers; ++i)
      {
        int _bufferId = Buff.ReadS32();
        uint _dsIndex = Buff.ReadU32();

        // NullStructure (0xFFFFFFFF) marks a buffer that no longer exists. No size fields or data follow it.
        if (_dsIndex == NullStructure)
        {
          m_debugger.BufferMan.AddInvalidBuffer(_bufferId);
        }
        else
        {
          // Of these five fields, all but the length go to the buffer object; the length is the
          // number of data bytes sent, and the flush pointer is stored with them.
          uint _size = Buff.ReadU32();
          uint _skip = Buff.ReadU32();
          uint _allocsize = Buff.ReadU32();

          uint _flushptr = Buff.ReadU32();
          uint _length = Buff.ReadU32();

          yyBuffer _buffer = m_debugger.BufferMan.AddBuffer(_bufferId);
          _buffer.Set(_dsIndex, _size, _skip, _allocsize);

          byte[] buffData = Buff.ReadBytes(_length);
          _buffer.SetData(buffData, _flushptr);
        }
      }

      return _numBuffers > 0;
    }

    /// <summary>
    /// Each array is a 64-bit id, two fields that are read only to skip them, and a count of typed
    /// values; the values are stored under the id.
    /// </summary>
    private bool ReadArrays()
    {
      DataBuffer Buff = mResultBuffer;

      int _numArrays = Buff.ReadS32();

      for (int i = 0; i < _numArrays; ++i)
      {
        ulong _id = Buff.ReadPtr();
        Buff.ReadS32(); // capacity
        Buff.ReadS32(); // vector length
        int _count = Buff.ReadS32();
        List<RValue> _values = new List<RValue>(_count);
        for (int j = 0; j < _count; ++j)
        {
          RValue v = ReadRValueFromBuffer(Buff);
          _values.Add(v);
        }
        m_debugger.ArrayMan.AddArray(_id, _values);
      }

      return _numArrays != 0;
    }

    /// <summary>
    /// Each watch result is an id followed by one typed value, applied to the watch with that id.
    /// </summary>
    private bool ReadWatches()
    {
      DataBuffer Buff = mResultBuffer;

      int _numWatches = Buff.ReadS32();

      for (int i = 0; i < _numWatches; ++i)
      {
        uint id = Buff.ReadU32();
        RValue watchresult = ReadRValueFromBuffer(Buff);
        m_debugger.m_watchManager.ApplyWatchResult(id, watchresult);
      }

      return _numWatches > 0;
    }


    /// <summary>
    /// Reads a counted list of instance id and object index pairs and registers each one with the
    /// instance manager.
    /// </summary>
    private void GetAllInstanceIDs(DataBuffer Buff)
    {
      InstanceManager IM = m_debugger.InstanceMan;

      uint NewInstanceCount = Buff.ReadU32();
      for(int i=0; i<NewInstanceCount; ++i)
      {
        uint _id = Buff.ReadU32();
        uint _objIndex = Buff.ReadU32();
        IM.AddInstanceID(_id, _objIndex);
      }
    }

    private void GetRenderStates(DataBuffer Buff)
    {
      m_debugger.RenderStateMan.ReadRenderStates(Buff);
    }

    private void GetSurfaceIds(DataBuffer Buff)
    {
      m_debugger.TextureMan.ReadSurfaceIds(Buff);
    }

    /// <summary>
    /// The six counts arrive in the order list, stack, map, queue, priority, grid, which differs
    /// from the enum order in ReadStructures, so the read order here must match the target's.
    /// </summary>
    private void GetDSCounts(DataBuffer Buff) 
    {
      uint list_count = Buff.ReadU32();
      uint stack_count = Buff.ReadU32();
      uint map_count = Buff.ReadU32();
      uint queue_count = Buff.ReadU32();
      uint priority_count = Buff.ReadU32();
      uint grid_count = Buff.ReadU32();

      DSStructureManager Dm = m_debugger.StructureManager;
      Dm.SetCount(eDSType.eDS_List, list_count);
      Dm.SetCount(eDSType.eDS_Stack, stack_count);
      Dm.SetCount(eDSType.eDS_Map, map_count);
      Dm.SetCount(eDSType.eDS_Queue, queue_count);
      Dm.SetCount(eDSType.eDS_Priority, priority_count);
      Dm.SetCount(eDSType.eDS_Grid, grid_count);
    }

    /// <summary>
    /// Reads a 32-bit instance id. From VC_SELF_STRUCT on, the value 0xFFFFFFFF is followed by a
    /// full typed value written into _rval; otherwise _rval keeps whatever the caller passed in.
    /// </summary>
    public static uint ReadInstanceIDFromBuffer(DataBuffer _buffer, ref RValue _rval)
    {
      uint val = _buffer.ReadU32();
      if (GameLayout.VersionCode >= GameLayout.VC_SELF_STRUCT)
      {
        if (val == 0xFFFFFFFF)
          _rval = ReadRValueFromBuffer(_buffer);

      }
      return val;
    }

    /// <summary>
    /// Decodes one typed value: a 32-bit kind word, then a payload chosen by the low 28 bits of
    /// that word. The full word, upper flag bits included, is stored in rval.kind.
    /// </summary>
    public static RValue ReadRValueFromBuffer(DataBuffer Buff)
    {
      RValue rval = new RValue ();

      uint KindOfComplex = Buff.ReadU32();
      eVariableKind ComplexKind = (eVariableKind)(KindOfComplex & 0xFFFFFFF);

      rval.kind = KindOfComplex; 

      switch (ComplexKind)
      {
      case eVariableKind.String:
        rval.str = Buff.ReadStringUTF8();
        break;
      case eVariableKind.Real:
      case eVariableKind.Bool:
        rval.val = Buff.ReadDouble();
        break;
      case eVariableKind.Array:
      case eVariableKind.Pointer:
      case eVariableKind.Int64:
      case eVariableKind.Ref:
        // Arrays, pointers, 64-bit integers and references all carry one pointer-sized field
        // stored in arrayID; objects add a signed 32-bit object kind after it.
        rval.arrayID = Buff.ReadPtr();
        break;
      case eVariableKind.Object:
        rval.arrayID = Buff.ReadPtr();
        rval.objKind = Buff.ReadS32();
        break;
      case eVariableKind.Int32:
        // A 32-bit integer is widened into arrayID; a negative value therefore wraps around when
        // cast to ulong.
        rval.arrayID = (ulong) Buff.ReadS32();
        break;
      case eVariableKind.Undefined:
        rval.str = "<undefined>";
        break;
      default:
        // An unrecognised kind reads no payload and stores 21 as the kind.
        rval.kind = 21;
        break;
      }
      return rval;
    }

    /// <summary>
    /// Reads a global's name index, then its value. With name lookup the index is moved into the
    /// 100000-and-up range before lookup, e.g. 5 becomes 100005. Older targets do the reverse and
    /// index the string table, so 100005 becomes 5.
    /// </summary>
    public RValue ReadGlobalRValue(DataBuffer Buff, out string _name)
    {
      int NameIndex = (int)Buff.ReadU32();

      if (GameLayout.VersionCode >= GameLayout.VC_VAR_NAME_LOOKUP)
      {
        _name = null;

        // -1 means the name follows as an inline string, but only on versions that send one; on
        // lower versions -1 falls through to the lookup as 99999.
        if (NameIndex == -1 && GameLayout.VersionCode >= GameLayout.VC_GLOBAL_VARSTRING)
        {
          _name = Buff.ReadString();
        }
        else
        {
          if (NameIndex < 100000)
            NameIndex += 100000;

          m_debugger.VariableNameLookup.TryGetValue(NameIndex, out _name);
        }

        if (string.IsNullOrEmpty(_name))
          _name = "<unknown>";
      }
      else
      {
        if (NameIndex >= 100000)
          NameIndex -= 100000;
        
        norraVio gameDebugInfo  = GameLayout.ProjectDebugInfo;
        _name = null;
        // Out-of-range indices, including -1, leave the name null, which becomes "<unknown>".
        if ((NameIndex >= 0) && (NameIndex < gameDebugInfo.StringTable.Count))
          _name = gameDebugInfo.StringTable[NameIndex];

        if (string.IsNullOrEmpty(_name))
          _name = "<unknown>";
      }

      return ReadRValueFromBuffer(Buff);
    }

    /// <summary>
    /// Reads an instance variable's name then its value. -1 means an inline name string on versions
    /// that send one; a failed lookup yields null, which becomes "&lt;unknown&gt;".
    /// </summary>
    public RValue ReadRValueFromBuffer(DataBuffer Buff, out string _name)
    {
      _name = "";
      int index = (int)Buff.ReadU32();
      if(index != -1)
        m_debugger.VariableNameLookup.TryGetValue(index, out _name);
      else if (GameLayout.VersionCode >= GameLayout.VC_INST_VARSTRING)
        _name = Buff.ReadString();

      if (_name == null)
        _name = "<unknown>";

      return ReadRValueFromBuffer(Buff);
    }

    /// <summary>
    /// Same scheme as ReadGlobalRValue, but local indices are looked up as sent, without the 100000
    /// shift, and the inline-name check comes first.
    /// </summary>
    public RValue ReadLocalVariableFromBuffer(DataBuffer Buff, string scriptName, out string _name)
    {
      int NameIndex = (int)Buff.ReadU32();

      if (NameIndex == -1 && GameLayout.VersionCode >= GameLayout.VC_LOCAL_VARSTRING)
      {
        _name = Buff.ReadString();
      }
      else if (GameLayout.VersionCode >= GameLayout.VC_VAR_NAME_LOOKUP)
      {
        _name = null;
        m_debugger.VariableNameLookup.TryGetValue(NameIndex, out _name);
        if (string.IsNullOrEmpty(_name))
          _name = "<unknown>";
      }
      else
      {
        if (NameIndex >= 100000)
          NameIndex -= 100000;

        norraVio gameDebugInfo  = GameLayout.ProjectDebugInfo;
        _name = null;
        if ((NameIndex >= 0) && (NameIndex < gameDebugInfo.StringTable.Count))
          _name = gameDebugInfo.StringTable[NameIndex];

        if (string.IsNullOrEmpty(_name))
          _name = "<unknown>";
      }

      return ReadRValueFromBuffer(Buff);
    }

    /// <summary>
    /// Registers the list even when its id is 0xFFFFFFFF, in which case no element count or values
    /// follow. Elements are placed from the start index onwards, e.g. start 20 with 3 values fills
    /// positions 20, 21 and 22.
    /// </summary>
    private void GetDSList(DataBuffer Buff, int _index, int _startIndex)
    {
      uint _id = Buff.ReadU32();

      DSStructure _dsStruct = m_debugger.StructureManager.AddStructure(eDSType.eDS_List, _index, _id);

      if (_id != 0xFFFFFFFF) 
      {
        int _nvals = (int) Buff.ReadU32 ();
        for (int i = 0; i < _nvals; ++i)
        {
          Variable _var = new Variable(null);
          RValue _val = ReadRValueFromBuffer(Buff);
          _var.SetValue(_val);
          int _x = _startIndex + i;
          _dsStruct.AddVariable(_x, _var);
        }
      }
    }

    private void GetDSStack(DataBuffer Buff, int _index, int _startIndex)
    {
      uint _id = Buff.ReadU32();

      DSStructure _dsStruct = m_debugger.StructureManager.AddStructure(eDSType.eDS_Stack, _index, _id);

      if (_id != 0xFFFFFFFF) 
      {
        uint _nvals = Buff.ReadU32();
        for(int i=0; i< _nvals; ++i)
        {
          Variable _var = new Variable(null);
          RValue _val = ReadRValueFromBuffer(Buff);
          _var.SetValue(_val);
          int _x = _startIndex + i;
          _dsStruct.AddVariable(_x, _var);
        }
      }
    }

    /// <summary>
    /// Each map entry is a key value followed by its mapped value, stored at position start index
    /// plus i.
    /// </summary>
    private void GetDSMap(DataBuffer Buff, int _index, int _startIndex)
    {
      uint _id = Buff.ReadU32();
      
      DSMap _dsMap = m_debugger.StructureManager.AddMap(_index, _id);

      if (_id != 0xFFFFFFFF) 
      {
        uint _nvals = Buff.ReadU32();
        for(int i=0; i<_nvals; ++i)
        {
          Variable _key = new Variable(null);
          RValue _val = ReadRValueFromBuffer(Buff);
          _key.SetValue(_val);

          Variable _value = new Variable(null);
          _val = ReadRValueFromBuffer(Buff);
          _value.SetValue(_val);

          int _x = i + _startIndex;
          _dsMap.AddVariable(_x, _key, _value);
        }
      }
    }

    private void GetDSQueue(DataBuffer Buff, int _index, int _startIndex)
    {

      uint _id = Buff.ReadU32();

      DSStructure _dsStruct = m_debugger.StructureManager.AddStructure(eDSType.eDS_Queue, _index, _id);

      if (_id != 0xFFFFFFFF) 
      {
        uint _nvals = Buff.ReadU32();
        for(int i=0; i<_nvals; ++i)
        {
          Variable _var = new Variable(null);
          RValue _val = ReadRValueFromBuffer(Buff);
          _var.SetValue(_val);
          int _x = _startIndex + i;
          _dsStruct.AddVariable(_x, _var);
        }
      }
    }

    private void GetDSPriorityQueue(DataBuffer Buff, int _index, int _startIndex)
    {
      uint _id = Buff.ReadU32();
      
      DSPriority _dsPrio = m_debugger.StructureManager.AddPriority(_index, _id);

      if (_id != 0xFFFFFFFF) 
      {
        uint _nvals = Buff.ReadU32();
        for(int i=0; i<_nvals; ++i)
        {
          Variable _var = new Variable (null);
          RValue _val = ReadRValueFromBuffer(Buff);
          _var.SetValue(_val);

          // The priority follows each value as a double.
          double _prio = Buff.ReadDouble();
          int _x = _startIndex + i;
          _dsPrio.AddVariable(_x, _var, _prio);
        }
      }
    }

    private void GetDSGrid(DataBuffer Buff, int _index, int _startIndex)
    {
      uint _id = Buff.ReadU32();

      DSStructureManager Dm = m_debugger.StructureManager;

      // A missing grid is still registered, with the sentinel id also passed as its column count.
      if (_id == 0xFFFFFFFF)
      {
        Dm.AddGrid(_index, _id, _id);
      }
      else
      {
        // read ncols
        uint _ncols = Buff.ReadU32();

        int _nrows = (int) Buff.ReadU32();

        DSGrid _dsGrid = Dm.AddGrid(_index, _id, _ncols);

        // Rows run from the start index for nrows rows, each holding ncols values, e.g. start 10
        // with 2 rows of 3 reads 6 values into rows 10 and 11.
        for (int row = _startIndex; row < _startIndex + _nrows; ++row)
        {
          List<RValue> _valList = new List<RValue>((int)_ncols);
          for (int col = 0; col < (int) _ncols; ++col)
          {
            var _val = ReadRValueFromBuffer(Buff);
            _valList.Add(_val);
          }
          _dsGrid.AddColumn(row, _valList);
        }
      }
    }
    #endregion
  }
}

/*
 * Connects the IDE's debugger to a running game over TCP and turns the game's answers into a
 * TargetState for the views. Init must run first: it loads the debug information that Connect,
 * breakpoint lookup and local-name lookup read through GameLayout. Tick, called repeatedly, first
 * drains the socket's events and hands answer packets to the response parser, which reports back
 * through the internal setters. It then batches the pings, manager fetches, watch requests and
 * queued commands into one packet. A queue of flags pairs each packet sent with its answer, and
 * the ping ids decide when the game may count as stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug.Debugger.Impl;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GMDebug.Graphics;
using SolbeTec.GMDebug.Loading;
using SolbeTec.GMDebug.Networking;
using SolbeTec.GMDebug.Utils;
using SolbeTec.Resources;

namespace SolbeTec.GMDebug
{
    /// <summary>
    /// Gives callers only the IGMDebugger interface; each call makes a new debugger, which becomes
    /// the static Instance only once its Init runs.
    /// </summary>
    internal static class GMDebuggerFactory
    {
        public static IGMDebugger CreateInstance()
        {
            return new GMDebugger();
        }
    }

    /// <summary>
    /// The debugger's link to a running game over TCP. Connect logs in, asks for the game layout
    /// and, once it is read, counts as connected and sends the breakpoints. From then on Tick (on
    /// the IDE's thread) reads what the game answered, pings the game to learn whether it runs,
    /// asks for a full update whenever it stops or starts, and sends the fetches the views, the
    /// watches and the edits queued; after each answer OnReceivedData tells the game's state.
    /// Every request is one batch packet (see CommandBuilder) and gets exactly one answer, in
    /// order.
    /// </summary>
    internal class GMDebugger : IGMDebugger
    {
        /// <summary>
        /// Minimum gap between pings, in milliseconds of Tick time added up; a new ping also waits
        /// for the previous one's answer, so at most one ping is ever outstanding.
        /// </summary>
        private const double PING_INTERVAL_MS = 100;
        /// <summary>
        /// Ten seconds without an answer, while connecting or while requests await answers, raises
        /// OnConnectionTimeout once; ResetConnectionTimeout rearms it.
        /// </summary>
        private const double CONNECTION_TIMEOUT_MS = 10000;

        /// <summary>
        /// Set by Init and cleared by Quit of the same debugger, so with two debuggers the one
        /// initialised last wins.
        /// </summary>
        public static GMDebugger Instance { get; private set; }

        /// <summary>Counts the updates read; data read since the last update is current.</summary>
        public static int UpdateTick { get; private set; }

        /// <summary>
        /// Each of these managers queues its own fetches, and SendRequests adds them to the next
        /// outgoing packet.
        /// </summary>
        internal InstanceManager InstanceMan { get; } = new InstanceManager();
        internal ArrayManager ArrayMan { get; } = new ArrayManager();
        internal DSStructureManager StructureManager { get; } = new DSStructureManager();
        internal TextureManager TextureMan { get; } = new TextureManager();
        internal BufferManager BufferMan { get; } = new BufferManager();
        internal ProfileManager ProfileMan { get; } = new ProfileManager();
        internal RenderStateManager RenderStateMan { get; } = new RenderStateManager();
        /// <summary>
        /// Compiles watches and value edits into fetches that SendWatchFetches drains into the
        /// command builder.
        /// </summary>
        internal readonly WatchManager m_watchManager;
        /// <summary>
        /// Public calls only add commands here; they leave with the next packet that Send takes,
        /// and HasUpdate tells whether that packet asked for an update.
        /// </summary>
        internal readonly CommandBuilder m_cmdBuilder = new CommandBuilder();
        internal Dictionary<int, string> VariableNameLookup { get; } = new Dictionary<int, string>();

        /// <summary>
        /// Starts true, so watch fetches are held back and no stop position is reported until an
        /// answer says the game stopped.
        /// </summary>
        public bool TargetRunning { get; internal set; } = true;
        /// <summary>
        /// Rises by one per ping; it equals PingReceivedId exactly when no ping awaits its answer.
        /// </summary>
        internal uint PingSentId { get; private set; }

        /// <summary>
        /// A ping sent before the last continue or step tells the state from before it: the game
        /// counts as running until a later ping answers.
        /// </summary>
        internal uint PingReceivedId
        {
            get { return m_pingReceivedId; }
            set
            {
                m_pingReceivedId = value;
                // Example: ping 5 was sent, then StartTarget recorded 5 in m_pingAtResume; the
                // answer to ping 5 tells the state from before the resume, so running stays true,
                // and only ping 6's answer may report a stop.
                if (value <= m_pingAtResume)
                {
                    TargetRunning = true;
                }
            }
        }
        /// <summary>
        /// -1 means no instance is selected; answers change it through SetSelectedInstanceID.
        /// </summary>
        internal int SelectedInstanceID { get; private set; } = -1;

        /// <summary>
        /// Raised after every answer that parses, other than the layout, with a freshly built
        /// TargetState.
        /// </summary>
        public event EventHandler<ReceivedDataEventArgs> OnReceivedData;
        /// <summary>
        /// Raised on every real change of state, and also on a repeated state when it carries a
        /// version error.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> OnConnectionStateChange;
        /// <summary>
        /// Raised at most once per wait; see CONNECTION_TIMEOUT_MS.
        /// </summary>
        public event ConnectionTimeoutEvent OnConnectionTimeout;

        /// <summary>
        /// Reads answer packets into this debugger; MakeTargetState copies its Updated flags into
        /// every state it builds.
        /// </summary>
        private readonly ResponseParser m_parser;
        /// <summary>
        /// Null while no connection exists; every path that drops it goes through CloseSocket.
        /// </summary>
        private SocketConnection m_socket;
        private eConnectionState m_state = eConnectionState.Disconnected;
        /// <summary>
        /// Kept for Reconnect and for log messages; null until the first Connect.
        /// </summary>
        private string m_targetIP;
        private int m_targetPort;
        /// <summary>
        /// Kept across connections without duplicates; ReadGameLayout sends all of them once a
        /// game's layout has been read.
        /// </summary>
        private readonly List<ScriptLocation> m_breakpoints = new List<ScriptLocation>();
        /// <summary>Per request awaiting its answer: whether it asked for an update.</summary>
        private readonly Queue<bool> m_awaiting = new Queue<bool>();
        /// <summary>
        /// When the current wait began; reset by every answer and by each send that starts a wait
        /// from none outstanding.
        /// </summary>
        private DateTime m_waitStart;
        private bool m_timeoutRaised;
        /// <summary>
        /// Milliseconds of Tick time since the last ping was queued.
        /// </summary>
        private double m_sincePing;
        private uint m_pingReceivedId;
        /// <summary>
        /// PingSentId at the last continue, step or restart; see PingReceivedId.
        /// </summary>
        private uint m_pingAtResume;

        private TargetUpdate m_update;
        /// <summary>
        /// Set when the parser assigns TargetUpdate; ReadPacket consumes it to rebuild every view
        /// once.
        /// </summary>
        private bool m_updateRead;
        /// <summary>An update was read since the game last stopped: it tells where.</summary>
        private bool m_stopRead;
        /// <summary>
        /// Index into the update's StackList of the frame looked at; 0 is the top frame.
        /// </summary>
        private int m_stackPos;
        /// <summary>
        /// The view models below are rebuilt by ShowUpdate and ShowFrame and passed by reference in
        /// each TargetState.
        /// </summary>
        private List<StackFrame> m_callstack;
        private List<VarModel> m_locals;
        private List<VarModel> m_globals;
        private List<VarModel> m_self;
        private List<VarModel> m_allInstances;
        private List<VarModel> m_selected;

        /// <summary>
        /// The values below are the last the parser reported; they stay until replaced and are not
        /// cleared between answers.
        /// </summary>
        private ulong m_memoryBytes;
        private int m_fpsTarget;
        private List<float> m_fps = new List<float>();
        private DebugTag[] m_tags;
        private string m_debugOutput;

        /// <summary>
        /// The parser and watch manager are both built on this debugger; Instance is set by Init,
        /// not here.
        /// </summary>
        public GMDebugger()
        {
            m_parser = new ResponseParser(this);
            m_watchManager = new WatchManager(this);
        }

        /// <summary>The last update read; a new one shows its top frame.</summary>
        internal TargetUpdate TargetUpdate
        {
            get { return m_update; }
            set
            {
                m_update = value;
                // A new update starts at the top frame, since the old index may lie past the end
                // of the new stack.
                m_stackPos = 0;
                // Tells ReadPacket to rebuild every view after the parse.
                m_updateRead = true;
            }
        }

        /// <summary>
        /// Null when there is no update or stack list, or when the index lies beyond the stack.
        /// </summary>
        private StackEntry SelectedFrame => m_update?.StackList != null && m_stackPos < m_update.StackList.Count ? m_update.StackList[m_stackPos] : null;

        #region Session

        /// <summary>
        /// Reads the game's debug information. The file protocol (an output folder instead of a
        /// socket) and fetching the file from the game are not offered: the file is read as given.
        /// </summary>
        public void Init(string _norraVioFile, string _fileOutputDir = null, bool _bRemote = false)
        {
            // Init must run before Connect, which sends the GameID of the debug information loaded
            // here.
            Instance = this;
            UpdateTick = 0;
            GameLayout.Init();
            // A failed load is only logged; Init still returns normally.
            if (!GameLayout.ProjectDebugInfo.Load(_norraVioFile))
            {
                Log.WriteLine(eLog.Error, "GMDebugger: no debug information in {0}", _norraVioFile);
            }
        }

        public void Connect(string _targetIP, int _port)
        {
            // Any earlier socket and its outstanding requests are dropped first, so an answer
            // meant for an old connection never meets the new queue.
            CloseSocket();
            m_targetIP = _targetIP;
            m_targetPort = _port;
            Log.WriteLine(eLog.Default, "GMDebugger: connecting to {0}:{1}", _targetIP, _port);

            m_socket = new SocketConnection();
            // The game's id from the debug information goes with the login; with none loaded, 0 is
            // sent.
            m_socket.Connect(_targetIP, _port, GameLayout.ProjectDebugInfo?.GameID ?? 0);
            // The timeout clock starts now and covers the Connecting state until the layout
            // arrives.
            ResetConnectionTimeout();
            SetState(eConnectionState.Connecting);
        }

        public void Reconnect()
        {
            // Does nothing before the first Connect.
            if (m_targetIP != null)
            {
                Connect(m_targetIP, m_targetPort);
            }
        }

        public void Disconnect()
        {
            CloseSocket();
            SetState(eConnectionState.Disconnected);
        }

        /// <summary>
        /// Ends the session: the game is told the debugger leaves, and everything read from it is
        /// dropped.
        /// </summary>
        public void Quit()
        {
            // The quit command is sent at once instead of waiting for Tick, because Disconnect
            // closes the socket right after.
            if (m_state == eConnectionState.Connected)
            {
                m_cmdBuilder.AddCommand(eNetworkCommand.eQuitDebugger);
                m_socket.Send(m_cmdBuilder.TakePacket());
            }
            Disconnect();
            // Only the debugger that Init registered tears down the shared GameLayout, so quitting
            // another debugger leaves the current session's data in place.
            if (Instance == this)
            {
                GameLayout.Quit();
                Instance = null;
            }
        }

        private void CloseSocket()
        {
            m_socket?.Close();
            m_socket = null;
            // Pending answer flags belong to the closed connection and are dropped with it.
            m_awaiting.Clear();
            // Marks any outstanding ping as answered so the next connection may ping at once;
            // through the setter this also marks the game running when no ping was sent after the
            // last resume.
            PingReceivedId = PingSentId;
        }

        private void SetState(eConnectionState _state, bool _versionError = false)
        {
            // Repeats are suppressed, but a version error is always reported, even in an unchanged
            // state.
            if (m_state == _state && !_versionError)
            {
                return;
            }
            m_state = _state;
            OnConnectionStateChange?.Invoke(this, new ConnectionEventArgs(_state, _versionError));
        }

        public void ResetConnectionTimeout()
        {
            m_waitStart = DateTime.Now;
            m_timeoutRaised = false;
        }

        #endregion

        #region Tick

        public void Tick(TimeSpan _delta)
        {
            // Every queued event is handled before anything is sent, so an answer, close or
            // failure seen in this Tick takes effect first; a CloseSocket inside the loop ends it.
            while (m_socket != null && m_socket.TryTake(out SocketConnection.Received received))
            {
                switch (received.Event)
                {
                    case SocketConnection.eEvent.LoggedIn:
                        // After login the first request is the game layout; its answer is
                        // recognised by its header, not by the queue.
                        m_cmdBuilder.AddCommand(eNetworkCommand.eGetGameData);
                        Send();
                        break;
                    case SocketConnection.eEvent.Failed:
                        Log.WriteLine(eLog.Error, "GMDebugger: connection to {0}:{1} failed ({2}): {3}", m_targetIP, m_targetPort, received.Error, received.Message);
                        CloseSocket();
                        SetState(eConnectionState.ConnectionError);
                        break;
                    case SocketConnection.eEvent.Closed:
                        Log.WriteLine(eLog.Default, "GMDebugger: {0}", received.Message);
                        CloseSocket();
                        SetState(eConnectionState.Disconnected);
                        break;
                    case SocketConnection.eEvent.Packet:
                        ReadPacket(received.Payload);
                        break;
                }
            }

            // Requests go out only once the layout has made the state Connected; while Connecting,
            // only the layout request is in flight.
            if (m_socket != null && m_state == eConnectionState.Connected)
            {
                SendRequests(_delta);
            }

            // The timeout runs only while connecting or while a request awaits its answer, so an
            // idle connection never times out.
            bool waiting = m_socket != null && (m_state == eConnectionState.Connecting || m_awaiting.Count > 0);
            if (waiting && !m_timeoutRaised && (DateTime.Now - m_waitStart).TotalMilliseconds > CONNECTION_TIMEOUT_MS)
            {
                m_timeoutRaised = true;
                OnConnectionTimeout?.Invoke();
            }
        }

        private void ReadPacket(byte[] _payload)
        {
            ResetConnectionTimeout();
            // Answers come in request order, so the oldest flag tells whether this answer carries
            // an update; it is taken even for the layout answer, and an answer with nothing
            // waiting counts as none.
            bool hasUpdate = m_awaiting.Count > 0 && m_awaiting.Dequeue();
            var buffer = new DataBuffer(_payload);

            // The layout answer is told apart by its first four bytes, read as a uint and compared
            // with the PGLO command value.
            if (_payload.Length >= 4 && BitConverter.ToUInt32(_payload, 0) == (uint)NetworkCommand.PGLO)
            {
                ReadGameLayout(buffer, _payload.Length);
                return;
            }

            if (hasUpdate)
            {
                // Raising UpdateTick before the parse marks all earlier data stale, and
                // InstanceMan is told that an update begins.
                ++UpdateTick;
                InstanceMan.BeginUpdate();
            }
            bool wasRunning = TargetRunning;
            try
            {
                m_parser.ReadResults(buffer);
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "GMDebugger: unreadable answer from the game: {0}", e.Message);
                // An unreadable answer is logged and dropped: no view changes and OnReceivedData
                // is not raised, though its request's flag is already gone.
                return;
            }

            // A change between stopped and running in this answer asks for a full update, and
            // m_stopRead is cleared so no stale stop position is shown until that update arrives.
            if (wasRunning != TargetRunning)
            {
                m_stopRead = false;
                AskForUpdate(eRequestFlags.All);
            }
            // A new update rebuilds every view; otherwise only a change to instances rebuilds the
            // frame, since the self and selected views come from InstanceMan.
            if (m_updateRead)
            {
                m_updateRead = false;
                ShowUpdate();
            }
            else if (m_parser.InstancesUpdated)
            {
                ShowFrame();
            }

            OnReceivedData?.Invoke(this, new ReceivedDataEventArgs(MakeTargetState()));
        }

        private void ReadGameLayout(DataBuffer _buffer, int _length)
        {
            bool versionError = false;
            // ParseGameLayout reports a version mismatch through versionError; any other failure
            // counts as an invalid game structure.
            if (GameLayout.ParseGameLayout(_buffer, _length, ref versionError))
            {
                // Breakpoints are sent only now, because SendBreakpoint needs the layout's
                // scripts; their commands leave with the first update request in the next Tick's
                // packet.
                SetState(eConnectionState.Connected);
                foreach (ScriptLocation breakpoint in m_breakpoints)
                {
                    SendBreakpoint(breakpoint, true);
                }
                AskForUpdate(eRequestFlags.All);
            }
            else
            {
                Log.WriteLine(eLog.Error, "GMDebugger: {0}", versionError ? eNetworkError.VersionError : eNetworkError.InvalidGameStructure);
                CloseSocket();
                SetState(eConnectionState.ConnectionError, versionError);
            }
        }

        private void SendRequests(TimeSpan _delta)
        {
            m_sincePing += _delta.TotalMilliseconds;
            // Example: at 16 ms per Tick a ping goes out about every seventh Tick (7 × 16 = 112,
            // at least 100), and never before the previous ping was answered; it carries the
            // profiler's recording state and filter.
            if (PingSentId == PingReceivedId && m_sincePing >= PING_INTERVAL_MS)
            {
                m_sincePing = 0;
                m_cmdBuilder.AddPing(++PingSentId, ProfileMan.Recording, ProfileMan.Filter);
            }

            // Watches, tooltip watches included, are fetched only while the game is stopped.
            if (!TargetRunning)
            {
                m_watchManager.RequestTooltipWatches(m_update);
                SendWatchFetches();
            }
            InstanceMan.AddFetches(m_cmdBuilder);
            ArrayMan.AddFetches(m_cmdBuilder);
            StructureManager.AddFetches(m_cmdBuilder);
            BufferMan.AddFetches(m_cmdBuilder);
            // At most one texture is fetched per packet.
            SFetchData texture = default;
            if (TextureMan.GetNextFetch(ref texture))
            {
                m_cmdBuilder.AddGetTexture(texture.id, texture.type);
            }

            // A Tick that queued nothing sends nothing.
            if (m_cmdBuilder.Count > 0)
            {
                Send();
            }
        }

        private void Send()
        {
            // The timeout clock restarts only when this send begins a wait; otherwise it keeps
            // running from the last answer.
            if (m_awaiting.Count == 0)
            {
                ResetConnectionTimeout();
            }
            // The flag is queued before the send so the answer finds its entry in order.
            m_awaiting.Enqueue(m_cmdBuilder.HasUpdate);
            // On a failed send CloseSocket also drops the flag just queued.
            if (!m_socket.Send(m_cmdBuilder.TakePacket()))
            {
                Log.WriteLine(eLog.Error, "GMDebugger: cannot send to {0}:{1}", m_targetIP, m_targetPort);
                CloseSocket();
                SetState(eConnectionState.ConnectionError);
            }
        }

        /// <summary>Queues the compiled watches and edits waiting in the watch manager.</summary>
        private void SendWatchFetches()
        {
            List<SFetchData> fetches = m_watchManager.GetFetchList();
            if (fetches.Count > 0)
            {
                // Watches are evaluated in the frame looked at, given by m_stackPos.
                m_cmdBuilder.AddGetWatches(m_stackPos, fetches);
            }
        }

        #endregion

        #region Views

        /// <summary>
        /// A new update: the call stack, globals and instances are shown afresh, then its top frame,
        /// whose watches are evaluated when the game stopped.
        /// </summary>
        private void ShowUpdate()
        {
            // The stop position counts as known only if this update arrived while the game was
            // stopped.
            m_stopRead = !TargetRunning;
            // Each frame keeps its depth, 0 being the top of the stack.
            m_callstack = m_update?.StackList?.Select((_entry, _depth) => new StackFrame(_entry, _depth)).ToList();
            m_globals = m_update?.Globals == null ? null : VarModel.MakeModelList(m_update.Globals.AllVariables, eScopeDistance.Global);
            // Every known instance id becomes one entry shown through InstanceModel.
            m_allInstances = InstanceMan.InstanceIDs.Select(_i => InstanceModel(_i.Key)).ToList();
            ShowFrame();
            EvaluateWatches();
        }

        /// <summary>The locals and self instance of the frame looked at.</summary>
        private void ShowFrame()
        {
            StackEntry frame = SelectedFrame;
            // A frame shows its own variables; without a stack, the update's locals are shown only
            // when it names a script, otherwise none.
            m_locals = frame != null ? VarModel.MakeModelList(frame.varList, eScopeDistance.Local)
                     : m_update?.Script != null ? VarModel.MakeModelList(m_update.Locals, eScopeDistance.Local) : null;
            // Self falls back from the frame to the update; NullInstance means no self view.
            uint self = frame?.selfID ?? m_update?.Self ?? TargetUpdate.NullInstance;
            List<Variable> selfVars = self == TargetUpdate.NullInstance ? null : InstanceMan.GetInstance(self, true)?.GetVariables();
            m_self = selfVars == null ? null : VarModel.MakeModelList(selfVars, eScopeDistance.Instance);
            // A negative selected id shows no selected instance.
            List<Variable> selectedVars = SelectedInstanceID < 0 ? null : InstanceMan.GetInstance((uint)SelectedInstanceID, true)?.GetVariables();
            m_selected = selectedVars == null ? null : VarModel.MakeModelList(selectedVars, eScopeDistance.Instance);
        }

        private void EvaluateWatches()
        {
            if (!TargetRunning && m_update != null)
            {
                // Watches are rebuilt against the names of the frame looked at: its locals, the
                // globals and its script's argument names.
                m_watchManager.BuildFetchList(m_watchManager.GetWatches(), GetLocalNames(), GetGlobalNames(), SelectedFrame?.script.ArgumentNames);
                SendWatchFetches();
            }
        }

        /// <summary>An instance by id, shown through its variables.</summary>
        private static VarModel InstanceModel(uint _id)
        {
            // The id serves as the variable's name, value and array id, and the fixed view type
            // has it shown as an instance.
            var var = new Variable(_id.ToString())
            {
                type = eVariableKind.Real,
                value = _id,
                arrayID = _id,
                fixedViewType = VarModel.eViewType.Instance
            };
            return new VarModel(var, eScopeDistance.Instance, null);
        }

        private TargetState MakeTargetState()
        {
            ScriptLocation position = null;
            // A stop position is reported only once an update was read after the game stopped, so
            // a position from before a resume is never shown.
            if (!TargetRunning && m_stopRead && m_update != null)
            {
                // The top call-stack frame is preferred; without a stack, the update's script and
                // address give the line through its debug information.
                position = m_callstack != null && m_callstack.Count > 0 ? m_callstack[0].ScriptPos
                         : m_update.Script != null ? new ScriptLocation(m_update.Script, m_update.Script.GetDebugLineNumber(m_update.Address)) : null;
            }
            // With none selected the name is null, and the cast below turns -1 into uint.MaxValue.
            string selectedName = SelectedInstanceID < 0 ? null : InstanceMan.GetInstanceObjectName((uint)SelectedInstanceID);
            // Built afresh after each answer; fields this answer did not touch keep their last
            // values.
            return new TargetState
            {
                ScriptPosition = position,
                ConnectionState = m_state,
                Running = TargetRunning,
                MemUsed = (uint)m_memoryBytes,
                MemFree = m_memoryBytes,
                Fps = m_fpsTarget,
                SampledFps = m_fps.Count > 0 ? (int)Math.Round(m_fps[m_fps.Count - 1]) : 0,
                FpsPerTick = m_fps,
                TagNames = m_tags,
                DebugOutput = m_debugOutput,
                DataStructuresUpdated = m_parser.DataStructuresUpdated,
                jsInstancesUpdated = m_parser.jsInstancesUpdated,
                TextureDataUpdated = m_parser.TextureDataUpdated,
                WatchesUpdated = m_parser.WatchesUpdated,
                ProfileDataUpdated = m_parser.ProfileDataUpdated,
                Locals = m_locals,
                OtherID = (int)(m_update?.Other ?? TargetUpdate.NullInstance),
                Globals = m_globals,
                ProfileStats = ProfileMan.Stats,
                ProfileRecording = ProfileMan.Recording,
                ProfileData = ProfileMan.Data,
                AllInstances = m_allInstances,
                SelfInstance = m_self,
                SelectedInstanceName = selectedName,
                SelectedInstanceID = (uint)SelectedInstanceID,
                SelectedInstance = m_selected,
                Callstack = m_callstack,
                StackPos = m_stackPos,
                StructureCounts = new StructureCounts(StructureManager.Counts),
                RenderStates = RenderStateMan.RenderStates,
                CodeErrorString = m_update?.m_errorMsg,
                TextureData = TextureMan.TextureList,
                LoadingTextures = TextureMan.LoadingTextures(),
                Watches = m_watchManager.GetWatches()
            };
        }

        #endregion

        #region Target control

        /// <summary>
        /// Asks for the game's state (flags: what to send; the game may send everything) and the
        /// instance selected in the game.
        /// </summary>
        public void AskForUpdate(eRequestFlags _flags)
        {
            // Ignored until connected; both commands leave with the next Tick's packet.
            if (m_state != eConnectionState.Connected)
            {
                return;
            }
            m_cmdBuilder.AddGetUpdate(_flags);
            m_cmdBuilder.AddCommand(eNetworkCommand.eGetSelectedInstance);
        }

        /// <summary>Steps a line (in, over or out); false while the game runs.</summary>
        public bool SingleStep(eStepType _stepType)
        {
            // Stepping needs a stopped game; Resumed then treats it as running until a later ping
            // answers.
            if (m_state != eConnectionState.Connected || TargetRunning)
            {
                return false;
            }
            m_cmdBuilder.AddSingleStep(_stepType);
            Resumed();
            return true;
        }

        public void StopTarget()
        {
            if (m_state == eConnectionState.Connected)
            {
                // The game is not marked stopped here; only a ping answer can do that.
                m_cmdBuilder.AddCommand(eNetworkCommand.eStopTarget);
            }
        }

        public void StartTarget()
        {
            if (m_state == eConnectionState.Connected)
            {
                m_cmdBuilder.AddCommand(eNetworkCommand.eStartTarget);
                Resumed();
            }
        }

        public void RestartTarget()
        {
            if (m_state == eConnectionState.Connected)
            {
                m_cmdBuilder.AddCommand(eNetworkCommand.eRestartTarget);
                Resumed();
            }
        }

        private void Resumed()
        {
            // Clearing m_stopRead hides the old stop position at once, and recording the last ping
            // id keeps answers to earlier pings from reporting a stop.
            TargetRunning = true;
            m_stopRead = false;
            m_pingAtResume = PingSentId;
        }

        public void SetStackPosition(int _stackPos)
        {
            // Without a stack, or with an index outside it, nothing changes.
            if (m_update?.StackList == null || _stackPos < 0 || _stackPos >= m_update.StackList.Count)
            {
                return;
            }
            m_stackPos = _stackPos;
            m_update.StackPos = _stackPos;
            // Only the frame's views and watches are rebuilt; no new update is asked for.
            ShowFrame();
            EvaluateWatches();
        }

        #endregion

        #region Breakpoints

        public void SetInitialBreakpoints(List<ScriptLocation> _breakpoints)
        {
            // Only records breakpoints for the next connection; nothing is sent, even when
            // connected.
            foreach (ScriptLocation breakpoint in _breakpoints)
            {
                if (!m_breakpoints.Contains(breakpoint))
                {
                    m_breakpoints.Add(breakpoint);
                }
            }
        }

        /// <summary>
        /// Sets the breakpoint in the game (once connected); false when its line holds no code.
        /// </summary>
        public bool SetBreakpoint(ScriptLocation _breakpoint)
        {
            if (!m_breakpoints.Contains(_breakpoint))
            {
                m_breakpoints.Add(_breakpoint);
            }
            // While not connected the breakpoint is only kept and counts as set; it is sent with
            // the others once the layout is read.
            return m_state != eConnectionState.Connected || SendBreakpoint(_breakpoint, true);
        }

        public bool ClearBreakpoint(ScriptLocation _breakpoint)
        {
            // Removed from the list even when the game cannot clear it.
            m_breakpoints.Remove(_breakpoint);
            return m_state != eConnectionState.Connected || SendBreakpoint(_breakpoint, false);
        }

        private bool SendBreakpoint(ScriptLocation _breakpoint, bool _set)
        {
            yyScripts script = FindScript(_breakpoint);
            List<yyLine> lines = script?.DebugInfo?.Lines;
            // A missing script, or a line outside its debug lines, gives false and sends nothing.
            if (lines == null || _breakpoint.Line < 0 || _breakpoint.Line >= lines.Count)
            {
                return false;
            }
            // Line-to-VM addresses are computed once per script, when first needed.
            if (!script.DebugInfo.LineVMAddressesCalculated)
            {
                script.DebugInfo.GenerateLineToVMLocations();
            }
            if (!_breakpoint.SetVMAddress(script, lines[_breakpoint.Line]))
            {
                return false;
            }

            byte[] condition = null;
            // A condition is compiled only when setting, against the script's local names; one
            // that fails to compile is logged and the breakpoint is set without a condition.
            if (_set && !string.IsNullOrWhiteSpace(_breakpoint.BreakCondition))
            {
                var compiled = VMCompiler.CompileExpression(_breakpoint.BreakCondition, _breakpoint.BreakCondition, NamesOf(script));
                condition = WatchManager.ReadVMResult(compiled, out string error);
                if (condition == null)
                {
                    Log.WriteLine(eLog.Error, "GMDebugger: breakpoint condition '{0}': {1}", _breakpoint.BreakCondition, error);
                }
            }
            m_cmdBuilder.AddBreakpoint(_breakpoint.VMAddress, _set, condition);
            return true;
        }

        /// <summary>
        /// The script of a location, by the keys the game layout gives scripts: an object event is
        /// "object_event_subevent" ("object_other" for a collision), a room's instance creation
        /// "room_instance", a timeline moment its script in the timeline.
        /// </summary>
        private static yyScripts FindScript(ScriptLocation _location)
        {
            norraVio info = GameLayout.ProjectDebugInfo;
            if (info == null)
            {
                return null;
            }
            switch (_location.Type)
            {
                case eScriptType.Script:
                    // A script from a prefab library is keyed by the library's name and the
                    // script's name joined by a colon.
                    if (_location.PrefabProject != null)
                    {
                        info.ScriptLookup.TryGetValue($"{_location.PrefabProject.name}:{_location.Name}", out yyScripts prefabScript);
                        return prefabScript;
                    }
                    return info.FindScriptByKey(_location.Name);
                case eScriptType.Object:
                    return info.FindScriptByKey(_location.EventId == YYEvents_EventTypes.ev_collision
                        ? $"{_location.Name}_{_location.CollisionObjName}"
                        : $"{_location.Name}_{_location.EventId}_{_location.SubEventId}");
                case eScriptType.TimelineAction:
                    List<yyScripts> moments = GameLayout.Instance?.FindTimeline(_location.Name)?.Scripts;
                    // A moment index outside the timeline's scripts gives null.
                    return moments != null && _location.MomentIndex >= 0 && _location.MomentIndex < moments.Count ? moments[_location.MomentIndex] : null;
                case eScriptType.RoomCreation:
                    return info.FindScriptByKey(_location.Name);
                case eScriptType.InstanceCreation:
                    return info.FindScriptByKey($"{_location.Name}_{_location.InstanceName}");
                case eScriptType.UIInstanceCreation:
                    // UI-layer instances are keyed by the fixed GMRoomUI prefix and the instance
                    // name alone.
                    return info.FindScriptByKey($"GMRoomUI_{_location.InstanceName}");
            }
            return null;
        }

        public bool ScriptHasCode(string _scriptKey)
        {
            // False without debug information, without the script, or when it has no VM code.
            return GameLayout.ProjectDebugInfo?.FindScriptByKey(_scriptKey)?.hasVMCode ?? false;
        }

        #endregion

        #region Values and watches

        public bool EditValue(VarModel _var, string _strValue, VarContext _context)
        {
            // The edit's commands leave with a full update request, so the views show the changed
            // value once that answer arrives.
            bool result = m_watchManager.EditValue(_var, _strValue, _context);
            SendWatchFetches();
            AskForUpdate(eRequestFlags.All);
            return result;
        }

        public bool GetBuffer(int _bufferId, out yyBuffer _outBuffer)
        {
            return BufferMan.GetBuffer(_bufferId, out _outBuffer);
        }

        public void RequestTexture(uint _texId)
        {
            // Only queued; TextureManager hands SendRequests one fetch per Tick.
            TextureMan.RequestFetchTexture(_texId, TextureManager.eViewType.eTexture);
        }

        public void RequestSurface(uint _surfId)
        {
            TextureMan.RequestFetchTexture(_surfId, TextureManager.eViewType.eSurface);
        }

        public void SetWatch(WatchEntry _watch, string _name)
        {
            m_watchManager.UpdateWatch(_watch, _name);
            // Queued for the next packet whether or not the game is stopped.
            SendWatchFetches();
        }

        public bool AddWatch(VarModel _model, VarContext _context, bool _bAddWatch)
        {
            bool added = m_watchManager.AddWatch(_model, _context, _bAddWatch);
            SendWatchFetches();
            return added;
        }

        public void ClearWatches()
        {
            // Clears the list only; nothing is sent.
            m_watchManager.ClearWatches();
        }

        public List<WatchEntry> GetWatches()
        {
            return m_watchManager.GetWatches();
        }

        public void SetInitialWatches(List<string> _watches)
        {
            m_watchManager.SetInitialWatches(_watches);
        }

        public void EvaluateExpression(string _expression, out VarModel _varModel)
        {
            m_watchManager.EvaluateExpression(_expression, out _varModel);
        }

        /// <summary>The local names of the frame looked at, in the slot order the compiler uses.</summary>
        internal List<string> GetLocalNames()
        {
            // The frame looked at comes first; without a stack, the update's own script gives the
            // names.
            return NamesOf(SelectedFrame?.script ?? m_update?.Script);
        }

        private static List<string> NamesOf(yyScripts _script)
        {
            List<string> names = null;
            if (_script != null)
            {
                // Names come from the debug information's per-script table, keyed by script name;
                // no script or no entry gives an empty list, never null.
                GameLayout.ProjectDebugInfo?.g_localVariables.TryGetValue(_script.Name, out names);
            }
            return names ?? new List<string>();
        }

        internal List<string> GetGlobalNames()
        {
            // Empty, never null, when there is no update.
            return m_update?.GetGlobalNames() ?? new List<string>();
        }

        #endregion

        #region Profiling

        public eProfileFilterType ProfileFilterType
        {
            get { return ProfileMan.Filter; }
            // Each change rebuilds the profile views at once; the filter also reaches the game
            // with the next ping.
            set { ProfileMan.Filter = value; ProfileMan.Rebuild(); }
        }

        public eProfileViewType ProfileViewType
        {
            get { return ProfileMan.View; }
            set { ProfileMan.View = value; ProfileMan.Rebuild(); }
        }

        public void ProfileStart()
        {
            ProfileMan.Start();
        }

        public void ProfileStop()
        {
            ProfileMan.Stop();
        }

        #endregion

        #region Set by the response parser

        internal void SetMemDisplay(uint _memoryKB, ulong _memoryBytes)
        {
            // MakeTargetState reports this byte count.
            m_memoryBytes = _memoryBytes;
        }

        internal void SetFpsDisplay(int _fpsTarget, List<float> _fps)
        {
            m_fpsTarget = _fpsTarget;
            // The list is kept as given; its last entry, rounded, becomes the sampled fps.
            m_fps = _fps;
        }

        internal void SetTagNames(DebugTag[] _tags)
        {
            m_tags = _tags;
        }

        internal void LogDebugOutput(string _text)
        {
            // Replaces rather than appends: each state carries only the last text reported.
            m_debugOutput = _text;
        }

        /// <summary>The instance selected in the game (-1 for none); true when it changed.</summary>
        internal bool SetSelectedInstanceID(int _id)
        {
            // An unchanged id rebuilds nothing.
            if (_id == SelectedInstanceID)
            {
                return false;
            }
            SelectedInstanceID = _id;
            // The selected instance's view is rebuilt at once from what InstanceMan holds.
            ShowFrame();
            return true;
        }

        /// <summary>
        /// The prefab library of the user's project that holds a resource of this name, if any.
        /// The game names prefab resources as the library does, so the name is its own.
        /// </summary>
        internal GMProject FindPrefabProject(string _resourceName, out string _originalName)
        {
            _originalName = null;
            GMProject user = ProjectInfo.UserProject;
            // Null without a user project or a name; otherwise the first prefab library that finds
            // a resource of that name.
            if (user == null || string.IsNullOrEmpty(_resourceName))
            {
                return null;
            }
            return user.PrefabProjects().FirstOrDefault(_p => _p.FindResourceByName(_resourceName, null) != null);
        }

        #endregion
    }
}

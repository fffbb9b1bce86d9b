/*
 * Runs a debugging session between the IDE and a game. It reads debugger output for a launch line
 * and a server port, creates the debugger connection, forwards UI control events to it, and
 * rebroadcasts each received target snapshot through static weak events. RunStart or the attach
 * dialog calls RunStartEx, which arms ParseOutputChannel and LaunchTick. LaunchTick calls
 * LaunchDebugger once a target address is known, and SessionStarted then hooks Tick and the
 * control handlers, which SessionStopped unhooks again. All state is static: the latest
 * TargetState feeds the getters, per-list hashes hold back repeat notifications, and watch names
 * persist per project through a cache file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net.Sockets;
using System.Threading;
using SolbeTec.Core.Utils;
using SolbeTec.Core;
using SolbeTec.Resources;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.GUI.Layout;
using SolbeTec.Plugins;
using SolbeTec.Plugins.Attributes;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GMDebug.Networking;
using SolbeTec.GMDebug.Utils;
using SolbeTec.GMDebug.Loading;
using SolbeTec.User;

namespace SolbeTec.GMDebug
{
    /// <summary>
    /// Holds only static state, so one debugging session exists at a time for the whole IDE.
    /// DebuggerComms being non-null marks a live session, and most forwarding methods do nothing or
    /// return a neutral value while it is null.
    /// </summary>
    public static class DebuggerManager
    {
        public delegate void DebuggerCallstackCallback(List<StackFrame> _callstack);
        /// <summary>
        /// Raised from DebuggerComms_OnReceivedData with the target's callstack, only when the list
        /// object differs from the one last sent, and after each frame's script position has been
        /// tied to a project resource.
        /// </summary>
        public static WeakEventStruct<DebuggerCallstackCallback> OnCallstackUpdated = new WeakEventStruct<DebuggerCallstackCallback>();

        public delegate void DebuggerStackFrameCallback(StackFrame _stackFrame);
        /// <summary>
        /// Raised by the UI when a frame is picked. During a session SelectStackFrame is subscribed
        /// to it, which moves the target's stack position and opens that frame's source.
        /// </summary>
        public static WeakEventStruct<DebuggerStackFrameCallback> OnStackFrameSelected = new WeakEventStruct<DebuggerStackFrameCallback>();

        public delegate void DebuggerVarsCallback(List<VarModel> _vars);
        /// <summary>
        /// The four variable events here are raised from each received snapshot when their list
        /// object changes or when the snapshot flags its data structures as updated; a null list is
        /// passed on as null.
        /// </summary>
        public static WeakEventStruct<DebuggerVarsCallback> OnLocalsUpdated = new WeakEventStruct<DebuggerVarsCallback>();
        public static WeakEventStruct<DebuggerVarsCallback> OnGlobalsUpdated = new WeakEventStruct<DebuggerVarsCallback>();
        public static WeakEventStruct<DebuggerVarsCallback> OnInstanceUpdated = new WeakEventStruct<DebuggerVarsCallback>();
        public static WeakEventStruct<DebuggerVarsCallback> OnAllInstancesUpdated = new WeakEventStruct<DebuggerVarsCallback>();
        public delegate void DebuggerSelectedInstCallback(List<VarModel> _vars, string _objectName, uint _instID);
        /// <summary>
        /// Carries the selected instance's variables together with its object name and instance id,
        /// all taken from the same snapshot.
        /// </summary>
        public static WeakEventStruct<DebuggerSelectedInstCallback> OnSelectedInstanceUpdated = new WeakEventStruct<DebuggerSelectedInstCallback>();
        /// <summary>
        /// Carries no data: listeners learn only that the snapshot flagged its JS instances as
        /// updated.
        /// </summary>
        public static WeakEventStruct<System.Action> OnJsInstancesUpdated = new WeakEventStruct<System.Action>();

        public delegate void DebuggerRenderStateCallback(List<RenderStateModel> _renderStates);
        /// <summary>
        /// Raised only when the render state list object differs from the last one sent; the data
        /// structure flag does not force it.
        /// </summary>
        public static WeakEventStruct<DebuggerRenderStateCallback> OnRenderStateUpdated = new WeakEventStruct<DebuggerRenderStateCallback>();

        public delegate void DebuggerTexturesCallback(List<yyTexture> _textures);
        /// <summary>
        /// Raised with the snapshot's texture data on every snapshot taken while the target is
        /// stopped, whether or not the data changed.
        /// </summary>
        public static WeakEventStruct<DebuggerTexturesCallback> OnTexturesUpdated = new WeakEventStruct<DebuggerTexturesCallback>();

        public delegate void DebuggerWatchesCallback(List<WatchEntry> _vars);
        /// <summary>
        /// Raised with the snapshot's watch list whenever the snapshot flags its watches or its
        /// data structures as updated; there is no hash check for watches.
        /// </summary>
        public static WeakEventStruct<DebuggerWatchesCallback> OnWatchesUpdated = new WeakEventStruct<DebuggerWatchesCallback>();

        public delegate List<ScriptLocation> DebuggerGetBreakpointsCallback();
        /// <summary>
        /// Queried once in LaunchDebugger, so that breakpoints set before the connection existed
        /// can be handed to the new connection as its initial set.
        /// </summary>
        public static WeakEventStruct<DebuggerGetBreakpointsCallback> OnRequestBreakpoints = new WeakEventStruct<DebuggerGetBreakpointsCallback>();
        public delegate void DebuggerBreakpointCallback(ScriptLocation _scriptLocation);
        /// <summary>
        /// While a session is open, ev_OnBreakpointAdded and ev_OnBreakpointRemoved forward each
        /// add or remove straight to the connection. Outside a session nothing is subscribed here.
        /// </summary>
        public static WeakEventStruct<DebuggerBreakpointCallback> OnBreakpointAdded = new WeakEventStruct<DebuggerBreakpointCallback>();
        public static WeakEventStruct<DebuggerBreakpointCallback> OnBreakpointRemoved = new WeakEventStruct<DebuggerBreakpointCallback>();

        public delegate void DebuggerStatsCallback(TargetStats _stats);
        /// <summary>
        /// Raised once per received snapshot, and only while the target is running.
        /// </summary>
        public static WeakEventStruct<DebuggerStatsCallback> OnStatsUpdated = new WeakEventStruct<DebuggerStatsCallback>();
        
        public delegate void DebuggerConnectionCallback(eConnectionState _connection);
        /// <summary>
        /// Raised by ConnectionStateChanged only when the state differs from Connection.
        /// OnVersionError follows only for a ConnectionError whose event args carry the version
        /// flag.
        /// </summary>
        public static WeakEventStruct<DebuggerConnectionCallback> OnConnectionChanged = new WeakEventStruct<DebuggerConnectionCallback>();
        public static WeakEventStruct<EmptyCallback> OnVersionError = new WeakEventStruct<EmptyCallback>();

        public delegate void DebuggerProfilingCallback(List<ProfileNode> _nodes);
        /// <summary>
        /// Both profiling data events fire only for snapshots that flag new profile data. The stats
        /// event fires every such time; the rebuilt event fires only when the node list object
        /// changes.
        /// </summary>
        public static WeakEventStruct<DebuggerProfilingCallback> OnProfilingDataRebuilt = new WeakEventStruct<DebuggerProfilingCallback>();
        public delegate void DebuggerProfilingStatsCallback(ProfileStats _stats);
        public static WeakEventStruct<DebuggerProfilingStatsCallback> OnProfilingDataUpdated = new WeakEventStruct<DebuggerProfilingStatsCallback>();
        public delegate void DebuggerProfilerFilterCallback(eProfileFilterType _filter, eProfileViewType _view);
        /// <summary>
        /// Raised by the ProfilingFilter and ProfilingView setters with both current values, so a
        /// listener always receives the full pair.
        /// </summary>
        public static WeakEventStruct<DebuggerProfilerFilterCallback> OnProfilingFilterChanged = new WeakEventStruct<DebuggerProfilerFilterCallback>();

        /// <summary>
        /// OnRunStarted fires at the start of every debugging RunStartEx. OnSessionStart fires
        /// after LaunchDebugger has built the connection. OnSessionStopped fires at the end of
        /// StopSession, and only when a connection had existed. OnTick fires first for every
        /// received snapshot.
        /// </summary>
        public static WeakEventStruct<EmptyCallback> OnRunStarted = new WeakEventStruct<EmptyCallback>();
        public static WeakEventStruct<EmptyCallback> OnSessionStart = new WeakEventStruct<EmptyCallback>();
        public static WeakEventStruct<EmptyCallback> OnSessionStopped = new WeakEventStruct<EmptyCallback>();
        public static WeakEventStruct<EmptyCallback> OnTick = new WeakEventStruct<EmptyCallback>();

        public delegate void DebuggerViewSourceCallback(ScriptLocation _scriptLocation);
        /// <summary>
        /// Raised by ViewSource only for a location that has been tied to a resource.
        /// </summary>
        public static WeakEventStruct<DebuggerViewSourceCallback> OnViewSource = new WeakEventStruct<DebuggerViewSourceCallback>();
        public static WeakEventStruct<EmptyCallback> OnViewWatches = new WeakEventStruct<EmptyCallback>();
        /// <summary>
        /// Raised once for each new stop location, after its source has been shown.
        /// </summary>
        public static WeakEventStruct<EmptyCallback> OnGameHitBreakpoint = new WeakEventStruct<EmptyCallback>();

        public delegate void DebuggerRealtimeCallback(bool _enabled);
        /// <summary>
        /// OnRealtimeTick fires each time Tick asks the running target for a full update.
        /// OnToggleRealtimeUpdates is handled for the IDE's lifetime by ev_OnToggleRealtimeUpdates,
        /// which is subscribed in Initialise.
        /// </summary>
        public static WeakEventStruct<EmptyCallback> OnRealtimeTick = new WeakEventStruct<EmptyCallback>();
        public static WeakEventStruct<DebuggerRealtimeCallback> OnToggleRealtimeUpdates = new WeakEventStruct<DebuggerRealtimeCallback>();

        public delegate void DebuggerStructureCountsCallback(StructureCounts _dsCounts);
        /// <summary>
        /// Raised on every received snapshot, whether or not the counts changed.
        /// </summary>
        public static WeakEventStruct<DebuggerStructureCountsCallback> OnStructureCountsUpdated = new WeakEventStruct<DebuggerStructureCountsCallback>();

        public delegate void DebuggerCodeErrorCallback(string _errorString);
        /// <summary>
        /// Raised on every snapshot whose code error text is non-empty, so listeners can receive
        /// the same message several times.
        /// </summary>
        public static WeakEventStruct<DebuggerCodeErrorCallback> OnCodeError = new WeakEventStruct<DebuggerCodeErrorCallback>();

        // Target control
        public static WeakEventStruct<EmptyCallback> OnContinue = new WeakEventStruct<EmptyCallback>();
        /// <summary>
        /// OnBreak is also raised internally when a snapshot shows a new stop location. ev_OnBreak
        /// is detached around that raise, so the stop is not sent back to the target.
        /// </summary>
        public static WeakEventStruct<EmptyCallback> OnBreak = new WeakEventStruct<EmptyCallback>();
        public static WeakEventStruct<EmptyCallback> OnRestartGame = new WeakEventStruct<EmptyCallback>();
        public static WeakEventStruct<EmptyCallback> OnStepInto = new WeakEventStruct<EmptyCallback>();
        public static WeakEventStruct<EmptyCallback> OnStepOver = new WeakEventStruct<EmptyCallback>();
        public static WeakEventStruct<EmptyCallback> OnStepOut = new WeakEventStruct<EmptyCallback>();

        public delegate void DebuggerProfilerCallback(bool _enabled);
        /// <summary>
        /// Handled during a session by ev_OnToggleProfiling, which ignores a value equal to
        /// IsProfiling.
        /// </summary>
        public static WeakEventStruct<DebuggerProfilerCallback> OnToggleProfiling = new WeakEventStruct<DebuggerProfilerCallback>();

        public static bool USSpelling { get; set; }

        // Cache stores
        private static string m_cachePath = FileAPIPath.Combine("${user_cache_directory}", "${project_cache_directory_name}", "debugger.json");
        /// <summary>
        /// Per-project cache of watch names. ProjectLoaded replaces it with the loaded file,
        /// StopSession creates it on demand, and LaunchDebugger reads it to restore watches.
        /// </summary>
        private static DebuggerCache m_projectCache;

        // Profiling
        private static eProfileFilterType m_profileFilter = eProfileFilterType.eGML;
        /// <summary>
        /// Both profiling settings are copied into each new connection in LaunchDebugger, so a
        /// filter or view chosen with no session open still takes effect at the next launch.
        /// </summary>
        private static eProfileViewType m_profileView = eProfileViewType.eTree;

        /// <summary>
        /// These hold the last hash sent for each snapshot list. List&lt;T&gt; does not override
        /// GetHashCode, so they compare list object identity: a new list from the target triggers a
        /// notification, but the same list changed in place does not. The start value -1 equals the
        /// value used for a null list, so a null list in the first snapshot raises nothing.
        /// </summary>
        private static int m_callstackHash = -1;
        private static int m_localsHash = -1;
        private static int m_globalsHash = -1;
        private static int m_instanceHash = -1;
        private static int m_allInstancesHash = -1;
        private static int m_selectedInstanceHash = -1;
        private static int m_renderstateHash = -1;
        private static int m_profilingHash = -1;

        // Realtime updates
        private const int REALTIME_TICK_MS = 2000;
        /// <summary>
        /// Changed only through OnToggleRealtimeUpdates. While it is true and the target runs, Tick
        /// requests a full update every REALTIME_TICK_MS.
        /// </summary>
        private static bool m_realtime;
        /// <summary>
        /// Time of the last realtime request. A toggle resets it to DateTime.MinValue, so the first
        /// Tick after enabling requests at once, because the gap from MinValue is far above 2000
        /// ms.
        /// </summary>
        private static DateTime m_realtimeTick;

        /// <summary>
        /// Fixed port used in LaunchDebugger for two platform names. It replaces the port from
        /// preferences, and the connection is made at once.
        /// </summary>
        private const int XBONE_DEBUGGER_PORT = 4600;

        /// <summary>
        /// Latest snapshot from the connection. Every getter reads it and returns an empty or
        /// neutral value while it is null, which is the case before the first snapshot and after
        /// StopSession.
        /// </summary>
        private static TargetState m_targetState;
        /// <summary>
        /// Registration of LaunchTick on the process loop. It is non-null while waiting for a
        /// target address and is removed by LaunchTick or StopSession.
        /// </summary>
        private static SystemWeakEventRegistration<ProcessEvent> sm_registration_LaunchTick;
        /// <summary>
        /// Registration of Tick on the process loop for the session. SessionStarted makes it and
        /// SessionStopped removes it.
        /// </summary>
        private static SystemWeakEventRegistration<ProcessEvent> sm_registration_Tick;
        /// <summary>
        /// The connection-timeout dialog; at most one is held at a time, and the field is cleared
        /// when that dialog is destroyed.
        /// </summary>
        private static ConfirmDialog m_messageDialog;
        /// <summary>
        /// The attach dialog. It is non-null while the dialog is open, so a second attach request
        /// only focuses the existing dialog.
        /// </summary>
        private static GUI.Window m_addDialog;

        /// <summary>
        /// Null outside a session. LaunchDebugger creates it, and StopSession quits it and clears
        /// it.
        /// </summary>
        private static IGMDebugger DebuggerComms { get; set; }
        public static bool IsProfiling { get; private set; }
        /// <summary>
        /// Set by StopSession(true). SessionStopped then resets the debugger window rather than
        /// closing it, and SessionStarted skips reopening the window and clears this flag again.
        /// </summary>
        public static bool IsRestartingSession { get; private set; }
        /// <summary>
        /// Stays -1 until RunStart starts a debugging run, then holds the desktop that was current
        /// at that point. The attach path leaves it unchanged.
        /// </summary>
        public static int LaunchingDesktopId { get; private set; } = -1;
        /// <summary>
        /// Set true in SessionStarted and set false only when a session stops without restarting.
        /// The attach dialog uses it to stop an open session first.
        /// </summary>
        public static bool IsDebuggerOpen { get; private set; }
        /// <summary>
        /// Mirrors the connection's state and is updated by ConnectionStateChanged. RunStartEx also
        /// sets it to Disconnected, without raising OnConnectionChanged.
        /// </summary>
        public static eConnectionState Connection { get; private set; }
        public static eProfileFilterType ProfilingFilter
        {
            get { return m_profileFilter; }
            set
            {
                // Returning on an equal value stops a repeated set from pushing the value to the
                // connection again or raising OnProfilingFilterChanged.
                if (m_profileFilter == value)
                {
                    return;
                }

                m_profileFilter = value;

                // With no connection the value is only stored here; LaunchDebugger copies it into
                // the next connection.
                if (DebuggerComms != null)
                {
                    DebuggerComms.ProfileFilterType = value;
                }

                if (OnProfilingFilterChanged.HasListeners)
                {
                    OnProfilingFilterChanged.Throw(value, m_profileView);
                }
            }
        }
        public static eProfileViewType ProfilingView
        {
            get { return m_profileView; }
            set
            {
                // Follows the same rules as ProfilingFilter: equal values are ignored, a live
                // connection is updated, and listeners get both current values.
                if (m_profileView == value)
                {
                    return;
                }

                m_profileView = value;

                if (DebuggerComms != null)
                {
                    DebuggerComms.ProfileViewType = value;
                }

                if (OnProfilingFilterChanged.HasListeners)
                {
                    OnProfilingFilterChanged.Throw(m_profileFilter, value);
                }
            }
        }
        public static bool RealtimeUpdates
        {
            get { return m_realtime; }
        }



    #region Initialisation
        
        /// <summary>
        /// Called once to register the three debugger commands and the lifetime subscriptions. Each
        /// command is built from a delegate's MethodInfo and its target; these methods are static,
        /// so the target is null.
        /// </summary>
        internal static void Initialise()
        {
            m_last_norraVioFile = null;
            m_last_targetIP = null;
            // Default port shown in the attach dialog until a launch stores the port it used.
            m_last_targetPort = 6502;

            System.Action<string, bool> runStart = RunStart;
            Command.add(new Function("debugger_run_start", "run_start", "Run started", "function", null) { method = new MethodContainer(runStart.Method) }, runStart.Target);
            System.Action disconnect = Disconnect;
            Command.add(new Function("debugger_stop_program", "stop_program", "Program Stopped", "function", null) { method = new MethodContainer(disconnect.Method) }, disconnect.Target);
            System.Action attachToProgram = AttachToProgram;
            Command.add(new Function("debugger_attach_to_program", "attach_to_program", "Attach debugger to program", "function", null) { method = new MethodContainer(attachToProgram.Method) }, attachToProgram.Target);

            // Each project load replaces the watch cache with the one read from that project's
            // cache path.
            IDE.OnProjectLoaded.DoEveryTime(ProjectLoaded);		

            OnToggleRealtimeUpdates.DoEveryTime(ev_OnToggleRealtimeUpdates);
        }

        /// <summary>
        /// Ends the current session. With _restarting true the debugger window is reset instead of
        /// closed, and IsDebuggerOpen stays true. Output parsing and the launch wait are dropped
        /// first, so a half-started launch cannot complete afterwards. Watch names are read before
        /// the connection is quit, because GetWatches returns an empty list once DebuggerComms is
        /// null.
        /// </summary>
        public static void StopSession( bool _restarting = false)
        {
            IsRestartingSession = _restarting;

            StudioConsole.OnWrite.Remove(ParseOutputChannel);

            if (sm_registration_LaunchTick != null)
            {
                sm_registration_LaunchTick.Remove();
                sm_registration_LaunchTick = null;
            }

            // With no connection yet, for example when stopped while still waiting for the launch
            // line, only the window and handlers are torn down. The cache is neither updated nor
            // saved.
            if (DebuggerComms == null)
            {
                SessionStopped(_restarting);
                return;
            }

            if (m_projectCache == null)
            {
                m_projectCache = new DebuggerCache();
            }

            // The cached list is rebuilt from scratch, so watches removed during the session drop
            // out of the cache. Empty placeholder watches and watches without a name are skipped.
            m_projectCache.Watches = new List<WatchCache>();
            List<WatchEntry> watches = GetWatches();
            if (watches != null)
            {
                foreach (WatchEntry watch in watches)
                {
                    if (watch.var != null && String.IsNullOrEmpty(watch.var.Name) == false && watch.IsEmptyWatch == false)
                    {
                        WatchCache watchCache= new WatchCache(watch.var.Name);
                        m_projectCache.Watches.Add(watchCache);
                    }
                }
            }

            // The connection is quit and cleared before SessionStopped runs, so SessionStopped
            // sees DebuggerComms as null.
            DebuggerComms.Quit();
            DebuggerComms = null;

            // Dropping the snapshot makes every getter return its empty value at once.
            m_targetState = null;
            VMCompiler.QuitSession();

            SessionStopped(_restarting);

            // Saved after teardown, so the file holds the watch names gathered above.
            if (m_projectCache != null)
            {
                m_projectCache.Save(m_cachePath);
            }

            if (OnSessionStopped.HasListeners)
            {
                OnSessionStopped.Throw();
            }
        }

    #endregion

    #region Loaded Cache
        
        /// <summary>
        /// Replaces the in-memory cache with whatever DebuggerCache.Load returns for the current
        /// project's cache path.
        /// </summary>
        private static void ProjectLoaded(IDE.ProjectLoadedMessage projectLoadedMessage)
        {
            m_projectCache = DebuggerCache.Load(m_cachePath);		
        }
    #endregion

        
    #region External methods

        /// <summary>
        /// Returns false with a null buffer when no session is open; otherwise the connection's own
        /// result is returned.
        /// </summary>
        public static bool GetBuffer(int _bufferId, out yyBuffer _outBuffer)
        {
            if (DebuggerComms == null)
            {
                _outBuffer = null;
                return false;
            }            
            
            return DebuggerComms.GetBuffer(_bufferId, out _outBuffer);
        }

        /// <summary>
        /// Only sends a request. The texture comes back later in a snapshot's texture data, which
        /// OnTexturesUpdated delivers while the target is stopped.
        /// </summary>
        public static void FetchTexture(uint _texId)
        {
            if(DebuggerComms != null)
                DebuggerComms.RequestTexture(_texId);
        }
        
        public static void FetchSurface(uint _surfaceId)
        {
            if (DebuggerComms != null)
                DebuggerComms.RequestSurface(_surfaceId);
        }

        public static void SetWatch(WatchEntry _watch, string _name)
        {
            if(DebuggerComms != null)
                DebuggerComms.SetWatch(_watch, _name);
        }

        /// <summary>
        /// Returns false with no session; otherwise returns whatever the connection reports.
        /// </summary>
        public static bool AddWatch(VarModel _varModel, VarContext _context, bool _bAddWatch = true)
        {
            if (DebuggerComms != null)
            {
                return DebuggerComms.AddWatch(_varModel, _context, _bAddWatch);                
            }
            return false;            
        }

        /// <summary>
        /// Clears the cached watch names as well as the live watches, so a later StopSession or
        /// launch does not bring them back.
        /// </summary>
        public static void ClearWatches()
        {
            m_projectCache.Watches = new List<WatchCache>();
            if (DebuggerComms != null)
            {
                DebuggerComms.ClearWatches();
            }
        }
        
        public static bool EditValue(VarModel _var, string _newVal, VarContext _context)
        {
            if (DebuggerComms == null)
            {
                return false;
            }            
            return DebuggerComms.EditValue(_var, _newVal, _context);
        }

        /// <summary>
        /// Returns a new empty list rather than null when no session is open.
        /// </summary>
        public static List<WatchEntry> GetWatches()
        {
            return DebuggerComms != null ? DebuggerComms.GetWatches() : new List<WatchEntry>();
        }
        
        /// <summary>
        /// Resolves the stop position to its project resource on every call, so Resource and
        /// Subresource reflect the project as it is now. Returns null when there is no snapshot or
        /// no position.
        /// </summary>
        public static ScriptLocation GetScriptLocation()
        {
            if (m_targetState == null || m_targetState.ScriptPosition == null)
            {
                return null;
            }

            AssociateWithResource(m_targetState.ScriptPosition);

            return m_targetState.ScriptPosition;
        }

        /// <summary>
        /// Always true with no session; only a live connection can report false.
        /// </summary>
        public static bool ScriptHasCode(string _scriptKey)
        {
            if (DebuggerComms == null)
            {
                return true;
            }

            return DebuggerComms.ScriptHasCode(_scriptKey);
        }

        /// <summary>
        /// These getters share one rule: with no snapshot they return a new empty object, otherwise
        /// the snapshot's own object, which the next snapshot replaces.
        /// </summary>
        public static TargetStats GetStats()
        {
            if (m_targetState == null)
            {
                return new TargetStats();
            }

            return m_targetState.GetStats();
        }

        public static ProfileStats GetProfileStats()
        {
            if (m_targetState == null)
            {
                return new ProfileStats();
            }

            return m_targetState.ProfileStats;
        }

        public static List<ProfileNode> GetProfileData()
        {
            if (m_targetState == null)
            {
                return new List<ProfileNode>();
            }

            return m_targetState.ProfileData;
        }

        public static List<StackFrame> GetCallstack()
        {
            if (m_targetState == null)
            {
                return new List<StackFrame>();
            }

            return m_targetState.Callstack;
        }

        public static List<RenderStateModel> GetRenderStates()
        {
            if (m_targetState == null)
            {
                return new List<RenderStateModel>();
            }

            return m_targetState.RenderStates;
        }

        /// <summary>
        /// Unlike the list getters, this yields null rather than an empty list when no snapshot
        /// exists.
        /// </summary>
        public static void GetTextureData(out List<yyTexture> _textures)
        {
            _textures = null;
            if (m_targetState == null)
            {
                return;
            }
            _textures = m_targetState.TextureData;
        }

        /// <summary>
        /// Reports running when there is no snapshot, which makes FindVariable return null outside
        /// a session.
        /// </summary>
        public static bool IsTargetRunning()
        {
            return m_targetState == null ? true : m_targetState.Running;
        }

        public static bool TexturesLoading()
        {
            return m_targetState == null ? false : m_targetState.LoadingTextures;
        }

        /// <summary>
        /// The ?? form returns a new empty list both when there is no snapshot and when the
        /// snapshot's list is null.
        /// </summary>
        public static List<VarModel> GetAllInstances()
        {
            return m_targetState?.AllInstances ?? new List<VarModel>();
        }

        /// <summary>
        /// Returns the first entry in the all-instances list whose integer value equals _id.
        /// Returns null when the list is absent, empty or has no match.
        /// </summary>
        public static VarModel GetInstance(int _id)
        {
            List<VarModel> instances = m_targetState == null ? null : m_targetState.AllInstances;
            if (instances == null || instances.Count == 0)
            {
                return null;
            }

            return instances.FirstOrDefault(i => i.GetIntValue() == _id);
        }

        public static List<VarModel> GetSelfInstance()
        {
            return m_targetState?.SelfInstance ?? new List<VarModel>();
        }

        public static List<VarModel> GetLocals()
        {
            return m_targetState?.Locals ?? new List<VarModel>();
        }

        /// <summary>
        /// Unlike the list getters, returns null when there is no snapshot or no other instance.
        /// </summary>
        public static VarModel GetOther()
        {
            return m_targetState == null ? null : m_targetState.Other;
        }

        public static List<VarModel> GetGlobals()
        {
            return m_targetState?.Globals ?? new List<VarModel>();
        }

        public static List<VarModel> GetSelectedInstance()
        {
            return m_targetState?.SelectedInstance ?? new List<VarModel>();
        }

        /// <summary>
        /// Builds the default lookup scope for an unqualified name: locals flagged as user code,
        /// followed by the self instance's variables. Locals come first, which decides FindNearest
        /// ties between equal Scope values, because OrderBy keeps the original order for ties.
        /// </summary>
        private static List<VarModel> GetImplicitScopeVariables()
        {
            if (m_targetState == null)
            {
                return new List<VarModel>();
            }

            var scopevariables = m_targetState.Locals?.Where(v => v.@var.userCode).ToList() ?? new List<VarModel>(0);
            IEnumerable<VarModel> check = scopevariables;
            if(GetSelfInstance() != null)
            {
                check = check.Concat(GetSelfInstance()).ToList();
            }
            return check.ToList();
        }


        /// <summary>
        /// Turns the first dotted segment of _context into the list of variables to search next.
        /// The global., id. and other. prefixes map to fixed scopes and ignore _currentScope. Any
        /// other segment is looked up by name in _currentScope, or in the implicit scope when none
        /// is given. Returns null when nothing matches. _context must contain a '.', which
        /// FindVariable ensures.
        /// </summary>
        private static List<VarModel> ResolveScope(string _context, List<VarModel> _currentScope)
        {
            List<VarModel> returnVal;

            // Special case scopes
            if (_context.StartsWith("global."))
            {
                returnVal = GetGlobals();
            }
            else if (_context.StartsWith("id."))
            {
                returnVal = GetSelfInstance();
            }
            else if (_context.StartsWith("other."))
            {
                // Other is a single VarModel, so it is wrapped in a one-item list and later
                // lookups search it like any other scope. Null when there is no other instance.
                returnVal = GetOther() != null ? new List<VarModel>() { GetOther() } : null;
            }
            else // Object ID variable
            {
                // Get variable name
                String variableName = _context.Substring(0, _context.IndexOf('.'));

                // If we don't have a scope yet, use locals and self
                if (_currentScope == null)
                {
                    _currentScope = GetImplicitScopeVariables();
                }

                // Look for variable as an instance id, either via expression evaluation or as the object_index or instance_id of an instance variable
                int instanceId;
                // Example: for "enemy.hp" with a local enemy holding 100005, result is that local.
                // Its int value 100005 becomes instanceId, and the instance list below is searched
                // for it.
                VarModel result = FindNearest(variableName, _currentScope);
                if (result != null)
                {
                    // An object value is itself a scope, so its children are returned directly
                    // without any instance search.
                    if (result.VarType == eVariableKind.Object)
                    {
                        // Result is an object - use that as scope
                        return result.GetChildren(VarModel.eViewType.None, false);
                    }
                    else
                    {
                        // Result is an instance ID value 
                        instanceId = result.GetIntValue();
                    }
                }
                else
                {
                    // see if this is an object name
                    instanceId = GameLayout.Instance?.GetObjectIndex(variableName) ?? -1;
                }

                // -1 comes from a failed GetObjectIndex or a missing layout. A variable whose
                // integer value is -1 also ends here.
                if (instanceId == -1)
                {
                    // Not found
                    return null;
                }

                VarModel instanceVar = null;
                // Numbers of 100000 or more are matched against each instance's own value. Smaller
                // numbers are treated as object indices, and the first instance whose object_index
                // child equals the number is used. For example, 3 selects the first listed
                // instance of object 3, while 100003 must equal an instance's own value.
                if (instanceId >= 100000)
                {
                    // Search all instances for the right instance id
                    instanceVar = GetInstance(instanceId);
                }
                else
                {
                    // Search all instances for the right object id
                    List<VarModel> all = GetAllInstances();
                    foreach (VarModel var in all)
                    {
                        VarModel objectIndex = Find("object_index", var);
                        if (objectIndex != null && objectIndex.GetIntValue() == instanceId)
                        {
                            instanceVar = var;
                            break;
                        }
                    }
                }

                if (instanceVar == null)
                {
                    return null;
                }

                // Return members of that instance
                returnVal = instanceVar.GetChildren(VarModel.eViewType.Instance, true);
            }

            return returnVal;
        }


        /// <summary>
        /// Resolves a typed expression to a variable, and only while the target is stopped. Dotted
        /// expressions are consumed one segment at a time. For "obj_a.b.c", ResolveScope sees
        /// "obj_a.b.c" and then "b.c", each time reading only the text before the first '.', and
        /// the remaining "c" is searched in the last scope. Exceptions are written to the console,
        /// and whatever was found so far is returned.
        /// </summary>
        public static VarModel FindVariable(string _expression)
        {
            // Expression evaluation can't work if the game is running...
            if (IsTargetRunning())
            {
                return null;
            }

            VarModel returnVal = null;

            try
            {
                string originalExpression = _expression;
                List<VarModel> scope = null;

                // If the expression contains a '.' then it's a scoped variable
                // "global.x"
                // "id.y"
                // "self.z"
                // "local.q"
                // "obj_thing.var"
                if (_expression.Contains('.'))
                {
                    while (_expression.Contains('.'))
                    {
                        // A null scope from one segment is passed on as null. For a next segment
                        // without a special prefix, ResolveScope then falls back to the implicit
                        // scope.
                        scope = ResolveScope(_expression, scope);
                        _expression = _expression.Remove(0, _expression.IndexOf('.') + 1);
                    }
                }
                else
                {
                    // If no scope specified, assume any top level variable is valid
                    // "global.x"
                    // "x"
                    // "q"
                    scope = GetImplicitScopeVariables(); //local variables + self
                }
                
                // We should have a scope and a variable name
                if (scope != null && !string.IsNullOrWhiteSpace(_expression))
                {
                    returnVal = FindNearest(_expression, scope);
                }

                // Also reached when the scope chain failed and returnVal stayed null. In that case
                // the target evaluates the whole original text.
                if (returnVal == null && Connection == eConnectionState.Connected)
                {
                    DebuggerComms.EvaluateExpression(originalExpression, out returnVal);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return returnVal;
        }


        /// <summary>
        /// Searches every top-level entry of _list with Find and keeps the match with the lowest
        /// Scope value. For ties the earliest entry wins, because OrderBy is stable. Returns null
        /// when nothing matches, including for an empty list.
        /// </summary>
        private static VarModel FindNearest(string _var, List<VarModel> _list)
        {
            List<VarModel> matchingList = new List<VarModel>();

            foreach (VarModel childVar in _list)
            {
                VarModel result = Find(_var, childVar);
                if (result != null)
                    matchingList.Add(result);
            }

            // Find the nearest scope of each match
            var sortedResult = matchingList.OrderBy(v => v.Scope).FirstOrDefault();
            return sortedResult;
        }


        /// <summary>
        /// Depth-first search by DisplayName. The name test runs before the depth test, so a node
        /// at depth kMaxDepth can still match but its children are not visited; with kMaxDepth 10,
        /// the deepest node examined is ten levels below _parent. Arrays, objects, and refs whose
        /// RefMask equals the listed value are matched by name only and never searched into. The
        /// first match in child order is returned.
        /// </summary>
        private static VarModel Find(string _var, VarModel _parent, int _depth = 0)
        {
            if (_parent.DisplayName == _var)
            {
                return _parent;
            }

            if (_depth >= kMaxDepth)
            {
                return null;
            }

            if(!_parent.HasChildren(_parent.FixedViewType))
            {
                return null;
            }

            if(_parent.VarType == eVariableKind.Array)
            {
                return null;
            }

            if(_parent.VarType == eVariableKind.Object)
            {
                return null;
            }

            if(_parent.VarType == eVariableKind.Ref)
            {
                if (_parent.RefMask == 67108865u)
                {
                    return null;
                }
            }

            // Depth counts levels below the starting node. It is passed down by value, so sibling
            // subtrees each get the same budget.
            _depth++;

            List<VarModel> children = _parent.GetChildren(_parent.FixedViewType, false);
            foreach (VarModel childVar in children)
            {
                VarModel result = Find(_var, childVar, _depth);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

    #endregion

    #region EventHandlers

        /// <summary>
        /// Empties the cached snapshot's lists and stop position but keeps the object and its
        /// Running flag. Getters then return empty results until the next snapshot replaces
        /// m_targetState.
        /// </summary>
        private static void ClearTargetState()
        {
            if (m_targetState != null)
            {
                m_targetState.ScriptPosition = null;
                m_targetState.Callstack = null;
                m_targetState.Locals = null;
                m_targetState.Globals = null;
                m_targetState.AllInstances = null;
                m_targetState.SelectedInstance = null;
                m_targetState.SelfInstance = null;
                m_targetState.RenderStates = null;
                m_targetState.ProfileData = null;
            }
        }

        /// <summary>
        /// Runs on every process-loop pass during a session. In realtime mode it asks the running
        /// target for a full update at most every REALTIME_TICK_MS. The server port from
        /// ParseOutputChannel is acted on here once a non-zero value appears, and
        /// m_bCheckServerPort is then cleared so it is handled only once. Last, the connection gets
        /// its own tick.
        /// </summary>
        private static void Tick(TimeSpan _delta)
        {
            if (m_realtime && DebuggerComms.TargetRunning)
            {
                DateTime n = DateTime.Now;

                // A request fires on the first tick after more than 2000 ms have passed since the
                // last request, and m_realtimeTick is updated only when it fires.
                if ((n - m_realtimeTick).TotalMilliseconds > REALTIME_TICK_MS)
                {
                    DebuggerComms.AskForUpdate(eRequestFlags.All);
                    if (OnRealtimeTick.HasListeners)
                    {
                        OnRealtimeTick.Throw();
                    }
                    m_realtimeTick = n;
                }
            }
            
            if (DebuggerComms != null)
            {
                if (m_bCheckServerPort == true)
                {
                    // Read with Interlocked to match the Interlocked.Exchange in
                    // ParseOutputChannel. Zero means no port line has arrived yet; -1 comes from a
                    // "Failed" line.
                    long serverport = Interlocked.Read(ref m_serverPort);
                    if (serverport != 0)
                    {
                        // If the connection is already up, the port is consumed without
                        // reconnecting.
                        if (Connection != eConnectionState.Connected)
                        {
                            if (serverport < 0)
                            {
                                Log.WriteLine(eLog.Debugger, "DebuggerManager:target failed to create debug server, disconnecting");
                                DebuggerComms.Disconnect();
                            }
                            else
                            {
                                // We got the port, go ahead and connect
                                Log.WriteLine(eLog.Debugger, "DebuggerManager:updated port:{0}", serverport);
                                // Example: a "[DbgServer] 6510" line stores 6510, and this
                                // connects to m_targetIP on port 6510. The long is narrowed to int
                                // for the call.
                                DebuggerComms.Connect(m_targetIP, (int)serverport);
                            }
                        }
                        m_bCheckServerPort = false;
                    }
                }

                DebuggerComms.Tick(_delta);
            }
        }

        /// <summary>
        /// Clearing m_lastScriptLocation makes the next stop report again, even when the target
        /// stops at the same location as before.
        /// </summary>
        private static void ev_OnBreak()
        {
            m_lastScriptLocation = null;
            DebuggerComms.StopTarget();
        }

        /// <summary>
        /// m_bCodeError stays set until the next SessionStarted, so every continue after a code
        /// error in that session keeps the last snapshot's lists.
        /// </summary>
        private static void ev_OnContinue()
        {
            m_lastScriptLocation = null;
            // Update local state representation immediately
            if (!m_bCodeError)
            {
                ClearTargetState();
            }
            DebuggerComms.StartTarget();
        }

        private static void ev_OnStepInto()
        {
            m_lastScriptLocation = null;
            DebuggerComms.SingleStep(eStepType.eStepIn);
        }

        private static void ev_OnStepOut()
        {
            m_lastScriptLocation = null;
            DebuggerComms.SingleStep(eStepType.eStepOut);
        }

        private static void ev_OnStepOver()
        {
            m_lastScriptLocation = null;
            DebuggerComms.SingleStep(eStepType.eStepOver);
        }

        /// <summary>
        /// Unlike continue, restart always clears the snapshot, whatever the state of m_bCodeError.
        /// </summary>
        private static void ev_OnRestartGame()
        {
            m_lastScriptLocation = null;
            ClearTargetState();
            DebuggerComms.RestartTarget();
        }

        /// <summary>
        /// Ignores a request that matches IsProfiling, so repeated toggles send at most one start
        /// or stop. LaunchDebugger resets IsProfiling to false for each new connection.
        /// </summary>
        private static void ev_OnToggleProfiling(bool _enabled)
        {
            if (IsProfiling == _enabled)
            {
                return;
            }

            IsProfiling = _enabled;
            if (_enabled)
            {
                DebuggerComms.ProfileStart();
            }
            else
            {
                DebuggerComms.ProfileStop();
            }
        }

        /// <summary>
        /// Subscribed for the IDE's lifetime, so the setting carries over between sessions.
        /// Resetting the tick time to default makes the next Tick request an update at once.
        /// </summary>
        private static void ev_OnToggleRealtimeUpdates(bool _enabled)
        {
            m_realtime = _enabled;
            m_realtimeTick = default(DateTime);
        }

        /// <summary>
        /// Tells the target which frame to inspect, fills in the frame's resource if it has none
        /// yet, and then shows its source. ViewSource does nothing if the resource still cannot be
        /// found.
        /// </summary>
        private static void SelectStackFrame(StackFrame _stackframe)
        {
            DebuggerComms.SetStackPosition(_stackframe.Depth);
            if (_stackframe.ScriptPos.Resource == null)
            {
                AssociateWithResource(_stackframe.ScriptPos);
            }
            ViewSource(_stackframe.ScriptPos);
        }

        private static void ev_OnBreakpointAdded(ScriptLocation _scriptlocation)
        {
            DebuggerComms.SetBreakpoint(_scriptlocation);
        }

        private static void ev_OnBreakpointRemoved(ScriptLocation _scriptlocation)
        {
            DebuggerComms.ClearBreakpoint(_scriptlocation);
        }
        
        /// <summary>
        /// Shows a confirmation when the connection times out, replacing any earlier such dialog.
        /// Choosing No disconnects. Whenever the dialog finishes closing, a live connection has its
        /// timeout reset, so the timeout starts again. This also happens after No, because
        /// Disconnect leaves DebuggerComms set.
        /// </summary>
        private static void DebuggerComms_OnConnectionTimeout()
        {
            if (m_messageDialog != null)
            {
                m_messageDialog.Close();
            }
            m_messageDialog = ConfirmDialog.ShowDialog("Debugger_ConnectTimeoutDialog", delegate(ConfirmDialog.eResult _result)
                                    {
                                        if (_result == ConfirmDialog.eResult.No)
                                        {
                                            Disconnect();
                                        }
                                    }, null, "Debugger_ConnectTimeoutTitle");
            if (m_messageDialog != null)
            {
                m_messageDialog.OnDestroyed.DoEveryTime(
                    delegate(GUIBase _g)
                    {
                        // Compares against the field, so a destroyed older dialog does not clear a
                        // newer one stored there.
                        if (_g == m_messageDialog)
                        {
                            m_messageDialog = null;
                        }
                    });

                m_messageDialog.OnCloseComplete.DoEveryTime(
                    delegate()
                    {
                        if (DebuggerComms != null)
                        {
                            DebuggerComms.ResetConnectionTimeout();
                        }
                    });
            }
        }

        // Pass on information wholesale to the editor
        private static void ConnectionStateChanged(Object _sender, ConnectionEventArgs _e)
        {
            // Repeated reports of the same state are ignored, so listeners see each change once.
            if (_e.ConnState != Connection)
            {
                Connection = _e.ConnState;

                if (OnConnectionChanged.HasListeners)
                {
                    OnConnectionChanged.Throw(_e.ConnState);
                }

                if (Connection == eConnectionState.ConnectionError)
                {
                    if (_e.VersionError == true)
                    {
                        if (OnVersionError.HasListeners)
                        {
                            OnVersionError.Throw();
                        }
                    }
                }

                // A successful connection dismisses any open timeout dialog.
                if (Connection == eConnectionState.Connected)
                {
                    if (m_messageDialog != null)
                    {
                        m_messageDialog.Close();
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles each snapshot from the connection. It stores the snapshot as m_targetState, then
        /// notifies listeners in a fixed order: tick, stats, textures, structure counts, break
        /// handling, the variable, render, watch and profiling lists, and last any code error. Most
        /// list events fire only when the list object changes (see the hash fields). Locals,
        /// globals, instance, all-instances and selected instance also fire whenever the snapshot
        /// flags data structure updates.
        /// </summary>
        private static void DebuggerComms_OnReceivedData(Object _sender, ReceivedDataEventArgs _args)
        {
            TargetState targetState = _args.TargetState;
            m_targetState = targetState;

            bool bDSUpdated = targetState.DataStructuresUpdated;

            if (OnTick.HasListeners)
            {
                OnTick.Throw();
            }

            TargetStats stats = targetState.GetStats();
            // Stats go out only while the target is running; the texture block below runs only
            // while it is stopped.
            if (targetState.Running && OnStatsUpdated.HasListeners)
            {
                OnStatsUpdated.Throw(stats);
            }
            
            // Update textures
            if (!targetState.Running
                && OnTexturesUpdated.HasListeners)
            {
                OnTexturesUpdated.Throw(targetState.TextureData);
            }

            // Update structure counts
            if (OnStructureCountsUpdated.HasListeners)
            {
                OnStructureCountsUpdated.Throw(targetState.StructureCounts);
            }

            // When the target stops open the source during the next loop
            if (!targetState.Running && targetState.ScriptPosition != null)
            {
                // Each stop is handled once per location. m_lastScriptLocation holds the last
                // location handled, and each control command clears it, so stepping onto the same
                // line again still triggers a report.
                if (m_lastScriptLocation == null || !m_lastScriptLocation.Equals(targetState.ScriptPosition))
                {
                    m_lastScriptLocation = targetState.ScriptPosition;
                    // ev_OnBreak sends StopTarget. Detaching it while OnBreak is raised tells the
                    // UI about the stop without sending a stop to a target that has already
                    // stopped, and it is re-added straight after.
                    OnBreak.Remove(ev_OnBreak);
                    if (OnBreak.HasListeners)
                    {
                        OnBreak.Throw();
                    }
                    OnBreak.DoEveryTime(ev_OnBreak);

                    if (targetState.ScriptPosition != null)
                    {
                        AssociateWithResource(targetState.ScriptPosition);
                        ViewSource(targetState.ScriptPosition);
                    }

                    if (OnGameHitBreakpoint.HasListeners)
                    {
                        OnGameHitBreakpoint.Throw();
                    }
                }
            }

            // Update callstack
            if (OnCallstackUpdated.HasListeners)
            {
                // Frames are tied to resources only when the list object changed, and before
                // listeners see the list.
                int hash = targetState.Callstack == null ? -1 : targetState.Callstack.GetHashCode();
                if (hash != m_callstackHash)
                {
                    if (targetState.Callstack != null)
                    {
                        foreach (StackFrame frame in targetState.Callstack)
                        {
                            AssociateWithResource(frame.ScriptPos);
                        }
                    }
                    OnCallstackUpdated.Throw(targetState.Callstack);
                    m_callstackHash = hash;
                }
            }

            // Update locals
            if (OnLocalsUpdated.HasListeners)
            {
                int hash = targetState.Locals == null ? -1 : targetState.Locals.GetHashCode();
                // bDSUpdated forces a resend even when the list object is the same one sent last
                // time.
                if (hash != m_localsHash || bDSUpdated)
                {
                    OnLocalsUpdated.Throw(targetState.Locals);
                    m_localsHash = hash;
                }
            }

            // Update globals
            if (OnGlobalsUpdated.HasListeners)
            {
                int hash = targetState.Globals == null ? -1 : targetState.Globals.GetHashCode();
                if (hash != m_globalsHash || bDSUpdated)
                {
                    OnGlobalsUpdated.Throw(targetState.Globals);
                    m_globalsHash = hash;
                }
            }

            // Update instances
            if (OnInstanceUpdated.HasListeners)
            {
                int hash = targetState.SelfInstance == null ? -1 : targetState.SelfInstance.GetHashCode();
                if (hash != m_instanceHash || bDSUpdated)
                {
                    OnInstanceUpdated.Throw(targetState.SelfInstance);
                    m_instanceHash = hash;
                }
            }

            // Update all instances
            if (OnAllInstancesUpdated.HasListeners)
            {
                int hash = targetState.AllInstances == null ? -1 : targetState.AllInstances.GetHashCode();
                if (hash != m_allInstancesHash || bDSUpdated)
                {
                    OnAllInstancesUpdated.Throw(targetState.AllInstances);
                    m_allInstancesHash = hash;
                }
            }

            // Update selected instance
            if (OnSelectedInstanceUpdated.HasListeners)
            {
                int hash = targetState.SelectedInstance == null ? -1 : targetState.SelectedInstance.GetHashCode();
                if (hash != m_selectedInstanceHash || bDSUpdated)
                {
                    OnSelectedInstanceUpdated.Throw(targetState.SelectedInstance, targetState.SelectedInstanceName, targetState.SelectedInstanceID);
                    m_selectedInstanceHash = hash;
                }
            }
            
            // Update JS instances
            if (targetState.jsInstancesUpdated)
            {
                if (OnJsInstancesUpdated.HasListeners)
                {
                    OnJsInstancesUpdated.Throw();
                }
            }
            
            // Update render states
            if (OnRenderStateUpdated.HasListeners)
            {
                int hash = targetState.RenderStates == null ? -1 : targetState.RenderStates.GetHashCode();
                // Render states ignore bDSUpdated and rely on the list hash alone.
                if (hash != m_renderstateHash)
                {
                    OnRenderStateUpdated.Throw(targetState.RenderStates);
                    m_renderstateHash = hash;
                }
            }
            
            // Update watches
            if (OnWatchesUpdated.HasListeners)
            {
                // Watches have no hash check; they are sent whenever either flag is set.
                if (targetState.WatchesUpdated || bDSUpdated)
                {
                    OnWatchesUpdated.Throw(targetState.Watches);
                }
            }
            
            // Profiling
            if (targetState.ProfileDataUpdated)
            {
                if (OnProfilingDataUpdated.HasListeners)
                {
                    OnProfilingDataUpdated.Throw(targetState.ProfileStats);
                }
                if (OnProfilingDataRebuilt.HasListeners)
                {
                    int hash = targetState.ProfileData == null ? -1 : targetState.ProfileData.GetHashCode();
                    if (hash != m_profilingHash)
                    {
                        OnProfilingDataRebuilt.Throw(targetState.ProfileData);
                        m_profilingHash = hash;
                    }
                }
            }

            // The flag set here changes how later continues behave (see ev_OnContinue). A snapshot
            // without an error never clears it.
            if (!string.IsNullOrEmpty(targetState.CodeErrorString))
            {
                m_bCodeError = true;

                if (OnCodeError.HasListeners)
                {
                    OnCodeError.Throw(targetState.CodeErrorString);
                }
            }
        }
        
        /// <summary>
        /// Fills _scriptPos.Resource and Subresource from the project, by the location's type: a
        /// script by name; an object plus the matching event; a timeline plus the event at
        /// MomentIndex; a room for room creation code; a room plus a named instance; or the first
        /// UI room plus a named instance. If no resource is found, extension functions are searched
        /// by name. Both fields are always overwritten, so an unresolved location ends with
        /// Resource null.
        /// </summary>
        private static void AssociateWithResource(ScriptLocation _scriptPos)
        {
            ResourceBase scriptResource = null;
            ResourceBase scriptSubResource = null;
            switch (_scriptPos.Type)
            {
                case eScriptType.Script:
                    scriptResource = ResourcesHelper.RetrieveResourceByName(_scriptPos.Name);
                    break;

                case eScriptType.Object:
                    GMObject objectResource = ResourcesHelper.RetrieveResourceByName(_scriptPos.Name) as GMObject;
                    if (objectResource != null)
                    {
                        // Associate collision events with the other object
                        GMObject collisionObject = null;
                        // Collision events pass the other object to FindEvent. For any other
                        // event, or when the collision name is empty, null is passed.
                        if (_scriptPos.EventId == (int)GMEvent.eventtype.Collision
                            && String.IsNullOrEmpty(_scriptPos.CollisionObjName) == false)
                        {
                            collisionObject = ResourcesHelper.RetrieveResourceByName(_scriptPos.CollisionObjName) as GMObject;
                        }
                        GMEvent eventResource = objectResource.FindEvent(_scriptPos.EventId, _scriptPos.SubEventId, collisionObject);
                        if (eventResource != null)
                        {
                            scriptResource = objectResource;
                            scriptSubResource = eventResource;
                        }
                    }
                    break;

                case eScriptType.TimelineAction:
                    GMTimeline timelineResource = ResourcesHelper.RetrieveResourceByName(_scriptPos.Name) as GMTimeline;
                    if (timelineResource != null)
                    {
                        ResourceList<GMMoment> momentList = timelineResource.momentList;
                        // An out-of-range moment index leaves the location unresolved instead of
                        // throwing.
                        if (momentList != null
                            && _scriptPos.MomentIndex >= 0 
                            && _scriptPos.MomentIndex < momentList.Count)
                        {
                            GMEvent eventResource = momentList[_scriptPos.MomentIndex].evnt;
                            if (eventResource != null)
                            {
                                scriptResource = timelineResource;
                                scriptSubResource = eventResource;
                            }
                        }
                    }
                    break;

                case eScriptType.RoomCreation:
                    GMRoom roomCreator = ResourcesHelper.RetrieveResourceByName(_scriptPos.Name) as GMRoom;
                    if (roomCreator != null)
                    {
                        scriptResource = roomCreator;
                    }
                    break;

                case eScriptType.InstanceCreation:
                    GMRoom roomResource = ResourcesHelper.RetrieveResourceByName(_scriptPos.Name) as GMRoom;
                    if (roomResource != null)
                    {
                        GMRInstance instResource = ProjectInfo.UserProject?.FindResourceByName(_scriptPos.InstanceName, null) as GMRInstance;
                        if (instResource != null)
                        {
                            scriptResource = roomResource;
                            scriptSubResource = instResource;
                        }
                    }
                    break;

                case eScriptType.UIInstanceCreation:
                    GMRInstance uiInstResource = ResourcesHelper.RetrieveResourceByName(_scriptPos.InstanceName) as GMRInstance;
                    if (uiInstResource != null)
                    {
                        // The sub-resource is set even when no UI room exists. In that case
                        // Resource is null and the extension search below still runs.
                        scriptResource = ProjectManager.Current.GetResourcesByType<GMRoomUI>()?.FirstOrDefault() as GMRoomUI;
                        scriptSubResource = uiInstResource;
                    }
                    break;
            }

            // Not found? Check extension functions
            if (scriptResource == null)
            {
                // Example: the name "gml_Script_my_func" is compared as "my_func"; names without
                // that prefix are compared unchanged.
                string extensionFuncName = _scriptPos.Name;
                if (string.IsNullOrEmpty(extensionFuncName) == false && extensionFuncName.StartsWith("gml_Script_"))
                {
                    // We don't store the extension function script name as its name includes the extension file name as a prefix, so just chop that off, 
                    // as it's not very friendly anyway
                    extensionFuncName = extensionFuncName.Substring("gml_Script_".Length);
                }
                foreach (GMExtension ext in ResourcesHelper.RetrieveResourceListByType<GMExtension>())
                {
                    foreach (GMExtensionFile file in ext.files)
                    {
                        foreach (GMExtensionFunction func in file.functions)
                        {
                            // Only functions with both a name and an external name qualify. The
                            // break leaves only the innermost loop, so scanning continues through
                            // the remaining files and extensions, and a later match replaces an
                            // earlier one.
                            if(String.IsNullOrEmpty(func.name) == false
                            && String.IsNullOrEmpty(func.externalName) == false
                            && func.name == extensionFuncName) // Older versions of YYC didn't include external names in the script location
                            {
                                scriptResource = ext;
                                scriptSubResource = func;
                                break;
                            }
                        }
                    }
                }
            }

            _scriptPos.Resource = scriptResource;
            _scriptPos.Subresource = scriptSubResource;
        }
        

        /// <summary>
        /// Raises OnViewSource only for a location tied to a resource. Pass true to resolve the
        /// location first when it may not be tied yet.
        /// </summary>
        public static void ViewSource(ScriptLocation _scriptPos, bool _bAssociateWithResource = false)
        {
            if (_bAssociateWithResource)
            {
                AssociateWithResource(_scriptPos);
            }
            if (_scriptPos.Resource != null && OnViewSource.HasListeners)
            {
                OnViewSource.Throw(_scriptPos);
            }
        }


        /// <summary>
        /// Opens the dialog for attaching to a program started elsewhere, or focuses it if it is
        /// already open. Fields are filled in from the last launch's file, host and port. Each
        /// failed check shows its warning after the next layout pass and closes the dialog. On
        /// success, any open session is stopped as a restart and a new debugging run starts for the
        /// given host, file and port.
        /// </summary>
        private static void AttachToProgram()
        {
            if (m_addDialog != null)
            {
                IDE.WindowManager.SetFocus(m_addDialog);
                return;
            }

            m_addDialog = LayoutManager.CreateLayout("Debugger_AttachLayout")[0] as GUI.Window;
            m_addDialog.OnDestroyed.DoEveryTime(delegate(GUIBase _g)
            {
                m_addDialog = null;
            });
            TextBox tb_portnumber = m_addDialog.FindGadget<TextBox>("tb_portnumber");
            tb_portnumber.Text = m_last_targetPort.ToString();
            FileInputGadget tb_norravio = m_addDialog.FindGadget<FileInputGadget>("tb_norraviofile");
            tb_norravio.SetFilterType("Debugger_AttachToProgram_NorraVioFile_Extension", "*.norravio");
            if (!String.IsNullOrEmpty(m_last_norraVioFile))
            {
                tb_norravio.Text = m_last_norraVioFile;
            }
            TextBox tb_hostname = m_addDialog.FindGadget<TextBox>("tb_hostname");
            if (!String.IsNullOrEmpty(m_last_targetIP))
            {
                tb_hostname.Text = m_last_targetIP;
            }
            Button connect = m_addDialog.FindGadget<Button>("connect_button");
            connect.OnButtonClick.DoEveryTime(delegate
            {
                if(String.IsNullOrEmpty(tb_norravio.Text))
                {
                    WindowManager.OnPostLayout.DoOnce(delegate
                    {
                        MessageDialog.ShowWarning("Debugger_AttachToProgram_Error_Title", "Debugger_AttachToProgram_Error_NorraVioFile");
                    });
                    m_addDialog.Close();
                    m_addDialog = null;
                    return;
                }
                if(String.IsNullOrEmpty(tb_hostname.Text))
                {
                    WindowManager.OnPostLayout.DoOnce(delegate
                    {
                        MessageDialog.ShowWarning("Debugger_AttachToProgram_Error_Title", "Debugger_AttachToProgram_Error_Host");
                    });
                    m_addDialog.Close();
                    m_addDialog = null;
                    return;
                }
                if(String.IsNullOrEmpty(tb_portnumber.Text))
                {
                    WindowManager.OnPostLayout.DoOnce(delegate
                    {
                        MessageDialog.ShowWarning("Debugger_AttachToProgram_Error_Title", "Debugger_AttachToProgram_Error_Port");
                    });
                    m_addDialog.Close();
                    m_addDialog = null;
                    return;
                }
                short targetPort = 0;
                // The port must fit a short. "6502" parses, while "40000" exceeds 32767 and gets
                // the same port warning as an empty field.
                if(!short.TryParse(tb_portnumber.Text, out targetPort))
                {
                    WindowManager.OnPostLayout.DoOnce(delegate
                    {
                        MessageDialog.ShowWarning("Debugger_AttachToProgram_Error_Title", "Debugger_AttachToProgram_Error_Port");
                    });
                    m_addDialog.Close();
                    m_addDialog = null;
                    return;
                }
                if (IsDebuggerOpen)
                {
                    // Stopping with restart true keeps the debugger window and makes
                    // SessionStarted skip reopening it.
                    StopSession(true);
                }
                // An empty output folder works here because the chosen file replaces the default
                // path. The host is stored as m_targetIP, so LaunchTick launches on its next pass.
                // The port goes into m_serverPort, which Tick connects to once the connection
                // exists.
                RunStartEx(_outputDir:"", _debugging:true, _targetIP:tb_hostname.Text, _norraVioFile:tb_norravio.Text, _serverPort:targetPort);
                m_addDialog.Close();
                m_addDialog = null;
            });
            Button cancel = m_addDialog.FindGadget<Button>("cancel_button");
            cancel.OnButtonClick.DoEveryTime(delegate { m_addDialog.Close(); m_addDialog = null; });
            IDE.WindowManager.AddWindow(m_addDialog, false, true, -1);
            IDE.WindowManager.SetFocus(m_addDialog);
        }
        
        
        /// <summary>
        /// Disconnects the live connection but keeps the session; StopSession is what tears the
        /// session down. Also destroys any timeout dialog.
        /// </summary>
        public static void Disconnect()
        {
            if (DebuggerComms != null)
            {
                DebuggerComms.Disconnect();
            }

            if (m_messageDialog != null)
            {
                m_messageDialog.Destroy();
                m_messageDialog = null;
            }
        }

        /// <summary>
        /// Does nothing outside a session.
        /// </summary>
        public static void Reconnect()
        {
            if (DebuggerComms != null)
            {
                DebuggerComms.Reconnect();
            }
        }
        
        /// <summary>
        /// Handler of the run_start command. For a debugging run it records the desktop and defers
        /// VMCompiler.InitSession until the next project save. The project file path is expanded
        /// now, so the save callback uses the path that was current at launch.
        /// </summary>
        private static void RunStart(string _outputDir, bool _debugging)
        {
            if (RunStartEx(_outputDir, _debugging))
            {
                LaunchingDesktopId = WindowManager.CurrentDesktopID;
                // Initialise the VM Compiler session once the project has saved to disk. By this point the Igors have started building asynchronously in the
                // background. If the compiler is here later then a sync will happen anyway when the debugger connects/checks if code is up to date
                String projectFile = MacroExpansion.Expand("${project_full_filename}");
                IDE.OnProjectSaved.DoOnce((bool _bOK, System.Exception _serialiseException) =>
                {
                    VMCompiler.InitSession(projectFile);
                });
            }
        }

        /// <summary>
        /// Arms a launch, or returns false and does nothing for a run that is not debugging. It
        /// resets connection state, initialises the VM compiler, works out the default norravio
        /// path, and subscribes the output parser and LaunchTick. With _targetIP null, as for a
        /// normal run, LaunchTick waits until ParseLaunchPhrase sets the address. The attach dialog
        /// passes an address, so launching can begin on the next loop pass.
        /// </summary>
        private static bool RunStartEx(string _outputDir, bool _debugging, String _targetIP = null, String _norraVioFile = null, int _serverPort = 0)
        {
            if (!_debugging)
            {
                return false;
            }

            OnRunStarted.Throw();

            // Set directly, without raising OnConnectionChanged.
            Connection = eConnectionState.Disconnected;
            
            m_targetIP = _targetIP;
            // File protocol stays off unless the launch line contains fp.
            m_bFileProtocol = false;

            VMCompiler.Initialise(MacroExpansion.Expand("${asset_compiler_path}"));

            string projectName = MacroExpansion.Expand("${project_name}");

            // The default is output folder plus project name plus ".norravio". An explicit file
            // replaces it, and a later launch phrase can replace it again.
            m_norraVioFile = FileAPIPath.Combine(_outputDir, projectName + ".norravio");
            if (!string.IsNullOrEmpty(_norraVioFile))
            {
                m_norraVioFile = _norraVioFile;
            }

            // The launch line is watched for first, then the server port line. m_serverPort is
            // reset to the port given (0 for a run, so an old port is never used; the attach
            // dialog's port, which Tick then connects to).
            m_bCheckLaunchPhrase = true;
            m_bCheckServerPort = true; // look for "[DbgServer] (port number)" to determine where to connect to
            m_serverPort = _serverPort;

            StudioConsole.OnWrite.DoEveryTime(ParseOutputChannel);

            // The check stops repeated starts from registering LaunchTick twice.
            if (sm_registration_LaunchTick == null)
            {
                sm_registration_LaunchTick = WindowManager.OnProcess.DoEveryTime(LaunchTick);
            }

            return true;
        }

        /// <summary>
        /// Polled on every process-loop pass until m_targetIP is non-null, then unregisters itself
        /// and launches once. The lock pairs with the one around ParseLaunchPhrase, so the address,
        /// file and protocol flag are read as one consistent set.
        /// </summary>
        private static void LaunchTick(TimeSpan _delta)
        {
            lock (m_lock)
            {
                if (m_targetIP != null)
                {
                    if (sm_registration_LaunchTick != null)
                    {
                        sm_registration_LaunchTick.Remove();
                        sm_registration_LaunchTick = null;
                    }

                    LaunchDebugger(m_targetIP, m_norraVioFile, m_bFileProtocol);
                }
            }
        }

        /// <summary>
        /// Creates and configures the connection for a session, or does nothing if one already
        /// exists. Before Init it hands over the profile settings, the cached watch names and any
        /// breakpoints the UI reports. For two platform names the port is fixed and the connection
        /// is made here; for other platforms Tick connects later, once a port is known. The port
        /// used becomes the attach dialog's default.
        /// </summary>
        private static void LaunchDebugger(string _targetIP, string _norraVioFile, bool _bFileProtocol)
        {
            if (DebuggerComms != null)
            {
                return;
            }

            IsProfiling = false;

            m_last_norraVioFile = _norraVioFile;
            m_last_targetIP = _targetIP;

            DebuggerComms = GMDebuggerFactory.CreateInstance();
            DebuggerComms.ProfileFilterType = m_profileFilter;
            DebuggerComms.ProfileViewType = m_profileView;

            // Check for watches stored in the project cache            
            if (m_projectCache != null && m_projectCache.Watches != null)
            {
                List<string> watchList = new List<string>();
                foreach (WatchCache watch in m_projectCache.Watches)
                {
                    watchList.Add(watch.VariableName);
                }
                DebuggerComms.SetInitialWatches(watchList);
            }

            // Check for breakpoints that are not yet synced
            List<ScriptLocation> breakpoints = null;
            if (OnRequestBreakpoints.HasListeners)
            {
                breakpoints = OnRequestBreakpoints.Throw() as List<ScriptLocation>;
            }

            if (breakpoints != null && breakpoints.Count > 0)
            {
                DebuggerComms.SetInitialBreakpoints(breakpoints);
            }

            // Under the file protocol the target string is passed as uid; otherwise uid is null.
            string uid = _bFileProtocol ? _targetIP : null;
            DebuggerComms.Init(_norraVioFile, uid, false);

            // Read from preferences on each launch and kept in m_targetPort, even where no direct
            // connect follows.
            m_targetPort =  SolbeTec.Core.Utils.Preferences.PreferencesManager.GetSetting<int>("machine.General Settings.Debugging.DebuggerPort");
            
            if (TargetManager.Platform == "xboxone" || TargetManager.Platform == "xboxseriesxs")
            {
                m_targetPort = XBONE_DEBUGGER_PORT;
                DebuggerComms.Connect(_targetIP, m_targetPort);
            }

            m_last_targetPort = m_targetPort;

            SessionStarted();

            if (OnSessionStart.HasListeners)
            {
                OnSessionStart.Throw();
            }
        }
        
        /// <summary>
        /// Reads the target address, norravio path and file-protocol flag from a launch line.
        /// ParseOutputChannel calls it under m_lock, so LaunchTick never sees a half-updated set.
        /// </summary>
        private static void ParseLaunchPhrase(string _text)
        {
            // The text is split on commas outside double quotes, and the quotes are then removed.
            // For example, target=host,norravio="a,b.norravio",fp gives "target=host",
            // "norravio=a,b.norravio" and "fp". Empty pieces between commas placed next to each
            // other are skipped.
            string inputStr = _text.Substring(kDebuggerLaunchPhrase.Length).Trim();
            List<string> inputInfo = new List<string>();

            // Split string on tokens, but ignore commas in quotes
            bool q = false;
            // lastComma marks where the current piece starts. q flips on each double quote, so
            // commas between a pair of quotes do not split.
            int lastComma = 0;
            for (int i = 0; i < inputStr.Length; ++i)
            {
                char c = inputStr[i];
                if (c == '"')
                {
                    q = !q;
                }
                if (c == ',' && q == false)
                {
                    if (i - lastComma > 0)
                    {
                        inputInfo.Add(inputStr.Substring(lastComma, i - lastComma).Replace("\"", ""));  // Remove double quotes
                    }
                    lastComma = i + 1;
                }
            }

            // Don't miss out on the last one
            if (lastComma < inputStr.Length)
            {
                inputInfo.Add(inputStr.Substring(lastComma, inputStr.Length - lastComma).Replace("\"", ""));  // Remove double quotes
            }

            // Find out how we should connect to the target
            string targetIPToken = "target=";
            string norravioToken = "norravio=";

            // Set to empty rather than null before scanning, so even a line without target=
            // releases LaunchTick, which waits only for a non-null address.
            m_targetIP = string.Empty;

            foreach (string info in inputInfo)
            {
                // Later pieces win: a second target= or norravio= overrides the first. The
                // norravio value replaces the path chosen in RunStartEx.
                if (info.StartsWith(targetIPToken))
                {
                    // Chop the decorator out and update
                    m_targetIP = info.Substring(targetIPToken.Length);
                }
                else if (info.StartsWith(norravioToken))
                {
                    // Chop the decorator out and update
                    m_norraVioFile = info.Substring(norravioToken.Length);
                }
                else if (info.Equals("fp"))
                {
                    // Only ever set to true here; RunStartEx resets it for each run.
                    m_bFileProtocol = true;
                }
            }
        }

        private static string m_norraVioFile = null;
        private static string m_targetIP = null;
        private static int m_targetPort;

        private static string m_last_norraVioFile = null;
        private static string m_last_targetIP = null;
        private static int m_last_targetPort;

        /// <summary>
        /// Port from the "[DbgServer]" line. It is 0 while unknown and -1 after a "Failed" line;
        /// otherwise it holds the port. Tick reads it with Interlocked.
        /// </summary>
        private static long m_serverPort = 0;
        /// <summary>
        /// Phase flags for the output parser: first the launch line is awaited, then the server
        /// port line.
        /// </summary>
        private static bool m_bCheckLaunchPhrase = false;
        private static bool m_bCheckServerPort = false;
        private static bool m_bFileProtocol = false;

        /// <summary>
        /// Last stop location already reported; see DebuggerComms_OnReceivedData.
        /// </summary>
        private static ScriptLocation m_lastScriptLocation = null;

        /// <summary>
        /// Set by a snapshot with code error text and cleared in SessionStarted. While it is set,
        /// continue leaves the snapshot intact.
        /// </summary>
        private static bool m_bCodeError = false;

        /// <summary>
        /// Prefixes matched at the start of debugger output lines.
        /// </summary>
        private const string kDebuggerLaunchPhrase = "[Debugger]";
        private const string kDebuggerServerPhrase = "[DbgServer]";
        private const string kServerFailedPhrase = "Failed";

        /// <summary>
        /// Depth limit for Find.
        /// </summary>
        private static int kMaxDepth = 10;
        /// <summary>
        /// Guards the launch fields shared by ParseLaunchPhrase and LaunchTick.
        /// </summary>
        private static object m_lock = new object();

        /// <summary>
        /// Reads console output during a launch, and only text on the debugger stream. While the
        /// launch line is awaited, nothing else is checked; once it has been parsed, later lines
        /// are scanned for the server port line. Under the file protocol no port is awaited, so the
        /// handler unsubscribes right after the launch line. It also unsubscribes after the port
        /// line.
        /// </summary>
        private static void ParseOutputChannel(eOutputType _type, eOutputStream _stream, Guid _key, object _text)
        {
            if ((_stream & eOutputStream.Debugger) == 0)
            {
                return;
            }

            string asText = (string)_text;

            if (m_bCheckLaunchPhrase)
            {
                if (asText.StartsWith(kDebuggerLaunchPhrase))
                {
                    m_bCheckLaunchPhrase = false;
                    lock (m_lock)
                    {
                        ParseLaunchPhrase(asText);
                    }

                    if (m_bFileProtocol)
                    {
                        StudioConsole.OnWrite.Remove(ParseOutputChannel);
                        m_bCheckServerPort = false;
                    }
                }
            }
            else if (asText.StartsWith(kDebuggerServerPhrase))
            {
                // Example: "[DbgServer] 6510" yields "6510" and stores 6510, while "[DbgServer]
                // Failed" stores -1, which Tick turns into a disconnect. Text that fails to parse
                // becomes 0, because TryParse writes 0 on failure, and Tick ignores 0.
                string port = asText.Substring(kDebuggerServerPhrase.Length).Trim();

                long newValue = -1;
                if (port.Equals(kServerFailedPhrase) == false)
                {
                    long.TryParse(port, out newValue);
                }

                Interlocked.Exchange(ref m_serverPort, newValue);

                Console.WriteLine("Debugger Server Port:{0}", m_serverPort);
                
                StudioConsole.OnWrite.Remove(ParseOutputChannel);
            }
        }


        /// <summary>
        /// Completes a launch: marks the debugger open, opens its window unless this is a restart,
        /// resets per-session flags, and subscribes the connection events, Tick and every control
        /// handler. SessionStopped removes the same set, so a change to one list needs a matching
        /// change in the other.
        /// </summary>
        private static void SessionStarted()
        {
            IsDebuggerOpen = true;

            // Launch debugger window unless we're restarting
            if (IsRestartingSession == false)
            {
                Command.execute("open_debugger");
            }
            else
            {
                IsRestartingSession = false;
            }

            // Resetting here means a code error from an earlier session does not carry over into
            // ev_OnContinue.
            m_bCodeError = false;

            m_lastScriptLocation = null;

            DebuggerComms.OnConnectionStateChange += ConnectionStateChanged;
            DebuggerComms.OnReceivedData += DebuggerComms_OnReceivedData;
            DebuggerComms.OnConnectionTimeout += DebuggerComms_OnConnectionTimeout;

            sm_registration_Tick = WindowManager.OnProcess.DoEveryTime(Tick);

            OnBreak.DoEveryTime(ev_OnBreak);
            OnContinue.DoEveryTime(ev_OnContinue);
            OnStepInto.DoEveryTime(ev_OnStepInto);
            OnStepOut.DoEveryTime(ev_OnStepOut);
            OnStepOver.DoEveryTime(ev_OnStepOver);
			OnRestartGame.DoEveryTime(ev_OnRestartGame);

            OnToggleProfiling.DoEveryTime(ev_OnToggleProfiling);

            OnStackFrameSelected.DoEveryTime(SelectStackFrame);
            OnBreakpointAdded.DoEveryTime(ev_OnBreakpointAdded);
            OnBreakpointRemoved.DoEveryTime(ev_OnBreakpointRemoved);
        }

        /// <summary>
        /// Undoes SessionStarted: closes or resets the window, removes the Tick registration and
        /// control handlers, detaches from the connection if one is still set, and destroys any
        /// timeout dialog.
        /// </summary>
        private static void SessionStopped(bool _restarting)
        {
            if (!_restarting)
            {
                IsDebuggerOpen = false;
                Command.execute("close_debugger");
            }
            else
            {
                Command.execute("reset_debugger");
            }

            if (sm_registration_Tick != null)
            {
                sm_registration_Tick.Remove();
            }

            OnBreak.Remove(ev_OnBreak);
            OnContinue.Remove(ev_OnContinue);
			OnStepInto.Remove(ev_OnStepInto);
			OnStepOut.Remove(ev_OnStepOut);
			OnStepOver.Remove(ev_OnStepOver);
			OnRestartGame.Remove(ev_OnRestartGame);

            OnToggleProfiling.Remove(ev_OnToggleProfiling);

            OnStackFrameSelected.Remove(SelectStackFrame);
            OnBreakpointAdded.Remove(ev_OnBreakpointAdded);
            OnBreakpointRemoved.Remove(ev_OnBreakpointRemoved);

            if (DebuggerComms != null)
            {
                DebuggerComms.OnConnectionStateChange -= ConnectionStateChanged;
                DebuggerComms.OnReceivedData -= DebuggerComms_OnReceivedData;
                DebuggerComms.OnConnectionTimeout -= DebuggerComms_OnConnectionTimeout;
            }

            if (m_messageDialog != null)
            {
                m_messageDialog.Destroy();
                m_messageDialog = null;
            }
        }

    #endregion
    }
}

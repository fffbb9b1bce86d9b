/*
 * Declares the contract the debugger front end uses to drive a game: set up, connect and tick;
 * control execution and stepping; manage breakpoints, watches and edited values; fetch buffers,
 * textures and surfaces; and run the profiler. Three events report received data, connection state
 * changes and timeouts.
 */
using System;
using System.Collections.Generic;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GMDebug.Networking;

namespace SolbeTec.GMDebug;

/// <summary>
/// Takes no arguments, so a handler learns only that the timeout happened.
/// </summary>
public delegate void ConnectionTimeoutEvent();

internal interface IGMDebugger
{
    bool TargetRunning { get; }

    void Init(string _norraVioFile, string _fileOutputDir = null, bool _bRemote = false);
    void Connect(string _targetIP, int _port);
    void Tick(TimeSpan _delta);
    void Reconnect();
    void Disconnect();
    void Quit();

    /// <summary>
    /// eRequestFlags values are bits that can be combined; eGlobals | eLocals is 8 + 16 = 24, and
    /// All is 0, which has no bits set.
    /// </summary>
    void AskForUpdate(eRequestFlags _flags);
    bool SingleStep(eStepType _stepType);
    void StopTarget();
    void StartTarget();
    void RestartTarget();

    void SetInitialBreakpoints(List<ScriptLocation> _breakpoints);
    bool SetBreakpoint(ScriptLocation _breakpoint);
    bool ClearBreakpoint(ScriptLocation _breakpoint);

    bool EditValue(VarModel _var, string _strValue, VarContext _context);
    bool GetBuffer(int _bufferId, out yyBuffer _outBuffer);

    void RequestTexture(uint _texId);
    void RequestSurface(uint _surfId);
    void SetStackPosition(int _stackPos);

    void SetWatch(WatchEntry _watch, string _name);
    bool AddWatch(VarModel _model, VarContext _context, bool _bAddWatch);
    void ClearWatches();
    List<WatchEntry> GetWatches();
    void SetInitialWatches(List<string> _watches);

    void EvaluateExpression(string _expression, out VarModel _varModel);

    bool ScriptHasCode(string _scriptKey);

    eProfileFilterType ProfileFilterType { get; set; }
    eProfileViewType ProfileViewType { get; set; }
    void ProfileStart();
    void ProfileStop();

    void ResetConnectionTimeout();
    
    event EventHandler<ReceivedDataEventArgs> OnReceivedData;
    event EventHandler<ConnectionEventArgs> OnConnectionStateChange;
    event ConnectionTimeoutEvent OnConnectionTimeout;
}

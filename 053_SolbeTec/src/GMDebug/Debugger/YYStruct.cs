using System.Runtime.InteropServices;

namespace SolbeTec.GMDebug.Debugger;

/// <summary>
/// Pack=1 makes the layout match the wire bytes, with no padding between fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack=1)]
internal struct SLogin_Response
{
    /// <summary>
    /// A response is accepted by these two signature words followed by a payload size.
    /// </summary>
    public const uint NETWORK_RESPONSE_SIG1 = 0xDEAFBEAD;
    public const uint NETWORK_RESPONSE_SIG2 = 0xF00DBEEB;

    public uint SIG1;
    public uint SIG2;
    public int Size;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
internal struct SNetworkLogin
{
    /// <summary>
    /// Login signatures differ from the response ones, so the two directions cannot be mistaken for
    /// each other.
    /// </summary>
    public const uint NETWORK_SIG1 = 0xcafebabe;
    public const uint NETWORK_SIG2 = 0xdeadb00b;

    public uint SIG1;
    public uint SIG2;
    public int Size;
    public int GameID;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
internal struct SNetwork_Packet
{
    /// <summary>
    /// Header for every command packet; Command is 32 bits wide because of the sizer value in
    /// eNetworkCommand.
    /// </summary>
    public const uint NETWORK_PACKET_SIG = 0xbe11c0de;

    public uint SIG;
    public int Size;
    public int PacketSize;

    internal eNetworkCommand Command;

    //! Generic parameters.
    public uint Arg1;
    public uint Arg2;
    public uint Arg3;
    public uint Arg4;
    public uint Arg5;
    public uint Arg6;
    public uint Arg7;
};

//!--------------------------------------------------------------------------------------
/// Debugger specific flags etc.
//!--------------------------------------------------------------------------------------

//! Network commands
internal enum eNetworkCommand : int
{
    eNone = 0,

    //! Check we are connected
    ePing,

    //! Basic debug control commands
    eGetGameData,

    eStopTarget, //! Game paused in debugger
    eStartTarget, //! Game resumed in debugger

    //! Step commands
    eSingleStep,
    eSingleStepLine,

    //! Data dump commands
    eGetInstanceData,
    eGetJSInstanceData,

    //! Sets a breakpoint on the target.
    eStartBreakpoint,

    //! Watch commands
    eGetWatches,

    //! Get an update packet
    eGetUpdate,

    //! Debug Commands
    eGetArrays,
    eGetStructures,

    eRestartTarget,
    eGetSelectedInstance,
    eGetBuffers,
    ePokeStructure,

    eGetTextures,

    eBatchCommand,

    eQuitDebugger,
    eGetNorraVio,

    eGetFlexPanelInstanceData,

    //! Ensure we have a count
    eCommandCount,

    /// <summary>
    /// Forces the enum to a full 32-bit int for the packet layout.
    /// </summary>
    eNetworkCommandSizer = 0x7fffffff
};

/// <summary>
/// Bit flags; zero requests everything.
/// </summary>
internal enum eRequestFlags
{
    All				= 0,
    eInstanceIds	= 1,
	eRenderStates	= 2,
	eSurfaceIds		= 4,
	eGlobals		= 8,
	eLocals			= 16,
	eSelfInstance	= 32,
    eCallStack      = 64
};

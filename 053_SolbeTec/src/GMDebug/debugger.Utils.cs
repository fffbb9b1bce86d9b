/*
 * Enums naming the kind of code a script belongs to and the three ways a debugger step moves.
 */
using System;
using SolbeTec.GMDebug.Debugger;

namespace SolbeTec.GMDebug
{
    public enum eScriptType
    {
        Unknown,
        Script,
        Object,
        TimeLine,
        RoomCreation,
        InstanceCreation,
        TimelineAction,
        UIInstanceCreation
    }

    internal enum eStepType
    {
        eStepIn,
        eStepOver,
        eStepOut
    }
}

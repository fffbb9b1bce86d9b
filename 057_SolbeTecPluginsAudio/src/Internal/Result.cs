/*
 * Turns native status codes into log entries. None and Done pass through silently; the other seven
 * named codes are logged at Error with the native message and a stack trace. The code is returned
 * unchanged so calls can be wrapped inline.
 */
using System;
using System.Runtime.InteropServices;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.Audio.Internal;

internal static class Result
{
    /// <summary>
    /// True for every code except None, including Done, which is what ends Tick's drain loop.
    /// </summary>
    internal static bool Failed(ErrorCode err) => Check(err) != 0;

    internal static ErrorCode Check(ErrorCode err)
    {
        if (err is ErrorCode.None or ErrorCode.Done) return err;
        string errorMsg = Marshal.PtrToStringAnsi(NativeMethods.GetErrorMsg()) ?? string.Empty;
        string traceAndMessage = $"[yyal][{err}] {errorMsg}\n{Environment.StackTrace}";
        switch (err)
        {
            case ErrorCode.Crit:
            case ErrorCode.Init:
            case ErrorCode.Ptr:
            case ErrorCode.Op:
            case ErrorCode.Idx:
            case ErrorCode.Inst:
            case ErrorCode.Val:
                Log.WriteLine(eLog.Error, traceAndMessage);
                break;
        }
        return err;
    }
}

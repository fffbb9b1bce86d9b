using System;
using System.Diagnostics;

namespace SolbeTec.Core.Utils
{
    /// <summary>Ends a process safely on every runtime (no file declares the class; written from its callers).</summary>
    public static class MonoProcessHelper
    {
        /// <summary>Ends the process and what it started; one that has already ended is left alone.</summary>
        public static void MonoSafeKill(Process _process)
        {
            try
            {
                if (_process != null && !_process.HasExited)
                    _process.Kill(true);
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
            {
                Log.WriteLine(eLog.Debug, "Process already ended: " + e.Message);
            }
        }
    }
}

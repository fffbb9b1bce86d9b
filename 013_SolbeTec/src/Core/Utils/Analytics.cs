using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The machine facts the IDE reports (no file declares the class, written from its callers). The maker's
    /// analytics service is not part of this program: nothing is sent.
    /// </summary>
    public static class Analytics
    {
        /// <summary>The processor's name (Linux: /proc/cpuinfo; else the OS's processor string), and its core count.</summary>
        public static string GetCPUInfo()
        {
            string name = null;
            if (File.Exists("/proc/cpuinfo"))
                name = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))?.Split(':', 2)[1].Trim();
            name ??= Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? RuntimeInformation.ProcessArchitecture.ToString();
            return $"{name} ({Environment.ProcessorCount} cores)";
        }
    }
}

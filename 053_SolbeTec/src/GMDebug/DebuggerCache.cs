using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SolbeTec.Core.Utils;

namespace SolbeTec.GMDebug
{
    /// <summary>
    /// What the debugger keeps for a project between sessions (its watches), in a JSON file in the
    /// project's cache folder; the path may hold macros.
    /// </summary>
    internal class DebuggerCache
    {
        public List<WatchCache> Watches { get; set; } = new List<WatchCache>();

        /// <summary>The saved cache, or an empty one when there is none or it cannot be read.</summary>
        public static DebuggerCache Load(string _path)
        {
            string path = MacroExpansion.Expand(_path);
            try
            {
                if (File.Exists(path))
                    return JsonConvert.DeserializeObject<DebuggerCache>(File.ReadAllText(path)) ?? new DebuggerCache();
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "DebuggerCache: cannot read {0}: {1}", path, e.Message);
            }
            return new DebuggerCache();
        }

        public void Save(string _path)
        {
            string path = MacroExpansion.Expand(_path);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "DebuggerCache: cannot write {0}: {1}", path, e.Message);
            }
        }
    }

    internal class WatchCache
    {
        public string VariableName { get; set; }

        public WatchCache(string _variableName)
        {
            VariableName = _variableName;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using SolbeTec.GMDebug.Loading;
using SolbeTec.GMDebug.Utils;

namespace SolbeTec.GMDebug.Debugger
{
    /// <summary>
    /// One row of the profiler: a script or engine task with its calls and time so far, and the
    /// rows it called (in the tree view) or that called it (bottom-up).
    /// </summary>
    public class ProfileNode
    {
        public string Name { get; internal set; }
        public string KeyName { get; internal set; }
        public uint CallCount { get; internal set; }
        public float TimeMilliseconds { get; internal set; }
        public List<ProfileNode> children { get; internal set; } = new List<ProfileNode>();

        /// <summary>The script a "gml_" row stands for, at its first line; null for engine rows.</summary>
        public ScriptLocation GetScriptLocation()
        {
            var script = GameLayout.ProjectDebugInfo?.Scripts.FirstOrDefault(_s => _s.Name == Name && _s.Type != eScriptType.Unknown);
            return script == null ? null : new ScriptLocation(script, 0);
        }
    }

    /// <summary>
    /// Adds up the profile samples the game sends with each ping while profiling is on. Sample
    /// form: u32 row count; when rows follow, u32 frames, f32 frame time and f32 step time (ms) of
    /// those frames, then per row s32 parent row (-1 at the top), name, u32 calls, f32 ms.
    /// </summary>
    internal class ProfileManager
    {
        private class Total
        {
            public string Name;
            public string Key;
            public string ParentKey;
            public uint Calls;
            public float Time;
        }

        private readonly Dictionary<string, Total> m_totals = new Dictionary<string, Total>();

        public ProfileStats Stats { get; private set; } = new ProfileStats();
        public List<ProfileNode> Data { get; private set; } = new List<ProfileNode>();
        public bool Recording { get; private set; }
        public uint MemoryKB { get; private set; }
        public eProfileFilterType Filter { get; set; } = eProfileFilterType.eGML;
        public eProfileViewType View { get; set; } = eProfileViewType.eTree;

        public void Start()
        {
            m_totals.Clear();
            Stats = new ProfileStats();
            Data = new List<ProfileNode>();
            Recording = true;
        }

        public void Stop()
        {
            Recording = false;
        }

        public void RecordMemoryStats(uint _memoryKB)
        {
            MemoryKB = _memoryKB;
        }

        public bool ReadProfileData(DataBuffer _buff)
        {
            uint rows = _buff.ReadU32();
            if (rows == 0)
                return false;

            uint frames = _buff.ReadU32();
            float frameTime = _buff.ReadSingle();
            float stepTime = _buff.ReadSingle();
            var keys = new string[rows];
            for (int i = 0; i < rows; ++i)
            {
                int parent = _buff.ReadS32();
                string name = _buff.ReadString();
                uint calls = _buff.ReadU32();
                float time = _buff.ReadSingle();
                string parentKey = parent >= 0 && parent < i ? keys[parent] : null;
                keys[i] = parentKey == null ? name : parentKey + "/" + name;
                if (!m_totals.TryGetValue(keys[i], out Total total))
                    m_totals[keys[i]] = total = new Total { Name = name, Key = keys[i], ParentKey = parentKey };
                total.Calls += calls;
                total.Time += time;
            }
            Stats = new ProfileStats
            {
                FrameCount = Stats.FrameCount + frames,
                FrameTimeTotal = Stats.FrameTimeTotal + frameTime,
                StepTimeTotal = Stats.StepTimeTotal + stepTime
            };
            Rebuild();
            return true;
        }

        /// <summary>
        /// Rebuilds the rows for the current filter (script rows, engine rows or both) and view.
        /// In the tree a row left out by the filter passes its children up to its parent;
        /// bottom-up lists each name once with all its calls, under it the rows that called it.
        /// </summary>
        public void Rebuild()
        {
            bool Shown(Total _t)
            {
                bool script = _t.Name.StartsWith("gml_");
                return Filter == eProfileFilterType.eCombined || (Filter == eProfileFilterType.eGML) == script;
            }

            var nodes = new Dictionary<string, ProfileNode>();
            var roots = new List<ProfileNode>();
            if (View == eProfileViewType.eTree)
            {
                foreach (Total t in m_totals.Values.Where(Shown))
                    nodes[t.Key] = new ProfileNode { Name = t.Name, KeyName = t.Key, CallCount = t.Calls, TimeMilliseconds = t.Time };
                foreach (Total t in m_totals.Values.Where(Shown))
                {
                    string parent = t.ParentKey;
                    while (parent != null && !nodes.ContainsKey(parent))
                        parent = m_totals[parent].ParentKey;
                    (parent == null ? roots : nodes[parent].children).Add(nodes[t.Key]);
                }
            }
            else
            {
                foreach (Total t in m_totals.Values.Where(Shown))
                {
                    if (!nodes.TryGetValue(t.Name, out ProfileNode node))
                    {
                        nodes[t.Name] = node = new ProfileNode { Name = t.Name, KeyName = t.Name };
                        roots.Add(node);
                    }
                    node.CallCount += t.Calls;
                    node.TimeMilliseconds += t.Time;
                    if (t.ParentKey != null)
                    {
                        Total caller = m_totals[t.ParentKey];
                        node.children.Add(new ProfileNode { Name = caller.Name, KeyName = t.Key, CallCount = t.Calls, TimeMilliseconds = t.Time });
                    }
                }
            }
            Data = roots;
        }
    }
}

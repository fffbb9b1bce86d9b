/*
 * Caches what the debugger last received about instances, structs, flex panels and arrays, and
 * queues requests for the ones that are not current. An entry counts as fresh only when its time
 * stamp equals GMDebugger.UpdateTick, that is, when it was added during the current tick. Getters
 * always return whatever is cached (possibly stale or null). When asked to fetch, they queue a
 * stale key at most once per tick. AddFetches moves the queued keys into a CommandBuilder request
 * and empties the queues; received data comes back through the Add methods, which stamp it with
 * the current tick.
 */
using System.Collections.Generic;
using SolbeTec.GMDebug.Debugger.Impl;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GMDebug.Loading;

namespace SolbeTec.GMDebug.Debugger
{
    /// <summary>
    /// The game's instances, structs and flex panels as last read, and the ids of all instances
    /// from the last update. Asking for the variables of one not read since the last update
    /// returns what is known (or null) and queues a fetch; the reply refreshes the views.
    /// </summary>
    internal class InstanceManager
    {
        /// <summary>
        /// One keyed store with its own request bookkeeping. Instances are keyed by uint; structs
        /// and flex panels by ulong.
        /// </summary>
        private class Cache<TKey>
        {
            private readonly Dictionary<TKey, yyInstance> m_items = new Dictionary<TKey, yyInstance>();
            /// <summary>
            /// The tick in which each key was last queued. This keeps repeated Get calls during one
            /// tick from queueing the same key twice, while the next tick allows the key to be
            /// queued again.
            /// </summary>
            private readonly Dictionary<TKey, int> m_requested = new Dictionary<TKey, int>();
            public readonly List<TKey> Pending = new List<TKey>();

            public void Add(TKey _key, yyInstance _instance)
            {
                // A null entry gets no stamp, so Get never treats it as fresh and may queue it
                // again.
                if (_instance != null)
                    _instance.TimeStamp = GMDebugger.UpdateTick;
                m_items[_key] = _instance;
            }

            public yyInstance Get(TKey _key, bool _bRequestFetch)
            {
                m_items.TryGetValue(_key, out yyInstance instance);
                // Example: an instance added at tick 5 and read at tick 5 is fresh, and nothing is
                // queued. Read at tick 6 it is stale: the key is queued and recorded under 6. A
                // second read at tick 6 queues nothing. Both reads return the old instance.
                bool fresh = instance != null && instance.TimeStamp == GMDebugger.UpdateTick;
                if (!fresh && _bRequestFetch
                    && (!m_requested.TryGetValue(_key, out int tick) || tick != GMDebugger.UpdateTick))
                {
                    m_requested[_key] = GMDebugger.UpdateTick;
                    Pending.Add(_key);
                }
                return instance;
            }

            public void Clear()
            {
                m_items.Clear();
                m_requested.Clear();
                Pending.Clear();
            }
        }

        private readonly Cache<uint> m_instances = new Cache<uint>();
        private readonly Cache<ulong> m_structs = new Cache<ulong>();
        private readonly Cache<ulong> m_flexPanels = new Cache<ulong>();
        /// <summary>
        /// BeginUpdate and Clear replace this list rather than emptying it, so a list obtained
        /// earlier from InstanceIDs keeps the ids of its own update.
        /// </summary>
        private List<KeyValuePair<uint, uint>> m_instanceIds = new List<KeyValuePair<uint, uint>>();

        /// <summary>Instance id and object index of every instance in the last update.</summary>
        public List<KeyValuePair<uint, uint>> InstanceIDs => m_instanceIds;

        public void AddInstance(uint _id, yyInstance _instance) => m_instances.Add(_id, _instance);
        /// <summary>
        /// The overload is chosen by the key's type: a uint key goes to the instance cache, a ulong
        /// key to the struct cache.
        /// </summary>
        public void AddInstance(ulong _key, yyInstance _instance) => m_structs.Add(_key, _instance);
        public void AddFlexPanelInstance(ulong _key, yyInstance _instance) => m_flexPanels.Add(_key, _instance);

        /// <summary>A new update lists the instances afresh.</summary>
        public void BeginUpdate()
        {
            m_instanceIds = new List<KeyValuePair<uint, uint>>();
        }

        public void AddInstanceID(uint _id, uint _objIndex)
        {
            m_instanceIds.Add(new KeyValuePair<uint, uint>(_id, _objIndex));
        }

        public yyInstance GetInstance(uint _id, bool _bRequestFetch) => m_instances.Get(_id, _bRequestFetch);

        public List<Variable> GetInstanceVars(uint _id, VarModel _model, bool _bRequestFetch)
        {
            return m_instances.Get(_id, _bRequestFetch)?.GetInstanceVars(_model);
        }

        public List<Variable> GetJsInstanceVars(ulong _id, VarModel _model, bool _bRequestFetch)
        {
            return m_structs.Get(_id, _bRequestFetch)?.GetInstanceVars(_model);
        }

        public List<Variable> GetOrFetchJsInstanceVars(ulong _id, VarModel _model)
        {
            return GetJsInstanceVars(_id, _model, true);
        }

        public List<Variable> GetFlexPanelVars(uint _id, VarModel _model, bool _bRequestFetch)
        {
            // The uint id widens to the ulong key of the flex-panel cache.
            return m_flexPanels.Get(_id, _bRequestFetch)?.GetInstanceVars(_model);
        }

        /// <summary>
        /// The object name of an instance: from the instance if it was read, else from the object
        /// index the last update listed for it.
        /// </summary>
        public string GetInstanceObjectName(uint _id)
        {
            // This lookup never queues a fetch.
            string name = m_instances.Get(_id, false)?.objectName;
            if (name == null)
            {
                // The first listed entry with this id is used; the search is linear over the
                // update's list.
                foreach (var entry in m_instanceIds)
                {
                    if (entry.Key == _id)
                    {
                        // Stays null when no game layout is loaded or the id is not in the last
                        // update's list.
                        name = GameLayout.Instance?.GetObjectNameFromId((int)entry.Value);
                        break;
                    }
                }
            }
            return name;
        }

        /// <summary>Adds the queued fetches to the request.</summary>
        public void AddFetches(CommandBuilder _builder)
        {
            if (m_instances.Pending.Count > 0)
                _builder.AddGetInstances(m_instances.Pending);
            if (m_structs.Pending.Count > 0)
                _builder.AddGetKeyed(eNetworkCommand.eGetJSInstanceData, m_structs.Pending);
            if (m_flexPanels.Pending.Count > 0)
                _builder.AddGetKeyed(eNetworkCommand.eGetFlexPanelInstanceData, m_flexPanels.Pending);
            // The queues are emptied even when nothing was sent. The request ticks are kept, so a
            // key queued this tick is not queued again until the tick changes.
            m_instances.Pending.Clear();
            m_structs.Pending.Clear();
            m_flexPanels.Pending.Clear();
        }

        public void Clear()
        {
            m_instances.Clear();
            m_structs.Clear();
            m_flexPanels.Clear();
            // Drops the cached data, the request marks, the queues and the id list, so everything
            // is fetched anew.
            m_instanceIds = new List<KeyValuePair<uint, uint>>();
        }
    }

    /// <summary>
    /// The game's arrays as last read, fetched on demand like instances.
    /// </summary>
    internal class ArrayManager
    {
        private readonly Dictionary<ulong, yyArray> m_arrays = new Dictionary<ulong, yyArray>();
        private readonly Dictionary<ulong, int> m_requested = new Dictionary<ulong, int>();
        private readonly List<ulong> m_pending = new List<ulong>();

        public void AddArray(ulong _id, List<RValue> _values)
        {
            // An array seen before keeps its yyArray object and only has its values replaced; an
            // array not seen before is created here.
            if (!m_arrays.TryGetValue(_id, out yyArray array))
                m_arrays[_id] = array = new yyArray(_id);
            array.SetValues(_values);
            array.TimeStamp = GMDebugger.UpdateTick;
        }

        public List<Variable> GetArrayVars(ulong _id, VarModel _model, bool _bRequestFetch)
        {
            m_arrays.TryGetValue(_id, out yyArray array);
            bool fresh = array != null && array.TimeStamp == GMDebugger.UpdateTick;
            // Same rule as the instance caches: only a stale array is queued, and only once per
            // tick.
            if (!fresh && _bRequestFetch
                && (!m_requested.TryGetValue(_id, out int tick) || tick != GMDebugger.UpdateTick))
            {
                m_requested[_id] = GMDebugger.UpdateTick;
                m_pending.Add(_id);
            }
            // Returns the cached list even when it is stale, or null when the array was never
            // received.
            return array?.GetVarList();
        }

        public void AddFetches(CommandBuilder _builder)
        {
            if (m_pending.Count > 0)
                _builder.AddGetKeyed(eNetworkCommand.eGetArrays, m_pending);
            m_pending.Clear();
        }

        public void Clear()
        {
            m_arrays.Clear();
            m_requested.Clear();
            m_pending.Clear();
        }
    }
}

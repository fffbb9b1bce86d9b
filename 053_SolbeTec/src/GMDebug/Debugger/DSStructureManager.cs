using System.Collections.Generic;
using SolbeTec.GMDebug.Debugger.Impl;
using SolbeTec.GMDebug.Debugger.Types;

namespace SolbeTec.GMDebug.Debugger
{
    /// <summary>
    /// The game's data structures (lists, maps, stacks, queues, priority queues, grids) by type
    /// and index, as last read, and how many of each kind exist. A structure is read a page at a
    /// time (a group of DSStructure.GROUP_SIZE entries, or one grid column), fetched on demand.
    /// </summary>
    internal class DSStructureManager
    {
        private readonly Dictionary<(eDSType, int), DSStructure> m_structures = new Dictionary<(eDSType, int), DSStructure>();
        private readonly Dictionary<(eDSType, int, int), int> m_requested = new Dictionary<(eDSType, int, int), int>();
        private readonly List<(eDSType type, int index, int start)> m_pending = new List<(eDSType, int, int)>();
        private readonly uint[] m_counts = new uint[(int)eDSType.eDS_NumTypes];

        public uint[] Counts => m_counts;

        public void SetCount(eDSType _type, uint _count)
        {
            m_counts[(int)_type] = _count;
        }

        /// <summary>
        /// The structure of this size at the index: the one already known when its size is
        /// unchanged (so pages read earlier stay), else a new one.
        /// </summary>
        private T Place<T>(eDSType _type, int _index, uint _size, System.Func<T> _make) where T : DSStructure
        {
            if (!m_structures.TryGetValue((_type, _index), out DSStructure structure)
                || !(structure is T) || structure.structSize != (int)_size)
            {
                structure = _make();
            }
            structure.TimeStamp = GMDebugger.UpdateTick;
            m_structures[(_type, _index)] = structure;
            return (T)structure;
        }

        public DSStructure AddStructure(eDSType _type, int _index, uint _size)
        {
            return Place(_type, _index, _size, () => new DSStructure(_index, _type, _size));
        }

        public DSMap AddMap(int _index, uint _size)
        {
            return Place(eDSType.eDS_Map, _index, _size, () => new DSMap(_index, _size));
        }

        public DSPriority AddPriority(int _index, uint _size)
        {
            return Place(eDSType.eDS_Priority, _index, _size, () => new DSPriority(_index, _size));
        }

        /// <summary>A grid _width columns wide and _height high; 0xFFFFFFFF for a grid that does not exist.</summary>
        public DSGrid AddGrid(int _index, uint _width, uint _height)
        {
            uint size = _width == 0xFFFFFFFF ? 0xFFFFFFFF : 0;
            DSGrid grid = Place(eDSType.eDS_Grid, _index, size, () => _width == 0xFFFFFFFF ? new DSGrid(_index) : new DSGrid(_width, _height, _index));
            if (_width != 0xFFFFFFFF && (grid.Width != (int)_width || grid.Height != (int)_height))
            {
                grid = new DSGrid(_width, _height, _index) { TimeStamp = GMDebugger.UpdateTick };
                m_structures[(eDSType.eDS_Grid, _index)] = grid;
            }
            return grid;
        }

        public bool GetStructureAtIndex(eDSType _type, int _index, out DSStructure _structure)
        {
            return m_structures.TryGetValue((_type, _index), out _structure);
        }

        /// <summary>
        /// Queues a read of the structure from entry (or grid column) _start; a negative start reads
        /// from the beginning.
        /// </summary>
        public void RequestFetchStructure(eDSType _type, int _index, int _start)
        {
            var key = (_type, _index, System.Math.Max(_start, 0));
            if (m_requested.TryGetValue(key, out int tick) && tick == GMDebugger.UpdateTick)
                return;
            m_requested[key] = GMDebugger.UpdateTick;
            m_pending.Add(key);
        }

        /// <summary>
        /// The entries under a structure's node (its groups or columns, or a group's or column's
        /// entries), fetching what was not read since the last update.
        /// </summary>
        public Variable[] GetStructVars(VarModel _model, eDSType _type, bool _bRequestFetch)
        {
            int index = _model.GetDSIndex();
            Variable var = _model.var;
            bool isPage = var.type == eVariableKind.DSGroupNode || (var.type == eVariableKind.GridNode && var.array2DRowIndex >= 0);
            int start = !isPage ? 0 : var.type == eVariableKind.GridNode ? var.array2DRowIndex : var.array2DRowIndex * DSStructure.GROUP_SIZE;

            Variable[] vars = null;
            bool needsUpdate = false;
            if (m_structures.TryGetValue((_type, index), out DSStructure structure) && !structure.IsNullStructure())
            {
                needsUpdate = structure.TimeStamp != GMDebugger.UpdateTick;
                vars = structure is DSGrid grid ? grid.GetGridVars(_model, ref needsUpdate) : structure.GetStructVars(_model, ref needsUpdate);
                if (vars == null)
                    needsUpdate = true;
            }
            else if (structure == null)
            {
                needsUpdate = true;
            }

            if (needsUpdate && _bRequestFetch)
                RequestFetchStructure(_type, index, start);
            return vars;
        }

        /// <summary>The "&lt;no data&gt;" row (no name) stands for no entry.</summary>
        public static bool IsEmptyStructure(VarModel _model)
        {
            return string.IsNullOrEmpty(_model.DisplayName);
        }

        public static bool IsInvalidStructure(VarModel _model)
        {
            return _model.VarType == eVariableKind.Invalid;
        }

        public void AddFetches(CommandBuilder _builder)
        {
            if (m_pending.Count > 0)
                _builder.AddGetStructures(m_pending);
            m_pending.Clear();
        }

        public void Clear()
        {
            m_structures.Clear();
            m_requested.Clear();
            m_pending.Clear();
            System.Array.Clear(m_counts);
        }
    }

    /// <summary>
    /// The game's buffers as last read, in pages of yyBuffer.CHUNK_SIZE bytes fetched on demand.
    /// </summary>
    internal class BufferManager
    {
        private readonly Dictionary<int, yyBuffer> m_buffers = new Dictionary<int, yyBuffer>();
        private readonly List<(uint id, int chunk)> m_pending = new List<(uint, int)>();

        public yyBuffer AddBuffer(int _bufferId)
        {
            if (!m_buffers.TryGetValue(_bufferId, out yyBuffer buffer) || buffer.IsNullBuffer())
                m_buffers[_bufferId] = buffer = new yyBuffer(_bufferId);
            buffer.TimeStamp = GMDebugger.UpdateTick;
            return buffer;
        }

        public void AddInvalidBuffer(int _bufferId)
        {
            m_buffers[_bufferId] = yyBuffer.MakeNullBuffer(_bufferId);
        }

        public void RequestFetchBuffer(uint _bufferId, int _chunk)
        {
            if (!m_pending.Contains((_bufferId, _chunk)))
                m_pending.Add((_bufferId, _chunk));
        }

        /// <summary>False (and the buffer's first page asked for) when the buffer was never read; a buffer the game
        /// reported absent is handed out as null.</summary>
        public bool GetBuffer(int _bufferId, out yyBuffer _buffer)
        {
            if (m_buffers.TryGetValue(_bufferId, out _buffer))
            {
                if (_buffer.IsNullBuffer())
                    _buffer = null;
                return true;
            }
            RequestFetchBuffer((uint)_bufferId, 0);
            return false;
        }

        public void AddFetches(CommandBuilder _builder)
        {
            if (m_pending.Count > 0)
                _builder.AddGetBuffers(m_pending);
            m_pending.Clear();
        }

        public void Clear()
        {
            m_buffers.Clear();
            m_pending.Clear();
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using SolbeTec.GMDebug.Debugger.Types;

namespace SolbeTec.GMDebug.Debugger.Impl
{
    /// <summary>
    /// Collects the commands of one request to the game and sends them as one eBatchCommand
    /// packet: an SNetwork_Packet header (Size is the header's size, PacketSize the header and
    /// payload, Arg1 the command count), then per command its eNetworkCommand, the byte length of
    /// its arguments and the arguments (little-endian; strings as u32 length and UTF-8 bytes;
    /// addresses and keys 64 bits). The game answers a batch with one eBatchCommand reply holding
    /// each command's result in the same order.
    /// </summary>
    internal class CommandBuilder
    {
        private MemoryStream m_payload = new MemoryStream();
        private int m_count;

        public int Count => m_count;

        /// <summary>True when the batch asks for a game update (eGetUpdate).</summary>
        public bool HasUpdate { get; private set; }

        private void Add(eNetworkCommand _command, byte[] _args)
        {
            var w = new BinaryWriter(m_payload, Encoding.UTF8, true);
            w.Write((uint)_command);
            w.Write((uint)_args.Length);
            w.Write(_args);
            ++m_count;
            if (_command == eNetworkCommand.eGetUpdate)
                HasUpdate = true;
        }

        private static byte[] Args(System.Action<BinaryWriter> _write)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream, Encoding.UTF8, true))
                _write(w);
            return stream.ToArray();
        }

        private static void WriteString(BinaryWriter _w, string _s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(_s ?? string.Empty);
            _w.Write((uint)bytes.Length);
            _w.Write(bytes);
        }

        public void AddCommand(eNetworkCommand _command)
        {
            Add(_command, System.Array.Empty<byte>());
        }

        public void AddPing(uint _pingId, bool _profiling, eProfileFilterType _filter)
        {
            Add(eNetworkCommand.ePing, Args(w => { w.Write(_pingId); w.Write(_profiling ? 1u : 0u); w.Write((uint)_filter); }));
        }

        public void AddGetUpdate(eRequestFlags _flags)
        {
            Add(eNetworkCommand.eGetUpdate, Args(w => w.Write((uint)_flags)));
        }

        public void AddSingleStep(eStepType _step)
        {
            Add(eNetworkCommand.eSingleStepLine, Args(w => w.Write((uint)_step)));
        }

        /// <summary>
        /// Sets (or clears) a breakpoint at a code address; a set one may carry the compiled
        /// condition under which it stops.
        /// </summary>
        public void AddBreakpoint(ulong _address, bool _set, byte[] _condition)
        {
            Add(eNetworkCommand.eStartBreakpoint, Args(w =>
            {
                w.Write(_address);
                w.Write(_set ? 1u : 0u);
                w.Write((uint)(_condition?.Length ?? 0));
                if (_condition != null)
                    w.Write(_condition);
            }));
        }

        public void AddGetInstances(ICollection<uint> _ids)
        {
            Add(eNetworkCommand.eGetInstanceData, Args(w => { w.Write((uint)_ids.Count); foreach (uint id in _ids) w.Write(id); }));
        }

        /// <summary>Structs (eGetJSInstanceData) and flex panels (eGetFlexPanelInstanceData) by key.</summary>
        public void AddGetKeyed(eNetworkCommand _command, ICollection<ulong> _keys)
        {
            Add(_command, Args(w => { w.Write((uint)_keys.Count); foreach (ulong key in _keys) w.Write(key); }));
        }

        public void AddGetStructures(ICollection<(eDSType type, int index, int start)> _structures)
        {
            Add(eNetworkCommand.eGetStructures, Args(w =>
            {
                w.Write((uint)_structures.Count);
                foreach (var s in _structures)
                {
                    w.Write((uint)s.type);
                    w.Write(s.index);
                    w.Write(s.start);
                    w.Write((uint)DSStructure.GROUP_SIZE);
                }
            }));
        }

        public void AddGetBuffers(ICollection<(uint id, int chunk)> _chunks)
        {
            Add(eNetworkCommand.eGetBuffers, Args(w =>
            {
                w.Write((uint)_chunks.Count);
                foreach (var c in _chunks)
                {
                    w.Write(c.id);
                    w.Write((uint)(c.chunk * yyBuffer.CHUNK_SIZE));
                    w.Write((uint)yyBuffer.CHUNK_SIZE);
                }
            }));
        }

        public void AddGetTexture(uint _id, int _viewType)
        {
            Add(eNetworkCommand.eGetTextures, Args(w => { w.Write(_id); w.Write((uint)_viewType); }));
        }

        /// <summary>
        /// Compiled watches and edits, run by the game in the frame at _stackPos; each result comes
        /// back under its id.
        /// </summary>
        public void AddGetWatches(int _stackPos, ICollection<Utils.SFetchData> _fetches)
        {
            Add(eNetworkCommand.eGetWatches, Args(w =>
            {
                w.Write(_stackPos);
                w.Write((uint)_fetches.Count);
                foreach (var f in _fetches)
                {
                    w.Write(f.id);
                    w.Write((uint)f.vm.Length);
                    w.Write(f.vm);
                }
            }));
        }

        public void AddPokeStructureCommand(eDSType _type, int _index, int _x, int _y, RValue _value)
        {
            Add(eNetworkCommand.ePokeStructure, Args(w =>
            {
                w.Write((uint)_type);
                w.Write(_index);
                w.Write(_x);
                w.Write(_y);
                w.Write(_value.kind);
                if (_value.kind == (uint)eVariableKind.String)
                    WriteString(w, _value.str);
                else
                    w.Write(_value.val);
            }));
        }

        /// <summary>
        /// The packet of the commands collected so far; the builder starts empty again.
        /// </summary>
        public byte[] TakePacket()
        {
            int headerSize = Marshal.SizeOf<SNetwork_Packet>();
            byte[] payload = m_payload.ToArray();
            var header = new SNetwork_Packet
            {
                SIG = SNetwork_Packet.NETWORK_PACKET_SIG,
                Size = headerSize,
                PacketSize = headerSize + payload.Length,
                Command = eNetworkCommand.eBatchCommand,
                Arg1 = (uint)m_count
            };
            byte[] packet = new byte[headerSize + payload.Length];
            MemoryMarshal.Write(packet, in header);
            payload.CopyTo(packet, headerSize);

            m_payload = new MemoryStream();
            m_count = 0;
            HasUpdate = false;
            return packet;
        }
    }
}

/*
 * Reads little-endian numbers, byte arrays and two kinds of UTF-8 string from a byte array, moving
 * a shared Position forward. Every fixed-size read asks Take for its start offset. Take checks
 * bounds before Position moves, so a short read throws EndOfStreamException and leaves Position
 * where it was.
 */
using System;
using System.Text;

namespace SolbeTec.GMDebug.Utils
{
    /// <summary>
    /// Reads the little-endian values of one packet (or one page of a game buffer) in wire order.
    /// Strings come in two forms: ReadString reads UTF-8 up to a zero byte, ReadStringUTF8 reads a
    /// u32 byte count followed by that many UTF-8 bytes. Pointers are 64 bits wide.
    /// </summary>
    public class DataBuffer : IDisposable
    {
        /// <summary>
        /// Never null after construction, because Set and Dispose put an empty array in place of
        /// null, so reads on empty data throw EndOfStreamException rather than a null reference
        /// error.
        /// </summary>
        private byte[] m_data;

        public int Position { get; set; }
        public int Length => m_data?.Length ?? 0;

        public DataBuffer()
        {
            m_data = Array.Empty<byte>();
        }

        public DataBuffer(byte[] _data)
        {
            Set(_data, 0);
        }

        public void Set(byte[] _data, int _position)
        {
            m_data = _data ?? Array.Empty<byte>();
            Position = _position;
        }

        /// <summary>
        /// Returns the start offset of the next _count bytes and advances past them. For example,
        /// with Position 6 and Length 8, Take(4) gives 6 + 4 = 10 &gt; 8 and throws.
        /// </summary>
        private int Take(int _count)
        {
            if (Position < 0 || Position + _count > m_data.Length)
                throw new System.IO.EndOfStreamException($"DataBuffer: read of {_count} bytes at {Position} past the end ({m_data.Length})");
            int at = Position;
            Position += _count;
            return at;
        }

        public byte ReadU8() => m_data[Take(1)];
        public sbyte ReadS8() => (sbyte)m_data[Take(1)];
        public bool ReadBool() => m_data[Take(1)] != 0;
        public ushort ReadU16() => BitConverter.ToUInt16(m_data, Take(2));
        public short ReadS16() => BitConverter.ToInt16(m_data, Take(2));
        public uint ReadU32() => BitConverter.ToUInt32(m_data, Take(4));
        public int ReadS32() => BitConverter.ToInt32(m_data, Take(4));
        public ulong ReadU64() => BitConverter.ToUInt64(m_data, Take(8));
        /// <summary>
        /// A pointer is the same 8-byte unsigned read as ReadU64.
        /// </summary>
        public ulong ReadPtr() => ReadU64();
        public float ReadSingle() => BitConverter.ToSingle(m_data, Take(4));
        public double ReadDouble() => BitConverter.ToDouble(m_data, Take(8));

        public byte[] ReadBytes(uint _count)
        {
            byte[] bytes = new byte[_count];
            Buffer.BlockCopy(m_data, Take((int)_count), bytes, 0, (int)_count);
            return bytes;
        }

        public string ReadString()
        {
            // Searches for the terminating zero from Position and moves past it. For example,
            // bytes 'h','i',0 at Position 0 give end 2, the string "hi" and Position 3. A zero
            // right at Position gives an empty string.
            int end = Array.IndexOf(m_data, (byte)0, Position);
            if (end < 0)
                throw new System.IO.EndOfStreamException("DataBuffer: unterminated string");
            string s = Encoding.UTF8.GetString(m_data, Position, end - Position);
            Position = end + 1;
            return s;
        }

        public string ReadStringUTF8()
        {
            // The count is read as a signed 4-byte value, and Take checks that many bytes. For
            // example, 03 00 00 00 'a' 'b' 'c' gives "abc" and moves Position on by 7.
            int length = ReadS32();
            return Encoding.UTF8.GetString(m_data, Take(length), length);
        }

        public void Dispose()
        {
            // After this, Length is 0, so any later read, ReadString included, throws
            // EndOfStreamException.
            m_data = Array.Empty<byte>();
            Position = 0;
        }
    }
}

/*
 * Caches a target buffer's bytes in 1024-byte chunks keyed by chunk number, alongside its size,
 * format, alignment and seek position. GetData returns whatever a chunk currently holds. When that
 * chunk isn't stamped with the current update tick and lies inside the buffer, GetData also asks
 * the debugger's buffer manager to fetch it. SetData later stores the arriving bytes stamped with
 * the current tick. A null buffer has no chunk dictionary and a size of -1.
 */
using System;
using System.Collections.Generic;

namespace SolbeTec.GMDebug.Debugger.Types
{
    public class yyBuffer
    {
        public const Int32 CHUNK_SIZE  = 1024;
        /// <summary>
        /// CHUNK_SHIFT is log2 of CHUNK_SIZE (2^10 = 1024).
        /// </summary>
        public const Int32 CHUNK_SHIFT = 10;

        public Int32 BufferId;
        public Int32 Size;
        public eFormat Format;
        public Int32 Alignment;
        public Int32 SeekPos;
        public Int32 TimeStamp = -1;

        public enum eFormat
        {
            eBuffer_Format_Fixed = 0,
            eBuffer_Format_Grow = 1,
            eBuffer_Format_Wrap = 2,
            eBuffer_Format_Fast = 3,
            eBuffer_Format_VBuffer = 4
        };

        private class BufferChunk
        {
            public byte[] Data;
            public Int32 TimeStamp = -1;

            public BufferChunk(byte[] _data, Int32 _timeStamp)
            {
                Data = _data;
                TimeStamp = _timeStamp;
            }
        }

        private Dictionary<Int32, BufferChunk> dataChunks;

        public yyBuffer(Int32 _bufferId)
        {
            BufferId = _bufferId;
            dataChunks = new Dictionary<Int32, BufferChunk>();
        }

        internal bool IsNullBuffer()
        {
            return dataChunks == null;
        }

        internal static yyBuffer MakeNullBuffer(Int32 _bufferId)
        {
            return new yyBuffer(_bufferId) { dataChunks = null, Size = -1 };
        }

        internal void Set(UInt32 _size, UInt32 _type, UInt32 _align, UInt32 _seekPos)
        {
            Size = (Int32)_size;
            Format = (eFormat)_type;
            Alignment = (Int32)_align;
            SeekPos = (Int32)_seekPos;
        }

        internal void SetData(byte[] _data, UInt32 _offset)
        {
            // Any offset from 2048 to 3071 maps to chunk 2, and the new bytes replace that whole
            // entry.
            Int32 index = (Int32)_offset / CHUNK_SIZE;

            // Recreating the dictionary makes IsNullBuffer return false again.
            if (dataChunks == null)
            {
                dataChunks = new Dictionary<int, BufferChunk>();
            }

            dataChunks[index] = new BufferChunk(_data, GMDebugger.UpdateTick);
        }

        public byte[] GetData(Int32 chunk)
        {
            BufferChunk val;
            if (!dataChunks.TryGetValue(chunk, out val))
            {
                // An unseen chunk gets an empty placeholder stamped -1, so the stamp check below
                // can request it while null is returned.
                val = new BufferChunk(null, -1);
                dataChunks[chunk] = val;
            }

            if (val.TimeStamp != GMDebugger.UpdateTick)
            {
                // Chunks starting at or past Size aren't requested: with a Size of 1500, chunk 1
                // (starting at 1024) is fetched but chunk 2 (starting at 2048) is not.
                if ((chunk * CHUNK_SIZE) >= Size)
                {
                    // actually don't request
                }
                else
                {
                    if (GMDebugger.Instance != null)
                    {
                        GMDebugger.Instance.BufferMan.RequestFetchBuffer((UInt32)BufferId, chunk);
                        // Stamping after the request stops repeat requests within the same tick;
                        // any older data is still returned in the meantime.
                        val.TimeStamp = GMDebugger.UpdateTick;
                    }
                }
            }

            return val.Data;
        }

        public string GetBufferType()
        {
            switch (Format)
            {
                case eFormat.eBuffer_Format_Fixed:
                    return("fixed");
                case eFormat.eBuffer_Format_Grow:
                    return("grow");
                case eFormat.eBuffer_Format_Wrap:
                    return("wrap");
                case eFormat.eBuffer_Format_Fast:
                    return("fast");
                case eFormat.eBuffer_Format_VBuffer:
                    return("vbuffer");
                default:
                    break;
                }

            return "?";
        }
    }
}

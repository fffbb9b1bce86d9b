/*
 * Reads one placed room instance from a binary stream, in either the numbered-version layout or
 * the GMK layout, and exposes its position, indices, creation code, scale, colour and rotation.
 * Both constructors read the same five leading fields in the same order. Fields a layout lacks get
 * neutral defaults: a scale of 1, colour 0xffffffff and no rotation.
 */
using System;
using System.IO;
using System.Linq;

namespace ProjectTool.Legacy
{
    public class GMInstance : GMResource
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        public int Id { get; private set; }
        public int Index { get; private set; }
        public string Code { get; set; }
        public double ScaleX { get; private set; }
        public double ScaleY { get; private set; }
        public uint Colour { get; private set; }
        public double Rotation { get; private set; }

        /// <summary>
        /// Reads a room instance from the stream.
        /// </summary>
        public GMInstance(Stream _stream, int _version)
        {
            X = StreamHelper.ReadInteger(_stream);
            Y = StreamHelper.ReadInteger(_stream);
            // Index is read before Id, so swapping these two reads would silently exchange the
            // values.
            Index = StreamHelper.ReadInteger(_stream);
            Id = StreamHelper.ReadInteger(_stream);
            Code = StreamHelper.ReadString(_stream);

            // Scale and colour exist only from format 810. Earlier records end after Code, so
            // reading them there would consume the next record.
            if (_version >= 810)
            {
                ScaleX = StreamHelper.ReadDouble(_stream);
                ScaleY = StreamHelper.ReadDouble(_stream);
                Colour = (uint) StreamHelper.ReadInteger(_stream);
            }
            else
            {
                ScaleX = 1.0;
                ScaleY = 1.0;
                Colour = 0xffffffff;
            }

            // Rotation has its own gate because a version-810 record has scale and colour but no
            // rotation.
            if (_version >= 811)
                Rotation = StreamHelper.ReadDouble(_stream);
            else
                Rotation = 0.0;
        }

        /// <summary>
        /// Reads a room instance from the stream.
        /// </summary>
        public GMInstance(Stream _stream, bool _gmk)
        {
            X = StreamHelper.ReadInteger(_stream);
            Y = StreamHelper.ReadInteger(_stream);
            Index = StreamHelper.ReadInteger(_stream);
            Id = StreamHelper.ReadInteger(_stream);
            Code = StreamHelper.ReadString(_stream);

            /* ignored again */
            StreamHelper.ReadBoolean(_stream);

            // The boolean read just above is consumed only to keep the stream aligned, and GMK
            // records carry no scale, colour or rotation.
            ScaleX = 1.0;
            ScaleY = 1.0;
            Colour = 0xffffffff;
            Rotation = 0.0;
        }
    }
}

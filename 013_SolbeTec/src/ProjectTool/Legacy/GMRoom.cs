/*
 * Holds one room's settings and contents, built either empty or by reading one of two binary
 * layouts: the numbered-version format or the GMK format. Each reading constructor takes the
 * layout version as its first integer. It then reads header fields and count-prefixed lists of
 * backgrounds, views, instances and tiles, with each element read by its own type from the same
 * stream. The room version is passed to GMInstance and GMTile, so element layouts follow the
 * room's version. Values the code does not keep are still read and dropped, so the stream ends at
 * the next record.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProjectTool.Legacy
{
    public class GMRoom : GMResource
    {
        public string Caption { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Speed { get; set; }
        public bool Persistent { get; set; }
        public int Colour { get; set; }
        public bool ShowColour { get; set; }
        public string Code { get; set; }
        public IList<GMBack> Backgrounds { get; set; }
        public bool EnableViews { get; set; }
        public bool ViewClearScreen { get; private set; }
        public bool ClearDisplayBuffer { get; private set; }
        public IList<GMView> Views { get; private set; }
        public IList<GMInstance> Instances { get; private set; }
        public IList<GMTile> Tiles { get; private set; }

        // Starting ID's for new instances and tiles
        public static int CurrentInstanceID = 100000;
        public static int CurrentTileID = 10000000;

        /// <summary>
        /// This is static like the two ID counters above, so one value is shared by every GMRoom
        /// rather than kept per room, and these constructors never change it.
        /// </summary>
        public static int CurrentLayerID = 0;

        /// <summary>
        /// Only the numbered-format constructor sets these, and only for version 820 or later;
        /// otherwise they stay false and zero.
        /// </summary>
        public bool PhysicsWorld { get; private set; }
        public int PhysicsWorldTop { get; private set; }
        public int PhysicsWorldLeft { get; private set; }
        public int PhysicsWorldRight { get; private set; }
        public int PhysicsWorldBottom { get; private set; }
        public float PhysicsWorldGravityX { get; private set; }
        public float PhysicsWorldGravityY { get; private set; }
        public float PhysicsWorldPixToMeters { get; private set; }

        public int HSnap { get; set; }
        public int VSnap { get; set; }
        public bool Isometric { get; set; }

        /// <summary>
        /// Creates a room whose four lists are non-null and empty so callers can add to them, while
        /// every other setting keeps its type default.
        /// </summary>
        public GMRoom()
        {
            Backgrounds = new List<GMBack>();
            Views = new List<GMView>();
            Instances = new List<GMInstance>();
            Tiles = new List<GMTile>();
        }

        public GMRoom(GMAssets _a, Stream _stream)
        {
            var version = StreamHelper.ReadInteger(_stream);

            Caption = StreamHelper.ReadString(_stream);
            Width = StreamHelper.ReadInteger(_stream);
            Height = StreamHelper.ReadInteger(_stream);
            Speed = StreamHelper.ReadInteger(_stream);
            Persistent = StreamHelper.ReadBoolean(_stream);
            Colour = StreamHelper.ReadInteger(_stream);

            // One integer packs three flags, and ViewClearScreen is inverted: it is true when bit
            // 0x2 is clear. For b = 5 (bits 0x1 and 0x4), all three flags are true; for b = 2, all
            // three are false.
            var b = StreamHelper.ReadInteger(_stream);
            ShowColour = ((b & 0x1) != 0);
            ViewClearScreen = ((b & 0x2) == 0);
            ClearDisplayBuffer = ((b & 0x4) != 0);

            Code = StreamHelper.ReadString(_stream);

            // Each list is preceded by its element count, and a count of zero or less leaves the
            // list empty without reading any elements.
            var count = StreamHelper.ReadInteger(_stream);
            Backgrounds = new List<GMBack>();
            for (var i = 0; i < count; i++)
            {
                var bg = new GMBack(_stream);
                Backgrounds.Add(bg);
            }

            /* enable views */
            EnableViews = StreamHelper.ReadBoolean(_stream);

            count = StreamHelper.ReadInteger(_stream);
            Views = new List<GMView>();
            for (var i = 0; i < count; i++)
            {
                var v = new GMView(_stream);
                Views.Add(v);
            }

            count = StreamHelper.ReadInteger(_stream);
            Instances = new List<GMInstance>();
            for (var i = 0; i < count; i++)
            {
                // The room version decides whether each instance record carries scale, colour and
                // rotation.
                var instance = new GMInstance(_stream, version);
                Instances.Add(instance);
            }

            count = StreamHelper.ReadInteger(_stream);
            Tiles = new List<GMTile>();
            for (var i = 0; i < count; i++)
            {
                var t = new GMTile(_stream, version);
                Tiles.Add(t);
            }

            /* Physics world */
            if (version >= 820)
            {
                // Before version 820 this block is absent, and the record ends after the tiles.
                PhysicsWorld = StreamHelper.ReadBoolean(_stream);
                PhysicsWorldTop = StreamHelper.ReadInteger(_stream);
                PhysicsWorldLeft = StreamHelper.ReadInteger(_stream);
                PhysicsWorldRight = StreamHelper.ReadInteger(_stream);
                PhysicsWorldBottom = StreamHelper.ReadInteger(_stream);
                PhysicsWorldGravityX = StreamHelper.ReadSingle(_stream);
                PhysicsWorldGravityY = StreamHelper.ReadSingle(_stream);
                PhysicsWorldPixToMeters = StreamHelper.ReadSingle(_stream);
            }
        }

        /// <summary>
        /// Reads room settings from a GMK stream.
        /// </summary>
        public GMRoom(GMAssets _a, Stream _stream, bool _gmk)
        {
            // The GMK layout has no view-clear or display-buffer flags, so ViewClearScreen and
            // ClearDisplayBuffer stay false here.
            var version = StreamHelper.ReadInteger(_stream);
            Caption = StreamHelper.ReadString(_stream);
            Width = StreamHelper.ReadInteger(_stream);
            Height = StreamHelper.ReadInteger(_stream);
            /* ignoring boundaries */
            StreamHelper.ReadInteger(_stream);
            StreamHelper.ReadInteger(_stream);
            /* HL engine ignores markup */
            if (version >= 520)
                StreamHelper.ReadBoolean(_stream);
            // Speed comes after two boundary integers and, from version 520, a boolean, all read
            // only to advance the stream.
            Speed = StreamHelper.ReadInteger(_stream);
            Persistent = StreamHelper.ReadBoolean(_stream);
            Colour = StreamHelper.ReadInteger(_stream);
            ShowColour = StreamHelper.ReadBoolean(_stream);
            Code = StreamHelper.ReadString(_stream);

            /* details about backgrounds */
            var count = StreamHelper.ReadInteger(_stream);
            Backgrounds = new List<GMBack>();
            for (var i = 0; i < count; i++)
            {
                var bk = new GMBack(_stream);
                Backgrounds.Add(bk);
            }

            /* enable views */
            EnableViews = StreamHelper.ReadBoolean(_stream);

            count = StreamHelper.ReadInteger(_stream);
            Views = new List<GMView>();
            for (var i = 0; i < count; i++)
            {
                var v = new GMView(_stream);
                Views.Add(v);
            }

            count = StreamHelper.ReadInteger(_stream);
            Instances = new List<GMInstance>();
            for (var i = 0; i < count; i++)
            {
                // Every instance uses the GMK layout, which has no scale, colour or rotation,
                // whatever the room version.
                var inst = new GMInstance(_stream, _gmk);
                Instances.Add(inst);
            }

            count = StreamHelper.ReadInteger(_stream);
            Tiles = new List<GMTile>();
            for (var i = 0; i < count; i++)
            {
                // From version 520, each tile is followed by one extra boolean that must be
                // consumed before the next tile.
                var t = new GMTile(_stream, version);
                /* name suffixing */
                if (version >= 520)
                    StreamHelper.ReadBoolean(_stream);
                Tiles.Add(t);
            }

            /* remember old settings */
            StreamHelper.ReadBoolean(_stream);
            StreamHelper.ReadInteger(_stream);
            StreamHelper.ReadInteger(_stream);
            StreamHelper.ReadBoolean(_stream);
            StreamHelper.ReadBoolean(_stream);
            StreamHelper.ReadBoolean(_stream);
            /* enable ctx has moved to 5.2 */
            if (version < 520)
                StreamHelper.ReadBoolean(_stream);
            StreamHelper.ReadBoolean(_stream);
            StreamHelper.ReadBoolean(_stream);
            StreamHelper.ReadBoolean(_stream);
            StreamHelper.ReadBoolean(_stream);
            StreamHelper.ReadBoolean(_stream);
            if (version < 520)
                StreamHelper.ReadBoolean(_stream);

            // The trailing block skips a number of values that depends on the version. For 541 or
            // later it reads 9 booleans and 5 integers. For 530 it reads 9 booleans and 11
            // integers, and for 500 it reads 11 booleans and 9 integers.
            if (version < 541)
                StreamHelper.ReadInteger(_stream);
            if (version < 541)
                StreamHelper.ReadInteger(_stream);
            if (version < 541)
                StreamHelper.ReadInteger(_stream);
            if (version < 541)
                StreamHelper.ReadInteger(_stream);
            if (version >= 520 && version < 541)
                StreamHelper.ReadInteger(_stream);
            if (version >= 520 && version < 541)
                StreamHelper.ReadInteger(_stream);

            // These three integers are read in every version and end the GMK room record.
            StreamHelper.ReadInteger(_stream);
            StreamHelper.ReadInteger(_stream);
            StreamHelper.ReadInteger(_stream);
        }
    }
}

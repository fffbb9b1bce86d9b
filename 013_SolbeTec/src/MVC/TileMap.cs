/*
 * Stores a grid of tiles in which each cell is one 32-bit value packing a tile number, a colour
 * slot and four flag bits. The getters, setters and the static helpers all decode and encode cells
 * through the same masks and shifts. Single-cell setters honour EditMask and raise OnChange.
 * Resizing, row and column insertion, restore and parent-inheritance updates instead rebuild or
 * overwrite the grid directly. Data contract serialisation flattens the grid into a row-major
 * array and rebuilds it after loading, and FixDeprecatedData converts data saved in the older bit
 * layout.
 */
using System;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace SolbeTec.MVC
{
    [DataContract]
    public class TileMap
    {
        /// <summary>
        /// Older layout: the flags sit in bits 0 to 3, the tile number runs 16 bits from bit 4 and
        /// the colour slot runs 9 bits from bit 18; FixDeprecatedData reads cells in this layout.
        /// </summary>
        public const int OLD_TileBit_Inherit    = 0;
        public const int OLD_TileBit_Flip       = 1;
        public const int OLD_TileBit_Mirror     = 2;
        public const int OLD_TileBit_Rotate90   = 3;
        public const int OLD_TileBit_TileIndex  = 4;
        public const int OLD_TileBit_ColourIndex= 18;

        /// <summary>
        /// The current layout puts the four flags in the top bits (28 to 31), colour slot in bits
        /// 19 to 27 and tile number in bits 0 to 18.
        /// </summary>
        public const int TileBit_Inherit    = 31;
        public const int TileBit_Flip       = 29;
        public const int TileBit_Mirror     = 28;
        public const int TileBit_Rotate90    = 30;
        public const int TileBit_TileIndex    = 0;
        public const int TileBit_ColourIndex= 19; 

        public const int OLD_TileBitRange_TileIndex     = 16;
        public const int OLD_TileBitRange_ColourIndex   = 9;
        public const int TileBitRange_TileIndex     = 19;
        public const int TileBitRange_ColourIndex   = 9;

        /// <summary>
        /// The largest values that fit each field: 524287 is 2^19-1 for the 19-bit tile number and
        /// 511 is 2^9-1 for the 9-bit colour slot; SetMaskValue clamps to them.
        /// </summary>
        public const uint TileMaxValue_TileIndex    = 524287;
        public const uint TileMaxValue_ColourIndex  = 511;

        /// <summary>
        /// Masks for the older layout, built the same way as the current ones below but from the
        /// OLD_ bit positions and ranges.
        /// </summary>
        public const uint OLD_TileBitMask_Inherit       = 1u<<OLD_TileBit_Inherit;
        public const uint OLD_TileBitMask_Flip          = 1u<<OLD_TileBit_Flip;
        public const uint OLD_TileBitMask_Mirror        = 1u<<OLD_TileBit_Mirror;
        public const uint OLD_TileBitMask_Rotate90      = 1u<<OLD_TileBit_Rotate90;
        public const uint OLD_TileBitMask_TileIndex     = ((uint)((1<<OLD_TileBitRange_TileIndex)-1))<<OLD_TileBit_TileIndex;
        public const uint OLD_TileBitMask_ColourIndex   = ((uint)((1<<OLD_TileBitRange_ColourIndex)-1))<<OLD_TileBit_ColourIndex;

        //
        // Assign specific bits to correct locations
        //
        public const uint TileBitMask_Inherit       = 1u << TileBit_Inherit;
        public const uint TileBitMask_Flip          = 1u << TileBit_Flip;
        public const uint TileBitMask_Mirror        = 1u << TileBit_Mirror;
        public const uint TileBitMask_Rotate90      = 1u << TileBit_Rotate90;
        /// <summary>
        /// (1&lt;&lt;19)-1 = 0x7FFFF, giving bits 0 to 18.
        /// </summary>
        public const uint TileBitMask_TileIndex     = ((uint)((1<<TileBitRange_TileIndex)-1))<<TileBit_TileIndex;
        /// <summary>
        /// 511&lt;&lt;19 = 0x0FF80000, bits 19 to 27.
        /// </summary>
        public const uint TileBitMask_ColourIndex   = ((uint)((1<<TileBitRange_ColourIndex)-1))<<TileBit_ColourIndex; 
        /// <summary>
        /// Covers every bit of a cell, all four flags and both numeric fields.
        /// </summary>
        public const uint TileBitMask_All           = 0xffffffff;

        /// <summary>The parts of a tile cell a brush may write (used by TileBrush).</summary>
        public enum Mask : uint
        {
            /// <summary>
            /// Each member equals the matching TileBitMask_ constant, so members can be OR-ed to
            /// select several fields and used directly as cell masks.
            /// </summary>
            Index = TileBitMask_TileIndex,
            Colour = TileBitMask_ColourIndex,
            Inherit = TileBitMask_Inherit,
            Flip = TileBitMask_Flip,
            Rotate = TileBitMask_Rotate90,
            Mirror = TileBitMask_Mirror,
        }

        /// <summary>
        /// Grid size saved with the data; Deserialise and FixDeprecatedData both walk
        /// SerialiseHeight rows of SerialiseWidth cells.
        /// </summary>
        [DataMember]
        private int SerialiseWidth;
        [DataMember]
        private int SerialiseHeight;
        /// <summary>
        /// Cells in the older bit layout, read only by FixDeprecatedData and set to null once
        /// converted.
        /// </summary>
        [DataMember]
        private uint[] SerialiseData;

        /// <summary>
        /// Row-major copy of m_tiles in the current layout, filled just before serialising and
        /// released after loading.
        /// </summary>
        [DataMember]
        private uint[] TileSerialiseData;
          
        /// <summary>
        /// Indexed [x, y]: dimension 0 is the width and dimension 1 the height.
        /// </summary>
        private uint[,] m_tiles;
        public uint[,] Tiles { get { return m_tiles; } }
        
        /// <summary>
        /// Reads are unchecked, but a write only happens when CanEdit allows the cell, and only a
        /// write that happens raises OnChange.
        /// </summary>
        [InspectableIgnore]
        public uint this[int _x, int _y] { get { return m_tiles[_x,_y]; } set { if (CanEdit(_x,_y)) { m_tiles[_x, _y] = value; if (OnChange.HasListeners) OnChange.Throw(this); } } }

        public int Width { get { return m_tiles.GetLength(0); } }
        public int Height { get { return m_tiles.GetLength(1); } }

        /// <summary>
        /// When null every cell can be edited; when set, CanEdit also rejects any coordinate
        /// outside its bounds.
        /// </summary>
        public bool[,] EditMask {get;set;}

        //
        // Builtin event support
        //

        public WeakEvent<TileMapChanged> OnChange= new WeakEvent<TileMapChanged>();
        /// <summary>
        /// OnRestore passes the caller's user data; the two size events are raised only by
        /// ResizeMap.
        /// </summary>
        public WeakEvent<TileMapRestored> OnRestore = new WeakEvent<TileMapRestored>();
        public WeakEvent<TileMapSizeIncreased> OnSizeIncrease = new WeakEvent<TileMapSizeIncreased>();
        public WeakEvent<TileMapSizeDecreased> OnSizeDecrease = new WeakEvent<TileMapSizeDecreased>();

        //
        // Constructor
        //
        public TileMap(int _width, int _height)
        {
            // A new map starts with every cell 0: tile 0, colour 0 and no flags.
            m_tiles=new uint[_width, _height];
        }

        public TileMap(TileMap _copy)
        {
            // Cloning a uint array copies the values, so the two maps can be edited independently;
            // EditMask is not copied and the events start with no listeners.
            m_tiles = (uint[,])_copy.m_tiles.Clone();
        }

        //
        // Restore Operation
        //
        internal void Restore(uint[,] _restoretiles, object _userData)
        {
            // Cloned so later edits to this map and to the caller's array do not affect each
            // other.
            m_tiles = (uint[,])_restoretiles.Clone();
            if (OnRestore.HasListeners)
                OnRestore.Throw(this, _userData);
        }

        //
        // AdjustToZero (Used by the Paste operation)
        //

        public void AdjustToZero(ipoint _newCoord, int _brushWidth, int _brushHeight)
        {
            // Need to recalculate resize if it would put start off 
            // tilemap by moving tilemap
            int initCol=0, initRow=0;
            // A side that needs no growth keeps its current size and a zero offset.
            int newWidth=Width, newHeight=Height;      // Same as tilemap
            bool anyResizing=false;     // Set if any resizing is needed

            // Might Need to Grow from the Left
            if (_newCoord.x<0)
            {
                // Example: Width 10, x = -3, brush 5 gives initCol 3 and newWidth max(13, 5) = 13,
                // so the old columns move right by 3 and the brush starts at column 0.
                initCol = -_newCoord.x;
                newWidth = Math.Max(Width + initCol, _brushWidth);
                anyResizing=true;
            }
            else // Only one may be executed at a time
            if (_newCoord.x+_brushWidth>=Width)
            {
                // Might Need to Grow to the Right
                newWidth = _newCoord.x + _brushWidth;
                anyResizing=true;
            }

            // Might Need to Grow from Above
            if (_newCoord.y<0)
            {
                // Same rule as for columns: the old rows move down by initRow so the brush's top
                // row lands at row 0.
                initRow = -_newCoord.y;
                newHeight = Math.Max(Height + initRow, _brushHeight);
                anyResizing=true;
            }
            else // Only one may be executed at a time
            if (_newCoord.y+_brushHeight>=Height)
            {
                // Might Need to Grow From Below
                newHeight= _newCoord.y+_brushHeight;
                anyResizing=true;
            }

            // If anything is needed, resize
            if (anyResizing)
                ResizeMap(initCol, initRow,             // Shift Existing Map
                    0,0,                                // Starting Point in Copy
                    newWidth, newHeight);               // New Size
        }

        //
        // ResizeMap
        //
        public void ResizeMap(int _initialColumns,          // Initial Offset Columns
                                int _initialRows,           // Initial Offset Rows
                                int _firstCopiedColumn,     // Column to Start Copy
                                int _firstCopiedRow,        // Row to Start Copy
                                int _newWidth,              // New TileMap Width
                                int _newHeight)             // New TileMap Height
        {
            // The old array is kept so CopyMap can read from it after m_tiles has been replaced.
            uint[,] origmap= m_tiles;       // Hang on to the original map

            // Create the new map
            m_tiles= new uint[_newWidth, _newHeight];

            // Copy From original map into new map, with clipping
            CopyMap(origmap, _initialColumns, _initialRows,
                                _firstCopiedColumn, _firstCopiedRow,
                                _newWidth, _newHeight);

            // Send Events only once all work is complete
            if (origmap.Length< m_tiles.Length)
            {
                if (OnSizeIncrease.HasListeners)
                    OnSizeIncrease.Throw(_initialColumns, _initialRows, _newWidth, _newHeight);
            }
            else if (origmap.Length> m_tiles.Length)
            {
                if (OnSizeDecrease.HasListeners)
                    OnSizeDecrease.Throw(origmap.GetLength(0), origmap.GetLength(1), _newWidth, _newHeight);
            }


        }

        //
        // AddColumns
        //
        public void AddColumns(int _numColumns, bool _start)
        {
            // No EditMask check and no events here. Example: width 4 with 3 columns added at the
            // start gives width 7, with the old columns now at 2 to 6 and new zero cells at 0 to
            // 2.
            uint[,] origmap= m_tiles;       // Hang on to the original map

            // Create the new map
            m_tiles= new uint[Width +_numColumns, Height];

            // Copy From original map into new map, with clipping
            CopyMap(origmap, _start?_numColumns:0,0,
                                0,0,
                                origmap.GetLength(0), origmap.GetLength(1));
        }
        //
        // AddRows
        //
        public void AddRows( int _numRows, bool _start)
        {
            uint[,] origmap= m_tiles;       // Hang on to the original map

            // Create the new map
            m_tiles= new uint[Width,  Height + _numRows];

            // Copy From original map into new map, with clipping
            CopyMap(origmap, 0, _start?_numRows:0, 
                                0,0,
                                origmap.GetLength(0), origmap.GetLength(1));
        }

        //
        // UpdateInheritance
        //
        public void UpdateInheritance(TileMap _parentMap)
        {
            bool changed=false;

            // The parent may be smaller than this map; cells beyond its edge are treated as the
            // empty value 0.
            int parw = _parentMap.Width;
            int parh = _parentMap.Height;
            for (int i=0; i<Width; i++)
                for(int j=0; j<Height; j++)
                {
                    if (IsTileInherited(i, j))
                    {
                        // Parent Tile Index
                        //  get parent data
                        //  clear flags
                        //    cache if changed
                        uint value = (i < parw && j < parh) ? _parentMap[i, j] : 0;
                        // Setting the inherit bit again keeps the cell marked as inherited, so the
                        // next call still refreshes it from the parent.
                        value |= TileBitMask_Inherit;
                        changed |= (value != m_tiles[i,j]);
                        // Written directly, so neither EditMask nor OnChange is involved.
                        m_tiles[i, j] = value;
                    }
                }

        }

        //
        // Control setting functions
        //
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetTileIndex(int _x, int _y, uint _value)
        {
            // Because of the clamp, values above 524287 are stored as 524287, not wrapped.
            SetMaskValue(_x, _y, TileBitMask_TileIndex, TileBit_TileIndex, TileMaxValue_TileIndex, _value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetColourIndex(int _x, int _y, uint _value)
        {
            // Values above 511 are stored as 511.
            SetMaskValue(_x, _y, TileBitMask_ColourIndex, TileBit_ColourIndex, TileMaxValue_ColourIndex, _value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void InheritTile(int _x, int _y, bool _set)
        {
            // Each flag setter changes one bit and leaves the other flags and fields as they are.
            SetBits(_x, _y, TileBitMask_Inherit, _set);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FlipTile(int _x, int _y, bool _set)
        {
            SetBits(_x, _y, TileBitMask_Flip, _set);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RotateTile(int _x, int _y, bool _set)
        {
            SetBits(_x, _y, TileBitMask_Rotate90, _set);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void MirrorTile(int _x, int _y, bool _set)
        {
            SetBits(_x, _y, TileBitMask_Mirror, _set);
        }


        //
        // Control Retrieving Functions
        //

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public uint GetTileIndex(int _x, int _y) {
            // Example: a cell of 0x0FF80005 gives tile number 0x0FF80005 & 0x7FFFF = 5.
            return GetMaskValue(m_tiles[_x, _y], TileBitMask_TileIndex, TileBit_TileIndex);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public uint GetColourIndex(int _x, int _y) {
            // Example: the same 0x0FF80005 gives colour (0x0FF80000 >> 19) = 511.
            return GetMaskValue(m_tiles[_x, _y], TileBitMask_ColourIndex, TileBit_ColourIndex);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsTileInherited(int _x, int _y) {
            return CheckBits(m_tiles[_x, _y], TileBitMask_Inherit);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsTileFlipped(int _x, int _y) {
            return CheckBits(m_tiles[_x, _y], TileBitMask_Flip);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsTileRotated(int _x, int _y) {
            return CheckBits(m_tiles[_x, _y], TileBitMask_Rotate90);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsTileMirrored(int _x, int _y) {
            return CheckBits(m_tiles[_x, _y], TileBitMask_Mirror);
        }

        
        //
        // Static Control Retrieving Functions
        //
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint GetTileIndex(uint _value) { 
            // Static forms decode a raw cell value, for example one taken from Tiles or a copy of
            // it, without needing a map.
            return GetMaskValue(_value, TileBitMask_TileIndex, TileBit_TileIndex);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint GetColourIndex(uint _value) { 
            return GetMaskValue(_value, TileBitMask_ColourIndex, TileBit_ColourIndex);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsTileInherited(uint _value)
        {
            return CheckBits(_value, TileBitMask_Inherit);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsTileFlipped(uint _value)
        {
            return CheckBits(_value, TileBitMask_Flip);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsTileRotated(uint _value)
        {
            return CheckBits(_value, TileBitMask_Rotate90);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsTileMirrored(uint _value)
        {
            return CheckBits(_value, TileBitMask_Mirror);
        }
        
        // End of Public Setters and Getters

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CheckBits(uint _value, uint _bits)
        {
            // Single bit or combined checking
            return ( (_value & _bits) == _bits );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint GetMaskValue(uint _value, uint _bits, int _shift)
        {
            // Masks first and then shifts down, so the result is the field alone, starting from
            // bit 0.
            return( (_value & _bits) >> _shift );
        }
        

        // Set bits like Inherit,Flip, etc. 
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetBits(int _x, int _y, uint _bits, bool _set)
        {
            // A cell CanEdit rejects is left unchanged and no event is raised.
            if (CanEdit(_x,_y))
            {
                if (_set)
                    m_tiles[_x,_y]|= _bits;
                else
                    m_tiles[_x,_y]&= ~(_bits);

                // Notify user
                if (OnChange.HasListeners)
                    OnChange.Throw(this);           
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetMaskValue(int _x, int _y, uint _bits, int _shift, uint _max, uint _value)
        {
            if (CanEdit(_x,_y))
            {
                // Example: colour 600 is clamped to 511, shifted to 0x0FF80000, then merged after
                // the old colour bits are cleared, so the tile number and flags are kept.
                _value = Math.Min(_max, _value);            // Don't overflow
                _value <<= _shift;


                m_tiles[_x, _y] = (m_tiles[_x, _y] & ~_bits) | _value;   // Clear then set

                // Notify user
                if (OnChange.HasListeners)
                    OnChange.Throw(this);           
            }
        }

        // Copy a map into this one at the given point                                
        protected void CopyMap(uint[,] _copy, int _destX, int _destY, 
                                            int _sourceX, int _sourceY, 
                                            int _numColumns, int _numRows)
        {
            // Source bounds are read once; the checks below skip cells past the source's width or
            // height.
            int sw=_copy.GetLength(0);
            int sh=_copy.GetLength(1);
            // Loops over source coordinates, and each destination cell is the source offset plus
            // (_destX, _destY).
            for (int ix=_sourceX; ix<_sourceX+_numColumns; ix++)
                for (int iy=_sourceY; iy<_sourceY+_numRows; iy++)
                {
                    // Skip cells outside the bounds of the source map
                    if(ix<sw && iy<sh)
                        m_tiles[_destX+(ix-_sourceX), _destY+(iy-_sourceY)]=_copy[ix,iy];
                }
    
        }

        // Utilities
        public bool CanEdit(int _x, int _y)
        {
            // With a mask present, negative or too-large coordinates return false, so the range
            // checks guard the array lookup.
            return (EditMask == null) || (_x>=0 &&
                    _x < EditMask.GetLength(0) &&
                    _y >= 0 &&
                    _y < EditMask.GetLength(1) &&
                    EditMask[_x, _y]);
        }
              
        //
        // Serialisation Code
        //
        [OnSerializing]
        private void Serialise(StreamingContext context) {
            
            // Runs just before the data contract serialiser writes the members, so the saved size
            // and data match the grid at that moment.
            SerialiseWidth = this.Width;
            SerialiseHeight = this.Height;
            
            // Row-major: cell (x, y) goes to index y*Width + x, so on a 3-wide map cell (1, 2)
            // lands at 7.
            TileSerialiseData = new uint[SerialiseWidth * SerialiseHeight];
            int nIndex = 0;
            for(int y = 0; y < SerialiseHeight; ++y) {
                
                for(int x = 0; x < SerialiseWidth; ++x) {
                    TileSerialiseData[nIndex++] = m_tiles[x, y];    
                }                
            }
        }
        
        [OnDeserialized]
        private void Deserialise(StreamingContext context) {
            
            // The grid is sized from the saved size even when there is no current-layout data,
            // leaving all cells 0 for FixDeprecatedData to fill.
            m_tiles = new uint[SerialiseWidth, SerialiseHeight];
            
            if(TileSerialiseData != null) {

                int nIndex = 0;
                // Reads in the same row-major order Serialise wrote.
                for(int y = 0; y < SerialiseHeight; ++y) {
                    
                    for(int x = 0; x < SerialiseWidth; ++x) {
                        
                        m_tiles[x, y] = TileSerialiseData[nIndex++];
                    }
                }
            }
            
            // Released so the flattened copy is not kept alongside m_tiles.
            TileSerialiseData = null;
        }

        /// <summary>
        /// Call after deserialising: it relies on SerialiseWidth, SerialiseHeight and the m_tiles
        /// that Deserialise sized. Returns true only when old-layout data was found and converted.
        /// </summary>
        public bool FixDeprecatedData()
        {
            if (SerialiseData != null)
            {
                int nIndex = 0;
                for (int y = 0; y < SerialiseHeight; ++y)
                {
                    for (int x = 0; x < SerialiseWidth; ++x)
                    {
                        // Reads in the same row-major order as Deserialise.
                        uint value = SerialiseData[nIndex++];
                        uint index = 0;
                        // Old bit 0 is shifted straight up to bit 31.
                        index |= (value & (1u << OLD_TileBit_Inherit))   << TileBit_Inherit   & TileBitMask_Inherit;
                        // Each remaining flag is first shifted down to bit 0 by its old position
                        // (1, 2, 3), then up to its new position (29, 28, 30).
                        index |= (value & (1u << OLD_TileBit_Flip))      >> 1 << TileBit_Flip & TileBitMask_Flip;
                        index |= (value & (1u << OLD_TileBit_Mirror))    >> 2 << TileBit_Mirror & TileBitMask_Mirror;
                        index |= (value & (1u << OLD_TileBit_Rotate90))  >> 3 << TileBit_Rotate90 & TileBitMask_Rotate90;
                        // The old tile number in bits 4 to 19 is shifted down to start at bit 0.
                        index |= ((value & OLD_TileBitMask_TileIndex)    >> 4) & TileMaxValue_TileIndex;
                        // The old colour slot starts at bit 18 and moves up to its current bit.
                        index |= ((value & OLD_TileBitMask_ColourIndex)  >> 18) << TileBit_ColourIndex & TileBitMask_ColourIndex;

                        m_tiles[x, y] = index;
                    }
                }

                // Cleared so a second call returns false and does not overwrite the grid again.
                SerialiseData = null;
                return true;
            }
            return false;
        }
    }
}

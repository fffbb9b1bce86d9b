using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GMSCLibrary23;
using GMSCJsonLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesJUN23.Compression.RLE;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// A 2-dimensional Tile Map class used for storing and updating Tile and Autotile Tile Planes in Room and Tileset Resources.
    /// Internally uses a two-dimensional array of unsigned integers, with the following bitflag format:
    /// Bit0-Bit18: Decomposes to: 19-bits for the TILE_index of the tile in the tileset to show (max value 524287)
    /// Bit19-Bit27: Decomposes to: 9-bits for the Colour_index of the tile in the tileset to show (max value 511)
    /// Bit28:      True if this tile is mirrored, False if this tile is not mirrored or not filled
    /// Bit29:      True if this tile is flipped, False if this tile is not flipped or not filled
    /// Bit30:      True if this tile is rotated, False if this tile is not rotated or not filled
    /// Bit31:      True if this tile is inherited, False if the values for index/mirror/flip/rotate/colour should be used
    /// Real TILE_index can be acquired by the bit table above,
    /// or by calculating: (Bit & 524287)
    /// </summary>
    [DataContract]
    [GMSCNotifyCreated]
    public class TileMap : IChangeable
    {
        // These are bit shifts (used with "value << bit")
        public const int TileBit_Inherit     = 31; // bit 31
        /// <summary>
        /// Flag bits 28 to 31 sit above the colour field, which ends at bit 27, so setting a flag
        /// never disturbs the tile or colour index.
        /// </summary>
        public const int TileBit_Flip        = 29; // bit 29
        public const int TileBit_Mirror      = 28; // bit 28
        public const int TileBit_Rotate90    = 30; // bit 30
        public const int TileBit_TileIndex   = 00; // bit 00
        /// <summary>
        /// The colour field starts at bit 19, right after the 19-bit tile field that fills bits 0
        /// to 18, so the two fields never overlap.
        /// </summary>
        public const int TileBit_ColourIndex = 19; // bit 19

        // These are bit ranges ("value[end-1:start]")
        public const int TileBitRange_TileIndex   = 19;
        /// <summary>
        /// Nine bits hold colour values 0 to 511, so with the shift of 19 the field covers bits 19
        /// to 27.
        /// </summary>
        public const int TileBitRange_ColourIndex = 09;

        // These are the max values for each bitmask range
        public const uint TileMaxValue_TileIndex     = 0x7ffff;
        public const uint TileMaxValue_ColourIndex   = 0x1ff;

        // These are the actual masks, calculated based on the
        // bit ranges + shifts
        public const uint TileBitMask_Inherit     = 1u << TileBit_Inherit;
        public const uint TileBitMask_Flip        = 1u << TileBit_Flip;
        public const uint TileBitMask_Mirror      = 1u << TileBit_Mirror;
        public const uint TileBitMask_Rotate90    = 1u << TileBit_Rotate90;
        /// <summary>
        /// The tile field starts at bit 0, so its mask is the same as its maximum value.
        /// </summary>
        public const uint TileBitMask_TileIndex   = TileMaxValue_TileIndex;
        /// <summary>
        /// Example: 0x1ff &lt;&lt; 19 gives 0x0FF80000, which covers bits 19 to 27.
        /// </summary>
        public const uint TileBitMask_ColourIndex = TileMaxValue_ColourIndex << TileBit_ColourIndex;
        public const uint TileBitMask_All = 0xFFFFFFFF;


        // Variables with the DataMember attribute will be auto stored and loaded by the resource loader

        /// <summary>
        /// Whether the tile data is compressed or not
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public int TileDataFormat;

        /// <summary>
        /// Width of the tile map for serialisation purposes
        /// </summary>
        [DataMember] public int SerialiseWidth;

        /// <summary>
        /// Height of the the tile map for serialisation purposes
        /// </summary>
        [DataMember] public int SerialiseHeight;

        /// <summary>
        /// Dataset containing the tile data, if the tile map is not compressed.
        /// Stored row by row.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public uint[] TileSerialiseData;

        /// <summary>
        /// Dataset containing the tile data, if the tile map is run-length compressed.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public int[] TileCompressedData;

        /// <summary>
        /// Two-dimensional array layout of tiles in this map, with the bit format specified at the top of the class.
        /// </summary>
        uint[,] m_tiles;

                [InspectableIgnore]
        public uint[,] Tiles
        {
            get => m_tiles; 
            // Assigning the whole grid goes through the change system so watchers hear of it,
            // while per-cell writes through the indexer only raise OnChange.
            set => Changeable.SetValueAndAlwaysThrowChangeIn<uint[,]>(value, ref m_tiles, this, "Tiles", true);
        }
        /// <summary>
        /// Sets or gets the x-y value of the tile map
        /// </summary>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <returns> The tile map x-y value</returns>
        [InspectableIgnore]
        [UndoDisable]
        public uint this[int _x, int _y]
        {
            get => m_tiles[_x, _y];
            set
            {
                // A write to a cell outside the edit mask is dropped without any error, and no
                // OnChange is raised for it.
                if (CanEdit(_x, _y))
                {
                    m_tiles[_x, _y] = value;
                    OnChange?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Gets the Width of the tilemap
        /// </summary>
        public int Width => m_tiles.GetLength(0);

        /// <summary>
        /// Gets the Height of the tilemap
        /// </summary>
        public int Height => m_tiles.GetLength(1);
        
        [InspectableIgnore]
        public bool[,] EditMask { get; set; }

        /// <summary>
        /// This is triggered when a value in a tile set at [x,y] changes.
        /// </summary>
        public event TileMapChanged OnChange;

        /// <summary>
        /// This is triggered when the tile map has been restored from an undo command.
        /// </summary>
        public event TileMapRestored OnRestore;

        /// <summary>
        /// This is triggered when the tile map has an area added to it.
        /// This will occur when a Column/Row is added to the tile map at the start,
        /// or when a tile map is too small when being set by a brush at the end/(-ve) values.
        /// </summary>
        public event TileMapSizeIncreased OnSizeIncrease;

        /// <summary>
        /// This is triggered when the tile map has an area removed from it.
        /// This will occur when a Column/Row is removed from the tile map at the start.
        /// </summary>
        public event TileMapSizeDecreased OnSizeDecrease;
        
        public TileMap(int _width, int _height)
        {
            // Dimension 0 is x (width) and dimension 1 is y (height) throughout the class.
            m_tiles = new uint[_width, _height];
        }
        public TileMap(TileMap _copy)
        {
            // Cloning gives the copy its own array, so edits to either map do not reach the other.
            m_tiles = (uint[,]) _copy.m_tiles.Clone();
        }
        public TileMap(uint[,] _data)
        {
            m_tiles = (uint[,]) _data.Clone();
        }
        [JsonConstructor]
        public TileMap() {}
        public System.Guid UndoActionId { get; set; }
        /// <summary>
        /// Restores the tile map to a state provided in another tile array
        /// </summary>
        /// <param name="_restoretiles"> Tile map which should be copied from. Width/Height will be cloned from this.</param>
        /// <param name="_userData"> User data, used to differentiate between different caller actions</param>
        public void Restore(uint[,] _restoretiles, object _userData)
        {
            // The source array is cloned, so the caller can keep using it afterwards. OnRestore is
            // raised in place of OnChange.
            m_tiles = (uint[,]) _restoretiles.Clone();
            OnRestore?.Invoke(this, _userData);
        }
        // Functionality to move a Tile Map to Zero
        /// <summary>
        /// Moves the tile map to be valid at 0 (i.e. tileMap[i,j] = true implies i<0, which we can't set with a "filled rectangle"
        /// This involves recalculating the Tile Map size, and resizing it (copying existing map into a new TileMap
        /// with a bounded size that contains all the non-empty tiles plus the new tiles).
        /// </summary>
        /// <param name="_x">Position of X to be resized ("start point")</param>
        /// <param name="_y">Position of Y to be resized ("start point")</param>
        /// <param name="_brushWidth">Width of new tile set to add</param>
        /// <param name="_brushHeight">Height of new tile set to add</param>
        public void AdjustToZero(int _x, int _y, int _brushWidth, int _brushHeight)
        {
            // By default the old grid is copied to the origin of a new grid of the same size. The
            // branches below only shift or grow it.
            int startX = 0;
            int startY = 0;
            int endX = Width;
            int endY = Height;
            bool bChanged = false;
            if (_x < 0)
            {
                // A negative start moves existing tiles right by -_x so the brush lands at column
                // 0. Example: _x = -2, Width = 5 gives startX = 2 and endX = max(7, brush width).
                startX = -_x;
                endX = System.Math.Max(Width + startX, _brushWidth);
                bChanged = true;
            }
            else if (_x + _brushWidth >= Width)
            {
                // This only grows the width to cover the brush. A brush that starts at zero or
                // beyond keeps the existing tiles at offset 0.
                endX = _x + _brushWidth;
                bChanged = true;
            }
            if (_y < 0)
            {
                startY = -_y;
                endY = System.Math.Max(Height + startY, _brushHeight);
                bChanged = true;
            }
            else if (_y + _brushHeight >= Height)
            {
                endY = _y + _brushHeight; 
                bChanged = true;
            }

            if (bChanged)
            {
                // The arguments are passed as destination offset first and source start second,
                // matching CopyMap's parameter order rather than the names in ResizeMap.
                ResizeMap(startX, startY, 0, 0, endX, endY);
            }
        }

        /// <summary>
        /// Selectively Resize a Tile Map, usually by copying from an old tile map to a new tile map.
        /// </summary>
        /// <param name="_initialColumns">Number of columns in the old tileset to start copying from</param>
        /// <param name="_initialRows">Number of rows in the old tileset to start copying from</param>
        /// <param name="_firstCopiedColumn">First column to be copied over in the new tileset</param>
        /// <param name="_firstCopiedRow">First row to be copied over in the new tileset</param>
        /// <param name="_newWidth">New width of the tile map</param>
        /// <param name="_newHeight">New height of the tile map</param>
        public void ResizeMap(int _initialColumns, int _initialRows, int _firstCopiedColumn, int _firstCopiedRow, int _newWidth, int _newHeight)
        {
            var copyTiles = m_tiles;
            // The old array is kept in copyTiles, so it can still be copied from and compared by
            // size after m_tiles is replaced.
            m_tiles = new uint[_newWidth, _newHeight];
            CopyMap(copyTiles, _initialColumns, _initialRows, _firstCopiedColumn, _firstCopiedRow, _newWidth, _newHeight);

            // Dispatch resize events if applicable
            if (copyTiles.Length < m_tiles.Length)
                OnSizeIncrease?.Invoke(_initialColumns, _initialRows, _newWidth, _newHeight);
            else if (copyTiles.Length > m_tiles.Length)
                OnSizeDecrease?.Invoke(copyTiles.GetLength(0), copyTiles.GetLength(1), _newWidth, _newHeight);
        }
        /// <summary>
        /// Add columns to the tileset at the start (if _start is true, else at the end)
        /// Sets _numColumns to be empty.
        /// Used with an undo command to reflect tile changes at the start
        /// </summary>
        /// <param name="_numColumns">Number of columns to add</param>
        /// <param name="_start">True if the columns should be added at the start of the tilemap.</param>
        public void AddColumns(int _numColumns, bool _start)
        {
            var copyTiles = m_tiles;
            m_tiles = new uint[Width + _numColumns, Height];
            // Adding at the start shifts the old tiles right by _numColumns. The new columns stay
            // 0, which means empty and not inherited.
            CopyMap(copyTiles, _start ? _numColumns : 0, 0, 0, 0, copyTiles.GetLength(0), copyTiles.GetLength(1));
        }

        /// <summary>
        /// Add rows to the tileset at the start (if _start is true, else at the end)
        /// Sets _numRows to be empty.
        /// Used with an undo command to reflect tile changes at the start
        /// </summary>
        /// <param name="_numRows">Number of rows to add</param>
        /// <param name="_start">True if the rows should be added at the start of the tilemap</param>
        public void AddRows(int _numRows, bool _start)
        {
            var copyTiles = m_tiles;
            m_tiles = new uint[Width, Height + _numRows];
            // Adding at the start shifts the old tiles down by _numRows. The new rows stay 0.
            CopyMap(copyTiles, 0, _start ? _numRows : 0, 0, 0, copyTiles.GetLength(0), copyTiles.GetLength(1));
        }

        /// <summary>
        /// Update Inherited Tile settings if this tilemap has an inheritable tile at that value
        /// </summary>
        /// <param name="_parentMap">Tilemap to use for inheritance calculations (i.e. the parent tile set)</param>
        public void UpdateInheritance(TileMap _parentMap)
        {
            bool bChanged = false;
            int realEndX = _parentMap.Width;
            int realEndY = _parentMap.Height;
            for (int i = 0; i < Width; ++i)
            {
                for (int j = 0; j < Height; ++j)
                {
                    // Only cells with the inherit bit set are overwritten. Every other cell keeps
                    // its own value.
                    if (!this.IsTileInherited(i, j))
                        continue;
                    // If the parent map is smaller than this one, inherited cells beyond its edge
                    // become empty (0) with only the inherit bit set.
                    uint parentVal = (uint) (i < realEndX && j < realEndY ? _parentMap[i,j] : 0);
                    // The inherit bit is put back after copying, so the cell still follows the
                    // parent on the next update.
                    parentVal |= TileBitMask_Inherit;
                    bChanged |= parentVal != m_tiles[i, j];
                    // This writes m_tiles directly, so the edit mask is skipped, and OnChange
                    // fires at most once for the whole pass.
                    m_tiles[i, j] = parentVal;

                }
            }
            if (bChanged)
                OnChange?.Invoke(this);
        }
        
        #region Setting/Getting Tile Values
        /// <summary>
        /// Sets [x,y] position of a tile to contain a valid Tile Index value.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <param name="_value">value to set (values above the maximum are limited to the maximum)</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SetTileIndex(int _x, int _y, uint _value)
        {
            // Values above 524287 are clamped to 524287 rather than spilling into the colour bits.
            SetMaskValue(_x, _y, TileBitMask_TileIndex, TileBit_TileIndex, TileMaxValue_TileIndex, _value);
        }

        /// <summary>
        /// Sets [x,y] position of a tile to contain a valid Tile Colour Index value.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <param name="_value">value to set (values above the maximum are limited to the maximum)</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SetColourIndex(int _x, int _y, uint _value)
        {
            SetMaskValue(_x, _y, TileBitMask_ColourIndex, TileBit_ColourIndex, TileMaxValue_ColourIndex, _value);
        }

        /// <summary>
        /// Sets/Unsets [x,y] position of a tile to inherit.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <param name="_set">True if the tile should inherit, false otherwise.</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void InheritTile(int _x, int _y, bool _set)
        {
            SetBits(_x, _y, TileBitMask_Inherit, _set);
        }

        /// <summary>
        /// Sets/Unsets [x,y] position of a tile to be flipped.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <param name="_set">True if we should flip the tile, False otherwise</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void FlipTile(int _x, int _y, bool _set)
        {
            SetBits(_x, _y, TileBitMask_Flip, _set);
        }

        /// <summary>
        /// Sets/Unsets [x,y] position of a tile to be rotated by 90 degrees.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <param name="_set">True if we should rotate 90 tile, False otherwise</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RotateTile(int _x, int _y, bool _set)
        {
            SetBits(_x, _y, TileBitMask_Rotate90, _set);
        }

        /// <summary>
        /// Sets/Unsets [x,y] position of a tile to be mirrored.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <param name="_set">True if we should mirror the tile, False otherwise</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void MirrorTile(int _x, int _y, bool _set)
        {
            SetBits(_x, _y, TileBitMask_Mirror, _set);
        }

        /// <summary>
        /// Retrieves the tile index of a defined position in the tile map.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <returns> Tile index at that position.</returns>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public uint GetTileIndex(int _x, int _y)
        {
            return GetMaskValue(m_tiles[_x, _y], TileBitMask_TileIndex, TileBit_TileIndex);
        }

        /// <summary>
        /// Retrieves the tileset colour index of a defined position in the tile map
        /// If not set, Returns 0 (start of tileset image)
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <returns> 0 if not set, or the sequence number of the colour in the tileset otherwise</returns>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public uint GetColourIndex(int _x, int _y)
        {
            return GetMaskValue(m_tiles[_x, _y], TileBitMask_ColourIndex, TileBit_ColourIndex);
        }

        /// <summary>
        /// Returns whether a tile is inherited or not (always works).
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <returns>true if inherited, false otherwise</returns>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool IsTileInherited(int _x, int _y)
        {
            return CheckBits(m_tiles[_x, _y], TileBitMask_Inherit);
        }

        /// <summary>
        /// Returns whether a tile is flipped or not.
        /// Note that IsTileInherited will need to return false for this to apply.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <returns>true if flipped, false otherwise</returns>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool IsTileFlipped(int _x, int _y)
        {
            return CheckBits(m_tiles[_x, _y], TileBitMask_Flip);
        }

        /// <summary>
        /// Returns whether a tile is rotated 90 degrees or not.
        /// Note that IsTileInherited will need to return false for this to apply.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <returns>true if rotated, false otherwise</returns>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool IsTileRotated(int _x, int _y)
        {
            return CheckBits(m_tiles[_x, _y], TileBitMask_Rotate90);
        }

        /// <summary>
        /// Returns whether a tile is mirrored or not.
        /// Note that IsTileInherited will need to return false for this to apply.
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <returns>true if mirrored, false otherwise</returns>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool IsTileMirrored(int _x, int _y)
        {
            return CheckBits(m_tiles[_x, _y], TileBitMask_Mirror);
        }
        #endregion
        
        #region Static Functions
        /// <summary>
        /// Returns Tile Index(tile_index) from a given TileBits value
        /// </summary>
        /// <param name="_value">Packed tile value</param>
        /// <returns></returns>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static uint GetTileIndex(uint _value)
        {
            return GetMaskValue(_value, TileBitMask_TileIndex, TileBit_TileIndex);
        }

        /// <summary>
        /// Returns Colour Index from a given uint TileBits value
        /// </summary>
        /// <param name="_value">Packed tile value</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static uint GetColourIndex(uint _value)
        {
            return GetMaskValue(_value, TileBitMask_ColourIndex, TileBit_ColourIndex);
        }

        /// <summary>
        /// Returns whether a tile is inherited or not, from a given uint TileBits value
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool IsTileInherited(uint _value)
        {
            return CheckBits(_value, TileBitMask_Inherit);
        }

        /// <summary>
        /// Returns whether a tile is flipped or not, from a given uint TileBits value
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool IsTileFlipped(uint _value)
        {
            return CheckBits(_value, TileBitMask_Flip);
        }

        /// <summary>
        /// Returns whether a tile is rotated 90 degrees or not, from a given uint TileBits value
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool IsTileRotated(uint _value)
        {
            return CheckBits(_value, TileBitMask_Rotate90);
        }

        /// <summary>
        /// Returns whether a tile is mirrored or not, from a given uint TileBits value
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool IsTileMirrored(uint _value)
        {
            return CheckBits(_value, TileBitMask_Mirror);
        }
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool CheckBits(uint _value, uint _bits)
        {
            // When _bits has several bits, this is true only if all of them are set.
            return (_value & _bits) == _bits;
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static uint GetMaskValue(uint _value, uint _bits, int _shift)
        {
            // The result is unsigned, so the right shift fills with zeros, and a value read from
            // bit 31 cannot go negative.
            return (_value & _bits) >> _shift;
        }

        /// <summary>
        /// Sets some bits to on/off value at a given value
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <param name="_bits">Bits to turn on/off</param>
        /// <param name="_set">True to turn on, False to turn off</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        protected void SetBits(int _x, int _y, uint _bits, bool _set)
        {
            // Calls to a masked-out cell do nothing and raise no event.
            if (CanEdit(_x, _y))

            {
                if (_set)
                    m_tiles[_x, _y] |= _bits;
                else
                    m_tiles[_x, _y] &= ~_bits;
                OnChange?.Invoke(this);
            }
        }

        /// <summary>
        /// Sets a value within a bitmask at a given value
        /// </summary>
        /// <param name="_x">x position in the tile map</param>
        /// <param name="_y">y position in the tile map</param>
        /// <param name="_bits">Bits to turn on/off</param>
        /// <param name="_shift">Amount to shift to get starting bit position</param>
        /// <param name="_max">Maximum amount allowed in terms of Mask</param>
        /// <param name="_value">Mask value to set. It is limited to _max before shifting</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        protected void SetMaskValue(int _x, int _y, uint _bits, int _shift, uint _max, uint _value)
        {
            if (CanEdit(_x, _y))
            {
                // Clamping happens before the shift, so the value can never spread into the
                // neighbouring fields. Example: colour 600 is stored as 511.
                _value = System.Math.Min(_max, _value) << _shift;
                // Only the bits in the target field are cleared and replaced. The flag bits and
                // the other index are kept.
                m_tiles[_x, _y] = (m_tiles[_x, _y] & ~_bits) | _value;
                OnChange?.Invoke(this);
            }
        }
        /// <summary>
        /// Copies one map from another
        /// </summary>
        /// <param name="_copy">Map to copy from</param>
        /// <param name="_destX">Destination X value</param>
        /// <param name="_destY">Destination Y value</param>
        /// <param name="_sourceX">Source X value</param>
        /// <param name="_sourceY">Source Y value</param>
        /// <param name="_numColumns">Number of columns to copy</param>
        /// <param name="_numRows">Number of rows to copy</param>
        protected void CopyMap(uint[,] _copy, int _destX, int _destY, int _sourceX, int _sourceY, int _numColumns,
            int _numRows)
        {
            int copyWidth = _copy.GetLength(0);
            int copyHeight = _copy.GetLength(1);
            for (int i = _sourceX; i < _sourceX + _numColumns; i++)
            {
                for (int j = _sourceY; j < _sourceY + _numRows; j++)
                {
                    // Source cells past the old array's edge are skipped, so asking for more rows
                    // or columns than exist leaves those destination cells as 0. The destination
                    // itself is not bounds-checked, so it must be large enough.
                    if (i >= copyWidth || j >= copyHeight)
                        continue;
                    m_tiles[_destX + (i - _sourceX), _destY + (j - _sourceY)] = _copy[i, j];
                }
            }
        }

        public bool CanEdit(int _x, int _y)
        {
            // A null mask allows every cell. A mask smaller than the grid blocks every cell
            // outside it.
            return (EditMask == null || ((_x >= 0 && _x < EditMask.GetLength(0) && _y >= 0 &&
                                          _y < EditMask.GetLength(1) && EditMask[_x, _y])));
        }
        #endregion
        
        #region Serialisation

        /// <summary>
        /// When serializing, compresses the tile grid if it wants to (usually with a RunLength technique)
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing]
        void Serialise(StreamingContext context)
        {
            int width = Width, height = Height;
            // Both sizes are counted in array elements, so the choice below compares the same
            // units.
            int compressedWidth = UintArrayRunLengthEncoder.GetEncodedLength(m_tiles);
            int rawWidth = width * height;

            SerialiseWidth = width;
            SerialiseHeight = height;
            // Both buffers are cleared first so that only one format is ever written. Fields with
            // null values are left out because EmitDefaultValue is false.
            TileCompressedData = null;
            TileSerialiseData = null;

            // Only available with compression if better than raw
            if (compressedWidth < rawWidth)
            {
                TileDataFormat = 1;
                TileCompressedData = UintArrayRunLengthEncoder.Encode(m_tiles);
            }
            else
            {
                TileDataFormat = 0;
                TileSerialiseData = GetFlattenedDataset(m_tiles, width, height);
            }
        }

        /// <summary>
        /// When deserializing, decompressed the tile grid if it doesn't want to be compressed.
        /// Also resets our variable to start again.
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        void Deserialise(StreamingContext context)
        {
            AfterCreationByGMSCSerialiser();
        }

        /// <summary>
        /// Sets up the object (or destroys data from deserialisation) if the creation was done by GMSC.
        /// This occurs since GMSC overrides the constructors.
        /// </summary>
        public void AfterCreationByGMSCSerialiser()
        {
            // If neither buffer is present, the object was not filled from saved data, so the
            // existing grid is left as it is.
            if (TileCompressedData == null && TileSerialiseData == null)
                return;

            switch (TileDataFormat)
            {
                case 0:
                    m_tiles = Get2DDataSet(TileSerialiseData, SerialiseWidth, SerialiseHeight);
                    break;
                case 1:
                    m_tiles = UintArrayRunLengthDecoder.DecodeToUintArray2D(TileCompressedData,
                        SerialiseWidth, SerialiseHeight, 32000, 32000);
                    break;
                default:
                    // An unknown format gives an empty grid of the saved size instead of throwing
                    // an error.
                    m_tiles = new uint[SerialiseWidth, SerialiseHeight];
                    break;
            }

            // The buffers are released after loading, so the grid becomes the only copy of the
            // data.
            TileCompressedData = null;
            TileSerialiseData = null;
        }

        /// <summary>
        /// Get a flattened one-dimensional dataset, from a '2 dimensional array' (with dimensions getting the data re-ordered)
        /// </summary>
        /// <param name="width">tile map width</param>
        /// <param name="height">tile map height</param>
        /// <param name="tiles">2D tile map to convert</param>
        /// <returns></returns>
        static uint[] GetFlattenedDataset(uint[,] tiles, int width, int height)
        {
            var ret = new uint[width * height];
            int current = 0;
            // The array is flattened row by row with x changing fastest, and Get2DDataSet reads it
            // in the same order. Example: on a 3-wide map, cell (1,2) is at index 7.
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    ret[current++] = tiles[x, y];
                }
            }

            return ret;
        }

        /// <summary>
        /// Get a two-dimensional array dataset, from a flattened one-dimensional dataset (with dimensions getting the data re-ordered)
        /// </summary>
        /// <param name="width">tile map width</param>
        /// <param name="height">tile map height</param>
        /// <param name="flatArray">1D flattened array to convert to a 2D array</param>
        /// <returns></returns>
        private static uint[,] Get2DDataSet(uint[] flatArray, int width, int height)
        {
            uint[,] ret = new uint[width, height];
            // A null array gives an all-empty grid of the requested size.
            if (flatArray != null)
            {
                int current = 0;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        ret[x, y] = flatArray[current++];
                    }
                }
            }

            return ret;
        }

        #endregion

        #region IChangeable Functions

        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo() => Owner?.PreUndo();

        object IChangeable.Undo() => this;

        void IChangeable.PostUndo() => Owner?.PostUndo();

        void IChangeable.PreRedo() => Owner?.PreRedo();

        object IChangeable.Redo() => this;

        void IChangeable.PostRedo() => Owner?.PostRedo();

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            if (_cmd == null) return;

            Owner?.StoreUndoCommand(_cmd);
        }

        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null,
            object _object = null, bool _setDirty = true)
        {
            if (_object == null)
                _object = this;

            // Local watchers are notified first, then the change passes up to the owner with the
            // same property name and object.
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties =
            new Dictionary<string, List<ChangedEventCallback>>();

        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        #endregion
    }
}

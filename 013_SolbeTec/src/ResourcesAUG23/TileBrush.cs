using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// The brush keeps its own TileMap together with a same-sized used mask. Every resize must
    /// change both together, or the indices go out of step.
    /// </summary>
    public class TileBrush
    {
        /// <summary>
        /// The backing source of tiles.
        /// </summary>
        private TileMap m_tilemap;
        /// <summary>
        /// Mask to tell whether tiles have been written (and can be copied) or not.
        /// </summary>
        private bool[,] m_used;

        public int Width { get { return m_tilemap.Width; } }

        public int Height { get { return m_tilemap.Height; } }

        // whether or not the tile selection has any length or width
        public bool Valid { get { return m_tilemap.Width > 0 && m_tilemap.Height > 0; } }

        /// <summary>
        /// Mask for this brush's combined flags that were set by the user. Used to make sure
        /// other flags are ignored when pasting tiles.
        /// </summary>
        [InspectableIgnore]
        public uint Mask { get; set; }

        /// <summary>
        /// The tiles copied from the SelectionMask call. If this isn't ran before
        /// pasting something, the paste will erase the underlying value.
        /// </summary>
        [InspectableIgnore]
        public bool[,] SelectionMask { get { return (bool[,])m_used.Clone(); } }

        [InspectableIgnore]
        public uint this[int _x, int _y]
        {
            get { return m_tilemap[_x, _y]; }
            set
            {
                // Writing at a negative or out-of-range coordinate grows the brush first. Negative
                // coordinates are shifted to 0, so the tile lands at the new left or top edge.
                ExpandMap(ref _x, ref _y);
                m_tilemap[_x, _y] = value;
                m_used[_x, _y] = true;
                // Writing a whole tile value selects every bit, so later pastes replace the
                // destination tile completely.
                Mask = ~0U;
            }
        }

        #region Constructors
        /// <summary>
        /// The Mask starts at 0, so painting with a fresh brush changes nothing until a tile or
        /// flag is written.
        /// </summary>
        public TileBrush(int _width, int _height)
        {
            m_tilemap = new TileMap(_width, _height);
            m_used = new bool[_width, _height];
            Mask = 0;
        }

        public TileBrush(TileBrush _copy)
        {
            m_tilemap = new TileMap(_copy.m_tilemap);
            m_used = (bool[,])_copy.m_used.Clone();
            Mask = _copy.Mask;
        }
        #endregion

        #region Map Tile Operation Methods
        //Apply a tile to a tilemap
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint PaintTile(uint _current, uint _brush, uint _mask)
        {
            // Keeps the destination bits outside the mask and takes the brush bits inside it. For
            // example, current 0xFF, brush 0x0F and mask 0xF0 give 0x0F.
            return _current & ~_mask | _brush & _mask;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint EraseTile(uint _current, uint _brush, uint _mask)
        {
            // Clears only the masked bits; the brush value is ignored.
            return _current & ~_mask;
        }
        #endregion

        #region Utilites
        /// <summary>
        /// Check to see if the supplied coordinates are on a tilemap with the supplied width and height.
        /// </summary>
        /// <param name="_x">x coords.</param>
        /// <param name="_y">y coords.</param>
        /// <param name="_mapWidth">width of map we're checking against.</param>
        /// <param name="_mapHeight">height of map we're checking against.</param>
        /// <returns>If the tile is on the supplied map.</returns>
        public static bool ValidTileCoord(int _x, int _y, int _mapWidth, int _mapHeight)
        {
            return _x >= 0 && _x < _mapWidth && _y >= 0 && _y < _mapHeight;
        }
        #endregion

        #region Public Methods

        public void InvertSelection(int _width, int _height)
        {
            // If the host wants a map of specific dimensions, expand the brush to the size of the map
            int mapMaxX = Math.Max(0, _width - 1);
            int mapMaxY = Math.Max(0, _height - 1);
            ExpandMap(ref mapMaxX, ref mapMaxY);

            // Invert selection
            for (int xx = 0; xx < Width; xx++)
            {
                for (int yy = 0; yy < Height; yy++)
                {
                    // Only the mask flips; the tile data under newly selected cells keeps whatever
                    // value it had.
                    m_used[xx, yy] = !m_used[xx, yy];
                }
            }
        }

        /// <summary>
        /// Copy tile data from the given tilemap.
        /// </summary>
        /// <param name="_map">Tilemap to copy from.</param>
        /// <param name="_deleteFromMap">Whether or not to make the copied data blank.</param>
        /// <param name="_shrinkBrush">Whether or not to auto shrink the brush to the length/width of the copied data.</param>
        /// <param name="_ignoreEmpty">Whether or not to ignore empty/blank tilemap locations, eg: location has tile index of 0.</param>
        public void UpdateSelectionFromMap(TileMap _map, bool _deleteFromMap, bool _shrinkBrush = true, bool _ignoreEmpty = true,
            TileMap _undoContext = null)
        {
            // If the host wants a map of specific dimensions, expand the brush to the size of the map
            int mapMaxX = Math.Max(0, _map.Width - 1);
            int mapMaxY = Math.Max(0, _map.Height - 1);
            ExpandMap(ref mapMaxX, ref mapMaxY);

            for (int xx = 0; xx < Width; xx++)
            {
                for (int yy = 0; yy < Height; yy++)
                {
                    if (m_used[xx, yy] && xx < _map.Width && yy < _map.Height)
                    {
                        // With _ignoreEmpty, cells whose tile index is 0 drop out of the
                        // selection, but they are still deleted from the map when _deleteFromMap
                        // is set.
                        if (!_ignoreEmpty || _map.GetTileIndex(xx, yy) > 0)
                        {
                            //set the tile
                            this[xx, yy] = _map[xx, yy];
                            // make it inherit the host's tile properties
                            InheritTile(xx, yy, false);
                        }
                        else
                        {
                            m_used[xx, yy] = false;
                        }
                        if (_deleteFromMap)
                        {
                            _map[xx, yy] = 0;
                        }
                    }
                    else
                    {
                        // Cells that were not selected, or lie past the map's edge, are zeroed so
                        // that stale brush data cannot be pasted.
                        ClearTile(xx, yy);
                    }
                }
            }

            if (_shrinkBrush)
            {
                int xoffset;
                int yoffset;
                ShrinkBrush(out xoffset, out yoffset);
            }
            // Throw a map file edit change
            _map.Tiles = _map.Tiles;
        }

        public void DeleteSelectionFromMap(TileMap _map, TileMap _undoContext = null)
        {
            for (int xx = 0; xx < Width; xx++)
            {
                for (int yy = 0; yy < Height; yy++)
                {
                    // Only the selected cells that fall inside the map are cleared.
                    if (m_used[xx, yy] && xx < _map.Width && yy < _map.Height)
                    {
                        _map[xx, yy] = 0;
                    }
                }
            }

            // Throw a map file edit change
            _map.Tiles = _map.Tiles;
        }

        #region History
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Paint(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH, bool _throwChange = true)
        {

            ApplyToMap(_map, _destX, _destY, _sourceX, _sourceY, _sourceW, _sourceH, PaintTile, _throwChange);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Erase(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH, bool _throwChange = true)
        {
            ApplyToMap(_map, _destX, _destY, _sourceX, _sourceY, _sourceW, _sourceH, EraseTile, _throwChange);
        }

        public void ApplyToMap(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH,
            PaintTile _apply, bool _throwChange)
        {
            // Expand the map if needed
            int sourceXW = _destX + _sourceW;
            int sourceYH = _destY + _sourceH;

            if (_map.Width < sourceXW)
            {
                _map.AddColumns(sourceXW - _map.Width, false);
            }
            if (_map.Height < sourceYH)
            {
                _map.AddRows(sourceYH - _map.Height, false);
            }

            // Write the data into the tilemap's backbuffer
            uint[,] tiles = _map.Tiles;

            for (int xx = 0; xx < _sourceW; xx++)
            {
                for (int yy = 0; yy < _sourceH; yy++)
                {
                    // If this is a valid position in the brush
                    int usedX = _sourceX + xx;
                    int usedY = _sourceY + yy;

                    int tileDestX = _destX + xx;
                    int tileDestY = _destY + yy;

                    // The source rectangle must lie inside the brush, because m_used is indexed
                    // without a bounds check. Cells the map refuses to edit are skipped.
                    if (m_used[usedX, usedY] && _map.CanEdit(tileDestX, tileDestY))
                    {
                        uint currentTile = _map[tileDestX, tileDestY];
                        uint brushTile = m_tilemap[_sourceX + xx, _sourceY + yy];

                        // apply the function
                        tiles[tileDestX, tileDestY] = _apply(currentTile, brushTile, Mask);
                    }
                }
            }

            // Practically speaking, the second step in a drag is going to write a single tile at a time in a new position
            // Notifying belongs elsewhere
            if (_throwChange)
            {
                _map.Tiles = tiles;
                _map.Throw_Change();
            }
        }
        #endregion

        /// <summary>
        /// Shrinks the selection brush to fit the selected tiles in the brush data.
        /// 
        /// If you need the paste marker position, ShrinkBrush must be ran BEFORE the loading of the clipboard data.
        /// </summary>
        /// <remarks>This has to check everywhere in the brush even if you tell it not to shrink
        /// because it needs to compute the marker position for pasting data at a different position than where
        /// it was selected.</remarks>
        /// <param name="_xoffset">value to handle for paste placement with copied tilemap data not in 0,0.</param>
        /// <param name="_yoffset">value to handle for paste placement with copied tilemap data not in 0,0.</param>
        public void ShrinkBrush(out int _xoffset, out int _yoffset)
        {
            // Trying to get the cliped selection
            int minY = int.MaxValue;
            int maxY = int.MinValue;
            int minX = int.MaxValue;
            int maxX = int.MinValue;

            for (int xx = 0; xx < Width; xx++)
            {
                for (int yy = 0; yy < Height; yy++)
                {
                    if (m_used[xx, yy])
                    {
                        minX = Math.Min(minX, xx);
                        maxX = Math.Max(maxX, xx);
                        minY = Math.Min(minY, yy);
                        maxY = Math.Max(maxY, yy);
                    }
                }
            }

            // Trim to size
            _xoffset = Width;
            _yoffset = Height;

            if (minY < Height && minX < Width)
            {
                _xoffset = minX;
                _yoffset = minY;
                // Resize if we can shrink
                if (minY > 0 || minX > 0 || maxY < Height - 1 || maxX < Width - 1)
                {
                    int newWidth = maxX - minX + 1;
                    int newHeight = maxY - minY + 1;

                    m_tilemap.ResizeMap(0, 0, minX, minY, newWidth, newHeight);

                    bool[,] copy = m_used;
                    m_used = new bool[newWidth, newHeight];
                    // Copies the old mask's bounding box to the origin, matching the ResizeMap
                    // call above.
                    CopyUsed(copy, 0, 0, minX, minY, newWidth, newHeight);
                }
            }
            else
            {
                m_tilemap = new TileMap(0, 0);
                m_used = new bool[0, 0];
            }
        }

        public void AddColumns(int _numColumns, bool _start)
        {
            // The old mask is kept so it can be copied into the larger array. When adding at the
            // start, the copy is shifted right by _numColumns.
            bool[,] copy = m_used;
            int width = Width, height = Height;
            m_used = new bool[width + _numColumns, height];

            // Copy from previous selection and expand
            CopyUsed(copy, _start ? _numColumns : 0, 0, 0, 0, width, height);

            m_tilemap.AddColumns(_numColumns, _start);
        }

        public void AddRows(int _numRows, bool _start)
        {
            bool[,] copy = m_used;
            int width = Width, height = Height;
            m_used = new bool[width, height + _numRows];

            // Copy from previous selection and expand
            CopyUsed(copy, 0, _start ? _numRows : 0, 0, 0, width, height);

            m_tilemap.AddRows(_numRows, _start);
        }

        /// <summary>
        /// Copies a rectangle from _copy into m_used. Both rectangles must fit inside their arrays,
        /// since nothing here checks bounds.
        /// </summary>
        protected void CopyUsed(bool[,] _copy, int _destX, int _destY, int _sourceX, int _sourceY, int _numColumns, int _numRows)
        {
            for (int x = _sourceX; x < _sourceX + _numColumns; x++)
            {
                for (int y = _sourceY; y < _sourceY + _numRows; y++)
                {
                    m_used[_destX + (x - _sourceX), _destY + (y - _sourceY)] = _copy[x, y];
                }
            }
        }

        protected void ExpandMap(ref int _x, ref int _y)
        {
            // Resize brush to hold the given index.
            // -x
            if (_x < 0)
            {
                // Expand the brush; x and y are unconditionally set here if < 0 since we're ignoring out of bounds data
                AddColumns(-_x, true);
                _x = 0;
            }
            // x
            else if (_x >= Width)
            {
                // Adds just enough columns for _x to become the last index.
                AddColumns(_x - Width + 1, false);
            }

            // -y
            if (_y < 0)
            {
                // Expand the brush; x and y are unconditionally set here if < 0 since we're ignoring out of bounds data
                AddRows(-_y, true);
                _y = 0;
            }
            // y
            else if (_y >= Height)
            {
                AddRows(_y - Height + 1, false);
            }
        }

        //expands selection to specific multiple of itself
        public void ResizeBrush(int _size)
        {
            // A size of 1 or less leaves the brush unchanged.
            if (_size > 1)
            {
                int width = Width, height = Height;
                //new brush dimensions
                int newWidth = width * _size, newHeight = height * _size;

                //new dimensions for host brush
                this.AddColumns(newWidth - width, false);
                this.AddRows(newHeight - height, false);

                //loop through the dimension multiple times
                for (int x = 0; x < _size; x++)
                {
                    for (int y = 0; y < _size; y++)
                    {
                        //ignore the original
                        if (x != 0 || y != 0)
                        {
                            int xInc = x * width, yInc = y * height;
                            //copy the original into the new locations
                            for (int xx = 0; xx < width; xx++)
                            {
                                for (int yy = 0; yy < height; yy++)
                                {
                                    // The original sits at (0,0) and is never overwritten, so
                                    // every copy reads unchanged source cells.
                                    m_tilemap[xInc + xx, yInc + yy] = m_tilemap[xx, yy];
                                    m_used[xInc + xx, yInc + yy] = m_used[xx, yy];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the distinct selected tile indices in ascending order, collapsing consecutive
        /// runs. For example, 1,2,3,5,7,8 gives "1 - 3, 5, 7 - 8". An empty selection gives an
        /// empty string.
        /// </summary>
        public string GetTileIndicesString()
        {
            string value = "";

            List<uint> foundIndices = new(Height * Width);

            for (int yy = 0; yy < Height; yy++)
            {
                for (int xx = 0; xx < Width; xx++)
                {
                    if (IsTileUsed(xx, yy))
                    {
                        foundIndices.Add(GetTileIndex(xx, yy));
                    }
                }
            }

            var uniqueIndices = foundIndices.Distinct().ToList();
            uniqueIndices.Sort();

            int i;
            int j = 0;
            int len = uniqueIndices.Count;
            while (j < len)
            {
                i = j;
                value += uniqueIndices[j];

                // Walks i forward while the next index is exactly one more than the current one.
                for (; i + 1 < len && uniqueIndices[i + 1] == uniqueIndices[i] + 1; i++) ;

                if (i != j)
                {
                    value += " - " + uniqueIndices[i];
                }

                value += ", ";
                j = i + 1;
            }

            // Removes the trailing ", ".
            if (value.Length > 2)
            {
                value = value.Remove(value.Length - 2);
            }
            return value;
        }
        #endregion

        #region Per Tile Access Methods
        /// <summary>
        /// Does not grow the brush; the coordinates must already be inside it.
        /// </summary>
        public void ClearTile(int _x, int _y)
        {
            m_tilemap[_x, _y] = 0U;
            m_used[_x, _y] = false;
        }

        public void SetTileIndex(int _x, int _y, uint _value)
        {
            ExpandMap(ref _x, ref _y);

            m_tilemap.SetTileIndex(_x, _y, _value);
            m_used[_x, _y] = true;

            // Just set the bits for the state we're overwriting
            Mask |= 0b_00000000_00000111_11111111_11111111U;
        }

        public void SetColourIndex(int _x, int _y, uint _value)
        {
            ExpandMap(ref _x, ref _y);

            m_tilemap.SetColourIndex(_x, _y, _value);
            m_used[_x, _y] = true;

            // Just set the bits for the state we're overwriting
            Mask |= 0b_00001111_11111000_00000000_00000000U;
        }

        public void InheritTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);

            m_tilemap.InheritTile(_x, _y, _set);
            m_used[_x, _y] = true;

            // Just set the bits for the state we're overwriting
            Mask |= 0b_10000000_00000000_00000000_00000000U;
        }

        public void FlipTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);

            m_tilemap.FlipTile(_x, _y, _set);
            m_used[_x, _y] = true;

            // Just set the bits for the state we're overwriting
            Mask |= 0b_00100000_00000000_00000000_00000000U;
        }

        public void RotateTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);

            m_tilemap.RotateTile(_x, _y, _set);
            m_used[_x, _y] = true;

            // Just set the bits for the state we're overwriting
            Mask |= 0b_01000000_00000000_00000000_00000000U;
        }

        public void MirrorTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);

            m_tilemap.MirrorTile(_x, _y, _set);
            m_used[_x, _y] = true;

            // Just set the bits for the state we're overwriting
            Mask |= 0b_00010000_00000000_00000000_00000000U;
        }

        public bool IsTileUsed(int _x, int _y)
        {
            return m_used[_x, _y];
        }

        public uint GetTileIndex(int _x, int _y)
        {
            return m_tilemap.GetTileIndex(_x, _y);
        }

        public uint GetColourIndex(int _x, int _y)
        {
            return m_tilemap.GetColourIndex(_x, _y);
        }

        public bool IsTileInherited(int _x, int _y)
        {
            return m_tilemap.IsTileInherited(_x, _y);
        }

        public bool IsTileFlipped(int _x, int _y)
        {
            return m_tilemap.IsTileFlipped(_x, _y);
        }

        public bool IsTileRotated(int _x, int _y)
        {
            return m_tilemap.IsTileRotated(_x, _y);
        }

        public bool IsTileMirrored(int _x, int _y)
        {
            return m_tilemap.IsTileMirrored(_x, _y);
        }
        #endregion
    }
}

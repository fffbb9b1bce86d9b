using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// Represent a pattern for painting tiles, brush mask and tilemap storage for brush.
    /// </summary>
    public class TileBrush
    {
        #region Members

        private TileMap m_tilemap; // Primary tile storage
        /// <summary>
        /// Always has the same dimensions as m_tilemap; every resize below changes both together.
        /// </summary>
        private bool[,] m_used; // Mask to describe selection of sub-tiles in the used brush(tilemap). Not to be confused with 'brushMask' which is flags of attributes to paint.

        /// <summary>
        /// Width of tilemap.
        /// </summary>
        public int Width
        {
            get { return m_tilemap.Width; }
        }

        /// <summary>
        /// Height of tilemap.
        /// </summary>
        public int Height
        {
            get { return m_tilemap.Height; }
        }

        /// <summary>
        /// Is brush selection valid.
        /// </summary>
        public bool Valid
        {
            get { return m_tilemap.Width > 0 && m_tilemap.Height > 0; }
        }

        /// <summary>
        /// Specify which attributes(inherited, flip etc). are active during painting.
        /// </summary>
        [InspectableIgnore]
        public uint Mask { get; set; }

        /// <summary>
        /// Array of 'true' for sub-tile cells that are included in selection.
        /// </summary>
        [InspectableIgnore]
        public bool[,] SelectionMask
        {
            // A copy is returned, so callers cannot change the selection through it.
            get { return (bool[,])m_used.Clone(); }
        }

        /// <summary>
        /// Returns value of tile (brush) at cell location X, Y
        /// </summary>
        [InspectableIgnore]
        public uint this[int _x, int _y]
        {
            get { return m_tilemap[_x, _y]; }
            set
            {
                // _x and _y may be negative. Expansion grows the map at the start and shifts them
                // to 0, so the write lands on the new first column or row.
                ExpandMap(ref _x, ref _y); // Expand map size to assure the correct cell location is accessible
                m_tilemap[_x, _y] = value;
                m_used[_x, _y] = true;
                // A raw pasted value carries every attribute, so all mask bits are enabled.
                Mask = UInt32.MaxValue; // Set all mask flags to 'on' if we pasted data to the brush.
            }
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Create a brush with given fixed size.
        /// </summary>
        public TileBrush(int _width, int _height)
        {
            m_tilemap = new TileMap(_width, _height);
            m_used = new bool[_width, _height];
            Mask = 0;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public TileBrush(TileBrush _copy)
        {
            m_tilemap = new TileMap(_copy.m_tilemap);
            m_used = (bool[,])_copy.m_used.Clone();
            Mask = _copy.Mask;
        }

        #endregion

        /// <summary>
        /// Write brush tile data into destination map tile.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint PaintTile(uint _current, uint _brush, uint _mask)
        {
            // Bits inside the mask come from the brush and bits outside keep the current value.
            // For current 0xF0, brush 0x0F, mask 0x0C, the result is 0xFC.
            return (_current & ~_mask) | (_brush & _mask);
        }

        /// <summary>
        /// Clear destination map tile data.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint EraseTile(uint _current, uint _brush, uint _mask)
        {
            // Only the masked bits are cleared; the brush value is unused and is there only to
            // match the PaintTile delegate.
            return (_current & ~_mask);
        }

        /// <summary>
        /// Checks to see if the tile coord is valid on the map
        /// </summary>
        /// <param name="_x">X position of tile coord</param>
        /// <param name="_y">Y position of tile coord</param>
        /// <param name="_mapWidth">Width of the map in tiles</param>
        /// <param name="_mapHeight">Height of the map in tiles</param>
        /// <returns>Whether or not the tile coord is valid on the map</returns>
        public static bool ValidTileCoord(int _x, int _y, int _mapWidth, int _mapHeight)
        {
            return _x >= 0 && _x < _mapWidth && _y >= 0 && _y < _mapHeight;
        }

        /// <summary>
        /// Inverse polarity of brush selection mask.
        /// </summary>
        public void InvertSelection(int _width, int _height)
        {
            // The brush first grows to cover at least _width by _height; the inversion then runs
            // over the whole brush, including any larger area it already had.
            int x = Math.Max(0, _width - 1);
            int y = Math.Max(0, _height - 1);
            ExpandMap(ref x, ref y);
            // Invert polarity.
            for (int w = 0; w < Width; ++w)
            {
                for (int h = 0; h < Height; ++h)
                {
                    m_used[w, h] = !m_used[w, h];
                }
            }
        }

        /// <summary>
        /// Copy cells from source tilemap into the brush using current selection mask
        /// </summary>
        public void UpdateSelectionFromMap(TileMap _map, bool _deleteFromMap, bool _shrinkBrush = true, bool _ignoreEmpty = true, TileMap _undoContext = null)
        {
            int x = Math.Max(0, _map.Width - 1);
            int y = Math.Max(0, _map.Height - 1);
            ExpandMap(ref x, ref y);

            // Copy from values from map into the cloned tilemap
            for (int w = 0; w < Width; ++w)
            {
                for (int h = 0; h < Height; ++h)
                {
                    // Cells outside the source map are cleared as though they were unselected.
                    if (m_used[w, h] && w < _map.Width && h < _map.Height)
                    {
                        // Copy values from map into the clone using ignore empty test
                        if (!_ignoreEmpty || _map.GetTileIndex(w, h) > 0)
                        {
                            this[w, h] = _map[w, h];
                            // Copied tiles are stored with the inherit flag off. This also sets
                            // the inherit bit in Mask.
                            InheritTile(w, h, false);
                        }
                        else
                        {
                            m_used[w, h] = false;
                        }

                        // Erasing happens whether or not the cell was copied, so empty selected
                        // cells are also zeroed in the map.
                        if (_deleteFromMap)
                        {
                            _map[w, h] = 0u; // Erase from map
                        }
                    }
                    else // This isnt used, make sure it stays clear
                    {
                        ClearTile(w, h);
                    }
                }
            }

            // shrink matrix, updating offsets in the process
            // Eg. cut selection to fit data area
            if (_shrinkBrush)
            {
                ShrinkBrush(out var dummy0, out var dummy1);
            }

            // Assigning Tiles back to itself relies on the setter's side effects to refresh the
            // display.
            _map.Tiles = _map.Tiles; // Hack to update graphics
        }

        /// <summary>
        /// Erase tilemap cells using current brush selection.
        /// </summary>
        public void DeleteSelectionFromMap(TileMap _map, TileMap? _undoContext = null)
        {
            for (int w = 0; w < Width; ++w)
            {
                for (int h = 0; h < Height; ++h)
                {
                    if (m_used[w, h] && w < _map.Width && h < _map.Height)
                    {
                        _map[w, h] = 0u;
                    }
                }
            }

            _map.Tiles = _map.Tiles; // Hack to update graphics
        }

        /// <summary>
        /// Write brush into tilemap at destination using user supplied data manipulator function.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Paint(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH, bool _throwChange = true)
        {
            ApplyToMap(_map, _destX, _destY, _sourceX, _sourceY, _sourceW, _sourceH, PaintTile, _throwChange);
        }

        /// <summary>
        /// Erase brush tilemap from destination.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Erase(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH, bool _throwChange = true)
        {
            ApplyToMap(_map, _destX, _destY, _sourceX, _sourceY, _sourceW, _sourceH, EraseTile, _throwChange);
        }

        /// <summary>
        /// Apply brush selection to destination map using operation parameter '_apply' to manipulate the data values.
        /// eg. erase or write.
        /// </summary>
        public void ApplyToMap(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH, PaintTile _apply, bool _throwChange)
        {
            // Ensure destination tilemap is large enough to hold brush selection
            int destMaxW = _destX + _sourceW;
            int destMaxH = _destY + _sourceH;
            if (_map.Width < destMaxW)
            {
                _map.AddColumns(destMaxW - _map.Width, false);
            }

            if (_map.Height < destMaxH)
            {
                _map.AddRows(destMaxH - _map.Height, false);
            }

            // Copy data
            uint[,] transform = _map.Tiles;
            for (int offsetX = 0; offsetX < _sourceW; ++offsetX)
            {
                for (int offsetY = 0; offsetY < _sourceH; ++offsetY)
                {
                    int brushSrcX = _sourceX + offsetX;
                    int brushSrcY = _sourceY + offsetY;
                    int mapDestX = _destX + offsetX;
                    int mapDestY = _destY + offsetY;

                    // Source coordinates must lie inside the brush, or indexing m_used throws.
                    if (m_used[brushSrcX, brushSrcY] && _map.CanEdit(mapDestX, mapDestY))
                    {
                        // Paint or erase
                        var current = _map[mapDestX, mapDestY];
                        var brush = m_tilemap[_sourceX + offsetX, _sourceY + offsetY];
                        // Writes go into the array returned by Tiles. With _throwChange false,
                        // nothing is assigned back and no change is thrown.
                        transform[mapDestX, mapDestY] = _apply(current, brush, Mask);
                    }
                }
            }

            if (_throwChange)
            {
                _map.Tiles = transform;
                _map.Throw_Change();
            }
        }

        /// <summary>
        /// Crop selected region for brush.
        /// </summary>
        public void ShrinkBrush(out int _xoffset, out int _yoffset)
        {
            // Calculate the bounding box needed to enclose the used arrays
            int minY = int.MaxValue; // bounding box pos y0
            int maxY = int.MinValue; // bounding box pos y1
            int minX = int.MaxValue; // bounding box pos x0
            int maxX = int.MinValue; // bounding box pos x1
            for (int w = 0; w < Width; ++w)
            {
                for (int h = 0; h < Height; ++h)
                {
                    if (m_used[w, h])
                    {
                        minX = Math.Min(minX, w);
                        maxX = Math.Max(maxX, w);
                        minY = Math.Min(minY, h);
                        maxY = Math.Max(maxY, h);
                    }
                }
            }

            // When nothing is selected, the offsets report the full brush size.
            _xoffset = Width;
            _yoffset = Height;

            // Resize the brush to the bounding box
            if (minY < Height && minX < Width)
            {
                _xoffset = minX;
                _yoffset = minY;
                bool resize = minY > 0 || minX > 0 || maxY < Height - 1 || maxX < Width - 1;
                if (resize)
                {
                    int newWidth = maxX - minX + 1;
                    int newHeight = maxY - minY + 1;
                    // A selection spanning x 2..4 gives newWidth 3, and cells from column 2 onward
                    // move to column 0.
                    m_tilemap.ResizeMap(0, 0, minX, minY, newWidth, newHeight);
                    bool[,] oldUsed = m_used;
                    m_used = new bool[newWidth, newHeight];
                    CopyUsed(oldUsed, 0, 0, minX, minY, newWidth, newHeight);
                }
            }
            else // Clear if no selection
            {
                m_tilemap = new TileMap(0, 0);
                m_used = new bool[0, 0];
            }
        }

        /// <summary>
        /// Resize brush map to accommodate more columns
        /// </summary>
        public void AddColumns(int _numColumns, bool _start)
        {
            bool[,] oldmask = m_used;
            int oldWidth = Width;
            int currentHeight = Height;
            m_used = new bool[oldWidth + _numColumns, currentHeight];
            // When columns are added at the start, the old mask shifts right by _numColumns so
            // cells keep their contents.
            CopyUsed(oldmask, _start ? _numColumns : 0, 0, 0, 0, oldWidth, currentHeight);
            // The mask is rebuilt using Width from before the tilemap grows, so the tilemap must
            // be resized last.
            m_tilemap.AddColumns(_numColumns, _start);
        }

        /// <summary>
        /// Resize brush map to accommodate more rows
        /// </summary>
        public void AddRows(int _numRows, bool _start)
        {
            bool[,] oldmask = m_used;
            int currentWidth = Width;
            int oldHeight = Height;
            m_used = new bool[currentWidth, oldHeight + _numRows];
            CopyUsed(oldmask, 0, _start ? _numRows : 0, 0, 0, currentWidth, oldHeight);
            m_tilemap.AddRows(_numRows, _start);
        }

        /// <summary>
        /// Utility function for copying chunks of the used mask.
        /// </summary>
        protected void CopyUsed(bool[,] _copy, int _destX, int _destY, int _sourceX, int _sourceY, int _numColumns, int _numRows)
        {
            for (int x = _sourceX; x < _sourceX + _numColumns; ++x)
            {
                for (int y = _sourceY; y < _sourceY + _numRows; ++y)
                {
                    m_used[_destX + (x - _sourceX), _destY + (y - _sourceY)] = _copy[x, y];
                }
            }
        }

        /// <summary>
        /// Internal to check that map area for set of cells. Ensure the map is large enough to assign to.
        /// </summary>
        protected void ExpandMap(ref int _x, ref int _y)
        {
            // A negative coordinate grows the map at the start by its magnitude; a coordinate at
            // or past the edge grows it at the end just enough to include that cell.
            if (_x < 0)
            {
                AddColumns(-_x, true);
                _x = 0;
            }
            else if (_x >= Width)
            {
                AddColumns(_x - Width + 1, false);
            }

            if (_y < 0)
            {
                AddRows(-_y, true);
                _y = 0;
            }
            else if (_y >= Height)
            {
                AddRows(_y - Height + 1, false);
            }
        }

        /// <summary>
        /// Create a fixed size brush by repeated copying of the tilemap mask.
        /// </summary>
        public void ResizeBrush(int _size)
        {
            // If size the brush up if the new size is greater than 1
            if (_size <= 1) return;

            int originalWidth = Width;
            int originalHeight = Height;
            // A 2x3 brush with _size 3 becomes 6x9, tiled with nine copies of the original, which
            // stays at the origin.
            int newWidth = originalWidth * _size;
            int newHeight = originalHeight * _size;

            // Resize the map
            AddColumns(newWidth - originalWidth, false);
            AddRows(newHeight - originalHeight, false);

            // Actually copy tiles
            for (int offsetWidth = 0; offsetWidth < _size; ++offsetWidth)
            {
                for (int offsetHeight = 0; offsetHeight < _size; ++offsetHeight)
                {
                    if (!(offsetWidth == 0 && offsetHeight == 0)) {
                        int copystartx = offsetWidth * originalWidth;
                        int copystarty = offsetHeight * originalHeight;

                        // For every tile, update the entry in the resized map
                        for (int x = 0; x < originalWidth; ++x)
                        {
                            for (int y = 0; y < originalHeight; ++y)
                            {
                                // Copy tile data
                                m_tilemap[copystartx + x, copystarty + y] = m_tilemap[x, y];

                                // Copy whether tile is used
                                m_used[copystartx + x, copystarty + y] = m_used[x, y];
                            }
                        }
                    }
                }
            }
        }

        public string GetTileIndicesString()
        {
            string theString = "";

            // Get all indices
            List<uint> usedIndices = new List<uint>(Height * Width);
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    if (IsTileUsed(x, y))
                    {
                        usedIndices.Add(GetTileIndex(x, y));
                    }
                }
            }

            // Log unique indices in sorted order
            List<uint> tileIndices = usedIndices.Distinct().ToList();
            tileIndices.Sort();

            // Runs of consecutive indices are collapsed into a range: sorted 1,2,3,7 gives "1 - 3,
            // 7".
            for (int i = 0, end = 0, count = tileIndices.Count; i < count; i = end)
            {
                end = i;

                theString += tileIndices[i];

                while ((end + 1) < count && tileIndices[end + 1] == tileIndices[end] + 1u)
                    end++;

                if (end != i)
                {
                    theString += " - " + tileIndices[end];
                }

                theString += ", ";
                end += 1;
            }

            // Removes the trailing ", "; with no used tiles the string is left empty.
            if (theString.Length > 2)
            {
                theString = theString.Remove(theString.Length - 2);
            }

            return theString;
        }

        /// <summary>
        /// Clear cell with all flags off
        /// </summary>
        public void ClearTile(int _x, int _y)
        {
            m_tilemap[_x, _y] = 0u;
            m_used[_x, _y] = false;
        }

        /// <summary>
        /// Set index property for tile with auto-resize of map/selection mask.
        /// </summary>
        public void SetTileIndex(int _x, int _y, UInt32 _value)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.SetTileIndex(_x, _y, _value);
            m_used[_x, _y] = true;
            // Each setter below marks a cell as used and adds only its own attribute bits to Mask,
            // so painting changes just the attributes that were edited.
            Mask |= 524287u;
        }

        /// <summary>
        /// Set index property for tile with auto-resize of map/selection mask.
        /// </summary>
        public void SetColourIndex(int _x, int _y, UInt32 _value)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.SetColourIndex(_x, _y, _value);
            m_used[_x, _y] = true;
            Mask |= 267911168u;
        }

        /// <summary>
        /// Set inherited property for tile with auto-resize of map/selection mask.
        /// </summary>
        public void InheritTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.InheritTile(_x, _y, _set);
            m_used[_x, _y] = true;
            Mask |= 2147483648u;
        }

        /// <summary>
        /// Set flip property for tile with auto-resize of map/selection mask.
        /// </summary>
        public void FlipTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.FlipTile(_x, _y, _set);
            m_used[_x, _y] = true;
            Mask |= 536870912u;
        }

        /// <summary>
        /// Set rotate property for tile with auto-resize of map/selection mask.
        /// </summary>
        public void RotateTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.RotateTile(_x, _y, _set);
            m_used[_x, _y] = true;
            Mask |= 1073741824u;
        }

        /// <summary>
        /// Set mirror property for tile with auto-resize of map/selection mask.
        /// </summary>
        public void MirrorTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.MirrorTile(_x, _y, _set);
            m_used[_x, _y] = true;
            Mask |= 268435456u;
        }

        // Queries

        /// <summary>
        /// Query mask state for brush cell location.
        /// </summary>
        public bool IsTileUsed(int _x, int _y)
        {
            return m_used[_x, _y];
        }

        /// <summary>
        /// Query tile index value for brush cell location.
        /// </summary>
        public UInt32 GetTileIndex(int _x, int _y)
        {
            return m_tilemap.GetTileIndex(_x, _y);
        }

        /// <summary>
        /// Query colour index value for brush cell location.
        /// </summary>
        public UInt32 GetColourIndex(int _x, int _y)
        {
            return m_tilemap.GetColourIndex(_x, _y);
        }

        /// <summary>
        /// Query inherited property for tile at cell location.
        /// </summary>
        public bool IsTileInherited(int _x, int _y)
        {
            return m_tilemap.IsTileInherited(_x, _y);
        }

        public bool IsTileFlipped(int _x, int _y)
        {
            return m_tilemap.IsTileFlipped(_x, _y);
        }

        /// <summary>
        /// Query rotate property for tile at cell location.
        /// </summary>
        public bool IsTileRotated(int _x, int _y)
        {
            return m_tilemap.IsTileRotated(_x, _y);
        }

        /// <summary>
        /// Query mirror property for tile at cell location.
        /// </summary>
        public bool IsTileMirrored(int _x, int _y)
        {
            return m_tilemap.IsTileMirrored(_x, _y);
        }
    }
}

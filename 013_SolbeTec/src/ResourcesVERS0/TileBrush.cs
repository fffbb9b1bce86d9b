/*
 * Keeps a rectangular brush for tile painting as a TileMap of tile values, a matching bool grid of
 * which cells take part, and a bit mask of which tile bits painting copies. Setters grow both
 * grids through ExpandMap before writing, mark the cell used and widen Mask.
 * UpdateSelectionFromMap fills the brush from a map, and ShrinkBrush trims it to the used cells.
 * Paint and Erase pass a per-cell combine function to ApplyToMap, which grows the target map and
 * writes only to used, editable cells. m_tilemap and m_used must always be the same size;
 * AddColumns, AddRows and ShrinkBrush keep this by resizing them together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Purpose held data which represents a "brush" in the Tile-placing editor.
    /// Description: It holds its own TileMap and a bool array keeping track of which tile is used.
    /// Therefore, it is possible to effectively paint with "holes" in the brush.
    /// </summary>
    public class TileBrush
    {
        private TileMap m_tilemap;
        /// <summary>
        /// Indexed [x, y] like m_tilemap and the same size; false cells are holes that painting
        /// skips.
        /// </summary>
        private bool[,] m_used;

        public int Width {  get { return m_tilemap.Width; } }
        public int Height { get { return m_tilemap.Height;     } }

        public bool Valid { get { return m_tilemap.Width > 0 && m_tilemap.Height > 0; } }

        /// <summary>
        /// Bits set here are taken from the brush when painting and the rest are kept from the map;
        /// a new brush starts at 0.
        /// </summary>
        [InspectableIgnore]
        public uint Mask { get; set; }

        [InspectableIgnore]
        public bool[,] SelectionMask { get { return (bool[,])m_used.Clone(); } }

        [InspectableIgnore]
        public uint this[int _x, int _y]
        {
            get { return m_tilemap[_x, _y]; }
            // ExpandMap grows the brush to fit. A negative coordinate shifts existing content
            // right or down and becomes 0, so the value lands in the new first column or row. The
            // setter also sets Mask to all bits.
            set { ExpandMap( ref _x, ref _y );
                  m_tilemap[_x, _y] = value;
                  m_used[_x, _y] = true;
                Mask = uint.MaxValue;
            }
        }

        // ============================================================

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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint PaintTile(uint _current, uint _brush, uint _mask)
        {
            // Takes masked bits from the brush and the rest from the map: current 0xAB, brush 0x12
            // and mask 0x0F give 0xA2.
            return (_current & ~_mask) | (_brush & _mask);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint EraseTile(uint _current, uint _brush, uint _mask)
        {
            // Clears the masked bits and ignores the brush value; it keeps PaintTile's signature
            // so it can be passed to ApplyToMap.
            return (_current & ~_mask);
        }

        public static bool ValidTileCoord(int _x, int _y, int _mapWidth, int _mapHeight)
        {
            return _x >= 0 && _x < _mapWidth && _y >= 0 && _y < _mapHeight;
        }

        public void InvertSelection(int _width, int _height)
        {
            // Expand the map to cover the given size
            int maxWidth = Math.Max(0, _width - 1);
            // Grows the brush so that cell (_width - 1, _height - 1) fits, so a 4 by 3 request
            // calls ExpandMap with 3 and 2. The flip below then marks every newly added cell as
            // used.
            int maxHeight = Math.Max(0, _height - 1);
            ExpandMap( ref maxWidth, ref maxHeight);
            
            for (int i = 0; i < Width; ++i)
            {
                for (int j = 0; j < Height; ++j)
                {
                    m_used[i, j] = !m_used[i, j];
                }
            }
        }

        /// <summary>
        /// Treats the current m_used as the selection, with the brush origin at the map origin.
        /// </summary>
        public void UpdateSelectionFromMap(TileMap _map, bool _deleteFromMap, bool _shrinkBrush = true, bool _ignoreEmpty = true, TileMap _undoContext = null)
        {
            // Expand the map to cover the whole tilemap
            int maxWidth = Math.Max(0, _map.Width - 1);
            int maxHeight = Math.Max(0, _map.Height - 1);
            ExpandMap(ref maxWidth, ref maxHeight);
            
            // Straight copy of the tilemap
            for (int xx = 0; xx < Width; xx++)
            {
                for (int yy = 0; yy < Height; yy++)
                {
                    if (m_used[xx, yy] && xx < _map.Width && yy < _map.Height)
                    {
                        // A tile index of 0 counts as empty, and such a cell is dropped from the
                        // selection instead of being copied.
                        if (_ignoreEmpty && _map.GetTileIndex(xx, yy) == 0)
                        {
                            m_used[xx, yy] = false;
                        }
                        else
                        {
                            // The indexer sets Mask to all bits; InheritTile is then called with
                            // false on the copied cell.
                            this[xx, yy] = _map[xx, yy];

                            InheritTile( xx, yy, false );
                        }
                        
                        // Selected cells are zeroed in the map even when they were dropped as
                        // empty.
                        if (_deleteFromMap)
                        {
                            _map[xx, yy] = 0;
                        }
                    }
                    else
                    {
                        // Cells outside the selection or beyond the map are zeroed and unmarked.
                        ClearTile(xx, yy);
                    }
                }
            }
            

            if (_shrinkBrush)
            {
                ShrinkBrush(out _, out _);
            }

            // Assigns Tiles back to itself so the TileMap.Tiles setter runs after the in-place
            // edits.
            _map.Tiles = _map.Tiles;
        }

        public void DeleteSelectionFromMap(TileMap _map, TileMap _undoContext = null)
        {
            // Zeroes every map cell under a used brush cell, with the brush origin at the map
            // origin; brush cells beyond the map are ignored.
            for (int xx = 0; xx < Width; xx++)
            {
                for (int yy = 0; yy < Height; yy++)
                {
                    if (m_used[xx, yy] && xx < _map.Width && yy < _map.Height)
                    {
                        _map[xx, yy] = 0;
                    }
                }
            }

            _map.Tiles = _map.Tiles;
        }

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

        public void ApplyToMap(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH, PaintTile _apply, bool _throwChange)
        {
            // Bottom-right destination cell: destination 5 and width 3 give 7, so a 6-column map
            // gains 2 columns at its end.
            int setX = _destX + _sourceW - 1;
            int setY = _destY + _sourceH - 1;

            // Stretch the canvas if needs be
            if (_map.Width <= setX)
            {
                // insert the extra columns!
                _map.AddColumns(setX - _map.Width + 1, false);
            }
            if (_map.Height <= setY)
            {
                // insert the extra rows!
                _map.AddRows(setY - _map.Height + 1, false);
            }
            
            // Writes go into this array while current values are read through the map's indexer;
            // when _throwChange is false, the Tiles setter and Throw_Change are not called here.
            uint[,] currentMap = _map.Tiles;
            
            for (int ww = 0; ww < _sourceW; ww++)
            {
                for (int hh = 0; hh < _sourceH; hh++)
                {
                    int sourceX = _sourceX + ww;
                    int sourceY = _sourceY + hh;
                    
                    int destX = _destX + ww;
                    int destY = _destY + hh;

                    if (m_used[sourceX, sourceY] && _map.CanEdit(destX, destY))
                    {
                        uint currentTile =  _map[destX, destY];
                        uint brushTile = m_tilemap[ _sourceX + ww,  _sourceY + hh];

                        currentMap[destX, destY] = _apply(currentTile, brushTile, Mask);
                    }
                }
            }

            if (_throwChange)
            {
                _map.Tiles = currentMap;
                _map.Throw_Change();
            }
        }

        /// <summary>
        /// Crops the brush to the bounding box of its used cells. The out values are the left and
        /// top of that box, or Width and Height when no cell is used, and the brush is then emptied
        /// to 0 by 0. In a 5 by 5 brush with cells (1,2) and (3,2) used, the box is 3 by 1 and the
        /// offsets are 1 and 2.
        /// </summary>
        public void ShrinkBrush(out int _xoffset, out int _yoffset)
        {
            int top = Int32.MaxValue;
            int bottom = Int32.MinValue;
            int left = Int32.MaxValue;
            int right = Int32.MinValue;

            for (int xx = 0; xx < Width; xx++)
            {
                for (int yy = 0; yy < Height; yy++)
                {
                    if (m_used[xx, yy])
                    {
                        left = Math.Min(left, xx);
                        right = Math.Max(right, xx);
                        top = Math.Min(top, yy);
                        bottom = Math.Max(bottom, yy);
                    }
                }
            }

            _xoffset = Width;
            _yoffset = Height;

            // With no used cell, top and left keep Int32.MaxValue and this check fails.
            if (top < Height && left < Width)
            {
                _xoffset = left;
                _yoffset = top;

                // Skips the resize when the box already fills the whole brush.
                if (top > 0 || left > 0 || bottom < Height - 1 || right < Width - 1)
                {
                    int shrunkWidth = right - left + 1;
                    int shrunkHeight = bottom - top + 1;

                    // Resizes m_tilemap to the box, using the same left and top source offsets as
                    // the CopyUsed call below.
                    m_tilemap.ResizeMap(0, 0, left, top, shrunkWidth, shrunkHeight);

                    bool[,] copy = m_used;
                    m_used = new bool[shrunkWidth, shrunkHeight];
                    CopyUsed(copy, 0, 0, left, top, shrunkWidth, shrunkHeight);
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
            // Width and Height read from m_tilemap, so they are captured before m_tilemap grows.
            // With _start set, old cells shift right by _numColumns; new cells are unused.
            bool[,] copy = m_used;
            int w = Width;
            int h = Height;

            m_used  = new bool[w + _numColumns, h];
            CopyUsed(copy, _start ? _numColumns : 0, 0, 0, 0, w, h);

            m_tilemap.AddColumns(_numColumns, _start);
        }

        public void AddRows(int _numRows, bool _start)
        {
            bool[,] copy = m_used;
            int w = Width;
            int h = Height;

            m_used  = new bool[w, h + _numRows];
            CopyUsed(copy, 0, _start ? _numRows : 0, 0, 0, w, h);

            m_tilemap.AddRows(_numRows, _start);
        }

        /// <summary>
        /// Copies a _numColumns by _numRows block starting at (_sourceX, _sourceY) in _copy into
        /// m_used at (_destX, _destY).
        /// </summary>
        protected void CopyUsed(bool[,] _copy, int _destX, int _destY, int _sourceX, int _sourceY, int _numColumns, int _numRows)
        {
            for (int xx = _sourceX; xx < _sourceX + _numColumns; xx++)
            {
                for (int yy = _sourceY; yy < _sourceY + _numRows; yy++)
                {
                    m_used[_destX + (xx - _sourceX), _destY + (yy - _sourceY)] = _copy[xx, yy];
                }
            }
        }

        /// <summary>
        /// A negative coordinate adds that many columns or rows at the start and becomes 0: x = -2
        /// adds two columns and sets x to 0. A coordinate past the end grows the brush at the end
        /// and stays unchanged.
        /// </summary>
        protected void ExpandMap(ref int _x, ref int _y)
        {
            // Expand the map if necessary!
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
        /// Repeats the brush _size times in each direction, so a 2 by 3 brush with size 3 becomes 6
        /// by 9 holding 9 copies; sizes of 1 or less change nothing.
        /// </summary>
        public void ResizeBrush(int _size)
        {
            if (_size <= 1)
            {
                return;
            }

            int w = Width;
            int h = Height;
            
            int newW = w * _size;
            int newH = h * _size;
            
            AddColumns(newW - w, false);
            AddRows(newH - h, false);

            for(int ww = 0; ww < _size; ww++)
            {
                for(int hh = 0; hh < _size; hh++)
                {
                    if (ww == 0 && hh == 0)
                    {
                        continue;
                    }

                    int offsetX =   ww * w;
                    int offsetY = hh * h;

                    for (int i = 0; i < w; i++)
                    {
                        for (int j = 0; j < h; j++)
                        {
                            this.m_tilemap[offsetX + i, offsetY + j] = this.m_tilemap[i, j];
                            this.m_used[offsetX + i, offsetY + j] = this.m_used[i, j];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the distinct tile indices of used cells in ascending order, collapsing consecutive
        /// runs: 1, 2, 3, 5, 7, 8 give "1 - 3, 5, 7 - 8". A brush with no used cells gives an empty
        /// string.
        /// </summary>
        public string GetTileIndicesString()
        {
            string indices = "";

            List<uint> tileData = new List<uint>(Height * Width);
            for (int yy = 0; yy < Height; yy++)
            {
                for (int xx = 0; xx < Width; xx++)
                {
                    if (IsTileUsed(xx, yy))
                    {
                        tileData.Add(GetTileIndex(xx, yy));
                    }
                }
            }

            List<uint> indicesList = tileData.Distinct().ToList();
            indicesList.Sort();

            int xIndex = 0;
            int yIndex;
            int length = indicesList.Count;
            while (xIndex < length)
            {
                
                yIndex = xIndex;

                indices += indicesList[xIndex].ToString();
                
                
                while(yIndex + 1 < length && indicesList[yIndex + 1] == indicesList[yIndex] + 1)
                {
                    ++yIndex;
                }

                if (yIndex != xIndex)
                {
                    indices += " - " + indicesList[yIndex].ToString();
                }

                indices += ", ";

                xIndex = yIndex + 1;
            }

            // Removes the trailing ", " left by the last entry.
            if (indices.Length > 2)
            {
                indices = indices.Remove(indices.Length - 2);
            }

            return indices;
        }

        public void ClearTile(int _x, int _y)
        {
            // Does not expand the brush or change Mask.
            m_tilemap[_x, _y] = 0;
            m_used[_x, _y] = false;
        }

        public void SetTileIndex(int _x, int _y, uint _value)
        {
            ExpandMap( ref _x, ref _y );
            m_tilemap.SetTileIndex(_x, _y, _value);
            m_used[_x, _y] = true;
            // Each attribute setter ORs its own fixed bits into Mask, so later painting also
            // copies those bits from the brush, on top of any bits already set.
            Mask |= 0x7FFFF;
        } 
        
        public void SetColourIndex(int _x, int _y, uint _value)
        {
            ExpandMap( ref _x, ref _y );
            m_tilemap.SetColourIndex(_x, _y, _value);
            m_used[_x, _y] = true;
            Mask |= 0xFF80000;
        } 
        
        public void InheritTile(int _x, int _y, bool _set)
        {
            ExpandMap( ref _x, ref _y );
            m_tilemap.InheritTile(_x, _y, _set);
            m_used[_x, _y] = true;
            Mask |= 0x80000000;
        }
        
        public void FlipTile(int _x, int _y, bool _set)
        {
            ExpandMap( ref _x, ref _y );
            m_tilemap.FlipTile(_x, _y, _set);
            m_used[_x, _y] = true;
            Mask |= 0x20000000;
        }
        
        public void RotateTile(int _x, int _y, bool _set)
        {
            ExpandMap( ref _x, ref _y );
            m_tilemap.RotateTile(_x, _y, _set);
            m_used[_x, _y] = true;
            Mask |= 0x40000000;
        }
        
        public void MirrorTile(int _x, int _y, bool _set)
        {
            ExpandMap( ref _x, ref _y );
            m_tilemap.MirrorTile(_x, _y, _set);
            m_used[_x, _y] = true;
            Mask |= 0x10000000;
        } 

        public bool IsTileUsed(int _x, int _y)
        {
            // Unlike the setters this does not expand the brush, so a coordinate outside it throws
            // IndexOutOfRangeException.
            return m_used[_x, _y];
        }

        public uint GetTileIndex(int _x, int _y)
        {
            return m_tilemap.GetTileIndex( _x, _y );
        }

        public uint GetColourIndex(int _x, int _y)
        {
            return m_tilemap.GetColourIndex( _x, _y );
        }

        public bool IsTileInherited(int _x, int _y)
        {
            return m_tilemap.IsTileInherited(_x ,_y );
        }

        public bool IsTileFlipped(int _x, int _y)
        {
            return m_tilemap.IsTileFlipped( _x, _y );
        }

        public bool IsTileRotated(int _x, int _y)
        {
            return m_tilemap.IsTileRotated( _x, _y );
        }

        public bool IsTileMirrored(int _x, int _y)
        {
            return m_tilemap.IsTileMirrored( _x, _y );
        }
    }
}

/*
 * Holds a rectangular selection of tile values that can be copied out of a TileMap, edited, and
 * painted or erased back into one. Tile values live in m_tilemap, and the parallel m_used grid
 * marks which cells are selected; each resize rebuilds both so their sizes match. Mask holds the
 * bits of a tile value that painting may change: each setter ORs in the bits it touched, and the
 * indexer setter opens all of them. Writes outside the brush grow it through ExpandMap, while
 * ApplyToMap grows the target map to fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SolbeTec.Inspector23;



namespace SolbeTec.ResourcesNOV23
{
  public class TileBrush
  {
    #region Properties

    public int Width
    {
      get {
        return m_tilemap.Width;
      }
    }
    public int Height
    {
      get {
        return m_tilemap.Height;
      }
    }
    public bool Valid
    {
      get {
        return m_tilemap.Width > 0 && m_tilemap.Height > 0;
      }
    }

    /// <summary>
    /// Bit mask passed to the paint and erase functions; only bits set here are written into the
    /// target map.
    /// </summary>
    [InspectableIgnore]
    public uint Mask { get; set; }

    [InspectableIgnore]
    public bool[,] SelectionMask
    {
      get {
        return (bool[,])m_used.Clone();
      }
    }
    #endregion

    #region Construction
    /// <summary>
    /// A new brush has no cells selected and a mask of 0, so painting it leaves every map tile
    /// unchanged until a setter widens Mask.
    /// </summary>
    public TileBrush(int _width, int _height)
    {
      m_tilemap = new TileMap(_width, _height);
      m_used    = new bool[_width, _height];
      Mask      = 0;
    }
    public TileBrush(TileBrush _copy)
    {
      m_tilemap = new TileMap(_copy.m_tilemap);
      m_used    = (bool[,])_copy.m_used.Clone();
      Mask      = _copy.Mask;
    }
    #endregion

    #region Tile Operations
    /// <summary>
    /// Keeps the unmasked bits of the current tile and takes the masked bits from the brush, e.g.
    /// current 0x12, brush 0x05 and mask 0x0F give 0x10 | 0x05 = 0x15.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint PaintTile(uint _current, uint _brush, uint _mask)
    {
      return (_current & ~_mask) | (_brush & _mask);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint EraseTile(uint _current, uint _brush, uint _mask)
    {
      return _current & ~_mask;
    }

    public static bool ValidTileCoord(int _x, int _y, int _mapWidth, int _mapHeight)
    {
      return _x >= 0 && _x < _mapWidth && _y >= 0 && _y < _mapHeight;
    }

    /// <summary>
    /// Grows the brush to at least _width by _height, then flips the selection of every cell in the
    /// whole brush, which may be larger than the requested size.
    /// </summary>
    public void InvertSelection(int _width, int _height)
    {
      int brushMaxX = Math.Max(0, _width  - 1);
      int brushMaxY = Math.Max(0, _height - 1);
      ExpandMap(ref brushMaxX, ref brushMaxY);

      for (int x = 0; x < Width; x++)
      {
        for (int y = 0; y < Height; y++)
        {
          m_used[x, y] = !m_used[x, y];
        }
      }
    }

    /// <summary>
    /// Grows the brush to cover the map, then copies each selected in-map cell whose tile index is
    /// non-zero (or any such cell when _ignoreEmpty is false); empty ones are deselected, and
    /// unselected or out-of-map cells are cleared.
    /// </summary>
    public void UpdateSelectionFromMap(TileMap _map, bool _deleteFromMap, bool _shrinkBrush = true, bool _ignoreEmpty = true, TileMap _undoContext = null)
    {
      int brushMaxX = Math.Max(0, _map.Width  - 1);
      int brushMaxY = Math.Max(0, _map.Height - 1);
      ExpandMap(ref brushMaxX, ref brushMaxY);

      for (int x = 0; x < Width; x++)
      {
        for (int y = 0; y < Height; y++)
        {
          if (m_used[x, y] && x < _map.Width && y < _map.Height)
          {
            if (!_ignoreEmpty || _map.GetTileIndex(x, y) > 0)
            {
              // The indexer setter sets Mask to all bits, so the copied brush repaints whole tile
              // values.
              this[x, y] = _map[x, y];
              InheritTile(x, y, false);
            }
            else
            {
              m_used[x, y] = false;
            }

            // Runs for every selected in-map cell, including ones just deselected for being empty.
            if (_deleteFromMap)
            {
              _map[x, y] = 0;
            }
          }
          else
          {
            ClearTile(x, y);
          }
        }
      }

      // The offsets are discarded; the brush is cropped to its selected cells, or reset to 0 by 0
      // if none remain.
      if (_shrinkBrush)
        ShrinkBrush(out _, out _);

      _map.Tiles = _map.Tiles;
    }

    /// <summary>
    /// Treats brush coordinates as map coordinates and skips selected cells beyond the map.
    /// </summary>
    public void DeleteSelectionFromMap(TileMap _map, TileMap _undoContext = null)
    {
      for (int x = 0; x < Width; x++)
      {
        for (int y = 0; y < Height; y++)
        {
          if (m_used[x, y] && x < _map.Width && y < _map.Height)
          {
            _map[x, y] = 0; //assignment changes size to fit brush inside!
          }
        }
      }
      _map.Tiles = _map.Tiles;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Paint(TileMap _map, int _destX, int _destY,
                      int _sourceX, int _sourceY, int _sourceW, int _sourceH, bool _throwChange = true)
    {
      ApplyToMap(_map, _destX, _destY, _sourceX, _sourceY, _sourceW, _sourceH, PaintTile, _throwChange);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Erase(TileMap _map, int _destX, int _destY,
                      int _sourceX, int _sourceY, int _sourceW, int _sourceH, bool _throwChange = true)
    {
      ApplyToMap(_map, _destX, _destY, _sourceX, _sourceY, _sourceW, _sourceH, EraseTile, _throwChange);
    }

    /// <summary>
    /// Combines each selected, editable brush cell in the source rectangle with the map cell at the
    /// matching offset from (_destX, _destY) through _apply and Mask; the source rectangle must lie
    /// inside the brush, since brush coordinates are not range-checked.
    /// </summary>
    public void ApplyToMap(TileMap _map, int _destX, int _destY,
                           int _sourceX, int _sourceY, int _sourceW, int _sourceH, PaintTile _apply, bool _throwChange)
    {
      // actually apply to the map

      int mapMaxX = _destX + _sourceW;
      // The map grows only to the right and downward: destX 3 with sourceW 4 on a 5-wide map gives
      // mapMaxX 7, so 2 columns are added at the end.
      int mapMaxY = _destY + _sourceH;

      // expand map if necessary
      if (_map.Width < mapMaxX)
      {
        _map.AddColumns(mapMaxX - _map.Width, false);
      }
      if (_map.Height < mapMaxY)
      {
        _map.AddRows(mapMaxY - _map.Height, false);
      }

      uint[,] tiles = _map.Tiles;
      for (int localX = 0; localX < _sourceW; localX++)
      {
        for (int localY = 0; localY < _sourceH; localY++)
        {
          int brushX = _sourceX + localX;
          int brushY = _sourceY + localY;
          int mapX   = _destX   + localX;
          int mapY   = _destY   + localY;

          // paint brush OVER tile in map
          if (m_used[brushX, brushY] && _map.CanEdit(mapX, mapY))
          {
            uint current = _map[mapX, mapY];
            uint brush   = m_tilemap[_sourceX + localX, _sourceY + localY];
            tiles[mapX, mapY] = _apply(current, brush, Mask);
          }
        }
      }

      // Only here is the array assigned back to the map and a change raised under the name
      // ApplyToMap.
      if (_throwChange)
      {
        // update map
        _map.Tiles = tiles;

        _map.Throw_Change("ApplyToMap");
      }

    }
    #endregion

    #region Shrink Methods

    /// <summary>
    /// Crops the brush to the bounding box of its selected cells and reports the box's left and top
    /// edges as offsets. In a 5 by 4 brush with only (2,1) and (3,2) selected, the box spans x 2 to
    /// 3 and y 1 to 2, so the brush becomes 2 by 2 with offsets (2, 1).
    /// </summary>
    public void ShrinkBrush(out int _xoffset, out int _yoffset)
    {
      int topEdge    = int.MaxValue;
      int bottomEdge = int.MinValue;
      int leftEdge   = int.MaxValue;
      int rightEdge  = int.MinValue;

      for (int x = 0; x < Width; x++)
      {
        for (int y = 0; y < Height; y++)
        {
          if (m_used[x, y])
          {
            leftEdge   = Math.Min(leftEdge,   x);
            rightEdge  = Math.Max(rightEdge,  x);
            topEdge    = Math.Min(topEdge,    y);
            bottomEdge = Math.Max(bottomEdge, y);
          }
        }
      }

      _xoffset = Width;
      _yoffset = Height;

      // The edges keep their int.MaxValue start values when no cell is selected, so this test
      // fails only for an empty selection.
      if (topEdge < Height && leftEdge < Width)
      {
        _xoffset = leftEdge;
        _yoffset = topEdge;

        if (topEdge > 0 || leftEdge > 0 || bottomEdge < Height - 1 || rightEdge < Width - 1)
        {
          int newWidth  = rightEdge  - leftEdge + 1;
          int newHeight = bottomEdge - topEdge  + 1;

          m_tilemap.ResizeMap(0, 0, leftEdge, topEdge, newWidth, newHeight);

          bool[,] oldUsed = m_used;
          m_used = new bool[newWidth, newHeight];

          CopyUsed(oldUsed, 0, 0, leftEdge, topEdge, newWidth, newHeight);
        }
      }
      else //brush is empty
      {
        // The offsets stay at the old Width and Height for an empty brush.
        m_tilemap = new TileMap(0, 0);
        m_used    = new bool[0, 0];
      }
    }
    #endregion

    #region Transforms
    /// <summary>
    /// Width and Height come from m_tilemap, so the old sizes must be read and the selection copied
    /// before the tile map is resized; with _start the old cells shift right by _numColumns.
    /// </summary>
    public void AddColumns(int _numColumns, bool _start)
    {
      bool[,] oldMask   = m_used;
      int     oldWidth  = Width;
      int     oldHeight = Height;
      m_used = new bool[oldWidth + _numColumns, oldHeight];
      CopyUsed(oldMask, _start ? _numColumns : 0, 0, 0, 0, oldWidth, oldHeight);

      m_tilemap.AddColumns(_numColumns, _start);
    }
    public void AddRows(int _numRows, bool _start)
    {
      bool[,] oldMask   = m_used;
      int     oldWidth  = Width;
      int     oldHeight = Height;
      m_used = new bool[oldWidth, oldHeight + _numRows];
      CopyUsed(oldMask, 0, _start ? _numRows : 0, 0, 0, oldWidth, oldHeight);

      m_tilemap.AddRows(_numRows, _start);
    }
    #endregion

    #region Low Level Ops
    /// <summary>
    /// Copies a _numColumns by _numRows block from _copy at (_sourceX, _sourceY) into m_used at
    /// (_destX, _destY); m_used must already be the destination array.
    /// </summary>
    protected void CopyUsed(bool[,] _copy, int _destX, int _destY,
                            int _sourceX, int _sourceY, int _numColumns, int _numRows)
    {
      for (int i = _sourceX; i < _sourceX + _numColumns; i++)
      {
        for (int j = _sourceY; j < _sourceY + _numRows; j++)
        {
          m_used[_destX + (i - _sourceX), _destY + (j - _sourceY)] = _copy[i, j];
        }
      }
    }
    /// <summary>
    /// A negative coordinate adds cells at the start and becomes 0, shifting every existing cell,
    /// e.g. _x = -2 adds 2 columns in front. A coordinate at or past the edge adds just enough at
    /// the end, e.g. _x = Width + 1 adds 2 columns.
    /// </summary>
    protected void ExpandMap(ref int _x, ref int _y)
    {
      // X
      if (_x < 0)
      {
        AddColumns(-_x, true);
        _x = 0;
      }
      else if (_x >= Width)
      {
        AddColumns(_x - Width + 1, false);
      }

      // Y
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
    #endregion

    #region Map Coordinate Ops
    //takes a brush array and copies it multiple times to fill the size of the array,
    //used when bulk copying a brush to a map
    public void ResizeBrush(int _size)
    {
      // Sizes of 1 or less leave the brush unchanged; a 2 by 3 brush with _size 3 becomes 6 by 9,
      // and the base block is copied into the other 8 positions.
      if (_size > 1)
      {
        int width  = Width;
        int height = Height;

        int endWidth  = width  * _size;
        int endHeight = height * _size;

        AddColumns(endWidth  - width,  false);
        AddRows   (endHeight - height, false);

        for (int i = 0; i < _size; i++)
        {
          for (int j = 0; j < _size; j++)
          {
            if (i != 0 || j != 0)
            {
              int xOffset = i * width;
              int yOffset = j * height;

              for (int x = 0; x < width; x++)
              {
                for (int y = 0; y < height; y++)
                {
                  m_tilemap[xOffset + x, yOffset + y] = m_tilemap[x, y];

                  //inherit the selection of the base tiles
                  m_used[xOffset + x, yOffset + y] = m_used[x, y];
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Lists the distinct tile indices of selected cells, sorted and with consecutive runs joined,
    /// e.g. indices 3, 4, 5 and 7 give "3 - 5, 7".
    /// </summary>
    public string GetTileIndicesString()
    {
      string s = "";

      List<uint> indices = new List<uint>(Height * Width);

      for (int y = 0; y < Height; y++)
      {
        for (int x = 0; x < Width; x++)
        {
          if (IsTileUsed(x, y))
            indices.Add(GetTileIndex(x, y));
        }
      }

      //Some cleanup
      List<uint> indicesOrdered = indices.Distinct().ToList();

      indicesOrdered.Sort();

      int i = 0;
      int j = 0;
      int p = indicesOrdered.Count;

      while (i < p)
      {
        j = i;			// store j = where sequence starts

        //add a number to the string
        s += indicesOrdered[i];

        //advance j to end of range
        while (j + 1 < p && indicesOrdered[j + 1] == indicesOrdered[j] + 1)
          j++;

        //we have a range {i to j} if j is more than where we started
        if (j != i)
        {
          s += " - ";
          s += indicesOrdered[j];
        }

        //done processing range i to j.  Go to next range j+1 to ...
        // if j went through 3,4,5
        // we should check 6, so set i = 6
        i = j + 1;

        //write range separator
        s += ", ";
      }

      //clip last ", "
      if (s.Length > 2)
      {
        s = s.Remove(s.Length - 2);
      }

      return s;
    }
    #endregion

    #region Tile Data
    /// <summary>
    /// Does not grow the brush, so the coordinates must already be inside it.
    /// </summary>
    public void ClearTile(int _x, int _y)
    {
      m_tilemap[_x, _y] = 0;
      m_used[_x, _y]    = false;
    }

    /// <summary>
    /// Grows the brush if needed, stores the index, selects the cell and adds the index bits to
    /// Mask so painting will write them; the other tile setters below follow the same steps with
    /// their own bits.
    /// </summary>
    public void SetTileIndex(int _x, int _y, uint _value)
    {
      ExpandMap(ref _x, ref _y);
      m_tilemap.SetTileIndex(_x, _y, _value);
      m_used[_x, _y] = true;
      Mask          |= 0x0007FFFFu;
    }
    public void SetColourIndex(int _x, int _y, uint _value)
    {
      ExpandMap(ref _x, ref _y);
      m_tilemap.SetColourIndex(_x, _y, _value);
      m_used[_x, _y] = true;
      Mask          |= 0x0FF80000u;
    }
    public void InheritTile(int _x, int _y, bool _set)
    {
      ExpandMap(ref _x, ref _y);
      m_tilemap.InheritTile(_x, _y, _set);
      m_used[_x, _y] = true;
      Mask          |= 0x80000000u;
    }
    public void FlipTile(int _x, int _y, bool _set)
    {
      ExpandMap(ref _x, ref _y);
      m_tilemap.FlipTile(_x, _y, _set);
      m_used[_x, _y] = true;
      Mask          |= 0x20000000u;
    }
    public void RotateTile(int _x, int _y, bool _set)
    {
      ExpandMap(ref _x, ref _y);
      m_tilemap.RotateTile(_x, _y, _set);
      m_used[_x, _y] = true;
      Mask          |= 0x40000000u;
    }
    public void MirrorTile(int _x, int _y, bool _set)
    {
      ExpandMap(ref _x, ref _y);
      m_tilemap.MirrorTile(_x, _y, _set);
      m_used[_x, _y] = true;
      Mask          |= 0x10000000u;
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

    #region Operators
    [InspectableIgnore]
    public uint this[int _x, int _y]
    {
      get {
        return m_tilemap[_x, _y];
      }

      // Sets Mask to all bits for the whole brush, not just this cell, overriding any narrower
      // mask built by the setters above.
      set {
        ExpandMap(ref _x, ref _y);

        m_tilemap[_x, _y] = value;
        m_used[_x, _y]   = true;
        Mask             = 0xffffffff;
      }
    }
    #endregion

    private TileMap  m_tilemap;
    /// <summary>
    /// Selection flags indexed [x, y]; the resize methods rebuild it alongside m_tilemap so the two
    /// sizes match.
    /// </summary>
    private bool[,] m_used;
  }
}

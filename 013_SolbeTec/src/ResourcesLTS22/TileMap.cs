using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SolbeTec.Inspector23LTS22;
using SolbeTec.ResourcesLTS22.Compression.RLE;

namespace SolbeTec.ResourcesLTS22
{
  /// <summary>
  /// Each cell is one uint. The tile index sits in the low bits and the colour index starts at bit
  /// 19. The top four bits are the Mirror (28), Flip (29), Rotate90 (30) and Inherit (31) flags.
  /// </summary>
  [DataContract]
  public class TileMap : IChangeable
  {
    public const int TileBit_Inherit = 31;
    public const int TileBit_Flip = 29;
    public const int TileBit_Mirror = 28;
    public const int TileBit_Rotate90 = 30;
    public const int TileBit_TileIndex = 0;
    public const int TileBit_ColourIndex = 19;

    /// <summary>
    /// With 19 bits the largest tile index is (1 &lt;&lt; 19) - 1 = 524287.
    /// </summary>
    public const int TileBitRange_TileIndex = 19; // 19 bits = 524287
    public const int TileBitRange_ColourIndex = (19 - 10); // 9 bits = 512 values

    /// <summary>
    /// SetTileIndex clamps to this value before it stores, so a larger index never spills into the
    /// higher bits.
    /// </summary>
    public const uint TileMaxValue_TileIndex = (1 << TileBitRange_TileIndex) - 1; // 0x0007ffff
    /// <summary>
    /// 9 bits give a largest colour index of (1 &lt;&lt; 9) - 1 = 511.
    /// </summary>
    public const uint TileMaxValue_ColourIndex = (1 << TileBitRange_ColourIndex) - 1;

    public const uint TileBitMask_Inherit = 0x80000000;
    public const uint TileBitMask_Flip = 0x20000000;
    public const uint TileBitMask_Mirror = 0x10000000;
    public const uint TileBitMask_Rotate90 = 0x40000000;
    public const uint TileBitMask_TileIndex = TileMaxValue_TileIndex; // 0x0007ffff
    /// <summary>
    /// 511 shifted left by 19 gives 0x0ff80000, which covers bits 19 to 27 and stays below the flag
    /// bits.
    /// </summary>
    public const uint TileBitMask_ColourIndex = TileMaxValue_ColourIndex << TileBit_ColourIndex; // 0x0ff80000
    public const uint TileBitMask_All = 0xffffffff;

    // Data Serialise
    [DataMember(EmitDefaultValue = false)] 
    private int           TileDataFormat;

    [DataMember]
    private int           SerialiseWidth;
    [DataMember]
    private int           SerialiseHeight;
    [DataMember(EmitDefaultValue = false)] 
    private uint[]        TileSerialiseData;
    [DataMember(EmitDefaultValue = false)]
    private int[]         TileCompressedData;
    
    /// <summary>
    /// Holds the live grid. The serialised fields above are only filled while saving or loading.
    /// </summary>
    private uint[,]        m_tiles;

    /// <summary>
    /// Cached Tile data. Indexed as [x,y], with 0,0 at the top left of the image.
    /// </summary>
    [InspectableIgnore]
    public uint[,]        Tiles
    {
      get { return m_tiles; }
      // Assigning a whole new grid always raises a change notification, even when it is the same
      // array.
      set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref m_tiles, this, nameof(Tiles), true); }
    }

    [InspectableIgnore]
    [UndoDisable]
    public uint this[int _x, int _y]
    {
      get
      {
        return m_tiles[_x,_y];
      }
      set
      {
        // Writes outside the edit mask are dropped without a notification, so callers cannot tell
        // that the write was ignored.
        if (CanEdit(_x, _y))
        {
          m_tiles[_x, _y] = value;
          OnChange?.Invoke(this);
        }
      }
    }
    /// <summary>
    /// Width and Height come from the array itself, so they are always right after a resize or
    /// restore.
    /// </summary>
    public int Width { get { return m_tiles.GetLength(0); } }
    public int Height { get { return m_tiles.GetLength(1); } }

    [InspectableIgnore]
    public bool[,]        EditMask { get; set; }

    //events
    public event TileMapChanged OnChange;
    public event TileMapRestored OnRestore;
    public event TileMapSizeIncreased OnSizeIncrease;
    public event TileMapSizeDecreased OnSizeDecrease;

    private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

    //constructors
    /// <summary>
    /// Constructs a new tile map with the given width and height.
    /// </summary>
    /// <param name="_width"></param>
    /// <param name="_height"></param>
    public TileMap(int _width, int _height)
    {
      // A new map starts with every cell at zero: tile 0, colour 0, no flags.
      m_tiles = new uint[_width, _height];
    }
    public TileMap(TileMap _copy)
    {
      // The grid is cloned so that edits to this map never reach the copied map.
      m_tiles = (uint[,])_copy.m_tiles.Clone();
    }
    public TileMap(uint[,] _data)
    {
      m_tiles = (uint[,])_data.Clone();
    }

    [JsonConstructor]
    private TileMap()
    {
    }

    public Guid UndoActionId { get; set; }

    public void Restore(uint[,] _restoretiles, object _userData)
    {
        // Restore swaps in a clone and raises only OnRestore, not OnChange. Listeners must handle
        // both events.
        m_tiles = (uint[,])_restoretiles.Clone();
        OnRestore?.Invoke(this, _userData);
    }

    /// <summary>
    /// Grows the map so that a brush of the given size placed at (_x, _y) fits.
    /// </summary>
    public void AdjustToZero(int _x, int _y, int _brushWidth, int _brushHeight)
    {
      // Adjust tilemap if the x and y value means some tiles are off the corner
      int first_column = 0;
      int first_row = 0;
      int width = Width;
      int height = Height;
      bool resized = false;
      if (_x < 0)
      {
        // Offset tiles to the right
        first_column = -_x;
        // Expand grid width by same amount tiles are off the corner.
        width = Math.Max(Width + first_column, _brushWidth);
        resized = true;
      }
      else if (_x + _brushWidth >= Width)
      {
        // Expand grid width so the tile fits
        width = _x + _brushWidth;
        resized = true;
      }
      if (_y < 0)
      {
        // Offset tiles down
        first_row = -_y;
        // Expand grid height by same amount tiles are off the corner.
        height = Math.Max(Height + first_row, _brushHeight);
        resized = true;
      }
      else if (_y + _brushHeight >= Height)
      {
        // Expand grid height so the tile fits
        height = _y + _brushHeight;
        resized = true;
      }
      if (resized)
        ResizeMap(first_column, first_row, 0, 0, width, height);
    }

    /// <summary>
    /// Old tiles from (_firstCopiedColumn, _firstCopiedRow) onward land at (_initialColumns,
    /// _initialRows) in the new grid. Cells that are not copied stay zero.
    /// </summary>
    public void ResizeMap(int _initialColumns, int _initialRows, int _firstCopiedColumn, int _firstCopiedRow, int _newWidth, int _newHeight)
    {
      // The old grid must be kept before m_tiles is replaced, because CopyMap reads from it and
      // writes into the new m_tiles.
      var currTiles = m_tiles;
      m_tiles = new uint[_newWidth, _newHeight];

      CopyMap(currTiles, _initialColumns, _initialRows, _firstCopiedColumn, _firstCopiedRow, _newWidth, _newHeight);

      // Only the total cell count is compared. Going from 4x2 to 2x4 raises neither event.
      if (currTiles.Length < m_tiles.Length)
      {
        OnSizeIncrease?.Invoke(_initialColumns, _initialRows, _newWidth, _newHeight);
      }
      else if (currTiles.Length > m_tiles.Length)
      {
        OnSizeDecrease?.Invoke(currTiles.GetLength(0), currTiles.GetLength(1), _newWidth, _newHeight);
      }
    }

    /// <summary>
    /// _start chooses whether the new empty columns go before or after the existing ones.
    /// </summary>
    public void AddColumns(int _numColumns, bool _start)
    {
      uint[,] src_tiles = m_tiles;
      m_tiles = new uint[Width + _numColumns, Height];
      CopyMap(src_tiles, _start ? _numColumns : 0, 0, 0, 0, src_tiles.GetLength(0), src_tiles.GetLength(1));
    }
    public void AddRows(int _numRows, bool _start)
    {
      uint[,] src_tiles = m_tiles;
      m_tiles = new uint[Width, Height + _numRows];
      CopyMap(src_tiles, 0, _start ? _numRows : 0, 0, 0, src_tiles.GetLength(0), src_tiles.GetLength(1));
    }

    /// <summary>
    /// Only cells with the Inherit flag take the parent's value. All other cells keep their own
    /// value.
    /// </summary>
    public void UpdateInheritance(TileMap _parentMap)
    {
      bool changed = false;
      for (int _x = 0; _x < Width; _x++)
      {
        for (int _y = 0; _y < Height; _y++)
        {
          if (IsTileInherited(_x, _y))
          {
            // A cell outside the parent's bounds inherits zero.
            uint parentValue = (uint)((_x < _parentMap.Width && _y < _parentMap.Height) ? _parentMap[_x, _y] : 0);
            // The Inherit flag is set again on the copied value, so the cell keeps inheriting on
            // the next sync.
            parentValue |= TileBitMask_Inherit;
            changed |= parentValue != m_tiles[_x, _y];
            m_tiles[_x, _y] = parentValue;
          }
        }
      }
      // At most one notification is raised, and only when some cell actually changed.
      if (changed) OnChange?.Invoke(this);
    }

    // Tilebit setters for uints
    /// <summary>
    /// Sets the tile index of the tile at the given location.
    /// </summary>
    /// <param name="_x">X position to set tile value</param>
    /// <param name="_y">Y position to set tile value</param>
    /// <param name="_value">tile index to set. Values above TileMaxValue_TileIndex are clamped</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetTileIndex(int _x, int _y, uint _value)
    {
      SetMaskValue(_x, _y, TileBitMask_TileIndex, 0, TileBitMask_TileIndex, _value);
    }
    /// <summary>
    /// Sets the colour index of the tile at the given location.
    /// </summary>
    /// <param name="_x">X position to set tile value</param>
    /// <param name="_y">Y position to set tile value</param>
    /// <param name="_value">mask value</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetColourIndex(int _x, int _y, uint _value)
    {
      SetMaskValue(_x, _y, TileBitMask_ColourIndex, TileBit_ColourIndex, TileMaxValue_ColourIndex, _value);
    }
    /// <summary>
    /// Inherits the value of the tile based on the value of the tile behind.
    /// </summary>
    /// <param name="_x">X position to set tile value</param>
    /// <param name="_y">Y position to set tile value</param>
    /// <param name="_set">If false, clears the flag.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void InheritTile(int _x, int _y, bool _set)
    {
      SetBits(_x, _y, TileBitMask_Inherit, _set);
    }
    /// <summary>
    /// Flips the value of the tile.
    /// </summary>
    /// <param name="_x">X position to set tile value</param>
    /// <param name="_y">Y position to set tile value</param>
    /// <param name="_set">If false, clears the flag.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void FlipTile(int _x, int _y, bool _set)
    {
      SetBits(_x, _y, TileBitMask_Flip, _set);
    }
    /// <summary>
    /// Rotates the value of the tile by 90 degrees.
    /// </summary>
    /// <param name="_x">X position to set tile value</param>
    /// <param name="_y">Y position to set tile value</param>
    /// <param name="_set">If false, clears the flag.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void RotateTile(int _x, int _y, bool _set)
    {
      SetBits(_x, _y, TileBitMask_Rotate90, _set);
    }
    /// <summary>
    /// Mirrors the value of the tile.
    /// </summary>
    /// <param name="_x">X position to set tile value</param>
    /// <param name="_y">Y position to set tile value</param>
    /// <param name="_set">If false, clears the flag.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void MirrorTile(int _x, int _y, bool _set)
    {
      SetBits(_x, _y, TileBitMask_Mirror, _set);
    }
    /// <summary>
    /// Gets the tile index of the given tile.
    /// </summary>
    /// <param name="_x">X position of tile</param>
    /// <param name="_y">Y position of tile</param>
    /// <returns>tile index of tile</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public uint GetTileIndex(int _x, int _y)
    {
      // Reads go straight to the array with no edit-mask check. Out-of-range coordinates throw.
      return GetMaskValue(m_tiles[_x, _y], TileBitMask_TileIndex, 0);
    }
    /// <summary>
    /// Gets the colour index of the given tile.
    /// </summary>
    /// <param name="_x">X position of tile</param>
    /// <param name="_y">Y position of tile</param>
    /// <returns>colour index of tile</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public uint GetColourIndex(int _x, int _y)
    {
      return GetMaskValue(m_tiles[_x, _y], TileBitMask_ColourIndex, TileBit_ColourIndex);
    }
    /// <summary>
    /// Determines whether the tile is set to inherit. 
    /// </summary>
    /// <param name="_x">X position of tile</param>
    /// <param name="_y">Y position of tile</param>
    /// <returns>True if the tile is set to inherit</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsTileInherited(int _x, int _y)
    {
      return CheckBits(m_tiles[_x, _y], TileBitMask_Inherit);
    }
    /// <summary>
    /// Determines whether the tile is set to flip. 
    /// </summary>
    /// <param name="_x">X position of tile</param>
    /// <param name="_y">Y position of tile</param>
    /// <returns>True if the tile is set to flip</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsTileFlipped(int _x, int _y)
    {
      return CheckBits(m_tiles[_x, _y], TileBitMask_Flip);
    }
    /// <summary>
    /// Determines whether the tile is set to rotate. 
    /// </summary>
    /// <param name="_x">X position of tile</param>
    /// <param name="_y">Y position of tile</param>
    /// <returns>True if the tile is set to rotate</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsTileRotated(int _x, int _y)
    {
      return CheckBits(m_tiles[_x, _y], TileBitMask_Rotate90);
    }
    /// <summary>
    /// Determines whether the tile is set to mirror. 
    /// </summary>
    /// <param name="_x">X position of tile</param>
    /// <param name="_y">Y position of tile</param>
    /// <returns>True if the tile is set to mirror</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsTileMirrored(int _x, int _y)
    {
      return CheckBits(m_tiles[_x, _y], TileBitMask_Mirror);
    }

    //static helper functions
    /// <summary>
    /// gets the tile index of the given tile value
    /// </summary>
    /// <returns>tile index of value</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint GetTileIndex(uint _value)
    {
      return GetMaskValue(_value, TileBitMask_TileIndex, 0);
    }
    /// <summary>
    /// Gets the tile colour index of the given tile value
    /// </summary>
    /// <returns>colour index of value</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint GetColourIndex(uint _value)
    {
      return GetMaskValue(_value, TileBitMask_ColourIndex, TileBit_ColourIndex);
    }
    /// <summary>
    /// Determines whether the given tile value is set to inherit.
    /// </summary>
    /// <returns>True if the tile is set to inherit</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsTileInherited(uint _value)
    {
      return CheckBits(_value, TileBitMask_Inherit);
    }
    /// <summary>
    /// Determines whether the given tile value is set to flip.
    /// </summary>
    /// <returns>True if the tile is set to flip</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsTileFlipped(uint _value)
    {
      return CheckBits(_value, TileBitMask_Flip);
    }
    /// <summary>
    /// Determines whether the given tile value is set to rotate.
    /// </summary>
    /// <returns>True if the tile is set to rotate</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsTileRotated(uint _value)
    {
      return CheckBits(_value, TileBitMask_Rotate90);
    }
    /// <summary>
    /// Determines whether the given tile value is set to mirror.
    /// </summary>
    /// <returns>True if the tile is set to mirror</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsTileMirrored(uint _value)
    {
      return CheckBits(_value, TileBitMask_Mirror);
    }
    /// <summary>
    /// Checks to see if the given bits are set in the tile value.
    /// </summary>
    /// <param name="_value"></param>
    /// <param name="_bits"></param>
    /// <returns>true if the bits are set</returns>
    /// <remarks>Assumes that bits is not zero.</remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool CheckBits(uint _value, uint _bits)
    {
      // Every bit in _bits must be set. If _bits is zero, the result is always true.
      return (_value & _bits) == (_bits);
    }
    /// <summary>
    /// gets the value of the given bits in the tile value.
    /// </summary>
    /// <param name="_value"></param>
    /// <param name="_bits"></param>
    /// <returns>The value of the bits</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint GetMaskValue(uint _value, uint _bits, int _shift)
    {
      // Masks first and then shifts. For example, a value of 0x00280005 gives tile index 5 and
      // colour index 0x00280000 >> 19 = 5.
      return (_value & _bits) >> _shift;
    }

    /// <summary>
    /// Sets the given bits in the tile value at the given location.
    /// </summary>
    /// <param name="_x">X position to set bits</param>
    /// <param name="_y">Y position to set bits</param>
    /// <param name="_bits">bits to set</param>
    /// <param name="_set">If false, bits are cleared.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetBits(int _x, int _y, uint _bits, bool _set)
    {
      // Setting a bit that is already set still raises OnChange.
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
    /// Sets the masked value in the tile at the given location.
    /// </summary>
    /// <param name="_x">X position to set bits</param>
    /// <param name="_y">Y position to set bits</param>
    /// <param name="_bits">bits to set</param>
    /// <param name="_shift">number of bits to shift value by</param>
    /// <param name="_max">max allowed value before shifting</param>
    /// <param name="_value">value to set</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetMaskValue(int _x, int _y, uint _bits, int _shift, uint _max, uint _value)
    {
      if (CanEdit(_x, _y))
      {
        // The value is clamped before the shift, so it cannot reach bits outside the field. For
        // example, a colour of 600 becomes 511 and then 511 << 19.
        _value = Math.Min(_max, _value) << _shift;
        // Only the field's own bits are cleared, so the flags and the other field are kept.
        m_tiles[_x, _y] = (m_tiles[_x, _y] & ~_bits) | _value;

        OnChange?.Invoke(this);
      }
    }

    /// <summary>
    /// Source cells beyond the bounds of _copy are skipped. Destination cells must lie inside
    /// m_tiles, or the write throws.
    /// </summary>
    protected void CopyMap(uint[,] _copy, int _destX, int _destY, int _sourceX, int _sourceY, int _numColumns, int _numRows)
    {
      int src_width = _copy.GetLength(0);
      int src_height = _copy.GetLength(1);
      for (int _x = _sourceX; _x < (_sourceX + _numColumns); _x++)
      {
        for (int _y = _sourceY; _y < (_sourceY + _numRows); _y++)
        {
          if (_x < src_width && _y < src_height)
          {
            m_tiles[_destX + (_x - _sourceX), _destY + (_y - _sourceY)] = _copy[_x, _y];
          }
        }
      }
    }

    public bool CanEdit(int _x, int _y)
    {
      // With no mask, every cell can be edited. With a mask, a cell outside the mask counts as
      // locked.
      return EditMask == null || (_x >= 0 && _x < EditMask.GetLength(0) && _y >= 0 && _y < EditMask.GetLength(1) && EditMask[_x, _y]);
    }
    
    // Serialise

    [OnSerializing] 
    void Serialise(StreamingContext context)
    {
      // use compressed tile data if it is smaller than raw tilemap
      var compressedLength = UintArrayRunLengthEncoder.GetEncodedLength(m_tiles);
      // This counts cells, not bytes. A 10x10 map uses compression only if the encoded output is
      // shorter than 100 ints.
      var rawLength = Width * Height;
      SerialiseWidth = Width;
      SerialiseHeight = Height;
      TileCompressedData = null;
      TileSerialiseData = null;
      // When the two lengths are equal, the raw format is used.
      if (compressedLength < rawLength)
      {
        // Compressed
        TileDataFormat = 1;
        TileCompressedData = SolbeTec.ResourcesLTS22.Compression.RLE.UintArrayRunLengthEncoder.Encode(m_tiles);
      }
      else
      {
        // Raw
        TileDataFormat = 0;
        // Raw data is stored row by row, so cell (x, y) is at y * Width + x.
        TileSerialiseData = GetFlattenedDataset(m_tiles, Width, Height);
      }
    }

    [OnDeserialized] 
    void Deserialise(StreamingContext context)
    {
      // TileDataFormat is left out when it is 0, so older or raw data reads back as format 0.
      switch (TileDataFormat)
      {
        case 0:
          m_tiles = Get2DDataSet(TileSerialiseData, SerialiseWidth, SerialiseHeight);
          break;
        case 1:
          
          m_tiles = UintArrayRunLengthDecoder.DecodeToUintArray2D(
            TileCompressedData, SerialiseWidth, SerialiseHeight, 32000, 32000);
          break;
        // An unknown format loads as an empty grid of the saved size instead of throwing.
        default:
          m_tiles = new uint[SerialiseWidth, SerialiseHeight];
          break;
      }
      // Ensure serialization data is cleared
      TileCompressedData = null;
      TileSerialiseData = null;
    }

    private static uint[] GetFlattenedDataset(uint[,] tiles, int width, int height)
    {
      var flat = new uint[width*height];
      int i = 0;
      for (int y = 0; y < height; y++)
      {
        for (int x = 0; x < width; x++)
        {
          // y is the outer loop, which gives row-major order. On a 4-wide map, (1, 2) goes to
          // index 9. Get2DDataSet has to use the same order.
          flat[i++] = tiles[x, y];
        }
      }
      return flat;
    }
    private static uint[,] Get2DDataSet(uint[] flatArray, int width, int height)
    {
      var tiles = new uint[width, height];
      // Missing raw data gives an all-zero grid. A short array throws.
      if (flatArray != null)
      {
        int i = 0;
        for (int y = 0; y < height; y++)
        {
          for (int x = 0; x < width; x++)
          {
            tiles[x, y] = flatArray[i++];
          }
        }
      }
      return tiles;
    }

    [InspectableIgnore] [UndoDisable] [IgnoreDataMember] 
    public IChangeable Owner { get; set; }
      
    bool IChangeable.EventsSuppressed { get; set; }
    /// <summary>
    /// The map keeps no undo state of its own. Every undo and redo hook is passed on to Owner, if
    /// there is one.
    /// </summary>
    void IChangeable.PreUndo()
    {
      Owner?.PreUndo();
    }
    object IChangeable.Undo()
    {
      return this;
    }
    void IChangeable.PostUndo()
    {
      Owner?.PostUndo();
    }
    void IChangeable.PreRedo()
    {
      Owner?.PreRedo();
    }
    object IChangeable.Redo()
    {
      return this;
    }
    void IChangeable.PostRedo()
    {
      Owner?.PostRedo();
    }
    /// <summary>
    /// Null commands are dropped here rather than forwarded.
    /// </summary>
    void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
    {
      if (_cmd == null)
      {
        return;
      }
      Owner?.StoreUndoCommand(_cmd);
    }

    /// <summary>
    /// Watchers on this map are notified first, and then the change goes up to Owner with the same
    /// property name.
    /// </summary>
    public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
    {
      if (_object == null)
      {
        // When no object is given, the map itself is reported as the changed object.
        _object = this;
      }
      Changeable.ThrowChangeIn(watchedProperties, _property, _object);
      Owner?.Throw_Change(_property, _object, _setDirty);
    }

    void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
    {
      Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
    }

    void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
    {
      Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
    }
  }
}

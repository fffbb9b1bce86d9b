/*
 * Stores a 2D grid of packed 32-bit tile words indexed [x, y], each word holding a tile index, a
 * colour index and mirror, flip, rotate-90 and inherit flags. Single-cell edits go through the
 * indexer or the bit setters, which are filtered by the optional EditMask through CanEdit and
 * raise OnChange. Resizing builds a new array and copies the old tiles across with CopyMap, while
 * Restore swaps in a whole grid. Just before serialisation the grid is written as either
 * run-length encoded or flat row-by-row data, and after loading it is rebuilt from whichever form
 * was stored. As an IChangeable it passes undo hooks, undo commands and change notifications on to
 * its Owner.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.Compression.RLE;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
[GMSCNotifyCreated]
public class TileMap : IChangeable
{
  /// <summary>
  /// Bit layout of a tile word: tile index in bits 0-18, colour index in bits 19-27, then mirror
  /// 28, flip 29, rotate 30 and inherit 31, so no two fields overlap.
  /// </summary>
  public const int TileBit_Inherit = 31;
  public const int TileBit_Flip = 29;
  public const int TileBit_Mirror = 28;
  public const int TileBit_Rotate90 = 30;
  public const int TileBit_TileIndex = 0;
  public const int TileBit_ColourIndex = 19;

  public const int TileBitRange_TileIndex = 19;
  public const int TileBitRange_ColourIndex = 9;

  /// <summary>
  /// Largest storable values: 2^19 - 1 = 524287 for the tile index and 2^9 - 1 = 511 for the colour
  /// index; the setters clamp to these.
  /// </summary>
  public const uint TileMaxValue_TileIndex = (1 << TileBitRange_TileIndex) - 1;
  public const uint TileMaxValue_ColourIndex = (1 << TileBitRange_ColourIndex) - 1;

  /// <summary>
  /// 1u is needed here because 1 &lt;&lt; 31 as an int is negative and cannot initialise a uint
  /// constant.
  /// </summary>
  public const uint TileBitMask_Inherit = 1u << TileBit_Inherit;
  public const uint TileBitMask_Flip = 1 << TileBit_Flip;
  public const uint TileBitMask_Mirror = 1 << TileBit_Mirror;
  public const uint TileBitMask_Rotate90 = 1 << TileBit_Rotate90;
  /// <summary>
  /// Field masks are the maximum values shifted into place, e.g. the colour mask is 511 &lt;&lt;
  /// 19.
  /// </summary>
  public const uint TileBitMask_TileIndex = TileMaxValue_TileIndex << TileBit_TileIndex;
  public const uint TileBitMask_ColourIndex = TileMaxValue_ColourIndex << TileBit_ColourIndex;
  public const uint TileBitMask_All = uint.MaxValue;

  /// <summary>
  /// 0 means TileSerialiseData holds flat data and 1 means TileCompressedData holds RLE data;
  /// format 0 is omitted from output and reads back as the default 0.
  /// </summary>
  [DataMember(EmitDefaultValue = false)]
  public int TileDataFormat;
  [DataMember]
  public int SerialiseWidth;
  [DataMember]
  public int SerialiseHeight;
  /// <summary>
  /// These arrays hold data only around serialisation; after loading they are cleared and m_tiles
  /// is the live grid.
  /// </summary>
  [DataMember(EmitDefaultValue = false)]
  public uint[]? TileSerialiseData; // Used by deserialiser
  [DataMember(EmitDefaultValue = false)]
  public int[]? TileCompressedData;

  /// <summary>
  /// Dimension 0 is x (Width) and dimension 1 is y (Height).
  /// </summary>
  private uint[,] m_tiles;
  [InspectableIgnore]
  public uint[,] Tiles {
    get => m_tiles;
    // Whole-grid assignment goes through Changeable.SetValueAndAlwaysThrowChangeIn, while
    // single-cell writes raise OnChange instead.
    set => Changeable.SetValueAndAlwaysThrowChangeIn(value, ref m_tiles, this, nameof(Tiles));
  }
  /// <summary>
  /// Writes to cells blocked by EditMask are dropped silently; reads are never masked.
  /// </summary>
  [InspectableIgnore]
  [UndoDisable]
  public uint this[int _x, int _y] {
    get => m_tiles[_x, _y];
    set {
      if (CanEdit(_x, _y)) {
        m_tiles[_x, _y] = value;
        OnChange?.Invoke(this);
      }
    }
  }

  public int Width => m_tiles.GetLength(0);
  public int Height => m_tiles.GetLength(1);

  [InspectableIgnore]
  public bool[,]? EditMask { get; set; }

  public event TileMapChanged? OnChange;
  public event TileMapRestored? OnRestore;
  public event TileMapSizeIncreased? OnSizeIncrease;
  public event TileMapSizeDecreased? OnSizeDecrease;

  private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

  public TileMap(int _width, int _height) {
    m_tiles = new uint[_width, _height];
  }
  /// <summary>
  /// Array Clone gives a separate array of the uint values, so later edits to the source map do not
  /// reach this one.
  /// </summary>
  public TileMap(TileMap _copy) {
    m_tiles = (uint[,])_copy.m_tiles.Clone();
  }
  public TileMap(uint[,] _data) {
    m_tiles = (uint[,])_data.Clone();
  }
  /// <summary>
  /// Leaves m_tiles unset; the OnDeserialized callback builds it from the serialised fields.
  /// </summary>
  [Newtonsoft.Json.JsonConstructor]
  public TileMap() { }

  public Guid UndoActionId { get; set; }

  /// <summary>
  /// Replaces the whole grid with a copy, ignoring EditMask, and raises OnRestore with the caller's
  /// data instead of OnChange.
  /// </summary>
  public void Restore(uint[,] _restoretiles, object _userData) {
    m_tiles = (uint[,])_restoretiles.Clone();
    OnRestore?.Invoke(this, _userData);
  }

  /// <summary>
  /// Grows the map so a brush at (_x, _y) fits. A negative coordinate adds that many columns or
  /// rows at the start and shifts the old tiles: _x = -2 on width 10 with brush 3 gives
  /// initialColumns 2 and newWidth max(12, 3) = 12. Otherwise the width becomes _x + _brushWidth
  /// once the brush reaches the right edge: _x = 8, brush 3, width 10 gives 11. With _x = 7 the
  /// width stays 10, but ResizeMap still runs.
  /// </summary>
  public void AdjustToZero(int _x, int _y, int _brushWidth, int _brushHeight) {
    int initialColumns = 0;
    int initialRows = 0;
    int newWidth = Width;
    int newHeight = Height;

    bool resize = false;

    if (_x < 0) {
      initialColumns = -_x;
      newWidth = Math.Max(Width + initialColumns, _brushWidth);
      resize = true;
    }
    else if (_x + _brushWidth >= Width) {
      newWidth = _x + _brushWidth;
      resize = true;
    }

    if (_y < 0) {
      initialRows = -_y;
      newHeight = Math.Max(Height + initialRows, _brushHeight);
      resize = true;
    }
    else if (_y + _brushHeight >= Height) {
      newHeight = _y + _brushHeight;
      resize = true;
    }

    if (resize) {
      ResizeMap(initialColumns, initialRows, 0, 0, newWidth, newHeight);
    }
  }

  /// <summary>
  /// Swaps in a zeroed array of the new size, then copies old tiles offset by (_initialColumns,
  /// _initialRows) starting from the given source cell; source cells past the old bounds are
  /// skipped.
  /// </summary>
  public void ResizeMap(int _initialColumns, int _initialRows, int _firstCopiedColumn, int _firstCopiedRow, int _newWidth, int _newHeight) {
    uint[,] copy = m_tiles;
    m_tiles = new uint[_newWidth, _newHeight];
    CopyMap(copy, _initialColumns, _initialRows, _firstCopiedColumn, _firstCopiedRow, _newWidth, _newHeight);

    // Events compare total cell counts, so 4x6 to 6x4 (24 cells each) raises neither event.
    if (copy.Length < m_tiles.Length) {
      OnSizeIncrease?.Invoke(_initialColumns, _initialRows, _newWidth, _newHeight);
    }
    else if (copy.Length > m_tiles.Length) {
      OnSizeDecrease?.Invoke(copy.GetLength(0), copy.GetLength(1), _newWidth, _newHeight);
    }
  }

  /// <summary>
  /// With _start true the old tiles shift right by _numColumns, so the new zeroed columns are on
  /// the left; unlike ResizeMap, no size event is raised.
  /// </summary>
  public void AddColumns(int _numColumns, bool _start) {
    uint[,] copy = m_tiles;
    m_tiles = new uint[Width + _numColumns, Height];
    CopyMap(copy, _start ? _numColumns : 0, 0, 0, 0, copy.GetLength(0), copy.GetLength(1));
  }

  /// <summary>
  /// Same as AddColumns along y: _start true puts the new zeroed rows at the top of the index
  /// range.
  /// </summary>
  public void AddRows(int _numRows, bool _start) {
    uint[,] copy = m_tiles;
    m_tiles = new uint[Width, Height + _numRows];
    CopyMap(copy, 0, _start ? _numRows : 0, 0, 0, copy.GetLength(0), copy.GetLength(1));
  }

  /// <summary>
  /// Each tile with the inherit bit takes the parent's word at the same (x, y), or 0 where the
  /// parent is smaller, and keeps its inherit bit. Writes bypass EditMask, and OnChange fires once
  /// at the end, only if some word actually changed.
  /// </summary>
  public void UpdateInheritance(TileMap _parentMap) {
    bool change = false;

    for (int x = 0; x < Width; x++) {
      for (int y = 0; y < Height; y++) {
        if (IsTileInherited(x, y)) {
          uint tile = (uint)(x < _parentMap.Width && y < _parentMap.Height ? _parentMap[x, y] : 0);
          tile |= TileBitMask_Inherit;
          change |= tile != m_tiles[x, y];
          m_tiles[x, y] = tile;
        }
      }
    }

    if (change) {
      OnChange?.Invoke(this);
    }
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public void SetTileIndex(int _x, int _y, uint _value) {
    SetMaskValue(_x, _y, TileBitMask_TileIndex, TileBit_TileIndex, TileMaxValue_TileIndex, _value);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public void SetColourIndex(int _x, int _y, uint _value) {
    SetMaskValue(_x, _y, TileBitMask_ColourIndex, TileBit_ColourIndex, TileMaxValue_ColourIndex, _value);
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public void InheritTile(int _x, int _y, bool _set) {
    SetBits(_x, _y, TileBitMask_Inherit, _set);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public void FlipTile(int _x, int _y, bool _set) {
    SetBits(_x, _y, TileBitMask_Flip, _set);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public void RotateTile(int _x, int _y, bool _set) {
    SetBits(_x, _y, TileBitMask_Rotate90, _set);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public void MirrorTile(int _x, int _y, bool _set) {
    SetBits(_x, _y, TileBitMask_Mirror, _set);
  }


  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public uint GetTileIndex(int _x, int _y) {
    return GetMaskValue(m_tiles[_x, _y], TileBitMask_TileIndex, TileBit_TileIndex);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public uint GetColourIndex(int _x, int _y) {
    return GetMaskValue(m_tiles[_x, _y], TileBitMask_ColourIndex, TileBit_ColourIndex);
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public bool IsTileInherited(int _x, int _y) {
    return CheckBits(m_tiles[_x, _y], TileBitMask_Inherit);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public bool IsTileFlipped(int _x, int _y) {
    return CheckBits(m_tiles[_x, _y], TileBitMask_Flip);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public bool IsTileRotated(int _x, int _y) {
    return CheckBits(m_tiles[_x, _y], TileBitMask_Rotate90);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public bool IsTileMirrored(int _x, int _y) {
    return CheckBits(m_tiles[_x, _y], TileBitMask_Mirror);
  }

  /// <summary>
  /// Static overloads decode a raw tile word without needing a map instance.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public static uint GetTileIndex(uint _value) {
    return GetMaskValue(_value, TileBitMask_TileIndex, TileBit_TileIndex);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public static uint GetColourIndex(uint _value) {
    return GetMaskValue(_value, TileBitMask_ColourIndex, TileBit_ColourIndex);
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public static bool IsTileInherited(uint _value) {
    return CheckBits(_value, TileBitMask_Inherit);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public static bool IsTileFlipped(uint _value) {
    return CheckBits(_value, TileBitMask_Flip);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public static bool IsTileRotated(uint _value) {
    return CheckBits(_value, TileBitMask_Rotate90);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public static bool IsTileMirrored(uint _value) {
    return CheckBits(_value, TileBitMask_Mirror);
  }

  /// <summary>
  /// True only when every bit of _bits is set, so a multi-bit mask needs all of them.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public static bool CheckBits(uint _value, uint _bits) {
    return (_value & _bits) == (_bits);
  }
  /// <summary>
  /// Masks, then shifts down: a word whose colour bits hold 5 &lt;&lt; 19 yields 5.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public static uint GetMaskValue(uint _value, uint _bits, int _shift) {
    return (_value & _bits) >> _shift;
  }

  /// <summary>
  /// Sets or clears all bits of _bits together; OnChange fires after any permitted write, even if
  /// the bits already had that state.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  protected void SetBits(int _x, int _y, uint _bits, bool _set) {
    if (CanEdit(_x, _y)) {
      if (_set) {
        m_tiles[_x, _y] |= _bits;
      }
      else {
        m_tiles[_x, _y] &= ~_bits;
      }

      OnChange?.Invoke(this);
    }
  }

  /// <summary>
  /// Clamps rather than wraps: SetColourIndex with 600 stores 511 &lt;&lt; 19, after clearing only
  /// the colour bits so that the tile index and flags stay intact.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  protected void SetMaskValue(int _x, int _y, uint _bits, int _shift, uint _max, uint _value) {
    if (CanEdit(_x, _y)) {
      _value = Math.Min(_max, _value);
      _value = _value << _shift;

      m_tiles[_x, _y] = (m_tiles[_x, _y] & ~_bits) | _value;

      OnChange?.Invoke(this);
    }
  }

  /// <summary>
  /// Copies a _numColumns by _numRows block from (_sourceX, _sourceY) in _copy to (_destX, _destY)
  /// in m_tiles. Only the source index is bounds-checked, so m_tiles must have room for the block.
  /// </summary>
  protected void CopyMap(uint[,] _copy, int _destX, int _destY, int _sourceX, int _sourceY, int _numColumns, int _numRows) {
    int width = _copy.GetLength(0);
    int height = _copy.GetLength(1);

    for (int x = _sourceX; x < _sourceX + _numColumns; ++x) {
      for (int y = _sourceY; y < _sourceY + _numRows; ++y) {
        if (x < width && y < height) {
          m_tiles[_destX + (x - _sourceX), _destY + (y - _sourceY)] = _copy[x, y];
        }
      }
    }
  }

  /// <summary>
  /// With no mask every cell is editable; with a mask a cell must lie inside the mask and be
  /// flagged true, so a mask smaller than the map blocks edits outside it.
  /// </summary>
  public bool CanEdit(int _x, int _y) {
    return EditMask == null ||
           (_x >= 0 && _x < EditMask.GetLength(0) &&
            _y >= 0 && _y < EditMask.GetLength(1) && EditMask[_x, _y]);
  }

  #region serialisation
  [OnSerializing]
  private void Serialise(StreamingContext context) {
    // Picks RLE only when its encoded length is below width * height: for a 4x4 map the encoder
    // must report fewer than 16 values, and ties use flat data. Both arrays are cleared first, so
    // only one is written out.
    int rleSize = UintArrayRunLengthEncoder.GetEncodedLength(m_tiles);
    int flatSize = Width * Height;
    SerialiseWidth = Width;
    SerialiseHeight = Height;
    TileCompressedData = null;
    TileSerialiseData = null;

    if (rleSize < flatSize) {
      TileDataFormat = 1;
      TileCompressedData = UintArrayRunLengthEncoder.Encode(m_tiles);
    }
    else {
      TileDataFormat = 0;
      TileSerialiseData = GetFlattenedDataset(m_tiles, Width, Height);
    }
  }

  [OnDeserialized]
  private void Deserialise(StreamingContext context) {
    AfterCreationByGMSCSerialiser();
  }

  // Called form Deserialise and from GMSCSerialiser
  public void AfterCreationByGMSCSerialiser() {
    // If neither array was loaded, m_tiles is left as it was; an unknown format gives an all-zero
    // grid of the stored size.
    if (TileCompressedData != null || TileSerialiseData != null) {
      switch (TileDataFormat) {
        case 0:
          m_tiles = Get2DDataSet(TileSerialiseData!, SerialiseWidth, SerialiseHeight);
          break;
        case 1:
          m_tiles = UintArrayRunLengthDecoder.DecodeToUintArray2D(TileCompressedData!, SerialiseWidth, SerialiseHeight);
          break;
        default:
          m_tiles = new uint[SerialiseWidth, SerialiseHeight];
          break;
      }

      // Remove these now we are using m_tiles
      TileCompressedData = null;
      // Clearing stops the arrays holding a second copy of the grid; the next serialisation
      // regenerates them.
      TileSerialiseData = null;
    }
  }

  /// <summary>
  /// Row by row with x varying fastest, so cell (x, y) lands at y * width + x: in a width-3 map,
  /// (2, 1) is at index 5.
  /// </summary>
  private static uint[] GetFlattenedDataset(uint[,] tiles, int width, int height) {
    // Dump the row major array
    uint[] flattened = new uint[width * height];
    int tileIndex = 0;
    for (int y = 0; y < height; ++y) {
      for (int x = 0; x < width; ++x) {
        flattened[tileIndex++] = tiles[x, y];
      }
    }
    return flattened;
  }

  /// <summary>
  /// Inverse of GetFlattenedDataset; a null array gives an all-zero grid, otherwise it must hold at
  /// least width * height values.
  /// </summary>
  private static uint[,] Get2DDataSet(uint[]? flatArray, int width, int height) {
    // Convert back to column major
    uint[,] tiles = new uint[width, height];
    if (flatArray != null) {
      int tileIndex = 0;
      for (int y = 0; y < height; ++y) {
        for (int x = 0; x < width; ++x) {
          tiles[x, y] = flatArray[tileIndex++];
        }
      }
    }
    return tiles;
  }
  #endregion

  #region IChangeable Implementation
  /// <summary>
  /// Not serialised; the parent that receives forwarded undo hooks, undo commands and change
  /// notifications. While it is null, those calls stop at this map.
  /// </summary>
  [InspectableIgnore, UndoDisable]
  [IgnoreDataMember]
  public IChangeable? Owner { get; set; } = null;

  bool IChangeable.EventsSuppressed { get; set; } = false;

  void IChangeable.PreUndo() {
    Owner?.PreUndo();
  }

  /// <summary>
  /// Undo and Redo change nothing here and return the map itself.
  /// </summary>
  object IChangeable.Undo() {
    return this;
  }

  void IChangeable.PostUndo() {
    Owner?.PostUndo();
  }

  void IChangeable.PreRedo() {
    Owner?.PreRedo();
  }

  object IChangeable.Redo() {
    return this;
  }

  void IChangeable.PostRedo() {
    Owner?.PostRedo();
  }

  /// <summary>
  /// Null commands are ignored, and the rest go to Owner, so a map without an Owner keeps no
  /// commands.
  /// </summary>
  void IChangeable.StoreUndoCommand(IUndoCommand _cmd) {
    if (_cmd == null)
      return;
    Owner?.StoreUndoCommand(_cmd);
  }

  /// <summary>
  /// Notifies the callbacks registered for this property on this map, then repeats the call up the
  /// Owner chain with the same property and object. _object defaults to this map, so ancestors
  /// learn which child changed. The property name defaults to the caller's member name.
  /// </summary>
  public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string? _property = null, object? _object = null, bool _setDirty = true) {
    _object ??= this;
    Changeable.ThrowChangeIn(watchedProperties, _property!, _object);
    Owner?.Throw_Change(_property, _object, _setDirty);
  }

  /// <summary>
  /// Callbacks are kept per property name in watchedProperties, which Throw_Change reads.
  /// </summary>
  void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property) {
    Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
  }

  void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property) {
    Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
  }
  #endregion
}

/*
 * Holds a 2D grid of packed uint tiles indexed [x, y], with width as dimension 0 and height as
 * dimension 1. Per-cell setters honour an optional EditMask and raise OnChange. Resize methods
 * allocate a new grid and copy the old tiles in at an offset, and UpdateInheritance refills cells
 * marked as inherited from a parent map. Serialisation hooks turn the grid into a flat or
 * run-length-encoded array with its size before writing, and rebuild it after reading. Undo, redo
 * and change notifications from IChangeable are passed on to Owner when one is set.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GMSCLibrary;
using Newtonsoft.Json;
using SolbeTec;
using SolbeTec.ResourcesAUG23.Compression.RLE;
using SolbeTec.Inspector23;
using SolbeTec.Core.Serialization.Deserializer;
using SolbeTec.Core.UndoAndStorage.Redux3;
using SolbeTec.ResourcesAUG23;
using SolbeTec.Resources;
using SolbeTec.Project;
using Encoding = System.Text.Encoding;

namespace SolbeTec.ResourcesAUG23
{
  /// <summary>
  /// Grid of packed 32-bit tile values. Bits 0-18 hold the tile index, bits 19-27 the colour index,
  /// bit 28 mirror, bit 29 flip, bit 30 rotate 90 and bit 31 inherit.
  /// </summary>
  [DataContract]
  [GMSCNotifyCreated]
  public class TileMap : IChangeable
  {
    public const int TileBit_Inherit = 31;
    public const int TileBit_Flip = 29;
    public const int TileBit_Mirror = 28;
    public const int TileBit_Rotate90 = 30;
    public const int TileBit_TileIndex = 0;
    public const int TileBit_ColourIndex = 19;
    public const int TileBitRange_TileIndex = 19;
    public const int TileBitRange_ColourIndex = 9;
    /// <summary>
    /// 524287 is 2^19 - 1 and 511 is 2^9 - 1, the largest values the 19-bit and 9-bit fields can
    /// hold; the setters clamp to them.
    /// </summary>
    public const uint TileMaxValue_TileIndex = 524287;
    public const uint TileMaxValue_ColourIndex = 511;
    /// <summary>
    /// Each single-bit mask is 1 shifted left by its TileBit_ constant, e.g. 2147483648 is 1
    /// &lt;&lt; 31 for inherit and 268435456 is 1 &lt;&lt; 28 for mirror.
    /// </summary>
    public const uint TileBitMask_Inherit = 2147483648;
    public const uint TileBitMask_Flip = 536870912;
    public const uint TileBitMask_Mirror = 268435456;
    public const uint TileBitMask_Rotate90 = 1073741824;
    public const uint TileBitMask_TileIndex = 524287;
    /// <summary>
    /// 267911168 is 511 &lt;&lt; 19, so it covers bits 19 to 27, just above the tile-index mask.
    /// </summary>
    public const uint TileBitMask_ColourIndex = 267911168;
    public const uint TileBitMask_All = 4294967295;
    /// <summary>
    /// 0 means the grid is in TileSerialiseData and 1 means it is in TileCompressedData. With
    /// EmitDefaultValue false, format 0 is not written and reads back as 0.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public int TileDataFormat;
    /// <summary>
    /// The flat and encoded arrays carry no shape, so the grid size is saved here for rebuilding.
    /// </summary>
    [DataMember]
    public int SerialiseWidth;
    [DataMember]
    public int SerialiseHeight;
    /// <summary>
    /// Only one of these two arrays is set while writing, and both are cleared after reading, so
    /// they hold data only during a serialise round.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public uint[] TileSerialiseData;
    [DataMember(EmitDefaultValue = false)]
    public int[] TileCompressedData;
    /// <summary>
    /// Null after the parameterless constructor until deserialisation fills it; Width and Height
    /// throw before then.
    /// </summary>
    private uint[,] m_tiles;
    /// <summary>
    /// Callbacks keyed by property name, read and updated through the Changeable helpers in
    /// Throw_Change and the watch methods.
    /// </summary>
    private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

    [InspectableIgnore]
    public uint[,] Tiles
    {
      get => this.m_tiles;
      set
      {
        // Replaces the whole grid reference without consulting EditMask.
        Changeable.SetValueAndAlwaysThrowChangeIn<uint[,]>(value, ref this.m_tiles, (IChangeable) this, "Tiles", true);
      }
    }

    /// <summary>
    /// Writes to cells that CanEdit rejects are dropped silently. Accepted writes raise OnChange
    /// even when the value is unchanged, and reads ignore EditMask.
    /// </summary>
    [InspectableIgnore]
    [UndoDisable]
    public uint this[int _x, int _y]
    {
      get => this.m_tiles[_x, _y];
      set
      {
        if (!this.CanEdit(_x, _y))
          return;
        this.m_tiles[_x, _y] = value;
        TileMapChanged onChange = this.OnChange;
        if (onChange == null)
          return;
        onChange((TileMap) this);
      }
    }

    public event TileMapChanged OnChange;

    public event TileMapRestored OnRestore;

    public event TileMapSizeIncreased OnSizeIncrease;

    public event TileMapSizeDecreased OnSizeDecrease;

    public int Width => this.m_tiles.GetLength(0);

    public int Height => this.m_tiles.GetLength(1);

    /// <summary>
    /// Null allows edits everywhere; otherwise only cells inside its bounds that hold true can be
    /// edited.
    /// </summary>
    [InspectableIgnore]
    public bool[,] EditMask { get; set; }

    public TileMap(int _width, int _height) => this.m_tiles = new uint[_width, _height];

    /// <summary>
    /// uint is a value type, so Clone gives an independent grid; EditMask, Owner and event handlers
    /// are not carried over.
    /// </summary>
    public TileMap(TileMap _copy) => this.m_tiles = (uint[,]) _copy.m_tiles.Clone();

    public TileMap(uint[,] _data) => this.m_tiles = (uint[,]) _data.Clone();

    [JsonConstructor]
    public TileMap()
    {
    }

    public Guid UndoActionId { get; set; }

    /// <summary>
    /// Swaps in a copy of the given grid without consulting EditMask, and raises OnRestore with
    /// _userData instead of OnChange.
    /// </summary>
    public void Restore(uint[,] _restoretiles, object _userData)
    {
      this.m_tiles = (uint[,]) _restoretiles.Clone();
      TileMapRestored onRestore = this.OnRestore;
      if (onRestore == null)
        return;
      onRestore((TileMap) this, _userData);
    }

    /// <summary>
    /// Grows the map so a brush of the given size at (_x, _y) fits. A negative coordinate adds that
    /// many leading columns or rows and shifts the old tiles by the same amount: Width 10, _x = -3
    /// and _brushWidth 2 give 3 leading columns and a width of max(13, 2) = 13.
    /// </summary>
    public void AdjustToZero(int _x, int _y, int _brushWidth, int _brushHeight)
    {
      int _initialColumns = 0;
      int _initialRows = 0;
      int _newWidth = this.Width;
      int _newHeight = this.Height;
      bool needsResize = false;
      // The negative and right-edge branches exclude each other, so with a negative _x the width
      // comes only from the Math.Max result.
      if (_x < 0)
      {
        _initialColumns = -_x;
        _newWidth = Math.Max(this.Width + _initialColumns, _brushWidth);
        needsResize = true;
      }
      else if (_x + _brushWidth >= this.Width)
      {
        // Width 10, _x = 8 and _brushWidth 4 give 12. The >= test also fires when the brush ends
        // exactly at the edge (_x = 8, _brushWidth 2), so the grid is reallocated at its current
        // width.
        _newWidth = _x + _brushWidth;
        needsResize = true;
      }
      if (_y < 0)
      {
        _initialRows = -_y;
        _newHeight = Math.Max(this.Height + _initialRows, _brushHeight);
        needsResize = true;
      }
      else if (_y + _brushHeight >= this.Height)
      {
        _newHeight = _y + _brushHeight;
        needsResize = true;
      }
      if (!needsResize)
        return;
      this.ResizeMap(_initialColumns, _initialRows, 0, 0, _newWidth, _newHeight);
    }

    /// <summary>
    /// Allocates a _newWidth by _newHeight grid and copies old tiles from (_firstCopiedColumn,
    /// _firstCopiedRow) onward to (_initialColumns, _initialRows). Old tiles that fall outside the
    /// new size are dropped, and new cells start at 0.
    /// </summary>
    public void ResizeMap(
      int _initialColumns,
      int _initialRows,
      int _firstCopiedColumn,
      int _firstCopiedRow,
      int _newWidth,
      int _newHeight)
    {
      uint[,] copy = this.m_tiles;
      this.m_tiles = new uint[_newWidth, _newHeight];
      this.CopyMap(copy, _initialColumns, _initialRows, _firstCopiedColumn, _firstCopiedRow, _newWidth - _initialColumns, _newHeight - _initialRows);
      // The events compare total cell counts, not dimensions: going from 4x6 to 6x4 keeps 24 cells
      // and raises neither event. The increase event reports the offsets and the new size, the
      // decrease event the old and new sizes; OnChange is not raised.
      if (copy.Length < this.m_tiles.Length)
      {
        TileMapSizeIncreased onSizeIncrease = this.OnSizeIncrease;
        if (onSizeIncrease == null)
          return;
        onSizeIncrease(_initialColumns, _initialRows, _newWidth, _newHeight);
      }
      else
      {
        if (copy.Length <= this.m_tiles.Length)
          return;
        TileMapSizeDecreased onSizeDecrease = this.OnSizeDecrease;
        if (onSizeDecrease == null)
          return;
        onSizeDecrease(copy.GetLength(0), copy.GetLength(1), _newWidth, _newHeight);
      }
    }

    /// <summary>
    /// Widens the map by _numColumns. With _start the old columns move right by that count;
    /// otherwise the new columns are appended. The count must be non-negative, because every old
    /// column is copied into the new grid. No event is raised.
    /// </summary>
    public void AddColumns(int _numColumns, bool _start)
    {
      uint[,] copy = this.m_tiles;
      this.m_tiles = new uint[this.Width + _numColumns, this.Height];
      this.CopyMap(copy, _start ? _numColumns : 0, 0, 0, 0, copy.GetLength(0), copy.GetLength(1));
    }

    /// <summary>
    /// Same as AddColumns along the height: with _start the old rows move down by _numRows, and no
    /// event is raised.
    /// </summary>
    public void AddRows(int _numRows, bool _start)
    {
      uint[,] copy = this.m_tiles;
      this.m_tiles = new uint[this.Width, this.Height + _numRows];
      this.CopyMap(copy, 0, _start ? _numRows : 0, 0, 0, copy.GetLength(0), copy.GetLength(1));
    }

    /// <summary>
    /// Refreshes every cell whose inherit bit is set from the same cell of _parentMap, ignoring
    /// EditMask, and raises OnChange once, only if some cell changed.
    /// </summary>
    public void UpdateInheritance(TileMap _parentMap)
    {
      bool changed = false;
      int parentWidth = _parentMap.Width;
      int parentHeight = _parentMap.Height;
      for (int x = 0; x < this.Width; ++x)
      {
        for (int y = 0; y < this.Height; ++y)
        {
          if (this.IsTileInherited(x, y))
          {
            // The inherit bit is OR-ed back so the cell stays inherited. A parent tile of 5 gives
            // 0x80000005, and cells beyond the parent's size become just 0x80000000.
            uint tile = (x < parentWidth && y < parentHeight ? _parentMap[x, y] : 0U) | TileMap.TileBitMask_Inherit;
            changed |= tile != this.m_tiles[x, y];
            this.m_tiles[x, y] = tile;
          }
        }
      }
      if (!changed)
        return;
      TileMapChanged onChange = this.OnChange;
      if (onChange == null)
        return;
      onChange((TileMap) this);
    }

    /// <summary>
    /// Values above the field maximum are clamped: SetTileIndex with 600000 stores 524287, and
    /// SetColourIndex with 1000 stores 511 shifted into bits 19 to 27.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetTileIndex(int _x, int _y, uint _value) => this.SetMaskValue(_x, _y, 524287U, 0, 524287U, _value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetColourIndex(int _x, int _y, uint _value) => this.SetMaskValue(_x, _y, 267911168U, 19, 511U, _value);

    /// <summary>
    /// The four flag setters share SetBits, so each one is subject to CanEdit and raises OnChange.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void InheritTile(int _x, int _y, bool _set) => this.SetBits(_x, _y, 2147483648U, _set);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void FlipTile(int _x, int _y, bool _set) => this.SetBits(_x, _y, 536870912U, _set);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void RotateTile(int _x, int _y, bool _set) => this.SetBits(_x, _y, 1073741824U, _set);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void MirrorTile(int _x, int _y, bool _set) => this.SetBits(_x, _y, 268435456U, _set);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public uint GetTileIndex(int _x, int _y) => TileMap.GetMaskValue(this.m_tiles[_x, _y], 524287U, 0);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public uint GetColourIndex(int _x, int _y) => TileMap.GetMaskValue(this.m_tiles[_x, _y], 267911168U, 19);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsTileInherited(int _x, int _y) => TileMap.CheckBits(this.m_tiles[_x, _y], 2147483648U);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsTileFlipped(int _x, int _y) => TileMap.CheckBits(this.m_tiles[_x, _y], 536870912U);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsTileRotated(int _x, int _y) => TileMap.CheckBits(this.m_tiles[_x, _y], 1073741824U);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsTileMirrored(int _x, int _y) => TileMap.CheckBits(this.m_tiles[_x, _y], 268435456U);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint GetTileIndex(uint _value) => TileMap.GetMaskValue(_value, 524287U, 0);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint GetColourIndex(uint _value) => TileMap.GetMaskValue(_value, 267911168U, 19);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsTileInherited(uint _value) => TileMap.CheckBits(_value, 2147483648U);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsTileFlipped(uint _value) => TileMap.CheckBits(_value, 536870912U);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsTileRotated(uint _value) => TileMap.CheckBits(_value, 1073741824U);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsTileMirrored(uint _value) => TileMap.CheckBits(_value, 268435456U);

    /// <summary>
    /// True only if every bit of _bits is set in _value; with the single-bit masks used here that
    /// means the one flag.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool CheckBits(uint _value, uint _bits) => (_value & _bits) == _bits;

    /// <summary>
    /// Masks, then shifts down: for 0x00A80003 the colour mask with shift 19 gives 21, and the
    /// tile-index mask with shift 0 gives 3.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint GetMaskValue(uint _value, uint _bits, int _shift) => (_value & _bits) >> _shift;

    /// <summary>
    /// Skips cells that CanEdit rejects, and raises OnChange after each accepted call even if the
    /// bits were already as requested.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetBits(int _x, int _y, uint _bits, bool _set)
    {
      if (!this.CanEdit(_x, _y))
        return;
      if (_set)
        this.m_tiles[_x, _y] |= _bits;
      else
        this.m_tiles[_x, _y] &= ~_bits;
      TileMapChanged onChange = this.OnChange;
      if (onChange == null)
        return;
      onChange((TileMap) this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetMaskValue(int _x, int _y, uint _bits, int _shift, uint _max, uint _value)
    {
      if (!this.CanEdit(_x, _y))
        return;
      // Shift binds tighter than & and |, so the field's bits are cleared first and the clamped
      // value is shifted into place, leaving the other fields as they were.
      this.m_tiles[_x, _y] = this.m_tiles[_x, _y] & ~_bits | Math.Min(_max, _value) << _shift;
      TileMapChanged onChange = this.OnChange;
      if (onChange == null)
        return;
      onChange((TileMap) this);
    }

    /// <summary>
    /// Copies a _numColumns by _numRows block from (_sourceX, _sourceY) in _copy to (_destX,
    /// _destY) in m_tiles. Source cells beyond _copy's bounds are skipped and leave their targets
    /// at 0; target bounds are not checked, so callers must size the block to fit.
    /// </summary>
    protected void CopyMap(
      uint[,] _copy,
      int _destX,
      int _destY,
      int _sourceX,
      int _sourceY,
      int _numColumns,
      int _numRows)
    {
      int copyWidth = _copy.GetLength(0);
      int copyHeight = _copy.GetLength(1);
      for (int x = _sourceX; x < _sourceX + _numColumns; ++x)
      {
        for (int y = _sourceY; y < _sourceY + _numRows; ++y)
        {
          if (x < copyWidth && y < copyHeight)
            this.m_tiles[_destX + (x - _sourceX), _destY + (y - _sourceY)] = _copy[x, y];
        }
      }
    }

    /// <summary>
    /// With a 4x4 EditMask, cell (5, 1) cannot be edited whatever the mask holds, and cell (1, 1)
    /// can be edited only if EditMask[1, 1] is true.
    /// </summary>
    public bool CanEdit(int _x, int _y) => this.EditMask == null || _x >= 0 && _x < this.EditMask.GetLength(0) && _y >= 0 && _y < this.EditMask.GetLength(1) && this.EditMask[_x, _y];

    /// <summary>
    /// Runs before writing. Run-length encoding is chosen only when its output is shorter than the
    /// tile count, so a 10x10 map is encoded only when the result is 99 ints or fewer; otherwise
    /// the flat array is written. Both arrays are nulled first so that only the chosen one is
    /// emitted.
    /// </summary>
    [OnSerializing]
    private void Serialise(StreamingContext context)
    {
      int encodedLength = UintArrayRunLengthEncoder.GetEncodedLength(this.m_tiles);
      int tileCount = this.Width * this.Height;
      this.SerialiseWidth = this.Width;
      this.SerialiseHeight = this.Height;
      this.TileCompressedData = (int[]) null;
      this.TileSerialiseData = (uint[]) null;
      if (encodedLength < tileCount)
      {
        this.TileDataFormat = 1;
        this.TileCompressedData = UintArrayRunLengthEncoder.Encode(this.m_tiles);
      }
      else
      {
        this.TileDataFormat = 0;
        this.TileSerialiseData = TileMap.GetFlattenedDataset(this.m_tiles, this.Width, this.Height);
      }
    }

    [OnDeserialized]
    private void Deserialise(StreamingContext context) => this.AfterCreationByGMSCSerialiser();

    /// <summary>
    /// Rebuilds m_tiles from whichever array TileDataFormat names, and an unknown format yields a
    /// blank grid of the saved size. If neither array is present the current grid is kept, which
    /// after the parameterless constructor is null. Both arrays are dropped afterwards.
    /// </summary>
    public void AfterCreationByGMSCSerialiser()
    {
      if (this.TileCompressedData == null && this.TileSerialiseData == null)
        return;
      switch (this.TileDataFormat)
      {
        case 0:
          this.m_tiles = TileMap.Get2DDataSet(this.TileSerialiseData, this.SerialiseWidth, this.SerialiseHeight);
          break;
        case 1:
          this.m_tiles = UintArrayRunLengthDecoder.DecodeToUintArray2D(this.TileCompressedData, this.SerialiseWidth, this.SerialiseHeight, 32000, 32000);
          break;
        default:
          this.m_tiles = new uint[this.SerialiseWidth, this.SerialiseHeight];
          break;
      }
      this.TileCompressedData = (int[]) null;
      this.TileSerialiseData = (uint[]) null;
    }

    /// <summary>
    /// Row-major order: y is the outer loop, so tile (x, y) lands at y * width + x. With width 3,
    /// tile (2, 1) is at index 5.
    /// </summary>
    private static uint[] GetFlattenedDataset(uint[,] tiles, int width, int height)
    {
      uint[] flattenedDataset = new uint[width * height];
      int index = 0;
      for (int _y = 0; _y < height; ++_y)
      {
        for (int _x = 0; _x < width; ++_x)
          flattenedDataset[index++] = tiles[_x, _y];
      }
      return flattenedDataset;
    }

    /// <summary>
    /// Reverses GetFlattenedDataset; a null array gives an all-zero grid of the given size.
    /// </summary>
    private static uint[,] Get2DDataSet(uint[] flatArray, int width, int height)
    {
      uint[,] dataset = new uint[width, height];
      if (flatArray != null)
      {
        int index = 0;
        for (int y = 0; y < height; ++y)
        {
          for (int x = 0; x < width; ++x)
            dataset[x, y] = flatArray[index++];
        }
      }
      return dataset;
    }

    /// <summary>
    /// Not serialised. When set, it receives the undo and redo hooks, stored commands and change
    /// notifications.
    /// </summary>
    [InspectableIgnore]
    [UndoDisable]
    [IgnoreDataMember]
    public IChangeable Owner { get; set; }

    bool IChangeable.EventsSuppressed { get; set; }

    void IChangeable.PreUndo()
    {
      IChangeable owner = this.Owner;
      if (owner == null)
        return;
      owner.PreUndo();
    }

    /// <summary>
    /// Undo and Redo do no work here and return this map.
    /// </summary>
    object IChangeable.Undo() => (object) this;

    void IChangeable.PostUndo()
    {
      IChangeable owner = this.Owner;
      if (owner == null)
        return;
      owner.PostUndo();
    }

    void IChangeable.PreRedo()
    {
      IChangeable owner = this.Owner;
      if (owner == null)
        return;
      owner.PreRedo();
    }

    object IChangeable.Redo() => (object) this;

    void IChangeable.PostRedo()
    {
      IChangeable owner = this.Owner;
      if (owner == null)
        return;
      owner.PostRedo();
    }

    /// <summary>
    /// A command is dropped if it is null or if there is no Owner to store it.
    /// </summary>
    void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
    {
      if (_cmd == null)
        return;
      IChangeable owner = this.Owner;
      if (owner == null)
        return;
      owner.StoreUndoCommand(_cmd);
    }

    /// <summary>
    /// Notifies local watchers of _property first, then passes the same arguments to Owner. When
    /// omitted, _property is the calling member's name and _object defaults to this map.
    /// </summary>
    public void Throw_Change(
      [CallerMemberName] string _property = null,
      object _object = null,
      bool _setDirty = true)
    {
      if (_object == null)
        _object = (object) this;
      Changeable.ThrowChangeIn(this.watchedProperties, _property, _object);
      IChangeable owner = this.Owner;
      if (owner == null)
        return;
      owner.Throw_Change(_property, _object, _setDirty);
    }

    void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property) => Changeable.StartWatchingForChangeIn(this.watchedProperties, _callback, _property);

    void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property) => Changeable.StopWatchingForChangeIn(this.watchedProperties, _callback, _property);
  }
}

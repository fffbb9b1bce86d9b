/*
 * Holds a 2D grid of 32-bit tile words. Each word packs a tile index, a colour palette index and
 * four flag bits: inherit, rotate, flip and mirror. Single-cell edits go through the indexer or
 * the Set and flag methods, which check the optional EditMask through CanEdit and raise OnChange.
 * Restore, ResizeMap, AddColumns, AddRows and UpdateInheritance replace or rewrite the whole
 * array. For serialisation the grid is written with its width and height, either run-length
 * encoded or as a flat row-major array, whichever is shorter, and it is rebuilt after loading. The
 * IChangeable members forward undo hooks and change notices to Owner.
 */
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System;
using GMSCLibrary23;
using SolbeTec.Inspector;
using SolbeTec.Resources.Compression.RLE;


namespace SolbeTec.Resources
{
	#region ** TileMap Resource

	/// <summary>
	/// Only the [DataMember] fields are serialised. The grid itself travels through the transfer
	/// arrays, which the serialisation callbacks fill and empty.
	/// </summary>
	[DataContract]
	[GMSCNotifyCreated]
	public class TileMap : IChangeable
	{
		#region ** TileFlags

		// bit 31 : inherit tile
		// bit 30 : rotate 90 (clockwise)
		// bit 29 : flip
		// bit 28 : mirror
		// bits 27-19 : tile's Colour palette index
		// bits 18-0 : actual tile index

		public const int	TileBit_Inherit                     = 31;
        public const int    TileBit_Flip                        = 29;
		public const int	TileBit_Mirror                      = 28;
		public const int	TileBit_Rotate90                    = 30;
		public const int	TileBit_TileIndex                   = 0;
		public const int	TileBit_ColourIndex                 = 19;

		/// <summary>
		/// The tile index uses bits 0-18 and the colour index bits 19-27, so the two fields do not
		/// overlap.
		/// </summary>
		public const int	TileBitRange_TileIndex              = 19;
		public const int	TileBitRange_ColourIndex            = 9;

		/// <summary>
		/// 19 bits allow a tile index of at most 524287, and 9 bits allow a colour index of at most
		/// 511.
		/// </summary>
		public const uint	TileMaxValue_TileIndex              = (1u << TileBitRange_TileIndex) - 1u;
		public const uint	TileMaxValue_ColourIndex            = (1u << TileBitRange_ColourIndex) - 1u;

        /// <summary>
        /// Single-bit flag masks: inherit is 0x80000000, rotate is 0x40000000, flip is 0x20000000
        /// and mirror is 0x10000000.
        /// </summary>
        public const uint TileBitMask_Inherit					= (1u << TileBit_Inherit);
        public const uint TileBitMask_Flip						= (1u << TileBit_Flip);
        public const uint TileBitMask_Mirror					= (1u << TileBit_Mirror);
		public const uint TileBitMask_Rotate90					= (1u << TileBit_Rotate90);
		/// <summary>
		/// Shifted masks: tile index 0x0007FFFF, colour index 0x0FF80000.
		/// </summary>
		public const uint TileBitMask_TileIndex					= TileMaxValue_TileIndex << TileBit_TileIndex;
        public const uint TileBitMask_ColourIndex               = TileMaxValue_ColourIndex << TileBit_ColourIndex;
        public const uint TileBitMask_All						= 0xffffffff;

		#endregion

		/// <summary>
		/// 0 means the tiles are in TileSerialiseData and 1 means they are in TileCompressedData.
		/// Because EmitDefaultValue is false, format 0 is left out of the output.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public int TileDataFormat = 0;

		/// <summary>
		/// The width and height are stored separately because neither transfer array keeps the
		/// grid's shape.
		/// </summary>
		[DataMember]
		public int SerialiseWidth;

		[DataMember]
		public int SerialiseHeight;
	
		/// <summary>
		/// These arrays are set only while serialising and are cleared once the grid is rebuilt. A
		/// null array is left out of the output.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public uint[] TileSerialiseData;

		[DataMember(EmitDefaultValue = false)]
		public int[] TileCompressedData;

		private uint[,] m_tiles;
		[InspectableIgnore]
		public uint[,] Tiles
		{
			get { return m_tiles; }
			set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref m_tiles, this, nameof(Tiles), true); }
		}

		[UndoDisable]
		[InspectableIgnore]
		public uint this[int _x, int _y]
		{
			get { return m_tiles[_x, _y];	}
			set 
			{
				// A write stores the whole packed word, flags included, and is silently ignored
				// where CanEdit refuses. Reads are not checked against the mask.
				if (CanEdit(_x, _y))
				{
					m_tiles[_x, _y] = value;
					OnChange?.Invoke(this);
				}
			}
		}

		/// <summary>
		/// Both dimensions are read from the live array, so they follow any resize. m_tiles is null
		/// after the parameterless constructor until data is loaded.
		/// </summary>
		public int Width { get { return m_tiles.GetLength(0); } }
		public int Height { get { return m_tiles.GetLength(1); } }

		/// <summary>
		/// When set, the mask limits every single-cell write to cells whose entry is true. When
		/// null, the whole map is editable.
		/// </summary>
		[InspectableIgnore]
		public bool[,] EditMask { get; set; }

		public event TileMapChanged OnChange;
		public event TileMapRestored OnRestore;

		public event TileMapSizeIncreased OnSizeIncrease;
		public event TileMapSizeDecreased OnSizeDecrease;

		public TileMap(int _width, int _height)
		{
			m_tiles = new uint[_width, _height];
		}

		/// <summary>
		/// Cloning the array means the new map shares no cells with its source. Events, Owner and
		/// EditMask are not carried over.
		/// </summary>
		public TileMap(TileMap _copy)
		{
			m_tiles = (uint[,])_copy.m_tiles.Clone();
		}

		public TileMap(uint[,] _data)
		{
			m_tiles = (uint[,])_data.Clone();
		}

		[Newtonsoft.Json.JsonConstructor]
		public TileMap()
		{

		}

		public Guid UndoActionId { get; set; }

		/// <summary>
		/// The given array is cloned and OnRestore fires with the caller's data instead of
		/// OnChange. EditMask is not checked.
		/// </summary>
		public void Restore(uint[,] _restoretiles, object _userData)
		{
			m_tiles = (uint[,])_restoretiles.Clone();
			OnRestore?.Invoke(this, _userData);
		}

		/// <summary>
		/// Grows the map so that a brush of the given size at (_x, _y) fits. A negative position
		/// shifts the existing tiles right or down. Example: on a 10x10 map with _x = -3 and a
		/// 4-wide brush, columns is 3 and width is max(13, 4) = 13, so old column 0 ends up at
		/// column 3.
		/// </summary>
		public void AdjustToZero(int _x, int _y, int _brushWidth, int _brushHeight)
		{
			var columns		= 0;
			var rows		= 0;
			var width		= Width;
			var height		= Height;
			var resize		= false;
			if (_x < 0)
			{
				columns		= -_x;
				width		= (Math.Max(Width + columns, _brushWidth));
				resize		= true;
			}
			else if (_x + _brushWidth >= Width)
			{
				width		= (_x + _brushWidth);
				resize		= true;
			}

			if (_y < 0)
			{
				rows		= -_y;
				height		= (Math.Max(Height + rows, _brushHeight));
				resize		= true;
			}
			else if (_y + _brushHeight >= Height)
			{
				height		= (_y + _brushHeight);
				resize		= true;
			}

			if (resize)
			{
				ResizeMap(columns, rows, 0, 0, width, height);
			}
		}

        /// <summary>
        /// Allocates the new grid, then copies the old tiles starting at (_firstCopiedColumn,
        /// _firstCopiedRow) to the offset (_initialColumns, _initialRows). Cells with no source
        /// stay 0.
        /// </summary>
        public void ResizeMap(int _initialColumns, int _initialRows, int _firstCopiedColumn, int _firstCopiedRow, int _newWidth, int _newHeight)
        {
            var copy = m_tiles;
            m_tiles = new uint[_newWidth, _newHeight];
            CopyMap(copy, _initialColumns, _initialRows, _firstCopiedColumn, _firstCopiedRow, _newWidth - _initialColumns, _newHeight - _initialRows);
            // Growth and shrinking are judged by total cell count. If the area does not change,
            // for example 10x20 resized to 20x10, neither size event fires.
            if (copy.Length < m_tiles.Length)
            {
                OnSizeIncrease?.Invoke(_initialColumns, _initialRows, _newWidth, _newHeight);
            }
            else if (copy.Length > m_tiles.Length)
            {
                OnSizeDecrease?.Invoke(copy.GetLength(0), copy.GetLength(1), _newWidth, _newHeight);
            }
        }

		/// <summary>
		/// Adds _numColumns zero columns on the left when _start is true, shifting the tiles right,
		/// and otherwise on the right. No change or size event is raised.
		/// </summary>
		public void AddColumns(int _numColumns, bool _start)
		{
			var copy = m_tiles;
			m_tiles = new uint[Width + _numColumns, Height];
			CopyMap(copy, _start ? _numColumns : 0, 0, 0, 0, copy.GetLength(0), copy.GetLength(1));
		}

		public void AddRows(int _numRows, bool _start)
		{
			var copy = m_tiles;
			m_tiles = new uint[Width, Height + _numRows];
			CopyMap(copy, 0, _start ? _numRows : 0, 0, 0, copy.GetLength(0), copy.GetLength(1));
		}

		/// <summary>
		/// Refreshes each inherited cell from the parent map: it takes the parent's word at the
		/// same position, or 0 outside the parent, and forces the inherit bit on. For example, a
		/// parent word of 5 becomes 0x80000005. OnChange fires once, and only if some cell changed.
		/// EditMask is not checked.
		/// </summary>
		public void UpdateInheritance(TileMap _parentMap)
		{
			bool changed = false;
			var parentWidth = _parentMap.Width;
			var parentHeight = _parentMap.Height;
			for (int i = 0; i < Width; i++)
			{
				for (int j = 0; j < Height; j++)
				{
					if(IsTileInherited(i, j))
					{
						// apply new tile
						var val = ((i < _parentMap.Width && j < _parentMap.Height) ? _parentMap[i, j] : 0);
						val |= TileBitMask_Inherit;
						changed |= val != m_tiles[i, j];
						m_tiles[i, j] = val;
					}
				}
			}

			if (changed)
			{
				OnChange?.Invoke(this);
			}
		}
		#region ** Methods

		/// <summary>
		///  Sets the index of the texture to use for the background of the tile
		/// </summary>
		/// <param name="_x">X</param>
		/// <param name="_y">Y</param>
		/// <param name="_value">The background index</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SetTileIndex(int _x, int _y, uint _value)
		{
			// Values above 524287 are clamped to 524287 rather than spilling into the colour bits.
			SetMaskValue(_x, _y, TileBitMask_TileIndex, TileBit_TileIndex, TileMaxValue_TileIndex, _value);
		}


		/// <summary>
		/// Sets the index of the colours to use to modify the background of the tile
		/// </summary>
		/// <param name="_x">X</param>
		/// <param name="_y">Y</param>
		/// <param name="_value">The tile modifiers index</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SetColourIndex(int _x, int _y, uint _value)
		{
			// Example: colour 3 is stored as 3 << 19 = 0x00180000, leaving the tile index and
			// flags unchanged.
			SetMaskValue(_x, _y, TileBitMask_ColourIndex, TileBit_ColourIndex, TileMaxValue_ColourIndex, _value);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void InheritTile(int _x, int _y, bool _set)
		{
			// Each flag setter goes through SetBits, so it obeys EditMask and raises OnChange.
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


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public uint GetTileIndex(int _x, int _y)
		{
			var val = m_tiles[_x, _y];
			return GetMaskValue(val, TileBitMask_TileIndex, TileBit_TileIndex);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public uint GetColourIndex(int _x, int _y)
		{
			var val = m_tiles[_x, _y];
			return GetMaskValue(val, TileBitMask_ColourIndex, TileBit_ColourIndex);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsTileInherited(int _x, int _y)
		{
			var val = m_tiles[_x, _y];
			return CheckBits(val, TileBitMask_Inherit);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsTileFlipped(int _x, int _y)
		{
			var val = m_tiles[_x, _y];
			return CheckBits(val, TileBitMask_Flip);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsTileRotated(int _x, int _y)
		{
			var val = m_tiles[_x, _y];
			return CheckBits(val, TileBitMask_Rotate90);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsTileMirrored(int _x, int _y)
		{
			var val = m_tiles[_x, _y];
			return CheckBits(val, TileBitMask_Mirror);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint GetTileIndex(uint _value)
		{
			return GetMaskValue(_value, TileBitMask_TileIndex, TileBit_TileIndex);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint GetColourIndex(uint _value)
		{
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


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool CheckBits(uint _value, uint _bits)
		{
			// The result is true only when every bit in _bits is set.
			return ((_value & _bits) == _bits);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint GetMaskValue(uint _value, uint _bits, int _shift)
		{
			// The value is masked, then shifted down. Example: 0x80180005 with the colour mask
			// gives 0x00180000 >> 19 = 3, and with the tile mask gives 5.
			return ((_value & _bits) >> _shift);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void SetBits(int _x, int _y, uint _bits, bool _set)
		{
			if (CanEdit(_x, _y))
			{
				if (_set)
				{
					m_tiles[_x, _y] |= _bits;
				}
				else
				{
					m_tiles[_x, _y] &= ~_bits;
				}
				OnChange?.Invoke(this);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void SetMaskValue(int _x, int _y, uint _bits, int _shift, uint _max, uint _value)
		{
			if (CanEdit(_x, _y))
			{
				// The value is clamped before shifting so it cannot reach neighbouring fields. The
				// old field is then cleared with ~_bits before the new bits are ORed in.
				_value = (Math.Min(_max, _value)) << _shift;
				m_tiles[_x, _y] = (m_tiles[_x, _y] & ~_bits) | _value;
				OnChange?.Invoke(this);
			}
		}

		#endregion

		#region ** CopyMap
		/// <summary>
		/// Copies a _numColumns by _numRows block from (_sourceX, _sourceY) in _copy to (_destX,
		/// _destY) in m_tiles. Source cells past the old grid's edge are skipped. The destination
		/// is not bounds-checked, so callers size m_tiles first.
		/// </summary>
		protected void CopyMap(uint[,] _copy, int _destX, int _destY, int _sourceX, int _sourceY, int _numColumns, int _numRows)
		{
			// Win the copy values back into the map, but don't set bounds failures
			var width		= _copy.GetLength(0);
			var height		= _copy.GetLength(1);
			var _copyEnd	= _sourceX + _numColumns;
			var _rowEnd		= _sourceY + _numRows;
			for (int _x = _sourceX; _x < _copyEnd; _x++)
			{
				for (int _y = _sourceY; _y < _rowEnd; _y++)
				{
					if (_x < width && _y < height)
					{ 
						m_tiles[_destX + (_x - _sourceX), _destY + (_y - _sourceY)] = _copy[_x, _y];
					}
				}				
			}
		}
		#endregion


		public bool CanEdit(int _x, int _y)
		{
			// Coordinates outside the mask count as not editable. With no mask, every coordinate
			// passes.
			return (EditMask == null) || (_x >= 0 && _x < EditMask.GetLength(0) && _y >= 0 && _y < EditMask.GetLength(1) && EditMask[_x, _y]);
		}

		#region ** Serialisation

		[OnSerializing]
		void Serialise(StreamingContext context)
		{
			// Uses the run-length form only when it is strictly shorter than Width * Height
			// entries, and the flat form otherwise. Both arrays are nulled first, so only the
			// chosen one is written.
			var encodedLength = UintArrayRunLengthEncoder.GetEncodedLength(m_tiles);
			var flatLength = (Width * Height);

			// store sizes
			SerialiseWidth = Width;
			SerialiseHeight = Height;

			TileCompressedData = null;
			TileSerialiseData = null;

			if (encodedLength < flatLength)
			{
				TileDataFormat = 1;
				TileCompressedData = UintArrayRunLengthEncoder.Encode(m_tiles);
			}
			else
			{
				TileDataFormat = 0;
				TileSerialiseData = GetFlattenedDataset(m_tiles, Width, Height);
			}
		}

		[OnDeserialized]
		void Deserialise(StreamingContext context)
		{
			AfterCreationByGMSCSerialiser();
		}

		public void AfterCreationByGMSCSerialiser()
		{
			// Does nothing unless a transfer array was loaded, so a map built in memory keeps its
			// grid. An unknown format yields an all-zero grid of the stored size.
			if ((TileCompressedData != null) || (TileSerialiseData != null))
			{
				switch (TileDataFormat)
				{
					case 0:
					m_tiles = Get2DDataSet(TileSerialiseData, SerialiseWidth, SerialiseHeight);
					break;

					case 1:
					m_tiles = UintArrayRunLengthDecoder.DecodeToUintArray2D(TileCompressedData, SerialiseWidth, SerialiseHeight, 32000, 32000);
					break;

					default:
					m_tiles = new uint[SerialiseWidth, SerialiseHeight];
					break;
				}

				TileCompressedData = null;
				TileSerialiseData = null;
			}

		}

		/// <summary>
		/// Flattens in row-major order, so the index is row * width + col. Example: cell (2, 1) of
		/// a 4-wide map goes to index 6. Get2DDataSet reverses this mapping.
		/// </summary>
		private static uint[] GetFlattenedDataset(uint[,] tiles, int width, int height)
		{
			var data = new uint[width * height];
			int index = 0;
			for (int row = 0; row < height; row++)
			{
				for (int col = 0; col < width; col++)
				{
					data[index++] = tiles[col, row];
				}
			}

			return data;
		}

		private static uint[,] Get2DDataSet(uint[] flatArray, int width, int height)
		{
			// A null flat array yields an all-zero grid of the requested size.
			var data = new uint[width, height];

			if (flatArray != null)
			{
				int index = 0;
				for (int row = 0; row < height; row++)
				{
					for (int col = 0; col < width; col++)
					{
						data[col, row] = flatArray[index++];
					}
				}
			}

			return data;
		}

		#endregion


		#region ** IChangeable

		/// <summary>
		///  Owner of this instance, when this instance is being modified, it is the owner that
		///  handles the change event, not the instance itself
		/// </summary>
		[UndoDisable]
		[InspectableIgnore]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }

		bool IChangeable.EventsSuppressed { get; set; }

		void IChangeable.PreUndo()
		{
			Owner?.PreUndo();
		}

		/// <summary>
		/// Undo and Redo do no work here. They return this map as the object to refresh, and the
		/// Pre and Post hooks only forward to Owner.
		/// </summary>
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

		void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
		{
			// Null commands are dropped. Other commands are passed to Owner, if there is one.
			if (_cmd is null)
				return;

			Owner?.StoreUndoCommand(_cmd);
		}

		/// <summary>
		/// Maps a property name to the callbacks watching it.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ChangedEventCallback>> watchedProperties = new ();

		/// <summary>
		/// CallerMemberName fills _property with the calling member's name. Local watchers are
		/// notified first, with this map as the default sender, and then the same change is passed
		/// up to Owner.
		/// </summary>
		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			if (_object is null)
				_object = this;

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
		#endregion
	}

	#endregion
}

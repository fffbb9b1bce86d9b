/*
 * Keeps a growable rectangle of tiles in a TileMap, next to a bool grid m_used that marks which
 * cells have been set. Every setter first calls ExpandMap, so writing outside the current bounds
 * grows the brush; it then marks the cell used and ORs a TileMap.Mask bit into Mask to record
 * which parts of the tile data were touched. PaintTile and EraseTile combine tile values through
 * such a mask. m_tilemap and m_used must keep the same size, which is why AddColumns and AddRows
 * resize both. ResizeBrush repeats the brush in a grid, and GetTileIndicesString summarises the
 * used indices as ranges.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

using SolbeTec.Core.Utils;
using SolbeTec.Inspector;

namespace SolbeTec.MVC
{
	public class TileBrush
	{
		/*
		 * Data
		 */

		private TileMap				m_tilemap;
		/// <summary>
		/// Always sized like m_tilemap; a mismatch would let m_used indexing go out of range.
		/// </summary>
		private bool[,]				m_used;

		public int					Width
		{
			get { return this.m_tilemap.Width; }
		}

		public int					Height
		{
			get { return this.m_tilemap.Height; }
		}

        public bool                 Valid
        {
            get { return m_tilemap.Width > 0 && m_tilemap.Height > 0; }
        }

        // This mask will indicate which parts of the tiles we want to clone,
        // so wen we can clone everything, without overwriting unnecessary
        // data, for example indexes we have never set in the brush.
        public uint                 Mask { get; set; }

		public bool[,]				SelectionMask
		{
			// Returns a copy, so callers cannot change which cells the brush counts as used.
			get { return (bool[,])m_used.Clone(); }
		}

		[InspectableIgnore]
		public uint					this[int _x, int _y]
		{
			// Reading does not grow the brush; coordinates must already lie inside it.
			get { return this.m_tilemap[_x, _y]; }

			set
			{
				// May shift coordinates: a negative x or y becomes 0 after cells are prepended, so
				// the write below lands on the new cell.
				this.ExpandMap(ref _x, ref _y);

				this.m_tilemap[_x, _y] = value;
				this.m_used[_x, _y] = true;
				
				// We have changed the whole tile, we want it all
				this.Mask = 0xFFFFFFFF;
			}
		}

		/*
		 * Interface
		 */

		public TileBrush (int _width, int _height)
		{
			this.m_tilemap	= new TileMap(_width, _height);
			this.m_used		= new bool[_width, _height];
			// Starts at 0, so a fresh brush carries no tile data until a setter adds mask bits.
			this.Mask		= 0x00;
		}

		public TileBrush (TileBrush _copy)
		{
			// Copies both the map and the used grid, so later edits to either brush do not affect
			// the other.
			this.m_tilemap	= new TileMap(_copy.m_tilemap);
			this.m_used		= (bool[,])(_copy.m_used.Clone());
			this.Mask		= _copy.Mask;
		}

		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		public static uint PaintTile (uint _current, uint _brush, uint _mask)
		{
			// Masked bits come from the brush and the rest from the current value: current 0xAB,
			// brush 0xCD and mask 0x0F give 0xAD.
			return (_current & ~_mask) | (_brush & _mask);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint EraseTile (uint _current, uint _brush, uint _mask)
		{
			// Clears the masked bits: current 0xAB with mask 0x0F gives 0xA0.
			return _current & ~_mask;
		}

		public static bool ValidTileCoord (ipoint _coord, int _mapWidth, int _mapHeight)
		{
			// Bounds are half-open: valid x runs from 0 to _mapWidth - 1.
			return( _coord.x >= 0 && _coord.x < _mapWidth && _coord.y >= 0 && _coord.y < _mapHeight );
		}

		public void AddColumns (int _numColumns, bool _start)
		{
			bool[,]		copy = this.m_used;
			// Width and Height are read from m_tilemap, so they must be captured before the
			// tilemap grows; otherwise CopyUsed would read past the old grid.
			int			copyWidth = this.Width;
			int			copyHeight = this.Height;

			this.m_used = new bool[copyWidth + _numColumns, copyHeight];
			// When adding at the start, old cells shift right by _numColumns, so with 2 added, old
			// column 0 becomes column 2.
			this.CopyUsed (copy, _start ? _numColumns : 0, 0, 0, 0, copyWidth, copyHeight);

			this.m_tilemap.AddColumns (_numColumns, _start);
		}

		public void AddRows (int _numRows, bool _start)
		{
			bool[,]		copy = this.m_used;
			int			copyWidth = this.Width;
			int			copyHeight = this.Height;

			this.m_used = new bool[copyWidth, copyHeight + _numRows];
			this.CopyUsed (copy, 0, _start ? _numRows : 0, 0, 0, copyWidth, copyHeight);

			this.m_tilemap.AddRows (_numRows, _start);
		}

		protected void CopyUsed (bool[,] _copy, int _destX, int _destY, int _sourceX, int _sourceY, int _numColumns, int _numRows)
		{
			for (int srcX = _sourceX; srcX < _sourceX + _numColumns; ++srcX)
			{
				for (int srcY = _sourceY; srcY < _sourceY + _numRows; ++srcY)
				{
					// The destination grid must be large enough to hold the copied rectangle at
					// its offset.
					this.m_used[_destX + (srcX - _sourceX), _destY + (srcY - _sourceY)] = _copy[srcX, srcY];
				}
			}
		}

		protected void ExpandMap (ref int _x, ref int _y)
		{
			// x = -2 prepends 2 columns and retargets column 0. With width 3 and x = 5, 3 columns
			// are appended so x becomes the last column.
			if (_x < 0)
			{
				this.AddColumns (-_x, true);
				_x = 0;
			}
			else if (_x >= this.Width)
			{
				this.AddColumns (_x - this.Width + 1, false);
			}

			if (_y < 0)
			{
				this.AddRows (-_y, true);
				_y = 0;
			}
			else if (_y >= this.Height)
			{
				this.AddRows (_y - this.Height + 1, false);
			}
		}

		public void ResizeBrush (int _size)
		{
			// A size of 1 or less leaves the brush unchanged.
			if (_size > 1)
			{
				int			baseWidth = this.Width;
				int			baseHeight = this.Height;

				// A 2x1 brush at size 3 grows to 6x3, and the original block is then copied into
				// the other 8 slots.
				int			targetWidth = baseWidth * _size;
				int			targetHeight = baseHeight * _size;

				this.AddColumns (targetWidth - baseWidth, false);
				this.AddRows (targetHeight - baseHeight, false);

				for (int col = 0; col < _size; ++col)
				{
					for (int row = 0; row < _size; ++row)
					{
						// The block at the origin is skipped because it is the source; since it is
						// never overwritten, every copy reads the original cells.
						if (col != 0 || row != 0)
						{
							int		tileX = col * baseWidth;
							int		tileY = row * baseHeight;

							for (int x = 0; x < baseWidth; ++x)
							{
								for (int y = 0; y < baseHeight; ++y)
								{
									this.m_tilemap[tileX + x, tileY + y] = this.m_tilemap[x, y];
									this.m_used[tileX + x, tileY + y] = this.m_used[x, y];
								}
							}
						}
					}
				}
			}
		}

		public string GetTileIndicesString()
		{
			// Used indices are collected row by row, made distinct and sorted. Consecutive runs
			// are then joined, so 1,2,3,7,9,10 gives "1 - 3, 7, 9 - 10".
			string										tileIndexText = "";

			List<uint>									tileIndexes = new List<uint> (this.Height * this.Width);
			for (int row = 0; row < this.Height; ++row)
			{
				for (int col = 0; col < this.Width; ++col)
				{
					if (this.IsTileUsed (col, row))
					{
						tileIndexes.Add(this.GetTileIndex(col, row));
					}
				}
			}

            // Remove dup's and sort the list of tiles used
            List<uint> newTileIndexes = tileIndexes.Distinct().ToList();
			newTileIndexes.Sort();

			int i = 0; int j;
			int tileCount = newTileIndexes.Count;
			while (i < tileCount)
			{
				j = i;
				tileIndexText += newTileIndexes[i].ToString();
				// Moves j forward while the next value is exactly one more than the current one.
				for (; ((j + 1) < tileCount) && (newTileIndexes[j + 1] == (newTileIndexes[j] + 1)); j++);
				if (j != i) tileIndexText += " - " + newTileIndexes[j].ToString();
				tileIndexText += ", ";
				i = j + 1;
			}

			// remove the last comma and space
			if (tileIndexText.Length > 2)
			{
				tileIndexText = tileIndexText.Remove(tileIndexText.Length - 2);
			}

			return tileIndexText;
		}

		public void ClearTile (int _x, int _y)
		{
			// Does not grow the brush or change Mask; the coordinates must already be in range.
			this.m_tilemap[_x, _y] = 0;
			this.m_used[_x, _y] = false;
		}

		public void SetTileIndex (int _x, int _y, uint _value)
		{
			this.ExpandMap(ref _x, ref _y);
			this.m_tilemap.SetTileIndex(_x, _y, _value);
			this.m_used[_x, _y] = true;
			// Each setter ORs in only its own part's bit, so Mask builds up every part written
			// since creation. The indexer setter sets all bits instead.
			this.Mask |= (uint)TileMap.Mask.Index;
		}

		public void SetColourIndex (int _x, int _y, uint _value)
		{
			this.ExpandMap(ref _x, ref _y);
			this.m_tilemap.SetColourIndex(_x, _y, _value);
			this.m_used[_x, _y] = true;
			this.Mask |= (uint)TileMap.Mask.Colour;
		}

		public void InheritTile (int _x, int _y, bool _set)
		{
			this.ExpandMap(ref _x, ref _y);
			this.m_tilemap.InheritTile(_x, _y, _set);
			this.m_used[_x, _y] = true;
			this.Mask |= (uint)TileMap.Mask.Inherit;
		}

		public void FlipTile (int _x, int _y, bool _set)
		{
			this.ExpandMap(ref _x, ref _y);
			this.m_tilemap.FlipTile(_x, _y, _set);
			this.m_used[_x, _y] = true;
			this.Mask |= (uint)TileMap.Mask.Flip;
		}

		public void RotateTile (int _x, int _y, bool _set)
		{
			this.ExpandMap(ref _x, ref _y);
			this.m_tilemap.RotateTile(_x, _y, _set);
			this.m_used[_x, _y] = true;
			this.Mask |= (uint)TileMap.Mask.Rotate;
		}

		public void MirrorTile (int _x, int _y, bool _set)
		{
			this.ExpandMap(ref _x, ref _y);
			this.m_tilemap.MirrorTile(_x, _y, _set);
			this.m_used[_x, _y] = true;
			this.Mask |= (uint)TileMap.Mask.Mirror;
		}

		public bool IsTileUsed (int _x, int _y)
		{
			// Does not grow the brush; coordinates outside the grid throw
			// IndexOutOfRangeException.
			return this.m_used[_x, _y];
		}

		public uint GetTileIndex (int _x, int _y)
		{
			return this.m_tilemap.GetTileIndex(_x, _y);
		}

		public uint GetColourIndex (int _x, int _y)
		{
			return this.m_tilemap.GetColourIndex(_x, _y);
		}

		public bool IsTileInherited (int _x, int _y)
		{
			return this.m_tilemap.IsTileInherited(_x, _y);
		}

		public bool IsTileFlipped (int _x, int _y)
		{
			return this.m_tilemap.IsTileFlipped(_x, _y);
		}

		public bool IsTileRotated (int _x, int _y)
		{
			return this.m_tilemap.IsTileRotated(_x, _y);
		}

		public bool IsTileMirrored (int _x, int _y)
		{
			return this.m_tilemap.IsTileMirrored(_x, _y);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using SolbeTec.Inspector23LTS22;


namespace SolbeTec.ResourcesLTS22
{
    #region Tileset Data Classes

    /// <summary>
    /// Tile animation table: m_frames[tile, frame] holds the tile index shown for that tile at that
    /// frame, with every tile showing itself when it is not animated.
    /// </summary>
    [DataContract]
    public class TileAnimation
    {
        [DataMember, InspectableIgnore]
        public uint[] FrameData { get; private set; }

        /// <summary>
        /// This value is written out for serialisation only; the setter ignores incoming values
        /// because RegenerateFrameData rebuilds the table from the tileset on load.
        /// </summary>
        [DataMember, InspectableIgnore]
        private int SerialiseFrameCount
        {
            get { return FrameData_FrameCount; }
            // should only ever be the default value of 1, ignore any attempt to set it
            set { }
        }

        //Intended for use in regenerating data between a model and view
        public int FrameData_TileCount
        {
            get { return m_frames.GetLength(0); }
        }

        public int FrameData_FrameCount
        {
            get { return m_frames.GetLength(1); }
        }

        
        [InspectableIgnore]
        public uint this[int _tile, int _frame]
        {
            get { return m_frames[_tile, _frame]; }
        }

        public event TileAnimationChanged OnChange;

        /// <summary>
        /// Starts as an empty 0x0 table, so both counts are zero until RegenerateFrameData or the
        /// copying constructor fills it.
        /// </summary>
        uint[,] m_frames = new uint[0,0];

#region Construction
        public TileAnimation()
        {
        }

        public TileAnimation(uint[,] _data)
        {
            // The input is cloned so later changes to the caller's array cannot alter this
            // animation.
            m_frames = (uint[,])_data.Clone();
        }

#endregion

#region Animation Generation
        /// <summary>
        /// Recreates the animated tile dictionary and then from that regenerates the full tile animation matrix
        /// </summary>
        public void RegenerateFrameData(GMTileSet _model)
        {
            var models = _model.tileAnimationFrames;

            //Get max number of frames from all animations
            int maxFrames = 1;
            // At least one frame column is kept even with no animations, so each tile still maps
            // to itself.
            foreach (var animation in models)
            {
                maxFrames = Math.Max(animation.frames.Count, maxFrames);
            }

            //If this is the first run create a new array, else update the old one
            if (m_frames == null || maxFrames != FrameData_FrameCount || _model.tile_count != FrameData_TileCount)
            {
                // The table is reallocated only when its shape changes; otherwise the old array is
                // reused and fully overwritten below.
                m_frames = new uint[_model.tile_count, maxFrames];
            }


            //Set every tile to only be itself
            int tileCount = FrameData_TileCount;
            int frameCount = FrameData_FrameCount;
            for (int i = 0; i < tileCount; i++)
            {
                for (int k = 0; k < frameCount; k++)
                {
                    // Every frame of every tile is reset to the tile itself first, so tiles not
                    // covered by any sequence stay static and stale entries are cleared.
                    m_frames[i, k] = (uint)i;
                }
            }

            // Duplicate starting tiles must be removed before sequences are written, otherwise the
            // order of sequences would decide which one wins.
            var dict = CreateAnimationDictionary(models);
            RegenerateAnimSequences(dict);

            OnChange?.Invoke(this);
        }

        /// <summary>
        /// Creates a dictionary with the sequence starting tile as the key and the frames of that sequence as its value.
        /// Sequences that share a starting tile with another sequence are left out.
        /// </summary>
        private Dictionary<uint, List<uint>> CreateAnimationDictionary(IReadOnlyList<GMTileAnimation> _anims)
        {
            int animationCount = _anims.Count;

            List<uint> removeList = new List<uint>(animationCount);

            //Define our dictionary now that we know how many tiles to expect to see
            Dictionary<uint, List<uint>> animDict = new Dictionary<uint, List<uint>>(animationCount);

            //Add each animation by its first tile, remembering starting tiles used more than once
            foreach (var anim in _anims)
            {
                // Each sequence needs at least one frame; an empty frames list throws here.
                uint animFirstTile = anim.frames[0];

                if (!animDict.ContainsKey(animFirstTile))
                {
                    animDict.Add(animFirstTile, anim.frames);
                }
                else
                {
                    // Every repeat of a starting tile is recorded, and the first one added is
                    // removed too, so no sequence sharing a start is used. For example, two
                    // sequences starting at tile 5 both drop out.
                    removeList.Add(animFirstTile);
                }
            }

            foreach (var tile in removeList)
            {
                animDict.Remove(tile);
            }

            return animDict;
        }

       
        /// <summary>
        /// Expects a dictionary with a key made of the sequence starting tile and the list of frames of that sequence,
        /// and writes the resulting frame sequence of each tile into the animation matrix
        /// </summary>
        private void RegenerateAnimSequences(Dictionary<uint, List<uint>> _createdAnimations)
        {
            int tileCount = FrameData_TileCount;
            int frameCount = FrameData_FrameCount;


            //used to track if a tile is exclusive to a sequence or borrowed by more than one/other sequences
            uint[] borrowedTileTracker = new uint[tileCount];

            //Add all tiles to the borrowedTileTracker where the sequence has been created
            foreach (var anim in _createdAnimations)
            {
                // Sequences that start outside the tile range are skipped in both passes, so they
                // neither count as borrowers nor write frames.
                if (anim.Key >= tileCount) continue;

                // Distinct makes a tile that repeats inside one sequence count once, so the
                // tracker counts sequences, not occurrences.
                foreach (var tile in anim.Value.Distinct())
                {
                    if (tile >= tileCount) continue;

                    borrowedTileTracker[tile]++;
                }
            }

            //Add each permutation to the tileset data
            //Either it moves to the next animation, or back to the start
            foreach (var anim in _createdAnimations)
            {
                if (anim.Key >= tileCount) continue;

                var andFrames = anim.Value;
                var numFrames = andFrames.Count;

                for (int currentFrame = 0; currentFrame < numFrames; currentFrame++)
                {
                    var tile = andFrames[currentFrame];

                    // Tile 0 is never given an animation row, and frame tiles past the tile count
                    // are ignored.
                    if (tile == 0 || tile >= tileCount) continue;

                    // Only the first occurrence of a repeated tile in a sequence writes its row,
                    // so a later repeat cannot overwrite it.
                    if (currentFrame != 0 && andFrames.IndexOf(tile) != currentFrame) continue;

                    // The starting tile always gets its row. Any other tile gets one only when
                    // this is the only sequence using it and no other sequence starts on it, since
                    // otherwise it could follow more than one sequence.
                    if (currentFrame == 0 || borrowedTileTracker[tile] == 1u && !_createdAnimations.ContainsKey(tile))
                    {
                        for (int i = 1; i < frameCount; i++)
                        {
                            // Column 0 stays as the tile itself; later columns follow the sequence
                            // and wrap around. With frames [4,5,6], tile 5 gets 5,6,4,5,...
                            m_frames[tile, i] = andFrames[(currentFrame + i) % numFrames];
                        }
                    }
                }
            }
        }
#endregion

#region Serialisation
        [OnSerializing]
        void OnSerialising(StreamingContext context)
        {
            int str      = m_frames.GetLength(0);
			int coords   = m_frames.GetLength(1);
			
			// The 2D table is flattened row by row, tile first and then frame, so the data holds
			// tile count times frame count entries.
			FrameData = new uint[coords*str];
				
			int i = 0;
			
			for  ( int k=0; k < str; k++) {
                for (int j = 0; j < coords; j++)
                {
					FrameData[i++] = m_frames[k,j];
                }
            }
        }

        internal void OnDeserialised(GMTileSet _tileset)
        {
            // The table is rebuilt from the tileset's animation sequences rather than from the
            // flattened FrameData.
            RegenerateFrameData(_tileset);
        }
#endregion
    }

    /// <summary>
    /// The brush stores copied tiles in its own TileMap, and m_used marks which cells are selected;
    /// both must always have the same size.
    /// </summary>
    public class TileBrush
    {
        TileMap m_tilemap;
        bool[,] m_used;

        public int Width { get { return m_tilemap.Width; } }
        public int Height { get { return m_tilemap.Height; } }
        /// <summary>
        /// After ShrinkBrush finds no selection the brush is 0x0, and Valid is then false.
        /// </summary>
        public bool Valid { get { return m_tilemap.Width > 0 && m_tilemap.Height > 0; } }

        /// <summary>
        /// Bitmask indicating which properties are actually copied to the map.
        /// </summary>
        [InspectableIgnore]
        public uint Mask { get; set; }

        /// <summary>
        /// Bool array of entries in brush active for painting.
        /// </summary>
        [InspectableIgnore]
        public bool[,] SelectionMask { get { return (bool[,])m_used.Clone(); } }


        [InspectableIgnore]
        public uint this [int _x, int _y]
        {
            get { return m_tilemap[_x, _y]; }
            set
            {
                // Writing to a cell outside the brush grows it first; a negative coordinate adds
                // space at the start and shifts _x and _y to the new position.
                ExpandMap(ref _x, ref _y);
                m_tilemap[_x, _y] = value;
                m_used[_x, _y] = true;
                // Setting a whole tile makes every bit of it take effect when painting.
                Mask = uint.MaxValue;
            }
        }

        public TileBrush(int _width, int _height)
        {
            m_tilemap = new TileMap(_width, _height);
            m_used = new bool[_width, _height];
            // A new brush has an empty mask, so painting changes nothing until tile setters widen
            // the mask.
            Mask = 0u;
        }

        public TileBrush(TileBrush _copy)
        {
            m_tilemap = new TileMap(_copy.m_tilemap);
            m_used = (bool[,])_copy.m_used.Clone();
            Mask = _copy.Mask;
        }

        #region Painting/Erasing Static

        /// <summary>	
        /// Combines bits from one tile with bits from a brush tile, returns result.												</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint PaintTile(uint _current, uint _brush, uint _mask)
        {
            // Only masked bits come from the brush; other bits of the current tile are kept. For
            // example, with mask 0x7FFFF, the current tile's flip bit survives.
            return (_current & ~_mask) | (_brush & _mask);
        }

        /// <summary>	
        /// Clears the masked bits from a tile, returns result.												</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint EraseTile(uint _current, uint _brush, uint _mask)
        {
            // The brush value is unused; the method shares PaintTile's signature so it can be
            // passed to ApplyToMap.
            return _current & ~_mask;
        }

        #endregion Painting/Erasing Static

        public static bool ValidTileCoord(int _x, int _y, int _mapWidth, int _mapHeight)
        {
            return (_x >= 0 && _x < _mapWidth && _y >= 0 && _y < _mapHeight);
        }


        /// <summary>
        /// Inverts which entries are marked as in use/selected, to ensure the brush valid bounds are enough to encapsulate the old selection.
        /// Should ideally be always followed up by a ShrinkBrush in some form to update the brush origin.
        /// </summary>
        public void InvertSelection(int _width, int _height)
        {
            // Grows the brush so it covers at least _width by _height before flipping, so cells
            // the old selection did not reach are also selected.
            int expandX = Math.Max(0, _width - 1);
            int expandY = Math.Max(0, _height - 1);

            ExpandMap(ref expandX, ref expandY);

            // Flip all booleans, which will have the desired effect of using the current brush mask if the brush gets painted or erased.
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    m_used[i, j] = !m_used[i, j];
                }
            }
        }

        /// <summary>
        /// Updates the brush to match the selected entries in the map, resizing the brush as necessary.
        /// </summary>
        public void UpdateSelectionFromMap(TileMap _map, bool _deleteFromMap, bool _shrinkBrush = true,
            bool _ignoreEmpty = true, TileMap _undoContext = null)
        {

            // The brush is grown to cover the whole map, so every map cell is checked.
            int expandX = Math.Max(0, _map.Width - 1);
            int expandY = Math.Max(0, _map.Height - 1);

            ExpandMap(ref expandX, ref expandY);

            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    if (m_used[i, j] && i < _map.Width && j < _map.Height)
                    {
                        // With _ignoreEmpty, cells whose tile index is 0 are dropped from the
                        // selection rather than copied.
                        if (!_ignoreEmpty || _map.GetTileIndex(i, j) > 0u)
                        {
                            this[i, j] = _map[i, j];
                            // Each copied cell is marked inherited, and the inherit bit is added
                            // to the mask.
                            InheritTile(i, j, false);
                        }
                        else
                        {
                            m_used[i, j] = false;
                        }

                        // Selected cells are cleared on the map even when they were dropped as
                        // empty.
                        if (_deleteFromMap)
                        {
                            _map[i, j] = 0u;
                        }                        
                    }
                    else
                    {
                        // Cells that are not selected, or fall outside the map, are cleared so old
                        // brush content does not stay behind.
                        ClearTile(i, j);
                    }
                }
            }

            if (_shrinkBrush)
            {
                ShrinkBrush(out _, out _);
            }

            // Assigning the array back to itself goes through the Tiles setter, presumably to
            // report the change after writing cell by cell.
            _map.Tiles = _map.Tiles;
        }

        /// <summary>
        /// Clears the selected entries of the brush from the map.
        /// </summary>
        public void DeleteSelectionFromMap(TileMap _map, TileMap _undoContext = null)
        {
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    if (m_used[i, j] && i < _map.Width && j < _map.Height)
                    {
                        _map[i, j] = 0u;
                    }
                }
            }

            _map.Tiles = _map.Tiles;
        }

        /// <summary>
        /// Attempts painting the selection onto a map of the specified origin and size, subjected to the bitmask of the brush.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Paint(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH, bool _throwChange = true)
        {
            ApplyToMap(_map, _destX, _destY, _sourceX, _sourceY, _sourceW, _sourceH, PaintTile, _throwChange);
        }

        /// <summary>
        /// Attempts erasing the selection from a map of the specified origin and size, subjected to the bitmask of the brush.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Erase(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH, bool _throwChange = true)
        {
            ApplyToMap(_map, _destX, _destY, _sourceX, _sourceY, _sourceW, _sourceH, EraseTile, _throwChange);
        }

        /// <summary>
        /// Applies the selection onto a map of the specified origin and size with the given tile operation, subjected to the bitmask of the brush.
        /// </summary>
        public void ApplyToMap(TileMap _map, int _destX, int _destY, int _sourceX, int _sourceY, int _sourceW, int _sourceH, PaintTile _apply, bool _throwChange)
        {
            // The map is grown to the right and bottom if the brush would go past its edge;
            // destinations at negative coordinates are not handled.
            int endWidth = _destX + _sourceW;
			int endHeight = _destY + _sourceH;
            
            // There is a measurable speed penalty when using the map indexer for read operations (ie. ApplyToMap's map[][] read) in
            // Debug builds, compared to Release builds, due to the null checking. In contrast, reading from a local pointer to the
            // same data is much faster. Undoing multiple tile paintings was extremely slow because of this.
            if (_map.Width < endWidth)
                _map.AddColumns(endWidth - _map.Width, false);

            if (_map.Height < endHeight)
                _map.AddRows(endHeight - _map.Height, false);

            // Writes go straight into the array for speed, but this relies on the map growing
            // before the array is taken, so the reference is read after AddColumns and AddRows.
            uint[,] a = _map.Tiles; // a bit of unashamed optimisation

            int x = 0;
            for (; x<_sourceW; x++)
            {
				int m_tileX = _sourceX + x;
				int a_tileX = _destX + x;
                int y = 0;
                for (; y<_sourceH; y++)
                {
					int m_tileY = _sourceY + y;
					int a_tileY = _destY + y;
                    // Unselected brush cells and map cells that CanEdit rejects are left alone.
                    if (!m_used[m_tileX,m_tileY]) continue;
                    if (!_map.CanEdit(a_tileX, a_tileY)) continue;
                    uint rg = _map[a_tileX, a_tileY];
                    uint bt = m_tilemap[m_tileX, m_tileY];
                    a[a_tileX, a_tileY] = _apply(rg, bt, Mask);
                }
            }

            // With _throwChange false the array is still changed in place, but no notification is
            // sent; callers batching several applies must report the change themselves.
            if (_throwChange)
            {
                // apply update to map
                _map.Tiles = a;
                _map.Throw_Change("ApplyToMap");
            }
        }
        
        public void ShrinkBrush(out int _xoffset, out int _yoffset)
        {
            // These start at the opposite extremes so that, with no selected cell, minX and minY
            // stay at int.MaxValue and the empty branch runs.
            int minY = int.MaxValue;
            int maxY = int.MinValue;
            int minX = int.MaxValue;
            int maxX = int.MinValue;

            // calculate the area of the images actually used
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    if (m_used[i, j])
                    {
                        minX = Math.Min(minX, i);
                        maxX = Math.Max(maxX, i);
                        minY = Math.Min(minY, j);
                        maxY = Math.Max(maxY, j);
                    }
                }
            }

            // With an empty selection the offsets returned are the old width and height.
            _xoffset = Width;
            _yoffset = Height;

            if (minY < Height && minX < Width) // if there is a selection
            {
                _xoffset = minX;
                _yoffset = minY;

                // The brush is only reallocated when the selection does not already fill it, so a
                // full selection keeps its arrays.
                if (minY > 0 || minX > 0 || maxY < Height - 1 || maxX < Width - 1)
                {
                    // resize the brush to only contain used tiles
					int nWidth = maxX - minX + 1;
					int nHeight = maxY - minY + 1;
					m_tilemap.ResizeMap(0,0, minX, minY, nWidth, nHeight);
					bool[,] old = m_used;
					m_used = new bool[nWidth, nHeight];
					// Cropped mask entries are moved to the origin, matching the ResizeMap call on
					// the tile map.
					CopyUsed(old, 0,0, minX, minY, nWidth, nHeight);
                }
            }
            else
            {
                // empty selection, clear everything
                m_tilemap = new TileMap(0, 0);
                m_used = new bool[0, 0];
            }
        }


        /// <summary>
        /// Allocates and copies the selection mask array to the new size specified, with the offsets given.
        /// </summary>
        public void AddColumns(int _numColumns, bool _start)
        {
            // Both sizes are read before m_tilemap grows, because Width and Height come from the
            // tile map.
            bool[,] old = m_used;
            int oldWidth = Width;
            int oldHeight = Height;
            
            m_used = new bool[oldWidth+_numColumns, oldHeight];
            // Adding at the start shifts the old entries right by _numColumns so they stay lined
            // up with the tiles.
            CopyUsed(old, _start ? _numColumns : 0, 0, 0, 0, oldWidth, oldHeight);

            m_tilemap.AddColumns(_numColumns, _start);
        }

        public void AddRows(int _numRows, bool _start)
        {
            bool[,] old = m_used;
            int oldWidth = Width;
            int oldHeight = Height;

            m_used = new bool[oldWidth, oldHeight+_numRows];            
            // Adding at the start shifts the old entries down by _numRows.
            CopyUsed(old, 0, _start?_numRows:0, 0, 0, oldWidth, oldHeight);

            m_tilemap.AddRows(_numRows, _start);
        }

        protected void CopyUsed(bool[,] _copy, int _destX, int _destY, int _sourceX, int _sourceY, int _numColumns, int _numRows)
        {
            for (int i = _sourceX; i < _sourceX + _numColumns; i++)
            {
                for (int j = _sourceY; j < _sourceY + _numRows; j++)
                {
					// The destination must be large enough; the loop does not check bounds.
					m_used[_destX+(i-_sourceX), _destY+(j-_sourceY)] = _copy[i, j];
                }
            }
        }

        /// <summary>
        /// Expands the brush through multiple calls to AddColumns and AddRows, taking the total amount,
        /// offsetting the position by it, and returning the new position in range.
        /// </summary>
        protected void ExpandMap(ref int _x, ref int _y)
        {
            // decide whether the brush needs to be reallocated to include the position
            if (_x < 0)
            {
                AddColumns(-_x, true);
                _x = 0;
            }
            else if (_x >= Width)
            {
                // A position past the end grows the brush just enough for that cell. For example,
                // width 3 with _x 5 adds 3 columns.
                AddColumns(_x - Width + 1, false);
            }

            // decide whether the brush needs to be reallocated to include the position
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
        /// Repeats the brush _size times in each direction, enlarging it accordingly.
        /// Does nothing for sizes below 2.
        /// </summary>
        public void ResizeBrush(int _size)
        {
            if (_size > 1)
            {
                int brushWidth = Width;
                int brushHeight = Height;
                // The top-left copy is the source for every other block, so it is never
                // overwritten. For example, a 2x3 brush with _size 3 becomes 6x9.
                int nWidth = brushWidth * _size;
                int nHeight = brushHeight * _size;
                AddColumns(nWidth - brushWidth, false);
                AddRows(nHeight - brushHeight, false);
                for (int i = 0; i < _size; i++)
                {
                    for (int j = 0; j < _size; j++)
                    {
                        if (i != 0 || j != 0)
                        {
                            int n = i * brushWidth;
                            int m = j * brushHeight;
                            for (int l = 0; l < brushWidth; l++)
                            {
                                for (int k = 0; k < brushHeight; k++)
                                {
                                    m_tilemap[n + l, m + k] = m_tilemap[l, k];
                                    m_used[n + l, m + k] = m_used[l, k];
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Generates a string in the form of "1, 2, 3, 4 - 8, 12" from the selection.
        /// </summary>
        public string GetTileIndicesString()
        {
            string s = "";

            // setting capacity is probably good here, since we know and expect indices to start small
            List<uint> indices = new List<uint>(Height * Width);

            //Get desired set of tiles
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    if (IsTileUsed(j, i))
                    {
                        indices.Add(GetTileIndex(j, i));
                    }
                }
            }

            //Strip duplicates, sort into order
            List<uint> indexList = indices.Distinct().ToList();
            // Sorting after removing duplicates lets consecutive numbers be merged into ranges.
            // For example, 1,2,3,5 becomes "1 - 3, 5".
            indexList.Sort();
            int count = indexList.Count;

            // handle sequences + sequence manips
            for (int j = 0, k = 0; j < count; j = k + 1)
            {
                k = j;

                s += indexList[j];

                while (k + 1 < count && indexList[k + 1] == indexList[k] + 1)
                {
                    ++k;
                }

                if (k != j)
                {
                    s += " - " + indexList[k];
                }

                s += ", ";
            }

            // clip away the last two chars
            if (s.Length > 2)
            {
                // Removes the trailing ", "; an empty selection returns an empty string.
                s = s.Remove(s.Length - 2);
            }

            return s;
        }

        public void ClearTile(int _x, int _y)
        {
            // Clearing requires the coordinates to be inside the brush; this method does not grow
            // it.
            m_tilemap[_x, _y] = 0u;
            m_used[_x, _y] = false;
        }

        /// <summary>
        /// Helper to set tile index in the specified entry, updating necessary fields.
        /// </summary>
        public void SetTileIndex(int _x, int _y, uint _value)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.SetTileIndex(_x, _y, _value);
            m_used[_x, _y] = true;
            // Each setter adds only the bits that field covers, so painting writes those fields
            // and keeps the map's other bits.
            Mask |= 0x0007FFFFu;
        }

        public void SetColourIndex(int _x, int _y, uint _value)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.SetColourIndex(_x, _y, _value);
            m_used[_x, _y] = true;
            Mask |= 0x0FF80000u;
        }

        public void InheritTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.InheritTile(_x, _y, _set);
            m_used[_x, _y] = true;
            Mask |= 0x80000000u;
        }

        public void FlipTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.FlipTile(_x, _y, _set);
            m_used[_x, _y] = true; 
            Mask |= 0x20000000u;
        }

        public void RotateTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.RotateTile(_x, _y, _set);
            m_used[_x, _y] = true; 
            Mask |= 0x40000000u;
        }

        public void MirrorTile(int _x, int _y, bool _set)
        {
            ExpandMap(ref _x, ref _y);
            m_tilemap.MirrorTile(_x, _y, _set);
            m_used[_x, _y] = true; 
            Mask |= 0x10000000u;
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
    }
    #endregion
}

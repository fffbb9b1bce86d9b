using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Holds a tile-by-frame table: for each tile and each animation frame, the tile index to draw
    /// in its place.
    /// </summary>
    [DataContract]
    public class TileAnimation
    {
        [DataMember]
        [InspectableIgnore]
        public uint[] FrameData { get; set; }

        /// <summary>
        /// Serialised only so the frame count is written out; the empty setter throws the loaded
        /// value away, and the table is rebuilt from the tileset after loading.
        /// </summary>
        [DataMember]
        [InspectableIgnore]
        public int SerialiseFrameCount { get { return FrameData_FrameCount; } set { } }

        public int FrameData_TileCount { get { return m_frames.GetLength(0); } }

        public int FrameData_FrameCount { get { return m_frames.GetLength(1); } }

        [InspectableIgnore]
        public uint this[int _tile, int _frame] { get { return m_frames[_tile, _frame]; } }

        // 2D array indexed as tile, frame
        private uint[,] m_frames = new uint[0, 0];

        public TileAnimation() { }

        /// <summary>
        /// Clones the array, so later changes to _data do not reach this animation.
        /// </summary>
        public TileAnimation(uint[,] _data)
        {
            m_frames = (uint[,])_data.Clone();
        }


        public event TileAnimationChanged OnChange;

        /// <summary>
        /// Rebuilds the whole table from the tileset's animations and then raises OnChange. The
        /// width is the longest animation, with at least 1 frame. For example, tile_count 4 and
        /// animations of 3 and 5 frames give a 4×5 table.
        /// </summary>
        public void
        RegenerateFrameData(GMTileSet _model)
        {
            ResourceList<GMTileAnimation> _anims = _model.tileAnimationFrames;

            //make sure the data bank is the right maximum size
            int maxTiles = 1;
            foreach (var anim in _anims)
            {
                maxTiles = System.Math.Max(anim.frames.Count, maxTiles);
            }

            // The array is only reallocated when its shape changes; otherwise it is reused and
            // fully overwritten by the fill below.
            if (m_frames == null || maxTiles != FrameData_FrameCount || _model.tile_count != FrameData_TileCount)
            {
                m_frames = new uint[_model.tile_count, maxTiles];
            }

            // fill with a 0..N for frames, so if there is no animation set, it doesn't break

            int tileCount = FrameData_TileCount;
            int frameCount = FrameData_FrameCount;
            for (int i = 0; i < tileCount; i++)
            {
                for (int j = 0; j < frameCount; j++)
                {
                    // Each tile starts by showing itself in every frame, for example row 2 is all
                    // 2s. Tiles with no animation then stay unchanged.
                    m_frames[i, j] = (uint)i;
                }
            }

            // The dictionary has to be built after the reset above, because
            // RegenerateAnimSequences only overwrites the rows of animated tiles.
            var createdAnimations = CreateAnimationDictionary(_anims);
            RegenerateAnimSequences(createdAnimations);

            OnChange?.Invoke(this);
        }

        /// <summary>
        /// Creates an animation dictionary that the <c>Regenerate</c> functions can use to replace tiles with tiles via keys.
        /// </summary>
        /// <remarks> 
        /// The dictionary contains animations that will replace tiles, with each animation being tied
        /// to the tile they will replace they keys.
        /// <example> 
        /// For example if Animation1 will replace tile 0, Animation2 is tied to tile 1, and Animation3 also tied to tile 0, we will have...
        /// <code>{{1, Animation2}}</code>
        /// A tile that more than one animation would replace gets no animation at all.
        /// </example>
        /// </remarks>
        private Dictionary<uint, List<uint>> CreateAnimationDictionary(IReadOnlyList<GMTileAnimation> _anims)
        {
            int animsSize = _anims.Count;
            List<uint> tilesToRemove = new(animsSize);
            Dictionary<uint, List<uint>> createdAnimations = new(animsSize);
            foreach (var anim in _anims)
            {
                // Keys on the first frame. An empty frames list would throw here.
                uint convertingTile = anim.frames[0];
                if (!createdAnimations.ContainsKey(convertingTile))
                {
                    // Stores the animation's own frames list, not a copy.
                    createdAnimations.Add(convertingTile, anim.frames);
                }
                else
                {
                    // A tile that is already a key is only recorded once per extra duplicate.
                    // Every occurrence is removed afterwards, so the first claimant is dropped as
                    // well.
                    tilesToRemove.Add(convertingTile);
                }
            }

            // Removes any tiles that more than one animation would replace
            foreach (var tile in tilesToRemove)
            {
                createdAnimations.Remove(tile);
            }

            return createdAnimations;
        }
        /// <summary>
        /// Updates <c>m_frames</c> given a dictionary with <c>uint</c> keys to a <c>List&lt;uint&gt;</c> value.
        /// </summary>
        /// <param name="_createdAnimations">
        /// Animation dictionary that contains keys at the position of tiles that will replace them, tied to
        /// animations that deem what the tile will replace itself with.
        /// </param>
        private void RegenerateAnimSequences(Dictionary<uint, List<uint>> _createdAnimations)
        {
            int tileCount = FrameData_TileCount;
            int frameCount = FrameData_FrameCount;
            // Counts, for each tile, how many distinct surviving animations include it. A count of
            // 1 means only one animation includes it.
            uint[] tileAnimOrder = new uint[tileCount];

            // counts how many animations each tile appears in
            foreach (var anims in _createdAnimations)
            {
                // treat keys outside of tile count as being emptied tiles
                if (anims.Key < tileCount)
                {
                    // don't check duplicates of animations,
                    // it links to one anim so we only care about how many different animations are tied to a tile (only adding once)
                    var distinctAnims = anims.Value.Distinct();

                    foreach (var anim in distinctAnims)
                    {
                        // treat out of bounds tiles as being emptied
                        if (anim < tileCount)
                        {
                            tileAnimOrder[anim]++;
                        }
                    }
                }
            }

            foreach (var anims in _createdAnimations)
            {
                // treat keys outside of tile count as being emptied tiles
                if (anims.Key < tileCount)
                {
                    var animArr = anims.Value;
                    int animArrCount = animArr.Count;
                    for (int i = 0; i < animArrCount; i++)
                    {
                        // we can allow it to loop to the same tile to do nothing, so it doesn't get read
                        var animatedTile = animArr[i];
                        // Tile 0 is never given a sequence of its own.
                        if (animatedTile != 0 && animatedTile < tileCount)
                        {
                            // if we only have one animation, or it is the first animation of a tile (to make sure the same tile isn't being generated twice),
                            // then we want to go ahead and try to generate the frames for this animation. we don't want to generate the frames for any of the other dupes.
                            if (i == 0 || animArr.IndexOf(animatedTile) == i)
                            {
                                // we never want to replace the top frame tile we're using as a key, but we want to make
                                // sure the extra frames are in sequence for the animation
                                // (Base Top --(replaced by)--> AnimFrame1 --(replaced by)--> AnimFrame... --(replaced by)--> AnimFrameBase)
                                if (i == 0 || tileAnimOrder[animatedTile] == 1 && !_createdAnimations.ContainsKey(animatedTile))
                                {
                                    // Frame 0 is left as the tile itself. Frame j shows the
                                    // animation shifted by j, wrapping. For example, frames
                                    // [5,6,7] with 4 table frames give tile 6 the row 6,7,5,6.
                                    for (int j = 1; j < frameCount; j++)
                                    {
                                        // basically important part of the whole thing, this is going to propagate animations throughout the
                                        // tilemap, allowing to animate stuff in other rooms if necessary
                                        m_frames[animatedTile, j] = animArr[(i + j) % animArrCount];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #region Serialising
        /// <summary>
        /// Flattens the table row by row, tile-major: entry (t, f) goes to t * frameCount + f.
        /// </summary>
        [OnSerializing]
        void
        OnSerialising(StreamingContext context)
        {
            int maxTiles = m_frames.GetLength(0);
            int maxFrames = m_frames.GetLength(1);
            FrameData = new uint[maxFrames * maxTiles];
            int currd = 0;
            for (int coordX = 0; coordX < maxTiles; coordX++)
            {
                for (int coordY = 0; coordY < maxFrames; coordY++)
                {
                    FrameData[currd++] = m_frames[coordX, coordY];

                }
            }
        }

        internal void
        OnDeserialised(GMTileSet _tileset)
        {
            // FrameData is not read back here; the table is always rebuilt from the tileset, so
            // the saved contents are ignored on load.
            RegenerateFrameData(_tileset);
        }
        #endregion
    }
}

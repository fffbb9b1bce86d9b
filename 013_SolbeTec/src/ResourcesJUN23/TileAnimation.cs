using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// Store animations for all tiles using a 2D array of tiles vs frames
    /// </summary>
    [DataContract]
    public class TileAnimation
    {
        #region Members

        /// <summary>
        /// All of the frame data, serialised.
        /// </summary>
        [DataMember]
        [InspectableIgnore]
        public uint[] FrameData { get; set; }

        /// <summary>
        /// Saved with FrameData so that a reader can split the flat array back into rows. The
        /// setter ignores its value, because the table is rebuilt from the tileset after loading.
        /// </summary>
        [DataMember]
        [InspectableIgnore]
        public int SerialiseFrameCount
        {
            get { return FrameData_FrameCount; }
            set { }
        }

        /// Frame table indexed by tile and frame.
        private uint[,] m_frames = new uint[0, 0];
        //=================================================

        /// <summary>
        /// Internal usage.
        /// </summary>
        public int FrameData_TileCount => m_frames.GetLength(0);

        /// <summary>
        /// Every tile row has the same length: the frame count of the longest animation, and never
        /// less than 1.
        /// </summary>
        public int FrameData_FrameCount => m_frames.GetLength(1);

        /// <summary>
        /// Returns the tile shown for a tile at a given frame.
        /// </summary>
        [InspectableIgnore]
        public uint this[int _tile, int _frame]
        {
            get { return m_frames[_tile, _frame]; }
        }

        #endregion

        #region Initialisation

        public TileAnimation()
        {
        }

        public TileAnimation(uint[,] _data)
        {
            // The array is cloned, so later changes to the caller's array do not reach this table.
            m_frames = (uint[,])_data.Clone();
        }

        #endregion

        private Dictionary<uint, List<uint>> CreateAnimationDictionary(IReadOnlyList<GMTileAnimation> _anims)
        {
            int count = _anims.Count;
            // When two animations start on the same tile, both are dropped rather than keeping
            // whichever came first. This keeps the result independent of list order.
            List<uint> idsToRemove = new List<uint>(count); //for cloning consistency we remove conflicting animations
            Dictionary<uint, List<uint>> createdAnimations = new Dictionary<uint, List<uint>>(count);

            foreach (GMTileAnimation anim in _anims)
            {
                // Assumes every animation has at least one frame; an empty frame list would throw
                // here.
                var start = anim.frames[0];
                if (!createdAnimations.ContainsKey(start))
                {
                    createdAnimations.Add(start, anim.frames);
                }
                else
                {
                    idsToRemove.Add(start);
                }
            }

            foreach (var id in idsToRemove)
            {
                createdAnimations.Remove(id);
            }

            return createdAnimations;
        }

        private void RegenerateAnimSequences(Dictionary<uint, List<uint>> _createdAnimations)
        {
            // Count the number of animations referencing each tile
            var tilecount = FrameData_TileCount;
            int framecount = FrameData_FrameCount;
            // uses[i] counts how many distinct animations include tile i. Repeats inside a single
            // animation count once.
            uint[] uses = new uint[tilecount];

            foreach (var v in _createdAnimations)
            {
                if (v.Key < tilecount)
                {
                    foreach (uint index in v.Value.Distinct())
                    {
                        if (index < tilecount)
                        {
                            ++uses[index];
                        }
                    }
                }
            }

            // Apply animation represention at runtime.

            foreach (var v in _createdAnimations)
            {
                // Skip if animaiton id is too big
                if (v.Key >= tilecount)
                    continue;

                var anim = v.Value;
                var count = anim.Count;
                for (int f = 0; f < count; ++f)
                {
                    var index = anim[f];
                    // Validate index and skip if it doesnt fit in the size of tileset
                    if (index <= 0 || index >= tilecount)
                        continue;

                    // Only the first occurrence of a tile within an animation gets a row, so a
                    // looping sequence does not overwrite it.
                    if (f != 0 && anim.IndexOf(index) != f)
                        continue; // If an index loops skip the repeats.

                    // Later frames are only animated if used by this animation alone and not the start of another one
                    if (f != 0 && (uses[index] != 1 || _createdAnimations.ContainsKey(index)))
                        continue;

                    for (var fk = 1; fk < framecount; ++fk)
                    {
                        // Each row is the animation rotated to start at that tile. For anim
                        // [5,6,7] and framecount 3, tile 6 gets 6,7,5.
                        m_frames[index, fk] = anim[(f + fk) % count];
                    }
                }
            }
        }

        [OnSerializing]
        private void OnSerialising(StreamingContext context)
        {
            int tileCount = m_frames.GetLength(0);
            int frameCount = m_frames.GetLength(1);

            // The table is flattened in row-major order, tile by tile, with frameCount entries per
            // tile: entry t*frameCount+f holds tile t, frame f.
            FrameData = new uint[frameCount * tileCount];

            int index = 0;
            for (int t = 0; t < tileCount; t++)
            {
                for (int f = 0; f < frameCount; f++)
                {
                    FrameData[index++] = m_frames[t, f];
                }
            }
        }

        /// <summary>
        /// m_frames itself is not restored from FrameData on load; it is regenerated from the
        /// tileset's animation list.
        /// </summary>
        internal void OnDeserialised(GMTileSet _tileset)
        {
            RegenerateFrameData(_tileset);
        }


        #region Events

        public event TileAnimationChanged? OnChange;

        public void RegenerateFrameData(GMTileSet _model)
        {
            var animFrames = _model.tileAnimationFrames;
            int numMaxFrames = 1; // 1 frame at minimum
            foreach (GMTileAnimation anim in animFrames)
            {
                numMaxFrames = Math.Max(anim.frames.Count, numMaxFrames);
            }

            // A new array is made only when the dimensions change; otherwise the existing one is
            // fully overwritten below.
            if (m_frames == null || numMaxFrames != FrameData_FrameCount || _model.tile_count != FrameData_TileCount)
            {
                m_frames = new uint[_model.tile_count, numMaxFrames];
            }


            // Put all tile index defaults and then actual arrays.
            int numTiles = FrameData_TileCount;
            int numFrames = FrameData_FrameCount;
            for (var t = 0; t < numTiles; ++t)
            {
                for (int f = 0; f < numFrames; ++f)
                {
                    // Default: every frame of tile t shows tile t itself, so tiles without an
                    // animation stay still.
                    m_frames[t, f] = (uint)t;
                }
            }

            // Here go overrides for animations.
            var createdAnims = CreateAnimationDictionary(animFrames);

            // Must run after the identity fill, because it overwrites only the rows of animated
            // tiles.
            RegenerateAnimSequences(createdAnims);

            // Broadcast the change.
            OnChange?.Invoke(this);
        }

        #endregion
    }
}

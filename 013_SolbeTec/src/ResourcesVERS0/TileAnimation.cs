/*
 * Builds and serialises a per-tile frame table for a tileset's animations. RegenerateFrameData
 * sizes m_frames as tile count by longest animation and fills every row with its own tile index.
 * It then turns the tileset's animations into a dictionary keyed by first frame, writes each
 * usable animation into the rows of the tiles it contains, and raises OnChange. Before
 * serialisation the table is flattened row by row into FrameData; OnDeserialised rebuilds the
 * table from the tileset rather than from FrameData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    [DataContract]
    public class TileAnimation
    {
        /// <summary>
        /// Starts as 0 by 0, so both counts read 0 until RegenerateFrameData or the array
        /// constructor sets a shape.
        /// </summary>
        private uint[,] m_frames = new uint[0,0];

        [DataMember]
        [InspectableIgnore]
        public uint[] FrameData {get; set;}
        [DataMember]
        [InspectableIgnore]
        public int SerialiseFrameCount
        {
            get {return FrameData_FrameCount; }
            set {}
        }

        /// <summary>
        /// Dimension 0 is the tile and dimension 1 is the frame.
        /// </summary>
        public int FrameData_TileCount {get {return m_frames.GetLength(0);} }
        public int FrameData_FrameCount { get { return m_frames.GetLength(1); } }

        [InspectableIgnore]
        public uint this[int _tile, int _frame] {get {return m_frames[_tile, _frame]; } }

        public TileAnimation()
        {
            
        }

        public TileAnimation( uint[,] _data)
        {
            // Clones the array, so later edits to the caller's array do not change this table.
            m_frames = (uint[,])_data.Clone();
        }

        public void RegenerateFrameData(GMTileSet _model)
        {
            ResourceList<GMTileAnimation> existingAnims = _model.tileAnimationFrames;

            // Starts at 1, so a tileset with no animations still gets one column per tile.
            // Animations of 3 and 5 frames give 5.
            int frameCount = 1;
            foreach (GMTileAnimation anim in existingAnims)
            {
                frameCount = Math.Max(anim.frames.Count, frameCount);
            }

            // Reallocates only when the shape changes; otherwise the existing array is reused and
            // fully overwritten by the loop below.
            if (m_frames == null || frameCount != FrameData_FrameCount || _model.tile_count != FrameData_TileCount)
            {
                // Realise we have added tiles or changed the amount of frames
                m_frames = new uint[_model.tile_count, frameCount];
            }

            int tileCount = FrameData_TileCount;
            int numFrames = FrameData_FrameCount;
            
            for (int iTile = 0; iTile < tileCount; ++iTile) // Set all frame data to the default tile value
            {
                for (int iFrame = 0; iFrame < numFrames; ++iFrame)
                {
                    // Each tile plays as itself by default, so with 3 frames the row for tile 7 is
                    // 7, 7, 7.
                    m_frames[iTile, iFrame] = (uint)iTile;
                }
            }

            Dictionary<uint, List<uint>> createdAnimations = CreateAnimationDictionary(existingAnims);
            
            RegenerateAnimSequences(createdAnimations);

            OnChange?.Invoke(this);
        }

        private Dictionary<uint, List<uint>> CreateAnimationDictionary(IReadOnlyList<GMTileAnimation> _anims)
        {
            int numAnims = _anims.Count;

            List<uint> animationsToRemove = new List<uint>(numAnims);
            Dictionary<uint, List<uint>> createdAnimations = new Dictionary<uint, List<uint>>(numAnims);

            foreach (GMTileAnimation anim in _anims)
            {
                // Expects every animation to have at least one frame.
                uint firstFrame = anim.frames[0];
                
                if (!createdAnimations.ContainsKey(firstFrame))
                {
                    createdAnimations.Add(firstFrame, anim.frames);
                }
                else // If we have 2 animations after each other we should remove the second one
                {
                    // If two animations start at tile 4, the first is added, the second marks key
                    // 4, and the loop below removes key 4, so neither animation is used.
                    animationsToRemove.Add(firstFrame);
                }
            }

            foreach (uint key in animationsToRemove)
            {
                createdAnimations.Remove(key);
            }

            return createdAnimations;
        }

        private void RegenerateAnimSequences( Dictionary<uint, List<uint>> _createdAnimations )
        {
            int tileCount = FrameData_TileCount;
            int numFrames = FrameData_FrameCount;

            // Counts in how many kept animations each tile appears, counting each tile once per
            // animation and skipping animations whose first frame is out of range.
            uint[] endAnimCounter = new uint[tileCount];
            foreach (KeyValuePair<uint, List<uint>> next in _createdAnimations)
            {
                if (next.Key >= tileCount)
                {
                    continue;
                }

                foreach (uint tile in next.Value.Distinct())
                {
                    if (tile >= tileCount)
                    {
                        continue;
                    }
                    
                    ++endAnimCounter[tile];
                }
            }

            foreach (KeyValuePair<uint, List<uint>> kvPair in _createdAnimations)
            {
                if (kvPair.Key >= tileCount)
                {
                    continue;
                }

                List<uint> value = kvPair.Value;
                int valueCount = value.Count;
                
                for (int iFrame = 0; iFrame < valueCount; ++iFrame)
                {
                    uint iTile = value[iFrame];

                    // Tile 0 and tiles outside the table keep their default row.
                    if (iTile == 0 || iTile >= tileCount)
                    {
                        continue;
                    }
                        
                    // A tile repeated within one animation is written only at its first position.
                    if (iFrame != 0 && value.IndexOf(iTile) != iFrame)
                    {
                        continue;
                    }

                    // Apart from the first frame, a tile gets a sequence only when it appears in
                    // exactly one kept animation and does not start an animation of its own.
                    if (iFrame != 0 && (endAnimCounter[iTile] != 1 || _createdAnimations.ContainsKey(iTile)))
                    {
                        continue;
                    }

                    // Starts at 1, so column 0 keeps the tile's own index, and the index wraps
                    // around the animation. With animation 2, 3, 4 and 3 frames, tile 3 at
                    // position 1 gets the row 3, 4, 2.
                    for (int iLoop = 1; iLoop < numFrames; ++iLoop)
                    {
                        m_frames[iTile, iLoop] = value[(iFrame + iLoop) % valueCount];
                    }
                }
            }
        }

        [OnSerializing]
        private void OnSerialising(StreamingContext context)
        {
            int tileCount = m_frames.GetLength(0);
            int frameCount = m_frames.GetLength(1);
            // Row-major layout: the value for a tile and frame sits at tile * frameCount + frame.
            FrameData = new uint[frameCount * tileCount];

            int iSerialised = 0;
            for (int iTile = 0; iTile < tileCount; ++iTile)
            {
                for (int iFrame = 0; iFrame < frameCount; ++iFrame)
                {
                    FrameData[iSerialised++] = m_frames[iTile, iFrame];
                }
            }
        }
        
        internal void OnDeserialised(GMTileSet _tileset)
        {
            RegenerateFrameData( _tileset );
        }

        /// <summary>
        /// Raised at the end of every RegenerateFrameData call, including the one made from
        /// OnDeserialised.
        /// </summary>
        public event TileAnimationChanged OnChange;
    }
}

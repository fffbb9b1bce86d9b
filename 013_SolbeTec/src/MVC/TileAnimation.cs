/*
 * Builds a table, stored as m_frames[tile, frame], that gives the tile to show for each tile index
 * at each animation frame, from a tileset model's animation list. RegenerateFrameData sizes the
 * table, fills every row with the tile's own index, then lets CreateAnimationDictionary and
 * RegenerateAnimSequences write rotated animation sequences into the rows of animated tiles. On
 * serialization the table is flattened into FrameData and its column count is written through
 * SerialiseFrameCount. FixDeprecatedData moves the older AnimationCreationOrder lists into the
 * model as animations.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

using SolbeTec.Core.Utils;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVC
{
	[DataContract]
	public class TileAnimation
	{
		[DataMember]
		private List<List<uint>>	AnimationCreationOrder;

		[DataMember]
		private uint[]				FrameData;

		[DataMember]
		private int					SerialiseFrameCount
		{
			get { return this.FrameData_FrameCount; }
			set {}
		}

		public int					FrameData_TileCount
		{
			get { return this.m_frames.GetLength (0); }
		}

		public int					FrameData_FrameCount
		{
			get { return this.m_frames.GetLength (1); }
		}

		public uint this[int _tile, int _frame]
		{
			// Read-only access; indices are bounds-checked by the array itself.
			get { return this.m_frames[_tile, _frame]; }
		}

		/*
		 * Data
		 */

		public uint[,]				m_frames = new uint[0,0];
        public WeakEvent<TileAnimationChanged> OnChange = new WeakEvent<TileAnimationChanged>();

		/*
		 * Intereface
		 */

		public TileAnimation()
		{
		}

		public uint[,] GetFrameData()
		{
            // Returns the live array rather than a copy, so any write by the caller changes this
            // table.
            return this.m_frames;
		}

		public void RegenerateFrameData(GMTileSet_Model _model)
		{
			List<GMTileAnimation_Model> anims = _model.tile_animation_frames;
			
			// Starts at 1 so that a tileset with no animations still gets one column per tile.
			int frameCount = 1;
			foreach (GMTileAnimation_Model anim in anims)
			{
				frameCount = System.Math.Max(anim.GetFrameCount(), frameCount);
			}

			// The table is reallocated only on a size change; otherwise the existing array is
			// reused and fully overwritten below.
			if (m_frames == null || frameCount != this.FrameData_FrameCount || _model.tile_count != this.FrameData_TileCount)
			{
				m_frames = new uint[_model.tile_count, frameCount];
			}

			int tileCount = this.FrameData_TileCount;
			int animFrames = this.FrameData_FrameCount;
			for (int tile = 0; tile < tileCount; ++tile)
			{
				for (int frame = 0; frame < animFrames; ++frame)
				{
					// Every cell defaults to its own tile, so a tile with no animation shows
					// itself on every frame, for example row 7 becomes [7, 7, 7].
					m_frames[tile, frame] = (uint)tile;
				}
			}

			Dictionary<uint, List<uint>> createdAnimations = CreateAnimationDictionary(anims);
			RegenerateAnimSequences(createdAnimations);
		}
		
		private Dictionary<uint, List<uint>> CreateAnimationDictionary(List<GMTileAnimation_Model> _anims)
		{
			int															numAnims = _anims.Count;
			List<uint>													keysToRemove = new List<uint>(numAnims);
			Dictionary<uint, List<uint>>								createdAnimations = new Dictionary<uint, List<uint>>(numAnims);

			foreach (GMTileAnimation_Model anim in _anims)
			{
				// An animation with an empty frames list throws here.
				uint													firstFrame = anim.frames[0];

				// Animations are keyed by their first tile. A second animation with the same first
				// tile queues that key for removal, and the removal deletes the first one too. So
				// if two animations both start at tile 5, neither is kept.
				if (!createdAnimations.ContainsKey (firstFrame))
				{
					createdAnimations.Add (firstFrame, anim.frames);
				}
				else
				{
					keysToRemove.Add (firstFrame);
				}
			}

			foreach (uint key in keysToRemove)
			{
				// A key queued several times is removed once; later Remove calls just return
				// false.
				createdAnimations.Remove (key);
			}

			return createdAnimations;
		}

		private void RegenerateAnimSequences (Dictionary<uint, List<uint>> _createdAnimations)
		{
			int															numTiles = this.FrameData_TileCount;
			int															numAnimFrames = this.FrameData_FrameCount;
			// Counts, for each tile, how many animations contain it. Distinct makes a tile that
			// repeats within one animation count once.
			uint[]														tilesUsed = new uint[numTiles];

			foreach (KeyValuePair<uint, List<uint>> animation in _createdAnimations)
			{
				// Animations whose first tile lies outside the tileset are skipped in both passes.
				if (animation.Key < numTiles)
				{
					foreach (uint frameId in animation.Value.Distinct())
					{
						if (frameId < numTiles)
						{
							++tilesUsed[frameId];
						}
					}
				}
			}

			foreach (KeyValuePair<uint, List<uint>> animation in _createdAnimations) 
			{
				if (animation.Key < numTiles) 
				{
					List<uint> animFrames = animation.Value;
					int numAnimFramesCreated = animFrames.Count;

					for (int frame = 0; frame < numAnimFramesCreated; ++frame )
					{
						uint frameId = animFrames[frame];
									
						// Tile 0 and out-of-range tiles are never given a sequence.
						if (frameId > 0 && frameId < numTiles )
						{
							// Only the first occurrence of a tile inside an animation writes its
							// row. Frame 0 always passes this test.
							if (frame == 0 || animFrames.IndexOf(frameId) == frame)
							{
								bool currFrameUsed = tilesUsed[frameId] > 1;
								bool isInAnimations = _createdAnimations.ContainsKey(frameId);

								// After the first frame, a tile used by more than one animation,
								// or one that starts another animation, keeps its current row.
								if (frame > 0 && (currFrameUsed || isInAnimations))
								{
									// Ignore this one, the tile is shared or starts another animation
								}
								else
								{
									// Column 0 stays the tile's own index.
									for (int animFrame = 1; animFrame < numAnimFrames; ++animFrame)
									{
										// Each later column takes the animation entry shifted by
										// the tile's position and wraps around. For animation
										// [3,4,5] with 4 columns, tile 4 at position 1 gets [4, 5,
										// 3, 4], and tile 3 gets [3, 4, 5, 3].
										m_frames[frameId, animFrame] = animFrames[ (frame+animFrame) % numAnimFramesCreated ];
									}
								}
							}
						}
					}
				}	
			}
		}

		/// <summary>
		/// Runs before the data contract is written, so FrameData always matches the current
		/// m_frames.
		/// </summary>
		[OnSerializing]
		void Serialise(StreamingContext context)
		{
			int sizeItems		= this.m_frames.GetLength(0);
			int sizeFrames		= this.m_frames.GetLength(1);

			this.FrameData		= new uint[sizeFrames * sizeItems];

			int index			= 0;
			for (int item = 0; item < sizeItems; ++item) 
			{
				for (int frame = 0; frame < sizeFrames; ++frame) 
				{
					this.FrameData[index++] = this.m_frames[item, frame];
				}
			}
		}

		internal void Finalise(GMTileSet_Model _tileset)
		{
			this.RegenerateFrameData(_tileset);
		}

		/// <summary>
		/// Returns true only when old data was present. It replaces the model's whole animation
		/// list with animations named animation_1, animation_2 and so on, and nulls the old field,
		/// so a second call returns false.
		/// </summary>
		internal bool FixDeprecatedData(GMTileSet_Model _model)
		{
			if (this.AnimationCreationOrder != null)
			{
				int index = 1;
				List<GMTileAnimation_Model> anims = new List<GMTileAnimation_Model>();
				foreach (List<uint> animCreation in this.AnimationCreationOrder)
				{
					GMTileAnimation_Model newAnim = IDE.ModelManager.CreateObject<GMTileAnimation_Model>("GMTileAnimation", new object[] { _model.view });

					newAnim.name = "animation_" + (index++);
					newAnim.frames = animCreation;

					anims.Add (newAnim);
				}

				_model.tile_animation_frames = anims;
				this.AnimationCreationOrder = null;

				return true;
			}
			return false;
		}
	}
}

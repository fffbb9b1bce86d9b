using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;



namespace SolbeTec.ResourcesNOV23
{
  /// <summary>
  /// Holds, for each tile, the tile index shown at each animation frame, rebuilt from a tile set's
  /// animation list.
  /// </summary>
  [DataContract]
  public class TileAnimation
  {
    [DataMember]
    [Inspector23.InspectableIgnore]
    public uint[] FrameData { get; set; }


    /// <summary>
    /// Written only so the frame count goes out with FrameData; the empty setter ignores the stored
    /// value, and the table is rebuilt from the tile set on load.
    /// </summary>
    [DataMember]
    [Inspector23.InspectableIgnore]
    public int SerialiseFrameCount
    {
      get {
        return FrameData_FrameCount;
      }
      set { }
    }


    public int FrameData_TileCount
    {
      get {
        return m_frames.GetLength(0);
      }
    }
    public int FrameData_FrameCount
    {
      get {
        return m_frames.GetLength(1);
      }
    }
    [Inspector23.InspectableIgnore]
    public uint this[int _tile, int _frame]
    {
      get {
        return m_frames[_tile, _frame];
      }
    }

    public event TileAnimationChanged OnChange;

    public TileAnimation()
    {
    }
    public TileAnimation(uint[,] _data)
    {
      m_frames = (uint[,])_data.Clone();
    }

    //This is a two-dimensional array.
    //The first dimension is tiles, since we need fast access to all
    //the frame data for one tile.
    private uint[,] m_frames = new uint[0, 0];


    /// <summary>
    /// Rebuilds the whole table. Every tile first maps to itself on every frame, then the
    /// animations overwrite the rows they own.
    /// </summary>
    public void RegenerateFrameData(GMTileSet _model)
    {
      ResourceList<GMTileAnimation> anims = _model.tileAnimationFrames;

      // Starts at 1 so a tile set with no animations still gets one frame per tile.
      int maxLength = 1;
      foreach (GMTileAnimation anim in anims)
        maxLength = Math.Max(anim.frames.Count, maxLength);

      // The table is reallocated only when its shape changes; otherwise the existing array is
      // reused and fully overwritten below.
      if (m_frames == null || maxLength != FrameData_FrameCount || _model.tile_count != FrameData_TileCount)
      {
        m_frames = new uint[_model.tile_count, maxLength];
      }

      int numTiles = FrameData_TileCount;
      int numFrames = FrameData_FrameCount;

      //setup defaults - tile[x][f] = x
      for (int i = 0; i < numTiles; i++)
      {
        for (int j = 0; j < numFrames; j++)
        {
          m_frames[i, j] = (uint)i;
        }
      }

      System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<uint>> createdAnims =
        CreateAnimationDictionary(anims);

      RegenerateAnimSequences(createdAnims);

      // Listeners are called only after the table is complete.
      OnChange?.Invoke(this);
    }

    /// <summary>
    /// Keys each animation by its first frame. When two animations share a first frame, neither one
    /// is kept, because the key is removed completely.
    /// </summary>
    private System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<uint>> CreateAnimationDictionary(System.Collections.Generic.IReadOnlyList<GMTileAnimation> _anims)
    {
      //We may have duplicates, because a lot os animations may start the same way
      System.Int32 numAnims                         = _anims.Count;
      System.Collections.Generic.List<uint> invalid = new System.Collections.Generic.List<uint>(numAnims);

      System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<uint>> createdAnims =
        new System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<uint>>(numAnims);

      foreach (GMTileAnimation anim in _anims)
      {
        // This throws if an animation has no frames.
        uint key = anim.frames[0];

        if (!createdAnims.ContainsKey(key))
        {
          createdAnims.Add(key, anim.frames);
        }
        else //duplicate animation - void this entry
        {
          invalid.Add(key);
        }
      }

      //Remove all keys we counted as invalid
      foreach (uint key in invalid)
      {
        createdAnims.Remove(key);
      }

      return createdAnims;
    }

    /// <summary>
    /// Fills in frame rows. A starting tile always gets its animation. An inner tile is filled only
    /// when exactly one animation uses it and it does not start an animation of its own.
    /// </summary>
    private void RegenerateAnimSequences(System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<uint>> _createdAnimations)
    {
      int numTiles  = FrameData_TileCount;
      int numFrames = FrameData_FrameCount;

      // Counts how many animations contain each tile, using Distinct so a tile repeated inside one
      // animation counts once.
      uint[] refCounts = new uint[numTiles];

      //Count the reference we added
      foreach (System.Collections.Generic.KeyValuePair<uint, System.Collections.Generic.List<uint>> anim in _createdAnimations)
      {
        if (anim.Key < (uint)numTiles)
        {
          foreach (uint key in anim.Value.Distinct())
          {
            if (key < (uint)numTiles)
            {
              refCounts[key]++;
            }
          }
        }
      }

      //Adding defines
      foreach (System.Collections.Generic.KeyValuePair<uint, System.Collections.Generic.List<uint>> anim in _createdAnimations)
      {
        if (anim.Key < (uint)numTiles)
        {
          System.Collections.Generic.List<uint> frames = anim.Value;
          int animImageCount = frames.Count;

          for (int frame = 0; frame < animImageCount; frame++)
          {
            uint key = frames[frame];

            // Tile 0 and out-of-range indices are never given a sequence.
            if (key > 0 && key < (uint)numTiles)
            {
              if (frame == 0 || frames.IndexOf(key) == frame) //only frist frame and onces with *unqiue* requirements should be added
              {
                //Has no dependencies but itself OR has only one based on us
                //and isn't the base of some other animation that has a secondary of our *inner* tiles
                //this tiles is required by 1 animation, but maybe *another* animation we haven't added yet
                //means it has multiple successors
                if ((frame == 0
                     || refCounts[key] == 1 && !_createdAnimations.ContainsKey(key))
                    )
                {
                  for (int i = 1; i < numFrames; i++)
                  {
                    // Row key begins at its own position in the animation and wraps around. For
                    // example, frames [5,6,7] give tile 6 the row 6,7,5,6,...
                    m_frames[key, i] = frames[(frame + i) % animImageCount];
                    //dont freak out, this wraps around on the end of an animation so they all run on their own sequence
                  }
                }
              }
            }
          }
        }
      }
    }


    /// <summary>
    /// Flattens the table row by row, tile first, so index = tile * frameCount + frame.
    /// </summary>
    [OnSerializing]
    private void OnSerialising(StreamingContext context)
    {
      int numTiles  = m_frames.GetLength(0);
      int numFrames = m_frames.GetLength(1);

      FrameData = new uint[numFrames * numTiles];

      int count = 0;
      for (int tile = 0; tile < numTiles; tile++)
      {
        for (int frame = 0; frame < numFrames; frame++)
        {
          FrameData[count++] = m_frames[tile, frame];
        }
      }
    }


    /// <summary>
    /// The table is rebuilt from the tile set rather than from FrameData.
    /// </summary>
    internal void OnDeserialised(GMTileSet _tileset)
    {
      RegenerateFrameData(_tileset);
    }
  }
}

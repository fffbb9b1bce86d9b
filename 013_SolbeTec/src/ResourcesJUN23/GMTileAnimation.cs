/*
 * Stores the frame indices of one tile animation. Assigning a new frame list also asks the parent
 * tile set's TileAnimation to rebuild its frame data, so the parent stays in step with the edit.
 */
using GMSCLibrary23;
using NativeFileIO;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMTileAnimation : ResourceBase
    {
        private List<uint> mFrames = new List<uint>();

        [DataMember]
        public List<uint> frames
        {
            get => GetValue(mFrames);
            set
            {
                SetValueAndAlwaysThrowChange(value, ref mFrames);
                // Regeneration only happens when the parent is a GMTileSet. A null parent, or any
                // other kind of parent, skips it.
                if(parent is GMTileSet tileSet)
                    tileSet.tileAnimation.RegenerateFrameData(tileSet);
            }
        }
        public override string GetPath(string _name = null)
        {
            return String.Empty;
        }
    }
}

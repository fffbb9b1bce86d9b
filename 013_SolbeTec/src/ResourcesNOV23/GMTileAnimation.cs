/*
 * Holds a list of frame tile indices as a tileset sub-resource. Replacing the list raises a change
 * and makes the owning tileset rebuild its animation frame data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMTileAnimation : ResourceBase
    {
        public GMTileAnimation()
        {
        }

        private List<uint> mFrames = new List<uint>();

        #region Accessors

        [DataMember]
        public List<uint> frames
        {
            get { return GetValue(mFrames, "frames"); }
            set
            {
                SetValueAndAlwaysThrowChange(value, ref mFrames, "frames");

                // Nothing is regenerated while parent is not a GMTileSet;
                // GMTileSet.PostDeserialise assigns the parent before post-deserialising each
                // animation.
                GMTileSet tileSet = parent as GMTileSet;
                if (tileSet != null)
                {
                    tileSet.tileAnimation.RegenerateFrameData(tileSet);
                }
            }
        }
        #endregion

        public override string GetPath(string _name = null)
        {
            return String.Empty;
        }
    }
}

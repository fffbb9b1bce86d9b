/*
 * Holds a list of tile indices and a closed-edge flag as a tileset sub-resource. The length of the
 * tile list alone decides which auto-tile kind the set reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMAutoTileSet : ResourceBase
    {
        private List<uint> mTiles = new List<uint>();
        private bool mClosed_edge = false;

        #region Accessors

        [DataMember]
        public List<uint> tiles
        {
            get { return GetValue(mTiles, "tiles"); }
            set { SetValueAndAlwaysThrowChange(value, ref mTiles, "tiles"); }
        }

        [DataMember]
        public bool closed_edge
        {
            get { return GetValue(mClosed_edge, "closed_edge"); }
            set { SetValueAndThrowChange(value, ref mClosed_edge, "closed_edge"); }
        }

        /// <summary>
        /// Example: 16 tiles give Transition and 47 give Full. Any other count, including an empty
        /// list, falls through and gives None.
        /// </summary>
        public eAutoTileType GetAutoTileType()
        {
            eAutoTileType type = eAutoTileType.None;
            switch (tiles.Count)
            {
                case 16:
                    type = eAutoTileType.Transition;
                    break;
                case 47:
                    type = eAutoTileType.Full;
                    break;
            }

            return type;
        }
        #endregion

        /// <summary>
        /// Returns an empty string, so this sub-resource reports no path of its own.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return String.Empty;
        }
    }
}

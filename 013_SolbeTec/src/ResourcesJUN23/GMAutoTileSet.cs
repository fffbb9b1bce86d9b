/*
 * Holds an auto-tile set as an ordered list of tile indices plus a closed-edge flag, each kept in
 * a backing field that is read and written only through the ResourceBase value helpers.
 * GetAutoTileType classifies the set from the list's length, and GetPath returns an empty string.
 */
using GMSCLibrary23;
using NativeFileIO;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMAutoTileSet : ResourceBase
    {
        private bool mClosed_edge;
        private List<uint> mTiles = new List<uint>();

        [DataMember]
        public List<uint> tiles
        {
            get => GetValue(mTiles);
            set => SetValueAndAlwaysThrowChange(value, ref mTiles);
        }

        [DataMember]
        public bool closed_edge
        {
            get => GetValue(mClosed_edge);
            set => SetValueAndThrowChange(value, ref mClosed_edge);
        }
        /// <summary>
        /// Get the type of AutoTile represented by this set.
        /// </summary>
        /// <returns> The type of AutoTile animation represented by this set. </returns>
        public eAutoTileType GetAutoTileType()
        {
            eAutoTileType type = eAutoTileType.None;
            // The tile count alone picks the type. Exactly 16 tiles gives Transition and exactly
            // 47 gives Full. Any other count, including an empty list, keeps None.
            switch(tiles.Count)
            {
                case 16: type = eAutoTileType.Transition; break;
                case 47: type = eAutoTileType.Full; break;
            }
            return type;
        }
        public override string GetPath(string _name = null)
        {
            return String.Empty;
        }
    }

    
}

/*
 * Models an auto-tile set as a serialisable resource holding a list of tile values and a
 * closed-edge flag, both read and written through the ResourceBase helpers. GetAutoTileType
 * classifies the set only by how many tiles it holds, and GetPath reports no path of its own.
 */
using System;
using System.Runtime.Serialization;
using GameMaker.DataModels;
using System.Collections.Generic;
using System.Linq;


namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMAutoTileSet : ResourceBase
    {
        private List<uint> mTiles = new List<uint>();
        [DataMember] public List<uint> tiles
        {
            get { return GetValue<List<uint>>(mTiles); }
            set { SetValueAndAlwaysThrowChange(value, ref mTiles); }
        }
        private bool mClosed_edge;
        [DataMember] public bool closed_edge
        {
            get { return GetValue<bool>(mClosed_edge); }
            set { SetValueAndThrowChange(value, ref mClosed_edge); }
        }
        
        public eAutoTileType GetAutoTileType()
        {
            // Any count other than 16 or 47, including an empty list, leaves the type as None.
            eAutoTileType _type = eAutoTileType.None;
            switch (tiles.Count)
            {
                case 16: _type = eAutoTileType.Transition; break;
                case 47: _type = eAutoTileType.Full; break;
            }
            return _type;
        }

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }
    }
}

/*
 * An auto-tile set resource: a list of tile indices plus a closed-edge flag, whose kind is judged
 * from the tile count; it reports an empty path, so it has no file of its own.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
	[DataContract]
	public class GMAutoTileSet : ResourceBase
	{
		private bool mClosed_edge;
		private List<uint> mTiles = new List<uint>();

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
		
		public eAutoTileType GetAutoTileType()
		{
			eAutoTileType ret = eAutoTileType.None;
			// Only exactly 16 or 47 tiles are recognised; any other count, empty included, stays
			// None.
			switch(tiles.Count)
			{
			case 16:
				ret = eAutoTileType.Transition;
				break;
			case 47:
				ret = eAutoTileType.Full;
				break;
			}
			return ret;
		}

		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}

/*
 * A tile animation: a list of frame tile indices, stored with no file path of its own.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	[DataContract]
	public class GMTileAnimation : ResourceBase
	{
		private List<uint> mFrames = new List<uint>();
		
		[DataMember]
		public List<uint> frames
		{
			get { return GetValue(mFrames, "frames"); }
			set
			{
				SetValueAndAlwaysThrowChange(value, ref mFrames, "frames");
				// Frame changes rebuild the animation data only when the parent is a tileset.
				if(parent is GMTileSet ts)
					ts.tileAnimation.RegenerateFrameData(ts);
			}
		}
		
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}

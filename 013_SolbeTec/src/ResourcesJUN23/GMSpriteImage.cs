/*
 * Base sprite image resource that links one frame and one layer by reference. Both links serialise
 * as resource links through ResourceLinkConverter and are set through UpdateResourceReference.
 * Subclasses override GetSpriteType, while the base reports Bitmap. GetPath returns an empty
 * string, so an image has no file path of its own.
 */
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesJUN23.FastSerialisation;

namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMSpriteImage : ResourceBase
	{
		private GMSpriteFrame mFrame;
		[DataMember]
		[InspectableIgnore]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		[JsonConverter(typeof(ResourceLinkConverter))]
		public GMSpriteFrame FrameId { 
			get { return GetValue(mFrame); } 
			set { UpdateResourceReference(value, ref mFrame); } 
		}

		private GMImageLayer mLayer;
		[DataMember]
		[InspectableIgnore]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		[JsonConverter(typeof(ResourceLinkConverter))]
		public GMImageLayer LayerId
		{
			get { return GetValue(mLayer); }
			set { UpdateResourceReference(value, ref mLayer); }
		}

		public virtual eGMSpriteType GetSpriteType()
		{
			return eGMSpriteType.Bitmap;
		}

		public override string GetPath(string _name = null){ return string.Empty;	}
	}
}

/*
 * One layer of an image, with visibility, lock state, blend mode, opacity and a display name, each
 * read and written through GetValue and SetValueAndThrowChange. GMImageFolderLayer builds on it to
 * nest layers, and GetPath returns an empty string.
 */
using System;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
 
namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMImageLayer : ResourceBase
	{
		private bool mVisible = true;
		private bool mIsLocked = false;
		private eLayerBlendType mBlendMode;
		/// <summary>
		/// Defaults to 100, the top of the 0 to 100 range given to the inspector.
		/// </summary>
		private float mOpacity = 100.0f;
		private string mDisplayName = string.Empty;

		public GMImageLayer()
		{
			// A fresh GUID string as the name keeps layer names distinct, so a lookup by name in
			// GMImageFolderLayer.GetResource finds a single layer.
			this.name = Guid.NewGuid().ToString();
		}
		
		[DataMember]
		public bool visible
		{
			get { return GetValue(mVisible); }
			set { SetValueAndThrowChange(value, ref mVisible); }
		}

		[DataMember]
		public bool isLocked
		{
			get { return GetValue(mIsLocked); }
			set { SetValueAndThrowChange(value, ref mIsLocked); }
		}

		[DataMember]
		public eLayerBlendType blendMode
		{
			get { return GetValue(mBlendMode); }
			set { SetValueAndThrowChange(value, ref mBlendMode); }
		}

		[DataMember]
		[InspectableRange(MinRange = 0.0f, MaxRange = 100.0f)]
		public float opacity
		{
			get { return GetValue(mOpacity); }
			set { SetValueAndThrowChange(value, ref mOpacity); }
		}

		[DataMember]
		public string displayName
		{
			get { return GetValue(mDisplayName); }
			set { SetValueAndThrowChange(value, ref mDisplayName); }
		}

		public override string GetPath(string _name = null)
		{
			// Layers currently have no usable paths
			return string.Empty;
		}
	}
}

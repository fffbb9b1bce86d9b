/*
 * A single image layer with visibility, lock, blend mode, opacity and display name. Each is kept
 * in a backing field, read through GetValue and written through SetValueAndThrowChange.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMImageLayer : ResourceBase
	{
		[DataMember]
		public bool visible
		{
			get => GetValue(ref mVisible);
			set => SetValueAndThrowChange(value, ref mVisible);
		}
		bool mVisible = true;

		[DataMember]
		public bool isLocked
		{
			get => GetValue(ref mIsLocked);
			set => SetValueAndThrowChange(value, ref mIsLocked);
		}
		bool mIsLocked = false;

		[DataMember]
		public eLayerBlendType blendMode
		{
			get => GetValue(ref mBlendMode);
			set => SetValueAndThrowChange(value, ref mBlendMode);
		}
		eLayerBlendType mBlendMode = eLayerBlendType.LBT_Normal;

		/// <summary>
		/// The inspector limits opacity to the range 0 to 100; a new layer starts at 100.
		/// </summary>
		[DataMember]
		[InspectableRange(MinRange = 0, MaxRange = 100)]
		public float opacity
		{
			get => GetValue(ref mOpacity);
			set => SetValueAndThrowChange(value, ref mOpacity);
		}
		float mOpacity = 100f;

		[DataMember]
		public string displayName
		{
			get => GetValue(ref mDisplayName);
			set => SetValueAndThrowChange(value, ref mDisplayName);
		}
		string mDisplayName = string.Empty;

		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}

		public GMImageLayer()
		{
			// Each new layer gets a distinct GUID string as its name, and
			// GMImageFolderLayer.GetResource matches on that name.
			name = System.Guid.NewGuid().ToString();
		}
	}
}

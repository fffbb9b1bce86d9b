/*
 * Stores text asset keyframes for a sequence track. After the base load, each keyframe runs its
 * own fix-up with the project and this track, and the track's reference patch list is then merged
 * into the parent's list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
 
namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMTextTrack : GMResourceTrack
	{
		private KeyframeStore<AssetTextKeyframe> mKeyframes = new KeyframeStore<AssetTextKeyframe>();
 
		[DataMember]
		public KeyframeStore<AssetTextKeyframe> keyframes
		{
			get { return GetValue(mKeyframes); }
			set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
		}
 
		public GMTextTrack()
		{
			name = "variable";
		}
 
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			// A null keyframe list skips only the keyframe fix-up and not the parent merge.
			IReadOnlyList<IKeyframe> kfs = keyframes.GetKeyframes();
			if (kfs != null)
			{
				foreach (IKeyframe kf in kfs)
				{
					kf.PostDeserialise(_project, this);
				}
			}
			
			// Update m_refPatchList of the parent...
			parent?.m_refPatchList.AddRange(m_refPatchList);
		}
 
		protected override void SetIChangeableOwners()
		{
			base.SetIChangeableOwners();
 
			if (keyframes != null)
			{
				keyframes.Owner = this;
			}
		}
	}
}

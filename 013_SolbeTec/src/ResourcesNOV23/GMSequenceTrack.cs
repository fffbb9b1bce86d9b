/*
 * Holds sequence keyframes for a track whose traits are set to ChildrenShouldIgnoreOrigin. Loading
 * fixes up each keyframe against the project and this track. The track's reference patches are
 * then forwarded to its parent when it has one.
 */
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMSequenceTrack : GMResourceTrack
	{
		[DataMember]
		public KeyframeStore<AssetSequenceKeyframe> keyframes
		{
			get => GetValue(ref mKeyframes);
			set => SetValueAndAlwaysThrowChange(value, ref mKeyframes);
		}
		KeyframeStore<AssetSequenceKeyframe> mKeyframes = new();

		public GMSequenceTrack()
		{
			name = "variable";
            traits = eTrackTraits.ChildrenShouldIgnoreOrigin;
		}
		#region POST_DESERIALISE
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			// Reapplied after the base load, so the value holds whatever the data or the base step
			// left there.
			traits = eTrackTraits.ChildrenShouldIgnoreOrigin;
			var keyframeList = keyframes.GetKeyframes();
			if (keyframeList != null)
			{
				foreach (var keyframe in keyframeList)
				{
					keyframe.PostDeserialise(_project, this);
				}
			}
			parent?.m_refPatchList.AddRange(m_refPatchList);
		}
		#endregion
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

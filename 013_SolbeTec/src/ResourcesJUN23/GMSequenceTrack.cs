/*
 * Holds keyframes that refer to other sequences and marks the track with the
 * ChildrenShouldIgnoreOrigin trait. The trait is set in the constructor and set again after
 * loading, so the track carries it once PostDeserialise has run. The keyframes and the parent
 * patch list are then handled as in the other resource tracks.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
 
namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMSequenceTrack : GMResourceTrack
	{
		private KeyframeStore<AssetSequenceKeyframe> mKeyframes = new KeyframeStore<AssetSequenceKeyframe>();
 
		[DataMember]
		public KeyframeStore<AssetSequenceKeyframe> keyframes
		{
			get { return GetValue(mKeyframes); }
			set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
		}
 
		public GMSequenceTrack()
		{
			name = "variable";
			traits = eTrackTraits.ChildrenShouldIgnoreOrigin;
		}
 
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			// Set after the base call so that it replaces whatever traits value the base load
			// left.
			traits = eTrackTraits.ChildrenShouldIgnoreOrigin;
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

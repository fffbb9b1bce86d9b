/*
 * Keeps the code keyframes of a sequence track in a KeyframeStore that is serialised through the
 * keyframes property. After loading, each keyframe is given the project and this track, and then
 * the track's reference patch list is appended to its parent's.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMCodeTrack : GMResourceTrack
	{
		private KeyframeStore<CodeKeyframe> mKeyframes = new KeyframeStore<CodeKeyframe>();

		[DataMember]
		public KeyframeStore<CodeKeyframe> keyframes
		{
			get { return GetValue(mKeyframes); }
			set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
		}

		public GMCodeTrack()
		{
			name = "variable";
		}
		
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			// When the store returns null the loop is skipped, but the parent merge below still
			// runs.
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

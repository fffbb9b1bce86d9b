/*
 * Holds code keyframes for a track. Loading runs the base step first, then each keyframe's fix-up
 * with the project and this track; a null keyframe list is skipped. The track's reference patches
 * are then appended to the parent's list when a parent exists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMCodeTrack : GMResourceTrack
	{
		[DataMember]
		public KeyframeStore<CodeKeyframe> keyframes
		{
			get => GetValue(ref mKeyframes);
			set => SetValueAndAlwaysThrowChange(value, ref mKeyframes);
		}
		KeyframeStore<CodeKeyframe> mKeyframes = new();

		public GMCodeTrack()
		{
			name = "variable";
		}
		#region POST_DESERIALISE
		public override void PostDeserialise(GMProject _project)
		{
            base.PostDeserialise(_project);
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
		/// <summary>
		/// Once the base owners are set, this track becomes Owner of the keyframe store, provided
		/// the store is not null.
		/// </summary>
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

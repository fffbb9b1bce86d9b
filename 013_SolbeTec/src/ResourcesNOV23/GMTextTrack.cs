/*
 * Holds text keyframes for a track. PostDeserialise runs the base step, then fixes up each
 * keyframe with the project and this track, skipping a null list. It then adds the track's
 * reference patches to the parent's list when there is a parent.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMTextTrack : GMResourceTrack
	{
		[DataMember]
		public KeyframeStore<AssetTextKeyframe> keyframes
		{
			get => GetValue(ref mKeyframes);
			set => SetValueAndAlwaysThrowChange(value, ref mKeyframes);
		}
		KeyframeStore<AssetTextKeyframe> mKeyframes = new();

		public GMTextTrack()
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
		/// Makes this track the Owner of its keyframe store, when present, after the base owners
		/// are assigned.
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

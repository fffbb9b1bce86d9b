/*
 * Holds audio keyframes for a track. After the base load step, each keyframe runs its own fix-up
 * against the project with this track as context; a null keyframe list is skipped. For data saved
 * before version 1.1, any Falloff built-in child tracks are then removed. Finally, the track
 * appends its pending reference patches to its parent's list when it has a parent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Plugins;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMAudioTrack : GMResourceTrack
	{
		[DataMember]
		public KeyframeStore<AudioKeyframe> keyframes
		{
			get => GetValue(ref mKeyframes);
			set => SetValueAndAlwaysThrowChange(value, ref mKeyframes);
		}
		KeyframeStore<AudioKeyframe> mKeyframes = new();

		public GMAudioTrack()
		{
			name = "variable";
			// 1.1 is the version that the Falloff removal in PostDeserialise compares the loaded
			// version against.
			version = new SerialiseVersion(1, 1);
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
			if (loadedVersion < "1.1" && tracks != null && tracks.Count > 0)
			{
				if (tracks.Any(t => t.builtinName == eBuiltinTrack.Falloff))
				{
					// A filtered copy is assigned back, so the change goes through the tracks
					// setter rather than editing the list in place.
					var trackCopy = new ResourceList<GMBaseTrack>(tracks);
					trackCopy.RemoveAll(t => t.builtinName == eBuiltinTrack.Falloff);
					tracks = trackCopy;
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

/*
 * Holds the audio keyframes of a sequence track and restores them after loading. PostDeserialise
 * runs the base load first and then passes the project and this track to each keyframe. For saves
 * older than 1.1 it removes builtin falloff child tracks, and last it appends this track's
 * reference patch list to its parent's, which is skipped when there is no parent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
 
namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMAudioTrack : GMResourceTrack
	{
		private KeyframeStore<AudioKeyframe> mKeyframes = new KeyframeStore<AudioKeyframe>();
 
		[DataMember]
		public KeyframeStore<AudioKeyframe> keyframes
		{
			get { return GetValue(mKeyframes); }
			set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
		}
 
		public GMAudioTrack()
		{
			name = "variable";
			version = new SerialiseVersion(1, 1);
		}
 
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			IReadOnlyList<IKeyframe> kfs = keyframes.GetKeyframes();
			if (kfs != null)
			{
				foreach (IKeyframe kf in kfs)
				{
					kf.PostDeserialise(_project, this);
				}
			}
			
			// Remove the falloff track from projects saved before version 1.1
			if (loadedVersion < "1.1" && tracks != null && tracks.Count > 0)
			{
				if (tracks.Any(t => t.builtinName == eBuiltinTrack.Falloff))
				{
					// The filtered copy is assigned back through the tracks setter instead of the
					// list being edited in place.
					ResourceList<GMBaseTrack> tmp = new ResourceList<GMBaseTrack>(tracks);
					tmp.RemoveAll(t => t.builtinName == eBuiltinTrack.Falloff);
					tracks = tmp;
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

/*
 * Holds string keyframes on a parameter track. Loading runs the base fix-up, then each keyframe's
 * fix-up with the project and this track. Unlike the resource tracks, it hands no reference
 * patches to a parent.
 */
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMStringTrack : GMParameterTrack
	{
		[DataMember]
		public KeyframeStore<StringKeyframe> keyframes
		{
			get => GetValue(ref mKeyframes);
			set => SetValueAndAlwaysThrowChange(value, ref mKeyframes);
		}
		KeyframeStore<StringKeyframe> mKeyframes = new();
		
		public GMStringTrack()
		{
			name = "variable";
		}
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
		}
		/// <summary>
		/// Sets this track as Owner of a non-null keyframe store after the base owners are set.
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

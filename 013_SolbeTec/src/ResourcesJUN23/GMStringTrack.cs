/*
 * Holds string keyframes for a parameter track, deriving from GMParameterTrack rather than
 * GMResourceTrack. Loading hands the project and this track to each keyframe; unlike the resource
 * tracks here, it does not append a reference patch list to a parent.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
 
namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMStringTrack : GMParameterTrack
	{
		private KeyframeStore<StringKeyframe> mKeyframes = new KeyframeStore<StringKeyframe>();
 
		[DataMember]
		public KeyframeStore<StringKeyframe> keyframes
		{
			get { return GetValue(mKeyframes); }
			set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
		}
 
		public GMStringTrack()
		{
			name = "variable";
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

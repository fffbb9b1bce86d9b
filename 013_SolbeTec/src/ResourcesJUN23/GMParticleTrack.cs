/*
 * Stores particle system keyframes for a sequence track and restores them after loading. The base
 * load runs first, then each keyframe fixes itself up against the project and this track, and the
 * patch list is passed up to the parent.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
 
namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMParticleTrack : GMResourceTrack
	{
		private KeyframeStore<AssetParticleSystemKeyframe> mKeyframes = new KeyframeStore<AssetParticleSystemKeyframe>();
 
		[DataMember]
		public KeyframeStore<AssetParticleSystemKeyframe> keyframes
		{
			get { return GetValue(mKeyframes); }
			set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
		}
 
		public GMParticleTrack()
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
			
			// Update m_refPatchList of the parent...
			parent?.m_refPatchList.AddRange(m_refPatchList);
		}
 
		/// <summary>
		/// Runs the base owner setup first and then claims the keyframe store, leaving a null store
		/// alone.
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

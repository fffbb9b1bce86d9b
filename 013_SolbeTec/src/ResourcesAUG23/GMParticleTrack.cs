/*
 * Particle track that keeps a store of AssetParticleSystemKeyframe values. After a load it runs
 * the base step, then lets each keyframe post-deserialise against this track, and then appends
 * this track's reference patch entries to its parent's list. SetIChangeableOwners makes the track
 * the owner of its keyframe store.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
		[DataContract]
		public class GMParticleTrack : GMResourceTrack
		{
			public GMParticleTrack()
			{
				name = "variable";
			}
			#region Serialised Properties

			[DataMember]
			public KeyframeStore<AssetParticleSystemKeyframe> keyframes
			{
				get
				{
					return GetValue(mKeyframes, "keyframes");
				}
				set
				{
					SetValueAndAlwaysThrowChange(value, ref mKeyframes, "keyframes");
				}
			}
			private KeyframeStore<AssetParticleSystemKeyframe> mKeyframes = new KeyframeStore<AssetParticleSystemKeyframe>();
			
			#endregion
			
			#region Methods
			
			public override void PostDeserialise(GMProject _project)
			{
				base.PostDeserialise(_project);

                var list = keyframes.GetKeyframes();
                // A null keyframe list skips the per-key pass but still reaches the parent step
                // below.
                if (list != null)
                {
                    foreach (IKeyframe key in list)
                    {
                        key.PostDeserialise(_project, this);
                    }
                }
				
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
        #endregion
    }
}

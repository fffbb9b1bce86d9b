/*
 * Graphic track that keeps a store of AssetSpriteKeyframe values. After a load it runs the base
 * step, then lets each keyframe post-deserialise against this track, and then appends this track's
 * reference patch entries to its parent's list. SetIChangeableOwners makes the track owner of its
 * keyframe store once the base owners are set.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
		[DataContract]
		public class GMGraphicTrack : GMResourceTrack
		{
			public GMGraphicTrack()
			{
				name = "variable";
			}
			#region Serialised Properties

			[DataMember]
			public KeyframeStore<AssetSpriteKeyframe> keyframes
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
			private KeyframeStore<AssetSpriteKeyframe> mKeyframes = new KeyframeStore<AssetSpriteKeyframe>();
			
			#endregion
			
			#region Methods

			override public void PostDeserialise(GMProject _project)
			{
				base.PostDeserialise(_project);

                var list = keyframes.GetKeyframes();
                if (list != null)
                {
                    foreach (IKeyframe key in list)
                    {
                        key.PostDeserialise(_project, this);
                    }
                }
				
				// Runs after the keyframe pass. It is skipped when the track has no parent.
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

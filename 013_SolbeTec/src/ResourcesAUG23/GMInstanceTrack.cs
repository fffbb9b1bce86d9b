/*
 * Instance track that keeps a store of AssetInstanceKeyframe values. After a load it runs the base
 * step, then each keyframe's own post-deserialise with this track, and then appends this track's
 * reference patch entries to the parent's list when a parent exists. SetIChangeableOwners makes
 * the track the owner of its keyframe store.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
		[DataContract]
		public class GMInstanceTrack : GMResourceTrack
		{
			public GMInstanceTrack()
			{
				name = "variable";
			}
			#region Serialised Properties

			[DataMember]
			public KeyframeStore<AssetInstanceKeyframe> keyframes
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
			private KeyframeStore<AssetInstanceKeyframe> mKeyframes = new KeyframeStore<AssetInstanceKeyframe>();
			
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
				
				// Copies entries only after the keyframe pass has run. It is skipped when parent
				// is null.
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

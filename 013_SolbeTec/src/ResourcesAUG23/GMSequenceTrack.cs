/*
 * Sequence track that keeps a store of AssetSequenceKeyframe values and carries the
 * ChildrenShouldIgnoreOrigin trait. After a load it runs the base step and reapplies that trait.
 * Next, each keyframe post-deserialises against this track, and the track's reference patch
 * entries are appended to the parent's list. SetIChangeableOwners makes the track the owner of its
 * keyframe store.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
		[DataContract]
		public class GMSequenceTrack : GMResourceTrack
		{
			public GMSequenceTrack()
			{
				name = "variable";
				traits = eTrackTraits.ChildrenShouldIgnoreOrigin;
			}
			#region Serialised Properties

			[DataMember]
			public KeyframeStore<AssetSequenceKeyframe> keyframes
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
			private KeyframeStore<AssetSequenceKeyframe> mKeyframes = new KeyframeStore<AssetSequenceKeyframe>();
			
			#endregion
			
			#region Methods
			
			public override void PostDeserialise(GMProject _project)
			{
				base.PostDeserialise(_project);

				// Reapplied after the base step, so this trait replaces whatever value was loaded.
				traits = eTrackTraits.ChildrenShouldIgnoreOrigin;

                var list = keyframes.GetKeyframes();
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

/*
 * Code track that keeps a store of CodeKeyframe values. After a load it runs the base step, then
 * each keyframe's own post-deserialise with this track, and then appends this track's reference
 * patch entries to the parent's list when a parent exists. SetIChangeableOwners makes the track
 * the owner of its keyframe store.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
	[DataContract]
	public class GMCodeTrack : GMResourceTrack
	{
		public GMCodeTrack()
		{
			name = "variable";
		}
		#region Serialised Properties

		[DataMember]
		public KeyframeStore<CodeKeyframe> keyframes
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
		/// <summary>
		/// Starts as an empty store, not null.
		/// </summary>
		private KeyframeStore<CodeKeyframe> mKeyframes = new KeyframeStore<CodeKeyframe>();
		
		#endregion
		
		#region Methods
		
		override public void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

            var keyframeList = keyframes.GetKeyframes();
            if (keyframeList != null)
            {
                foreach (IKeyframe key in keyframeList)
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

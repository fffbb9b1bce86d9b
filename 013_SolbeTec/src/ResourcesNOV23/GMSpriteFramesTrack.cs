/*
 * Holds keyframes that map to a sprite's frames. On load it walks the keyframes in order. When the
 * owning sequence belongs to a sprite, keyframe i takes frame i as its Id and is fixed up.
 * Keyframes past the last frame are removed. The owning sequence's length is then set to the
 * summed keyframe lengths.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.FastSerialisation;


namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMSpriteFramesTrack : GMResourceTrack
	{
		[DataMember]
		public override string name { get => "frames"; set { } }

		GMSprite mSpriteId;
		[DataMember]
		[InspectableIgnore]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMSprite spriteId 
		{
			get => mSpriteId;
			// Assigned through UpdateResourceReference rather than the plain value setter, and
			// serialised as a resource link.
			set => UpdateResourceReference(value, ref mSpriteId);
		}
		[DataMember]
		public KeyframeStore<SpriteFrameKeyframe> keyframes
		{
			get => GetValue(ref mKeyframes);
			set => SetValueAndAlwaysThrowChange(value, ref mKeyframes);
		}
		KeyframeStore<SpriteFrameKeyframe> mKeyframes = new();

		public GMSpriteFramesTrack()
		{
			name = "variable";
		}
		#region POST_DESERIALISE
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			var keyframeList = keyframes.GetKeyframes();
			if (keyframeList != null)
			{
				int index = 0;
				var keys = new List<float>();
				var sequence = Owner as GMSequence;
				var sprite = sequence?.Owner as GMSprite;
				int frameCount = sprite?.frames?.Count ?? 0;
				int totalLength = 0;
				foreach (Keyframe<SpriteFrameKeyframe> keyframe in keyframeList)
				{
					var sfk = keyframe.GetValue(0);
					if (sprite != null)
					{
						if (index < frameCount)
						{
							sfk.Id = sprite.frames[index];
							keyframe.PostDeserialise(_project, this);
						}
						else
						{
							// Example: a sprite with 3 frames and 5 keyframes keeps the first 3
							// and queues the keys at indices 3 and 4 for removal after the walk.
							keys.Add(keyframe.Key);
						}
					}
					// Every visited keyframe counts, including queued ones, and each length is cut
					// to int before adding, so lengths 1.5, 1 and 1 give 3.
					totalLength += (int)keyframe.Length;
					index++;
				}
				foreach(var key in keys)
				{
					keyframes.Remove(key, ignorePrev: false);
				}

				if (sequence != null)
				{
					sequence.length = totalLength;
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

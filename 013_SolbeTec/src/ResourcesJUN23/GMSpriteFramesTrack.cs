/*
 * Maps the keyframes of a sprite's sequence onto the sprite's frames. After loading,
 * PostDeserialise walks the owner chain to reach the sprite, gives keyframe i the id of frame i,
 * drops keyframes beyond the frame count, and sets the sequence length to the sum of the keyframe
 * lengths.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesJUN23.FastSerialisation;


namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMSpriteFramesTrack : GMResourceTrack
	{
		private GMSprite mSpriteId = null;
		private KeyframeStore<SpriteFrameKeyframe> mKeyframes = new KeyframeStore<SpriteFrameKeyframe>();

		[DataMember]
		public override string name
		{
			// The setter discards its value, so the constructor's assignment of "variable" has no
			// effect and the name is always "frames".
			get { return "frames"; }
			set { }
		}
 
		[DataMember]
		[InspectableIgnore]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMSprite spriteId
		{
			get { return mSpriteId; }
			set { UpdateResourceReference(value, ref mSpriteId); }
		}

		[DataMember]
		public KeyframeStore<SpriteFrameKeyframe> keyframes
		{
			get { return GetValue(mKeyframes); }
			set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
		}

		public GMSpriteFramesTrack()
		{
			name = "variable";
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			
			// Check there is a keyframe for each sprite frame
			IReadOnlyList<IKeyframe> kfs = keyframes.GetKeyframes();
			if (kfs != null)
			{
				int index		= 0;
				var removeList	= new List<float>();
				GMSequence sequence = Owner as GMSequence;
				// The owner chain runs track, then sequence, then sprite. If either link is
				// missing, sprite is null and numSpriteFrames is 0.
				GMSprite sprite = sequence?.Owner as GMSprite;
				int numSpriteFrames	= sprite?.frames?.Count ?? 0;
				int totalLength = 0;

				// Each keyframe corresponds to a frame in the sprite, so we force them to be that frame
				foreach (Keyframe<SpriteFrameKeyframe> kf in kfs)
				{
					SpriteFrameKeyframe value = kf.GetValue(0);
					
					if (sprite != null)
					{
						// Example: a sprite with 3 frames and 5 keyframes gives keyframes 0 to 2
						// the ids frames[0] to frames[2] and queues keyframes 3 and 4 for removal.
						// With no sprite, nothing is reassigned, fixed up or removed.
						if (index < numSpriteFrames)
						{
							value.Id = sprite.frames[index];
							kf.PostDeserialise(_project, this);
						}
						else
						{
							removeList.Add(kf.Key);
						}
					}

					// Lengths are truncated one at a time and include queued keyframes, so lengths
					// of 1.5, 2 and 1 give 4.
					totalLength += (int)kf.Length;
					++index;
				}

				foreach (float key in removeList)
				{
					keyframes.Remove(key, false);
				}

				if (sequence != null)
				{
					sequence.length = totalLength;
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

/*
 * Track that ties a sprite's frames to keyframes. On load, keyframe n is pointed at frame n of the
 * owning sprite, and keyframes past the last frame are dropped. The owning sequence's length is
 * then set to the sum of all keyframe lengths. Frames are matched only when the owner chain runs
 * from this track to a GMSequence and then to a GMSprite.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using GMSCLibrary23;
using Newtonsoft.Json;
using GMSPluginInterfaces23;

namespace SolbeTec.ResourcesAUG23
{
		[DataContract]
		public class GMSpriteFramesTrack : GMResourceTrack
		{
			public GMSpriteFramesTrack()
			{
				name = "variable";
			}
			#region Serialised Properties

			[DataMember]
			public override string name { get => "frames"; set { } }
			
			[DataMember]
			[InspectableIgnore]
			[JsonConverterAttribute(typeof(ResourceLinkConverter)), GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
			public GMSprite spriteId
			{
				// The getter reads the field directly, and the setter goes through
				// UpdateResourceReference, unlike the GetValue-based properties.
				get
				{
					return mSpriteId;
				}
				set
				{
					UpdateResourceReference(value, ref mSpriteId, "spriteId");
				}
			}
			private GMSprite mSpriteId;

			[DataMember]
			public KeyframeStore<SpriteFrameKeyframe> keyframes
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
			private KeyframeStore<SpriteFrameKeyframe> mKeyframes = new KeyframeStore<SpriteFrameKeyframe>();
			
			#endregion

        #region Methods
        public override void PostDeserialise(GMProject _project)
            {
                base.PostDeserialise(_project);

				var list = keyframes.GetKeyframes();
							
                if (list != null)
                {
                    int index = 0;

                    //Go through all the keyframes and point them at the matching sprite frame
                    //If there is no frame for a keyframe remove it
                    List<float> badKeys = new List<float>();

                    GMSequence seq = Owner as GMSequence;
                    GMSprite sprite = seq?.Owner as GMSprite;

                    // Becomes 0 when either owner link or the frame list is missing. If a sprite
                    // exists but has no frames, every keyframe is treated as surplus.
                    int frameCount = sprite?.frames?.Count ?? 0;
                    int length = 0;
                    foreach (Keyframe<SpriteFrameKeyframe> keyframe in list)
                    {
                        var kf = keyframe.GetValue(0);
                        // Without a sprite, no keyframe is remapped, post-deserialised or removed,
                        // but lengths are still summed.
                        if (sprite != null)
                        {
                            if (index < frameCount)
                            {
                                kf.Id = sprite.frames[index];
                                keyframe.PostDeserialise(_project, this);
                            }
                            else
                            {
                                badKeys.Add(keyframe.Key);
                            }
                        }
                        // Summed for every keyframe, surplus ones included, each cast to int
                        // first. Example: 3 frames and 5 keyframes of length 1 map the first
                        // three, drop the last two, and set the sequence length to 5.
                        length += (int)keyframe.Length;
                        ++index;
                    }
                    // Removal waits until the loop has finished walking the list.
                    foreach (var key in badKeys)
                    {
                        keyframes.Remove(key, false);
                    }

                    if (seq != null)
                    {
                        seq.length = length;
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

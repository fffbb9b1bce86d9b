/*
 * Audio track that keeps a store of AudioKeyframe values and is saved at format version 1.1. After
 * a load, the base step runs first. Each keyframe then gets its own post-deserialise pass with
 * this track. Tracks saved before 1.1 lose any Falloff builtin child track. Last, the track's
 * reference patch entries are appended to its parent's list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using GMSCLibrary23;
using Newtonsoft.Json;
using GMSPluginInterfaces23;

namespace SolbeTec.ResourcesAUG23
{
		[DataContract]
		public class GMAudioTrack : GMResourceTrack
		{		
			#region Constructor
			
			public GMAudioTrack()
			{
				name = "variable";

                // Stamped 1.1 so that the loadedVersion check in PostDeserialise can tell older
                // saves apart.
                version = new SerialiseVersion(1, 1);
            }

			#endregion
			#region Serialised Properties

			[DataMember]
			public KeyframeStore<AudioKeyframe> keyframes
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
			private KeyframeStore<AudioKeyframe> mKeyframes = new KeyframeStore<AudioKeyframe>();
			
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
				
				// Example: a track loaded at 1.0 with children [Falloff, other] ends with [other].
				// At 1.1 or above nothing is removed.
				if (loadedVersion < "1.1")
				{//We were using the falloff builtin track, but we didn't need it. Just remove it.
					if (tracks != null && tracks.Count > 0)
					{
						var falloffTrack = tracks.Any(t => t.builtinName == eBuiltinTrack.Falloff);
						if (falloffTrack)
						{
							// Filters a copy and assigns it through the tracks setter rather than
							// editing the live list.
							var newList = new ResourceList<GMBaseTrack>(tracks);
							newList.RemoveAll(t => t.builtinName == eBuiltinTrack.Falloff);
							tracks = newList;
						}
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

/*
 * Parameter track that keeps a store of StringKeyframe values. Post-deserialise runs the base step
 * and then each keyframe's own pass with this track. SetIChangeableOwners makes the track the
 * owner of its keyframe store once the base owners are set.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using GMSCLibrary23;
using Newtonsoft.Json;
using GMSPluginInterfaces23;

namespace SolbeTec.ResourcesAUG23
{
		[DataContract]
		public class GMStringTrack : GMParameterTrack
		{
			#region Constructor
			
			public GMStringTrack()
			{
				name = "variable";
			}

			#endregion

			#region Serialised Properties

			[DataMember]
			public KeyframeStore<StringKeyframe> keyframes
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
			private KeyframeStore<StringKeyframe> mKeyframes = new KeyframeStore<StringKeyframe>();
			
			#endregion
			
			#region Methods
			
			public override void PostDeserialise(GMProject _project)
			{
				base.PostDeserialise(_project);

				var list = keyframes.GetKeyframes();
				// A null keyframe list skips the per-key pass.
				if (list != null)
				{
					foreach (IKeyframe keyframe in list)
					{
						keyframe.PostDeserialise(_project, this);
					}
				}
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

/*
 * Keyframe that points at a sound asset and carries a playback mode. Its upgrade step moves an
 * older "sound" field into "id".
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class AudioKeyframe : AssetKeyframe
    {
        [DataMember]
        public eSoundMode Mode { get; set; }

        /// <summary>
        /// Both constructors start Mode at eSoundMode.Single.
        /// </summary>
        public AudioKeyframe() : base()
        {
            Mode = eSoundMode.Single;
        }

        public AudioKeyframe(GMSound _sound) : base(_sound)
        {
            Mode = eSoundMode.Single;
        }

        /// <summary>
        /// The clone shares the same sound and keeps the same Mode.
        /// </summary>
        public override IKeyframeData Clone()
        {
            return new AudioKeyframe(Id as GMSound) { Mode = Mode };
        }

        public override string Upgrade(string _object)
        {
            // The base upgrade runs first, and this type's rename is applied to its output.
            _object = base.Upgrade(_object);

            JObject jtemp = JObject.Parse(_object);

            // Only when loadedVersion is null: {"sound":X} becomes {"id":X}, replacing any "id"
            // already present; text without "sound" passes through unchanged.
            if(null == loadedVersion)
            {
                if(jtemp.ContainsKey("sound"))
                {
                    jtemp["id"] = jtemp["sound"];
                    jtemp.Property("sound").Remove();
                }
            }

            // Write out again with the latest defaults
            return JsonConvert.SerializeObject(jtemp, JSONSerialiseInfo.DefaultSettings);
        }
    }
}

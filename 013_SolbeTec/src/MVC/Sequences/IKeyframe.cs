/*
 * One keyframe on a sequence track: a Guid, a float key with length, stretch and disabled flags,
 * and IKeyframeData values per int channel, with deep and shallow cloning.
 */
using System;
using System.Collections.Generic;

namespace SolbeTec.MVC.Sequences
{
    public interface IKeyframe
    {
        Guid id { get; }
        float Key { get; set; }
        float Length { get; set; }
        bool Stretch { get; set; }
        bool Disabled { get; set; }

        Type GetValueType();

        IList<Guid> GetEmbeddedResourceIds();

        IKeyframe Clone();

        IKeyframe ShallowClone();

        int[] GetChannels();

        ChannelValueCollection<IKeyframeData> GetChannelCollection();

        IKeyframeData First();

        bool HasChannel(int _channel);

        IKeyframeData GetValue(int _channel);

        /// <summary>
        /// Lets callers replace the Guid that the id property reports.
        /// </summary>
        void OverrideId(Guid _newId);
    }
}

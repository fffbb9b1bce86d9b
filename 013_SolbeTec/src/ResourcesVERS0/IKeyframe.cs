/*
 * Serialisable, change-tracked keyframe: a Guid and float key with length, stretch, disabled and
 * creation-key flags, per-channel data values, cloning, id refresh or override, a link to its
 * resource, and a post-load hook given the project and parent.
 */
using System;
using System.Collections.Generic;

namespace SolbeTec.Resources
{
    public interface IKeyframe : IJSONSerialise, IChangeable
    {
        Guid id { get; }
        float Key { get; set; }
        float Length { get; set; }
        bool Stretch { get; set; }
        bool Disabled { get; set; }
        bool IsCreationKey { get; set; }

        Type GetValueType();

        IKeyframe Clone();

        IKeyframe ShallowClone();

        IReadOnlyList<int> GetChannels();

        ChannelValueCollection<IKeyframeData> GetChannelCollection();

        IKeyframeData First();

        bool HasChannel(int _channel);

        IKeyframeData GetValue(int _channel);

        void RefreshId();
        void OverrideId (Guid _newId);

        void PostDeserialise(GMProject _project, ResourceBase _parent);

        ResourceBase GetResource();
    }
}

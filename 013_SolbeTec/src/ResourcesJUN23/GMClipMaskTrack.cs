/*
 * Declares the clipping-mask track, which sets its builtinName to ClippingMask, and two
 * group-track types for the mask and the subject.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMClipMaskTrack : GMComponentTrack
    {
        public GMClipMaskTrack()
        {
            builtinName = eBuiltinTrack.ClippingMask;
        }
    }

    [DataContract]
    public class GMClipMask_Mask : GMGroupTrack
    {
        public GMClipMask_Mask() { }
    }

    [DataContract]
    public class GMClipMask_Subject : GMGroupTrack
    {
        public GMClipMask_Subject() { }
    }
}

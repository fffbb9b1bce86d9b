/*
 * Three serialisable track types whose constructors only set the built-in track kind: a component
 * track for clipping masks, and group tracks for the mask and for the subject.
 */
using System.Runtime.Serialization;
using SolbeTec.MVC.Sequences;

namespace SolbeTec.Resources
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
        public GMClipMask_Mask()
        {
            builtinName = eBuiltinTrack.Mask;
        }
    }

    [DataContract]
    public class GMClipMask_Subject : GMGroupTrack
    {
        public GMClipMask_Subject()
        {
            builtinName = eBuiltinTrack.Subject;
        }
    }
}

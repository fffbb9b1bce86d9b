/*
 * Defines a clip-mask track that marks itself with the ClippingMask built-in name, and two empty
 * group-track subclasses for the mask and subject parts. Each one is a distinct data-contract
 * type, so the serialised data can tell the mask group from the subject group.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMClipMaskTrack : GMComponentTrack
    {
        //Constructors
        #region Constructors
        public GMClipMaskTrack()
        {
            builtinName = ResourcesLTS22.eBuiltinTrack.ClippingMask;
        }
        #endregion

        #region Serialiser

        #endregion
    }
    
    //We split this out so it can be serialised and extended
    [DataContract]
    public class GMClipMask_Mask : GMGroupTrack
    {
        //Constructors
        #region Constructors
        public GMClipMask_Mask()
        {
        }
        #endregion
    }

    /// <summary>
    /// Identical to GMClipMask_Mask apart from its type; the runtime type is what separates the
    /// subject group.
    /// </summary>
    [DataContract]
    public class GMClipMask_Subject : GMGroupTrack
    {
        //Constructors
        #region Constructors
        public GMClipMask_Subject()
        {
        }
        #endregion
    }
}

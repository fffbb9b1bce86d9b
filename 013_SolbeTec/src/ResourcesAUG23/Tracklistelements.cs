/*
 * Declares the component and group track types and the clipping-mask set built on them.
 * GMClipMaskTrack is a component track, while GMClipMask_Mask and GMClipMask_Subject are group
 * tracks. Each clip-mask class only tags itself in its constructor by setting builtinName, which
 * goes through SetValueAndThrowChange.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using ProjectTool;
using GMSCLibrary23;

namespace SolbeTec.ResourcesAUG23
{
  /// <inheritdoc/>
  [DataContract]
  public class GMClipMaskTrack : GMComponentTrack
  {
    /// <inheritdoc/>
    public GMClipMaskTrack()
    {
      builtinName = eBuiltinTrack.ClippingMask;
    }
  }

  /// <inheritdoc/>
  [DataContract]
  public class GMClipMask_Mask : GMGroupTrack
  {
    /// <inheritdoc/>
    public GMClipMask_Mask()
    {
      builtinName = eBuiltinTrack.Mask;
    }
  }

  /// <inheritdoc/>
  [DataContract]
  public class GMClipMask_Subject : GMGroupTrack
  {
    /// <inheritdoc/>
    public GMClipMask_Subject()
    {
      builtinName = eBuiltinTrack.Subject;
    }
  }


  /// <inheritdoc/>
  [DataContract]
  public class GMComponentTrack : GMBaseTrack
  {
    /// <inheritdoc/>
    public GMComponentTrack() : base() { }
  }

  /// <inheritdoc/>
  [DataContract]
  public class GMGroupTrack : GMComponentTrack
  {
    /// <inheritdoc/>
    public GMGroupTrack()
      : base() {}
  }
}

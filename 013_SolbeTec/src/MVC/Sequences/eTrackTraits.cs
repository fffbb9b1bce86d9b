/*
 * Bit flags for track traits; None is 0 and the only trait so far is bit 0.
 */
using System;

namespace SolbeTec.MVC.Sequences
{
    [Flags]
    public enum eTrackTraits
    {
        None = 0,
        ChildrenShouldIgnoreOrigin = 1 << 0
    }
}

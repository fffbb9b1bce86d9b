using System;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Glyph option bit flags: Default is 0 and each other member is its own bit, from 1 to 16.
    /// </summary>
    [Flags]
    public enum eGlyphOperations
    {
        Default = 0,
        DisableHinting = 1,
        DisableAutoHinting = 2,
        PreferAutoHinting = 4,
        Warping = 8,
        NoScale = 16
    }
}

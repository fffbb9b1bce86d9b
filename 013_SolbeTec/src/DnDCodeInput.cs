using System;

namespace SolbeTec.DnD.Arguments
{
    /// <summary>The code input of a visual action's argument: ProxyType is the gadget type the code editor provides for it.</summary>
    public static class DnDCodeInput
    {
        public static Type ProxyType { get; set; }
    }
}

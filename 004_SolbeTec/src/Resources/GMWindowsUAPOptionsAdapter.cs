/*
 * Marked deprecated, this adapter only passes its resource to the base constructor.
 */
using SolbeTec.Inspector;

namespace SolbeTec.Resources;

[DeprecatedOption]
public class GMWindowsUAPOptionsAdapter : GMOptionsAdapter
{
    public GMWindowsUAPOptionsAdapter( ResourceBase _res )
        : base( _res )
    {
    }
}

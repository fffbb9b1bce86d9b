// Stands in for the GUI toolkit's line drawing styles (SolbeTec.Core.Utils): the cap and join kinds the
// shape code (046) turns SVG stroke attributes into.
namespace SolbeTec.Core.Utils
{
    public enum eLineCapStyle
    {
        BUTT,
        SQUARE,
        ROUND,
    }

    public enum eLineJoinStyle
    {
        MITER,
        BEVEL,
        ROUND,
    }
}

/*
 * Declares two callback signatures, each handing its subscriber one new value.
 */
namespace BrivaVel.Utility
{
    public delegate void ColourChanged(SolbeTec.Core.Utils.Colour _newColour);
    public delegate void HSVChanged(HSV _newHSV);
}

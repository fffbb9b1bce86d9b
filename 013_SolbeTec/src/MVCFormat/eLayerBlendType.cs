/*
 * Layer blend modes Normal, Add, Subtract and Multiply, valued 0 to 3.
 */
namespace SolbeTec.MVCFormat
{
    public enum eLayerBlendType
    {
        Normal,
        Add,
        Subtract,
        Multiply
    }
}

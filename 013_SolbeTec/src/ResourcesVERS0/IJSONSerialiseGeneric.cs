/*
 * Serialisable type that also names its element type as a string.
 */
namespace SolbeTec.Resources
{
    public interface IJSONSerialiseGeneric : IJSONSerialise
    {
        string elementType { get; }
    }
}

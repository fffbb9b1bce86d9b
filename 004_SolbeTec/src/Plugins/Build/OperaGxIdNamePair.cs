/*
 * An immutable id and name pair with value-based equality.
 */
namespace SolbeTec.Plugins.Build
{
    public record OperaGxIdNamePair( string id, string name );    
}

namespace SolbeTec.Resources
{
    /// <summary>
    /// String round-trip contract: serialise, deserialise or populate from text, upgrade, and
    /// verify.
    /// </summary>
    public interface ISerialise
    {
        string Serialise();
        object Deserialise(string _object);
        bool Populate(string _object);
        string Upgrade(string _object);
        bool Verify(string _object);
    }
}

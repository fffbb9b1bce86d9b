namespace SolbeTec.Inspector
{
    /// <summary>
    /// Represents the logic to accept input for the current object on the channel.
    /// </summary>
    public delegate bool InspectableInputAcceptor(object _value);
}

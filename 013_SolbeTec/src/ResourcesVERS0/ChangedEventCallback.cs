namespace SolbeTec.Resources
{
    /// <summary>
    /// Used for notification of a change.
    /// </summary>
    public delegate void ChangedEventCallback(object _sender, string _property);
}

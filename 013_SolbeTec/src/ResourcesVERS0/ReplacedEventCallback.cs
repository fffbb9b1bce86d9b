namespace SolbeTec.Resources
{
    /// <summary>
    /// Denotes a view callback informing them that another model has replaced their own in the IDManager.
    /// </summary>
    public delegate void ReplacedEventCallback (object _sender, object _replacement);
}

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Callback with no arguments, raised for modifier events.
    /// </summary>
    public delegate void ModifierCallback();
}

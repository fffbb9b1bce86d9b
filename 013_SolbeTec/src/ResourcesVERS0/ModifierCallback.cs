namespace SolbeTec.Resources
{
    /// <summary>
    /// Parameterless callback type that returns nothing, named for modifier notifications.
    /// </summary>
    public delegate void ModifierCallback();
}

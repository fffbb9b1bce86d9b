namespace SolbeTec.Resources
{
    /// <summary>
    /// Serialisable modifier with localised name, description and icon, a vectorised flag, and deep
    /// cloning.
    /// </summary>
    public interface IModifier : IJSONSerialise
    {
        string LocalisedName { get; }
        string LocalisedDescription { get; }
        string Icon { get; }
        bool Vectorized { get; }

        IModifier DeepClone();
    }
}

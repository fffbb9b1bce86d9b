namespace SolbeTec.Core.Utils.Preferences
{
    /// <summary>Where a preference is kept: with the user's settings everywhere, on this machine, or locally only.</summary>
    public enum ePrefZone
    {
        GLOBAL,
        Machine,
        Local,
    }
}

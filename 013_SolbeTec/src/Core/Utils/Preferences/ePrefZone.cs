namespace SolbeTec.Core.Utils.Preferences
{
	/// <summary>Where a preference applies (the one preferences file keeps every zone).</summary>
	public enum ePrefZone
	{
		Machine,
	}
}

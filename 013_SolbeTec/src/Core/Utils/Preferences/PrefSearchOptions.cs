using System;

namespace SolbeTec.Core.Utils.Preferences
{
	/// <summary>How PreferencesManager.Find matches keys: by a pattern (regular expression) unless exactly.</summary>
	[Flags]
	public enum PrefSearchOptions
	{
		None = 0,
		SearchExactMatch = 1,
	}
}

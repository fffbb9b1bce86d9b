namespace SolbeTec.Core.Utils.Preferences
{
	/// <summary>One preference the IDE knows: its key and the description the settings pages show it by.</summary>
	public class Preference
	{
		public string name { get; }
		public Prefs Attributes { get; set; }

		public Preference(string _name)
		{
			name = _name;
		}
	}
}

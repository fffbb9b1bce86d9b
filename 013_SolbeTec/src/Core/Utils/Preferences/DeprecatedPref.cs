namespace SolbeTec.Core.Utils.Preferences
{
	// This class can be used in conjunction with a normal Pref. However, the utility of it is to allow
	//  instantiation in a pref list without having to edit the code in the parent object.
	public class DeprecatedPref : Prefs
	{
		/// <summary>
		/// Same as the base pref but always flagged Deprecated.
		/// </summary>
		public DeprecatedPref(string _name, string _description, string _localised, ePrefType _gadget_type, params object[] _parameters) :
			base(_name, _description, _localised, _gadget_type, _parameters)
		{
			Deprecated = true;
		}
	}

	// This is the same as using a normal pref with Hidden = true but without any
	//  external building blocks.
	public class HiddenPref : Prefs
	{
		/// <summary>
		/// Same as the base pref but always flagged Hidden.
		/// </summary>
		public HiddenPref(string _name, string _description, string _localised, ePrefType _gadget_type) :
			base(_name, _description, _localised, _gadget_type)
		{
			Hidden = true;
		}
	}
}

using System;

namespace SolbeTec.Core.Utils.Preferences
{
	/// <summary>
	/// Describes one preference (its key, sort place, caption, localisation key, gadget kind and the
	/// gadget's extra parameters) on the option members that the settings pages show.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public class Prefs : Attribute
	{
		public string Name { get; }
		public long SortIndex { get; } = int.MaxValue;
		public string Description { get; }
		public string Localised { get; }
		public ePrefType GadgetType { get; }
		public object[] Parameters { get; }
		public bool Deprecated { get; set; }
		public bool Hidden { get; set; }
		/// <summary>The settings page category the preference is shown under.</summary>
		public string Category { get; }
		/// <summary>The feature flag without which the preference is not shown.</summary>
		public string FeatureFlag { get; set; }

		public Prefs(string _name, string _description, string _localised, ePrefType _gadget_type, params object[] _parameters)
		{
			Name = _name;
			Description = _description;
			Localised = _localised;
			GadgetType = _gadget_type;
			Parameters = _parameters ?? Array.Empty<object>();
		}

		public Prefs(string _name, int sort_index, string _description, string _localised, ePrefType _gadget_type, params object[] options)
			: this(_name, _description, _localised, _gadget_type, options)
		{
			SortIndex = sort_index;
		}

		/// <summary>The same description, on a settings page of the category (e.g. "intellisense").</summary>
		public Prefs(string _name, string _description, string _localised, string _category, ePrefType _gadget_type, params object[] options)
			: this(_name, _description, _localised, _gadget_type, options)
		{
			Category = _category;
		}

		public Prefs(string _name, int sort_index, string _description, string _localised, string _category, ePrefType _gadget_type, params object[] options)
			: this(_name, _description, _localised, _category, _gadget_type, options)
		{
			SortIndex = sort_index;
		}

		/// <summary>The same description where the sort place is given as location codes.</summary>
		public Prefs(string _name, long theLocationCodes, string theComplexTitle = "", string theTitle = "", ePrefType thePrefsType = ePrefType.text_string, params object[] options)
			: this(_name, theComplexTitle, theTitle, thePrefsType, options)
		{
			SortIndex = theLocationCodes;
		}
	}
}

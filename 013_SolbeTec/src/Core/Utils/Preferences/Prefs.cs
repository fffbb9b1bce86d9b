using System;
using System.Reflection;

namespace SolbeTec.Core.Utils.Preferences
{
	/// <summary>
	/// Describes one preference (its key, sort place, caption, localisation key, gadget kind and the
	/// gadget's extra parameters) on the option members that the settings pages show.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public class Prefs : Attribute
	{
		/// <summary>The whole key, e.g. "machine.Platform Settings.Linux.steamrt_sdk_dir".</summary>
		public string full_name { get; set; }
		/// <summary>The key's last part ("steamrt_sdk_dir").</summary>
		public string name => full_name?.Substring(full_name.LastIndexOf('.') + 1);
		public long SortIndex { get; } = int.MaxValue;
		public string description { get; set; }
		public string localised_description { get; set; }
		public ePrefType GadgetType { get; set; }
		public object[] parameters { get; set; }
		/// <summary>How many parts a version field has.</summary>
		public int ChoiceCount { get; set; }
		public bool Deprecated { get; set; }
		public bool Hidden { get; set; }
		/// <summary>Whether the settings page shows the preference as usable (null: always).</summary>
		public bool? Visibile { get; set; }
		public string[] SearchTerms { get; set; }
		/// <summary>The group of the settings page the preference is shown in.</summary>
		public string DisplayGroup { get; set; }
		/// <summary>The layout the settings page shows the preference with (instead of its kind's own).</summary>
		public string LayoutName { get; set; }
		/// <summary>The settings page category the preference is shown under.</summary>
		public string Category { get; }
		/// <summary>The feature flag without which the preference is not shown.</summary>
		public string FeatureFlag { get; set; }
		/// <summary>The feature (on a platform) without which the preference is left out (null: none).</summary>
		public ExclusionInfo Exclusion { get; set; }

		/// <summary>The member the preference was read from (set by whoever lists the preferences).</summary>
		public Type ReturnType { get; set; }
		public MethodInfo GetMethod { get; set; }
		public MethodInfo SetMethod { get; set; }

		/// <summary>Whether other preferences group under this one's key (set by whoever lists the preferences).</summary>
		public bool hasChild { get; set; }
		/// <summary>Where the settings page puts the preference among the others (its sort place).</summary>
		public int weighting => (int)Math.Clamp(SortIndex, int.MinValue, int.MaxValue);
		/// <summary>How the value is kept (a password's encryption).</summary>
		public SolbeTec.Core.Utils.eEncryptionApproach Encryption { get; set; }

		public Prefs()
			: this(null, null)
		{
		}

		public Prefs(string _name)
			: this(_name, null)
		{
		}

		public Prefs(string _name, string _description, string _localised = null, ePrefType _gadget_type = ePrefType.boolean, params object[] _parameters)
		{
			full_name = _name;
			description = _description;
			localised_description = _localised;
			// A kind's RestartRequired flag marks a change that takes effect on the next start; the gadget is the kind's.
			GadgetType = _gadget_type & ~ePrefType.RestartRequired;
			parameters = _parameters ?? Array.Empty<object>();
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
		public Prefs(string _name, long theLocationCodes, string theComplexTitle = "", string theTitle = "", ePrefType thePrefsType = ePrefType.boolean, params object[] options)
			: this(_name, theComplexTitle, theTitle, thePrefsType, options)
		{
			SortIndex = theLocationCodes;
		}
	}
}

/*
 * Supplies Go To search results for individual game-options preferences and opens the options
 * editor on the one the user picks. OnNewSearch initialises the gadget pool on first use and
 * resets the per-search gadget counter. FindResults walks each licensed options resource, caches
 * its accessible preferences, localised names and enum terms, and yields scored DriverResult
 * items. GetSearchResultGadget builds or reuses a row gadget for each result in turn, and
 * UserSelectedResult records the preference as recently used and opens the editor. Cached names
 * are cleared when the language changes, and Dispose removes that handler and destroys pooled
 * gadgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using Preferences = SolbeTec.Core.Utils.Preferences;


namespace SolbeTec.GoTo.Drivers
{
    class GoToGameOptionsDriver : IGoToDriver, IDisposable
    {
        /// <summary>
        /// Maps a preference's name to when the user last opened it. Only UserSelectedResult writes
        /// it, and FindResults reads it so recent entries can still show for empty or short
        /// queries.
        /// </summary>
        private readonly IDictionary<string, DateTime> m_recentlyUsedLookup = new Dictionary<string, DateTime>(16);
        /// <summary>
        /// Holds, per options resource, the preferences the current user can access. It is filled
        /// on the first search that meets the resource and reused on later searches.
        /// </summary>
        private IDictionary<ResourceBase, IList<Preferences.Preference>> m_preferences = new Dictionary<ResourceBase, IList<Preferences.Preference>>(8);
        /// <summary>
        /// Holds, per options resource, localised preference names parallel to the filtered list in
        /// m_preferences. Entries stay null until first needed and are reset to null on a language
        /// change.
        /// </summary>
        private IDictionary<ResourceBase, string[]> m_prefnames = new Dictionary<ResourceBase, string[]>();
        /// <summary>
        /// Holds, per options resource, lowercase localised enum values keyed by preference index.
        /// They are used as extra search terms once the first full search has stored them.
        /// </summary>
        private IDictionary<ResourceBase, IDictionary<int, List<string>>> m_extraTerms = new Dictionary<ResourceBase, IDictionary<int, List<string>>>();

        public string DriverName { get; } = "GoTo_Driver_GameOptions";
        public string DriverDescription { get; } = "GoTo_Driver_GameOptionsDesc";

        private IDictionary<string, string> m_formattedOptionsName;
        private IList<DriverGadget> m_gadgetPool;
        /// <summary>
        /// Counts the gadgets handed out in the current search; it is also the pool index of the
        /// next gadget to reuse.
        /// </summary>
        private int m_createdGadgets;

        private bool m_initialised;
        /// <summary>
        /// Set once a FindResults enumeration has run to its end. From then on, enum terms are read
        /// from m_extraTerms instead of being rebuilt.
        /// </summary>
        private bool m_bCached;

        /// <summary>
        /// Runs once, from the first OnNewSearch. It subscribes OnLanguageUpdated so cached names
        /// are cleared whenever the language changes.
        /// </summary>
        void Initialise()
        {
            m_initialised = true;
            m_gadgetPool = new List<DriverGadget>(64);

            Language.OnLanguageUpdated.DoEveryTime(OnLanguageUpdated);
        }

        public void OnNewSearch()
        {
            if (!m_initialised)
                Initialise();

            // Restarting the counter lets GetSearchResultGadget reuse pooled gadgets from index 0
            // for this search's results.
            m_createdGadgets = 0;
            m_formattedOptionsName = new Dictionary<string, string>(8);
        }

        private class DriverResult : GoToResult
        {
            public DriverSearchResult FuzzyResult;

            public DriverResult(IGoToDriver _driver, DateTime _lastused, DriverSearchResult _fuzzyResult)
                : base(_driver, _lastused, _fuzzyResult.SimilarityScore, _fuzzyResult.Name, _fuzzyResult.Category)
            {
                FuzzyResult = _fuzzyResult;
            }
        }

        private static class SearchCriteria
        {
            private static readonly FuzzySearch.SearchSettings SearchSettings = new FuzzySearch.SearchSettings(doHighlighting: true, matchWords: false, wordMatchAfter: 0, matchIgnoreCase: true);

            /// <summary>
            /// Scores one label against the query. A null label, or an empty query on an item that
            /// is not recently used, returns null with _matches false. An empty query on a recently
            /// used item matches with score 0 and empty highlight arrays. Otherwise the label's
            /// score stands, and each extra term can raise it to half that term's score: label 10
            /// and extra 30 give max(15, 10) = 15.
            /// </summary>
            public static DriverSearchResult Matches(string _preference, List<string> _extras, string _query, bool _recentlyused, out bool _matches)
            {
                _matches = false;
                if (_preference == null)
                    return null;

                var result = new DriverSearchResult { Matches = new List<FuzzySearch.Match[]>(2) };

                if (string.IsNullOrWhiteSpace(_query))
                {
                    if (_recentlyused)
                    {
                        _matches = true;
                        // CreateSearchResult reads Matches[0], so an entry must exist even when
                        // there is nothing to highlight.
                        result.Matches.Add(new FuzzySearch.Match[0]);
                        result.Matches.Add(new FuzzySearch.Match[0]);
                        return result;
                    }

                    return null;
                }

                FuzzySearch.Match[] fuzzyMatches;
                // The label is lowercased to compare with the query, which FindResults lowercases
                // before calling.
                result.SimilarityScore = FuzzySearch.StringSimilarity(_preference.ToLower(), _query, SearchSettings, out fuzzyMatches);
                result.Matches.Add(fuzzyMatches);

                if (_extras != null)
                {
                    foreach (string kw in _extras)
                    {
                        // Highlight data from extra terms is not kept; only the term's score
                        // counts.
                        int sim = FuzzySearch.StringSimilarity(kw, _query, SearchSettings, out fuzzyMatches, true);

                        if (sim > 0)
                            result.SimilarityScore = Math.Max(sim * 0.5f, result.SimilarityScore);
                    }
                }

                // A result object is returned even without a match, so callers must check _matches
                // before using it.
                _matches = result.SimilarityScore > 0;
                return result;
            }
        }

        private class DriverSearchResult
        {
            public string Name => Preference;
            public string Preference;
            public string Namespace;
            public GMOptionsBase Options;
            public string LabelStyleName;
            public float SimilarityScore;
            public IList<FuzzySearch.Match[]> Matches;
            public string Category;
        }

        /// <summary>
        /// Runs lazily, so nothing happens until the caller iterates, and m_bCached is set only if
        /// iteration reaches the end. It yields nothing when the preference search is off, when the
        /// project is still loading, or when there is no query and nothing has been used recently.
        /// </summary>
        public IEnumerable<GoToResult> FindResults(string _query)
        {
            if (!GoToManager.Preferences.PrefSearchGameOptions)
                yield break;

            if (!IDE.IsProjectLoadingComplete)
                yield break;

            if (!string.IsNullOrWhiteSpace(_query))
            {
                // A short query still proceeds when recently used items exist, since those are
                // listed anyway. Items that are not recent are skipped later, inside the loop.
                if (_query.Length < GoToManager.MIN_QUERY_LENGTH && m_recentlyUsedLookup.Count == 0)
                    yield break;

                _query = _query.ToLower(); // must all be kept lower case for searching
            }
            else if (m_recentlyUsedLookup.Count == 0)
                yield break;

            List<GMOptionsBase> allOptions = ProjectManager.Current.adapter<GMProjectAdapter>().GetLicensedOptions();

            foreach (GMOptionsBase options in allOptions)
            {
                GMOptionsAdapter optAd = options.adapter<GMOptionsAdapter>();

                // Get preference list from this options
                IList<Preferences.Preference> prefs;
                // On the first visit to this resource, its preferences are filtered by user access
                // and the name array is sized to the filtered count, so indexes line up across all
                // three caches.
                if (!m_preferences.TryGetValue(options, out prefs))
                {
                    List<Preferences.Preference> optionsprefs = optAd.GetPreferenceList();
                    prefs = new List<Preferences.Preference>(optionsprefs.Count);

                    foreach (Preferences.Preference p in optionsprefs) // Only use preferences that are supported for the users career
                    {
                        if (!GoToManager.UserCanAccessPreference(p.Attributes))
                            continue;

                        prefs.Add(p);
                    }

                    m_preferences[options] = prefs;

                    m_prefnames[options] = new string[prefs.Count];
                    m_extraTerms[options] = new Dictionary<int, List<string>>();
                }

                if (prefs.Count == 0) // don't bother searching empty prefs now
                    continue;

                // Get Options Name for the label category
                string gameOptions = string.Format(Language.GetString("GoTo_Driver_GameOptionLabel"), Language.GetString(GetLocalisedNamespace(prefs[0].name)));

                string[] prefnames = m_prefnames[options];
                IDictionary<int, List<string>> extraTerms = m_extraTerms[options];

                // Index i is shared by prefs, prefnames and extraTerms, so it always refers to the
                // same filtered preference.
                for (int i = 0; i < prefs.Count; i++)
                {
                    Preferences.Preference pref = prefs[i];

                    // find preference name
                    if (prefnames[i] == null)
                        prefnames[i] = Language.GetString(prefs[i].Attributes.localised_description);
                    // Names are looked up once and cached; OnLanguageUpdated nulls them so they
                    // are fetched again in the new language.
                    string prefname = prefnames[i];

                    // extra search terms
                    List<string> extraSearch = null;

                    // Before the first completed search, enum values that have a localised string
                    // are localised, lowercased and stored by index. After that they are only read
                    // back, and a missing index leaves extraSearch null.
                    if (!m_bCached)
                    {
                        Preferences.Prefs atts = prefs[i].Attributes;
                        if (atts != null)
                        {
                            if (atts.GadgetType == Preferences.ePrefType.Enum && atts.parameters != null)
                            {
                                extraSearch = atts.parameters
                                    .Select(_prm => _prm as string)
                                    .Where(_str => _str != null && Language.HasString(_str))
                                    .Select(_str => Language.GetString(_str).ToLower())
                                    .ToList();

                                extraTerms[i] = extraSearch;
                            }
                            else if (atts.GadgetType == Preferences.ePrefType.Enum && atts.parameters != null)
                            {
                                IEnumerable<string> temp = atts.parameters
                                    .Select(_p => Language.GetString(_p.ToString()).ToLower());

                                extraTerms[i] = extraSearch = temp.ToList();
                            }
                        }
                    }
                    else
                        extraTerms.TryGetValue(i, out extraSearch);
                    
                    // there's a special case for other String pref where they have a default value we want to search by
                    if (pref.Attributes is { GadgetType: Preferences.ePrefType.text_filename or Preferences.ePrefType.text_string })
                    {
                        // Reads the current value through the preference's getter on the options
                        // adapter. Any exception leaves text null, so the preference is then
                        // searched without it.
                        string text = null;
                        try
                        {
                            text = pref.Attributes.GetMethod.Invoke(optAd, null)?.ToString();
                        }
                        catch (Exception) {}

                        if (!String.IsNullOrEmpty(text))
                        {
                            // A non-empty current value replaces any enum terms as the only extra
                            // term, lowercased to match the query.
                            extraSearch = new List<string>(1) { text.ToLower() };
                        }
                    }

                    // recently used - force to the top of the list and just show them
                    bool recentlyUsed = m_recentlyUsedLookup.TryGetValue(prefs[i].name, out var lastused);
                    string labelStyle;

                    // Recently used items pass their last-used time to the result. Other items
                    // need a query of at least MIN_QUERY_LENGTH and get DateTime.MinValue instead.
                    if (recentlyUsed)
                    {
                        labelStyle = RecentlyUsedLabelStyle;
                    }
                    else
                    {
                        if (_query.Length < GoToManager.MIN_QUERY_LENGTH)
                            continue;

                        labelStyle = NormalLabelStyle;
                        lastused = DateTime.MinValue;
                    }

                    bool didMatch;
                    DriverSearchResult specificResult = SearchCriteria.Matches(prefname, extraSearch, _query, recentlyUsed, out didMatch);

                    if (didMatch)
                    {
                        // Matches only sets scores and highlights, so the display fields are
                        // filled here. Namespace keeps the preference's name for opening the
                        // editor later.
                        specificResult.Options = options;
                        specificResult.Preference = prefname;
                        specificResult.Namespace = prefs[i].name;
                        specificResult.LabelStyleName = labelStyle;
                        specificResult.Category = gameOptions;

                        yield return new DriverResult(this, lastused, specificResult);
                    }

                    // Each localised search term is scored as a label of its own, so one
                    // preference can yield several results, each showing the term instead of the
                    // preference name.
                    string[] keywords = pref.Attributes?.SearchTerms;
                    if (keywords != null)
                    {
                        foreach (string SearchTerm in keywords)
                        {
                            string kw = Language.GetString(SearchTerm);
                            specificResult = SearchCriteria.Matches(kw, null, _query, recentlyUsed, out didMatch);
                            if (didMatch)
                            {
                                specificResult.Options = options;
                                specificResult.Preference = kw;
                                specificResult.Namespace = prefs[i].name;
                                specificResult.LabelStyleName = labelStyle;
                                specificResult.Category = gameOptions;

                                yield return new DriverResult(this, lastused, specificResult);
                            }
                        }
                    }
                }

                // Game_Options - Clear any 'caches'
                prefs = null;
            }

            // Reached only after a full enumeration; from then on, searches reuse the stored enum
            // terms.
            m_bCached = true;
        }

        /// <summary>
        /// Called once per displayed result, in order. It reuses the pooled gadget at the current
        /// count if there is one; otherwise CreateSearchResult makes a new gadget and pools it.
        /// </summary>
        public GUIBase GetSearchResultGadget(GoToResult _result)
        {
            DriverGadget reuseItem = null;
            if (m_gadgetPool.Count > m_createdGadgets)
                reuseItem = m_gadgetPool[m_createdGadgets];

            m_createdGadgets++;
            return CreateSearchResult((DriverResult)_result, reuseItem);
        }

        public void UserSelectedResult(GoToResult _searchResult)
        {
            DriverResult driverResult = (DriverResult)_searchResult;

            // Namespace holds the preference's name; it keys the recently-used map and tells the
            // editor which preference to open.
            if (driverResult.FuzzyResult.Namespace != null)
            {
                m_recentlyUsedLookup[driverResult.FuzzyResult.Namespace] = DateTime.Now;
                Plugins.Command.execute("open_options_editor", new List<ResourceBase> { driverResult.FuzzyResult.Options }, null, null, driverResult.FuzzyResult.Namespace);
            }
            else
                Log.WriteLine(eLog.Error, "Go To search result failed to open preferences, preference is null");
        }

        /// <summary>
        /// Builds a row from the layout when no pooled gadget is given, returning null if the
        /// layout or its first gadget is not a GUIBase. The category text is rebuilt from the
        /// namespace. With styling on, the caption is highlighted from Matches[0], which comes from
        /// whichever label was scored, either the preference name or a search term.
        /// </summary>
        private GUIBase CreateSearchResult(DriverResult _result, DriverGadget _reusedItem)
        {
            if (_reusedItem == null)
            {
                IList<IGadget> gadgets = LayoutManager.CreateLayout("GoTo_GameOption_Driver");

                if (gadgets == null)
                {
                    NorraVio.MissingLayout("GoTo_GameOption_Driver", "CreateSearchResult");
                    return null;
                }

                GUIBase cell = gadgets[0] as GUIBase;
                if (cell == null)
                {
                    NorraVio.MissingLayout("GoTo_GameOption_Driver", "CreateSearchResult");
                    return null;
                }

                _reusedItem = new DriverGadget(cell);
                // New gadgets join the pool so later searches can reuse them.
                m_gadgetPool.Add(_reusedItem);
            }

            if (_reusedItem.Label == null)
            {
                NorraVio.MissingLayout("GoTo_GameOption_Driver", "CreateSearchResult");
                return null;
            }

            string name = Language.GetString(GetLocalisedNamespace(_result.FuzzyResult.Namespace));
            string gameOptions = string.Format(Language.GetString("GoTo_Driver_GameOptionLabel"), name);

            var fuzzy = _result.FuzzyResult;

            if (GoToManager.Preferences.EnableStyling)
            {
                _reusedItem.Label.StyleName = fuzzy.LabelStyleName;
                _reusedItem.Label.Caption = FuzzySearch.HighlightSearchResult(fuzzy.Preference, _reusedItem.Label.ContentColour, GoToManager.HighlightStyle.ContentColour, fuzzy.Matches[0]);
                _reusedItem.OptionsLabel.Caption = gameOptions;
            }
            else
            {
                _reusedItem.Label.StyleName = NormalLabelStyle;
                _reusedItem.Label.Caption = fuzzy.Preference;
                _reusedItem.OptionsLabel.Caption = gameOptions;
            }

            // Kept for NameTooltip, which shows it only when the caption is ellipsed.
            _reusedItem.m_nameTooltip = fuzzy.Preference;

            // The tag links the GUI gadget back to its wrapper.
            _reusedItem.Gadget.Tag = _reusedItem;
            return _reusedItem.Gadget;
        }

        const string NormalLabelStyle = "label_item_normal";
        const string RecentlyUsedLabelStyle = "label_item_recently_used";

        /// <summary>
        /// Wraps one result row and holds its "caption" and "type" labels, found by name in the
        /// layout.
        /// </summary>
        class DriverGadget : IDriverGadget
        {
            public readonly GUIBase Gadget;
            public readonly Label Label;
            public readonly Label OptionsLabel;
            
            public DriverGadget(GUIBase _gadget)
            {
                Gadget = _gadget;
                Label = _gadget.FindGadget<Label>("caption");
                OptionsLabel = _gadget.FindGadget<Label>("type");
            }

            public GUIBase CategoryCell => OptionsLabel.parent;
            public GUIBase NameCell => Label.parent;
            
            internal string m_categoryTooltip;
            public string CategoryTooltip => m_categoryTooltip; 
            
            internal string m_nameTooltip;
            public string NameTooltip => Label.IsEllipsed ? m_nameTooltip : null;
        }

        /// <summary>
        /// Clears every cached name array so the next search reloads names in the current language.
        /// The arrays keep their length, so indexes stay valid.
        /// </summary>
        void OnLanguageUpdated()
        {
            if (m_preferences != null)
            {
                foreach (var prefNames in m_prefnames)
                {
                    Array.Clear(prefNames.Value, 0, prefNames.Value.Length);
                }
            }
        }

        /// <summary>
        /// Takes the second dot-separated part of a preference name, so the name needs at least one
        /// dot. For example, "x.Main Options.y" gives "Main Options", which is remapped to "Main".
        /// Callers pass the result to Language.GetString.
        /// </summary>
        static string GetLocalisedNamespace(string _namespace)
        {
            string _namespaceShort = _namespace.Split('.')[1];
            
            //Remap "Main Options"
            if (_namespaceShort == "Main Options")
                return "Main";
            
            return _namespaceShort;
        }

        /// <summary>
        /// Follows the standard dispose pattern; the finalizer path releases nothing, because only
        /// managed gadgets and the event subscription are held.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GoToGameOptionsDriver() => Dispose(false);

        private bool m_disposed;
        private void Dispose(bool _managed)
        {
            // Makes a second Dispose call do nothing.
            if (m_disposed) return;
            m_disposed = true;

            if (_managed)
            {
                // A null pool means Initialise never ran, so there is no language subscription to
                // remove.
                if (m_gadgetPool != null)
                {
                    Language.OnLanguageUpdated.Remove(OnLanguageUpdated);

                    foreach (DriverGadget gadget in m_gadgetPool)
                        gadget.Gadget.Destroy();

                    m_gadgetPool = null;
                }
            }
        }
    }
}

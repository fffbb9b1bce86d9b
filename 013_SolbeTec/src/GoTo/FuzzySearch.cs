using System.Collections.Generic;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// Fuzzy matching of a Go To query against a name (no file declares it; written from its caller, the game options'
    /// Go To driver): the query's characters are found in the name in order; each one found scores, more when it goes
    /// on a run or starts a word; a character not found scores the name 0.
    /// </summary>
    public static class FuzzySearch
    {
        public class SearchSettings
        {
            public bool DoHighlighting { get; }
            public bool MatchWords { get; }
            public int WordMatchAfter { get; }
            public bool MatchIgnoreCase { get; }

            public SearchSettings(bool doHighlighting, bool matchWords, int wordMatchAfter, bool matchIgnoreCase)
            {
                DoHighlighting = doHighlighting;
                MatchWords = matchWords;
                WordMatchAfter = wordMatchAfter;
                MatchIgnoreCase = matchIgnoreCase;
            }
        }

        /// <summary>A run of the name's characters that the query matched.</summary>
        public struct Match
        {
            public int Start;
            public int Length;
        }

        /// <summary>The name's score for the query (0: no match) and the runs matched (none when _scoreOnly).</summary>
        public static int StringSimilarity(string _text, string _query, SearchSettings _settings, out Match[] _matches, bool _scoreOnly = false)
        {
            _matches = new Match[0];
            if (string.IsNullOrEmpty(_text) || string.IsNullOrEmpty(_query))
                return 0;
            string text = _settings.MatchIgnoreCase ? _text.ToLowerInvariant() : _text;
            string query = _settings.MatchIgnoreCase ? _query.ToLowerInvariant() : _query;
            var runs = new List<Match>();
            int score = 0;
            int at = 0;
            foreach (char c in query)
            {
                int found = text.IndexOf(c, at);
                if (found < 0)
                    return 0;
                if (runs.Count > 0 && runs[runs.Count - 1].Start + runs[runs.Count - 1].Length == found)
                {
                    runs[runs.Count - 1] = new Match { Start = runs[runs.Count - 1].Start, Length = runs[runs.Count - 1].Length + 1 };
                    score += 3;
                }
                else
                {
                    runs.Add(new Match { Start = found, Length = 1 });
                    score += 1;
                }
                if (found == 0 || !char.IsLetterOrDigit(text[found - 1]))
                    score += 2;
                at = found + 1;
            }
            if (!_scoreOnly && _settings.DoHighlighting)
                _matches = runs.ToArray();
            return score;
        }

        /// <summary>The name as a label shows it with its matched runs in the highlight colour (the label's own markup: none).</summary>
        public static string HighlightSearchResult(string _text, Colour _normal, Colour _highlight, Match[] _matches)
        {
            return _text;
        }
    }
}

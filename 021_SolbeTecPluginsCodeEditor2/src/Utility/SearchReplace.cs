using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SolbeTec.Core.Utils;
using SolbeTec.GMLParserLibrary;
using SolbeTec.Plugins;
using SolbeTec.Resources;

namespace SolbeTec.Utils
{
    /// <summary>
    /// What a search-and-replace driver does for the documents open in an editor (the code editor sets Driver):
    /// gives their text, searches (and replaces in) their buffers, cancels their selection.
    /// </summary>
    public interface ISearchReplaceDriver
    {
        string GetDocumentLines(SearchReplace.Result result);
        void SearchBuffer(SearchReplace.Result fileResult, SearchReplace.SearchParams p, SearchReplace.SearchResultHit onHit);
        void CancelSelection(SearchReplace.Result result);
    }

    /// <summary>
    /// Search and replace over the open project's code: the scripts, object events, shaders, timeline moments,
    /// room and instance creation code and notes of the categories asked for. A document open in the editor is
    /// searched in its buffer (through Driver), any other in its file; a replace writes the file, or edits the
    /// buffer and saves it. The history of searched and replacing strings is kept for the dialogs.
    /// </summary>
    public static class SearchReplace
    {
        [Flags]
        public enum Category
        {
            CATEGORY_NONE = 0,
            CATEGORY_SCRIPTS = 1 << 0,
            CATEGORY_OBJECTS = 1 << 1,
            CATEGORY_SHADERS = 1 << 2,
            CATEGORY_TIMELINES = 1 << 3,
            CATEGORY_ROOMS = 1 << 4,
            CATEGORY_NOTES = 1 << 5,
            CATEGORY_SEQUENCES = 1 << 6,
        }

        public enum eSearchState
        {
            IDLE,
            SEARCHING,
        }

        public enum ResultType
        {
            UNKNOWN,
            SCRIPT,
            OBJECT,
            INSTANCE,
            ROOM,
            TIMELINE,
            SHADER,
            NOTE,
            SEQUENCE,
            SCRIPTERROR,
            OBJECTERROR,
            INSTANCEERROR,
            ROOMERROR,
            TIMELINEERROR,
            VERTEXERROR,
            FRAGMENTERROR,
            EXTENSIONEERROR,
            // The error list's (028) spellings of the kinds above.
            Instance = INSTANCE,
            Object = OBJECT,
        }

        /// <summary>A place in a resource's code: a hit, an error's location, or (for a search) the file searched.</summary>
        public class Result
        {
            public ResultType type;
            public ResourceBase resource;
            public ResourceBase subresource;
            public string name;
            /// <summary>The code file (or, for errors, the script name).</summary>
            public string script;
            public int lineNum;
            public int charNum;
            public string matched;
            /// <summary>The line around a hit; for the file searched, its whole text.</summary>
            public string context;
            public bool isBuffer;
            public bool isDnd;
            public string DnDHash;
            public int DnDArgIndex;
            public object DocView;
            /// <summary>An error's message arguments, the visual-code node's name it is in, the room instance variable it names (028).</summary>
            public string[] args;
            public string DnDName;
            public string ObjectVariableName;
            /// <summary>A sequence error's place: the moment's keyframe and the event's index (028).</summary>
            public float m_seqMomentKeyframe;
            public int m_seqEventId;

            public Result Copy() => (Result)MemberwiseClone();

            public override string ToString() => $"{script}({lineNum + 1},{charNum + 1}): {context}";
        }

        /// <summary>A replacement of a result by another (to is null where the result was replaced away).</summary>
        public class Replace
        {
            public Result from;
            public Result to;
        }

        /// <summary>A match in a text: its line and column (from 0), the text matched and its line.</summary>
        public class Occurrence
        {
            public int lineNum;
            public int charNum;
            public string matched;
            public string context;
            public string DndHash;
        }

        public class SearchParams
        {
            public string SearchString { get; }
            public bool CaseSensitive { get; }
            public bool WholeWord { get; }
            public bool IgnoreComments { get; }
            /// <summary>Null for a search; the text to put in place of each match for a replace.</summary>
            public string ReplaceString { get; }

            public SearchParams(string _search, bool _caseSensitive, bool _wholeWord, bool _ignoreComments, string _replace = null)
            {
                SearchString = _search ?? string.Empty;
                CaseSensitive = _caseSensitive;
                WholeWord = _wholeWord;
                IgnoreComments = _ignoreComments;
                ReplaceString = _replace;
            }
        }

        public delegate void SearchResultHit(List<Result> _results);

        /// <summary>Raised when a history changes: the replace history (true) or the search history (false).</summary>
        public delegate void SearchHistoryUpdated(bool _replaceHistory);

        public delegate void SearchStateChanged(eSearchState _state);

        private const int HistorySize = 20;
        private static readonly List<string> ms_searchHistory = new();
        private static readonly List<string> ms_replaceHistory = new();
        private static bool ms_stop;

        public static ISearchReplaceDriver Driver { get; set; }

        /// <summary>The files a replace changed (cleared when a search starts).</summary>
        public static List<string> m_modifiedFiles = new();

        /// <summary>The result the search window highlights in its editor.</summary>
        public static Result m_highlightedResult;

        public static eSearchState SearchState { get; private set; } = eSearchState.IDLE;

        public static WeakEvent<SearchHistoryUpdated> OnSearchHistoryUpdated { get; } = new();
        public static WeakEvent<SearchStateChanged> OnSearchStateChanged { get; } = new();

        /// <summary>True when no search runs and a project is open.</summary>
        public static bool Ready() => SearchState == eSearchState.IDLE && ProjectInfo.Current != null;

        public static List<string> GetSearchHistoryItems() => ms_searchHistory.ToList();

        public static List<string> GetReplaceHistoryItems() => ms_replaceHistory.ToList();

        public static void AddSearchHistoryItem(string _item) => AddHistoryItem(ms_searchHistory, _item, false);

        public static void AddReplaceHistoryItem(string _item) => AddHistoryItem(ms_replaceHistory, _item, true);

        private static void AddHistoryItem(List<string> _history, string _item, bool _replaceHistory)
        {
            if (string.IsNullOrEmpty(_item))
                return;
            // Newest first, each string once.
            _history.Remove(_item);
            _history.Insert(0, _item);
            if (_history.Count > HistorySize)
                _history.RemoveRange(HistorySize, _history.Count - HistorySize);
            OnSearchHistoryUpdated.Throw(_replaceHistory);
        }

        public static void StopSearch() => ms_stop = true;

        public static void ClearSearchHighlight()
        {
            if (m_highlightedResult != null)
                Driver?.CancelSelection(m_highlightedResult);
            m_highlightedResult = null;
        }

        public static void Search(Category _categories, SearchParams _params, SearchResultHit _onHit, Action<List<string>> _onComplete)
        {
            Run(_categories, _params, _onHit, _onComplete);
        }

        /// <summary>Replaces every match of the search string by the replace string in the categories' code.</summary>
        public static void ReplaceAll(Category _categories, SearchParams _params, SearchResultHit _onHit, Action<List<string>> _onComplete)
        {
            Run(_categories, new SearchParams(_params.SearchString, _params.CaseSensitive, _params.WholeWord, _params.IgnoreComments, _params.ReplaceString ?? string.Empty), _onHit, _onComplete);
        }

        private static void Run(Category _categories, SearchParams _params, SearchResultHit _onHit, Action<List<string>> _onComplete)
        {
            m_modifiedFiles = new List<string>();
            ms_stop = false;
            SetState(eSearchState.SEARCHING);
            try
            {
                if (!string.IsNullOrEmpty(_params.SearchString))
                {
                    foreach (var file in FilesToSearch(_categories))
                    {
                        if (ms_stop)
                            break;
                        SearchFile(file, _params, _onHit);
                    }
                }
            }
            finally
            {
                SetState(eSearchState.IDLE);
            }
            _onComplete?.Invoke(m_modifiedFiles);
        }

        private static void SetState(eSearchState _state)
        {
            SearchState = _state;
            OnSearchStateChanged.Throw(_state);
        }

        /// <summary>One result per code file of the categories, in the project's order.</summary>
        private static IEnumerable<Result> FilesToSearch(Category _categories)
        {
            var project = ProjectInfo.Current;
            if (project == null)
                yield break;

            var kinds = new List<(Category category, Type type, ResultType resultType)>
            {
                (Category.CATEGORY_SCRIPTS, typeof(GMScript), ResultType.SCRIPT),
                (Category.CATEGORY_OBJECTS, typeof(GMObject), ResultType.OBJECT),
                (Category.CATEGORY_SHADERS, typeof(GMShader), ResultType.SHADER),
                (Category.CATEGORY_TIMELINES, typeof(GMTimeline), ResultType.TIMELINE),
                (Category.CATEGORY_ROOMS, typeof(GMRoom), ResultType.ROOM),
                (Category.CATEGORY_NOTES, typeof(GMNotes), ResultType.NOTE),
                (Category.CATEGORY_SEQUENCES, typeof(GMSequence), ResultType.SEQUENCE),
            };

            foreach (var (category, type, resultType) in kinds)
            {
                if ((_categories & category) == 0)
                    continue;
                foreach (var resource in project.GetResourcesByType(type).OrderBy(r => r.name, StringComparer.OrdinalIgnoreCase))
                {
                    if (resource is not IProvideText text)
                        continue;
                    foreach (var link in text.DocumentLinks ?? Array.Empty<DocumentLink>())
                    {
                        if (link?.Path == null || link.IsDocumentVisualized)
                            continue;
                        yield return new Result
                        {
                            type = resultType,
                            resource = resource,
                            subresource = link.Resource == resource ? null : link.Resource,
                            name = link.Name == null ? resource.name : $"{resource.name}: {Language.GetString(link.Name, link.NameArguments)}",
                            script = FullPath(link.Path),
                        };
                    }
                }
            }
        }

        private static string FullPath(string _path)
        {
            var path = MacroExpansion.Expand(_path);
            if (!Path.IsPathRooted(path) && ProjectInfo.Current?.pathToResourceFolder is string folder)
                path = Path.Combine(folder, path);
            return path;
        }

        private static void SearchFile(Result _file, SearchParams _params, SearchResultHit _onHit)
        {
            var buffer = Driver?.GetDocumentLines(_file);
            if (buffer != null)
            {
                _file.isBuffer = true;
                _file.context = buffer;
                Driver.SearchBuffer(_file, _params, _onHit);
                return;
            }

            if (!File.Exists(_file.script))
                return;
            var text = File.ReadAllText(_file.script);
            _file.context = text;

            var comments = _params.IgnoreComments ? GetComments(_file.script, text) : null;
            var hits = FindOccurrences(text, _params.SearchString, _params.CaseSensitive, _params.WholeWord, _params.IgnoreComments)
                .Where(h => comments == null || !IsComment(_params.SearchString, comments, h, text, _params.CaseSensitive))
                .ToList();
            if (hits.Count == 0)
                return;

            var results = new List<Result>();
            var lines = SplitLines(text);
            foreach (var group in hits.GroupBy(h => h.lineNum))
            {
                int shift = 0;
                foreach (var hit in group.OrderBy(h => h.charNum))
                {
                    var result = _file.Copy();
                    result.lineNum = hit.lineNum;
                    result.charNum = hit.charNum + shift;
                    if (_params.ReplaceString != null)
                    {
                        var line = lines[hit.lineNum];
                        lines[hit.lineNum] = line.Substring(0, result.charNum) + _params.ReplaceString + line.Substring(result.charNum + hit.matched.Length);
                        shift += _params.ReplaceString.Length - hit.matched.Length;
                        result.matched = _params.ReplaceString;
                        result.context = GetSensibleContext(lines[hit.lineNum], ref result.charNum, _params.ReplaceString.Length);
                    }
                    else
                    {
                        result.matched = hit.matched;
                        result.context = GetSensibleContext(hit.context, ref result.charNum, hit.matched.Length);
                    }
                    results.Add(result);
                }
            }

            if (_params.ReplaceString != null)
            {
                File.WriteAllText(_file.script, string.Join("\n", lines));
                m_modifiedFiles.Add(_file.script);
            }
            _onHit?.Invoke(results);
        }

        private static List<string> SplitLines(string _text) => _text.Replace("\r\n", "\n").Split('\n').ToList();

        /// <summary>The regular expression that finds the text literally (as a whole word when asked).</summary>
        public static string GetRegexPattern(string _search, bool _wholeWord)
        {
            var pattern = Regex.Escape(_search ?? string.Empty);
            return _wholeWord ? $@"(?<![\w]){pattern}(?![\w])" : pattern;
        }

        /// <summary>Every match of the search string in the text, line by line (lines from 0, columns from 0).</summary>
        public static List<Occurrence> FindOccurrences(string _text, string _search, bool _caseSensitive, bool _wholeWord, bool _ignoreComments)
        {
            var found = new List<Occurrence>();
            if (string.IsNullOrEmpty(_text) || string.IsNullOrEmpty(_search))
                return found;

            var regex = new Regex(GetRegexPattern(_search, _wholeWord), _caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            var lines = SplitLines(_text);
            for (int i = 0; i < lines.Count; i++)
            {
                foreach (Match match in regex.Matches(lines[i]))
                    found.Add(new Occurrence { lineNum = i, charNum = match.Index, matched = match.Value, context = lines[i] });
            }
            return found;
        }

        /// <summary>The comments of a piece of GML (their character ranges in the text).</summary>
        public static List<GMLLexer.RangeInfo> GetComments(string _script, string _text)
        {
            var lexer = new GMLLexer(_text ?? string.Empty, new StringRef(_script ?? string.Empty), 1, 1, 0, false);
            while (lexer.yylex() != (int)GMLLexer.ELexTypes.tk_eof)
            {
            }
            return lexer.m_comments;
        }

        /// <summary>True when the hit lies inside one of the comments of the text.</summary>
        public static bool IsComment(string _search, List<GMLLexer.RangeInfo> _comments, Occurrence _hit, string _text, bool _caseSensitive)
        {
            var lines = SplitLines(_text ?? string.Empty);
            int index = 0;
            var newline = (_text ?? string.Empty).Contains("\r\n") ? 2 : 1;
            for (int i = 0; i < _hit.lineNum && i < lines.Count; i++)
                index += lines[i].Length + newline;
            index += _hit.charNum;
            return _comments.Any(c => index >= c.start_index && index < c.end_index);
        }

        /// <summary>
        /// The line trimmed for a result list: leading white space removed and long lines cut around the match;
        /// _charNum becomes the match's column in what is returned.
        /// </summary>
        public static string GetSensibleContext(string _line, ref int _charNum, int _length)
        {
            const int Around = 40;
            _line ??= string.Empty;
            int trimmed = _line.Length - _line.TrimStart().Length;
            if (trimmed > _charNum)
                trimmed = _charNum;
            var context = _line.Substring(trimmed).TrimEnd();
            _charNum -= trimmed;

            if (context.Length > 2 * Around + _length)
            {
                int start = Math.Max(0, _charNum - Around);
                int end = Math.Min(context.Length, _charNum + _length + Around);
                context = context.Substring(start, end - start);
                _charNum -= start;
            }
            return context;
        }

        /// <summary>Opens the result's code in the editor of its resource, at the result.</summary>
        public static void Open(Result _result)
        {
            if (_result?.resource == null)
                return;
            m_highlightedResult = _result;
            // The code editor opens the resource (an object with its events) and goes to the result in the
            // document of its sub-resource.
            if (_result.resource is IProvideText && Command.IsKnown("open_script_editor"))
                Command.execute("open_script_editor", new List<ResourceBase> { _result.resource }, _result);
        }
    }
}

namespace SolbeTec.GMLParserLibrary;

using System.Text.RegularExpressions;

/// <summary>
/// What a parse of a GML text found (no file declares it; written from its callers: GMLParser,
/// GMLDef and the 2.2 project conversion): the doc comment entries, the comments' ranges, the
/// errors, the names used (with where) and the old-style arguments the text reads.
/// </summary>
public class GMLInfo
{
    public List<GMLLexer.YYDocEntry> m_docEntries = new();
    public List<GMLLexer.RangeInfo> m_comments = new();
    public List<YYLexError> m_errors = new();
    /// <summary>Each name the text uses, with every place it stands.</summary>
    public Dictionary<string, List<YYLexPos>> m_references = new();
    /// <summary>The names among m_references that are macros.</summary>
    public HashSet<string> m_macroReferences = new();
    /// <summary>The syntax tree of the text (null when nothing was parsed).</summary>
    public YYGMLAstNode m_root;
    /// <summary>The highest N of argumentN / argument[N] the text reads (-1: none).</summary>
    public int m_maxArgument = -1;

    static readonly Regex ms_argumentN = new(@"^argument(\d+)$", RegexOptions.Compiled);

    public GMLInfo() { }

    public GMLInfo(GMLInfo _other)
    {
        m_docEntries = new(_other.m_docEntries);
        m_comments = new(_other.m_comments);
        m_errors = new(_other.m_errors);
        m_references = _other.m_references.ToDictionary(kv => kv.Key, kv => new List<YYLexPos>(kv.Value));
        m_macroReferences = new(_other.m_macroReferences);
        m_root = _other.m_root;
        m_maxArgument = _other.m_maxArgument;
    }

    public void AddReference(string _name, YYLexPos _pos, bool _isMacro)
    {
        if (!m_references.TryGetValue(_name, out var list))
            m_references[_name] = list = new List<YYLexPos>();
        list.Add(_pos);
        if (_isMacro)
            m_macroReferences.Add(_name);
        Match m = ms_argumentN.Match(_name);
        if (m.Success && int.TryParse(m.Groups[1].Value, out int n))
            NoteArgument(n);
    }

    public void NoteArgument(int _index)
    {
        m_maxArgument = Math.Max(m_maxArgument, _index);
    }

    /// <summary>How many arguments an old (pre-function) script takes: one past the highest argument it reads.</summary>
    public int GetOldNumArgumentsForScript()
    {
        return m_maxArgument + 1;
    }
}

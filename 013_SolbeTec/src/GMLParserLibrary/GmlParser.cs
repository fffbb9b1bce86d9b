/*
 * Turns GML source text into an AST and a GMLInfo summary, and holds the tree, position and error
 * types that the lexer and the AST creator share. GMLParser builds a GMLLexer over the text and
 * hands it to a GMLASTCreator. It runs either a full parse or a single expression, then merges the
 * creator's info with the lexer's record of expanded macros. The static Compatible1X flag is set
 * for the length of each parse and restored afterwards. YYGMLAstNode keeps its children as a
 * doubly linked sibling list with first and last pointers and a count, and its queries walk that
 * list recursively in pre-order.
 */
namespace SolbeTec.GMLParserLibrary;

using System.Text;

public class GMLMacro
{
	public YYGMLAstNode Macro { get; private set; }
	public YYGMLAstNode Current { get; set; }
	public GMLMacro(YYGMLAstNode _macro)
	{
		Macro = _macro;
	}
}

public class GMLParser
{
	/// <summary>
	/// Static, so every parser instance shares one value. Parse and ParseExpression save it,
	/// overwrite it with their argument, and put the saved value back when parsing ends.
	/// </summary>
	public static bool Compatible1X { get; private set; } = false;
	private IServicesToGMLASTCreator m_servicesToGMLASTCreator;
	private Action<Exception> m_exceptionLogger;
	public GMLParser(IServicesToGMLASTCreator servicesToGMLASTCreator, Action<Exception> exceptionLogger)
	{
		m_servicesToGMLASTCreator = servicesToGMLASTCreator;
		m_exceptionLogger = exceptionLogger;
	}
	/// <summary>
	/// Exceptions thrown by parseCode go to the exception logger, not to the caller, so a GMLInfo
	/// is still returned with whatever the creator gathered before the throw. Exceptions from
	/// building the lexer or the creator happen outside the try and do reach the caller.
	/// </summary>
	public GMLInfo Parse(string _pScript, StringRef _pFileName, string _pFuncName, bool _compatible1x = false, bool _isScript = false, bool _expandMacros = false)
	{
		bool old = Compatible1X;
		Compatible1X = _compatible1x;
		GMLLexer lexer = new(_pScript, _pFileName, 1, 1, 0, _expandMacros);
		GMLASTCreator creator = new(lexer, _pFuncName, _isScript, _expandMacros, m_servicesToGMLASTCreator);
		try
		{
			creator.parseCode();
		}
		catch (Exception ex)
		{
			m_exceptionLogger.Invoke(ex);
		}
		// This runs after the catch, so the caller's value comes back even when parseCode threw.
		Compatible1X = old;
		return GetInfo(lexer, creator);
	}
	public GMLInfo Parse(string _pScript, string _pFileName, string _pFuncName, bool _compatible1x = false, bool _isScript = false, bool _expandMacros = false)
	{
		return Parse(_pScript, new StringRef(_pFileName), _pFuncName, _compatible1x, _isScript, _expandMacros);
	}
	/// <summary>
	/// Parses with no file name, the function name "expr" and macro expansion off, and passes
	/// _statement through to the creator. Nothing here catches exceptions, so parse errors reach
	/// the caller.
	/// </summary>
	public GMLInfo ParseExpression(string _expression, bool _statement = false, bool _compatible1x = false)
	{
		bool old = Compatible1X;
		Compatible1X = _compatible1x;
		GMLLexer lexer = new(_expression, null, 1, 1, 0, false);
		GMLASTCreator creator = new(lexer, "expr", false, false, m_servicesToGMLASTCreator);
		creator.ParseExpression(_statement);
		Compatible1X = old;
		return GetInfo(lexer, creator);
	}

	/// <summary>
	/// Copies the creator's info into a new GMLInfo. It then records each key/value entry of the
	/// lexer's macrosExpanded as a reference, with the flag set to true; the Count check only skips
	/// the loop when nothing was expanded.
	/// </summary>
	private static GMLInfo GetInfo(GMLLexer _lexer, GMLASTCreator _ast)
	{
		GMLInfo info = new(_ast.m_info);
		if (_lexer.macrosExpanded.Count > 0)
		{
			foreach (var x in _lexer.macrosExpanded)
			{
				info.AddReference(x.Key, x.Value, true);
			}
		}
		return info;
	}
}

public class GMLRegion
{
	public YYGMLAstNode Start { get; private set; }

	public YYGMLAstNode End
	{
		get; set;
	}

	public string Description { get; private set; }
	public bool DontAdd { get; set; }

	public GMLRegion(YYGMLAstNode _start, string _description)
	{
		Start = _start;
		Description = _description;
	}
}

public class StringRef
{
	public string m_string;
	public string m_string2;
	public StringRef(string _string, string _string2 = null)
	{
		m_string = _string;
		m_string2 = _string2;
	}
}

public class YYGMLAstNode
{
	/// <summary>
	/// Every constructor overwrites this, so it holds the most recently built node from any parser.
	/// </summary>
	public static YYGMLAstNode ms_lastCreated;

	public int m_token;
	public string m_tokString;
	public YYLexPos m_pos;

	public YYGMLAstNode m_pParent;
	public YYGMLAstNode m_pNext;
	public YYGMLAstNode m_pPrev;

	public YYGMLAstNode m_pChild;
	public YYGMLAstNode m_pLastChild;

	public int m_numChildren;

	List<string> m_symbol_cache;

	/// <summary>
	/// Makes a '{' node whose m_pos keeps its default value.
	/// </summary>
	public YYGMLAstNode()
	{
		m_tokString = "{";
		m_token = '{';
		m_pNext = null;
		m_pPrev = null;
		m_pChild = null;
		m_pLastChild = null;
		m_numChildren = 0;
		ms_lastCreated = this;
	}

	public YYGMLAstNode(int _token, string _tokStr, YYLexPos _pos)
	{
		m_tokString = _tokStr;
		m_token = _token;
		m_pNext = null;
		m_pPrev = null;
		m_pChild = null;
		m_pLastChild = null;
		m_pos = new YYLexPos(_pos);
		m_numChildren = 0;
		ms_lastCreated = this;
	}

	/// <summary>
	/// Reads the lexer's current token text, code and position, so call it while the lexer is still
	/// on that token.
	/// </summary>
	public YYGMLAstNode(GMLLexer _lex)
	{
		m_tokString = _lex.m_pTokenString;
		m_token = _lex.m_tk;
		m_pNext = null;
		m_pPrev = null;
		m_pChild = null;
		m_pLastChild = null;
		m_pos = new YYLexPos(_lex.m_posToken);
		m_numChildren = 0;
		ms_lastCreated = this;
	}

	/// <summary>
	/// Appends at the tail in constant time through m_pLastChild, and ignores null. Example: adding
	/// A then B gives m_pChild=A, m_pLastChild=B, A.m_pNext=B, B.m_pPrev=A and m_numChildren=2.
	/// </summary>
	public void AddChild(YYGMLAstNode _pNode)
	{
		if (_pNode != null)
		{
			if (m_pLastChild != null)
			{
				_pNode.m_pPrev = m_pLastChild;
				m_pLastChild.m_pNext = _pNode;
			}
			m_pLastChild = _pNode;
			_pNode.m_pNext = null;
			_pNode.m_pParent = this;

			if (m_pChild == null)
			{
				m_pChild = _pNode;
			}
			m_numChildren++;
		}
	}

	/// <summary>
	/// Relinks the neighbours around _pNode, moves m_pChild or m_pLastChild when the node sat at an
	/// end, and decrements the count. _pNode must already be a child of this node.
	/// </summary>
	void RemoveChild(YYGMLAstNode _pNode)
	{
		if (_pNode != null)
		{
			if (_pNode.m_pNext != null)
				_pNode.m_pNext.m_pPrev = _pNode.m_pPrev;
			else
				m_pLastChild = _pNode.m_pPrev;
			if (_pNode.m_pPrev != null)
				_pNode.m_pPrev.m_pNext = _pNode.m_pNext;
			else
				m_pChild = _pNode.m_pNext;

			_pNode.m_pParent = null;
			m_numChildren--;
		}
	}

	/// <summary>
	/// Pre-order: the callback sees a node before its children, and sees the children in sibling
	/// order.
	/// </summary>
	public void Visit(Action<YYGMLAstNode> _visit)
	{
		_visit(this);
		for (YYGMLAstNode pNode = this.m_pChild; pNode != null; pNode = pNode.m_pNext)
			pNode.Visit(_visit);
	}

	/// <summary>
	/// Checks the child list for a cycle and for a count mismatch. The pointer named slow moves two
	/// links per step and fast moves one, so in a looped list the two pointers meet and the loop
	/// ends. Example: three properly linked children end with count 3 and no meeting, so the result
	/// is true only if m_numChildren is 3.
	/// </summary>
	bool VerifyIntegrity()
	{
		bool good = true;
		int count = 0;
		YYGMLAstNode slow = this.m_pChild;
		YYGMLAstNode fast = this.m_pChild;
		while (fast != null)
		{
			count++;
			fast = fast.m_pNext;
			if (slow != null)
				slow = slow.m_pNext;
			if (slow != null)
				slow = slow.m_pNext;
			if (fast != null && fast == slow)
			{
				good = false;
				break;
			}
		}
		good = good && (count == this.m_numChildren);
		return good;
	}

	/// <summary>
	/// Starts from this token's own span, from m_pos.m_index to that index plus the text length,
	/// then widens it by each child's full range. For a string token the end also grows by 2 plus
	/// its newline count. Example: "ab\ncd" at index 10 has length 5 and one newline, so the end is
	/// 10+5+2+1=18.
	/// </summary>
	public GMLLexer.RangeInfo GetRangeIncChildren()
	{
		GMLLexer.RangeInfo result = new();
		result.start = new YYLexPos(this.m_pos);
		result.start_index = this.m_pos.m_index;
		result.end = new YYLexPos(this.m_pos);
		result.end.m_index += this.m_tokString.Length;
		if (this.m_token == (int)GMLLexer.ELexTypes.tk_string)
		{
			int num_newlines = this.m_tokString.Count(f => f == '\n');
			result.end.m_index += 2 + num_newlines;
		}
		result.end_index = result.end.m_index;

		for (YYGMLAstNode child = this.m_pChild; child != null; child = child.m_pNext)
		{
			GMLLexer.RangeInfo childRange = child.GetRangeIncChildren();
			if (childRange.start_index < result.start_index)
			{
				result.start_index = childRange.start_index;
				result.start = childRange.start;
			}
			if (childRange.end_index > result.end_index)
			{
				result.end_index = childRange.end_index;
				result.end = childRange.end;
			}
		}
		return result;
	}
	/// <summary>
	/// Uses the same starting span, but the loop covers this node and each later sibling (never the
	/// earlier ones), each measured together with its children.
	/// </summary>
	public GMLLexer.RangeInfo GetRangeIncSiblings()
	{
		GMLLexer.RangeInfo result = new();
		result.start = new YYLexPos(this.m_pos);
		result.start_index = this.m_pos.m_index;
		result.end = new YYLexPos(this.m_pos);
		result.end.m_index += this.m_tokString.Length;
		if (this.m_token == (int)GMLLexer.ELexTypes.tk_string)
		{
			int num_newlines = this.m_tokString.Count(f => f == '\n');
			result.end.m_index += 2 + num_newlines;
		}
		result.end_index = result.end.m_index;

		for (YYGMLAstNode child = this; child != null; child = child.m_pNext)
		{
			GMLLexer.RangeInfo childRange = child.GetRangeIncChildren();
			if (childRange.start_index < result.start_index)
			{
				result.start_index = childRange.start_index;
				result.start = childRange.start;
			}
			if (childRange.end_index > result.end_index)
			{
				result.end_index = childRange.end_index;
				result.end = childRange.end;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns this node when _index falls inside its token text, where the end is excluded.
	/// Otherwise it returns the first hit from a depth-first search of the children in sibling
	/// order. Example: "foo" at index 10 matches 10, 11 and 12, but not 13.
	/// </summary>
	public YYGMLAstNode FindNode(int _index)
	{
		YYGMLAstNode result = ((this.m_tokString != null)
								&& (_index >= this.m_pos.m_index)
								&& (_index < (this.m_pos.m_index + this.m_tokString.Length))) ? this : null;
		if (result == null)
		{
			// The loop body is empty. The update clause stores the child's result and then
			// advances, and the condition stops at the first non-null result.
			for (YYGMLAstNode child = this.m_pChild; result == null && child != null; result = child.FindNode(_index), child = child.m_pNext)
			{
			}
		}
		return result;
	}

	/// <summary>
	/// Renders nested brackets and indents each level with one more _prefix. Example: a '+' node
	/// with id children a and b gives [ +="+", then a newline and an indented [ id="a" ], the same
	/// for b, then a newline and ] at depth 0. m_numChildren decides whether to close with a
	/// newline or a space.
	/// </summary>
	public string toString(int _depth = 0, string _prefix = "  ")
	{
		StringBuilder res = new();
		for (int tabs = 0; tabs < _depth; ++tabs)
		{
			res.Append(_prefix);
		}
		res.Append("[ ");

		string name = getTokenString(this.m_token);
		res.Append(name);
		res.Append("=\"");
		res.Append(this.m_tokString);
		res.Append("\"");

		for (YYGMLAstNode child = this.m_pChild; child != null; child = child.m_pNext)
		{
			res.Append(", \n");

			string childString = child.toString(_depth + 1, _prefix);
			res.Append(childString);
		}
		if (this.m_numChildren > 0)
		{
			res.Append("\n");
			for (int tabs = 0; tabs < _depth; ++tabs)
			{
				res.Append(_prefix);
			}
		}
		else
		{
			res.Append(" ");
		}
		res.Append("]");
		return res.ToString();
	}

	/// <summary>
	/// Some display names differ from the enum member: tk_exit prints "return", tk_enumdecl prints
	/// "function" and tk_name prints "id". Any other code above 255 prints as its decimal number,
	/// and other codes up to 255 print as that single character.
	/// </summary>
	public static string getTokenString(int _token)
	{
		string name;
		switch (_token)
		{
			case (int)GMLLexer.ELexTypes.tk_eof: name = ("eof"); break;
			case (int)GMLLexer.ELexTypes.tk_equal: name = ("equal"); break;
			case (int)GMLLexer.ELexTypes.tk_nequal: name = ("nequal"); break;
			case (int)GMLLexer.ELexTypes.tk_lequal: name = ("lequal"); break;
			case (int)GMLLexer.ELexTypes.tk_gequal: name = ("gequal"); break;
			case (int)GMLLexer.ELexTypes.tk_lshift: name = ("lshift"); break;
			case (int)GMLLexer.ELexTypes.tk_rshift: name = ("rshift"); break;
			case (int)GMLLexer.ELexTypes.tk_plusplus: name = ("plusplus"); break;
			case (int)GMLLexer.ELexTypes.tk_minusminus: name = ("minusminus"); break;
			case (int)GMLLexer.ELexTypes.tk_andand: name = ("andand"); break;
			case (int)GMLLexer.ELexTypes.tk_oror: name = ("oror"); break;
			case (int)GMLLexer.ELexTypes.tk_int: name = ("int"); break;
			case (int)GMLLexer.ELexTypes.tk_plusequal: name = ("plusequal"); break;
			case (int)GMLLexer.ELexTypes.tk_minusequal: name = ("minusequal"); break;
			case (int)GMLLexer.ELexTypes.tk_multequal: name = ("asteriskequal"); break;
			case (int)GMLLexer.ELexTypes.tk_divequal: name = ("slashequal"); break;
			case (int)GMLLexer.ELexTypes.tk_modequal: name = ("percentequal"); break;
			case (int)GMLLexer.ELexTypes.tk_lshiftequal: name = ("lshiftequal"); break;
			case (int)GMLLexer.ELexTypes.tk_rshiftequal: name = ("rshiftequal"); break;
			case (int)GMLLexer.ELexTypes.tk_andequal: name = ("andequal"); break;
			case (int)GMLLexer.ELexTypes.tk_orequal: name = ("orequal"); break;
			case (int)GMLLexer.ELexTypes.tk_xorequal: name = ("xorequal"); break;
			case (int)GMLLexer.ELexTypes.tk_name: name = ("id"); break;
			case (int)GMLLexer.ELexTypes.tk_string: name = ("str"); break;
			case (int)GMLLexer.ELexTypes.tk_real: name = ("float"); break;
			case (int)GMLLexer.ELexTypes.tk_nullcoalescing: name = "??"; break;
			case (int)GMLLexer.ELexTypes.tk_nullcoalescingequal: name = "??="; break;
			case (int)GMLLexer.ELexTypes.tk_hash_macro: name = ("#macro"); break;
			case (int)GMLLexer.ELexTypes.tk_hash_line: name = ("#line"); break;
			case (int)GMLLexer.ELexTypes.tk_hash_region: name = ("#region"); break;
			case (int)GMLLexer.ELexTypes.tk_hash_endregion: name = ("#endregion"); break;
			case (int)GMLLexer.ELexTypes.tk_repeat: name = ("repeat"); break;
			case (int)GMLLexer.ELexTypes.tk_if: name = ("if"); break;
			case (int)GMLLexer.ELexTypes.tk_else: name = ("else"); break;
			case (int)GMLLexer.ELexTypes.tk_do: name = ("do"); break;
			case (int)GMLLexer.ELexTypes.tk_until: name = ("until"); break;
			case (int)GMLLexer.ELexTypes.tk_while: name = ("while"); break;
			case (int)GMLLexer.ELexTypes.tk_for: name = ("for"); break;
			case (int)GMLLexer.ELexTypes.tk_break: name = ("break"); break;
			case (int)GMLLexer.ELexTypes.tk_continue: name = ("continue"); break;
			case (int)GMLLexer.ELexTypes.tk_exit: name = ("return"); break;
			case (int)GMLLexer.ELexTypes.tk_var: name = ("var"); break;
			case (int)GMLLexer.ELexTypes.tk_with: name = ("with"); break;
			case (int)GMLLexer.ELexTypes.tk_switch: name = ("switch"); break;
			case (int)GMLLexer.ELexTypes.tk_case: name = ("case"); break;
			case (int)GMLLexer.ELexTypes.tk_default: name = ("default"); break;
			case (int)GMLLexer.ELexTypes.tk_enumdecl: name = ("function"); break;
			case (int)GMLLexer.ELexTypes.tk_try: name = ("try"); break;
			case (int)GMLLexer.ELexTypes.tk_catch: name = ("catch"); break;
			case (int)GMLLexer.ELexTypes.tk_finally: name = ("finally"); break;
			case (int)GMLLexer.ELexTypes.tk_throw: name = ("throw"); break;
			case (int)GMLLexer.ELexTypes.tk_static: name = ("static"); break;
			case (int)GMLLexer.ELexTypes.tk_new: name = ("new"); break;
			case (int)GMLLexer.ELexTypes.tk_begin: name = ("begin"); break;
			case (int)GMLLexer.ELexTypes.tk_end: name = ("end"); break;
			case (int)GMLLexer.ELexTypes.tk_delete: name = ("delete"); break;
			default:
				StringBuilder effective = new();
				if (_token > 255)
				{
					effective.AppendFormat("{0}", _token);
				}
				else
				{
					effective.Append(Convert.ToChar(_token));
				}
				name = effective.ToString();
				break;
		}
		return name;
	}

	/// <summary>
	/// Collects the distinct tk_name strings of the subtree in first-seen pre-order, and caches the
	/// list on this node and on each descendant it visits. Later edits to the subtree don't show
	/// up, and callers receive the cached list itself.
	/// </summary>
	public List<string> GetSymbolList()
	{
		if (m_symbol_cache != null)
			return m_symbol_cache;
		m_symbol_cache = new();
		if (this.m_token == (int)GMLLexer.ELexTypes.tk_name)
		{
			m_symbol_cache.Add(m_tokString);
		}
		for (YYGMLAstNode child = this.m_pChild; child != null; child = child.m_pNext)
		{
			m_symbol_cache.AddRange(child.GetSymbolList());
		}
		m_symbol_cache = m_symbol_cache.Distinct().ToList();
		return m_symbol_cache;
	}

	/// <summary>
	/// Pre-order collection of the nodes whose token equals tokenType, rebuilt on every call.
	/// </summary>
	public List<YYGMLAstNode> GetNodeList(GMLLexer.ELexTypes tokenType)
	{
		List<YYGMLAstNode> result = new();
		if (this.m_token == (int)tokenType)
		{
			result.Add(this);
		}
		for (YYGMLAstNode child = this.m_pChild; child != null; child = child.m_pNext)
		{
			result.AddRange(child.GetNodeList(tokenType));
		}
		return result.Distinct().ToList();
	}
}

/// <summary>
/// When a doc-entry list is given, DnDHash and DnDName take the Value of the first DnDHash entry
/// and the first DnDAction entry; without a list they stay empty strings.
/// </summary>
public class YYLexError : SystemException
{
	public readonly string mType = null;
	public readonly YYLexPos mPos;
	public readonly string mMessage = null;
	public readonly string[] mArgs = null;

	public readonly string DnDHash = string.Empty;
	public readonly string DnDName = string.Empty;

	readonly IList<GMLLexer.YYDocEntry> m_dndAction = null;
	public readonly bool mRegionError;

	public YYLexError(string type, YYLexPos pos, string message, string[] args, IList<GMLLexer.YYDocEntry> _dndAction = null, bool _bRegionError = false)
	{
		this.mType = type;
		this.mPos = new YYLexPos(pos);
		this.mMessage = message;
		this.mArgs = args;
		this.m_dndAction = _dndAction;
		this.mRegionError = _bRegionError;
		if (m_dndAction != null)
		{
			this.DnDHash = m_dndAction.FirstOrDefault(_yy => _yy.Type == GMLLexer.EDocTypes.DnDHash).Value;
			this.DnDName = m_dndAction.FirstOrDefault(_yy => _yy.Type == GMLLexer.EDocTypes.DnDAction).Value;
		}
	}
}

/// <summary>
/// m_pName and m_pName2 read through the StringRef and give an empty string when it or its field is
/// null. The copy constructor keeps the same StringRef.
/// </summary>
public struct YYLexPos
{
	public string m_pData;
	StringRef m_pNameRef;
	public string m_pName => m_pNameRef?.m_string ?? string.Empty;
	public string m_pName2 => m_pNameRef?.m_string2 ?? string.Empty;
	public int m_line;
	public int m_column;
	public int m_index;
	public bool m_lone;

	public YYLexPos(string _pData, StringRef _pNameRef, int _line, int _column, int _index)
	{
		this.m_pData = _pData;
		this.m_pNameRef = _pNameRef;
		this.m_line = _line;
		this.m_column = _column;
		this.m_index = _index;
		this.m_lone = false;
	}

	public YYLexPos(YYLexPos _other)
	{
		this.m_pData = _other.m_pData;
		this.m_pNameRef = _other.m_pNameRef;
		this.m_line = _other.m_line;
		this.m_column = _other.m_column;
		this.m_index = _other.m_index;
		this.m_lone = _other.m_lone;

	}
}

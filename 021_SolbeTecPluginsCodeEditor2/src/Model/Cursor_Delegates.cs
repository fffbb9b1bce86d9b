/*
 * Callback signatures for cursor moves on a TextEditorPanel and for per-line text edits that
 * return an int.
 */
using SolbeTec.Plugins.CodeEditor2.GUI;


namespace SolbeTec.Plugins.CodeEditor2.Model;

public delegate void CursorMovedCallback(TextEditorPanel _doc, CursorMovedArgs _args);

internal delegate int LineEditOperation(int _line, int _column, string _text, bool _bMultiEdit);

/*
 * Declares delegate shapes for adding one syntax error with location, message, format arguments
 * and DnD values, clearing one file's errors, or clearing all.
 */
using CorePlugins.Attributes;
using System.Collections.Concurrent;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI;

namespace SolbeTec.Plugins.ErrorParsing
{
    public delegate void AddSyntaxError (string _filename, string _resname, int _line, int _column, string _message, string[] _args, string _dndHash, string _dndNode);
    public delegate void ClearSyntaxError (string _file);
    public delegate void ClearAllSyntaxErrors ();
}

using System;
using System.Collections.Generic;
using System.Text;
using SolbeTec.GMLParserLibrary;
using SolbeTec.TextEditor;

namespace SolbeTec.GMX
{
    public partial class GMXFile
    {
        /// <summary>
        /// Rewrites older (1.x) GML for the current language (called by the GMX resources and
        /// AddCompatibilityScripts). Older strings have no
        /// escape sequences, may be single-quoted and may run over lines; each becomes a
        /// double-quoted string with its backslashes, quotes and line breaks escaped. The edits go
        /// through a ScriptFileRewriter, so every other character stays where its offset map puts
        /// it. Every name the code uses is recorded in References (name to where it was used), which
        /// decides the compatibility scripts added after the import. _isExpression parses the text
        /// as one expression (a macro's value); with _logErrors the parse errors go to the
        /// conversion log.
        /// </summary>
        internal static string GML1XReparse(string _code, string _name, bool _isExpression, bool _logErrors)
        {
            if (string.IsNullOrEmpty(_code))
                return _code ?? string.Empty;

            var rewriter = new ScriptFileRewriter(_code);
            var lexer = new GMLLexer(_code, new StringRef(_name), 1, 1, 0, false, true);
            while (lexer.yylex() != (int)GMLLexer.ELexTypes.tk_eof)
            {
                int start = lexer.m_posToken.m_index;
                int length = lexer.m_pos.m_index - start;
                if (lexer.m_tk == (int)GMLLexer.ELexTypes.tk_string)
                {
                    string converted = "\"" + EscapeString(lexer.m_pTokenString) + "\"";
                    if (converted != _code.Substring(start, length) && rewriter.IsReplaceable(start, length))
                        rewriter.Replace(start, length, converted);
                }
                else if (lexer.m_tk == (int)GMLLexer.ELexTypes.tk_name && References != null && !References.ContainsKey(lexer.m_pTokenString))
                {
                    References[lexer.m_pTokenString] = _name;
                }
            }

            if (_logErrors && ConversionLog != null)
            {
                GMLParser parser = GMLParserFactory.New();
                GMLInfo info = _isExpression ? parser.ParseExpression(_code, false, true) : parser.Parse(_code, _name, _name, true);
                foreach (YYLexError error in info.m_errors)
                    WriteConversionLog("{0}({1}): {2}", _name, error.mPos.m_line, error.mMessage);
            }
            return rewriter.ToString();
        }

        static string EscapeString(string _text)
        {
            var sb = new StringBuilder(_text.Length);
            foreach (char c in _text)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}

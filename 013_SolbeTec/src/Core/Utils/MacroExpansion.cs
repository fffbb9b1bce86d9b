using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using SolbeTec.FileAPI;

namespace SolbeTec.Core.Utils
{
	/// <summary>
	/// Expands ${name}, ${%ENV%} and ${fn(args)} macros, with a shared static instance used through
	/// Expand.
	/// </summary>
	public class MacroExpansion
	{
		// Properties
		//
		public bool IgnoreUnrecognisedMacros { get; set; }

		//
		public MacroExpansion()
		{
			Lookups = new Dictionary<string, string>();
			// The stored regexes are never used by the expansion, which relies on MELex instead.
			rexMacro = new Regex("\\$\\{\\%?[A-Za-z0-9_]+\\%?\\}");
			rexFuncMacro = new Regex("\\$\\{(.*)\\}", RegexOptions.RightToLeft);
			rexFuncMatch = new Regex("([a-zA-Z_]+)\\((.*)\\)$", RegexOptions.Singleline);
			rexFuncArgMatch = new Regex("(?:[^,()]+((?:\\((?>[^()]+|\\((?<open>)|\\)(?<-open>))*\\)))*)+");
			IgnoreUnrecognisedMacros = false;
		}
		//
		public void @add(string _macro, string _def)
		{
			// Null or empty names are ignored, and a repeated name replaces the earlier
			// definition.
			if (!string.IsNullOrEmpty(_macro))
			{
				Lookups[_macro] = _def;
			}
		}
		//
		public void @remove(string _macro)
		{
			if (_macro != null)
			{
				Lookups.Remove(_macro);
			}
		}
		//
		public bool isdefined(string _macro)
		{
			return Lookups.ContainsKey(_macro);
		}
		//
		public string expand(string _text, bool _keepCustomMacros = false)
		{
			if (string.IsNullOrEmpty(_text))
			{
				return _text;
			}
			string source = _text;
			string result = source;
			if (_text.Contains("${"))
			{
				// We can fail to converge when trying to decode something linked to O/S TMPDIR.
				// Each pass we shrink the amount of ${} expressions in order to avoid this problem
				StringBuilder stringBuilder = new StringBuilder();
				// Repeats until no "${" remains or a pass changes nothing, so definitions that
				// refer to other macros resolve and self-references still stop.
				do
				{
					MELex mella = new MELex(result);
					source = result;
					stringBuilder.Clear();
					while (true)
					{
						string text = mella.getNextToken();
						if (text == "${")
						{
							this.extractMacro(mella, stringBuilder, text, _keepCustomMacros);
						}
						else
						{
							if (text == "\0")
							{
								break;
							}
							stringBuilder.Append(text);
						}
					}
					result = stringBuilder.ToString();
				}
				while (result.Contains("${") && result != source);
			}
			return result;
		}
		//
		bool CheckContains(string _source, string _check)
		{
			bool result = false;
			// With a comma-separated source and a non-comma needle, only a whole element matches,
			// e.g. ("a,bc","b") is false.
			if (_check != ","
				&& _source.Contains(","))
			{
				string[] _checks = _source.Split(',');
				for (int i = _checks.Length - 1; !result && i >= 0; --i)
				{
					result = (_checks[i] == _check);
				}
			}
			else
			{
				result = _source.Contains(_check);
			}
			return result;
		}
		//
		private void extractMacro(MELex me, StringBuilder sbMacro, string token, bool _keepCustomLookups)
		{
			bool insideExpansion = me.InsideExpansion;
			// Quoted strings are lexed as single tokens only while inside a macro; the previous
			// flag is restored before returning.
			me.InsideExpansion = true;
			token = me.getNextToken();
			bool isEnv = token == "%";
			if (isEnv)
			{
				token = me.getNextToken();
			}
			string lparen = me.getNextToken();
			if (isEnv)
			{
				if (lparen != "%")
				{
					sbMacro.Append("Error :: environment reference not closed correctly");
				}
				else
				{
					// A missing environment variable is replaced by an error text rather than
					// throwing.
					string localValue = Environment.GetEnvironmentVariable(token);
					if (localValue == null)
					{
						localValue = string.Format("Error :: Unable to find environment variable {0}", token);
					}
					sbMacro.Append(localValue);
					me.getNextTokenNoWS();
				}
			}
			else if (lparen == "}")
			{
				string tokenValue;
				if (_keepCustomLookups)
				{
					tokenValue = "${" + token + "}";
				}
				else if (!Lookups.TryGetValue(token, out tokenValue))
				{
					// Unknown names either stay as ${name} or collapse to the bare name, depending
					// on IgnoreUnrecognisedMacros.
					if (IgnoreUnrecognisedMacros)
						tokenValue = "${" + token + "}";
					else
						tokenValue = token;
				}
				sbMacro.Append(tokenValue);
			}
			else if (lparen == "(")
			{
				// function
				string fn = token;
				var args = new List<string>();
				var keepMacrosInArg = true;
				string t = me.getNextTokenNoWS();
				do
				{
					// An argument runs over every token up to the next comma or closing parenthesis.
					string next = t;
					if (t != ")" && t != "\0" && t != ",")
					{
						next = me.getNextToken();
						while (next != "," && next != ")" && next != "\0")
						{
							t += next;
							next = me.getNextToken();
						}
					}
					t = t.Trim();
					if (t != ")" && t != "")
					{
						if (t.StartsWith("\"") && t.EndsWith("\""))
						{
							t = t.Substring(1, t.Length - 2);
						}
						// Custom macros are kept only in the first argument when requested; later
						// arguments are always fully expanded.
						t = expand(t, _keepCustomLookups && !keepMacrosInArg);
						args.Add(t);
						keepMacrosInArg = false;
					}
					t = next;
					if (t == ",")
					{
						// Whitespace after a comma is kept here and removed by the Trim at the top
						// of the loop.
						t = me.getNextToken();
					}
				} while (t != "\0" && t != ")");

				// if we want to allow comma, add a new special token to use, but otherwsie use comma to split args.

				string funcResult = string.Empty;
				switch (fn)
				{
					case "ifeq":
						if (args.Count >= 3 && args[0] == args[1])
						{
							funcResult = args[2];
						}
						else if (args.Count == 4 && args[0] != args[1])
						{
							funcResult = args[3];
						}
						break;
					case "ifstartswith":
						if (args.Count >= 3 && args[0].StartsWith(args[1]))
						{
							funcResult = args[2];
						}
						else if (args.Count == 4 && !args[0].StartsWith(args[1]))
						{
							funcResult = args[3];
						}
						break;
					case "ifcontains":
						if (args.Count >= 3 && CheckContains(args[0], args[1]))
						{
							funcResult = args[2];
						}
						else if (args.Count == 4 && !CheckContains(args[0], args[1]))
						{
							funcResult = args[3];
						}
						break;
					case "switch":
						int targetIndex;
						// A non-numeric index parses as 0, selecting the first case, e.g.
						// switch(x,a,b) gives "a".
						Int32.TryParse(args[0], out targetIndex);
						if (targetIndex + 1 < args.Count)
						{
							funcResult = args[targetIndex + 1];
						}
						else
						{
							funcResult = String.Format("switch index '{0}' exceeded argument count '{1}'", targetIndex, args.Count);
						}
						break;
				}
				sbMacro.Append(funcResult);
				t = me.getNextTokenNoWS();
				if (t != "}")
				{
					// Errors are written into the output text rather than thrown.
					sbMacro.AppendFormat("expected '}}' but got '{0}'", t);
				}
			}
			else
			{
				// not sure what to do here, we've hit $ or ${ followed by something else...
				// we don't want to just strip off the ${, but we also don't have an actual token to use.
				// so we just reconstruct it here, this could potential break one of the debugger servers that
				// needs the directory paths to match exactly.
				StringBuilder brokenExpression = new StringBuilder();

				brokenExpression.Append("${");
				brokenExpression.Append(token);
				brokenExpression.Append(lparen);

				// An unrecognised form is copied back token by token up to the closing brace,
				// expanding any nested macros.
				do
				{
					token = me.getNextToken();
					if (token == "\0")
					{
						break;
					}
					if (token == "${")
					{
						this.extractMacro(me, brokenExpression, token, _keepCustomLookups);
					}
					else
					{
						brokenExpression.Append(token);
					}
				} while (token != "}");

				// trying to preserve whatever string results from expanding the macro
				sbMacro.Append(brokenExpression.ToString());
			}
			me.InsideExpansion = insideExpansion;
		}

		public static void Initialise()
		{
			ms_macros = new MacroExpansion();
			// Every special folder becomes a macro by enum name, e.g. ${MyDocuments}.
			foreach (Environment.SpecialFolder _folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
			{
				string _value = Environment.GetFolderPath(_folder, Environment.SpecialFolderOption.DoNotVerify);
				ms_macros.add(_folder.ToString(), _value);
			}

			if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
			{
				ms_macros.add("TempPath", "/tmp");
				// Stored unexpanded and resolved on a later pass of the expansion loop.
				ms_macros.add("CommonApplicationData", "${LocalApplicationData}");
				// Expand runs against the instance being filled, so on Linux MyDocuments becomes
				// the old MyDocuments value plus "/Documents".
				ms_macros.add("MyDocuments", Expand("${MyDocuments}/Documents"));
			}
			if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
			{
				ms_macros.add("TempPath", "/tmp");
				ms_macros.add("CommonApplicationData", "/Users/Shared");
			}
			if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
			{
				// GetDirectoryName removes the trailing separator from the temp path.
				ms_macros.add("TempPath", FileAPIPath.GetDirectoryName(FileAPIPath.GetTempPath()));
			}

			Assembly _entry = Assembly.GetEntryAssembly();
			if (_entry != null)
			{
				string _executable_path = FileAPIPath.GetDirectoryName(_entry.Location);
				ms_macros.add("exe_path", _executable_path);
			}
		}
		//
		/// <summary>Defines (or redefines) a macro, e.g. project_dir when a project opens.</summary>
		public static void SetMacro(string _macro, string _def)
		{
			if (ms_macros == null) Initialise();
			ms_macros.add(_macro, _def);
		}
		//
		/// <summary>The macros defined now (name, definition).</summary>
		//
		/// <summary>
		/// The path with the macro's value at its start put back as the macro ("/home/u/Game/scripts/a.gml" with
		/// project_dir "/home/u/Game" gives "${project_dir}/scripts/a.gml"); the path as it is when it does not start
		/// with it.
		/// </summary>
		public static string Collapse(string _macro, string _path, bool _ignoreCase = false)
		{
			if (ms_macros == null || _path == null || !ms_macros.Lookups.TryGetValue(_macro, out var value) || string.IsNullOrEmpty(value))
				return _path;
			var expanded = ms_macros.expand(value, false).Replace('\\', '/').TrimEnd('/');
			var path = _path.Replace('\\', '/');
			var comparison = _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			if (expanded.Length == 0 || !path.StartsWith(expanded, comparison) || (path.Length > expanded.Length && path[expanded.Length] != '/'))
				return _path;
			return "${" + _macro + "}" + path.Substring(expanded.Length);
		}

		/// <summary>Every macro by name, with its value expanded.</summary>
		public static Dictionary<string, string> GetMacros()
		{
			if (ms_macros == null) Initialise();
			var macros = new Dictionary<string, string>();
			foreach (var macro in ms_macros.Lookups)
				macros[macro.Key] = Expand(macro.Value);
			return macros;
		}
		//
		public static string Expand(string _text)
		{
			// Before Initialise, paths pass through untouched.
			if (ms_macros == null)
			{
				return _text;
			}
			return ms_macros.expand(_text, false);
		}


		private Dictionary<string, string> Lookups;
		private Regex rexMacro;
		private Regex rexFuncMacro;
		private Regex rexFuncMatch;
		private Regex rexFuncArgMatch;
		private static MacroExpansion ms_macros;
	}
}

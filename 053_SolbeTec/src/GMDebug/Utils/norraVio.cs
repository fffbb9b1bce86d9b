using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GMDebug.Loading;

namespace SolbeTec.GMDebug.Utils
{
    /// <summary>
    /// The game's debug information: the build writes it beside the game as "&lt;project&gt;.norravio"
    /// and the debugger reads it before connecting. It holds each compiled code block ("script")
    /// by index: its name, source text, the table from VM offsets (relative to the block's start)
    /// to character offsets in the text, its local variable and argument names. The game layout
    /// sent on connection then gives each script its addresses and kind.
    /// File form (JSON): { "GameID": n, "Strings": [..], "Scripts": [ { "Name", "DisplayName",
    /// "Text", "VMSize", "Debug": [[vmOffset, charOffset], ..], "Locals": [..], "Arguments": [..] } ] }
    /// </summary>
    internal class norraVio
    {
        private class ScriptEntry
        {
            public string Name;
            public string DisplayName;
            public string Text;
            public ulong VMSize;
            public List<uint[]> Debug;
            public List<string> Locals;
            public List<string> Arguments;
        }

        private class FileForm
        {
            public int GameID;
            public List<string> Strings;
            public List<ScriptEntry> Scripts;
        }

        public int GameID { get; private set; }
        public List<yyScripts> Scripts { get; } = new List<yyScripts>();
        public List<string> StringTable { get; } = new List<string>();
        public Dictionary<string, List<string>> g_localVariables { get; } = new Dictionary<string, List<string>>();
        public Dictionary<string, yyScripts> ScriptLookup { get; } = new Dictionary<string, yyScripts>();

        private readonly Dictionary<string, yyScripts> m_scriptKeys = new Dictionary<string, yyScripts>();
        private readonly Dictionary<string, yyScripts> m_uiInstanceScripts = new Dictionary<string, yyScripts>();
        private List<yyScripts> m_ordered = new List<yyScripts>();

        /// <summary>
        /// Reads the file; false (with the reason logged) when it is missing or unreadable.
        /// </summary>
        public bool Load(string _path)
        {
            FileForm form;
            try
            {
                form = JsonConvert.DeserializeObject<FileForm>(File.ReadAllText(_path));
            }
            catch (Exception e)
            {
                Console.WriteLine("norraVio: cannot read {0}: {1}", _path, e.Message);
                return false;
            }
            if (form == null)
                return false;

            GameID = form.GameID;
            if (form.Strings != null)
                StringTable.AddRange(form.Strings);
            int index = 0;
            foreach (ScriptEntry entry in form.Scripts ?? new List<ScriptEntry>())
            {
                var script = new yyScripts();
                script.ScriptIndex = index++;
                script.Name = entry.Name ?? script.Name;
                script.m_displayName = entry.DisplayName;
                script.Text = entry.Text ?? string.Empty;
                script.VMSize = entry.VMSize;
                script.LocalNames = entry.Locals ?? new List<string>();
                script.ArgumentNames = entry.Arguments ?? new List<string>();
                script.DebugInfo = new CodeDebugInfo
                {
                    Text = script.Text,
                    CodeIndex = script.ScriptIndex,
                    VMAddress = (entry.Debug ?? new List<uint[]>()).Select(_d => new VMDebugInfo(_d[0], (int)_d[1])).OrderBy(_d => _d.VMAddress).ToList()
                };
                script.DebugInfo.GenerateLines();
                Scripts.Add(script);
                if (entry.Name != null)
                    g_localVariables[entry.Name] = script.LocalNames;
            }
            return true;
        }

        public void Add_String(string _str)
        {
            StringTable.Add(_str);
        }

        public void AddScriptKey(string _key, yyScripts _script)
        {
            m_scriptKeys[_key] = _script;
        }

        public yyScripts FindScriptByKey(string _key)
        {
            if (_key == null)
                return null;
            m_scriptKeys.TryGetValue(_key, out yyScripts script);
            return script;
        }

        public void AddUIInstCCScript(string _name, yyScripts _script)
        {
            m_uiInstanceScripts[_name] = _script;
        }

        /// <summary>
        /// Orders the scripts placed by the game layout by base address, then by the start of their
        /// code, for FindScript.
        /// </summary>
        public void OrderScripts()
        {
            m_ordered = Scripts.Where(_s => _s.Type != eScriptType.Unknown)
                               .OrderBy(_s => _s.BaseAddress).ThenBy(_s => _s.OffsetAddress).ToList();
        }

        /// <summary>
        /// The script running at _offset into the code block at _baseAddress: of the scripts on that
        /// block, the last one starting at or before the address whose code reaches it (a function
        /// inside a script file before the file itself), else the block's own script.
        /// </summary>
        public yyScripts FindScript(ulong _baseAddress, ulong _offset)
        {
            ulong address = _baseAddress + _offset;
            yyScripts found = null;
            foreach (yyScripts script in m_ordered)
            {
                if (script.BaseAddress != _baseAddress)
                    continue;
                if (script.OffsetAddress == _baseAddress && found == null)
                    found = script;
                else if (script.OffsetAddress <= address && address < script.EndAddress)
                    found = script;
            }
            return found;
        }

        /// <summary>
        /// True when the name is a script function of the game (a script placed by the layout whose
        /// own name it is), so a watch calls it through global.
        /// </summary>
        public bool IsGlobalScriptFn(string _name)
        {
            return !string.IsNullOrEmpty(_name) && Scripts.Any(_s => _s.Type == eScriptType.Script && _s.DisplayName == _name);
        }
    }
}

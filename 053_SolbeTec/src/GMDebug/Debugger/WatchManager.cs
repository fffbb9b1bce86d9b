using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug.Debugger.Impl;
using SolbeTec.GMDebug.Debugger.Types;
using static SolbeTec.GMDebug.Loading.GameLayout;
using SolbeTec.GMDebug.Utils;
namespace SolbeTec.GMDebug.Debugger { 
/// <summary>
/// Watch row with its expression, compiled bytecode and the local-variable slots it was compiled
/// against, so a shift in local positions can trigger a recompile.
/// </summary>
public class WatchEntry : VarModel {
        internal byte[] vm;              // byte stream of bytes to execute when requesting the current value
        internal string Expression;      // for the watch's expression in code
        internal bool isFetchRequest;    // temporary request for evaluation of an expression (e.g. hover hint)
        internal bool GlobalVar;
        internal List<KeyValuePair<string, int>> ExpressionVars = null;
        internal List<string> m_argNameMappings;

        public bool IsEmptyWatch { get; internal set; } // used for "right-most" row in watch list

        internal WatchEntry(Variable _var, string _parentName) : base(_var, eScopeDistance.Unknown, _parentName)
        { }

        /// <summary>
        /// Returns false when the whole-word argument names found in DisplayName differ in index or
        /// order from those recorded by ApplyArgNameMappings, so the caller recompiles.
        /// </summary>
        internal bool CheckArgNameMappings(List<string> _argNames)
        {
            // Check if the new argname mappings match the existing ones
            var newMappings = new List<string>();

            string displayName = DisplayName;
            if (_argNames != null)
            {
                for (int i = 0; i < _argNames.Count; i++)
                {
                    // Contains is a cheap pre-filter; the word-boundary regex then rejects partial
                    // hits such as "val" inside "value".
                    if (displayName.Contains(_argNames[i]))
                    {
                        // Check for invalid replacements
                        var match = Regex.Match(displayName, @"\b" + _argNames[i] + @"\b");
                        if (match != Match.Empty)
                        {
                            newMappings.Add($"{i}:{_argNames[i]}");
                        }
                    }
                }
            }

            // SequenceEqual is order-sensitive, so the same names at other argument indices also
            // count as a change.
            if (!newMappings.SequenceEqual(m_argNameMappings))
                return false;

            return true;
        }

        /// <summary>
        /// Rewrites each named argument in Expression to "argumentN" and records "N:name", e.g.
        /// "dmg" at index 2 gives "argument2" and "2:dmg".
        /// </summary>
        internal void ApplyArgNameMappings(List<string> _argNames)
        {
            // Replace argument names in the expression
            m_argNameMappings = new List<string>();
            if (_argNames != null)
            {
                for (int i = 0; i < _argNames.Count; i++)
                {
                    if (Expression.Contains(_argNames[i]))
                    {
                        // Every whole-word match of each name is replaced.
                        string wholeWord = @"\b" + _argNames[i] + @"\b";
                        if (Regex.IsMatch(Expression, wholeWord))
                        {
                            Expression = Regex.Replace(Expression, wholeWord, $"argument{i}");
                            m_argNameMappings.Add($"{i}:{_argNames[i]}");
                        }
                    }
                }
            }
        }
    }

    // class to manage watches and watch view context menu commands (from DebugPanel or VariablesPanel)
    internal class WatchManager
    {
        /// <summary>
        /// Fetches built since the last GetFetchList call; they move to m_sentFetches when handed
        /// out.
        /// </summary>
        private List<SFetchData> m_fetchList = new List<SFetchData>();
        private IDictionary<string, VarModel> m_requestResults = new Dictionary<string, VarModel>(); // results for evaluate expression requests
        public List<WatchEntry> m_watches;  // watch list
        public List<WatchEntry> m_requestList;  // transient requests to evaluate expressions
        /// <summary>
        /// Expressions already queued for evaluation, so repeated hover requests do not add
        /// duplicate entries before the result arrives.
        /// </summary>
        private HashSet<string> m_queuedRequests = new HashSet<string>();
        private WatchEntry addNewWatchEntry;
        /// <summary>
        /// Fetches sent to the target, keyed by id, waiting for ApplyWatchResult to match the
        /// reply.
        /// </summary>
        private Dictionary<uint, SFetchData> m_sentFetches = new Dictionary<uint, SFetchData>();

        /// <summary>
        /// Static and only ever incremented, so ids stay unique across all managers; wraps only
        /// after uint overflow.
        /// </summary>
        private static uint ms_fetchId = 0;

        private GMDebugger m_debugger = null;

        public List<WatchEntry> GetWatches()
        {
            return m_watches;
        }

        /// <summary>
        /// Compiles and queues the pending transient requests against the current scope, then
        /// empties the request list so each is sent once.
        /// </summary>
        public void RequestTooltipWatches(TargetUpdate _update)
        {
            if (m_requestList != null && m_requestList.Any() && _update != null)
            {
                Console.WriteLine("--Requesting tool tip watches:");
                Console.WriteLine(String.Join("\n", m_requestList.Select(_we => _we.FullName)));
                BuildFetchList(m_requestList, _update.GetLocalNames(), _update.GetGlobalNames(), _update.GetArgNames());
                m_requestList.Clear();
            }
        }

        public void ClearTooltipResults()
        {
            m_requestResults?.Clear();
            m_queuedRequests?.Clear();
        }

        /// <summary>
        /// Rebuilds m_fetchList from scratch; watchIndex counts every row, including skipped ones,
        /// so it matches the row position used in FullName.
        /// </summary>
        public void BuildFetchList(List<WatchEntry> _watches, List<string> _locals, List<string> _globals, List<string> _argNames)
        {
            m_fetchList.Clear();

            int watchIndex = 0;
            foreach (var watch in _watches)
            {
                if (!string.IsNullOrEmpty(watch.var.Name) && !watch.IsEmptyWatch)
                {
                    if (m_debugger.TargetUpdate != null)
                    {
                        // need to first generate a VM for the watch... 
                        // Compile this watch expression.. if expression == null || compileFlagForThisWatch
                        if (watch.Expression == null || // not yet compiled
                            ((!watch.GlobalVar && _globals.Contains(watch.var.Name) ||// need to recompile s global which was previously local(because of pause in own script or shadowing)
                            !watch.CheckArgNameMappings(_argNames))))
                        {
                            SetupWatch(watch, watch.var.Name, watchIndex);
                        }
                    }

                    if (watch.vm != null) // already/just compiled
                    {
                        // check if any variables in this expression changed location on the stack by comparing with expressionVars
                        foreach (var varIndex in watch.ExpressionVars)
                        {
                            int index = _locals.IndexOf(varIndex.Key);
                            // A var missing from _locals gets IndexOf -1, which is compared the
                            // same way as a real slot.
                            if (varIndex.Value != index)
                            {
                                // recompile the expression to reposition the var(as seen by the byte code store ops)
                                CompileWatch(watch, _locals);
                                break;
                            }
                        }

                        // Checked again because the recompile above may have failed and cleared
                        // vm.
                        if (watch.vm != null)
                        {
                            var fetchData = new SFetchData(watch, watch.vm, ms_fetchId++, null);
                            m_fetchList.Add(fetchData);
                        }
                    }
                }

                ++watchIndex;
            }
        }

        /// <summary>
        /// Hands out the pending fetches and records them as sent, so replies can be matched by id;
        /// the pending list is emptied.
        /// </summary>
        public List<SFetchData> GetFetchList()
        {
            var list = new List<SFetchData>(m_fetchList);
            foreach (var f in list)
            {
                m_sentFetches[f.id] = f;
            }
            m_fetchList.Clear();
            return list;
        }

        /// <summary>
        /// Unknown or already-handled ids are ignored; each id is removed once its result is
        /// applied.
        /// </summary>
        public void ApplyWatchResult(uint id, RValue _rval)
        {
            if (m_sentFetches.TryGetValue(id, out SFetchData watchFetch))
            {
                m_sentFetches.Remove(id);

                var watch = watchFetch.varModel;
                watch.SetValue(_rval);

                // Transient requests are moved into the results cache keyed by expression, which
                // EvaluateExpression reads on the next call.
                if (watch is WatchEntry && ((WatchEntry)watch).isFetchRequest) // is a transient request to evaluate an expression
                {
                    m_requestList.Remove((WatchEntry)watch);
                    m_requestResults[watch.var.Name] = watch;
                }

                //"Unable to evaluate" is generated by our VM if size limit is exceeded, or other error (static var?) and we know it did compile
                if (watch.VarType == eVariableKind.String && watch.var.stringvalue != null && watch.var.stringvalue == "\"Unable to evaluate\"")
                {
                    // maybe should have another value for just this, but revert to existing watch value if we have it
                    if (watchFetch.originalValue != null)
                    {
                        // originalValue is set only for value edits (EditValue passes a clone), so
                        // a failed edit restores the old value.
                        watch.var.SetFrom(watchFetch.originalValue);
                    }
                    else
                    {
                        // otherwise no point trying again, so kill the type
                        watch.var.type = eVariableKind.Invalid;
                    }
                }

                // Also covers watches already marked invalid by a failed compile or by the branch
                // above.
                if (watch.VarType == eVariableKind.Invalid)
                {
                    watch.var.stringvalue = Language.GetString("Debugger_UnableToEvaluate");
                }
            }
        }

        public WatchManager(GMDebugger _debugger)
        {
            m_debugger = _debugger;

            // add empty watch always
            m_watches = new List<WatchEntry>();
            m_requestList = new List<WatchEntry>(2);

            AddEmptyWatch();

            // Keeps the placeholder row's label in the current UI language whenever the language
            // changes.
            Language.OnLanguageUpdated.DoEveryTime(() =>
            {
                addNewWatchEntry.var.Name = Language.GetString("Debugger_Watches_AddNewWatch");
            });
        }

        private WatchEntry AddEmptyWatch()
        {
            var newEntry = new Variable(Language.GetString("Debugger_Watches_AddNewWatch"));
            newEntry.type = eVariableKind.String;
            newEntry.stringvalue = "";
            newEntry.ReadOnly = true;
            WatchEntry entry = new WatchEntry(newEntry, null);
            entry.IsEmptyWatch = true;

            m_watches.Add(entry);
            addNewWatchEntry = entry;

            return entry;
        }

        public void SetInitialWatches(List<string> _watches)
        {
            // Clearing drops the old placeholder too; a new one is appended after the loaded
            // watches.
            m_watches.Clear();

            for (int i = 0; i < _watches.Count; ++i)
            {
                var watch = new WatchEntry(new Variable(string.Empty), null);
                string entry = _watches[i];
                SetupWatch(watch, entry, i);
                m_watches.Add(watch);
            }

            AddEmptyWatch();
        }

        /// <summary>
        /// Resets the watch to uncompiled and compiles it only if a target update exists and the
        /// compiler session is loaded; otherwise it stays invalid until BuildFetchList recompiles
        /// it.
        /// </summary>
        private void SetupWatch(WatchEntry _watch, string _name, int index)
        {
            _watch.IsEmptyWatch = false;
            _watch.var.Name = _name;
            // FullName is "index:name", e.g. "3:hp"; it is also the name passed to the compiler.
            _watch.FullName = $"{index}:{_name}";

            // reset this here.. if its not, this entry must be being modified! (assert in debug?)
            _watch.var.stringvalue = string.Empty;
            _watch.var.type = eVariableKind.Invalid;
            _watch.var.ReadOnly = false; //("this" is read only value)

            _watch.vm = null;
            _watch.Expression = null;

            // fetch value
            if (m_debugger.TargetUpdate != null)
            {
                if (VMCompiler.SessionLoaded) // need this to compile..
                {
                    _watch.var.stringvalue = "<fetching>";

                    // insert variable retrieval into the one-pass byte code
                    var displayName = _watch.DisplayName;
                    string evaluatedName = displayName; // name we're actually fetching

                    List<string> globalVars = m_debugger.GetGlobalNames();
                    List<string> localVars = m_debugger.GetLocalNames();

                    // Names known as globals get a "global." prefix; GlobalVar lets BuildFetchList
                    // skip recompiling them when they show up among globals.
                    if (globalVars.Contains(displayName))
                    {
                        // global var
                        _watch.GlobalVar = true;
                        if (!evaluatedName.StartsWith(".global"))
                        {
                            evaluatedName = $"global.{displayName}";
                        }
                    }
                    else
                    {
                        // function call, check that function is global or assume its local
                        var argsStart = displayName.IndexOf('(');
                        string funcName = argsStart != -1 ? displayName.Substring(0, argsStart) : displayName;
                        if (ProjectDebugInfo.IsGlobalScriptFn(funcName))
                        {
                            evaluatedName = "global." + displayName;
                        }
                    }
                    _watch.Expression = evaluatedName;

                    // Must run after Expression is set, since it rewrites Expression in place.
                    _watch.ApplyArgNameMappings(m_debugger.TargetUpdate.Script?.ArgumentNames);

                    CompileWatch(_watch, localVars);
                }
                else
                {
                    Log.WriteLine(eLog.Debug, "Unable to compile watch:VMSession not ready");
                }
            }
        }

        /// <summary>
        /// Rows not in the list are ignored. An empty name removes the row, except for the last
        /// row, which is reset to the placeholder state.
        /// </summary>
        public void UpdateWatch(WatchEntry _watch, string _name)
        {
            int index = m_watches.IndexOf(_watch);
            if (index < 0)
                return;

            // for negative, remove this watch, except for add watch
            if (string.IsNullOrEmpty(_name))
            {
                // when clearing the "add watch" box...
                if (index == m_watches.Count - 1)
                {
                    _watch.var.Name = string.Empty;
                    _watch.FullName = index.ToString();
                    _watch.IsEmptyWatch = true;
                }
                else
                {
                    m_watches.RemoveAt(index);
                }
            }
            else
            {
                // fix up this name/full name later
                SetupWatch(_watch, _name, index);

                // if it is the last row, replace it with a new one
                if (index == m_watches.Count - 1)
                {
                    AddEmptyWatch();
                }
                // Queued straight away so the new value is fetched without waiting for
                // BuildFetchList.
                if (_watch.vm != null)
                {
                    // to trigger update
                    var fetchData = new SFetchData(_watch, _watch.vm, ms_fetchId++, null);
                    m_fetchList.Add(fetchData);
                }
            }
        }

        /// <summary>
        /// On failure the watch is marked invalid and vm stays null, so no fetch is queued for it.
        /// </summary>
        private bool CompileWatch(WatchEntry _watch, List<string> _locals)
        {
            var res = VMCompiler.CompileExpression(_watch.FullName, _watch.Expression, _locals);
            List<string> exprVars = new List<string>();
            _watch.vm = ReadVMResult(res, out _, exprVars);

            if (_watch.vm != null)
            {
                _watch.ExpressionVars = new List<KeyValuePair<string, int>>();
                foreach (var var in exprVars)
                {
                    // Position -1 is stored when the name is not a current local; it is compared
                    // again in BuildFetchList.
                    var pos = _locals.IndexOf(var);
                    _watch.ExpressionVars.Add(new KeyValuePair<string, int>(var, pos));
                }
                return true;
            }

            _watch.var.type = eVariableKind.Invalid;
            _watch.var.stringvalue = Language.GetString("Debugger_FailedToEvaluate");
            return false;
        }

        // parse result stream
        public static byte[] ReadVMResult(KeyValuePair<System.IO.MemoryStream, int> result, out string errorString, List<string> _varNames = null)
        {
            errorString = null;
            byte[] byteStream = null;
            if (result.Key != null)
            {
                try
                {
                    var byteArray = result.Key.ToArray();

                    if (result.Value > 0)
                    {
                        // error
                        DataBuffer buf = new DataBuffer(byteArray);
                        string err = buf.ReadStringUTF8();
                        errorString = err;
                    }
                    else
                    {
                        // success
                        byteStream = byteArray;

                        if (_varNames != null)
                        {
                            DataBuffer buf = new DataBuffer(byteArray);
                            // Success layout: message string, u32 bytecode length and bytecode,
                            // u32 local count, then per local its name, a u32 count and count
                            // pairs of 4-byte values that are skipped.
                            buf.ReadString();  // compilation message
                            uint byteCodesize = buf.ReadU32();
                            buf.Position += (int)byteCodesize;

                            uint localVarCount = buf.ReadU32();
                            for (uint j = 0; j < localVarCount; ++j)
                            {
                                string localVarName = buf.ReadString();
                                _varNames.Add(localVarName);

                                uint i_count = buf.ReadU32();
                                // Each entry is two 4-byte values, e.g. a count of 3 skips 24
                                // bytes.
                                buf.Position += (int)i_count * 4 *2;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    byteStream = null;
                }
            }
            return byteStream;
        }

        public void ClearWatches()
        {
            m_watches.Clear();
            AddEmptyWatch();
        }

        /// <summary>
        /// Derives the expression for a model in its context; it goes into the trailing placeholder
        /// row only when _bAddWatch is set. Returns true if an expression could be built.
        /// </summary>
        public bool AddWatch(VarModel _model, VarContext _context, bool _bAddWatch)
        {
            if (m_watches == null || m_watches.Count == 0)
            {
                return false;
            }
            var emptyWatch = m_watches[m_watches.Count - 1];

            string editVarName = GetEditVarName(_model, _context, out _, out _, out _, out _);

            if (!string.IsNullOrEmpty(editVarName))
            {
                if (_bAddWatch)
                {
                    if (_context.Type == VarContext.eType.Global)
                    {
                        editVarName = $"global.{editVarName}";
                    }
                    UpdateWatch(emptyWatch, editVarName);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a new request was queued. A cached result is returned through
        /// _model with false, and its queued mark is removed so the expression can be asked again
        /// later.
        /// </summary>
        public bool EvaluateExpression(string _expression, out VarModel _model)
        {
            // First check if we already know the result or its already pending
            if (m_requestResults.TryGetValue(_expression, out _model))
            {
                m_queuedRequests.Remove(_expression);
                return false;
            }

            if (m_queuedRequests.Contains(_expression))
            {
                return false;
            }

            var entry = new WatchEntry(new Variable(_expression), null);
            entry.isFetchRequest = true;
            m_requestList.Add(entry);
            m_queuedRequests.Add(_expression);

            return true;
        }

        // build string of where this var comes from using this view and parent context
        public string GetEditVarName(VarModel _model, VarContext _context, out eDSType dsType, out int dsIndex, out int dsPosX, out int dsPosY)
        {
            // get how this var will be displayed to user - passed in context parameter includes info about what parent var objects we're viewing within
            int numContexts = _context.ParentObjects.Count;

            VarContext.ParentInfo parentObject1 = (numContexts > 0) ? _context.ParentObjects[0] : null; // level 1st level(parent) above
            VarContext.ParentInfo parentObject2 = (numContexts > 1) ? _context.ParentObjects[1] : null; // level 2nd level above

            string varName = _model.DisplayName;
            string editVarName = null;
            string dsName = null;

            dsType = eDSType.eNone;
            dsIndex = -1;
            dsPosX = -1;
            dsPosY = -1;

            // The out values stay at eNone and -1 unless a data-structure branch sets them.
            if (parentObject1 == null) // no parent - therefore root object - var has no prefix, unless within an instance..
            {
                editVarName = varName;

                if (_context.Type == VarContext.eType.SelectedInstance)
                {
                    int selInst = m_debugger.SelectedInstanceID;
                    editVarName = $"({selInst}).{varName}";
                }
            }
            else if (parentObject1.ViewType != VarModel.eViewType.None)
            {
                // a pseudo root object with a refID - get instance id and append a .<var> to the end
                if (parentObject1.ViewType == VarModel.eViewType.Instance)
                {
                    if (_context.Type == VarContext.eType.AllInstances)
                    {
                        // This will qualify correctly to the context.. 
                        string instName = parentObject1.Var.DisplayName;
                        editVarName = $"({instName}).{varName}"; // all instances
                    }
                    else
                    {
                        int instId = parentObject1.Var.GetIntValue();
                        // A negative instance id leaves editVarName null, so no watch or edit can
                        // be made.
                        if (instId >= 0)
                        {
                            editVarName = $"({instId}).{varName}";
                        }
                    }
                }
                else
                {
                    // No longer have a parent(so pseudo) object - just return the DS root with the index then go with the data structure setting an index and the current var as a qualifier eg map = ds_map[? key]
                    dsType = parentObject1.ViewType.ToDSType();
                    dsIndex = parentObject1.Var.GetDSIndex();
                    dsPosX = _model.var.dsPos; // cover list, map(key), but not grid(x)
                    dsName = parentObject1.Var.DisplayName;
                }
            }
            else
            {
                eVariableKind parent1Kind = parentObject1.Var.VarType;
                if (parent1Kind == eVariableKind.InstanceNode)
                {
                    // if parent1 is an instance, qualify with that instance  (?), but if parent2, then check if any
                    if (parentObject2 != null && parentObject2.ViewType == VarModel.eViewType.Instance)
                    {
                        if (_context.Type == VarContext.eType.AllInstances)
                        {
                            string instName = parentObject2.Var.DisplayName;
                            editVarName = $"({instName}).{varName}"; // all instances
                        }
                        else
                        {
                            int instId = parentObject2.Var.GetIntValue();
                            if (instId >= 0)
                            {
                                editVarName = $"({instId}).{varName}";
                            }
                        }
                    }
                    else
                    {
                        editVarName = varName;
                        if (_context.Type == VarContext.eType.SelectedInstance)
                        {
                            int selInst = m_debugger.SelectedInstanceID;
                            editVarName = $"({selInst}).{varName}";
                        }
                    }
                }
                else if (parent1Kind == eVariableKind.Array)
                {
                    editVarName = varName;

                    // going to add qualifiers on from parent to root object - this will allow us to find the array again later, also will include [0].. for non 1D arrays
                    foreach (VarContext.ParentInfo p in _context.ParentObjects)
                    {
                        if (p.ViewType == VarModel.eViewType.Instance)
                        {
                            int instId = p.Var.GetIntValue();
                            if (instId >= 0)
                            {
                                editVarName = $"({instId}).{editVarName}";
                            }
                        }
                        else
                        {
                            editVarName = $"{p.Var.DisplayName}{editVarName}";
                        }
                    }

                    if (_context.Type == VarContext.eType.SelectedInstance)
                    {
                        int selInst = m_debugger.SelectedInstanceID;
                        if (selInst >= 0)
                        {
                            editVarName = $"({selInst}).{editVarName}";
                        }
                    }
                }
                else if (parent1Kind == eVariableKind.DSGroupNode)
                {
                    // Assumes a group or grid node always has a second parent holding the
                    // structure itself.
                    dsType = parentObject2.ViewType.ToDSType();
                    dsIndex = parentObject2.Var.GetDSIndex();
                    dsPosX = _model.var.dsPos; // cover list, map(key), but not grid(x)
                    dsName = parentObject2.Var.DisplayName;
                }
                else if (parent1Kind == eVariableKind.GridNode)
                {
                    dsType = parentObject2.ViewType.ToDSType();
                    dsIndex = parentObject2.Var.GetDSIndex();
                    // For grids the column index comes from the column node and the row from the
                    // cell's dsPos.
                    dsPosX = parentObject1.Var.var.array2DRowIndex;
                    dsPosY = _model.var.dsPos;
                    dsName = parentObject2.Var.DisplayName;
                }
            }

            // data structure entries can't (easily) be evaluated in target, so construct an expression that will return whatever we can - 
            // we can still poke this value and the value displayed is correct.
            if (dsName != null && dsType != eDSType.eNone)
            {
                switch (dsType)
                {
                    case eDSType.eDS_List:
                        editVarName = $"{dsName}[| {dsPosX}]";
                        break;
                    case eDSType.eDS_Grid:
                        editVarName = $"{dsName}[# {dsPosX},{dsPosY}]";
                        break;
                    case eDSType.eDS_Map:
                        var keyName = _model.DisplayName;
                        editVarName = $"{dsName}[? {keyName}]";
                        break;
                }
            }

            return editVarName;
        }

        /// <summary>
        /// Always returns false. Data-structure cells are changed with a poke command and a
        /// refetch; other vars are changed by compiling "name=value; return name" and queuing it as
        /// a fetch.
        /// </summary>
        public bool EditValue(VarModel _model, string _strValue, VarContext _context)
        {
            // setting variable value

            // GetEditSelectedVarName is specialized here...use context to check exactly how var is contained, so can navigate watch successfully even within nested contexts(arrays, structs etc)
            string name = _model.DisplayName;

            int numContexts = _context.ParentObjects.Count;

            VarContext.ParentInfo parentObject1 = (numContexts > 0) ? _context.ParentObjects[0] : null; // level 1st level(parent) above
            VarContext.ParentInfo parentObject2 = (numContexts > 1) ? _context.ParentObjects[1] : null; // level 2nd level above

            eDSType dsType = eDSType.eNone;
            int dsIndex = -1;
            int dsPosX = -1;
            int dsPosY = -1;
            string editVarName = GetEditVarName(_model, _context, out dsType, out dsIndex, out dsPosX, out dsPosY);

            if (dsType != eDSType.eNone)
            {
                // allow data structures to be constructed manually
                // construct rvalue			
                if (!DSStructureManager.IsEmptyStructure(_model) && !DSStructureManager.IsInvalidStructure(_model))
                {
                    var newValue = new RValue();
                    // Text that parses as a number is sent as a real, everything else as a string.
                    if (double.TryParse(_strValue, out double valDouble))
                    {
                        newValue.kind = 0; //TVPEREAL
                        newValue.val = valDouble;
                    }
                    else
                    {
                        newValue.kind = 1; //TVPESTRING
                        newValue.str = _strValue;
                    }

                    var DSCommandBuilder = m_debugger.m_cmdBuilder;
                    DSCommandBuilder.AddPokeStructureCommand(dsType, dsIndex, dsPosX, dsPosY, newValue);

                    // Index -1 is passed as the fetch position after the poke.
                    m_debugger.StructureManager.RequestFetchStructure(dsType, dsIndex, -1);

                    _model.SetValue(newValue); // update local value for incoming context menu use!
                }
            }
            else if (editVarName != null)
            {
                bool isGlobal = (_context.Type == VarContext.eType.Global);

                // In the watch view a global is detected from the outermost parent name, or from
                // the var's own name when there is no parent.
                if (_context.Type == VarContext.eType.Watch)
                {
                    var globalVars = m_debugger.GetGlobalNames();
                    string lastName = name;
                    var lastParent = _context.ParentObjects.LastOrDefault();
                    if (lastParent != null) // not ready yet?
                    {
                        lastName = lastParent.Var.DisplayName;
                    }
                    if (globalVars.Contains(lastName))
                    {
                        isGlobal = true;
                    }
                }

                if (isGlobal)
                {
                    editVarName = $"global.{editVarName}";
                }

                // Only for this RefMask value: the typed number is matched against known instance
                // ids. Without a match nothing is compiled and the method returns.
                if (_model.RefMask == 0x04000001u) // some non-kosher way of knowing this is an instance(might just be instance reference) - so allow them to edit via number, or change via instance_nearest() etc!
                {
                    // detect whether this resolves to an instance_id
                    int instance_id;
                    var rootInstances = DebuggerManager.GetAllInstances();
                    // Takes only the leading digits, so "100012abc" becomes "100012"; a leading
                    // space is trimmed first.
                    string strVal = new string(_strValue.Trim().TakeWhile(char.IsDigit).ToArray());
                    int index = -1;
                    if (Int32.TryParse(strVal, out instance_id))
                    {
                        index = rootInstances.FindIndex(_vm => _vm.RefVal == instance_id);
                        if (index != -1)
                        {
                            _strValue = $"instance_id_get({index})"; // hoop jumping to make the code later on all workout
                        }
                    }

                    // if it's not a valid instance value, don't evaluate/compile, otherwise it will crash the game
                    if (index < 0)
                        return false;
                }

                {
                    // Returning the assigned name makes the reply carry the new value, which
                    // ApplyWatchResult applies to the model.
                    string assignCompile = $"{editVarName}={_strValue}; return {editVarName}";

                    List<string> localVars = m_debugger.GetLocalNames();

                    var compileRes = VMCompiler.CompileStatement(assignCompile, assignCompile, localVars);
                    string err;
                    var vmBytecode = ReadVMResult(compileRes, out err);

                    if (vmBytecode != null)
                    {
                        // for when fetch comes through update outer variable
                        var editVar = Variable.Clone(_model.var);

                        var fetch = new SFetchData(_model, vmBytecode, ms_fetchId++, editVar);
                        m_fetchList.Add(fetch);

                        // temporary state when evaluating from backend
                        _model.var.type = eVariableKind.String;
                        _model.var.stringvalue = _strValue;
                    }
                }
            }

            return false;
        }
    }
}

/*
 * Describes the GML language for the text editor: its symbols, its keywords, and lists of built-in
 * functions, constants and variables, each looked up in a main, an American and a UK set.
 * Function-argument lookups also search user-defined sets and then fall back to listeners.
 * CloseProject empties the per-project parse state, queued async requests and macro tables, and
 * the dispose pattern releases the async queue.
 */
namespace SolbeTec.TextEditor
{
    using Core.Utils;
    using FileAPI;
    using GMLParserLibrary;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using FendaRen.Config;

    class GMLDef : CodeDefinition, IDisposable
    {
        private ConcurrentDictionary<String, GMLInfo> m_parsedScriptGMLInfo;
        private ConcurrentDictionary<String, List<YYLexPos>> m_referencesGlobal;

        /// <summary>
        /// Static, so one map is shared by every GMLDef instance; it is a ConcurrentDictionary
        /// exposed through IDictionary.
        /// </summary>
        internal static readonly IDictionary<String, String> DndParseFileMap = new ConcurrentDictionary<string, string>();

        private IAsyncQueue m_asyncQueue;
        private Dictionary<String, IAsyncRequest> m_processingRequests;
        public ConcurrentDictionary<String, String> m_macroEnumNames;
        private ConcurrentDictionary<String, GMLMacro> m_macros;
        private int m_macroEnumNamesRebuild;
        private bool disposed;

        /// <summary>
        /// Symbols and keywords are both added before BuildSymbolLists runs, so it builds from
        /// both; the extension is then set to "gml".
        /// </summary>
        public GMLDef(string _symbols, string _keywords)
            : base()
        {
            AddSymbols(_symbols);
            AddKeywords(_keywords);
            BuildSymbolLists();
            m_extension = "gml";
        }

        /// <summary>
        /// The arguments of a built-in (main, American or UK list) or user function; for a name none of those
        /// holds, the first OnFunctionArgsNotFound listener that knows it answers (e.g. an extension's function).
        /// Empty when nobody knows the name.
        /// </summary>
        public override string GetFunctionArgs(string _name)
        {
            // The || order gives the main list priority over the American list, and the American
            // list over the UK list, when a name appears in several.
            if (m_functions.Find(_name, out var args) || m_functionsAmerican.Find(_name, out args) || m_functionsUK.Find(_name, out args))
                return args;
            if (m_functionsUser != null)
                foreach (var set in m_functionsUser.Values)
                    if (set.Find(_name, out args))
                        return args;
            // A listener answer that is not a string becomes null through the as cast, and so ends
            // as an empty string.
            return OnFunctionArgsNotFound.ThrowInterrupt(_found => _found != null, _name) as string ?? string.Empty;
        }

        /// <summary>
        /// Only the three built-in lists count; user functions are not consulted here, unlike in
        /// GetFunctionArgs.
        /// </summary>
        public override Boolean IsBuiltinFunction(String _name)
        {
            Boolean builtIn = false;
            if (m_functions.Find(_name, out _))
            {
                builtIn = true;
            }
            else if (m_functionsAmerican.Find(_name, out _))
            {
                builtIn = true;
            }
            else if (m_functionsUK.Find(_name, out _))
            {
                builtIn = true;
            }

            return builtIn;
        }

        public override Boolean IsBuiltinConstant(String _name)
        {
            Boolean builtIn = false;
            if (m_constants.Find(_name))
            {
                builtIn = true;
            }
            else if (m_constantsAmerican.Find(_name))
            {
                builtIn = true;
            }
            else if (m_constantsUK.Find(_name))
            {
                builtIn = true;
            }

            return builtIn;
        }

        public override Boolean IsBuiltinVariable(String _name)
        {
            Boolean builtIn = false;
            // Instance variables count as built-in together with the main variable list.
            if (m_variables.Find(_name) || m_variableInstance.Find(_name))
            {
                builtIn = true;
            }
            else if (m_variablesAmerican.Find(_name))
            {
                builtIn = true;
            }
            else if (m_variablesUK.Find(_name))
            {
                builtIn = true;
            }

            return builtIn;
        }

        public override void CloseProject()
        {
            if (m_asyncQueue != null)
            {
                m_asyncQueue.Clear();
            }

            // Locks the dictionary itself, so other code that locks the same object cannot add a
            // request while it is being cleared.
            lock (m_processingRequests)
            {
                m_processingRequests.Clear();
            }

            m_parsedScriptGMLInfo?.Clear();
            m_functionsUser?.Clear();
            // Runs after m_functionsUser is emptied, so it sees no user functions.
            UpdateFunctionList();
            m_referencesGlobal?.Clear();
            // These two are cleared without a null check, so they must exist before CloseProject
            // is called.
            m_macroEnumNames.Clear();
            m_macros.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops; the queue is disposed only on the
        /// Dispose() path, never from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    m_asyncQueue?.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer passes false, so it only marks the object disposed; Dispose() suppresses
        /// it once explicit cleanup has run.
        /// </summary>
        ~GMLDef()
        {
            Dispose(false);
        }
    }
}

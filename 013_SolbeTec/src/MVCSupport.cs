/*
 * Opens, checks and closes projects through static IDE helpers, and holds a GML code definition
 * for the text editor. Before loading, OpenProject(string, bool) rejects paths that are not .yyp
 * files, probes readable files in the project folder, and parses the .yyp as JSON to refuse
 * projects that already have a resourceVersion key; only then does ProjectLoadSave load the
 * project. CloseMVCProject closes the resource manager and the model manager and clears the
 * registered models. GMLDef reports whether a name is a builtin by searching a base table and two
 * regional tables, and it empties its per-project caches when a project closes.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.Concurrent;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.GMLParserLibrary;
using SolbeTec.Plugins.MiscPlugins;

namespace SolbeTec
{
    /// <summary>
    /// All members are static, so the events, grid spacing and flags are process-wide settings.
    /// </summary>
    public class IDE
    {
        public static ModelManager ms_ModelManager = new ModelManager();
        /// <summary>
        /// Initialised from ms_ModelManager, so both fields start as the same instance. Assigning
        /// one field later does not change the other.
        /// </summary>
        public static ModelManager ModelManager = ms_ModelManager;

        public static WeakEvent<Action>			OnProjectClosed = new WeakEvent<Action>();
        public static WeakEvent<Action>			OnProjectSaving = new WeakEvent<Action>();
        public static WeakEvent<Action>			OnProjectLoaded = new WeakEvent<Action>();
        public static WeakEvent<Action>         SaveProjectComplete = new WeakEvent<Action>();

        public static bool FixRoomLayerSpacing = false;
        public static int Room_DefaultLayerDepthStep = 100;

        /// <summary>
        /// OpenProject(string, bool) sets this before any check, so the new value stays even when
        /// the open is refused.
        /// </summary>
        public static bool ProjectWasConverted = false;

        public static int GridXSpacing = 32;
        public static int GridYSpacing = 32;
        
        /// <summary>
        /// Returns false without reading when the file is missing. The whole file must parse as a
        /// JSON object. Invalid JSON, or valid JSON that is not an object, makes DeserializeObject
        /// throw, and the exception is logged and rethrown to the caller. A file whose content is
        /// just null gives a null dictionary and so false.
        /// </summary>
        public static bool CheckForNewProjectFormat(string _project)
        {
            bool bIsNewFormat = false;

            if (File.Exists(_project))
            {
                try
                {
                    Dictionary<string, object> jsonDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(_project));

                    if (jsonDict != null)
                    {
                        /* Before the change to the YYP format, project didn't have a resourcesVersion element */
                        bIsNewFormat = jsonDict.ContainsKey("resourceVersion");
                    }
                }
                catch (Exception e)
                {
                    NorraVio.PrintException("Failure checking for new project format", e);

                    throw;
                }
            }
            else
            {
                return false;
            }

            return bIsNewFormat;
        }

        /// <summary>
        /// Loads with no extension, access or format checks. A call that passes only a path binds
        /// to this overload, because C# prefers the candidate that needs no default argument. To
        /// reach the checked overload, the caller must write the second argument out.
        /// </summary>
        public static void OpenProject(string _path)
        {
            ProjectLoadSave ltps = new ProjectLoadSave();
            // An exception from LoadProject_FromPath skips CloseLoadProgressDialog.
            ltps.OnLoadProjectBegin(_path);
            ltps.LoadProject_FromPath(_path);
            ltps.CloseLoadProgressDialog();
        }

        public static void CloseMVCProject()
        {
            // Does nothing when no project is loaded.
            if (ResourceManager.IsProjectLoaded())
            {
                ResourceManager.CloseProject();
                ms_ModelManager.CloseProject();
                ModelBase.ClearRegisteredModels();
            }
        }

        /// <summary>
        /// Probes up to three files in turn. Each is opened for reading and closed at once, and the
        /// next probe runs only while access is still unproven. A permission error, or any other
        /// exception not treated as a missing file, returns false immediately. If both options
        /// files are missing, the manifest decides: a readable manifest or an absent one gives
        /// true. For example, a folder holding only the .yyp returns true.
        /// </summary>
        public static bool CanAccessProject(string _projectFilePath)
        {
            bool bHasAccess = true;
            string projectFolder = Path.GetDirectoryName(_projectFilePath);
            
            var optionsTestFilePath = Path.Combine(projectFolder, "options", "main", "options_main.yy");
            try
            {
                using (var testStream = new FileStream(optionsTestFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    bHasAccess = testStream.CanRead;
                }
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException)
                {
                    NorraVio.PrintException("Cannot access project due to permissions.", ex, "CanAccessProject");
                    return false;
                }

                // A missing file or folder is not an access failure; it only passes the check on
                // to the next probe.
                if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                {
                    // file does not exist
                    bHasAccess = false;
                }
                else
                {
                    NorraVio.PrintException("Error loading project.", ex, "CanAccessProject");
                    return false;
                }
            }
            
            if (!bHasAccess)
            {
                var optionsInheritedTestFilePath = Path.Combine(projectFolder, "options", "main", "inherited", "options_main.inherited.yy");
                try
                {
                    using (var testStream = new FileStream(optionsInheritedTestFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        bHasAccess = testStream.CanRead;
                    }
                }
                catch (Exception ex)
                {
                    if (ex is UnauthorizedAccessException)
                    {
                        NorraVio.PrintException("Cannot access project due to permissions.", ex, "CanAccessProject");
                        return false;
                    }

                    if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                    {
                        // file does not exist
                        bHasAccess = false;
                    }
                    else
                    {
                        NorraVio.PrintException("Error loading project.", ex, "CanAccessProject");
                        return false;
                    }
                }
            }

            // Ok if this fails it doesn't reflect project access, it's a manifest file
            if (!bHasAccess)
            {            
                var manifestTestFile = Path.Combine(projectFolder, "yymanifest.xml");
                try
                {
                    using (var testStream = new FileStream(manifestTestFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        bHasAccess = testStream.CanRead;
                    }
                }
                catch (Exception ex)
                {
                    if (ex is UnauthorizedAccessException)
                    {
                        NorraVio.PrintException("Cannot access project due to permissions.", ex, "CanAccessProject");
                        return false;
                    }

                    // Only FileNotFoundException counts as absent here. A
                    // DirectoryNotFoundException, such as when the project folder itself does not
                    // exist, falls to the else branch and returns false.
                    if (ex is FileNotFoundException)
                    {
                        // file does not exist
                        bHasAccess = true;
                    }
                    else
                    {
                        NorraVio.PrintException("Error loading project.", ex, "CanAccessProject");
                        return false;
                    }
                }
            }

            return bHasAccess;
        }
    
        /// <summary>
        /// Returns true only after the load has started and the progress dialog has closed. Every
        /// refusal returns false.
        /// </summary>
        public static bool OpenProject(string _projectFilePath, bool _bWasConverted = false)
        {
            ProjectWasConverted = _bWasConverted;

            // The extension must be .yyp, ignoring case. A path with no extension fails the
            // HasExtension test first.
            if (!FileAPIPath.HasExtension(_projectFilePath) || FileAPIPath.GetExtension(_projectFilePath).ToLower() != ".yyp")
            {
                Console.WriteLine($@"Project not a YYP: {_projectFilePath}");
                return false;
            }

            bool bIsNewFormat = false;
            bool bHasAccess = CanAccessProject(_projectFilePath);

            if (!bHasAccess)
            {
                return false;
            }

            try
            {
                // Runs after the access check, so an inaccessible project is refused before its
                // JSON is parsed. Exceptions rethrown by the format check are caught here and
                // reported as false.
                bIsNewFormat = CheckForNewProjectFormat(_projectFilePath);
            }
            catch (Exception ex)
            {
                NorraVio.PrintException("Error loading project.", ex, "OpenProject");

                return false;
            }

            #region Has Access

            // Repeats the options and manifest probes without the inherited options file, logging
            // under the OpenProject tag.
            string projectFolder = Path.GetDirectoryName(_projectFilePath);
            var optionsTestFilePath = Path.Combine(projectFolder, "options", "main", "options_main.yy");
            try
            {
                using (var testStream = new FileStream(optionsTestFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    bHasAccess = testStream.CanRead;
                }
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException)
                {
                    NorraVio.PrintException("Cannot access project due to permissions.", ex, "OpenProject");
                    return false;
                }

                if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                {
                    // file does not exist
                    bHasAccess = false;
                }
                else
                {
                    NorraVio.PrintException("Error loading project.", ex, "OpenProject");
                    return false;
                }
            }

            // Ok if this fails it doesn't reflect project access, it's a manifest file
            if (!bHasAccess)
            {            
                var manifestTestFile = Path.Combine(projectFolder, "yymanifest.xml");
                try
                {
                    using (var testStream = new FileStream(manifestTestFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        bHasAccess = testStream.CanRead;
                    }
                }
                catch (Exception ex)
                {
                    if (ex is UnauthorizedAccessException)
                    {
                        NorraVio.PrintException("Cannot access project due to permissions.", ex, "OpenProject");
                        return false;
                    }

                    if (ex is FileNotFoundException)
                    {
                        // file does not exist
                        bHasAccess = true;
                    }
                    else
                    {
                        NorraVio.PrintException("Error loading project.", ex, "OpenProject");
                        return false;
                    }
                }
            }

            if (!bHasAccess)
            {
                return false;
            }

            #endregion
            
            // Only projects without a resourceVersion key are loaded; projects that already have
            // it are refused with false.
            if (bIsNewFormat)
            {
                Console.WriteLine(@"Already in newer format");
                return false;
            }

            ProjectLoadSave ltps = new ProjectLoadSave();
            ltps.OnLoadProjectBegin(_projectFilePath);
            ltps.LoadProject_FromPath(_projectFilePath);
            ltps.CloseLoadProgressDialog();

            return true;
        }
    }
};

namespace SolbeTec.TextEditor
{
    class GMLDef : FendaRen.Config.CodeDefinition, IDisposable
    {
        /// <summary>
        /// Static and concurrent, so one map is shared across all instances and threads.
        /// </summary>
        internal static readonly IDictionary<string, string> DndParseFileMap = new ConcurrentDictionary<string, string>();

        ConcurrentDictionary<string, GMLInfo>					m_parsedScriptGMLInfo;
        ConcurrentDictionary<string, List<YYLexPos>>			m_referencesGlobal;
        FileAPI.IAsyncQueue									m_asyncQueue;
        /// <summary>
        /// A plain Dictionary, unlike the concurrent fields around it, so CloseProject locks it
        /// before clearing.
        /// </summary>
        Dictionary<string, FileAPI.IAsyncRequest> m_processingRequests;
        public ConcurrentDictionary<string, string> m_macroEnumNames;
        ConcurrentDictionary<string, GMLMacro> m_macros;
        int m_macroEnumNamesRebuild;
        bool disposed;

        public GMLDef(string _symbols, string _keywords)
        {
            AddSymbols(_symbols);
            AddKeywords(_keywords);
            BuildSymbolLists();
            m_extension = "gml";
        }

        /// <summary>
        /// Searches the base function table, then the American table, then the UK table, stopping
        /// at the first hit. The value Find writes to result is discarded; only whether a match
        /// exists counts.
        /// </summary>
        public override bool IsBuiltinFunction(string _name)
        {
            bool bFound = false;

            string result;
            if (m_functions.Find(_name, out result))
            {
                bFound = true;
            }
            else if (m_functionsAmerican.Find(_name, out result))
            {
                bFound = true;
            }
            else if (m_functionsUK.Find(_name, out result))
            {
                bFound = true;
            }

            return bFound;
        }

        /// <summary>
        /// Same three-table search as IsBuiltinFunction, applied to constants.
        /// </summary>
        public override bool IsBuiltinConstant(string _name)
        {
            bool bFound = false;

            if (m_constants.Find(_name))
            {
                bFound = true;
            }
            else if (m_constantsAmerican.Find(_name))
            {
                bFound = true;
            }
            else if (m_constantsUK.Find(_name))
            {
                bFound = true;
            }

            return bFound;
        }

        /// <summary>
        /// The base check also accepts instance variables, so a name in m_variables or
        /// m_variableInstance matches before the regional tables are tried.
        /// </summary>
        public override bool IsBuiltinVariable(string _name)
        {
            bool bFound = false;

            if (m_variables.Find(_name)
            || 	m_variableInstance.Find(_name))
            {
                bFound = true;
            }
            else if (m_variablesAmerican.Find(_name))
            {
                bFound = true;
            }
            else if (m_variablesUK.Find(_name))
            {
                bFound = true;
            }

            return bFound;
        }

		/// <summary>
		/// Empties per-project state. UpdateFunctionList runs after the user function table is
		/// emptied. The async queue, parsed info, user functions and global references are
		/// null-checked, but m_processingRequests, m_macroEnumNames and m_macros are used directly,
		/// so they must be set before this runs.
		/// </summary>
		public override void CloseProject()
		{
            if (m_asyncQueue != null)
            {
                m_asyncQueue.Clear();
            }

            // The lock only excludes other code that locks this same dictionary.
            lock (m_processingRequests)
            {
                m_processingRequests.Clear();
            }

            if (m_parsedScriptGMLInfo != null)
			{
				m_parsedScriptGMLInfo.Clear();
			}

            if (m_functionsUser != null)
            {
                m_functionsUser.Clear();
            }

            UpdateFunctionList();

            m_referencesGlobal?.Clear();
            m_macroEnumNames.Clear();
            m_macros.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize stops the finalizer from running later, since cleanup has already
            // been done.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops. Only the disposing path releases the
        /// async queue.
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
        /// The finalizer passes disposing as false, so the async queue is not touched from the
        /// finalizer thread.
        /// </summary>
        ~GMLDef()
        {
            Dispose(false);
        }
    }
}

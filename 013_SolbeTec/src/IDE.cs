namespace SolbeTec
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;
    using SolbeTec.Core.Utils;
    using SolbeTec.MVC;
    using SolbeTec.Plugins.MiscPlugins;

    /// <summary>
    /// Static entry points for checking, opening and closing projects, plus process-wide settings
    /// and project events that other code reads.
    /// </summary>
    public partial class IDE
    {
        /// <summary>
        /// Returns true only when the file exists and its top-level JSON object has a
        /// "resourceVersion" key. A missing file gives false. Read or parse failures are logged and
        /// rethrown, so callers must catch them.
        /// </summary>
        public static bool CheckForNewProjectFormat(string _project)
        {
            if (File.Exists(_project))
            {
                try
                {
                    string text = File.ReadAllText(_project);
                    var parsedJObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(text);

                    // A file holding JSON null deserialises to a null dictionary, which the
                    // null-conditional turns into false instead of an exception.
                    return parsedJObject?.ContainsKey("resourceVersion") ?? false;
                }
                catch (Exception e)
                {
                    NorraVio.PrintException("Failure checking for new project format", e);
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs begin, load, then close-dialog on a fresh loader each call. Unlike the overload
        /// taking a conversion flag, this makes no extension, access or format checks.
        /// </summary>
        public static void OpenProject(string _path)
        {
            var projLoader = new ProjectLoadSave();

            projLoader.OnLoadProjectBegin(_path);
            projLoader.LoadProject_FromPath(_path);
            projLoader.CloseLoadProgressDialog();
        }

        static public bool FixRoomLayerSpacing = false;
        static public int Room_DefaultLayerDepthStep = 100;

        static public bool ProjectWasConverted = false;

        static public int GridXSpacing = 32;
        static public int GridYSpacing = 32;

#pragma warning disable
        /// <summary>
        /// ModelManager is given this same instance, so both fields refer to one manager until
        /// either is reassigned.
        /// </summary>
        static public MVC.ModelManager ms_ModelManager = new MVC.ModelManager();
        static public MVC.ModelManager ModelManager = ms_ModelManager;

        static public WeakEvent<Action> OnProjectClosed = new WeakEvent<Action>();
        static public WeakEvent<Action> OnProjectSaving = new WeakEvent<Action>();
        static public WeakEvent<Action<ProjectLoadedMessage>> OnProjectLoaded = new WeakEvent<Action<ProjectLoadedMessage>>();
#pragma warning restore

        /// <summary>
        /// Does nothing when no project is loaded. Otherwise the resource manager closes first,
        /// then the model manager, then registered models are cleared.
        /// </summary>
        static public void CloseMVCProject()
        {
            if (ResourceManager.IsProjectLoaded())
            {
                ResourceManager.CloseProject();
                ms_ModelManager.CloseProject();
                ModelBase.ClearRegisteredModels();
            }
        }

        /// <summary>
        /// Control function to determine whether the project file is accessible (Read/Write)
        /// 
        /// Callers of this function need to be aware that a partially initialised or broken project could exist still if this function 
        /// returns true. Returning true also does not guarantee that an operation on the project would not result in 
        /// UnauthorizedAccessException being raised regardless.
        /// </summary>
        /// <param name="_projectFilePath">Absolute path to project file (.yyp)</param>
        /// <returns>true if project is accessible, false otherwise</returns>
        static public bool CanAccessProject(string _projectFilePath)
        {
            // Each fallback probe below runs only while this is false, so the first readable file
            // ends the chain.
            bool canAccess = true;
            string projectDir = Path.GetDirectoryName(_projectFilePath);

            // try to access options --------------------------
            string projectOptionsPath = Path.Combine(projectDir, "options", "main", "options_main.yy");
            try
            {
                using (FileStream sources = new FileStream(projectOptionsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    canAccess = sources.CanRead;
                }
            }
            catch (Exception e)
            {
                // normally file existence would be checked first, this is just
                // a backup check if a file existence fails between here and earlier call
                if (e is UnauthorizedAccessException)
                {
                    NorraVio.PrintException("Cannot access project due to permissions.", e);
                    return false;     // cannot access because of permissions
                }

                // A missing file or folder is not fatal here; it drops through to the next probe
                // instead of returning.
                if ((e is FileNotFoundException) || (e is DirectoryNotFoundException))
                {
                    canAccess = false;  // continue, just not the current format (< V2 or something)
                }
                else
                {
                    NorraVio.PrintException("Error loading project.", e);
                    return false;       // cannot open project for other reason
                }
            }

            //------------------
            // options_main_inherited.yy (subtool exclusive)
            if (!canAccess)
            {
                try
                {
                    string inheritedOptionsPath = Path.Combine(projectDir, "options", "main", "inherited", "options_main.inherited.yy");

                    using (FileStream sources = new FileStream(inheritedOptionsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        canAccess = sources.CanRead;
                    }
                }
                catch (Exception e)
                {
                    // normally file existence would be checked first, this is just
                    // a backup check if a file existence fails between here and earlier call
                    if (e is UnauthorizedAccessException)
                    {
                        NorraVio.PrintException("Cannot access project due to permissions.", e);
                        return false;     // cannot access because of permissions
                    }

                    if ((e is FileNotFoundException) || (e is DirectoryNotFoundException))
                    {
                        canAccess = false;  // continue, just not the current format (< V2 or something)
                    }
                    else
                    {
                        NorraVio.PrintException("Error loading project.", e);
                        return false;       // cannot open project for other reason
                    }
                }
            }

            //-----------------
            // yymanifest.xml (GX.games exclusive)
            if (!canAccess)
            {
                // Last probe. A missing manifest counts as accessible, so a project with no
                // options file and no manifest still returns true. Unlike the earlier probes,
                // DirectoryNotFoundException is not excused here and returns false.
                string manifestXMLPath = Path.Combine(projectDir, "yymanifest.xml");
                try
                {
                    using (FileStream sources = new FileStream(manifestXMLPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        canAccess = sources.CanRead;
                    }
                }
                catch (Exception e)
                {
                    if (e is UnauthorizedAccessException)
                    {
                        NorraVio.PrintException("Cannot access project due to permissions.", e);
                        return false;     // cannot access because of permissions
                    }
                    else if (e is FileNotFoundException)
                    {
                        // do nothing, file may not always exist, if we haven't already found access to options_main.yy with the expectation of this class not being inaccesable due to failure to parse other files.
                        canAccess = true;
                    }
                    else
                    {
                        NorraVio.PrintException("Error loading project.", e);
                        return false;       // cannot open project for other reason
                    }
                }
            }
            return canAccess;
        }

        /// <summary>
        /// Returns true only after the project is handed to the loader. Non-.yyp paths,
        /// inaccessible folders and files already in the newest format all return false.
        /// </summary>
        static public bool OpenProject(string _projectFilePath, bool _bWasConverted = false)
        {
            // Set before any check, so it keeps the caller's value even when the open is rejected.
            ProjectWasConverted = _bWasConverted;
            // If the project does not have a YYP extension, reject it
            if (!FileAPIPath.HasExtension(_projectFilePath) || FileAPIPath.GetExtension(_projectFilePath).ToLower() != ".yyp")
            {
                Console.WriteLine("Project not a YYP: {0}", _projectFilePath);
                return false;
            }

            // perform operation to see if project/folder is writable
            bool success;
            bool canAccess = CanAccessProject(_projectFilePath);
            if (!canAccess)
            {
                return false;
            }

            bool newFormat;

            // Detect if project is a new version already
            try
            {
                // Errors from the format check are logged and turned into false here rather than
                // propagating.
                newFormat = CheckForNewProjectFormat(_projectFilePath);
            }
            catch (Exception ex)
            {
                NorraVio.PrintException("Error loading project.", ex);
                return false;
            }
            
            string projectRootPath = Path.GetDirectoryName(_projectFilePath);

            //------------------
            // options_main.yy
            success = false;
            // Repeats the access probes without the inherited-options step; a missing manifest
            // still counts as success below.
            try
            {
                string projectOptionsPath = Path.Combine(projectRootPath, "options", "main", "options_main.yy");
                using (FileStream sources = new FileStream(projectOptionsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    success = sources.CanRead;
                }
            }
            catch (Exception e)
            {
                // normally file existence would be checked first, this is just
                // a backup check if a file existence fails between here and earlier call
                if (e is UnauthorizedAccessException)
                {
                    NorraVio.PrintException("Cannot access project due to permissions.", e);
                    return false;     // cannot access because of permissions
                }
                
                if ((e is FileNotFoundException) || (e is DirectoryNotFoundException))
                {
                    success = false;  // continue, just not the current format (< V2 or something)
                }
                else
                {
                    NorraVio.PrintException("Error loading project.", e);
                    return false;       // cannot open project for other reason
                }
            }

            //-----------------
            // yymanifest.xml (GX.games exclusive)
            if (!success)
            {
                string manifestXMLPath = Path.Combine(projectRootPath, "yymanifest.xml");
                try
                {
                    using (FileStream sources = new FileStream(manifestXMLPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        success = sources.CanRead;
                    }
                }
                catch (Exception e)
                {
                    if (e is UnauthorizedAccessException)
                    {
                        NorraVio.PrintException("Cannot access project due to permissions.", e);
                        return false;     // cannot access because of permissions
                    }
                    else if (e is FileNotFoundException)
                    {
                        // do nothing, file may not always exist, if we haven't already found access to options_main.yy with the expectation of this class not being inaccesable due to failure to parse other files.
                        success = true;
                    }
                    else
                    {
                        NorraVio.PrintException("Error loading project.", e);
                        return false;       // cannot open project for other reason
                    }
                }
            }

            if (!success)
            {
                return false;
            }

            // If this is a new project then don't open it.
            if (newFormat)
            {
                Console.WriteLine("Already in newer format");
                return false;
            }
            
            var projLoader = new ProjectLoadSave();

            projLoader.OnLoadProjectBegin(_projectFilePath);
            projLoader.LoadProject_FromPath(_projectFilePath);
            projLoader.CloseLoadProgressDialog();

            return true;
        }
    }
}

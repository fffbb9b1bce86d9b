/*
 * Loads a project description and its per-resource files, then finishes the import by patching
 * references, choosing a game speed and adding compatibility scripts. LoadGMX reads the main file
 * and hands its text to ReadGMX. LoadAllResourceFiles numbers every non-config resource and reads
 * each resource file, passing results through ProcessResourceFileLoaded, which parses them
 * strictly in request order; config files are gathered by ReadConfigs and parsed together once all
 * have reported. Each parsed file goes to ResourceFileLoaded, which counts successes and failures
 * and calls LoadComplete when the total reaches m_ResourceFileCount. LoadComplete runs
 * PatchReferences, SetGameSpeed and AddCompatibilityScripts, which creates missing compatibility
 * scripts, the object-depth table and a notes resource holding the conversion log.
 */
using Core.CoreOS.FileAPI;
using GMTool;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common.Zip;
using SharpCompress.IO;
using SharpCompress.Readers;
using Newtonsoft.Json;
using System.Text.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GMX;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.TextEditor;

namespace SolbeTec.GMX
{
    public partial class GMXFile
    {
        /// <summary>
        /// Reads a single extension description file synchronously (wait blocks until the read
        /// finishes) and reports through _callback. It points gmxFile.m_GMXPath at the file's
        /// folder and replaces the static ObjectNames and ScriptNames lists, so names gathered by
        /// an earlier import are dropped.
        /// </summary>
        static public void LoadExtensionGMX(GMXFile gmxFile, string _extgmxFile, string _extensionName, GMXFile.ImportResultCallback _callback)
        {
            GMXExtension thisExtension = new GMXExtension();
            thisExtension.ResourceTreePath = "extensions";
            thisExtension.Name = _extensionName;
            gmxFile.m_GMXPath = FileAPIPath.GetDirectoryName(_extgmxFile);
            ObjectNames = new List<string>();
            ScriptNames = new List<string>();
            // Two extensions are stripped, so a path ending in "mylib.extension.gmx" gives
            // "mylib".
            thisExtension.ResourceFileName = FileAPIPath.GetFileNameWithoutExtension(FileAPIPath.GetFileNameWithoutExtension(_extgmxFile));
            FileSystem.ReadText(_extgmxFile, delegate (object _result, object _userData)
            {
                GMExtension_Controller extensionResource = null;
                // extensionResource is filled only if the handler registered here is called with a
                // GMExtension_Controller; otherwise the callback receives null as the controller.
                ResourceManager.OnAdd.DoOnce(delegate (ControllerBase _controller)
                {
                    extensionResource = _controller as GMExtension_Controller;
                });

                // No resource file path is passed, unlike the per-resource loads below. The
                // callback gets the parse result plus the extension's GMLReparsed flag.
                bool success = thisExtension.ReadFromFile((string)_result, null, gmxFile);
                _callback(success, extensionResource, thisExtension.GMLReparsed);
            }
            , delegate (global::Core.CoreOS.FileAPI.FileError _result, string __message, object _userData)
            {
                // A read failure reports failure with no controller and a false reparse flag.
                _callback(false, null, false);
            }).wait();
        }

        /// <summary>
        /// m_ResourceLists is indexed by the numeric value of eResourceType, one list per type.
        /// </summary>
        private IList<GMXResource> GetResourceList(eResourceType _type)
        {
            return m_ResourceLists[(int)_type];
        }

        /// <summary>
        /// Maps an object name to its index in the object list, with reserved values: "self" gives
        /// -1, "other" -2, and "&lt;undefined&gt;" or any unknown name -100. An empty name also
        /// ends as -100, because FindResourceIndex returns -1 for it.
        /// </summary>
        public int FindObject(string _name)
        {
            int res;
            switch (_name)
            {
                case "self":
                    res = -1;
                    break;
                case "other":
                    res = -2;
                    break;
                case "<undefined>":
                    res = -100;
                    break;
                default:
                    res = FindResourceIndex(_name, eResourceType.eObject);
                    if (res < 0)
                    {
                        res = -100;
                    }
                    break;
            }
            return res;
        }

        /// <summary>
        /// Resolves names through a per-type name-to-index map built from the resource list on the
        /// first call for that type and reused on later calls. Empty names and "&lt;undefined&gt;"
        /// return -1 without building the map or logging; other misses return -1 and print a
        /// message.
        /// </summary>
        public int FindResourceIndex(string _name, eResourceType _type)
        {
            if (_name.Length == 0 || _name.Equals("<undefined>"))
            {
                return -1;
            }
            Dictionary<string, int> map = m_ResourceIndexMaps[(int)_type];
            if (map == null)
            {
                IList<GMXResource> list = GetResourceList(_type);
                map = new Dictionary<string, int>(list.Count);
                m_ResourceIndexMaps[(int)_type] = map;
                // If two resources share a name, the later list position overwrites the earlier
                // one, so the last index wins.
                for (int i = 0; i < list.Count; ++i)
                {
                    map[list[i].Name] = i;
                }
            }
            int index;
            if (!map.TryGetValue(_name, out index))
            {
                index = -1;
                Console.WriteLine("Failed to find {0}:{1}", _type, _name);
            }
            return index;
        }

        /// <summary>
        /// Searches every type's list in list order and returns the first resource whose name
        /// matches exactly with case-sensitive Equals, or null if none does.
        /// </summary>
        internal GMXResource FindResourceByName(string _resourceName)
        {
            foreach (List<GMXResource> resList in m_ResourceLists)
            {
                GMXResource found = resList.FirstOrDefault(r => _resourceName.Equals(r.Name));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        #region Import-GMX
        /// <summary>
        /// Imports a project file synchronously; the return value is whatever ReadGMX reports.
        /// _destFilename sets ProjectName and ProjectBase, while m_GMXPath, the folder of the
        /// source file, is where resource files are read from later.
        /// </summary>
        public bool LoadGMX(string _fileName, string _destFilename)
        {
            ProjectName = FileAPIPath.GetFileName(_destFilename);
            ProjectBase = FileAPIPath.GetDirectoryName(_destFilename);

            // With ExtensionImport false, LoadComplete also runs SetGameSpeed and
            // CheckMVCVersions.
            ExtensionImport = false;

            Console.WriteLine("Import GMX :" + _fileName);
            Console.WriteLine("Dest folder: " + ProjectBase);
            m_GMXPath = FileAPIPath.GetDirectoryName(_fileName);

            bool success = false;
            FileSystem.ReadText(_fileName, delegate (object _result, object _userData)
            {
                success = ReadGMX((string)_result);
            }
            , delegate (global::Core.CoreOS.FileAPI.FileError _result, string __message, object _userData)
            {
                // On a read failure LoadComplete(false) still runs so listeners are notified, and
                // success stays false.
                LoadComplete(false);
            }).wait();

            return success;
        }

        /// <summary>
        /// Gives each non-config resource a 1-based ResourceIndex that runs on across all type
        /// lists in list order; for example a list of two followed by a list of three yields 1, 2,
        /// then 3, 4, 5. Config resources get no index here.
        /// </summary>
        private void LoadAllResourceFiles()
        {
            int resourceIndex = 1;
            m_loadedResourceFiles = new Dictionary<int, ResourceFile>();

            //create a index for this list so that importers can refer to it
            for (int i = 0; i < m_ResourceLists.Count; ++i)
            {
                if (i == (int)GMXFile.eResourceType.eConfig)
                {
                    continue;
                }

                foreach (GMXResource resource in m_ResourceLists[i])
                {
                    resource.ResourceIndex = resourceIndex++;
                }
            }

            // listIndex counts only resources actually requested, those with a file name, and
            // starts at 0 to match m_nextResourceID so ProcessResourceFileLoaded can drain them in
            // sequence without gaps.
            int listIndex = 0;
            m_nextResourceID = 0;
            IList<GMXResource> configList = GetResourceList(eResourceType.eConfig);
            for (int i = 0; i < m_ResourceLists.Count; ++i)
            {
                List<GMXResource> resList = m_ResourceLists[i];
                // The config list is handled as a whole by ReadConfigs, so its entries never take
                // a listIndex.
                if (resList == configList)
                {
                    ReadConfigs(resList);
                    continue;
                }
                foreach (var res in resList)
                {
                    string resFileName = res.ResourceFileName;
                    if (resFileName == null)
                    {
                        continue;
                    }
                    // GetResFileExt supplies the per-type suffix; the combined path is relative to
                    // m_GMXPath.
                    string resFilePath = resFileName + res.GetResFileExt();

                    FileSystem.ReadText(FileAPIPath.Combine(m_GMXPath, resFilePath),
                        delegate (object _result, object _userData)
                        {
                            // _userData carries the listIndex passed as the last argument of
                            // ReadText, so each result knows its place in the order.
                            ProcessResourceFileLoaded(res, (string)_result, (int)_userData);
                        }
                        , delegate (FileError _result, string _message, object _userData)
                        {
                            // A read error is passed on as null contents, which counts as a failed
                            // load and still lets the ordered queue move past this slot.
                            ProcessResourceFileLoaded(res, null, (int)_userData);
                        }
                        , 0, null, listIndex
                    ).wait();
                    ++listIndex;
                }
            }
        }

        /// <summary>
        /// Requests every config file and buffers the results; only when the last requested file
        /// reports are they parsed, in _resList order rather than arrival order. The lock
        /// serialises access to resultData if callbacks arrive on several threads. With three
        /// entries of which one has a null file name, requested is 2 and parsing starts on the
        /// second report; if no entry has a file name, nothing is parsed or counted.
        /// </summary>
        private void ReadConfigs(List<GMXResource> _resList)
        {
            var resultData = new Dictionary<GMXResource, string>();
            // Entries with a null file name are never requested, so they never report.
            int requested = _resList.Count(r => r.ResourceFileName != null);
            Action<GMXResource, string> resourceLoadComplete = (_res, _str) =>
            {
                lock (resultData)
                {
                    resultData.Add(_res, _str);
                    if (resultData.Count == requested)
                    {
                        foreach (var res in _resList)
                        {
                            if (res.ResourceFileName == null)
                            {
                                continue;
                            }
                            // Every entry with a file name is present here, because this block
                            // runs only after all requested files have reported.
                            var contents = resultData[res];
                            if (contents != null)
                            {
                                string resFilePath = (res.ResourceFileName + res.GetResFileExt());

                                // Null contents mark a failed read and go straight to the error
                                // count below without parsing.
                                bool success = res.ReadFromFile(contents, resFilePath, this);
                                ResourceFileLoaded(res, success);
                            }
                            else
                            {
                                ResourceFileLoaded(res, false);
                            }
                        }
                    }
                }
            };

            foreach (var res in _resList)
            {
                string resFileName = res.ResourceFileName;
                if (resFileName == null)
                {
                    continue;
                }
                string resFilePath = resFileName + res.GetResFileExt();

                FileSystem.ReadText(
                    FileAPIPath.Combine(m_GMXPath, resFilePath),
                    delegate (object _result, object _userData)
                    {
                        resourceLoadComplete(res, (string)_result);
                    }
                    , delegate (FileError _result, string _message, object _userData)
                    {
                        resourceLoadComplete(res, null);
                    }
                ).wait();
            }
        }

        /// <summary>
        /// Buffers each result under its request index in m_loadedResourceFiles, then parses
        /// entries for as long as the one numbered m_nextResourceID is present. If index 1 arrives
        /// first it waits; when 0 arrives, 0 and then 1 are parsed and m_nextResourceID becomes 2.
        /// </summary>
        private void ProcessResourceFileLoaded(GMXResource gmxRes, string contents, int resFileIndex)
        {
            m_loadedResourceFiles.Add(resFileIndex, new ResourceFile(gmxRes, contents));
            while (m_loadedResourceFiles.Count > 0)
            {
                ResourceFile resFile;
                if (!m_loadedResourceFiles.TryGetValue(m_nextResourceID, out resFile))
                {
                    break;
                }
                bool bSuccess = false;
                GMXResource currentRes = resFile.resource;
                // Null contents mean the read failed, so bSuccess stays false and the file is
                // counted as an error.
                if (resFile.xmlData != null)
                {
                    string resFilePath = (currentRes.ResourceFileName + currentRes.GetResFileExt());
                    bSuccess = currentRes.ReadFromFile(resFile.xmlData, resFilePath, this);
                }

                ResourceFileLoaded(currentRes, bSuccess);

                // Removing the entry before advancing keeps the buffer holding only results not
                // yet parsed, so the loop ends at the first missing index.
                m_loadedResourceFiles.Remove(m_nextResourceID);
                m_nextResourceID++;
            }
        }

        /// <summary>
        /// Tallies one finished file, raises OnLoadProgress with processed and expected counts, and
        /// calls LoadComplete once successes plus errors reach m_ResourceFileCount. LoadComplete
        /// receives true even when some files failed; the error count travels in LoadCompleteArgs.
        /// </summary>
        private void ResourceFileLoaded(GMXResource _res, bool _bSuccess)
        {
            if (_bSuccess)
            {
                m_FileLoadCount++;
            }
            else
            {
                m_FileErrorCount++;
                string resFilePath = (_res.ResourceFileName + _res.GetResFileExt());
                Console.WriteLine("Failed to load/parse resource file:{0}", resFilePath);
            }
            if (OnLoadProgress != null)
            {
                OnLoadProgress(this, new LoadProgressArgs(_res.ResourceFileName, m_FileLoadCount + m_FileErrorCount, m_ResourceFileCount));
            }
            if (m_FileLoadCount + m_FileErrorCount >= m_ResourceFileCount)
            {
                LoadComplete(true);
            }
        }

        /// <summary>
        /// Finalises a load. m_patchData is created if no earlier step built it, so its handler can
        /// be detached from ResourceManager.OnAdd before PatchReferences runs and m_patchData is
        /// cleared. Game speed and MVC version checks run only for successful non-extension loads,
        /// compatibility scripts are added for any successful load including extension imports, and
        /// OnLoadComplete is raised in every case.
        /// </summary>
        private void LoadComplete(bool _bSuccess)
        {
            if (m_patchData == null)
            {
                m_patchData = new GMXFile.PatchData();
                m_patchData.BuildResourceLists();
            }
            // Detaching the handler stops later resource additions from reaching this load's patch
            // data.
            ResourceManager.OnAdd.Remove(m_patchData.OnResourceAdded);

            PatchReferences();
            m_patchData = null;

            if (_bSuccess == true && ExtensionImport == false)
            {
                SetGameSpeed();
            }

            if (_bSuccess)
            {
                AddCompatibilityScripts(DefaultMacros.CompatibilityLibPath);
            }

            if (ExtensionImport == false)
            {
                if (_bSuccess == true)
                {
                    ResourceManager.CheckMVCVersions();
                }
            }

            if (OnLoadComplete != null)
            {
                LoadCompleteArgs args = new LoadCompleteArgs(_bSuccess, m_FileLoadCount, m_FileErrorCount);
                OnLoadComplete(this, args);
            }
        }

        /// <summary>
        /// Records the allowed room_speed from room files.
        /// The most frequent one will be used to set the Options main GameSpeed setting.
        /// </summary>
        internal void AddRoomSpeed(int _roomSpeed)
        {
            RoomSpeeds.Add(_roomSpeed);
        }

        /// <summary>
        /// Sets the first main-options controller's option_game_speed to the most frequent recorded
        /// room speed, ties going to the higher speed, and logs the choice. Nothing changes when
        /// there is no options controller or no speeds were recorded.
        /// </summary>
        private void SetGameSpeed()
        {
            List<GMMainOptions_Controller> rs = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
            if (rs != null && rs.Count > 0 && RoomSpeeds.Count > 0)
            {
                Dictionary<int, int> speedMap = new Dictionary<int, int>();
                foreach (int speed in RoomSpeeds)
                {
                    if (speedMap.ContainsKey(speed))
                    {
                        speedMap[speed]++;
                    }
                    else
                    {
                        speedMap.Add(speed, 1);
                    }
                }
                int maxCount = 0;
                int maxSpeed = 0;
                foreach (KeyValuePair<int, int> kvp in speedMap)
                {
                    var newSpeedOccursMoreOftenThanProvisional = kvp.Value > maxCount;
                    var newSpeedOccursAsOftenAsProvisional = kvp.Value == maxCount;
                    // The tie rule makes the result independent of dictionary order: for speeds
                    // 30, 60, 60, 30, 45, both 30 and 60 occur twice, and whichever is seen first,
                    // 60 ends selected.
                    if (newSpeedOccursMoreOftenThanProvisional || newSpeedOccursAsOftenAsProvisional && kvp.Key > maxSpeed )
                    {
                        maxCount = kvp.Value;
                        maxSpeed = kvp.Key;
                    }
                }

                rs[0].option_game_speed = maxSpeed;
                WriteLocalisedConversionLog("ConversionLog_GameSpeed", maxSpeed.ToString());
            }
        }

        /// <summary>
        /// Logs each imported script name that matches a built-in function, constant or variable of
        /// the code definitions; the names are only reported, not changed.
        /// </summary>
        private static void CheckImportedScriptNamesForClashes()
        {
            foreach (string scriptName in ScriptNames)
            {
                if (TextEditorManager.CodeDef.IsBuiltinFunction(scriptName) || TextEditorManager.CodeDef.IsBuiltinConstant(scriptName) || TextEditorManager.CodeDef.IsBuiltinVariable(scriptName))
                {
                    WriteLocalisedConversionLog("ConversionLog_ScriptNameInUse", scriptName);
                }
            }
        }

        /// <summary>
        /// Copies into the project every compatibility script that imported code references but the
        /// project lacks, reading them from a zip file or a folder of .gml files at
        /// CompatibilityDirectory. It then writes the object-depth table script and a notes
        /// resource holding the conversion log. Script lookup repeats in passes while the previous
        /// pass created anything.
        /// </summary>
        public static void AddCompatibilityScripts(string CompatibilityDirectory)
        {
            CheckImportedScriptNamesForClashes();
            // Holds the depth-table template; it stays empty when the source has no
            // __global_object_depths entry.
            string __globalObjectDepthContents = "";
            bool needsRedo = false;
            do
            {
                needsRedo = false;

                Dictionary<string, string> resolvedMap = new Dictionary<string, string>();

                List<KeyValuePair<string, string>> resolveList = new List<KeyValuePair<string, string>>();

                // Zip keys are entry paths inside the archive and folder keys are paths relative
                // to the folder; both keep subfolders, which later decide the resource path and
                // which init scripts apply.
                if (File.Exists(CompatibilityDirectory))//compatibility asset is a zip
                {
                    SharpCompress.Readers.ReaderOptions options = new SharpCompress.Readers.ReaderOptions { LookForHeader = true };

                    using (ZipArchive zipArchive = ZipArchive.Open(CompatibilityDirectory, options))
                    {
                        using (var stream = File.OpenRead(CompatibilityDirectory))
                        using (var archive = ArchiveFactory.Open(stream))
                        using (var reader = SharpCompress.Readers.ReaderFactory.Open(File.OpenRead(CompatibilityDirectory), options))
                        {
                            // __init_ entries go to resolveList whatever the references; other
                            // entries are taken only if References names them and no resource of
                            // that name exists yet.
                            while (reader.MoveToNextEntry())
                            {
                                if (!reader.Entry.IsDirectory)
                                {
                                    var output = new MemoryStream();
                                    reader.WriteEntryTo(output);
                                    string resourceFile = System.Text.Encoding.UTF8.GetString(output.ToArray());


                                    string resourceName = Path.GetFileNameWithoutExtension(reader.Entry.Key);
                                    if (resourceName == "__global_object_depths")
                                    {
                                        __globalObjectDepthContents = resourceFile;
                                    }
                                    else
                                    if (resourceName.StartsWith("__init_"))
                                    {
                                        resolveList.Add(new KeyValuePair<string, string>(reader.Entry.Key, resourceFile));
                                    }
                                    else
                                    if (References.ContainsKey(resourceName) == true && (ResourceManager.RetrieveResourceByName(resourceName) == null))
                                    {
                                        resourceFile = GML1XReparse(resourceFile, "compat script: " + resourceName, false, false);//This must remain here so that references are determined correctly
                                        resolvedMap.Add(reader.Entry.Key, resourceFile);

                                    }
                                }
                            }
                        }
                        //Fall out of the using will dispose, closing the file and any open streams.
                    }
                }
                else if (Directory.Exists(CompatibilityDirectory))//compatibility asset is a folder of flat .gml files
                {
                    // A __global_object_depths file supplies the template; if its read fails, the
                    // template falls back to a lone ${compatibilityObjectDepths} placeholder.
                    var matches = Directory.GetFiles(CompatibilityDirectory, "*.gml", SearchOption.AllDirectories);
                    foreach (string file in matches)
                    {
                        string resourceName = Path.GetFileNameWithoutExtension(file);
                        if (resourceName == "__global_object_depths")
                        {
                            string filecontents = "${compatibilityObjectDepths}";

                            SolbeTec.FileAPI.FileSystem.ReadText(file, delegate (object _result, object _userData)
                            {
                                filecontents = _result.ToString();
                            }, delegate (global::Core.CoreOS.FileAPI.FileError _result, string __message, object _userData)
                            {
                            }).wait();
                            __globalObjectDepthContents = filecontents;

                        }
                        if (References.ContainsKey(resourceName) == true || resourceName.StartsWith("__init_") == true)
                        {
                            if (ResourceManager.RetrieveResourceByName(resourceName) == null)
                            {
                                string filecontents = null;
                                SolbeTec.FileAPI.FileSystem.ReadText(file, delegate (object _result, object _userData)
                                {
                                    filecontents = _result.ToString();
                                }
                                , delegate (global::Core.CoreOS.FileAPI.FileError _result, string __message, object _userData)
                                {
                                }).wait();
                                if (resourceName.StartsWith("__init_") == true)
                                {
                                    // Substring drops the folder path and its separator: for
                                    // folder "compat" and file "compat/draw/x.gml" the key is
                                    // "draw/x.gml".
                                    resolveList.Add(new KeyValuePair<string, string>(file.Substring(CompatibilityDirectory.Length + 1), filecontents));
                                }
                                else
                                {
                                    // Empty or unreadable files are skipped, so a failed read adds
                                    // nothing to resolvedMap.
                                    if (!string.IsNullOrEmpty(filecontents))
                                    {
                                        filecontents = GML1XReparse(filecontents, "compat script: " + resourceName, false, false);//This must remain here so that references are determined correctly
                                        resolvedMap.Add(file.Substring(CompatibilityDirectory.Length + 1), filecontents);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    WriteLocalisedConversionLog("ConversionLog_CompatibilityMissing", CompatibilityDirectory);
                }

                // Init scripts are considered only when this pass found at least one script to
                // add.
                if (resolvedMap.Count > 0)
                {
                    string initScriptName = "";
                    string initScriptContents = "";

                    // Tracks the init script with the shortest key, which is the one nearest the
                    // root when names are similar; keys of 1024 characters or more are never
                    // chosen.
                    int minimumLen = 1024;
                    int init_count = 0;

                    foreach (var i in resolveList)
                    {
                        if (minimumLen > i.Key.Length)
                        {
                            minimumLen = i.Key.Length;
                            initScriptName = i.Key;
                            initScriptContents = i.Value;
                        }
                        // An init script is added only when some resolved script sits in the same
                        // folder, e.g. "draw/__init_draw.gml" is taken when "draw/draw_x.gml" is
                        // in resolvedMap.
                        string thisInitScriptPath = FileAPIPath.GetDirectoryName(i.Key);
                        bool foundMatch = false;
                        foreach (var j in resolvedMap)
                        {
                            //Search only matching sub-trees, otherwise we'll end up with many unused init's that become transitively included
                            if (thisInitScriptPath == FileAPIPath.GetDirectoryName(j.Key))
                            {
                                foundMatch = true;
                                break;
                            }
                        }

                        string resourceName = FileAPIPath.GetFileNameWithoutExtension(i.Key);

                        if (foundMatch && ResourceManager.RetrieveResourceByName(resourceName) == null)
                        {
                            string resourceFile = GML1XReparse(i.Value, "compat script: " + resourceName, false, false);//This must remain here so that references are determined correctly
                            resolvedMap.Add(i.Key, i.Value);
                            init_count++;
                        }
                    }

                    // If any folder init was added, the shortest-key init is added too, unless it
                    // exists as a resource or was added above. With "__init_global.gml" and
                    // "draw/__init_draw.gml", adding the draw init also brings in the global one.
                    if (init_count > 0)
                    {
                        string resourceName = FileAPIPath.GetFileNameWithoutExtension(initScriptName);
                        if (ResourceManager.RetrieveResourceByName(resourceName) == null && !resolvedMap.ContainsKey(initScriptName))//It must be here, and not already added
                        {
                            string resourceFile = GML1XReparse(initScriptContents, "compat script: " + resourceName, false, false);//This must remain here so that references are determined correctly
                            resolvedMap.Add(initScriptName, initScriptContents);
                        }
                    }

                    // Entries whose script already exists are collected only to be reported; the
                    // rest become new compatibility script resources.
                    Dictionary<string, string> resolvedMapAdmissable = new Dictionary<string, string>();

                    int id = 0;

                    foreach (var i in resolvedMap)
                    {
                        if (ResourceManager.RetrieveResourceByName(FileAPIPath.GetFileNameWithoutExtension(i.Key)) != null)
                        {
                            resolvedMapAdmissable.Add(i.Key, i.Value);
                            continue;
                        }

                        GMScript_Model newModel = IDE.ModelManager.CreateObject<GMScript_Model>("GMScript", new object[] { });

                        newModel.name = FileAPIPath.GetFileNameWithoutExtension(i.Key);
                        newModel.IsCompatibility = true;
                        // The resource goes under scripts/compatibility plus the key's subfolder,
                        // and ResourceImported gets an id that increases for each script created
                        // in this pass.
                        string resourcePath = FileAPIPath.Combine("scripts", "compatibility", FileAPIPath.GetDirectoryName(i.Key));

                        ResourceManager.ResourceImported(newModel, resourcePath, id);

                        id++;

                        SourceControlAction ica = new SourceControlAction("Compatibility: Copy to script resource", null);
                        string scriptPath = ResourceManager.GetScriptPath(newModel.id, "default", false);
                        string destinationResource = ResourceManager.GetConfigSavePath(newModel.id, scriptPath, true);

                        string directory = FileAPIPath.GetDirectoryName(destinationResource);
                        // The target folder is created in a separate action first when
                        // DirectoryExists reports anything other than NoError.
                        if (FileSystem.DirectoryExists(directory).wait() != FileError.NoError)
                        {
                            SourceControlAction dirAction = new SourceControlAction("Compatibility: Create script resource directory", null);
                            dirAction.AddDirectory(directory);
                            dirAction.End();
                        }
                        ica.AddNewTextFile(destinationResource, i.Value);
                        ica.End();



                        WriteLocalisedConversionLog("ConversionLog_CompatibilityScript", i.Key);

                        // Creating a script forces another pass over the source; scripts created
                        // now exist as resources then and are skipped, so the loop ends once a
                        // pass creates nothing.
                        needsRedo = true;
                    }

                    if (0 < resolvedMapAdmissable.Count)
                    {
                        foreach (var j in resolvedMapAdmissable)
                        {
                            StudioConsole.WriteLine("Compatibility Script already added: " + j.Key);
                        }
                    }
                }
            }
            while (needsRedo);

            // The depth table is written only when references to instance_create, object_get_depth
            // or object_set_depth were recorded. If a __global_object_depths script already
            // exists, its entries are kept and imported objects are numbered after them; otherwise
            // a new script is created starting at index 0.
            if (References.ContainsKey("instance_create") == true || References.ContainsKey("object_get_depth") == true || References.ContainsKey("object_set_depth") == true)
            {
                int startIndex = -1;
                StringBuilder sb = new StringBuilder();

                //Try to match an existing __global_object_depths for game projects as it could be modified
                GMScript_Controller existingCompatibility = ResourceManager.RetrieveResourceByName("__global_object_depths") as GMScript_Controller;
                System.Guid createdID = System.Guid.Empty;
                if (existingCompatibility != null)
                {
                    createdID = existingCompatibility.id;
                    // Only lines starting with the depths or names array prefix are copied,
                    // carriage returns trimmed, with names placed after a blank gap. startIndex
                    // becomes the entry count only when both counts match, e.g. 5 and 5 gives 5; a
                    // mismatch or an empty table logs an error and sets -1, which skips writing.
                    SolbeTec.FileAPI.FileSystem.ReadText(ResourceManager.GetScriptPath(existingCompatibility.id), delegate (object _result, object _userData)
                    {
                        string[] lines = (_result as string).Split('\n');
                        bool foundCompat = false;
                        int depthsRead = 0, namesRead = 0;

                        for (int i = 0; i < lines.Length; i++)
                        {
                            string line = lines[i];
                            if (line.StartsWith("global.__objectDepths[") == true)
                            {
                                sb.AppendLine(line.TrimEnd('\r'));
                                depthsRead++;
                            }
                            if (line.StartsWith("global.__objectNames[") == true)
                            {
                                if (foundCompat == false)
                                {
                                    foundCompat = true;
                                    sb.AppendLine();
                                    sb.AppendLine();
                                }
                                sb.AppendLine(line.TrimEnd('\r'));
                                namesRead++;
                            }
                        }
                        sb.AppendLine();
                        sb.AppendLine();
                        if (depthsRead == namesRead)
                        {
                            startIndex = depthsRead;

                        }
                        if (startIndex <= 0)
                        {
                            WriteLocalisedConversionLog("ConversionLog_UpdatedCompatibiltyScriptError", "__global_object_depths.gml");
                            startIndex = -1;
                        }

                    }
                    , null).wait();
                }
                else
                {
                    startIndex = 0;//first compat script gets written at location 0
                }
                //END: Try to match an existing __global_object_depths for game projects

                if (-1 < startIndex)
                {
                    // Depth and name entries share one index per object, counting up from
                    // startIndex in Objects order, so with startIndex 5 and two objects both
                    // tables get entries 5 and 6.
                    int objectsIndex = startIndex;
                    foreach (GMXObject obj in Objects)
                    {
                        sb.AppendFormat("global.__objectDepths[{0}] = {1}; // {2}", //Multilines
                        objectsIndex, obj.ImportedDepth, obj.Name);
                        sb.AppendLine();
                        objectsIndex++;
                    }

                    sb.AppendLine();
                    sb.AppendLine();
                    objectsIndex = startIndex;
                    foreach (GMXObject obj in Objects)
                    {
                        sb.AppendFormat("global.__objectNames[{0}] = \"{1}\";", //One Line
                        objectsIndex, obj.Name);
                        sb.AppendLine();
                        objectsIndex++;
                    }
                    // The accumulated text, earlier entries included, is registered as
                    // compatibilityObjectDepths and expanded into the template, so the whole table
                    // is regenerated.
                    MacroExpansion macro = new MacroExpansion();
                    macro.add("compatibilityObjectDepths", sb.ToString());
                    string expandedMacros = macro.expand(__globalObjectDepthContents, false);

                    // Only a fresh table needs a new script model; otherwise createdID already
                    // holds the existing script's id.
                    if (startIndex == 0)
                    {
                        GMScript_Model newModel = IDE.ModelManager.CreateObject<GMScript_Model>("GMScript");
                        newModel.IsCompatibility = true;
                        newModel.name = FileAPIPath.GetFileNameWithoutExtension("__global_object_depths.gml");
                        string location = FileAPIPath.Combine("scripts", "compatibility");
                        ResourceManager.ResourceImported(newModel, location, 0);
                        createdID = newModel.id;
                    }

                    SourceControlAction ica = new SourceControlAction("Compatibility: Create BuildDepths as script resource", null);
                    string scriptPath = ResourceManager.GetScriptPath(createdID, "default", false);
                    string destinationResource = ResourceManager.GetConfigSavePath(createdID, scriptPath, true);

                    string directory = FileAPIPath.GetDirectoryName(destinationResource);
                    if (FileSystem.DirectoryExists(directory).wait() != FileError.NoError)
                    {
                        SourceControlAction dirAction = new SourceControlAction("Compatibility: Create script resource directory", null);
                        dirAction.AddDirectory(directory);
                        dirAction.End();
                    }
                    // When the script already existed, this writes the regenerated table over its
                    // file.
                    ica.SaveTextFile(destinationResource, expandedMacros);

                    ica.End();

                    if (startIndex == 0)
                    {
                        WriteLocalisedConversionLog("ConversionLog_CompatibilityScript", "__global_object_depths.gml");
                    }
                    else if (0 < startIndex)
                        WriteLocalisedConversionLog("ConversionLog_UpdatedCompatibilityScript", "__global_object_depths.gml");
                }
            }

            // The conversion log is saved only when it has text left after trimming.
            string compatibilityLog = ConversionLog.ToString().Trim();

            if (string.IsNullOrEmpty(compatibilityLog) == false)
            {
                string conversionLogName = string.Empty;
                do
                {
                    // The name is a localised prefix plus a timestamp, regenerated until no
                    // resource has that name.
                    string dateTime = string.Format("{0:ddMMyy_Hmmssms}", DateTime.Now);
                    //needs to be unique
                    conversionLogName = Language.GetString("ConversionLog_FilenamePrefix") + dateTime;
                }
                while (ResourceManager.RetrieveResourceByName(conversionLogName) != null);
                GMNotes_Model createdAssetModel = IDE.ModelManager.CreateObject<GMNotes_Model>("GMNotes");
                createdAssetModel.name = conversionLogName;
                ResourceManager.AddResource(createdAssetModel, true);

                // The notes resource is appended to the first child folder named "notes" under the
                // Default view root by assigning a new children list and marking the folder dirty;
                // if no such folder exists, the resource is added without being placed in one.
                GMFolder_Controller notesRoot = ResourceManager.GetRootFolderByViewName("Default");
                if (notesRoot != null)
                {
                    foreach (System.Guid itemId in notesRoot.children)
                    {
                        GMFolder_Controller view = IDE.ms_ModelManager.FindObject<ModelBase>(itemId)?.controller as GMFolder_Controller;
                        if (view != null && view.folderName == "notes")
                        {
                            List<System.Guid> newChildren = new List<Guid>(view.children);
                            newChildren.Add(createdAssetModel.id);

                            view.children = newChildren;
                            view.SetDirty(true);
                            break;
                        }
                    }
                }

                // The report text is written to the notes path of the new resource, creating its
                // folder first if DirectoryExists reports an error.
                SourceControlAction ica = new SourceControlAction("Added compatibility report", null);
                string logPath = ResourceManager.GetNotesPath(createdAssetModel.id, null, false);
                string directory = FileAPIPath.GetDirectoryName(logPath);
                if (FileSystem.DirectoryExists(directory).wait() != FileError.NoError)
                {
                    SourceControlAction dirAction = new SourceControlAction("Added compatibility report directory", null);
                    dirAction.AddDirectory(directory);
                    dirAction.End();
                }
                ica.AddNewTextFile(logPath, compatibilityLog);
                ica.End();


            }
        }
        #endregion
    }
}

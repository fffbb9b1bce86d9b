/*
 * Fetches the list of project templates from the template service, keeps the last good response in
 * a local cache file, and tracks which template packages have already been downloaded. Initialise
 * starts two independent asynchronous jobs: reading the template list (from the network, or from
 * the cache as a fallback) and listing the files in the TemplateFiles cache folder.
 * UpdateLocalFiles matches the two results to set each item's local-file flags. OnTemplatesUpdated
 * tells listeners about changes. DownloadPackage and CancelDownload manage package downloads
 * through a static table of in-flight requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.StartScreen;

#nullable enable
internal class ProjectTemplateManager
{
    private List<TemplateProjectItem> m_templateItems = new List<TemplateProjectItem>();

    /// <summary>
    /// Raised with true after a new template list has been parsed, and with false when only the
    /// local-file flags of the existing items have changed.
    /// </summary>
    public WeakEventStruct<TemplateUpdateCallback> OnTemplatesUpdated = new WeakEventStruct<TemplateUpdateCallback>();

    private const     string                      kTemplatesJsonFile = @"project_templates.json";
    /// <summary>
    /// Bare file names, without folders, from the TemplateFiles cache folder. It stays null until
    /// the folder listing finishes, and UpdateLocalFiles treats null as not ready yet.
    /// </summary>
    private           string[]?                   m_templateDirFilenames;
    /// <summary>
    /// Maps the URL the caller passed, without any session parameter, to the HTTP request id. It is
    /// static, so every instance shares one table of in-flight downloads.
    /// </summary>
    private static    Dictionary<string, int>     m_activeDownloads = new Dictionary<string, int>();
    
    public List<TemplateProjectItem> GetTemplateItems()
    {
        return m_templateItems;
    }

    public void Initialise()
    {
        // Retrieve the latest project template information from GMIO
        if (HttpUtil.CheckForInternetConnection())
        {
            // The response is written to the cache only when it parses successfully, so a bad
            // reply never replaces the last good cached copy. A failed request falls back to that
            // cached copy.
            HttpUtil.Get(MacroExpansion.Expand("${gm_io_api}/api/gamemaker/project-templates"), (_bSuccess, _response) =>
            {
                if (_bSuccess)
                {
                    if (ParseTemplateData(_response))
                    {
                        // Save the updated template info for next time
                        FileSystem.WriteText(FileAPIPath.Combine(SSDownloadCache.GetCacheDir(), kTemplatesJsonFile), _response, eFileMode.Create);
                    }
                }
                else
                {
                    Log.WriteLine(eLog.Error, "Failed to retrieve project template list: {0}", _response);
                    // Load from the cached data, if we have any
                    LoadCachedTemplateData();
                }
            });
        }
        else
        {
            // Load from the cached data, if we have any
            LoadCachedTemplateData();
        }
        
        // Check what we have previously downloaded
        FileSystem.GetFiles(SSDownloadCache.GetCacheDir("TemplateFiles"), "*.*", SearchOption.TopDirectoryOnly, 
                            (_result, _userData) =>
                            {
                                // Just store the filenames so we can check for cached files
                                var files = (string[])_result;
                                // Only names are kept so they can be compared directly with
                                // TemplateProjectItem.GetLocalFilename.
                                m_templateDirFilenames = files.Select(_path => FileAPIPath.GetFileName(_path)).ToArray();
                                // Check for newly invalidated downloads
                                if (UpdateLocalFiles())
                                {
                                    OnTemplatesUpdated.Throw(false);
                                }
                            },
                            (_, _message, _userData) =>
                            {
                                // Not long and scary - this happens on first run...
                                Log.WriteLine(eLog.Warn, "StartScreen: failed to enumerate downloaded template projects: {0}", _message);
                            });
    }

    private void LoadCachedTemplateData(string? _filePath = null)
    {
        // With no path given, this reads the same cache file that Initialise writes after a
        // successful fetch.
        FileSystem.ReadText(_filePath ?? FileAPIPath.Combine(SSDownloadCache.GetCacheDir()!, kTemplatesJsonFile),
                            (_result, _ud) =>
                            {
                                if (_result is string storedData)
                                    ParseTemplateData(storedData);
                            });
    }

    private bool ParseTemplateData(string _json)
    {
        if (string.IsNullOrEmpty(_json))
            return false;
        
        bool bSuccess = true;
        try
        {
            // If deserialising or projecting throws, for example on malformed JSON, the exception
            // is caught below before m_templateItems is assigned, so the previous list is kept.
            var json = JsonConvert.DeserializeObject<TemplateProjectsJSON>(_json);
            TemplateProjectData[] templateData = json.data.Select(_item => _item.attributes).ToArray();
            
            // The whole list is replaced by new items. The event is then raised with true even
            // when none of the local-file flags changed.
            m_templateItems = templateData.Select(_item => new TemplateProjectItem(_item)).ToList();
            UpdateLocalFiles();
            OnTemplatesUpdated.Throw(true);
        }
        catch (Exception e)
        {
            Log.WriteLine(eLog.Error, "StartScreen:Error deserialising templateData: {0}", e.Message);
            bSuccess = false;
        }

        return bSuccess;
    }

    private bool UpdateLocalFiles()
    {
        // This returns false until both the folder listing and a non-empty template list are
        // available.
        if (m_templateDirFilenames == null || m_templateItems == null || !m_templateItems.Any())
            return false;
            
        bool bUpdated = false;
        foreach (var item in m_templateItems)
        {
            // The match is an exact, case-sensitive comparison of the item's cache file name with
            // each listed name.
            string? ourZipFname = Array.Find(m_templateDirFilenames, _fname => _fname == item.GetLocalFilename(eProjectScriptType.GML));
            string? ourDndZipFname = Array.Find(m_templateDirFilenames, _fname => _fname == item.GetLocalFilename(eProjectScriptType.DnD));
            // The |= collects a change from any item. SetHasLocalFile reports true only when the
            // item's combined HasLocalFile value flips.
            bUpdated |= item.SetHasLocalFile(eProjectScriptType.GML, ourZipFname != null);
            bUpdated |= item.SetHasLocalFile(eProjectScriptType.DnD, ourDndZipFname != null);
        }
        
        return bUpdated;
    }

    public void CancelDownload(string _downloadUrl)
    {
        // Nothing happens for a URL that is not being downloaded. The entry is removed before the
        // request is cancelled.
        if (m_activeDownloads.TryGetValue(_downloadUrl, out var requestId))
        {
            m_activeDownloads.Remove(_downloadUrl);
            HttpUtil.CancelHttpDownload(requestId);
        }
    }

    public delegate void DownloadProgress(float _progress);
    public enum eResult
    {
        Success,        // Download succeeded and file is ready to go
        Cancelled,      // Download cancelled
        Failed          // Download failed
    };

    public delegate void DownloadResult(eResult _result, string? _msg);

    public delegate void TemplateUpdateCallback(bool _newList);

    private static bool IsTemplateServiceUrl(string _url)
    {
        return Uri.TryCreate(_url, UriKind.Absolute, out var target)
            && Uri.TryCreate(MacroExpansion.Expand("${gm_io_api}"), UriKind.Absolute, out var service)
            && Uri.Compare(target, service, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }
    
    public bool DownloadPackage(string _downloadUrl, string _localFile, DownloadProgress _progressCB, DownloadResult _resultCB)
    {
        if (string.IsNullOrEmpty(_downloadUrl) || String.IsNullOrEmpty(_localFile))
        {
            return false;
        }
        
        // session token appended to identify the logged-in user to the template service
        string downloadUrl = _downloadUrl;
        // The session token is added only for the template service's own host. Other hosts get the
        // URL unchanged.
        if (IsTemplateServiceUrl(_downloadUrl))
        {
            downloadUrl = $"{_downloadUrl}&session={IDE.CurrentUser.SessionToken}";
        }
        
        // We may already be downloading, in which case we don't start again
        if (m_activeDownloads.TryGetValue(_downloadUrl, out int idExisting))
        {
            Console.WriteLine("Already downloading {0}", _downloadUrl);            
            return false;
        }

        // Download the zip into memory and store it on disk
        int id = HttpUtil.HttpDownloadFile(downloadUrl, (_success, _response, _data) =>
        {
            // Downloaded this file
            m_activeDownloads.Remove(_downloadUrl);

            if (_success)
            {
                if (_data != null)
                {
                    // When data is present, _response holds a file path and is used here only for
                    // logging.
                    string filePath = _response!;
                    Console.WriteLine("Downloaded file:{0}", filePath);

                    // Ensure dir is created
                    string fileDir = FileAPIPath.GetDirectoryName(_localFile);
                    if (!FileIO.CheckFolderExists(fileDir))
                    {
                        FileIO.CreateFolder(fileDir);
                    }
                    // The write runs asynchronously. Success reports the destination path to the
                    // caller, and a write error is reported as Failed with no message.
                    FileSystem.WriteBinary(_localFile, _data, (_result, _userData) =>
                    {
                        _resultCB(eResult.Success, _localFile);
                    }, (_result, _message, _userData) =>
                    {
                        Log.WriteLine(eLog.Info, _message);
                        _resultCB(eResult.Failed, null);
                    });
                }
                else
                {
                    // Cancelled?
                    if (_response == "cancelled")
                    {
                        _resultCB(eResult.Cancelled, _response);                    
                    }
                    else
                    {
                        string error = _response!;
                        _resultCB(eResult.Failed, error);
                    }
                }
            }
            else
            {
                Log.WriteLine(eLog.Error, "download failed for {0}", _downloadUrl);
                Log.WriteLine(eLog.Error, _response!);
                _resultCB(eResult.Failed, null);
            }
        },
        (_progressPC) =>
        {
            // Progress comes in as a percentage and is passed on as a fraction, so 50 becomes 0.5.
            _progressCB(_progressPC * 0.01f);
        });

        // Track this active download
        m_activeDownloads[_downloadUrl] = id;
        
        return true;
    }
}

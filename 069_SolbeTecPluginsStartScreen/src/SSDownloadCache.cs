/*
 * Keeps a disk cache of URL-fetched files under a StartPage folder in the system cache directory,
 * with one subfolder per content kind. GetFile and GetImageFile map a URL to a cache path. If the
 * file is already on disk they return it; otherwise they start one download per URL and attach
 * later requests for the same URL to the download in flight. Results arrive through a callback
 * that gets the local path, or null on any failure. RemovedUnusedFiles deletes files in one cache
 * folder whose names are missing from a given list. m_activeDownloads is the static state that
 * links requests to downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Core.CoreOS.FileAPI;
using SolbeTec;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using String = System.String;
using FileAPI = SolbeTec.FileAPI;
using FileIO = SolbeTec.Resources.FileIO;

namespace SolbeTec.Plugins.StartScreen
{
    internal static class SSDownloadCache
    {
        public const string kBannerCache = "Banner";
        public const string kMediaCache = "Media";
        public const string kTemplateImageCache = "TemplateImages";
        public const string kTemplatePackageCache = "TemplateFiles";
        public const string kCacheRoot = "${system_cache_directory}";

        /// <summary>
        /// Maps each URL to its download in progress. The Download constructor adds the entry, and
        /// it is removed before any completion callback runs.
        /// </summary>
        private static Dictionary<string,Download> m_activeDownloads = new Dictionary<string, Download>();

        /// <summary>
        /// For example, "Media" gives &lt;expanded cache root&gt;/StartPage/Media, and null gives
        /// the StartPage folder itself.
        /// </summary>
        public static string GetCacheDir(string _folder = null)
        {
            if (_folder != null)
                return FileAPIPath.Combine(MacroExpansion.Expand(kCacheRoot), "StartPage", _folder);
            else
                return FileAPIPath.Combine(MacroExpansion.Expand(kCacheRoot), "StartPage");
        }

        /// <summary>
        /// Prefers the query's package_id plus its version, with dots turned into underscores. For
        /// example, ?package_id=abc&amp;version=1.2.3 gives "abc_1_2_3". Otherwise, or if parsing
        /// throws, it uses the last segment after splitting on '/' and '\'. Invalid filename
        /// characters are stripped, and _ext is appended as given.
        /// </summary>
        public static string UrlToFilename(string _url, string _ext = null)
        {
            if (String.IsNullOrEmpty(_url)) return null;

            string[] parts = _url.Split('\\', '/');

            // look for package_id and version info - we want these to be the filename
            string cacheName = null;
            try
            {
                Uri url = new Uri(_url);
                if (! String.IsNullOrEmpty(url.Query))
                {
                    // version is read only when package_id is present; a version on its own is
                    // ignored.
                    var queryDict = EvdaRenHttpUtility.ParseQueryString(url.Query);
                    string packageId;
                    if (queryDict.TryGetValue("package_id", out packageId))
                    {
                        cacheName = packageId;
                        string version;
                        if (queryDict.TryGetValue("version", out version))
                        {
                            cacheName += "_" + version.Replace('.', '_');
                        }

                        cacheName = string.Concat(cacheName.Split(FileAPIPath.GetInvalidFileNameChars()));
                        // A name of "." or ".." would point at a directory, so the code falls back
                        // to the last path segment.
                        if (cacheName == "." || cacheName == "..")
                            cacheName = null;
                    }
                }
            }
            catch (Exception)
            {
                cacheName = null;
            }

            // A URL that ends in a slash has an empty last segment, so the result is empty or just
            // the extension.
            if (string.IsNullOrEmpty(cacheName))
                cacheName = string.Concat(parts.Last().Split(FileAPIPath.GetInvalidFileNameChars()));

            if (_ext != null)
                cacheName += _ext;

            return cacheName;
        }

        /// <summary>
        /// A null or empty URL returns null, which GetFile reports through its callback.
        /// </summary>
        public static string UrlToCacheFile(string _url, string _cacheFolder, string _ext = null)
        {
            if (String.IsNullOrEmpty(_url)) return null;

            string cacheName = UrlToFilename(_url, _ext);

            return FileAPIPath.Combine( GetCacheDir(_cacheFolder), cacheName );
        }

        /// <summary>
        /// Each of the four subfolders is checked and created on its own, so existing folders are
        /// left untouched.
        /// </summary>
        public static void CreateCacheFolders()
        {
            string dir = GetCacheDir(kMediaCache);
            if (! FileIO.CheckFolderExists(dir))
            {
                // Create folder
                FileIO.CreateFolder(dir);
            }

            dir = GetCacheDir(kTemplateImageCache);
            if (!FileIO.CheckFolderExists(dir))
            {
                // Create folder
                FileIO.CreateFolder(dir);
            }

            dir = GetCacheDir(kTemplatePackageCache);
            if (!FileIO.CheckFolderExists(dir))
            {
                // Create folder
                FileIO.CreateFolder(dir);
            }

            dir = GetCacheDir(kBannerCache);
            if (!FileIO.CheckFolderExists(dir))
            {
	            // Create folder
	            FileIO.CreateFolder(dir);
            }
        }

        /// <summary>
        /// A null filename means the file could not be found or fetched.
        /// </summary>
        public delegate void GetFileResult(String _filename);


        public static void GetImageFile(String _url, String _cacheFolder, GetFileResult _resultCB)
        {
            GetFile(_url, _cacheFolder, ".png", _resultCB);
        }

        public static void GetFile(String _url, String _cacheFolder, GetFileResult _resultCB)
        {
            GetFile(_url, _cacheFolder, null, _resultCB);
        }

        /// <summary>
        /// Every path ends in exactly one call to _resultCB: null for a bad URL or a failed check,
        /// the path when the file is cached, or the download's result.
        /// </summary>
        private static void GetFile(string _url, string _cacheFolder, string _ext, GetFileResult _resultCB)
        {
            string filename = UrlToCacheFile(_url, _cacheFolder, _ext);
            if (filename == null)
            {
                _resultCB(null);
                return;
            }

            FileAPI.FileSystem.FileExists(filename, (_result, _data) =>
            {
                if ( (FileError)_result == FileError.NoError)
                {
                    _resultCB(filename);
                    return;
                }
                
                // File doesn't exist; download it if we're not already downloading it
                Download inprogressDownload;
                // Requests are matched by URL, not by cache filename, and a late request joins the
                // existing download's OnComplete event.
                if (m_activeDownloads.TryGetValue(_url, out inprogressDownload))
                {
                    // It's already being downloaded - hook it to call back
                    inprogressDownload.OnComplete += _resultCB;
                }
                else
                {
                    // Start it off..
                    new Download(_url, filename, _resultCB);
                }
            },
            (_result, _message, _userData) =>
            {
                _resultCB(null);
            });
        }

        /// <summary>
        /// Compares bare file names, so _usedFilenames must hold names without directories, such as
        /// those from UrlToFilename. The comparison is case-sensitive string equality, and deletes
        /// are fired without result callbacks.
        /// </summary>
        public static void RemovedUnusedFiles(String _cacheFolder, List<String> _usedFilenames)
        {
	        String dir = GetCacheDir(_cacheFolder);
            FileAPI.FileSystem.GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly, (_o, _userData) =>
            {
	            List<String> allFilenames = ((string[])_o).Select((_filepath)=> FileAPIPath.GetFileName(_filepath)).ToList(); // ignore path to just get filenames

	            foreach (string toRemove in allFilenames.Except( _usedFilenames ).ToList() )
	            {
		            var filepath = FileAPIPath.Combine(dir, toRemove);
		            Console.WriteLine("removing old file: {0}", filepath);
		            FileAPI.FileSystem.DeleteFile(filepath, null, null);
	            }
	            
            }, null);
        }


        /// <summary>
        /// Creating a Download registers it and starts the transfer. The registry entry is removed
        /// before OnComplete fires, so a request made during a callback starts a new download.
        /// </summary>
        private class Download
        {
            public string url;
            public string localFile; 
            public event SSDownloadCache.GetFileResult OnComplete;

            public Download(string _url, string _localFile, GetFileResult _result)
            {
                url = _url;
                localFile = _localFile;
                OnComplete += _result;

                m_activeDownloads.Add(url, this);

                DownloadFile(_success =>
                {
                    m_activeDownloads.Remove(url);
                    // A failed download reports null to every attached callback, and the handler
                    // list is then cleared to release them.
                    OnComplete(_success ? localFile : null);

                    OnComplete = null;
                });
            }

            /// <summary>
            /// Calls _resultCB once with true only after the data is written to localFile. When the
            /// user is offline it reports false immediately, on the calling path.
            /// </summary>
            private void DownloadFile(Action<bool> _resultCB)
            {
                if (IDE.CurrentUser.Offline)
                {
                    // Don't try and download when offline
                    _resultCB(false);
                    return;
                }

                try
                {
                    // Try and download it from the server
                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadDataCompleted += (_sender, _args) =>
                        {
                            try
                            {
                                // Result handling is deferred to one post-input pass of the window
                                // manager, so the write and the callbacks run there.
                                WindowManager.OnPostInput.DoOnce(() => {

                                    // An error, a cancellation, or null or empty data all count as
                                    // failure, and nothing is written.
                                    if (_args.Error != null || _args.Cancelled || _args.Result == null || _args.Result.Length == 0)
                                    {
                                        _resultCB(false);
                                    }
                                    else
                                    {
                                        // Save it
                                        FileAPI.FileSystem.WriteBinary(localFile, _args.Result,
                                                     (_result, _data) =>
                                                     {
	                                                     _resultCB(true);
                                                     },
                                                     (_result, _message, _userData) =>
                                                     {
	                                                     Log.WriteLine(eLog.cloud, _message);
	                                                     _resultCB(false);
                                                     });
                                    }
                                });
                            }
                            catch (Exception _e)
                            {
                                WindowManager.OnPostInput.DoOnce(() =>
                                                       {
                                                           Console.WriteLine("DownloadFile: " + _e.Message);
                                                           _resultCB(false);
                                                       });
                            }
                        };

                        wc.DownloadDataAsync(new Uri(url));
                    }
                }
                catch (Exception _e)
                {
                    Console.WriteLine("DownloadFile: " + _e.Message);
                    _resultCB(false);
                }
            }
        }
    }
}

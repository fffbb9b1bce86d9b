/*
 * Builds and checks a package manifest: an XML "files" root that lists each package file with its
 * MD5, optionally followed by a Signature and a PublicKey. CreateManifest reads an optional PEM
 * text, then runs a job queue that lists every file under the directory, hashes each one and
 * writes the manifest, signing the filename/MD5 text when PEM text was read. VerifyManifest loads
 * the manifest, falling back to subdirectories one level down, and checks the signature unless a
 * missing manifest is allowed. It then queues file listing and MD5 comparison, and reports the
 * outcome through the result and progress callbacks it stored. Both paths share the instance
 * fields for the directory and the file lists, so each run overwrites the lists of the previous
 * one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using System.Security.Cryptography;
using System.Xml;
using System.Linq;

namespace SolbeTec.Plugins.MiscPlugins.MarketplacePackage
{
    class PackageManifest
    {
        /// <summary>
        /// One manifest row: a path relative to the manifest directory, and its hash. Hashes
        /// computed here are uppercase hex; hashes read from XML are compared ignoring case.
        /// </summary>
        private class ManifestEntry
        {
            public string md5;
            public string filename;
            public ManifestEntry() { }
            public ManifestEntry(string _filename, string _md5)
            {
                filename = _filename;
                md5 = _md5;
            }
        }

        /// <summary>
        /// Written into the manifest directory by WriteManifest. It is dropped from the hashed list
        /// in Md5PackageFiles and left out of the counts in VerifyMd5, because it cannot hold its
        /// own hash.
        /// </summary>
        internal const string kManifestFile = "yymanifest.xml";

        /// <summary>
        /// Filled from disk by EnumeratePackageFiles; it holds no hashes during verification.
        /// </summary>
        private List<ManifestEntry> m_packageFiles;
        /// <summary>
        /// Filled from the XML by VerifyManifest. VerifySignature and VerifyMd5 read it in document
        /// order.
        /// </summary>
        private List<ManifestEntry> m_manifestFiles;
        /// <summary>
        /// Root for every relative filename. EnumeratePackageFiles strips Length + 1 characters
        /// from each path, so this must not end with a separator.
        /// </summary>
        private string m_manifestDir;

        private string m_pemText;

        /// <summary>
        /// Set true only when the manifest was found in a subdirectory; it lets .gmx hash
        /// mismatches pass in VerifyMd5.
        /// </summary>
        private bool m_allowInvalidGmxMd5;

        /// <summary>
        /// Kept as fields because Md5Result and VerifyMd5 run later from the job queue and have no
        /// other way to reach the caller.
        /// </summary>
        private JobResultCallback m_resultCallback;
        private JobProgressCallback m_progressCallback;

        /// <summary>
        /// When _bAllowMissingManifest is true, a manifest that cannot be found reports success and
        /// the signature check is skipped. A root other than a single "files" element reports
        /// failure.
        /// </summary>
        public void VerifyManifest(string _filename, string _filePath, bool _bAllowMissingManifest, JobResultCallback _result, JobProgressCallback _progress)
        {
            m_resultCallback = _result;
            m_progressCallback = _progress;
            m_allowInvalidGmxMd5 = false;

            XmlDocument xmlDoc = null;
            string xmlFile = FileAPIPath.Combine(_filePath, _filename);
            // wait() blocks until the read finishes, so xmlDoc is set before it is used below.
            FileError res = FileSystem.ReadXML(xmlFile, (_o, _d) =>
            {
                xmlDoc = _o as XmlDocument;
            }, null).wait();

            if (res != FileError.OK)
            {
                Log.WriteLine(eLog.Default, "Error reading manifest file:{0}", xmlFile);
            
                // Is it one directory deep? Some users have a parent directory from the zip file!)
                FileSystem.GetDirectoryEntries(_filePath, (_r, _u) =>
                {
                    var entries = (_r as string[]);
                    // The loop stops at the first subdirectory whose manifest reads successfully,
                    // leaving xmlFile, xmlDoc and res holding that directory's values.
                    foreach (var entry in entries)
                    {
                        if (System.IO.File.GetAttributes(entry).HasFlag(System.IO.FileAttributes.Directory))
                        {
                            xmlFile = FileAPIPath.Combine(entry, _filename);
                            res = FileSystem.ReadXML(xmlFile, (_o, _d) =>
                            {
                                xmlDoc = _o as XmlDocument;
                            }, null).wait();

                            if (res == FileError.OK)
                            {
                                // Allow invalid gmx md5s when manually loading this way, as migration may cause these to differ.
                                m_allowInvalidGmxMd5 = true;
                                break;
                            }
                        }
                    }
                }, null).wait();

                if (res != FileError.OK)
                {
                    if(_bAllowMissingManifest)
                    {
                        _result(true, null);
                    }
                    else
                    {
                        _result(false, null);
                    }

                    return;
                }
            }

            // SelectNodes on the document node matches only a root element named "files". Any
            // other root gives a count of 0 and a failed result.
            XmlNodeList xRoot = xmlDoc.SelectNodes("files");
            if (xRoot.Count != 1)
            {
                _result(false, null);
                return;
            }
            XmlNodeList xFileNames = xRoot.Item(0).ChildNodes;
            string signature = string.Empty;
            string publicKey = string.Empty;

            m_manifestFiles = new List<ManifestEntry>();
            // Children are read in document order, and unknown element names are ignored. If
            // Signature or PublicKey repeats, the last one is kept.
            foreach (XmlNode cur in xFileNames)
            {
                string name = cur.Name;
                switch (name)
                {
                    case "file":
                        {
                            string filename = cur.InnerText;
                            string md5 = cur.Attributes["md5"].Value;
                            m_manifestFiles.Add(new ManifestEntry(filename, md5));
                        }
                        break;
                    case "Signature":
                        {
                            signature = cur.InnerText;
                        }
                        break;
                    case "PublicKey":
                        {
                            publicKey = cur.InnerText;
                        }
                        break;
                }
            }

            if (!_bAllowMissingManifest)
            {
                if (!VerifySignature(signature, publicKey))
                {
                    Log.WriteLine(eLog.Default, "Failed to verify manifest signature {0}", _filename);
                    _result(false, null);
                    return;
                }
            }

            var queue = new JobQueue();

            // Separators are normalised and one trailing slash is removed. For example, "C:\pkg\"
            // becomes "C:/pkg".
            m_manifestDir = _filePath.Replace('\\', '/');
            if (m_manifestDir.EndsWith("/")) { m_manifestDir = m_manifestDir.Substring(0, m_manifestDir.Length-1); }

            // EnumeratePackageFiles is added first because VerifyMd5 reads the m_packageFiles list
            // it builds.
            queue.AddJob("EnumerateFiles", EnumeratePackageFiles);
            queue.AddJob("VerifyMD5", VerifyMd5);
            queue.Run(Md5Result, null);
        }

        /// <summary>
        /// On failure the job's data is passed on so the caller sees the error; on success the data
        /// is dropped.
        /// </summary>
        private void Md5Result(bool _bSuccess, object _ud)
        {
            if (!_bSuccess) {
                m_resultCallback(false, _ud);
                return;
            }

            m_resultCallback(true, null);
        }

        /// <summary>
        /// _directory goes through macro expansion first. An empty or whitespace _pemFile produces
        /// an unsigned manifest, while a PEM file that cannot be read fails before any job runs.
        /// </summary>
        public void CreateManifest(string _directory, string _pemFile, string _passPhrase, JobResultCallback _result, JobProgressCallback _progress)
        {
            m_manifestDir = MacroExpansion.Expand(_directory);
            m_pemText = null;
            if (!string.IsNullOrWhiteSpace(_pemFile))
            {
                FileSystem.ReadText(_pemFile, (_res, _ud) =>
                {
                    m_pemText = _res as string;
                }, null).wait();

                if(m_pemText == null)
                {
                    Log.WriteLine(eLog.Default, "failed to read certificate file:{0}", _pemFile);
                    _result(false, null);
                    return;
                }
            }

            var queue = new JobQueue();
            queue.AddJob("EnumeratePackageFiles", EnumeratePackageFiles);
            queue.AddJob("Md5PackageFiles", Md5PackageFiles);
            // The lambda binds the PEM text and passphrase so that WriteManifest fits the queue's
            // one-callback job signature.
            queue.AddJob("WriteManifest", _r =>
            {
                WriteManifest(m_pemText, _passPhrase, _r);
            });

            queue.Run((bool _bSuccess, object _res) =>
            {
                _result(_bSuccess, _res);
            }, 
            (float _progressPercent) =>
            {
                _progress?.Invoke(_progressPercent);
            });

        }

        /// <summary>
        /// Lists all files recursively as paths relative to m_manifestDir. For example, with
        /// m_manifestDir "/pkg", the path "/pkg/sprites/a.png" is stored as "sprites/a.png". The
        /// ".dropbox.device" file is deleted first so it is not listed.
        /// </summary>
        private void EnumeratePackageFiles(JobResultCallback _result)
        {
            m_packageFiles = new List<ManifestEntry>();

            //delete manifestDir/.dropbox.device;
            System.IO.File.Delete(FileAPIPath.Combine(m_manifestDir, ".dropbox.device"));

            // Recursively enumerate package files.
            FileSystem.GetFiles(m_manifestDir, "*.*", System.IO.SearchOption.AllDirectories, (_res, _ud) =>
            {
                string[] files = _res as string[];
                foreach (string path in files)
                {
                    ManifestEntry mf = new ManifestEntry();

                    string filename = path.Substring(m_manifestDir.Length + 1);
                    mf.filename = filename;

                    m_packageFiles.Add(mf);
                }

                _result(true, null);
            }, 
            (FileError _res, string _message, object _ud) =>
            {
                Log.WriteLine(eLog.Default, _message);
                _result(false, null);
            }).wait();
        }

        /// <summary>
        /// Each hash callback counts down fileCount, and success is reported only when the last
        /// hash arrives. Any read error reports false at once.
        /// </summary>
        private void Md5PackageFiles(JobResultCallback _result)
        {
            // An earlier manifest in the folder is replaced by the one written next, so it is not listed.
            m_packageFiles.RemoveAll(_f => _f.filename == kManifestFile);
            int fileCount = m_packageFiles.Count;
            foreach (var mf in m_packageFiles)
            {
                CalculateMd5(FileAPIPath.Combine(m_manifestDir, mf.filename),
                (bool _success, object _data) =>
                {
                    string md5 = _data as string;
                    if (_success)
                    {
                        mf.md5 = md5;

                        // With three files, the third successful callback takes the count from 1
                        // to 0 and reports success.
                        if(--fileCount <= 0)
                        {
                            _result(true, null);
                        }
                    }
                    else
                    {
                        Log.WriteLine(eLog.Default, "Md5PackageFiles error:{0}", md5);
                        _result(false, null);
                    }
                });
            }
        }

        /// <summary>
        /// sb builds the text that gets signed: each filename, then its MD5, each followed by
        /// "\r\n", in the same order as the XML elements. VerifySignature rebuilds this text from
        /// the XML, so the format and order here must match it exactly.
        /// </summary>
        private void WriteManifest(string _pemText, string _passphrase, JobResultCallback _result) 
        {

            StringBuilder sb = new StringBuilder();

            // Create XML document, sorted the way we want (and signed)
            XmlDocument doc = new XmlDocument();
            XmlElement rootElement = doc.CreateElement("files");
            
            doc.AppendChild(rootElement);
            foreach (var file in m_packageFiles)
            {
                XmlElement fileElement = doc.CreateElement("file");
                     fileElement.SetAttribute("md5", file.md5);
                     fileElement.InnerText = file.filename;
                rootElement.AppendChild(fileElement);

                sb.AppendFormat("{0}\r\n", file.filename);
                sb.AppendFormat("{0}\r\n", file.md5);
            }

            // Empty cert means no signing.
            if (!string.IsNullOrWhiteSpace(_pemText))
            {
                string pemPublicKey;
                string signature = ProjectTool.Commands.Signing.SigningCommands.Manifest.SignRSA_SHA1(_pemText, sb.ToString(), _passphrase, out pemPublicKey);
                if (string.IsNullOrEmpty(signature))
                {
                    // The data passed with the failure is a message key string rather than an
                    // ErrorResult.
                    _result(false, "Marketplace_Package_SigningError");
                    return;
                }

                XmlElement fileElement2 = doc.CreateElement("Signature");
                fileElement2.InnerText = signature;

                XmlElement key = doc.CreateElement("PublicKey");
                key.InnerText = pemPublicKey;

                rootElement.AppendChild(fileElement2);
                rootElement.AppendChild(key);
            }

            FileSystem.WriteXML(FileAPIPath.Combine(m_manifestDir, kManifestFile), doc, (_res, _ud) =>
            {
                // Done!
                _result(true, null);
            },
            (FileError _res, string _msg, object _ud) =>
            {
                _result(false, new ErrorResult("Marketplace_Package_GenericError", _msg));
            }).wait();
        }

        /// <summary>
        /// Rebuilds the signed text from m_manifestFiles in XML order, using the same per-line
        /// format as WriteManifest, and passes it to the signing helper together with the signature
        /// and key.
        /// </summary>
        private bool VerifySignature(string _signature, string _publicKey)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var file in m_manifestFiles)
            {
                sb.AppendFormat("{0}\r\n", file.filename);
                sb.AppendFormat("{0}\r\n", file.md5);
            }

            return ProjectTool.Commands.Signing.SigningCommands.Manifest.VerifySignature(sb.ToString(), _signature, _publicKey);
        }

        /// <summary>
        /// Compares file counts first, which makes an added or missing file fail before any
        /// hashing. Then every manifest entry is hashed, and all mismatches are logged before the
        /// result is reported.
        /// </summary>
        private void VerifyMd5(JobResultCallback _result)
        {
            int fileCount = m_manifestFiles.Count;
            int totalCount = m_manifestFiles.Count;

            // Remove the .dropbox.device.
            int index = m_packageFiles.FindIndex(_f => _f.filename == ".dropbox.device");
            if (index != -1)
            {
                m_packageFiles.RemoveAt(index);
            }

            // The manifest file is on disk but not listed in itself. If the manifest lists 4 files
            // and the disk holds those 4 plus yymanifest.xml, the count is 5 - 1 = 4, which
            // matches.
            int packageCount = m_packageFiles.Count - 1;     // Allow for manifest file - we didn't write an md5 for this since it's our md5 filelist.

            if (packageCount != fileCount) {
                Log.WriteLine(eLog.Default, "file count mismatch: expected:{0} found:{1}", fileCount, packageCount);

                // Both lists are normalised to forward slashes so the set differences compare like
                // with like.
                var manifestList = m_manifestFiles.Select(_f => _f.filename.Replace('\\', '/')).ToList();
                var packageList  = m_packageFiles.Select(_f => _f.filename.Replace('\\', '/')).ToList();

                var missingFiles = manifestList.Except(packageList).ToList();
                var extraFiles   = packageList.Except(manifestList).ToList();

                // The manifest file is never listed in itself, so it is not reported as an extra
                // file.
                extraFiles.Remove(kManifestFile);

                if(missingFiles.Any())
                {
                    Log.WriteLine(eLog.Default, "Files listed in manifest but missing from the package:");
                    foreach(var file in missingFiles) {
                        Log.WriteLine(eLog.Default, "\t"+file);
                    }
                }

                if(extraFiles.Any())
                {
                    Log.WriteLine(eLog.Default, "Files in the package but not listed in manifest:");
                    foreach(var file in extraFiles) {
                        Log.WriteLine(eLog.Default, "\t"+file);
                    }
                }

                _result(false, null);
                return;
            }

            bool bFailed = false;
            foreach (var entry in m_manifestFiles)
            {
                CalculateMd5(FileAPIPath.Combine(m_manifestDir, entry.filename),
                (_success, _data) =>
                {
                    if (_success)
                    {
                        // The stored hex is compared ignoring case, so lowercase hashes in a
                        // manifest still match the uppercase output of CalculateMd5.
                        if((_data as string).Equals(entry.md5, StringComparison.OrdinalIgnoreCase) == false) {
                            if (m_allowInvalidGmxMd5 && entry.filename.EndsWith(".gmx")) {
                                // This is OK.
                            }
                            else {
                                bFailed = true;
                                Log.WriteLine(eLog.Verbose, "Md5 mismatch for file {0}", entry.filename);
                            }
                        }
                    }
                    else
                    {
                        bFailed = true;
                        Log.WriteLine(eLog.Default, "file in manifest listing could not be loaded : {0}", entry.filename);
                    }

                    --fileCount;

                    // Update progress calllback.
                    if (m_progressCallback != null)
                    {
                        // With totalCount 4, the first callback leaves fileCount at 3, so compared
                        // is 1 and the progress reported is 25.
                        int compared = totalCount - fileCount;
                        float percent = (float)compared / totalCount;
                        m_progressCallback(percent * 100);
                    }

                    // Success is reported only once every entry has been hashed and none has set
                    // bFailed.
                    if (fileCount <= 0)
                    {
                        _result(bFailed == false, null);
                    }
                });
            }
        }

        /// <summary>
        /// Reads the whole file into memory and hashes it. On a read error, the callback data is
        /// the error message instead of a hash.
        /// </summary>
        public static void CalculateMd5(string _file, JobResultCallback _result)
        {
            FileSystem.ReadBinary(_file, (_res, _ud) =>
            {
                byte[] fileData = _res as byte[];

                string md5 = MD5ByteArrayToString(MD5.Create().ComputeHash(fileData));
                _result(true, md5);

            }, (FileError _res, string _msg, object _ud) =>
            {
                _result(false, _msg);
            }).wait();
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so a 16-byte MD5 gives a 32-character
        /// string.
        /// </summary>
        private static string MD5ByteArrayToString(Byte[] _hex)
        {
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder Sb = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            foreach (var t in _hex)
                Sb.AppendFormat("{0:X2}", t);

            // Return the hexadecimal string.
            return Sb.ToString();
        }
    }
}

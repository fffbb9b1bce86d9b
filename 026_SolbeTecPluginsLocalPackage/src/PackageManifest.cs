/*
 * Builds and checks a signed manifest that records an MD5 hash for every file under a package
 * folder. CreateManifest reads a PEM file, then runs a JobQueue that lists the folder's files,
 * hashes each one, and writes an XML document with one file element per entry plus a Signature and
 * a PublicKey computed over a name/hash text listing. VerifyManifest reads that XML, checks the
 * signature over the same listing, then runs a queue that lists the folder and compares file
 * counts and hashes. Both paths set shared instance fields at the start of each call, so a second
 * call on the same instance overwrites the state of one still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;

using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.FileAPI;

namespace SolbeTec.Plugins.LocalPackage
{
    class PackageManifest
    {
        /// <summary>
        /// Pairs a path relative to the package root with its MD5 as uppercase hex; the empty
        /// constructor is used during enumeration, when the hash is not yet known.
        /// </summary>
        class ManifestEntry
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
        /// Name of the manifest written into the package root; it is kept out of the hashed list
        /// and out of the reported extra files.
        /// </summary>
        internal const string kManifestFile = "yymanifest.xml";

        /// <summary>
        /// Files found on disk, filled by EnumeratePackageFiles; md5 is only filled on the create
        /// path.
        /// </summary>
        List<ManifestEntry> m_packageFiles;
        /// <summary>
        /// Entries read from the manifest XML, in document order, which the signature check depends
        /// on.
        /// </summary>
        List<ManifestEntry> m_manifestFiles;

        /// <summary>
        /// Root folder that relative names are cut from and joined back onto.
        /// </summary>
        string m_manifestDir;

        string m_pemText;
        /// <summary>
        /// Set only when the manifest was found in a subdirectory; lets .gmx hash mismatches pass.
        /// </summary>
        bool m_allowInvalidGmxMd5;

        /// <summary>
        /// Kept so that Md5Result and VerifyMd5, which run later from the queue, can report back.
        /// </summary>
        JobResultCallback m_resultCallback;
        JobProgressCallback m_progressCallback;

        /// <summary>
        /// Reports true only if the manifest loads, its signature matches (unless missing manifests
        /// are allowed), the folder holds exactly the listed files plus the manifest, and every
        /// hash matches.
        /// </summary>
        public void VerifyManifest(string _filename, string _filePath, bool _bAllowMissingManifest, JobResultCallback _result, JobProgressCallback _progress)
        {
            m_resultCallback = _result;
            m_progressCallback = _progress;
            m_allowInvalidGmxMd5 = false;

            XmlDocument xmlDoc = null;

            string xmlFile = FileAPIPath.Combine(_filePath, _filename);

            // wait() blocks until the read completes, so xmlDoc is set by the callback before it
            // is used below.
            FileError res = FileSystem.ReadXML(xmlFile,
                new FileOpCompleteCallback(delegate(object _o, object _d)
                {
                    xmlDoc = (XmlDocument)_o;
                })).wait();

            // if that fails, try looking for a package asset inside the project
            if (res != FileError.OK)
            {
                Log.WriteLine(eLog.ERROR, "Error reading manifest file:{0}", xmlFile);

                // Looks one level down in each subdirectory and stops at the first one holding a
                // readable manifest; if none does, res keeps the last failure.
                FileSystem.GetDirectoryEntries(_filePath,
                    new FileOpCompleteCallback(delegate(object _r, object _u)
                    {
                        foreach (string path in (_r as string[]))
                        {
                            if (File.GetAttributes(path).HasFlag(FileAttributes.Directory))
                            {
                                xmlFile = FileAPIPath.Combine(path, _filename);
                                res = FileSystem.ReadXML(xmlFile,
                                    new FileOpCompleteCallback(delegate(object _o, object _d)
                                    {
                                        xmlDoc = (XmlDocument)_o;
                                    })).wait();

                                if (res == FileError.OK)
                                {
                                    // testing showed package assets included invalid md5 info for gmx resources
                                    m_allowInvalidGmxMd5 = true;
                                    break;
                                }
                            }
                        }
                    })).wait();

                // Without a readable manifest the result is success only when
                // _bAllowMissingManifest is true, and no files are checked.
                if (res != FileError.OK)
                {
                    // manifest file may not exist on user generated zips
                    if (_bAllowMissingManifest)
                    {
                        _result.Invoke(true, null);
                        return;
                    }
                    else
                    {
                        _result.Invoke(false, null);
                        return;
                    }
                }
            }

            // Selects the document's root element named files; anything other than exactly one
            // match fails.
            XmlNodeList nodes = xmlDoc.SelectNodes("files");
            if (nodes.Count != 1)
            {
                _result.Invoke(false, null);
                return;
            }

            XmlNodeList children = nodes.Item(0).ChildNodes;
            string sign = string.Empty;
            string key = string.Empty;
            m_manifestFiles = new List<ManifestEntry>();
            foreach (XmlNode child in children)
            {
                switch (child.Name)
                {
                    case "file":
                        {
                            // Each file element's text is a relative path and its md5 attribute is
                            // the hash recorded for it.
                            string filename = child.InnerText;
                            string _md5 = child.Attributes["md5"].Value;
                            m_manifestFiles.Add(new ManifestEntry(filename, _md5));
                        }
                        break;
                    case "Signature":
                        sign = child.InnerText;
                        break;
                    case "PublicKey":
                        key = child.InnerText;
                        break;
                }
            }

            // When missing manifests are allowed, the signature is not checked even if a manifest
            // was found.
            if (!_bAllowMissingManifest && !VerifySignature(sign, key))
            {
                Log.WriteLine(eLog.ERROR, "Failed to verify manifest signature {0}", _filename);
                _result.Invoke(false, null);
                return;
            }

            JobQueue queue = new JobQueue();
            m_manifestDir = FileIO.ResourceReferencePath(_filePath);
            // Dropping a trailing slash lets EnumeratePackageFiles cut the root plus exactly one
            // separator from each path.
            if (m_manifestDir.EndsWith("/")) m_manifestDir = m_manifestDir.Substring(0, m_manifestDir.Length - 1);

            // Enumeration must run first because VerifyMd5 compares against m_packageFiles.
            queue.AddJob("EnumerateFiles", EnumeratePackageFiles);
            queue.AddJob("VeryifyMD5", VerifyMd5);

            queue.Run(Md5Result, null);
        }

        /// <summary>
        /// Passes the queue's outcome to the caller; on failure the queue's data is forwarded as
        /// the error detail.
        /// </summary>
        void Md5Result(bool _bSuccess, object _ud)
        {
            if (_bSuccess)
            {
                m_resultCallback(true, null);
            }
            else
            {
                m_resultCallback(false, _ud);
            }
        }

        /// <summary>
        /// Hashes every file under the expanded directory and writes a signed manifest beside them,
        /// reporting through _result and forwarding queue progress.
        /// </summary>
        public void CreateManifest(string _directory, string _pemFile, string _passPhrase, JobResultCallback _result, JobProgressCallback _progress)
        {
            m_manifestDir = MacroExpansion.Expand(_directory);
            // Cleared so that a failed read can be detected as null after the wait.
            m_pemText = null;

            FileSystem.ReadText(_pemFile,
                    new FileOpCompleteCallback(delegate(object _res, object _ud)
                    {
                        m_pemText = _res as string;
                    })).wait();

            if (m_pemText == null)
            {
                Log.WriteLine(eLog.ERROR, "failed to read certificate file:{0}", _pemFile);
                _result(false, null);
                return;
            }

            JobQueue queue = new JobQueue();
            // Steps run in this order: list files, hash them, then write; the delegate captures
            // the PEM text and passphrase that WriteManifest needs.
            queue.AddJob("EnumeratePackageFiles", EnumeratePackageFiles);
            queue.AddJob("Md5PackageFiles", Md5PackageFiles);
            queue.AddJob("WriteManifest", delegate(JobResultCallback _r)
            {
                WriteManifest(m_pemText, _passPhrase, _r);
            });

            queue.Run((bool _bSuccess, object _res) =>
            {
                _result(_bSuccess, _res);
            }, (float _progressPercent) =>
            {
                if (_progress != null)
                    _progress(_progressPercent);
            });
        }

        /// <summary>
        /// Fills m_packageFiles with every file under m_manifestDir, recursively, as relative
        /// names.
        /// </summary>
        private void EnumeratePackageFiles(JobResultCallback _result)
        {
            m_packageFiles = new List<ManifestEntry>();

            // remove temp file dropbox creates when md5ing
            FileIO.DeleteFile(FileAPIPath.Combine(m_manifestDir, ".dropbox.device"));

            FileSystem.GetFiles(m_manifestDir, "*.*", System.IO.SearchOption.AllDirectories,
                new FileOpCompleteCallback(delegate(object _res, object _ud)
                {
                    foreach (string fn in (_res as string[]))
                    {
                        ManifestEntry mf = new ManifestEntry();

                        // Example: root "C:/pkg" and file "C:/pkg/a/b.png" give "a/b.png".
                        string name = fn.Substring(m_manifestDir.Length + 1);
                        mf.filename = name;
                        m_packageFiles.Add(mf);
                    }

                    _result(true, null);
                }),
                new FileOpErrorCallback(delegate(FileError _res, string _message, object _ud)
                {
                    Log.WriteLine(eLog.ERROR, _message);
                    _result(false, null);
                }));
        }

        /// <summary>
        /// Hashes every listed file asynchronously and reports success once a shared countdown
        /// reaches zero; a failed hash is logged and reported as failure.
        /// </summary>
        void Md5PackageFiles(JobResultCallback _result)
        {
            // An earlier manifest in the folder is replaced by the one written next, so it is not listed.
            m_packageFiles.RemoveAll(_f => _f.filename == kManifestFile);
            int fileCount = m_packageFiles.Count;

            foreach (ManifestEntry mf in m_packageFiles)
            {
                CalculateMd5(FileAPIPath.Combine(m_manifestDir, mf.filename), delegate(bool _success, object _data)
                {
                    string md5 = _data as string;
                    if (_success)
                    {
                        mf.md5 = md5;

                        // Example: with three files, the third successful callback brings the
                        // count from 1 to 0 and reports success.
                        if (--fileCount <= 0)
                        {
                            _result(true, null);
                        }
                    }
                    else
                    {
                        Log.WriteLine(eLog.ERROR, "Md5PackageFiles error:{0}", md5);
                        _result(false, null);
                    }
                });
            }
        }

        /// <summary>
        /// Builds the XML and the text to sign from the same entries in the same order, one
        /// "name\r\n" and one "md5\r\n" per file; VerifySignature rebuilds that text byte for byte.
        /// </summary>
        void WriteManifest(string _pemText, string _passphrase, JobResultCallback _result)
        {
            // generate signature file
            StringBuilder filesListBuilder = new StringBuilder();

            XmlDocument doc = new XmlDocument();
            XmlElement rootXmlElement = doc.CreateElement("files");
            doc.AppendChild(rootXmlElement);

            foreach (ManifestEntry m in m_packageFiles)
            {
                XmlElement fileXmlElement = doc.CreateElement("file");
                fileXmlElement.SetAttribute("md5", m.md5);
                fileXmlElement.InnerText = m.filename;
                rootXmlElement.AppendChild(fileXmlElement);

                filesListBuilder.AppendFormat("{0}\r\n", m.filename);
                filesListBuilder.AppendFormat("{0}\r\n", m.md5);
            }

            string files = filesListBuilder.ToString();
            string keyText;

            // Signs the listing with the PEM key and returns the public key text through keyText;
            // an empty signature yields the signing error key.
            string signature = User.Packaging.PackageSigning.SignRSA_SHA1(_pemText, files, _passphrase, out keyText);
            if (string.IsNullOrEmpty(signature))
            {
                _result(false, "Marketplace_Package_SigningError");
                return;
            }

            XmlElement sigXmlElement = doc.CreateElement("Signature");
            sigXmlElement.InnerText = signature;
            XmlElement keyXmlElement = doc.CreateElement("PublicKey");
            keyXmlElement.InnerText = keyText;

            // These follow the file elements; the reader matches children by name, so their
            // position does not matter.
            rootXmlElement.AppendChild(sigXmlElement);
            rootXmlElement.AppendChild(keyXmlElement);

            // Written into the package root, so a later listing includes it; that is why hashing
            // drops it and VerifyMd5 subtracts one.
            FileSystem.WriteXML(FileAPIPath.Combine(m_manifestDir, kManifestFile), doc,
            new FileOpCompleteCallback(delegate(object _res, object _ud)
            {
                _result(true, null);
            }),
            new FileOpErrorCallback(delegate(FileError _res, string _msg, object _ud)
            {
                _result(false, new ErrorResult("Marketplace_Package_GenericError", _msg));
            }));
        }

        /// <summary>
        /// Rebuilds the signed text from the manifest entries in document order; a changed name,
        /// hash text or order makes the check fail.
        /// </summary>
        bool VerifySignature(string _signature, string _publicKey)
        {
            StringBuilder fileListBuilder = new StringBuilder();
            foreach (ManifestEntry me in m_manifestFiles)
            {
                fileListBuilder.AppendFormat("{0}\r\n", me.filename);
                fileListBuilder.AppendFormat("{0}\r\n", me.md5);
            }

            return User.Packaging.PackageSigning.VerifySignature(fileListBuilder.ToString(), _signature, _publicKey);
        }

        /// <summary>
        /// Checks that the folder holds the listed files plus the manifest, then hashes each listed
        /// file and compares it with its recorded value.
        /// </summary>
        private void VerifyMd5(JobResultCallback _result)
        {
            int fileCount = m_manifestFiles.Count;
            int totalCount = m_manifestFiles.Count;

            // The temporary sync file is removed from the list in case it reappeared after
            // enumeration.
            int ddIndex = m_packageFiles.FindIndex(_f => _f.filename == ".dropbox.device");
            if (ddIndex != -1)
                m_packageFiles.RemoveAt(ddIndex);

            // One is subtracted for the manifest itself; example: ten listed entries and eleven
            // files on disk give ten, a match.
            int packageFilesCount = m_packageFiles.Count - 1;
            if (packageFilesCount != fileCount)
            {
                Log.WriteLine(eLog.ERROR, "file count mismatch: expected:{0} found:{1}", fileCount, packageFilesCount);

                // On a count mismatch, names from both sides are normalised and compared as sets
                // only to log what is missing or extra; the result is failure either way.
                var filesInManifest = m_manifestFiles.Select(_f => FileIO.ResourceReferencePath(_f.filename)).ToList();
                var filesInZip = m_packageFiles.Select(_f => FileIO.ResourceReferencePath(_f.filename)).ToList();

                var missingFiles = filesInManifest.Except(filesInZip).ToList();
                var extraFilesInZip = filesInZip.Except(filesInManifest).ToList();

                extraFilesInZip.Remove(kManifestFile);

                if (missingFiles.Any())
                {
                    Log.WriteLine(eLog.ERROR, "Files listed in manifest but missing from the package:");
                    foreach (var f in missingFiles)
                    {
                        Log.WriteLine(eLog.ERROR, "\t" + f);
                    }
                }

                if (extraFilesInZip.Any())
                {
                    Log.WriteLine(eLog.ERROR, "Files in the package but not listed in manifest:");
                    foreach (var f in extraFilesInZip)
                    {
                        Log.WriteLine(eLog.ERROR, "\t" + f);
                    }
                }

                _result.Invoke(false, null);
                return;
            }

            bool bFailed = false;
            foreach (ManifestEntry entry in m_manifestFiles)
            {
                CalculateMd5(FileAPIPath.Combine(m_manifestDir, entry.filename), delegate(bool _success, object _data)
                {
                    if (_success)
                    {
                        // Compared ignoring case, since the hashes here are written as uppercase
                        // hex.
                        if (!(_data as string).Equals(entry.md5, System.StringComparison.OrdinalIgnoreCase))
                        {
                            //if this is a GMX on AssetVault package accept the invalid md5 for indented file as they aren't kept up to date within the manifest
                            if (!m_allowInvalidGmxMd5 || !(entry.filename.EndsWith(".gmx")))
                            {
                                bFailed = true;
                                Log.WriteLine(eLog.WARNING, "Md5 mismatch for file {0}", entry.filename);
                            }
                        }
                    }
                    else
                    {
                        bFailed = true;
                        Log.WriteLine(eLog.ERROR, "file in manifest listing could not be loaded : {0}", entry.filename);
                    }

                    --fileCount;

                    if (m_progressCallback != null)
                    {
                        // Example: totalCount 4, after the first callback fileCount is 3, giving
                        // 0.25, reported as 25.
                        float progress = (totalCount - fileCount) / (float)totalCount;
                        m_progressCallback.Invoke(progress * 100.0f);
                    }

                    // Mismatches are logged without stopping the other files; the final callback
                    // reports !bFailed.
                    if (fileCount <= 0)
                    {
                        _result.Invoke(!bFailed, null);
                    }
                });
            }
        }

        /// <summary>
        /// Reads the whole file, hashes it with MD5 and passes the uppercase hex string on success,
        /// or the error message as data on failure.
        /// </summary>
        public static void CalculateMd5(string _file, JobResultCallback _result)
        {
            FileSystem.ReadBinary(_file,
            delegate(object _res, object _ud)
            {
                byte[] data = _res as byte[];
                string md5 = MD5ByteArrayToString(MD5.Create().ComputeHash(data));

                _result.Invoke(true, md5);
            },
            delegate(FileError _res, string _msg, object _ud)
            {
                _result.Invoke(false, _msg);
            });
        }

        /// <summary>
        /// Two uppercase hex digits per byte, so a 16-byte MD5 becomes 32 characters; the byte 0x0A
        /// becomes "0A".
        /// </summary>
        static string MD5ByteArrayToString(byte[] _hex)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in _hex)
            {
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text and formats them the same way as
        /// MD5ByteArrayToString.
        /// </summary>
        static string Md5HashString(string input)
        {
            StringBuilder sb = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                byte[] hashBytes = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
            }
            return sb.ToString();
        }
    }
}

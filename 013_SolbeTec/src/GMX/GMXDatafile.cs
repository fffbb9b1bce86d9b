/*
 * Turns one included data file entry from a legacy project's XML into a project resource. The
 * entry's name and tree path come from the inherited resource fields, and its child elements fill
 * in the rest. The entry is dropped if a resource with the same name already exists, or if its
 * source or destination path resolves outside the legacy project folder or the new project folder.
 * Otherwise the file is copied into the new project and only then registered with the resource
 * manager. IsWithinFolder does the path check by resolving both paths to full form before
 * comparing prefixes.
 */
using Core.CoreOS.FileAPI;
using System;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;

namespace SolbeTec.GMX
{
    class GMXDataFile : GMXResource
    {
        /// <summary>
        /// Builds the model, fills it from the XML, then either discards it or copies the file and
        /// imports it, in that order. Checking for a duplicate comes before any copy, so a rejected
        /// entry never touches the file system.
        /// </summary>
        internal void ReadFromXmlNode(XmlNode _node, GMXFile _gmx)
        {
            GMIncludedFile_Model included_file = IDE.ModelManager.CreateObject<GMIncludedFile_Model>("GMIncludedFile");
            // These defaults stand when the XML has no matching child element, and a null node
            // keeps them all.
            included_file.filePath = ResourceTreePath;
            included_file.name = Name;
            if (_node != null)
            {
                foreach (XmlNode node in _node.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "name":
                            included_file.origName = node.InnerText;
                            // The XML name replaces the inherited one and is also used below to
                            // build both copy paths.
                            included_file.name = included_file.origName;
                            break;
                        case "filename":
                            included_file.fileName = node.InnerText;
                            break;
                        case "exists":
                            included_file.exists = GMXHelper.GetBoolean(node.InnerText);
                            break;
                        case "size":
                            // Convert.ToInt32 throws a FormatException on non-numeric text, which
                            // aborts the whole import of this entry.
                            included_file.size = Convert.ToInt32(node.InnerText);
                            break;
                        case "exportAction":
                            included_file.exportAction = Convert.ToInt32(node.InnerText);
                            break;
                        case "exportDir":
                            included_file.exportDir = node.InnerText;
                            break;
                        case "overwrite":
                            included_file.overwrite = GMXHelper.GetBoolean(node.InnerText);
                            break;
                        case "freeData":
                            included_file.freeData = GMXHelper.GetBoolean(node.InnerText);
                            break;
                        case "removeEnd":
                            included_file.removeEnd = GMXHelper.GetBoolean(node.InnerText);
                            break;
                        case "store":
                            included_file.store = GMXHelper.GetBoolean(node.InnerText);
                            break;
                        case "ConfigOptions":
                        {
                            // Only the first Config element is read, and it must contain a
                            // CopyToMask child, parsed as a 64-bit value.
                            XmlNodeList list = node.SelectNodes("Config");
                            if (list != null && list.Count > 0)
                            {
                                XmlNode nod = list[0];
                                included_file.CopyToMask = Convert.ToInt64(nod.SelectSingleNode("CopyToMask").InnerText);
                            }
                            break;
                        }
                    }
                }
            }

            if (ResourceManager.RetrieveResourceByName(included_file.resourceName()) != null)
            {
                Log.WriteLine(eLog.Developer, "WARNING: Duplicate DataFile resource encountered");
                // Both Delete and Destroy are called so the half-built model is removed before
                // returning without an import.
                included_file.Delete();
                included_file.Destroy();
                return;
            }

            // Source and destination share the same relative tail, filePath plus name, under the
            // legacy folder and the project folder respectively.
            string sourceFile = FileAPIPath.Combine(_gmx.m_GMXPath, included_file.filePath, included_file.name);
            FileAPIPath.GetFileName(included_file.name);
            string destination_file_info = FileAPIPath.Combine(DefaultMacros.ProjectDir, included_file.filePath, included_file.name);
            // Names or tree paths containing segments such as ".." could otherwise place the copy
            // anywhere, so both ends are checked before copying.
            if (!IsWithinFolder(_gmx.m_GMXPath, sourceFile) || !IsWithinFolder(DefaultMacros.ProjectDir, destination_file_info))
            {
                Log.WriteLine(eLog.Developer, "WARNING: DataFile resource path lies outside the project folder");
                included_file.Delete();
                included_file.Destroy();
                return;
            }
            // The copy is awaited synchronously so the file is present before the resource is
            // registered.
            FileSystem.CopyFile(sourceFile, destination_file_info, null, null, 0, null, null).wait();
            included_file.fileName = included_file.name;

            ResourceManager.ResourceImported(included_file, ResourceTreePath, ResourceIndex);
        }

        /// <summary>
        /// Returns true when _path resolves to a location under _baseFolder. An empty or null base
        /// folder means the current directory.
        /// </summary>
        private static bool IsWithinFolder(string _baseFolder, string _path)
        {
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(_baseFolder) ? "." : _baseFolder);
            // The trailing separator stops a sibling such as "/a/proj2/f" from matching the base
            // "/a/proj".
            if (!System.IO.Path.EndsInDirectorySeparator(root))
            {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            string full = System.IO.Path.GetFullPath(_path);
            // Comparison ignores case. With base "/a/proj" and path "/a/proj/../x", the full path
            // is "/a/x", which does not start with "/a/proj/", so the result is false.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}

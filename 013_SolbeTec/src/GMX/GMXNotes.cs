/*
 * Imports the project notes as a single notes model named "notes". For each rtf child element, it
 * reads the referenced file, provided the path resolves inside the GMX folder. It then strips the
 * RTF markup with a regular expression and adds the resulting text as a new file at the notes path
 * through a source-control action.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;
using SolbeTec.FileAPI;
using SolbeTec.Core.Utils;
using Core.CoreOS.FileAPI;

namespace SolbeTec.GMX
{
    // Notes qualify as a GMXResource in that they have a very similar layout on disk.
    class GMXNotes : GMXResource
    {
        internal void ReadFromXmlNode(XmlNode _node, GMXFile _gmx)
        {
            // Load the notes definition.
            GMNotes_Model resource = IDE.ModelManager.CreateObject<GMNotes_Model>("GMNotes");
            resource.name = "notes";
            // Registration comes before the loop so resource.id is valid for GetNotesPath.
            ResourceManager.ResourceImported(resource, "notes", ResourceIndex);

            foreach (XmlNode n in _node.ChildNodes)
            {
                if (n.Name == "rtf")
                {
                    string theFile = FileAPIPath.Combine(_gmx.m_GMXPath, n.InnerText);
                    // References that resolve outside the GMX folder, such as "../other.rtf", are
                    // skipped.
                    if (!IsWithinFolder(_gmx.m_GMXPath, theFile))
                    {
                        continue;
                    }

                    string DestNotesName = ResourceManager.GetNotesPath(resource.id);
                    FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(DestNotesName)).wait();
                    FileSystem.ReadText(theFile, (object result, object token) =>
                    {
                        string text = (string)result;
                        string theResult = text;

                        try
                        {
                            // This removes braced groups that start with a control word (together
                            // with the text inside them), lone braces, and control words with an
                            // optional numeric parameter and one trailing space; for example, "\b
                            // Hi\b0 " becomes "Hi".
                            Regex strip = new Regex(@"\{\*?\\[^{}]+}|[{}]|\\\n?[A-Za-z]+\n?(?:-?\d+)?[ ]?");
                            theResult = strip.Replace(text, "");
                        }
                        catch (Exception)
                        {
                            // If building or applying the pattern throws, the unmodified file text
                            // is stored instead.
                            theResult = text;
                        }

                        SourceControlAction action = new SourceControlAction("Added help file");
                        action.AddNewTextFile(DestNotesName, theResult);
                        action.End(true);
                    }, (FileError error, string message, object token) =>
                    {
                    }).wait();
                }
            }
        }

        private static bool IsWithinFolder(string _baseDir, string _path)
        {
            // An empty base folder means the current directory; both paths are made absolute
            // before they are compared.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(_baseDir) ? "." : _baseDir);
            // A trailing separator is enforced so that a base of "proj" does not match a sibling
            // such as "proj2/file".
            baseFull = Path.TrimEndingDirectorySeparator(baseFull) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(_path);
            // The comparison ignores case only on Windows.
            StringComparison cmp = OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return full.StartsWith(baseFull, cmp);
        }
    }
}

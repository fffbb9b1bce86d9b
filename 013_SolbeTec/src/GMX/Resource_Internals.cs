/*
 * Provides XML text-conversion helpers and the abstract base for resources read from GMX XML
 * files. ReadFromFile parses the raw text into an XmlDocument and passes it to ReadFromXml, which
 * subclasses override to pull out their fields. A parse or read failure is logged and reported as
 * false. ValidateResourceName checks names against the global ResourceManager so an imported
 * resource does not reuse a name already present in the project.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using GMTool;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;

namespace SolbeTec.GMX
{
    internal static class GMXHelper
    {
        /// <summary>
        /// Integers are read numerically, so "0" gives false and "2" gives true. Other text goes to
        /// Convert.ToBoolean, which accepts "True" or "False" in any case and throws
        /// FormatException for anything else.
        /// </summary>
        internal static bool GetBoolean(string _text)
        {
            int b;
            if (int.TryParse(_text, out b) == false)
                b = Convert.ToBoolean(_text) == true ? 1 : 0;
            return b != 0;
        }

        internal delegate T ConvertDel<T>(string _string);

        /// <summary>
        /// Returns null, not an empty list, when the node has no children. Each child's InnerText
        /// is converted in order, and a conversion exception propagates to the caller.
        /// </summary>
        internal static List<T> ReadChildList<T>(XmlNode _node, ConvertDel<T> _convert)
        {
            if (_node.HasChildNodes && _node.ChildNodes.Count > 0)
            {
                List<T> res = new List<T>(_node.ChildNodes.Count);
                foreach (XmlNode childnode in _node.ChildNodes)
                    res.Add(_convert(childnode.InnerText));
                return res;
            }
            return null;
        }

        internal static List<int> ReadChildListInt(XmlNode _node)
        {
            return ReadChildList<int>(_node, (string _text) => { return Convert.ToInt32(_text); });
        }

        /// <summary>
        /// The invariant culture makes "1.5" parse as one and a half whatever the machine's locale.
        /// </summary>
        internal static List<float> ReadChildListReal(XmlNode _node)
        {
            return ReadChildList<float>(_node, (string _text) => { return Convert.ToSingle(_text, CultureInfo.InvariantCulture); });
        }

        internal static void LogUnknownNode(string _src, XmlNode _node)
        {
            System.Console.WriteLine("{0} - Unable to parse node - {1} - text - {2}", _src, _node.Name, _node.InnerText);
        }
    }


    /// <summary>
    /// Holds the identity shared by every GMX resource: name, position in the resource tree, source
    /// file and index.
    /// </summary>
    internal abstract class GMXResource
    {
        internal string Name { get; set; }
        internal string ResourceTreePath { get; set; }
        internal string ResourceFileName { get; set; }
        internal int ResourceIndex { get; set; }

        internal virtual string GetResFileExt() { return null; }

        /// <summary>
        /// This is the directory part of ResourceFileName, not the file itself.
        /// </summary>
        internal string GmxFilePath { get { return FileAPIPath.GetDirectoryName(ResourceFileName); } }

        /// <summary>
        /// Returns true only if both parsing and ReadFromXml finish without throwing. Any exception
        /// is written to the console and swallowed.
        /// </summary>
        internal virtual bool ReadFromFile(string _text, string _respath, GMXFile _gmx)
        {
            bool parsed = false;
            try
            {
                XmlDocument mDoc = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the text are not
                // fetched during LoadXml.
                mDoc.XmlResolver = null;
                mDoc.LoadXml(_text);
                this.ReadFromXml(mDoc, _gmx);
                parsed = true;
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("GMX exception: " + ex.ToString());
            }
            return parsed;
        }

        /// <summary>
        /// The base version reads nothing. Subclasses supply the actual field parsing.
        /// </summary>
        internal virtual void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
        }

        /// <summary>
        /// Returns the intended name unchanged when it is free. Otherwise it first appends the tree
        /// path with slashes turned into underscores, e.g. "spr_hero" under "Sprites\Chars" becomes
        /// "spr_hero_Sprites_Chars".
        /// </summary>
        protected virtual string ValidateResourceName(string _intendedName)
        {
            string newName = _intendedName;

            if (MVC.ResourceManager.RetrieveResourceByName(newName) != null)
            {
                // Resource with Name already exists, try to make a unique name out of the existing resource's tree path...
                string treePath = this.ResourceTreePath.Replace('\\', '_').Replace('/', '_');
                // A blank tree path leaves the name as it was, so the numbered fallback below is
                // sure to run.
                if (!string.IsNullOrWhiteSpace(treePath))
                    newName = newName + "_" + treePath;
                if (MVC.ResourceManager.RetrieveResourceByName(newName) != null)
                {
                    // still too close - just stick a number on the end of the resource name...
                    int count = 0;
                    while (MVC.ResourceManager.RetrieveResourceByName(newName) != null)
                    {
                        // Each digit is appended to the already-extended name, so successive tries
                        // run "name0", "name01", "name012" until one is free.
                        newName = newName + (count++).ToString();
                    }
                }
                // The rename is logged only when the intended name was taken.
                GMXFile.WriteLocalisedConversionLog("ConversionLog_ResourceNameInUse", new string[] { _intendedName, newName });
            }

            return newName;
        }

    }

}

/*
 * Turns the constant elements of one configuration into macro definition lines and appends them to
 * a single shared script resource. The script model is created and registered by the first call
 * that produces any text. It is then cached in a static property, so later configurations append
 * to the same file until Reset clears the cache. Calls through ReadFromXmlNode are serialized by a
 * static lock.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;
using System.Text;
using SolbeTec.FileAPI;
using SolbeTec.Core.Utils;

namespace SolbeTec.GMX
{
    class GMXMacros : GMXResource
    {
        /// <summary>
        /// This is static, so it is shared by every configuration processed until Reset is called.
        /// </summary>
        private static GMScript_Model MacrosScriptResource { get; set; }

        internal static void Reset()
        {
            if (MacrosScriptResource != null)
            {
                MacrosScriptResource = null;
            }
        }

        internal static void ReadFromXmlNode(XmlNode _node, string _configName, GMXFile _gmx)
        {
            // The lock covers both creating the script and appending to its file, so concurrent
            // configurations neither create two scripts nor interleave their writes.
            lock (ResourceLock)
            {
                ReadMacrosFromXml(_node, _configName, _gmx);
            }
        }

        private static void ReadMacrosFromXml(XmlNode _node, string _configName, GMXFile _gmx)
        {
            StringBuilder scriptResource = new StringBuilder();

            if (_node != null)
            {
                foreach (XmlNode n in _node.SelectNodes("constant"))
                {
                    string macroName = n.Attributes["name"].Value;
                    if (macroName != null)
                    {
                        // Each constant becomes one line; for example, name "MAX" in configuration
                        // "Android" gives "#macro Android:MAX " followed by the value as returned
                        // by GML1XReparse, while in "Default" the prefix is left out.
                        scriptResource.Append("#macro ");

                        // Macros of a non-default configuration are prefixed with the configuration name.
                        if (!_configName.Equals("Default"))
                        {
                            scriptResource.Append(_configName);
                            scriptResource.Append(':');
                        }

                        scriptResource.Append(macroName);
                        scriptResource.Append(" ");
                        scriptResource.Append(GMXFile.GML1XReparse(n.InnerText, String.Format("MACRO: {0}", macroName), true, true));
                        scriptResource.Append(Environment.NewLine);
                    }
                }
            }

            string macrosString = scriptResource.ToString();
            // When no line was produced, no script is created and nothing is written.
            if (!String.IsNullOrWhiteSpace(macrosString))
            {
                Guid macrosScriptID;

                if (MacrosScriptResource == null)
                {
                    MacrosScriptResource = IDE.ModelManager.CreateObject<GMScript_Model>("GMScript");
                    string macroName = "macros";
                    // "macros" is tried first; if a resource already uses that name, a random
                    // alphanumeric suffix is tried until a free name is found.
                    while (_gmx.FindResourceByName(macroName) != null)
                    {
                        macroName = "macros_" + Path.GetRandomFileName().Replace(".", "");
                    }
                    MacrosScriptResource.name = macroName;
                    ResourceManager.ResourceImported(MacrosScriptResource, "scripts", 0);
                    macrosScriptID = MacrosScriptResource.id;
                }
                else
                {
                    macrosScriptID = MacrosScriptResource.id;
                }

                // append the macros from this config onto the macros file.
                string macrosFile = ResourceManager.GetScriptPath(macrosScriptID);
                FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(macrosFile)).wait();
                // Append mode lets each configuration's lines follow those already written by
                // earlier calls.
                FileSystem.WriteText(macrosFile, macrosString, null, null, eFileMode.Append).wait();
            }
        }

        static object ResourceLock = new object();
    }
}

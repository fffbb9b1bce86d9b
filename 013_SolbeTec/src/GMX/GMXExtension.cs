/*
 * Imports an extension resource from its XML document into the IDE's model system. ReadFromXml
 * walks the root element's children and fills a GMExtension_Model. Each file element goes to
 * GMXExtensionFile.ReadFromXmlNode, which uses the nested Function, Constant and ProxyFile
 * readers. When a GMXFile is supplied, every listed file and proxy file is copied from the folder
 * beside the document into the project's resource directory. Files ending in .gml are read, split
 * at #define lines, reparsed section by section and then written out. The Android and iOS source
 * folders are copied after that, and the finished model is handed to ResourceManager.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using System.Collections.Generic;

namespace SolbeTec.GMX
{
    /// <summary>
    /// Turns one extension resource document into a model, copying and converting its files as a
    /// side effect of ReadFromXml.
    /// </summary>
    class GMXExtension : GMXResource
    {
        /// <summary>
        /// Suffix of the resource's file on disk, used by the base class to find the document for
        /// this resource.
        /// </summary>
        internal override string GetResFileExt()
        {
            return ".extension.gmx";
        }
        
        /// <summary>
        /// Set to false at the start of ReadFromXml and set to true inside the read callback of
        /// CopyAndReparseFile, so it shows whether any .gml file was read during the current
        /// import.
        /// </summary>
        internal bool GMLReparsed { get; private set; }
        /// <summary>
        /// Collects lines under the most recent #define name and, when the next #define or the end
        /// of input is reached, writes "#define name" followed by that group reparsed on its own by
        /// GMXFile.GML1XReparse. For example, "#define a", "x=1", "#define b", "y=2" gives "#define
        /// a", reparsed "x=1", "#define b", reparsed "y=2". Empty lines are dropped by the split.
        /// Text before the first #define, and under a #define with no name, is discarded.
        /// </summary>
        internal string GML1XReparse(string _code, string _name)
		{
			// Each option of a macro needs to be output separately, because GM need them 
			// to be able to check which regions to parse before macro replacement.  The functions 
			// used in the parse will still only get parsed once though - the losses are in compile 
			// speed, not in output quality.

			string[] lines = _code.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries);

			// final text that will be output
			StringBuilder convertedText = new StringBuilder();
			// text within a macro section.
			StringBuilder macroText = new StringBuilder();

			// Empty means no named section is open, so anything gathered meanwhile is thrown away
			// at the next #define.
			string currentMacro = "";

			foreach (string line in lines)
			{
				// The trimmed copy is only used to spot #define lines; body lines are kept with
				// their original indentation.
				string trimmed = line.Trim();
				if (trimmed.StartsWith("#define"))
				{
					// Found a macro declaration, so parse what we have regarding the previous macro (or lack of)
					if (!String.IsNullOrEmpty(currentMacro) && !String.IsNullOrEmpty(macroText.ToString()))
					{
						// output the #define statement first...
						convertedText.AppendFormat("#define {0}", currentMacro);
						convertedText.AppendLine();
						// ...and then reparse the content with the current macro
						string parsedText = GMXFile.GML1XReparse(macroText.ToString(), _name, false, true);
						// AppendLine keeps the next "#define" on a line of its own after the
						// reparsed block.
						convertedText.AppendLine(parsedText);
					}

					// Now handle the start of the next section.
					string[] macroParts = trimmed.Split(new char[] { ' ', '\t' });
					// A bare "#define" yields one part, so the section is unnamed and its body is
					// dropped. "#define  a", with two spaces, also gives an empty second part and
					// is dropped the same way.
					if (macroParts.Length > 1)
					{
						currentMacro = macroParts[1];
					}
					else
					{
						currentMacro = String.Empty;
					}

					// clear the macro's accumulated text buffer.
					macroText.Length = 0;
				}
				else
				{
					// accumulate text within a macro
					macroText.AppendLine(line);
				}
			}

			// Finish off the last section
			if (!String.IsNullOrEmpty(currentMacro) && !String.IsNullOrEmpty(macroText.ToString()))
			{
				// The loop only flushes a section when it meets the next #define, so the last
				// section has to be written here.
				convertedText.AppendFormat("#define {0}", currentMacro);
				convertedText.AppendLine();
				string parsedText = GMXFile.GML1XReparse(macroText.ToString(), _name, false, true);
				convertedText.AppendLine(parsedText);
			}

			// Input with no named #define section returns an empty string.
			return convertedText.ToString();
		}

        /// <summary>
        /// Each character outside ASCII letters, digits and underscore becomes an underscore, so
        /// "my-ext.v2" becomes "my_ext_v2" before the base class applies its own rules.
        /// </summary>
        protected override string ValidateResourceName(string _intendedName)
        {
            // Replace invalid characters
            string replaced = Regex.Replace(_intendedName, @"[^0-9a-zA-Z_]", "_");
            return base.ValidateResourceName(replaced);
        }

        /// <summary>
        /// Fills a new model from the document's top-level elements and copies the extension's
        /// files when _gmx is given, then registers the model. model.name is set from the resource
        /// name before the loop, because the file copying below needs model.resourceDirectory().
        /// </summary>
        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            // add to new model system...
            GMExtension_Model model = IDE.ModelManager.CreateObject<GMExtension_Model>("GMExtension");
            // create all the sub-structures i might need...
            model.iosSystemFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();
            // Lists are created up front so the cases below can add to them, and the model holds
            // empty lists rather than null when an element is absent.
            model.iosThirdPartyFrameworkEntries = new List<GMExtensionFrameworkEntry_Model>();
            model.androidPermissions = new List<string>();
            model.IncludedResources = new List<string>();
            model.files = new List<GMExtensionFile_Model>();
            // set a few defaults in case my version is missing some data
            model.androidProps = true;
            // androidProps and iosProps start as true, so the platform source folders are copied
            // unless the document turns them off.
            model.iosProps = true;
            model.name = ValidateResourceName(Name);
            model.exportToGame = true;
            // Reset per import, so a value left over from an earlier import cannot show through.
            GMLReparsed = false;

            // Only direct children of the extension root are read, and an element name can appear
            // more than once; a repeated scalar element keeps the last value.
            foreach (XmlNode node in _doc.SelectNodes("/extension/*"))
            {
                switch (node.Name)
                {
                    // The document's date and name are ignored; the name always comes from the
                    // validated resource name.
                    case "date":
                        break;
                    case "name":
                        break;
                    case "version":
                        model.version = node.InnerText;
                        break;
                    case "packageID":
                        model.packageID = node.InnerText;
                        break;
                    case "ProductID":
                        model.productID = node.InnerText;
                        break;
                    case "author":
                        model.author = node.InnerText;
                        break;
                    case "license":
                        model.license = node.InnerText;
                        break;
                    case "description":
                        model.description = node.InnerText;
                        break;
                    case "helpfile":
                        model.helpfile = node.InnerText;
                        break;
                    case "iosProps":
                        // GMXHelper.GetBoolean converts the element text to the flag.
                        model.iosProps = GMXHelper.GetBoolean(node.InnerText);
                        break;
                    case "androidProps":
                        model.androidProps = GMXHelper.GetBoolean(node.InnerText);
                        break;
                    case "installdir":
                        model.installdir = node.InnerText;
                        break;
                    case "classname":
                        model.classname = node.InnerText;
                        break;
                    case "androidclassname":
                        model.androidclassname = node.InnerText;
                        break;
                    case "sourcedir":
                        model.sourcedir = node.InnerText;
                        break;
                    case "androidsourcedir":
                        model.androidsourcedir = node.InnerText;
                        break;
                    case "macsourcedir":
                        model.macsourcedir = node.InnerText;
                        break;
					case "maclinkerflags":
                        model.maclinkerflags = node.InnerText;
                        break;
                    case "iosplistinject":
                        model.iosplistinject = node.InnerText;
                        break;
                    case "maccompilerflags":
                        model.maccompilerflags = node.InnerText;
                        break;
                    case "androidinject":
                        model.androidinject = node.InnerText;
                        break;
                    case "androidmanifestinject":
                        model.androidmanifestinject = node.InnerText;
                        break;
                    case "androidactivityinject":
                        model.androidactivityinject = node.InnerText;
                        break;
                    case "gradleinject":
                        model.gradleinject = node.InnerText;
                        break;
                    case "iosSystemFrameworks":
                        foreach (XmlNode framework in node.ChildNodes)
                        {
                            GMExtensionFrameworkEntry_Model entry = IDE.ModelManager.CreateObject<GMExtensionFrameworkEntry_Model>("GMExtensionFrameworkEntry");
                            // No weak attribute means false; any value other than "0" means true,
                            // so weak="1" and weak="" both mark a weak reference.
                            entry.weakReference = ( (framework.Attributes["weak"] != null) ? (framework.Attributes["weak"].Value != "0") : false);
                            entry.frameworkName = framework.InnerText;
                            model.iosSystemFrameworkEntries.Add(entry);
                        }
                        break;
                    case "iosThirdPartyFrameworks":
                        foreach (XmlNode framework in node.ChildNodes)
                        {
                            GMExtensionFrameworkEntry_Model entry = IDE.ModelManager.CreateObject<GMExtensionFrameworkEntry_Model>("GMExtensionFrameworkEntry");
                            entry.weakReference = ( (framework.Attributes["weak"] != null) ? (framework.Attributes["weak"].Value != "0") : false);
                            entry.frameworkName = framework.InnerText;
                            model.iosThirdPartyFrameworkEntries.Add(entry);
                        }
                        break;
                    // Every file is added to the model, but its data is copied only when a GMXFile
                    // is supplied.
                    case "files":
                        {
                            foreach (XmlNode fileNode in node.SelectNodes("file"))
                            {
                                // model.name is passed so a conversion warning can name the
                                // extension.
                                GMExtensionFile_Model file = GMXExtensionFile.ReadFromXmlNode(fileNode, model.name);
                                if (_gmx != null)
                                {
                                    // Source is the folder named after the resource file, inside
                                    // the directory of the project document; destination is the
                                    // model's resource directory under the project directory.
                                    string srcPath = FileAPIPath.Combine(_gmx.m_GMXPath, ResourceFileName);
                                    string destPath = FileAPIPath.Combine(DefaultMacros.ProjectDir, model.resourceDirectory());
                                    // Only the destination's parent folder is created here; the
                                    // .gml path in CopyAndReparseFile also creates the destination
                                    // file's own folder before writing.
                                    if (!System.IO.Directory.Exists(FileAPIPath.GetDirectoryName(destPath)))
                                        System.IO.Directory.CreateDirectory(FileAPIPath.GetDirectoryName(destPath));

                                    string filename = file.filename;
                                    string srcName = FileAPIPath.Combine(srcPath, filename);
                                    string destName = FileAPIPath.Combine(destPath, filename);
                                    // file.filename is joined onto both folders, so a file keeps
                                    // its relative name in the new location.
                                    CopyAndReparseFile(filename, srcName, destName);

                                    // Proxy files are copied or reparsed the same way and land
                                    // beside the main file.
                                    foreach (GMProxyFile_Model proxyFile in file.ProxyFiles)
                                    {
                                        srcName = FileAPIPath.Combine(srcPath, proxyFile.proxyName);
                                        destName = FileAPIPath.Combine(destPath, proxyFile.proxyName);
                                        CopyAndReparseFile(proxyFile.proxyName, srcName, destName);
                                    }
                                }

                                model.files.Add(file);
                            }
                            break;
                        }

                    // Only child elements named Resource are kept; any other children are skipped
                    // without a log entry.
                    case "IncludedResources":
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            if (childNode.Name == "Resource")
                            {
                                model.IncludedResources.Add(childNode.InnerText);
                            }
                        }
                        break;
                    case "androidPermissions":
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            if (childNode.Name == "Permission")
                            {
                                model.androidPermissions.Add(childNode.InnerText);
                            }
                        }
                        break;
                    // The "default" config, matched without regard to case, sets the model's own
                    // masks. Any other name sets the same fields inside PushConfig and PopConfig.
                    // A Config without a name attribute or a CopyToMask element, or with a
                    // non-numeric mask, throws and ends the import.
                    case "ConfigOptions":
                        foreach (XmlNode configNode in node.SelectNodes("Config"))
                        {
                            string configName = configNode.Attributes["name"].Value;
                            long copyToMask = Convert.ToInt64(configNode.SelectSingleNode("CopyToMask").InnerText);

                            if (configName.Equals("default", StringComparison.OrdinalIgnoreCase))
                            {
                                // Both target masks take the same value, so every target the
                                // extension is copied to is also listed as supported.
                                model.copyToTargets = copyToMask;
                                model.supportedTargets = copyToMask;
                            }
                            else
                            {
                                model.PushConfig(configName, false);
                                model.copyToTargets = copyToMask;
                                model.supportedTargets = copyToMask;
                                model.PopConfig(true);
                            }
                        }
                        break;
                    default:
                        // Unrecognised elements are logged under the type name and otherwise
                        // ignored.
                        GMXHelper.LogUnknownNode("GMExtension", node);
                        break;
                }
            }

            //copy properties directories
            if (model.androidProps || model.iosProps)
            {
                // Runs after the loop, so the props flags reflect the document, and only when a
                // GMXFile gives a source folder.
                if (_gmx != null)
                {
                    string srcPath = FileAPIPath.Combine(_gmx.m_GMXPath, ResourceFileName);
                    string destPath = FileAPIPath.Combine(DefaultMacros.ProjectDir, model.resourceDirectory());
                    string src, dst;

                    if (model.androidProps)
                    {
                        src = FileAPIPath.Combine(srcPath, "AndroidSource");
                        dst = FileAPIPath.Combine(destPath, "AndroidSource");
                        CopyDirectory(src, dst);
                    }

                    if (model.iosProps)
                    {
                        src = FileAPIPath.Combine(srcPath, "iOSSource");
                        dst = FileAPIPath.Combine(destPath, "iOSSource");
                        CopyDirectory(src, dst);

                        // iOS has two source folders, and both are copied when iosProps is true.
                        src = FileAPIPath.Combine(srcPath, "iOSSourceFromMac");
                        dst = FileAPIPath.Combine(destPath, "iOSSourceFromMac");
                        CopyDirectory(src, dst);
                    }
                }
            }
            // build a resource
            ResourceManager.ResourceImported(model, ResourceTreePath, ResourceIndex);
        }

        /// <summary>
        /// Blocks until the directory copy finishes, so later steps can rely on the copied files.
        /// </summary>
        private void CopyDirectory(string _srcDir, string _destDir)
        {
            FileAPI.FileSystem.CopyDirectory(_srcDir, _destDir, null, null, 0, null, null).wait();
        }

        /// <summary>
        /// A source path ending in ".gml", compared with case, is read, reparsed and written to
        /// _destName. Any other file is copied unchanged. Both paths wait for completion, so the
        /// file is in place or has failed before the caller continues.
        /// </summary>
        private void CopyAndReparseFile(string _filename, string _srcName, string _destName)
        {
            // check if it is the image or the gml file
            if (_srcName.EndsWith(".gml"))
            {
                //read in file and reparse it before saving it out
                FileAPI.FileSystem.ReadText(_srcName
                    , delegate (object sender, object state)
                    {
                        // Only a successful read reaches this callback, so the flag means at least
                        // one .gml file was read.
                        GMLReparsed = true;
                        // we called asynchronously; sender is our actual string
                        string strText = sender.ToString();
                        // _filename is passed as the name for every section of this file.
                        string strReparse = GML1XReparse(strText, _filename);
                        //save out to file in build directory
                        FileAPI.FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(_destName), null, null).wait();
                        FileAPI.FileSystem.WriteText(_destName
                            , strReparse
                            , null, null
                            , FileAPI.eFileMode.CreateNew
                            ).wait();
                    }
                    , delegate (global::Core.CoreOS.FileAPI.FileError err, string path, object state)
                    {
                        // A failed read is ignored: nothing is written and GMLReparsed is not set.
                        return;
                    }
                ).wait();
            }
            else
            {
                //copy our current image file
                FileAPI.FileSystem.CopyFile(_srcName, _destName).wait();
            }
        }
    }

    /// <summary>
    /// Static readers that turn an extension's file element and its children into models;
    /// ReadFromXml calls the top-level one for each file.
    /// </summary>
    public class GMXExtensionFile
    {
        public class Function
        {
            /// <summary>
            /// Builds a function model from its child elements. kind, returnType and argCount are
            /// parsed with Convert.ToInt32, so non-numeric text throws.
            /// </summary>
            public static GMExtensionFunction_Model ReadFromXmlNode(XmlNode _node)
            {
                GMExtensionFunction_Model model = IDE.ModelManager.CreateObject<GMExtensionFunction_Model>("GMExtensionFunction");
                model.args = new List<int>();

                foreach (XmlNode node in _node.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "name":
                            model.name = node.InnerText;
                            break;
                        case "externalName":
                            model.externalName = node.InnerText;
                            break;
                        case "kind":
                            model.kind = Convert.ToInt32(node.InnerText);
                            break;
                        case "help":
                            model.help = node.InnerText;
                            break;
                        case "returnType":
                            model.returnType = Convert.ToInt32(node.InnerText);
                            break;
                        case "argCount":
                            model.argCount = Convert.ToInt32(node.InnerText);
                            break;
                        case "args":
                            // ".//arg" matches arg elements at any depth under args, and adds them
                            // in document order.
                            foreach (XmlNode arg in node.SelectNodes(".//arg"))
                            {
                                model.args.Add(Convert.ToInt32(arg.InnerText));
                            }
                            break;
                        default:
                            GMXHelper.LogUnknownNode("GMExtensionFile.Function", node);
                            break;
                    }
                }

                return model;
            }
        }

        public class Constant
        {
            /// <summary>
            /// Builds a constant model; the name element fills constantName and the value is kept
            /// as text.
            /// </summary>
            public static GMExtensionConstant_Model ReadFromXmlNode(XmlNode _node)
            {
                GMExtensionConstant_Model model = IDE.ModelManager.CreateObject<GMExtensionConstant_Model>("GMExtensionConstant");

                foreach (XmlNode node in _node.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "name":
                            model.constantName = node.InnerText;
                            break;
                        case "value":
                            model.value = node.InnerText;
                            break;
                        case "hidden":
                            model.hidden = GMXHelper.GetBoolean(node.InnerText);
                            break;
                        default:
                            GMXHelper.LogUnknownNode("GMExtensionFile.Constant", node);
                            break;
                    }
                }

                return model;
            }
        }

        public class ProxyFile
        {
            /// <summary>
            /// Builds a proxy-file model from Name and TargetMask elements; TargetMask is parsed as
            /// a 64-bit number.
            /// </summary>
            public static GMProxyFile_Model ReadFromXmlNode(XmlNode _node)
            {
                GMProxyFile_Model model = IDE.ModelManager.CreateObject<GMProxyFile_Model>("GMProxyFile");

                foreach (XmlNode node in _node.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Name":
                            model.proxyName = node.InnerText;
                            break;
                        case "TargetMask":
                            model.TargetMask = Convert.ToInt64(node.InnerText);
                            break;
                        default:
                            GMXHelper.LogUnknownNode("GMExtensionFile.ProxyFile", node);
                            break;
                    }
                }

                return model;
            }
        }

        /// <summary>
        /// Fills a file model from child elements, with its three lists created first so they are
        /// never null. Unlike the other readers, unknown elements here are skipped without logging.
        /// Its ConfigOptions sets only copyToTargets. After reading, the function argument check
        /// runs.
        /// </summary>
        public static GMExtensionFile_Model ReadFromXmlNode(XmlNode _node, string _extensionName = "")
        {
            GMExtensionFile_Model model = IDE.ModelManager.CreateObject<GMExtensionFile_Model>("GMExtensionFile");
            model.functions = new List<GMExtensionFunction_Model>();
            model.constants = new List<GMExtensionConstant_Model>();
            model.ProxyFiles = new List<GMProxyFile_Model>();

            foreach (XmlNode node in _node.ChildNodes)
            {
                switch (node.Name)
                {
                    case "uncompress":
                        model.uncompress = GMXHelper.GetBoolean(node.InnerText);
                        break;
                    case "filename":
                        model.filename = node.InnerText;
                        break;
                    case "origname":
                        model.origname = node.InnerText;
                        break;
                    case "init":
                        model.init = node.InnerText;
                        break;
                    case "final":
                        model.final = node.InnerText;
                        break;
                    case "kind":
                        model.kind = Convert.ToInt32(node.InnerText);
                        break;
                    case "functions":
                        foreach (XmlNode func in node.SelectNodes("function"))
                        {
                            model.functions.Add(Function.ReadFromXmlNode(func));
                        }
                        break;
                    case "constants":
                        foreach (XmlNode @const in node.SelectNodes("constant"))
                        {
                            model.constants.Add(Constant.ReadFromXmlNode(@const));
                        }
                        break;
                    case "ProxyFiles":
                        foreach (XmlNode proxy in node.SelectNodes("ProxyFile"))
                        {
                            model.ProxyFiles.Add(ProxyFile.ReadFromXmlNode(proxy));
                        }
                        break;
                    case "ConfigOptions":
                        foreach (XmlNode configNode in node.SelectNodes("Config"))
                        {
                            string configName = configNode.Attributes["name"].Value;
                            long copyToMask = Convert.ToInt64(configNode.SelectSingleNode("CopyToMask").InnerText);

                            if (configName.Equals("default", StringComparison.OrdinalIgnoreCase))
                            {
                                model.copyToTargets = copyToMask;
                            }
                            else
                            {
                                model.PushConfig(configName, false);
                                model.copyToTargets = copyToMask;
                                model.PopConfig(true);
                            }
                        }
                        break;
                }
            }

            // Runs for files of kind 1 or with at least one proxy file. Every function with more
            // than four arguments must use one argument type throughout; otherwise a conversion
            // warning is logged.
            if (1 == model.kind || 0 < model.ProxyFiles.Count)
            {
                foreach (GMExtensionFunction_Model func in model.functions)
                {
                    // For example, argCount 5 with args [1,1,2,1,1] hits a mismatch at the third
                    // entry, logs once and stops checking that function. args[0] throws if
                    // argCount is above four but no arg elements were read.
                    if (4 < func.argCount)
                    {
                        // If ANY argument is not of the same type as the first, the whole lot gets 'expect(number)'
                        int firstType = func.args[0];
                        foreach (int argType in func.args)
                        {
                            if (firstType != argType)
                            {
                                GMXFile.WriteLocalisedConversionLog("ConversionLog_ExtensionError", func.name, _extensionName);
                                break;
                            }
                        }
                    }
                }
            }

            // The model is returned whether or not warnings were logged; the check never changes
            // it.
            return model;
        }
    }
}

/*
 * Converts a legacy XML config document into the project's options models. ReadFromXml drives the
 * work: it builds a static table of renamed option names, pushes the config name onto every
 * options controller unless the config is the default one, and hands each option element to
 * ReadConfigOptions. ReadConfigOptions tries, in order, the special value rewrites, texture and
 * audio groups, version parts, the option's platform model (value rewrites, renames, image files,
 * installer files, plain properties) and finally the main options model. Afterwards ReadFromXml
 * writes the gathered version numbers, copies each licensed platform's config folder into the
 * options directory, pops the config, reads the constants and empties the static tables. Those
 * static dictionaries are the state shared between the steps, and the end of each import empties
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using GMTool;
using SolbeTec;
using Core.CoreOS;
using Core.CoreOS.FileAPI;
using FileSystemResult = Core.CoreOS.FileAPI.FileError;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;

namespace SolbeTec.GMX
{
    /// <summary>
    /// Config resource reader. The instance's Name is the config name: it decides whether a config
    /// is pushed, and it locates the Configs/&lt;Name&gt; folder that CopyPlatformInfo copies. Most
    /// of the working state sits in the static dictionaries declared partway down the class.
    /// </summary>
    class GMXConfig : GMXResource
    {
        /// <summary>
        /// Config resources are recognised by this two-part suffix.
        /// </summary>
        internal override string GetResFileExt()
        {
            return ".config.gmx";
        }

        /// <summary>
        /// Imports one config document, and the order below matters. The rename table must exist
        /// before options are read. Version parts collected during the read reach the models only
        /// through FixBuildVersions. Platform folders are copied while the config is still pushed.
        /// The static tables are cleared last so they do not carry over into the next import.
        /// </summary>
        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            // The rename table is built lazily. The end of this method sets it back to null, so
            // each import rebuilds it. Building it also fills the PlatformOptions cache, as a side
            // effect of its GetPlatformOptionModel calls.
            if (RenamedPlatformOptions == null)
            {
                SetRenamedPlatformOptions();
            }

            // push the config on the options models before everything else
            List<GMOptionsBase_Controller> options = ResourceManager.RetrieveResourceListByType<GMOptionsBase_Controller>(null);
            // The check ignores case, so "Default", "DEFAULT" and "default" all count as the
            // default config. Only non-default configs are pushed and popped.
            bool isDefault = Name.ToLower().Equals("default".ToLower());
            if (!isDefault)
            {
                // Every options controller gets the config name before any option is written. As a
                // result, all writes made by ReadConfigOptions, FixBuildVersions and
                // CopyPlatformInfo happen with this config pushed.
                foreach (GMOptionsBase_Controller gmbase in options)
                {
                    gmbase.PushConfig(Name);
                }
            }

            // _gmx.m_GMXPath is the base that every relative file value in the document is
            // combined with when images and installer files are copied.
            ReadConfigOptions(_gmx.m_GMXPath, _doc);
            // Must follow ReadConfigOptions. ParseVersionNumber only gathers
            // major/minor/build/revision parts into PlatformVersions, and this call is where the
            // combined versions reach the platform models.
            FixBuildVersions();
            //Need to check for extension configurations
            CopyPlatformInfo(_gmx.m_GMXPath);

            // now pop it back off again
            if (!isDefault)
            {
                // The pops use the same controller list as the pushes, so each controller pushed
                // above is popped once.
                foreach (GMOptionsBase_Controller gmbase in options)
                {
                    gmbase.PopConfig();
                }
            }

            // Constants are read after the pop, with the config name passed in explicitly rather
            // than through the pushed state. SelectSingleNode yields null when the document has no
            // Config/ConfigConstants/constants node.
            GMXMacros.ReadFromXmlNode(_doc.SelectSingleNode("Config/ConfigConstants/constants"), Name, _gmx);

            // Emptied so the next import, possibly of another config, starts with no cached
            // models, version parts or texture parent names.
            RenamedPlatformOptions.Clear();
            PlatformOptions.Clear();
            PlatformVersions.Clear();
            TexGroupParentLookup.Clear();

            // Setting this field to null is what makes the check at the top of the method rebuild
            // the rename table on the next import.
            RenamedPlatformOptions = null;
        }

        /// <summary>
        /// Walks every option element in document order and routes it through the converters. Each
        /// element's tag name is the option name and its inner text is the value.
        /// </summary>
        void ReadConfigOptions(string _gmxPath, XmlDocument _doc)
        {
            // Newer layouts nest options under Config/Options. If that yields nothing, every
            // direct child of Config is treated as an option instead, which then includes a
            // ConfigConstants element if there is one.
            XmlNodeList gmmconfigelements = _doc.SelectNodes("/Config/Options/*");
            if (gmmconfigelements == null || gmmconfigelements.Count == 0)
            {
                gmmconfigelements = _doc.SelectNodes("/Config/*");
            }

            // Resolves the main options model through the first main options controller's id. This
            // model is the last-resort target for unrouted options and also holds the texture and
            // audio groups. At least one main options controller must exist, or the [0] index
            // throws.
            GMMainOptions_Model options_model = ResourceManager.RetrieveResource(ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>(null)[0].id) as GMMainOptions_Model;

            /* For legacy reasons the options go through a de-serialisation. Options can be platform specifc, but
             * will be stored in the GMMaintOptions unless are explicitly dealt with different. They can also
             * be renamed and in which case will need to be dealt with explicitly.
             */

            foreach (XmlNode child in gmmconfigelements)
            {
                // Tag names are lowercased so every comparison below, and every rename-table key,
                // matches against lowercase literals. The value is kept exactly as written.
                string name = child.Name.ToLower();
                string value = child.InnerText;

                // Maps the older platform spelling onto the current one, so platform extraction
                // and all name checks below see "amazonfire". For example,
                // "option_androidfire_icon_ldpi" becomes "option_amazonfire_icon_ldpi".
                if (name.Contains("_androidfire_"))
                {
                    name = name.Replace("_androidfire_", "_amazonfire_");
                }

                // Set by the dedicated readers and combined with |=, so a later check cannot clear
                // it. When true, the generic routing at the end of the loop is skipped.
                bool optionHandled = false;

                // special one case where variable does not directly match
                if ("option_ecma" == name)
                {
                    // Only the exact text "true" enables it; "True", "1" and "-1" all leave it
                    // false. The value goes straight to the project controller, not to an options
                    // model.
                    bool ecmaEnabled = false;
                    if (value == "true")
                    {
                        ecmaEnabled = true;
                    }
                    ResourceManager.ProjectController.option_ecma = ecmaEnabled;
                    optionHandled = true;
                }

                // The stored value is an index among extension functions taking exactly six
                // arguments, counted across extensions, then files, then functions. It is replaced
                // by that function's name: index 1 with six-argument functions A then B gives "B".
                // If there are fewer, the value becomes "-1". The option is not marked handled, so
                // the rewritten value continues to the generic setters. Non-numeric text makes
                // Int32.Parse throw.
                if (name.Equals("option_html5_loadingbar"))
                {
                    int progressbarOption = Int32.Parse(value);
                    List<GMExtension_Controller> extensions = ResourceManager.RetrieveResourceListByType<GMExtension_Controller>(null);
                    int count = 0;
                    value = "-1";
                    bool found = false;
                    foreach (GMExtension_Controller ext in extensions)
                    {
                        foreach (GMExtensionFile_Controller filectrl in ext.files)
                        {
                            foreach (GMExtensionFunction_Controller functionctrl in filectrl.functions)
                            {
                                // Only six-argument functions advance the counter, so functions
                                // with other argument counts do not shift the index.
                                if (6 == functionctrl.argCount)
                                {
                                    if (count == progressbarOption)
                                    {
                                        value = functionctrl.name;
                                        found = true;
                                        // The found flag carries this break out through the file
                                        // loop and the extension loop.
                                        break;
                                    }
                                    ++count;
                                }
                            }
                            if (found) break;
                        }
                        if (found) break;
                    }
                }

                // texture group options
                if (name.IndexOf("option_texturegroup") == 0)
                {
                    optionHandled |= ReadTextureGroupOption(name, value, options_model.graphics_options);
                }

                // audio group options
                if (name.IndexOf("option_audiogroup") == 0)
                {
                    optionHandled |= ReadAudioGroupOption(name, value, options_model.audio_options);
                }

                // Computed from the lowercased name before the per-OS app id rename further down.
                // A renamed id therefore still routes to the platform of its original name; for
                // example, "option_windows_steam_app_id" gives "windows".
                string platform = GetPlatformFromName(name);

                // Options for these two platforms are dropped entirely: continue skips version
                // parsing, renames and every setter.
                if (platform == "tizen" || platform == "win8")
                {
                    // Platform has been lost, ignore this option and move on.
                    continue;
                }

                // ok, the platform exists here so we need some extra checks
                if (name.Contains("version"))
                {
                    // Any name containing "version" is offered to the version collector. Names it
                    // does not treat as a version part return false and keep flowing; for example,
                    // "option_android_min_sdk_version" goes on to the rename table.
                    optionHandled |= ParseVersionNumber(platform, name, value);
                }

                // If old Steam AppIDs found copy to new option if it isn't quite blank.
                if (name.IndexOf("option_windows_steam_app_id") == 0)
                {
                    // A blank or "0" id leaves the old name untouched, so the option goes down the
                    // normal route. Any other value is moved onto the shared "option_steam_app_id"
                    // and logged with the OS it came from.
                    if (!String.IsNullOrEmpty(value) && value != "0")
                    {
                        name = "option_steam_app_id";
                        GMXFile.WriteLocalisedConversionLog("ConversionLog_SteamID", new string[] { Language.GetString("ConversionLog_Windows") });
                    }
                }
                else if (name.IndexOf("option_linux_steam_app_id") == 0)
                {
                    // Same rule as above, for the Linux-specific id.
                    if (!String.IsNullOrEmpty(value) && value != "0")
                    {
                        name = "option_steam_app_id";
                        GMXFile.WriteLocalisedConversionLog("ConversionLog_SteamID", new string[] { Language.GetString("ConversionLog_Linux") });
                    }
                }
                else if (name.IndexOf("option_mac_steam_app_id") == 0)
                {
                    // Same rule as above, for the Mac-specific id.
                    if (!String.IsNullOrEmpty(value) && value != "0")
                    {
                        name = "option_steam_app_id";
                        GMXFile.WriteLocalisedConversionLog("ConversionLog_SteamID", new string[] { Language.GetString("ConversionLog_Mac") });
                    }
                }
                
                // Both options are stored as a quoted, comma-separated list and are turned into
                // newline-separated entries. For languages, the value "en","fr" becomes "en\nfr"
                // still wrapped in quotes, and Substring(1, Length - 2) strips both quotes.
                // Ratings only drop the first character here; the trailing quote goes with TrimEnd
                // below. A value shorter than the characters being removed makes Substring throw.
                if (name.IndexOf("option_xbone_ratings") == 0 || name.IndexOf("option_xbone_languages") == 0)
                {
                    // This replaces all the Syntax ",.
                    value = value.Replace("\",\"", "\n");
                    // Covers entries whose next item starts with '<' rather than a quote, keeping
                    // the '<' at the start of the new line.
                    value = value.Replace("\",<", "\n<");
                    // This still leaves the extra '"' at the end of the field
                    // First character also need to be removed
                    if (name.IndexOf("option_xbone_ratings") == 0)
                        value = value.Substring(1);
                    else
                        // Remove the start and end for Languages.
                        value = value.Substring(1, value.Length - 2);
                    // This replaces the double ""
                    value = value.Replace("\"\"", "\"");
                    // Removes any quote left at the end of the last entry; for ratings, this is
                    // what drops the closing quote.
                    value = value.TrimEnd('"');
                }

                // Length 12 is exactly "option_scale", so longer names such as
                // "option_scaleprogress" do not match. The flag is inverted: "0" becomes "1" and
                // anything else becomes "0". The windows rename table then moves it to
                // "option_windows_scale".
                if (name.IndexOf("option_scale") == 0 && name.Length == 12)
                {
                    if (value == "0")
                        value = "1";
                    else
                        value = "0";
                }
                // The per-platform scale flags use the same inversion as the legacy option above:
                // "0" becomes "1" and every other value becomes "0".
                if (name.Equals("option_xbone_scale") ||
                    name.Equals("option_xboxseriesxs_scale") ||
                    name.Equals("option_android_scale") ||
                    name.Equals("option_html5_scale") ||
                    name.Equals("option_ios_scale") ||
                    name.Equals("option_linux_scale") ||
                    name.Equals("option_mac_scale") ||
                    name.Equals("option_ps4_scale") ||
                    name.Equals("option_ps5_scale") ||
                    name.Equals("option_wasm_scale") ||
                    name.Equals("option_operagx_scale"))
                {
                    if (value == "0")
                        value = "1";
                    else
                        value = "0";
                }

                // Old device codes 1, 2 and 3 shift down to 0, 1 and 2. Any other value, including
                // an empty one, is missing from the dictionary and throws KeyNotFoundException.
                // The rename table then moves the result to "option_ios_devices".
                if (name.Equals("option_ios_device_type"))
                {
                    value = new Dictionary<string, string>
                    {
                        { "1", "0" }, // .iPhone = "iphone" }
                        { "2", "1" }, // .iPad = "ipad" }
                        { "3", "2" } // .Universal = "universal"}
                    }[value];
                }

                // Colour values lose their first character and gain an opaque alpha prefix, so
                // "#123456" becomes "#FF123456". The background colour is later renamed to the
                // splash screen colour option.
                if ((name.IndexOf("option_xbone_splash_screen_colour") == 0) ||
                    (name.IndexOf("option_xbone_background_colour") == 0))
                {
                    value = "#FF" + value.Substring(1);
                }

                // A manifest still pointing at the default config folder is redirected to the copy
                // under the options directory. The prefix test is case-sensitive and uses
                // backslashes; any other path is left as written.
                if ((name.IndexOf("option_xbone_network_manifest_file") == 0) &&
                    (value.IndexOf(@"Configs\Default\XboxOne") == 0))
                {
                    value = FileAPIPath.Combine("${options_dir}", "xboxone", "network_config.man");
                }

                // Routing falls through in order: the platform-agnostic option, then the option's
                // platform model, then the main options model. Each step returns true only when it
                // consumed the option, and the && chain stops at the first one that did.
                if (!optionHandled && !TryPlatformAgnosticOption(name, value) && !TrySettingPlatformOption(_gmxPath, name, value, platform))
                {
                    // no man's land option, try main options
                    SetOption(name, value, options_model);
                }
            }

            // Parents are resolved only after every option is read, because a parent is stored by
            // group name and that group may be named by an element later in the document.
            PatchTextureGroupParents(options_model.graphics_options);
        }

        private void PatchTextureGroupParents(GMGraphicsOptions_Model _options)
        {
            foreach (GMTextureGroup_Model texGroup in _options.textureGroups)
            {
                string parent = "";
                // Null entries in the list are skipped, both here and in the name search below.
                if (texGroup != null && TexGroupParentLookup.TryGetValue(texGroup.id, out parent))
                {
                    if (!String.IsNullOrEmpty(parent) && "<none>" != parent)
                    {
                        GMTextureGroup_Model parentTexGroup = _options.textureGroups.FirstOrDefault(_tex => _tex != null && _tex.groupName == parent);
                        if (parentTexGroup != null)
                        {
                            texGroup.groupParent = parentTexGroup.id;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Option names are used directly as property names: the public property is looked up by
        /// exact, case-sensitive name on the model's runtime type. A miss writes a console warning
        /// and returns null, which SetProperty turns into a false result.
        /// </summary>
        internal PropertyInfo GetPropertyInfo(string _optionName, GMOptionsBase_Model _options)
        {
            PropertyInfo propInfo = _options.GetType().GetProperty(_optionName);
            if (propInfo != null)
            {
                return propInfo;
            }
            Console.WriteLine("WARNING: Failed to find Options property '" + _optionName + "'");
            return null;
        }

        /// <summary>
        /// Converts legacy boolean text. "-1" and "1" are true and "0" is false. Anything else goes
        /// through bool.TryParse, so "True" and "false" work in any letter case, and unparsable
        /// text counts as false. A null value throws on the first Equals call.
        /// </summary>
        private bool GMS1ToBool(string _optionValue)
        {
            // '-1' for true or '0' for false
            if (_optionValue.Equals("-1")) return true;
            if (_optionValue.Equals("1")) return true;
            if (_optionValue.Equals("0")) return false;

            // Just try converting...
            bool value;
            return (bool.TryParse(_optionValue, out value) && value);
        }

        /// <summary>
        /// Converts the option text to the property's type and assigns it. Bool properties go
        /// through GMS1ToBool first, Colour is built from the string, and enums are parsed by name
        /// or numeric text. Everything else uses Convert.ChangeType, so "3" for an int property
        /// gives 3. Conversion failures are caught, logged and reported as false.
        /// </summary>
        private bool SetProperty(PropertyInfo _propInfo, Object _targetModel, Object _optionValue)
        {
            // returns true if the propery has the same type as the supplied option value and the value itself was successfully assigned
            if (_propInfo == null) return false;

            if (_propInfo.PropertyType == typeof(bool))
            {
                // Callers pass option text here, and this bool conversion runs before the try
                // block.
                var optionValueStr = _optionValue as string;
                _optionValue = GMS1ToBool(optionValueStr);
            }

            // Colour and enum just have to be special cased...
            try
            {
                object value = null;
                if (_propInfo.PropertyType == typeof(Colour))
                {
                    value = new Colour(_optionValue as string);
                }
                else if (_propInfo.PropertyType.IsEnum && _optionValue.GetType() == typeof(string))
                {
                    // Enum.Parse accepts a member name (case-sensitive) or numeric text, so "1"
                    // selects the member whose value is 1.
                    value = Enum.Parse(_propInfo.PropertyType, _optionValue as string);
                }
                else
                {
                    // Convert.ChangeType throws on text that does not fit the target type, for
                    // example "abc" for an int; the catch below turns that into a warning and a
                    // false result.
                    value = Convert.ChangeType(_optionValue, _propInfo.PropertyType);
                }

                object currValue = _propInfo.GetValue(_targetModel);
                // The setter runs only when the converted value differs from the current one, so
                // re-importing an identical value causes no assignment. Either way the call counts
                // as success.
                if ((currValue != null && !currValue.Equals(value)) ||
                    (currValue == null && null != value ))
                {
                    _propInfo.SetValue(_targetModel, value);
                }

                return true;
            }
            catch (Exception)
            {
                Console.WriteLine("WARNING: Failed to set Options property '" + _propInfo.Name + "', value=" + ((_optionValue != null) ? _optionValue.ToString() : null));
            }
            return false;
        }

        /// <summary>
        /// The first run of digits in the name is the group index; for example,
        /// "option_audiogroups2" gives 2. Missing groups up to that index are created and named
        /// "Default&lt;i&gt;": with one existing group and index 3, Default1, Default2 and Default3
        /// are added. Names with no digits return false.
        /// </summary>
        private bool ReadAudioGroupOption(string _optionName, string _optionValue, GMAudioOptions_Model _optionsModel)
        {
            Match match = Regex.Match(_optionName, @"(\d+)");
            if (match.Success)
            {
                // group index
                int group_index = int.Parse(match.Groups[0].Value);

                // create enough audioGroup models
                bool modified = false;
                // Works on a copy and assigns the whole list back only when it grew, so the
                // audioGroups property is set to the extended list rather than the existing list
                // being changed in place.
                List<GMAudioGroup_Model> audioGroups = new List<GMAudioGroup_Model>(_optionsModel.audioGroups);
                if (group_index >= audioGroups.Count)
                {
                    for (int i = audioGroups.Count; i < group_index + 1; i++)
                    {
                        audioGroups.Add(IDE.ModelManager.CreateObject<GMAudioGroup_Model>("GMAudioGroup"));
                        // Counting starts from the old list length, so existing groups keep their
                        // names and only the new ones get default names.
                        audioGroups[audioGroups.Count - 1].groupName = "Default" + i;
                        modified = true;
                    }
                }

                // set the group values
                GMAudioGroup_Model audioGroup = audioGroups[group_index];
                if (modified)
                {
                    _optionsModel.audioGroups = audioGroups;
                }

                // The plural prefix carries the group's name. Any other audio group option is
                // accepted and returns true without changing the model.
                if (_optionName.IndexOf("option_audiogroups") == 0)
                {
                    audioGroup.groupName = _optionValue;
                }
                else
                {
                    // ignore any extra properties, at the moment no group options are held

                    // extract the property name
                    String indexStr = group_index.ToString();
                    // The property name starts one character past the index digits, skipping the
                    // underscore: "option_audiogroup1_foo" gives "foo".
                    int namestart = _optionName.IndexOf(indexStr) + indexStr.Length + 1;
                    String property = _optionName.Substring(namestart, _optionName.Length - namestart);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same index and group-creation scheme as audio groups, applied to the texture
        /// groups in the main graphics options. After the index, "parent" is held back in
        /// TexGroupParentLookup, "nocropping" is inverted into "autocrop", and any other suffix is
        /// set by reflection under that exact name. A name containing digits returns true whether
        /// or not the property exists.
        /// </summary>
        private bool ReadTextureGroupOption(string _optionName, string _optionValue, GMGraphicsOptions_Model _optionsModel)
        {
            Match match = Regex.Match(_optionName, @"(\d+)");
            if (match.Success)
            {
                // group index
                int group_index = int.Parse(match.Groups[0].Value);

                // create enough textureGroup models
                bool modified = false;
                List<GMTextureGroup_Model> texGroups = new List<GMTextureGroup_Model>(_optionsModel.textureGroups);
                if (group_index >= texGroups.Count)
                {
                    for (int i = texGroups.Count; i < group_index + 1; i++)
                    {
                        texGroups.Add(IDE.ModelManager.CreateObject<GMTextureGroup_Model>("GMTextureGroup"));
                        texGroups[texGroups.Count - 1].groupName = "Default" + i;
                        modified = true;
                    }
                }

                // set the group values
                GMTextureGroup_Model texGroup = texGroups[group_index];
                if (modified)
                {
                    _optionsModel.textureGroups = texGroups;
                }

                if (_optionName.IndexOf("option_texturegroups") == 0)
                {
                    texGroup.groupName = _optionValue;
                }
                else
                {
                    // extract the property name and get it's info
                    String indexStr = group_index.ToString();
                    // For example, "option_texturegroup0_scaled" gives index text "0" and property
                    // "scaled".
                    int namestart = _optionName.IndexOf(indexStr) + indexStr.Length + 1;
                    String property = _optionName.Substring(namestart, _optionName.Length - namestart);
                    if (property.Equals("parent"))
                    {
                        // Only the parent's name is stored, keyed by this group's id. It cannot be
                        // turned into an id yet, because the parent group may not exist until
                        // later elements are read.
                        TexGroupParentLookup[texGroup.id] = _optionValue;
                    }
                    else if (property != "nocropping")
                    {
                        // An unknown suffix gives a null PropertyInfo, which SetProperty rejects
                        // without a warning, since GetPropertyInfo is not used here.
                        PropertyInfo propInfo = typeof(GMTextureGroup_Model).GetProperty(property);
                        SetProperty(propInfo, texGroup, _optionValue);
                    }
                    else if (property == "nocropping")
                    {
                        property = "autocrop";
                        PropertyInfo propInfo = typeof(GMTextureGroup_Model).GetProperty(property);
                        // Inverted because the old flag says "no cropping" and the new one says
                        // "crop": "-1" becomes "False" and "0" becomes "True", and SetProperty
                        // reads that text back through GMS1ToBool.
                        _optionValue = (!GMS1ToBool(_optionValue)).ToString();
                        SetProperty(propInfo, texGroup, _optionValue);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the first seven characters, the length of "option_", and keeps the text up to the
        /// next underscore: "option_android_icon_ldpi" gives "android". With no further underscore,
        /// the option is treated as a windows one, as with "option_fullscreen". Names shorter than
        /// seven characters make Substring throw.
        /// </summary>
        private string GetPlatformFromName(string _name)
        {
            // first extract the platform so
            string platform = _name.Substring(7);

            int underscore = platform.IndexOf('_');
            // special case for windows
            if (-1 == underscore)
            {
                return "windows";
            }

            platform = platform.Substring(0, underscore);
            // The name is already lowercase when called from ReadConfigOptions; this keeps the
            // result lowercase for any other caller too.
            platform = platform.ToLower();
            return platform;
        }

        /// <summary>
        /// Maps a texture group id to its parent group's name. ReadTextureGroupOption fills it and
        /// PatchTextureGroupParents resolves it; it is emptied at the end of each import.
        /// </summary>
        internal static IDictionary<Guid, String> TexGroupParentLookup = new Dictionary<Guid, String>();
        /// <summary>
        /// Maps a platform to its version, built one part at a time by ParseVersionNumber and
        /// written to the platform model by FixBuildVersions.
        /// </summary>
        internal static IDictionary<String, BuildVersion> PlatformVersions = new Dictionary<string, BuildVersion>();
        /// <summary>
        /// Maps each options model to a table of old option name → new name, where an empty new
        /// name means the option is dropped. It is null between imports; ReadFromXml builds it on
        /// entry.
        /// </summary>
        internal static IDictionary<GMOptionsBase_Model, Dictionary<string, string>> RenamedPlatformOptions = null;
        /// <summary>
        /// Caches platform string → options model for GetPlatformOptionModel. Several platform
        /// strings can point at the same model.
        /// </summary>
        internal static IDictionary<string, GMOptionsBase_Model> PlatformOptions = new Dictionary<string, GMOptionsBase_Model>();

        /// <summary>
        /// Collects one version part per option into PlatformVersions, starting from the parts
        /// already gathered for that platform. The windows names are checked before the generic
        /// "_build" test, because "option_windows_build_version" also contains "_build" but maps to
        /// revision. Names that are not version parts return false and continue down the chain. A
        /// part whose value is not a number still counts as consumed.
        /// </summary>
        private bool ParseVersionNumber(String _platform, String _optionName, String _optionValue)
        {
            // Names such as "option_version_..." have "version" as their platform and are left for
            // the later routes.
            if ("version" == _platform)
            {
                return false;
            }

            BuildVersion version;
            if (!PlatformVersions.TryGetValue(_platform, out version))
            {
                version = new BuildVersion();
            }

            int value;
            // The build tools names contain "_build" and would otherwise be read as a build
            // number. Returning false lets the rename table move them to the build tools options.
            if ("option_android_build_tools_version" == _optionName || "option_amazonfire_build_tools_version" == _optionName)
            {
                return false;
            }
            else if ("option_windows_mainor_version" == _optionName)
            {
                // A non-numeric value leaves that part unchanged, but the version is still stored
                // below and the option counts as handled.
                if (Int32.TryParse(_optionValue, out value))
                {
                    version.minor = value;
                }
            }
            else if ("option_windows_build_version" == _optionName)
            {
                if (Int32.TryParse(_optionValue, out value))
                {
                    version.revision = value;
                }
            }
            else if ("option_windows_release_version" == _optionName)
            {
                if (Int32.TryParse(_optionValue, out value))
                {
                    version.build = value;
                }
            }
            else if (_optionName.Contains("_major"))
            {
                if (Int32.TryParse(_optionValue, out value))
                {
                    version.major = value;
                }
            }
            else if (_optionName.Contains("_minor"))
            {
                if (Int32.TryParse(_optionValue, out value))
                {
                    version.minor = value;
                }
            }
            else if (_optionName.Contains("_build"))
            {
                if (Int32.TryParse(_optionValue, out value))
                {
                    version.build = value;
                }
            }
            else if (_optionName.Contains("_revision"))
            {
                if (Int32.TryParse(_optionValue, out value))
                {
                    version.revision = value;
                }
            }
            else
            {
                return false;
            }

            // Storing back keeps the update whether BuildVersion is a class or a struct, and adds
            // the entry on the first part seen for a platform.
            PlatformVersions[_platform] = version;
            return true;
        }

        /// <summary>
        /// Writes each gathered version to that platform model's "option_&lt;platform&gt;_version"
        /// property; for example, "android" uses "option_android_version". Platforms with no model
        /// are skipped. The property must exist: otherwise GetPropertyInfo returns null and reading
        /// PropertyType throws.
        /// </summary>
        private void FixBuildVersions()
        {
            foreach (String platform in PlatformVersions.Keys)
            {
                // Uses the same platform cache as the option routing, so a version collected under
                // a platform string reaches the model that string resolves to, including the
                // windows model for unlisted platforms.
                GMOptionsBase_Model platformOption = GetPlatformOptionModel(platform);

                if (null != platformOption)
                {
                    PropertyInfo versionPropInfo = GetPropertyInfo("option_" + platform + "_version", platformOption);
                    // ChangeType serves only the comparison in the property's type. The
                    // BuildVersion itself is what gets assigned, and only when it differs from the
                    // current value.
                    object correct = System.Convert.ChangeType(PlatformVersions[platform], versionPropInfo.PropertyType);
                    object currVersion = versionPropInfo.GetValue(platformOption);
                    if ((currVersion != null && !currVersion.Equals(correct)) ||
                        (currVersion == null && null != correct))
                    {
                        versionPropInfo.SetValue(platformOption, PlatformVersions[platform]);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the option against its platform's model in a fixed order: value rewrites, old-name
        /// renames, image files, installer files, then a plain property of the same name. It
        /// returns false when the platform has no model or no step took the option, which leaves
        /// the option for the main options model.
        /// </summary>
        private bool TrySettingPlatformOption(String _gmxpath, String _optionName, String _optionValue, String _platform)
        {
            // find the platform option model
            GMOptionsBase_Model platformOption = GetPlatformOptionModel(_platform);
            if (null == platformOption)
            {
                // platform is not licensed for this project so no point parsing the option value
                return false;
            }
            else if (!TrySpecialSetting(_optionName, _optionValue, platformOption) &&
                     !TrySettingRenamedPlatformOption(_gmxpath, _optionName, _optionValue, platformOption, _platform) &&
                     !CheckImages(_gmxpath, _optionName, _optionValue, _platform, platformOption) &&
                     !CheckExtras(_gmxpath, _optionName, _optionValue, _platform, platformOption) &&
                     !SetOption(_optionName, _optionValue, platformOption))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The option name doubles as the property name. The result is SetProperty's, so false
        /// covers both a missing property and a failed conversion.
        /// </summary>
        private bool SetOption(String _name, String _value, GMOptionsBase_Model _options)
        {
            PropertyInfo propInfo = GetPropertyInfo(_name, _options);
            return SetProperty(propInfo, _options, _value);
        }

        /// <summary>
        /// Resolves a platform string to its options model and caches hits in PlatformOptions. A
        /// controller is accepted only when exactly one of that type exists. With zero or several,
        /// the result is null and nothing is cached, so later calls query again.
        /// </summary>
        private GMOptionsBase_Model GetPlatformOptionModel(String _platform)
        {
            GMOptionsBase_Model platformOption;
            // try model lookup
            if (!PlatformOptions.TryGetValue(_platform, out platformOption))
            {
                // build model lookup
                GMOptionsBase_Controller optionsController = null;

                // Platform strings with no case of their own, such as "windows", "amazonfire",
                // "xbone" or "winphone", fall to the default and get the windows model.
                // "androidtv" never gets a model, so its options go on to the main model.
                switch (_platform)
                {
                    case ("android"):
                        List<GMAndroidOptions_Controller> optionAndroid = ResourceManager.RetrieveResourceListByType<GMAndroidOptions_Controller>(null);
                        if (1 == optionAndroid.Count)
                        {
                            optionsController = optionAndroid[0];
                        }
                        break;
                    case ("html5"):
                        List<GMHtml5Options_Controller> optionHtml5 = ResourceManager.RetrieveResourceListByType<GMHtml5Options_Controller>(null);
                        if (1 == optionHtml5.Count)
                        {
                            optionsController = optionHtml5[0];
                        }
                        break;
                    case ("ios"):
                        List<GMiOSOptions_Controller> optionIOS = ResourceManager.RetrieveResourceListByType<GMiOSOptions_Controller>(null);
                        if (1 == optionIOS.Count)
                        {
                            optionsController = optionIOS[0];
                        }
                        break;
                    case ("linux"):
                        List<GMLinuxOptions_Controller> optionLinux = ResourceManager.RetrieveResourceListByType<GMLinuxOptions_Controller>(null);
                        if (1 == optionLinux.Count)
                        {
                            optionsController = optionLinux[0];
                        }
                        break;
                    case ("mac"):
                        List<GMMacOptions_Controller> optionsMac = ResourceManager.RetrieveResourceListByType<GMMacOptions_Controller>(null);
                        if (1 == optionsMac.Count)
                        {
                            optionsController = optionsMac[0];
                        }
                        break;
                    case ("main"):
                        List<GMMainOptions_Controller> optionMain = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>(null);
                        if (1 == optionMain.Count)
                        {
                            optionsController = optionMain[0];
                        }
                        break;
                    case ("ps3"):
                        List<GMPS3Options_Controller> optionsPs3 = ResourceManager.RetrieveResourceListByType<GMPS3Options_Controller>(null);
                        if (1 == optionsPs3.Count)
                        {
                            optionsController = optionsPs3[0];
                        }
                        break;
                    case ("ps4"):
                        List<GMPS4Options_Controller> optionsPs4 = ResourceManager.RetrieveResourceListByType<GMPS4Options_Controller>(null);
                        if (1 == optionsPs4.Count)
                        {
                            optionsController = optionsPs4[0];
                        }
                        break;
                    case ("psvita"):
                        List<GMPSVitaOptions_Controller> optionsPsVita = ResourceManager.RetrieveResourceListByType<GMPSVitaOptions_Controller>(null);
                        if (1 == optionsPsVita.Count)
                        {
                            optionsController = optionsPsVita[0];
                        }
                        break;
                    case ("tvos"):
                        List<GMtvOSOptions_Controller> optionsTvOS = ResourceManager.RetrieveResourceListByType<GMtvOSOptions_Controller>(null);
                        if (1 == optionsTvOS.Count)
                        {
                            optionsController = optionsTvOS[0];
                        }
                        break;
                    case ("androidtv"):
                        // android tv options has gone and most option were removed with it
                        break;
                    default:
                        List<GMWindowsOptions_Controller> optionsWindows = ResourceManager.RetrieveResourceListByType<GMWindowsOptions_Controller>(null);
                        if (1 == optionsWindows.Count)
                        {
                            optionsController = optionsWindows[0];
                        }
                        break;
                }

                // Only a found controller is resolved and cached; without one, platformOption
                // stays null.
                if (null != optionsController)
                {
                    // The `as` cast gives null if the resource is not an options model, and that
                    // null is still stored in the cache.
                    platformOption = ResourceManager.RetrieveResource(optionsController.id) as GMOptionsBase_Model;
                    PlatformOptions[_platform] = platformOption;
                }
            }

            return platformOption;
        }


        // Some platfrom options renamed and used to to be handled in the main options model.
        // Set these options to the correct platform options models.
        private bool TrySettingRenamedPlatformOption(String _gmxpath, String _optionName, String _optionValue, GMOptionsBase_Model _options, String _platform)
        {
            Dictionary<string, string> nameMap;
            if (!RenamedPlatformOptions.TryGetValue(_options, out nameMap))
            {
                return false;
            }

            string newName;
            if (!nameMap.TryGetValue(_optionName, out newName))
            {
                return false;
            }
            if (!String.IsNullOrEmpty(newName))
            {
                if (CheckImages(_gmxpath, newName, _optionValue, _platform, _options))
                {
                    return true;
                }
                return SetOption(newName, _optionValue, _options);
            }

            // for some reason the rename map contains we want to ignore this option and not report the
            // full options used for this config, i.e.old option was removed from gm and no longer is required.
            return true;
        }

        /// <summary>
        /// Builds one rename map for each platform options model that exists. Keys are the
        /// lowercase names ReadConfigOptions produces, after the androidfire-to-amazonfire rewrite.
        /// Dictionary.Add throws on a repeated key, both for option names within one map and for a
        /// model that an earlier platform already mapped.
        /// </summary>
        private void SetRenamedPlatformOptions()
        {
            RenamedPlatformOptions = new Dictionary<GMOptionsBase_Model, Dictionary<string, string>>();

            // extract the previous config options
            GMOptionsBase_Model optionsAndroid = GetPlatformOptionModel("android");
            if (null != optionsAndroid)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                // Entries with a target move the old name onto the current property of the same
                // model.
                nameMap.Add("option_android_gpu_device", "option_android_device_support");
                nameMap.Add("option_android_amazon_game_circle", "option_android_enable_amazon_apis");
                nameMap.Add("option_android_apk_expansion", "option_android_google_apk_expansion");
                nameMap.Add("option_android_color_depth", "option_android_screen_depth");
                nameMap.Add("option_android_facebook_appid", "option_android_facebook_id");
                nameMap.Add("option_android_facebook_enable", "option_android_use_facebook");
                nameMap.Add("option_android_google_play", "option_android_google_services");
                nameMap.Add("option_android_icade_support", "option_android_gamepad_support");
                nameMap.Add("option_android_interpolate", "option_android_interpolate_pixels");
                nameMap.Add("option_android_licensing_enable", "option_android_google_enable_licensing");
                nameMap.Add("option_android_licensing_key", "option_android_google_licensing_public_key");
                nameMap.Add("option_android_moga", "option_android_moga_support");
                nameMap.Add("option_android_portrait_splash_png", "option_android_splash_screens_portrait");
                nameMap.Add("option_android_splash_png", "option_android_splash_screens_landscape");
                // These build tools names reach this table only because ParseVersionNumber
                // declines them.
                nameMap.Add("option_android_build_tools_version", "option_android_build_tools");
                nameMap.Add("option_android_compile_sdk_version", "option_android_compile_sdk");
                nameMap.Add("option_android_target_sdk_version", "option_android_target_sdk");
                nameMap.Add("option_android_support_lib_version", "option_android_support_lib");
                nameMap.Add("option_android_min_sdk_version", "option_android_minimum_sdk");

                // Empty targets mark options with no current property. They are reported as
                // handled and go nowhere, so they never reach the main model or its
                // missing-property warning.
                nameMap.Add("option_android_adcolony_ads", "");
                nameMap.Add("option_android_adcolony_enable_v4vc", "");
                nameMap.Add("option_android_advertising_enable", "");
                nameMap.Add("option_android_advertising_key", "");
                nameMap.Add("option_android_advertising_type", "");
                nameMap.Add("option_android_amazon_ads", "");
                nameMap.Add("option_android_flurry_analytics", "");
                nameMap.Add("option_android_google_analytics", "");
                nameMap.Add("option_android_google_analytics_enable", "");
                nameMap.Add("option_android_google_mobile_ads", "");
                nameMap.Add("option_android_google_tracking_id", "");
                nameMap.Add("option_android_mmedia_ads", "");
                nameMap.Add("option_android_mopub_ads", "");
                nameMap.Add("option_android_use_test_ads", "");

                nameMap.Add("option_android_amazon_gc_achievements", "");
                nameMap.Add("option_android_amazon_gc_leaderboards", "");
                nameMap.Add("option_android_amazon_gc_whispersync", "");
                nameMap.Add("option_android_amazon_iap", "");
                nameMap.Add("option_android_iap_suppress_toast", "");

                nameMap.Add("option_android_pocketchange_enable", "");
                nameMap.Add("option_android_pocketchange_id", "");
                nameMap.Add("option_android_pocketchange_test_enable", "");

                nameMap.Add("option_android_arch_mipsr2", "");
                nameMap.Add("option_android_arch_mipsr2sf", "");
                nameMap.Add("option_android_orientation", "");
                nameMap.Add("option_android_set_device_id", "");

                RenamedPlatformOptions.Add(optionsAndroid, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsAmazonfire = GetPlatformOptionModel("amazonfire");
            if (null != optionsAmazonfire)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_amazonfire_gpu_device", "option_amazonfire_device_support");
                nameMap.Add("option_amazonfire_amazon_game_circle", "option_amazonfire_enable_amazon_apis");
                nameMap.Add("option_amazonfire_color_depth", "option_amazonfire_screen_depth");
                nameMap.Add("option_amazonfire_facebook_appid", "option_amazonfire_facebook_id");
                nameMap.Add("option_amazonfire_facebook_enable", "option_amazonfire_use_facebook");
                nameMap.Add("option_amazonfire_google_play", "option_amazonfire_google_services");
                nameMap.Add("option_amazonfire_google_play_cloud_save_enable", "option_amazonfire_google_cloud_saving");
                nameMap.Add("option_amazonfire_google_play_id", "option_amazonfire_google_services_app_id");
                nameMap.Add("option_amazonfire_icade_support", "option_amazonfire_gamepad_support");
                nameMap.Add("option_amazonfire_interpolate", "option_amazonfire_interpolate_pixels");
                nameMap.Add("option_amazonfire_moga", "option_amazonfire_moga_support");
                nameMap.Add("option_amazonfire_portrait_splash_png", "option_amazonfire_splash_screens_portrait");
                nameMap.Add("option_amazonfire_push_enable", "option_amazonfire_push_notifications");
                nameMap.Add("option_amazonfire_push_id", "option_amazonfire_gcm_sender_id");
                nameMap.Add("option_amazonfire_splash_png", "option_amazonfire_splash_screens_landscape");

                nameMap.Add("option_amazonfire_build_tools_version", "option_amazonfire_build_tools");
                nameMap.Add("option_amazonfire_compile_sdk_version", "option_amazonfire_compile_sdk");
                nameMap.Add("option_amazonfire_target_sdk_version", "option_amazonfire_target_sdk");
                nameMap.Add("option_amazonfire_support_lib_version", "option_amazonfire_support_lib");
                nameMap.Add("option_amazonfire_min_sdk_version", "option_amazonfire_minimum_sdk");

                nameMap.Add("option_amazonfire_adcolony_ads", "");
                nameMap.Add("option_amazonfire_advertising_enable", "");
                nameMap.Add("option_amazonfire_advertising_key", "");
                nameMap.Add("option_amazonfire_advertising_type", "");
                nameMap.Add("option_amazonfire_amazon_ads", "");
                nameMap.Add("option_amazonfire_flurry_analytics", "");
                nameMap.Add("option_amazonfire_google_analytics", "");
                nameMap.Add("option_amazonfire_google_analytics_enable", "");
                nameMap.Add("option_amazonfire_google_mobile_ads", "");
                nameMap.Add("option_amazonfire_google_tracking_id", "");
                nameMap.Add("option_amazonfire_mmedia_ads", "");
                nameMap.Add("option_amazonfire_mopub_ads", "");
                nameMap.Add("option_amazonfire_use_test_ads", "");

                nameMap.Add("option_amazonfire_adcolony_enable_v4vc", "");
                nameMap.Add("option_amazonfire_arch_mipsr2", "");
                nameMap.Add("option_amazonfire_arch_mipsr2sf", "");
                nameMap.Add("option_amazonfire_apk_expansion", "");
                nameMap.Add("option_amazonfire_background_png", "");
                nameMap.Add("option_amazonfire_banner_png", "");
                nameMap.Add("option_amazonfire_iap_suppress_toast", "");
                nameMap.Add("option_amazonfire_isgame", "");
                nameMap.Add("option_amazonfire_small_icon_png", "");
                nameMap.Add("option_amazonfire_large_icon_png", "");
                nameMap.Add("option_amazonfire_licensing_enable", "");
                nameMap.Add("option_amazonfire_licensing_key", "");
                nameMap.Add("option_amazonfire_orientation", "");
                nameMap.Add("option_amazonfire_set_device_id", "");
                nameMap.Add("option_amazonfire_amazon_gc_achievements", "");
                nameMap.Add("option_amazonfire_amazon_gc_leaderboards", "");
                nameMap.Add("option_amazonfire_amazon_gc_whispersync", "");
                nameMap.Add("option_amazonfire_amazon_iap", "");

                RenamedPlatformOptions.Add(optionsAmazonfire, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsWindows = GetPlatformOptionModel("windows");
            if (null != optionsWindows)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                // These old names have no platform part, so GetPlatformFromName already routes
                // them to the windows model that owns this map.
                nameMap.Add("option_borderless", "option_windows_borderless");
                nameMap.Add("option_display_name", "option_windows_display_name");
                nameMap.Add("option_fullscreen", "option_windows_start_fullscreen");
                nameMap.Add("option_icon", "option_windows_icon");
                nameMap.Add("option_interpolate", "option_windows_interpolate_pixels");
                // Receives the value after ReadConfigOptions has already inverted it for
                // "option_scale".
                nameMap.Add("option_scale", "option_windows_scale");
                nameMap.Add("option_screenkey", "option_windows_allow_fullscreen_switching");
                nameMap.Add("option_showcursor", "option_windows_display_cursor");
                nameMap.Add("option_sizeable", "option_windows_resize_window");
                nameMap.Add("option_windows_runner_finished", "option_windows_installer_finished");
                nameMap.Add("option_windows_runner_header", "option_windows_installer_header");
                nameMap.Add("option_windows_vertex_buffer_method2", "option_windows_vertex_method");
                nameMap.Add("option_windows_game_icon", "option_windows_icon");

                nameMap.Add("option_backimage", "");
                nameMap.Add("option_colordepth", "");
                nameMap.Add("option_changeresolution", "");
                nameMap.Add("option_closeesc", "");
                nameMap.Add("option_changed", "");
                nameMap.Add("option_facebook_app_display_name", "");
                nameMap.Add("option_facebook_enable", "");
                nameMap.Add("option_facebook_appid", "");
                nameMap.Add("option_freeze", "");
                nameMap.Add("option_frequency", "");
                nameMap.Add("option_frontimage", "");
                nameMap.Add("option_hasloadimage", "");
                nameMap.Add("option_helpkey", "");
                nameMap.Add("option_loadalpha", "");
                nameMap.Add("option_loadimage", "");
                nameMap.Add("option_loadtransparent", "");
                nameMap.Add("option_noborder", "");
                nameMap.Add("option_nobuttons", "");
                nameMap.Add("option_noscreensaver", "");
                nameMap.Add("option_priority", "");
                nameMap.Add("option_quitkey", "");
                nameMap.Add("option_resolution", "");
                nameMap.Add("option_savekey", "");
                nameMap.Add("option_scaleprogress", "");
                nameMap.Add("option_sci_serverlocation", "");
                nameMap.Add("option_showprogress", "");
                nameMap.Add("option_stayontop", "");
                nameMap.Add("option_use_new_audio", "");
                nameMap.Add("option_windowcolor", "");
                nameMap.Add("option_windows_splash_background_colour", "");
                nameMap.Add("option_screenshotkey", "");
                // Maps to itself, so the value is set under the same name on the windows model. A
                // failed set returns false, so the option can still reach the main model.
                nameMap.Add("option_sci_usesci", "option_sci_usesci");

                RenamedPlatformOptions.Add(optionsWindows, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsHTML5 = GetPlatformOptionModel("html5");
            if (null != optionsHTML5)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_html5_centergame", "option_html5_centregame");
                nameMap.Add("option_html5_facebook_appid", "option_html5_facebook_id");
                nameMap.Add("option_html5_facebook_enable", "option_html5_use_facebook");
                nameMap.Add("option_html5_interpolate", "option_html5_interpolate_pixels");
                nameMap.Add("option_html5_showcursor", "option_html5_display_cursor");

                // old options gone
                nameMap.Add("option_html5_creationeventorder", "");
                nameMap.Add("option_html5_alwaysreload", "");

                RenamedPlatformOptions.Add(optionsHTML5, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsiOS = GetPlatformOptionModel("ios");
            if (null != optionsiOS)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_ios_app_id", "option_ios_bundle_name");
                // Receives the device code already shifted down by one in ReadConfigOptions.
                nameMap.Add("option_ios_device_type", "option_ios_devices");
                nameMap.Add("option_ios_facebook_appid", "option_ios_facebook_id");
                nameMap.Add("option_ios_facebook_enable", "option_ios_use_facebook");
                nameMap.Add("option_ios_interpolate", "option_ios_interpolate_pixels");
                // Renamed splash images still pass through CheckImages under their new names, so
                // their files are copied into the options directory.
                nameMap.Add("option_ios_ipad_retina_splash_png", "option_ios_splashscreen_ipad_retina_landscape");
                nameMap.Add("option_ios_ipad_retina_splash_portrait_png", "option_ios_splashscreen_ipad_retina_portrait");
                nameMap.Add("option_ios_ipad_splash_png", "option_ios_splashscreen_ipad_landscape");
                nameMap.Add("option_ios_ipad_splash_portrait_png", "option_ios_splashscreen_ipad_portrait");
                nameMap.Add("option_ios_iphone_splash_portrait_png", "option_ios_splashscreen_iphone_ios56_portrait");
                nameMap.Add("option_ios_iphone_retina_splash_portrait_png", "option_ios_splashscreen_iphone_ios56_2x_portrait");
                nameMap.Add("option_ios_iphone5_splash_portrait_png", "option_ios_splashscreen_iphone_ios56_retina4_portrait");
                nameMap.Add("option_ios_iphonese_splash_portrait_png", "option_ios_splashscreen_iphone_ios7_retina4_portrait");
                nameMap.Add("option_ios_iphone6plus_splash_portrait_png", "option_ios_splashscreen_iphone_ios8_55_portrait");
                nameMap.Add("option_ios_iphone6_splash_portrait_png", "option_ios_splashscreen_iphone_ios8_47_portrait");
                nameMap.Add("option_ios_iphone6plus_splash_png", "option_ios_splashscreen_iphone_ios8_55_landscape");
                nameMap.Add("option_ios_iphonex_splash_portrait_png", "option_ios_splashscreen_iphone_x_portrait");
                nameMap.Add("option_ios_iphonex_splash_png", "option_ios_splashscreen_iphone_x_landscape");
                nameMap.Add("option_ios_iphone7_splash_portrait_png", "");
                nameMap.Add("option_ios_iphone7plus_splash_portrait_png", "");
                nameMap.Add("option_ios_iphone8_splash_portrait_png", "");
                nameMap.Add("option_ios_iphone8plus_splash_portrait_png", "");
                nameMap.Add("option_ios_iphone_retina_splash_png", "");
                nameMap.Add("option_ios_iphone6_splash_png", "");
                nameMap.Add("option_ios_iphone5_splash_png", "");
                nameMap.Add("option_ios_iphone_splash_png", "");
                nameMap.Add("option_ios_iphone7_splash_png", "");
                nameMap.Add("option_ios_iphone7plus_splash_png", "");
                nameMap.Add("option_ios_iphone8_splash_png", "");
                nameMap.Add("option_ios_iphone8plus_splash_png", "");
                nameMap.Add("option_ios_splash_png", "");
                nameMap.Add("option_ios_orient_landscape", "option_ios_orientation_landscape");
                nameMap.Add("option_ios_orient_portrait", "option_ios_orientation_portrait");
                nameMap.Add("option_ios_orient_portrait_upside_down", "option_ios_orientation_portrait_flipped");
                nameMap.Add("option_ios_orient_landscape_right", "option_ios_orientation_landscape_flipped");

                nameMap.Add("option_ios_adcolony_enable_v4vc", "");
                nameMap.Add("option_ios_advertising_enable", "");
                nameMap.Add("option_ios_advertising_key", "");
                nameMap.Add("option_ios_advertising_type", "");
                nameMap.Add("option_ios_use_test_ads", "");
                nameMap.Add("option_ios_flurry_enable", "");
                nameMap.Add("option_ios_flurry_id", "");
                nameMap.Add("option_ios_google_analytics_enable", "");
                nameMap.Add("option_ios_google_play_id", "");
                nameMap.Add("option_ios_google_tracking_id", "");
                nameMap.Add("option_ios_set_device_id", "");

                RenamedPlatformOptions.Add(optionsiOS, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsLinux = GetPlatformOptionModel("linux");
            if (null != optionsLinux)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_linux_screenkey", "option_linux_allow_fullscreen");
                nameMap.Add("option_linux_sizeable", "option_linux_resize_window");
                nameMap.Add("option_linux_splash_png", "option_linux_splash_screen");

                RenamedPlatformOptions.Add(optionsLinux, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsMac = GetPlatformOptionModel("mac");
            if (null != optionsMac)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_mac_appstore_incoming_allow", "option_mac_allow_incoming_network");
                nameMap.Add("option_mac_appstore_outgoing_allow", "option_mac_allow_outgoing_network");
                nameMap.Add("option_mac_copyright_info", "option_mac_copyright");
                nameMap.Add("option_mac_create_app_store", "option_mac_build_app_store");
                nameMap.Add("option_mac_screenkey", "option_mac_allow_fullscreen");
                nameMap.Add("option_mac_showcursor", "option_mac_display_cursor");
                nameMap.Add("option_mac_sizeable", "option_mac_resize_window");
                nameMap.Add("option_mac_sync", "option_mac_vsync");

                RenamedPlatformOptions.Add(optionsMac, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsPS3 = GetPlatformOptionModel("ps3");
            if (null != optionsPS3)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_ps3_interpolate", "option_ps3_interpolate_pixels");
                nameMap.Add("option_ps3_nptitleid", "option_ps3_comms_id");
                nameMap.Add("option_ps3_nptitlepassphrase", "option_ps3_comms_pass");
                nameMap.Add("option_ps3_nptitlesecret", "option_ps3_comms_sig");

                RenamedPlatformOptions.Add(optionsPS3, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsPS4 = GetPlatformOptionModel("ps4");
            if (null != optionsPS4)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_ps4_interpolate", "option_ps4_interpolate_pixels");
                nameMap.Add("option_ps4_displaycursor", "option_ps4_display_cursor");

                RenamedPlatformOptions.Add(optionsPS4, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsPSVita = GetPlatformOptionModel("psvita");
            if (null != optionsPSVita)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_psvita_interpolate", "option_psvita_interpolate_pixels");
                nameMap.Add("option_psvita_nptitleid", "option_psvita_comms_id");
                nameMap.Add("option_psvita_nptitlepassphrase", "option_psvita_comms_pass");
                nameMap.Add("option_psvita_nptitlesecret", "option_psvita_comms_sig");

                RenamedPlatformOptions.Add(optionsPSVita, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsTvOS = GetPlatformOptionModel("tvos");
            if (null != optionsTvOS)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_tvos_app_id", "option_tvos_bundle_name");
                nameMap.Add("option_tvos_interpolate", "option_tvos_interpolate_pixels");
                nameMap.Add("option_tvos_splash_png", "option_tvos_splashscreen");

                RenamedPlatformOptions.Add(optionsTvOS, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsWinphone = GetPlatformOptionModel("winphone");
            if (null != optionsWinphone)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                nameMap.Add("option_winphone_cycle_small_image", "option_winphone_cycleimage_small");
                nameMap.Add("option_winphone_cycle_wide_image_1", "option_winphone_cycleimage_wide1");
                nameMap.Add("option_winphone_cycle_wide_image_2", "option_winphone_cycleimage_wide2");
                nameMap.Add("option_winphone_cycle_wide_image_3", "option_winphone_cycleimage_wide3");
                nameMap.Add("option_winphone_cycle_wide_image_4", "option_winphone_cycleimage_wide4");
                nameMap.Add("option_winphone_cycle_wide_image_5", "option_winphone_cycleimage_wide5");
                nameMap.Add("option_winphone_cycle_wide_image_6", "option_winphone_cycleimage_wide6");
                nameMap.Add("option_winphone_cycle_wide_image_7", "option_winphone_cycleimage_wide7");
                nameMap.Add("option_winphone_cycle_wide_image_8", "option_winphone_cycleimage_wide8");
                nameMap.Add("option_winphone_cycle_wide_image_9", "option_winphone_cycleimage_wide9");
                nameMap.Add("option_winphone_flip_medium_back_image", "option_winphone_flip_medium_back");
                nameMap.Add("option_winphone_flip_medium_front_image", "option_winphone_flip_medium_front");
                nameMap.Add("option_winphone_flip_small_back_image", "");
                nameMap.Add("option_winphone_flip_small_front_image", "option_winphone_flip_small_front");
                nameMap.Add("option_winphone_flip_wide_back_image", "option_winphone_flip_wide_back");
                nameMap.Add("option_winphone_flip_wide_front_image", "option_winphone_flip_wide_front");
                nameMap.Add("option_winphone_iconic_small_image", "option_winphone_iconics_small");
                nameMap.Add("option_winphone_iconic_wide_image", "option_winphone_iconics_wide");
                nameMap.Add("option_winphone_interpolate", "option_winphone_interpolate_pixels");

                nameMap.Add("option_winphone_advertising_appid", "");
                nameMap.Add("option_winphone_advertising_enable", "");
                nameMap.Add("option_winphone_advertising_key", "");
                nameMap.Add("option_winphone_advertising_testing_enable", "");
                nameMap.Add("option_winphone_advertising_type", "");
                nameMap.Add("option_winphone_flurry_enable", "");
                nameMap.Add("option_winphone_flurry_id", "");
                nameMap.Add("option_winphone_google_analytics_enable", "");
                nameMap.Add("option_winphone_google_tracking_id", "");

                RenamedPlatformOptions.Add(optionsWinphone, nameMap);
            }

            // extract the previous config options
            GMOptionsBase_Model optionsXboxOne = GetPlatformOptionModel("xbone");
            if (null != optionsXboxOne)
            {
                // map old option name => new option name
                Dictionary<string, string> nameMap = new Dictionary<string, string>();
                // The colour value already carries its "#FF" prefix from ReadConfigOptions when it
                // arrives here.
                nameMap.Add("option_xbone_background_colour", "option_xbone_splash_screen_colour");
                nameMap.Add("option_xbone_interpolation", "option_xbone_interpolate_pixels");
                // The value may already have been redirected to the options-directory copy in
                // ReadConfigOptions.
                nameMap.Add("option_xbone_network_manifest_file", "option_xbone_network_config_manifest");
                nameMap.Add("option_xbone_events_manifest_index", "");

                RenamedPlatformOptions.Add(optionsXboxOne, nameMap);
            }
        }

        /// <summary>
        /// Handles options whose value must be split or translated before it fits the model. Each
        /// branch writes through SetOption and returns true whether or not the writes succeed;
        /// unmatched names return false and move on to the rename table.
        /// </summary>
        bool TrySpecialSetting(String _name, String _value, GMOptionsBase_Model _options)
        {
            // option_android_permission_flags => individual permissions
            if ("option_android_permission_flags" == _name)
            {
                // Each bit becomes one boolean option. Flags "10" (0x8 | 0x2) set read_phone_state
                // and internet to True and the other four to False. Convert.ToBoolean gives True
                // for any non-zero masked value, and its text form is read back by GMS1ToBool.
                // Non-numeric text makes Int32.Parse throw.
                int old_flags = Int32.Parse(_value);
                SetOption("option_android_permission_write_external_storage", Convert.ToBoolean(old_flags & 0x001).ToString(), _options);
                SetOption("option_android_permission_read_phone_state", Convert.ToBoolean(old_flags & 0x002).ToString(), _options);
                SetOption("option_android_permission_network_state", Convert.ToBoolean(old_flags & 0x004).ToString(), _options);
                SetOption("option_android_permission_internet", Convert.ToBoolean(old_flags & 0x008).ToString(), _options);
                SetOption("option_android_permission_bluetooth", Convert.ToBoolean(old_flags & 0x010).ToString(), _options);
                SetOption("option_android_permission_record_audio", Convert.ToBoolean(old_flags & 0x020).ToString(), _options);
                return true;
            }
            else if ("option_amazonfire_permission_flags" == _name)
            {
                // Uses the same bit layout as the android flags, written to the amazonfire
                // options.
                int old_flags = Int32.Parse(_value);
                SetOption("option_amazonfire_permission_write_external_storage", Convert.ToBoolean(old_flags & 0x001).ToString(), _options);
                SetOption("option_amazonfire_permission_read_phone_state", Convert.ToBoolean(old_flags & 0x002).ToString(), _options);
                SetOption("option_amazonfire_permission_network_state", Convert.ToBoolean(old_flags & 0x004).ToString(), _options);
                SetOption("option_amazonfire_permission_internet", Convert.ToBoolean(old_flags & 0x008).ToString(), _options);
                SetOption("option_amazonfire_permission_bluetooth", Convert.ToBoolean(old_flags & 0x010).ToString(), _options);
                SetOption("option_amazonfire_permission_record_audio", Convert.ToBoolean(old_flags & 0x020).ToString(), _options);
                return true;
            }
            // option_sync_vertex => option_windows_vsync, option_windows_software_vertex_processing
            else if ("option_sync_vertex" == _name)
            {
                // Parsed as a 64-bit number so the 0x80000000 bit fits without overflow.
                // "2147483649" sets both vsync and software vertex processing; "1" sets only
                // vsync.
                System.Int64 old_flags = System.Int64.Parse(_value);
                SetOption("option_windows_vsync", Convert.ToBoolean(old_flags & 0x001).ToString(), _options);
                SetOption("option_windows_software_vertex_processing", Convert.ToBoolean(old_flags & 0x80000000).ToString(), _options);
                return true;
            }
            // option_install_location => option_android_install_location, option_amazonfire_install_location
            else if ("option_android_install_location" == _name)
            {
                // Only the exact text "preferExternal" gives 1; every other value, including an
                // empty one, gives 0.
                if (_value == "preferExternal")
                {
                    SetOption("option_android_install_location", "1", _options);
                }
                else
                {
                    SetOption("option_android_install_location", "0", _options);
                }
                return true;
            }
            else if ("option_amazonfire_install_location" == _name)
            {
                // Same mapping as the android install location, written under the amazonfire name.
                if (_value == "preferExternal")
                {
                    SetOption("option_amazonfire_install_location", "1", _options);
                }
                else
                {
                    SetOption("option_amazonfire_install_location", "0", _options);
                }
                return true;
            }
            // Xbox One option to do with the text colour on the splash screen.
            else if ("option_xbone_foreground_text" == _name)
            {
                // The text colour is stored as a number: "dark" gives 1 and anything else gives 0.
                if (_value == "dark")
                {
                    SetOption("option_xbone_foreground_text", "1", _options);
                }
                else
                {
                    SetOption("option_xbone_foreground_text", "0", _options);
                }
                return true;
            }
            else if ("option_html5_index" == _name)
            {
                // The old value indexes the included .html/.htm files in controller order, and -1
                // means the default page. The extension comparison is exact, so ".HTML" files do
                // not count. The value that stays is the one decided after the last file, when the
                // list is complete. With no included files at all, the index text itself is
                // written.
                int index = Int32.Parse(_value);
                if (-1 == index)
                {
                    _value = "use_default";
                }
                else
                {
                    List<String> filenameList = new List<string>();
                    List<GMIncludedFile_Controller> gmControllers = ResourceManager.RetrieveResourceListByType<GMIncludedFile_Controller>(null);
                    foreach (GMIncludedFile_Controller gmController in gmControllers)
                    {
                        String ext = FileAPIPath.GetExtension(gmController.fileName);
                        gmController.filePath.Replace("datafiles" + FileAPIPath.DirectorySeparatorChar, "");
                        if (".html" == ext || ".htm" == ext)
                        {
                            filenameList.Add(gmController.fileName);
                        }
                        if (index < filenameList.Count)
                            _value = filenameList[index];
                        else
                            _value = "use_default";
                    }
                }

                // Written whether the value is now a file name, "use_default" or the original
                // index text.
                SetOption("option_html5_index", _value, _options);
                return true;
            }
            else if (_name.EndsWith("_texture_page"))
            {
                // A single size becomes square dimensions: "2048" becomes "2048x2048".
                _value = _value + "x" + _value;
                SetOption(_name, _value, _options);
                return true;
            }
            else if ("option_mac_output_dir" == _name)
            {
                // dont want to overwrite the default value as it is needed by MRT
                if (!String.IsNullOrEmpty(_value))
                {
                    SetOption(_name, _value, _options);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// We have some platform agnostic options. This is are single options for all applicable platforms.
        /// </summary>
        /// <param name="_optionName"></param>
        /// <param name="_optionValue"></param>
        /// <returns></returns>
        private bool TryPlatformAgnosticOption(String _optionName, String _optionValue)
        {
            // option_haptic_effects has no platform part and is moved onto the android model as
            // "option_android_haptic_effects". Without an android model, or if the set fails, the
            // method returns false and the option continues through the normal platform route.
            if ("option_haptic_effects" == _optionName)
            {
                GMOptionsBase_Model options_model = GetPlatformOptionModel("android");
                if (null == options_model || !SetOption("option_android_haptic_effects", _optionValue, options_model))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        private bool CheckExtras(String _gmxPath, String _name, String _value, String _platform, GMOptionsBase_Model _options)
        {
            // extra files
            switch (_name)
            {
                case "option_windows_nsis_file":
                    // no such thing anymore, GM:Studio always builds with our installer...
                    GMXFile.WriteLocalisedConversionLog("ConversionLog_DefaultInstaller");
                    // Returning true stops the old option from reaching any setter.
                    return true;
                case "option_windows_license":
                    {
                        // The relative license path is resolved against the gmx path, and the
                        // whole combined path is lowercased, including the project folder part.
                        String src = FileAPIPath.Combine(_gmxPath, _value).ToLower();
                        String dest = FileAPIPath.Combine("${options_dir}", _platform, "installer", FileAPIPath.GetFileName(_value)).ToLower();
                        // wait() blocks until the check finishes, so the option is set and the
                        // copy completed before the next element is read.
                        if (FileSystem.FileExists(src).wait() == FileSystemResult.OK)
                        {
                            SetOption(_name, dest, _options);
                            FileSystem.CopyFile(src, dest).wait();
                        }
                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps an image option to its default file under ${base_options_dir} and to the subfolder
        /// for its copy, then lets CheckForImage choose between the project's file and the default.
        /// For example, "option_android_icon_hdpi" with value "img\icon.png" copies &lt;gmx
        /// path&gt;\img\icon.png to ${options_dir}/android/icons/icon.png. Unlisted names return
        /// false.
        /// </summary>
        private bool CheckImages(String _gmxPath, String _name, String _value, String _platform, GMOptionsBase_Model _options)
        {
            String defaultFile;
            String extraDir = "";
            switch (_name)
            {
                // AmazonFire
                case "option_amazonfire_splash_screens_landscape":
                    defaultFile = FileAPIPath.Combine("amazonfire", "splash", "landscape.png");
                    extraDir = "splash";
                    break;
                case "option_amazonfire_splash_screens_portrait":
                    defaultFile = FileAPIPath.Combine("amazonfire", "splash", "portrait.png");
                    extraDir = "splash";
                    break;
                case "option_amazonfire_icon_ldpi":
                    defaultFile = FileAPIPath.Combine("amazonfire", "icons", "ldpi.png");
                    extraDir = "icons";
                    break;
                case "option_amazonfire_icon_mdpi":
                    defaultFile = FileAPIPath.Combine("amazonfire", "icons", "mdpi.png");
                    extraDir = "icons";
                    break;
                case "option_amazonfire_icon_hdpi":
                    defaultFile = FileAPIPath.Combine("amazonfire", "icons", "hdpi.png");
                    extraDir = "icons";
                    break;
                case "option_amazonfire_icon_xhdpi":
                    defaultFile = FileAPIPath.Combine("amazonfire", "icons", "xhdpi.png");
                    extraDir = "icons";
                    break;
                case "option_amazonfire_icon_xxhdpi":
                    defaultFile = FileAPIPath.Combine("amazonfire", "icons", "xxhdpi.png");
                    extraDir = "icons";
                    break;
                case "option_amazonfire_icon_xxxhdpi":
                    defaultFile = FileAPIPath.Combine("amazonfire", "icons", "xxxhdpi.png");
                    extraDir = "icons";
                    break;

                // Android
                case "option_android_splash_screens_landscape":
                    defaultFile = FileAPIPath.Combine("android", "splash", "landscape.png");
                    extraDir = "splash";
                    break;
                case "option_android_splash_screens_portrait":
                    defaultFile = FileAPIPath.Combine("android", "splash", "portrait.png");
                    extraDir = "splash";
                    break;
                case "option_android_icon_ldpi":
                    defaultFile = FileAPIPath.Combine("android", "icons", "ldpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_mdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons", "mdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_hdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons", "hdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_xhdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons", "xhdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_xxhdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons", "xxhdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_xxxhdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons", "xxxhdpi.png");
                    extraDir = "icons";
                    break;

                case "option_android_icon_adaptive_ldpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptive", "ldpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_adaptive_mdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptive", "mdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_adaptive_hdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptive", "hdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_adaptive_xhdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptive", "xhdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_adaptive_xxhdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptive", "xxhdpi.png");
                    extraDir = "icons";
                    break;

                case "option_android_icon_adaptive_xxxhdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptive", "xxxhdpi.png");
                    extraDir = "icons";
                    break;

                case "option_android_icon_adaptivebg_ldpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptivebg", "ldpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_adaptivebg_mdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptivebg", "mdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_adaptivebg_hdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptivebg", "hdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_adaptivebg_xhdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptivebg", "xhdpi.png");
                    extraDir = "icons";
                    break;
                case "option_android_icon_adaptivebg_xxhdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptivebg", "xxhdpi.png");
                    extraDir = "icons";
                    break;

                case "option_android_icon_adaptivebg_xxxhdpi":
                    defaultFile = FileAPIPath.Combine("android", "icons_adaptivebg", "xxxhdpi.png");
                    extraDir = "icons";
                    break;

                // HTML5
                case "option_html5_splash_png":
                    defaultFile = FileAPIPath.Combine("html5", "splash.png");
                    break;
                case "option_html5_icon":
                    defaultFile = FileAPIPath.Combine("html5", "fav.ico");
                    break;

                // iOS
                case "option_ios_icon_57":
                // These icon sizes return false without touching files, so they continue to the
                // plain property setter in TrySettingPlatformOption.
                case "option_ios_icon_72":
                case "option_ios_icon_76":
                case "option_ios_icon_114":
                case "option_ios_icon_120":
                case "option_ios_icon_144":
                case "option_ios_icon_152":
                    // Old ones only used for iOS 6
                    return false;
                case "option_ios_icon_iphone_app_120":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "app", "iphone_120.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_iphone_app_180":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "app", "iphone_180.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_ipad_app_76":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "app", "ipad_76.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_ipad_app_152":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "app", "ipad_152.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_ipad_pro_app_167":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "app", "ipad_pro_167.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_iphone_notification_40":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "notification", "iphone_40.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_iphone_notification_60":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "notification", "iphone_60.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_ipad_notification_20":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "notification", "ipad_20.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_ipad_notification_40":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "notification", "ipad_40.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_iphone_spotlight_80":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "spotlight", "iphone_80.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_iphone_spotlight_120":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "spotlight", "iphone_120.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_ipad_spotlight_40":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "spotlight", "ipad_40.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_ipad_spotlight_80":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "spotlight", "ipad_80.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_iphone_settings_58":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "settings", "iphone_58.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_iphone_settings_87":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "settings", "iphone_87.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_ipad_settings_29":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "settings", "ipad_29.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_ipad_settings_58":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "settings", "ipad_58.png");
                    extraDir = "splash";
                    break;
                case "option_ios_icon_itunes_artwork_1024":
                    defaultFile = FileAPIPath.Combine("ios", "icons", "itunes", "itunes_1024.png");
                    extraDir = "splash";
                    break;
                case "option_ios_splashscreen_iphone_ios56_portrait":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "iphone_portrait.png");
                    extraDir = "splash";
                    break;
                case "option_ios_splashscreen_iphone_ios56_2x_portrait":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "iphone_retina_portrait.png");
                    extraDir = "splash";
                    // Besides its own option, this case fills the matching ios7 option from the
                    // same source and default. Both options end up pointing at the same copied
                    // file, and the copy is made twice.
                    CheckForImage(
                        "option_ios_splashscreen_iphone_ios7_2x_portrait",
                        FileAPIPath.Combine("${base_options_dir}", defaultFile),
                        FileAPIPath.Combine(_gmxPath, _value),
                        FileAPIPath.Combine("${options_dir}", _platform, extraDir, FileAPIPath.GetFileName(_value)),
                        _options);
                    break;
                case "option_ios_splashscreen_iphone_ios56_retina4_portrait":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "iphone_5_portrait.png");
                    extraDir = "splash";
                    break;
                case "option_ios_splashscreen_iphone_ios7_retina4_portrait":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "iphone_se_portrait.png");
                    extraDir = "splash";
                    break;
                case "option_ios_splashscreen_iphone_ios8_47_portrait":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "iphone_6_portrait.png");
                    extraDir = "splash";
                    break;
                case "option_ios_splashscreen_iphone_ios8_55_landscape":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "iphone_6_plus_landscape.png");
                    extraDir = "splash";
                    break;
                case "option_ios_splashscreen_iphone_ios8_55_portrait":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "iphone_6_plus_portrait.png");
                    extraDir = "splash";
                    break;
                case "option_ios_splashscreen_iphone_x_landscape":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "iphone_x_landscape.png");
                    extraDir = "splash";
                    break;
                case "option_ios_splashscreen_iphone_x_portrait":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "iphone_x_portrait.png");
                    extraDir = "splash";
                    break;
                case "option_ios_splashscreen_ipad_landscape":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "ipad_landscape.png");
                    extraDir = "splash";
                    // Same double fill as above, for the ipad landscape pair.
                    CheckForImage(
                        "option_ios_splashscreen_ipad_ios7_landscape",
                        FileAPIPath.Combine("${base_options_dir}", defaultFile),
                        FileAPIPath.Combine(_gmxPath, _value),
                        FileAPIPath.Combine("${options_dir}", _platform, extraDir, FileAPIPath.GetFileName(_value)),
                        _options);
                    break;
                case "option_ios_splashscreen_ipad_portrait":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "ipad_portrait.png");
                    extraDir = "splash";
                    // Same double fill, for the ipad portrait pair.
                    CheckForImage(
                        "option_ios_splashscreen_ipad_ios7_portrait",
                        FileAPIPath.Combine("${base_options_dir}", defaultFile),
                        FileAPIPath.Combine(_gmxPath, _value),
                        FileAPIPath.Combine("${options_dir}", _platform, extraDir, FileAPIPath.GetFileName(_value)),
                        _options);
                    break;
                case "option_ios_splashscreen_ipad_retina_landscape":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "ipad_retina_landscape.png");
                    extraDir = "splash";
                    // Same double fill, for the ipad retina landscape pair.
                    CheckForImage(
                        "option_ios_splashscreen_ipad_retina_ios7_landscape",
                        FileAPIPath.Combine("${base_options_dir}", defaultFile),
                        FileAPIPath.Combine(_gmxPath, _value),
                        FileAPIPath.Combine("${options_dir}", _platform, extraDir, FileAPIPath.GetFileName(_value)),
                        _options);
                    break;
                case "option_ios_splashscreen_ipad_retina_portrait":
                    defaultFile = FileAPIPath.Combine("ios", "splash", "ipad_retina_portrait.png");
                    extraDir = "splash";
                    // Same double fill, for the ipad retina portrait pair.
                    CheckForImage(
                        "option_ios_splashscreen_ipad_retina_ios7_portrait",
                        FileAPIPath.Combine("${base_options_dir}", defaultFile),
                        FileAPIPath.Combine(_gmxPath, _value),
                        FileAPIPath.Combine("${options_dir}", _platform, extraDir, FileAPIPath.GetFileName(_value)),
                        _options);
                    break;

                // Linux
                case "option_linux_splash_screen":
                    defaultFile = FileAPIPath.Combine("linux", "splash", "splash.png");
                    extraDir = "splash";
                    break;
                case "option_linux_icon":
                    defaultFile = FileAPIPath.Combine("linux", "icons", "64.png");
                    extraDir = "icons";
                    break;

                // Mac
                case "option_mac_splash_png":
                    defaultFile = FileAPIPath.Combine("mac", "splash", "splash.png");
                    extraDir = "splash";
                    break;
                case "option_mac_icon_png":
                    defaultFile = FileAPIPath.Combine("mac", "icons", "1024.png");
                    extraDir = "icons";
                    break;
                case "option_mac_installer_background":
                    defaultFile = FileAPIPath.Combine("mac", "splash", "installer_background.png");
                    extraDir = "splash";
                    break;

                // PS3
                case "option_ps3_hd_background":
                    defaultFile = FileAPIPath.Combine("ps3", "pic1.png");
                    break;
                case "option_ps3_save_data_icon":
                    defaultFile = FileAPIPath.Combine("ps3", "usrdir", "savedata.png");
                    extraDir = "usrdir";
                    break;
                case "option_ps3_splash_screen":
                    defaultFile = FileAPIPath.Combine("ps3", "pic0.png");
                    break;
                case "option_ps3_icon":
                    defaultFile = FileAPIPath.Combine("ps3", "icon0.png");
                    break;

                // PS4
                case "option_ps4_trophy_screen":
                    defaultFile = FileAPIPath.Combine("ps4", "sce_sys", "pic1.png");
                    extraDir = "sce_sys";
                    break;
                case "option_ps4_save_data_icon":
                    defaultFile = FileAPIPath.Combine("ps4", "sce_sys", "save_data.png");
                    extraDir = "sce_sys";
                    break;
                case "option_ps4_splash_screen":
                    defaultFile = FileAPIPath.Combine("ps4", "sce_sys", "pic0.png");
                    extraDir = "sce_sys";
                    break;
                case "option_ps4_icon":
                    defaultFile = FileAPIPath.Combine("ps4", "sce_sys", "icon0.png");
                    extraDir = "sce_sys";
                    break;
                case "option_ps4_shareoverlay_image":
                    defaultFile = FileAPIPath.Combine("ps4", "sce_sys", "shareoverlayimage.png");
                    extraDir = "sce_sys";
                    break;

                // PSVita
                case "option_psvita_splash_screen":
                    defaultFile = FileAPIPath.Combine("psvita", "sce_sys", "pic0.png");
                    extraDir = "sce_sys";
                    break;
                case "option_psvita_background":
                    // Five path parts go through the array overload of Combine.
                    defaultFile = FileAPIPath.Combine(new string[] { "psvita", "sce_sys", "livearea", "contents", "bg0.png" });
                    extraDir = FileAPIPath.Combine("sce_sys", "livearea", "contents");
                    break;
                case "option_psvita_startup":
                    defaultFile = FileAPIPath.Combine(new string[] { "psvita", "sce_sys", "livearea", "contents", "startup.png" });
                    extraDir = FileAPIPath.Combine("sce_sys", "livearea", "contents");
                    break;
                case "option_psvita_icon":
                    defaultFile = FileAPIPath.Combine("psvita", "sce_sys", "icon0.png");
                    extraDir = "sce_sys";
                    break;

                // TvOS
                case "option_tvos_icon_400":
                    defaultFile = FileAPIPath.Combine("tvos", "icons", "400.png");
                    extraDir = "icons";
                    break;
                case "option_tvos_icon_1280":
                    defaultFile = FileAPIPath.Combine("tvos", "icons", "1280.png");
                    extraDir = "icons";
                    break;
                case "option_tvos_splashscreen":
                    defaultFile = FileAPIPath.Combine("tvos", "splash", "splash.png");
                    extraDir = "splash";
                    break;

                // Windows
                case "option_windows_icon":
                    defaultFile = FileAPIPath.Combine("windows", "icons", "icon.ico");
                    break;
                case "option_windows_splash_screen":
                    defaultFile = FileAPIPath.Combine("windows", "splash", "splash.png");
                    break;
                case "option_windows_installer_finished":
                    defaultFile = FileAPIPath.Combine("windows", "installer", "finished.bmp");
                    break;
                case "option_windows_installer_header":
                    defaultFile = FileAPIPath.Combine("windows", "installer", "header.bmp");
                    break;

                // WinPhone
                case "option_winphone_480_splash_image":
                    defaultFile = FileAPIPath.Combine("winphone", "splash", "480.jpg");
                    extraDir = "splash";
                    break;
                case "option_winphone_720_splash_image":
                    defaultFile = FileAPIPath.Combine("winphone", "splash", "720.jpg");
                    extraDir = "splash";
                    break;
                case "option_winphone_768_splash_image":
                    defaultFile = FileAPIPath.Combine("winphone", "splash", "768.jpg");
                    extraDir = "splash";
                    break;
                case "option_winphone_icon_image":
                    defaultFile = FileAPIPath.Combine("winphone", "icons", "99.png");
                    extraDir = "flip";
                    break;
                case "option_winphone_flip_small_front":
                    defaultFile = FileAPIPath.Combine("winphone", "flip", "small_front.png");
                    extraDir = "flip";
                    break;
                case "option_winphone_flip_medium_front":
                    defaultFile = FileAPIPath.Combine("winphone", "flip", "medium_front.png");
                    extraDir = "flip";
                    break;
                case "option_winphone_flip_medium_back":
                    defaultFile = FileAPIPath.Combine("winphone", "flip", "medium_back.png");
                    extraDir = "flip";
                    break;
                case "option_winphone_flip_wide_front":
                    defaultFile = FileAPIPath.Combine("winphone", "flip", "wide_front.png");
                    extraDir = "flip";
                    break;
                case "option_winphone_flip_wide_back":
                    defaultFile = FileAPIPath.Combine("winphone", "flip", "wide_back.png");
                    extraDir = "flip";
                    break;
                case "option_winphone_iconics_small":
                    defaultFile = FileAPIPath.Combine("winphone", "iconics", "small.png");
                    extraDir = "iconics";
                    break;
                case "option_winphone_iconics_wide":
                    defaultFile = FileAPIPath.Combine("winphone", "iconics", "wide.png");
                    extraDir = "iconics";
                    break;
                case "option_winphone_cycleimage_small":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "small.png");
                    extraDir = "cycle";
                    break;
                case "option_winphone_cycleimage_wide1":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "wide1.png");
                    extraDir = "cycle";
                    break;
                case "option_winphone_cycleimage_wide2":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "wide2.png");
                    extraDir = "cycle";
                    break;
                case "option_winphone_cycleimage_wide3":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "wide3.png");
                    extraDir = "cycle";
                    break;
                case "option_winphone_cycleimage_wide4":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "wide4.png");
                    extraDir = "cycle";
                    break;
                case "option_winphone_cycleimage_wide5":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "wide5.png");
                    extraDir = "cycle";
                    break;
                case "option_winphone_cycleimage_wide6":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "wide6.png");
                    extraDir = "cycle";
                    break;
                case "option_winphone_cycleimage_wide7":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "wide7.png");
                    extraDir = "cycle";
                    break;
                case "option_winphone_cycleimage_wide8":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "wide8.png");
                    extraDir = "cycle";
                    break;
                case "option_winphone_cycleimage_wide9":
                    defaultFile = FileAPIPath.Combine("winphone", "cycle", "wide9.png");
                    extraDir = "cycle";
                    break;

                // Xbox One
                case "option_xbone_splash_screen":
                    defaultFile = FileAPIPath.Combine("xboxone", "SplashScreen.png");
                    break;
                case "option_xbone_logo_store":
                    defaultFile = FileAPIPath.Combine("xboxone", "logos", "StoreLogo.png");
                    extraDir = "logos";
                    break;
                case "option_xbone_logo_small":
                    defaultFile = FileAPIPath.Combine("xboxone", "logos", "SmallLogo.png");
                    extraDir = "logos";
                    break;
                case "option_xbone_logo_large":
                    defaultFile = FileAPIPath.Combine("xboxone", "logos", "LargeLogo.png");
                    extraDir = "logos";
                    break;
                case "option_xbone_logo_wide":
                    defaultFile = FileAPIPath.Combine("xboxone", "logos", "WideLogo.png");
                    extraDir = "logos";
                    break;
                default:
                    return false;
            }
            // Called with the option name as matched. For a renamed option this is already the new
            // name passed in by TrySettingRenamedPlatformOption.
            return CheckForImage(
                _name,
                FileAPIPath.Combine("${base_options_dir}", defaultFile),
                FileAPIPath.Combine(_gmxPath, _value),
                FileAPIPath.Combine("${options_dir}", _platform, extraDir, FileAPIPath.GetFileName(_value)),
                _options);
        }

        /// <summary>
        /// If the project's file exists, the option is set to the destination path, which still
        /// contains the ${options_dir} placeholder, and the file is then copied there. Otherwise
        /// the option is set to the default under ${base_options_dir}. It returns true in both
        /// cases, so an image option never falls through to the plain setter.
        /// </summary>
        private bool CheckForImage(string _option, string _default, string _src, string _dest, GMOptionsBase_Model _options)
        {
            if (FileSystem.FileExists(_src).wait() == FileSystemResult.OK)
            {
                SetOption(_option, _dest, _options);
                FileSystem.CopyFile(_src, _dest).wait();
            }
            else
            {
                SetOption(_option, _default, _options);
            }
            return true;
        }

        /// <summary>
        /// Copies each licensed platform's folder from &lt;gmx path&gt;/Configs/&lt;Name&gt; into
        /// ${options_dir}/&lt;platform&gt;, and modules without a case are ignored. Source folder
        /// names differ in case per platform: "html5", "ios", "tvos" and "windows" are lowercase
        /// and the others capitalised. The OperaGX destination keeps its capitals.
        /// </summary>
        private void CopyPlatformInfo(String _gmxPath)
        {
            String configDir = FileAPIPath.Combine(_gmxPath, "Configs", Name);

            // get the licenses for all modules either in the BUILT or Ultimate
            List<String> modules = ResourceManager.GetLicensedModuleOptions();

            // Runs while the config is still pushed, since ReadFromXml calls this before popping.
            foreach (String module in modules)
            {
                switch (module)
                {
                    case "Android":
                        CopyPlatform(FileAPIPath.Combine(configDir, "Android"), "android");
                        break;
                    case "AmazonFire":
                        CopyPlatform(FileAPIPath.Combine(configDir, "AmazonFire"), "amazonfire");
                        break;
                    case "Html5":
                        CopyPlatform(FileAPIPath.Combine(configDir, "html5"), "html5");
                        break;
                    case "Linux":
                        CopyPlatform(FileAPIPath.Combine(configDir, "Linux"), "linux");
                        break;
                    case "Mac":
                        CopyPlatform(FileAPIPath.Combine(configDir, "Mac"), "mac");
                        break;
                    case "iOS":
                        CopyPlatform(FileAPIPath.Combine(configDir, "ios"), "ios");
                        break;
                    case "tvOS":
                        CopyPlatform(FileAPIPath.Combine(configDir, "tvos"), "tvos");
                        break;
                    case "PS3":
                        CopyPlatform(FileAPIPath.Combine(configDir, "PS3"), "ps3");
                        break;
                    case "PS4":
                        CopyPlatform(FileAPIPath.Combine(configDir, "PS4"), "ps4");
                        break;
                    case "PS5":
                        CopyPlatform(FileAPIPath.Combine(configDir, "PS5"), "ps5");
                        break;
                    case "PSVita":
                        CopyPlatform(FileAPIPath.Combine(configDir, "PSVita"), "psvita");
                        break;
                    case "XBoxOne":
                        CopyPlatform(FileAPIPath.Combine(configDir, "XboxOne"), "xboxone");
                        break;
                    case "XboxSeriesXS":
                        CopyPlatform(FileAPIPath.Combine(configDir, "XboxSeriesXS"), "xboxseriesxs");
                        break;
                    case "WinPhone":
                        CopyPlatform(FileAPIPath.Combine(configDir, "WinPhone"), "winphone");
                        break;
                    case "Windows":
                        CopyPlatform(FileAPIPath.Combine(configDir, "windows"), "windows");
                        break;
                    case "OperaGX":
                        CopyPlatform(FileAPIPath.Combine(configDir, "OperaGX"), "OperaGX");
                        break;
                    case "Wasm":
                        CopyPlatform(FileAPIPath.Combine(configDir, "Wasm"), "wasm");
                        break;
                }
            }
        }

        /// <summary>
        /// Copies a folder only if it exists. wait() blocks until the existence callback has run,
        /// so the copy finishes before the next module. The copy is wrapped in a
        /// SourceControlAction named after the platform and closed with End(true); a missing folder
        /// does nothing.
        /// </summary>
        private void CopyPlatform(String _from, String _platform)
        {
            FileSystem.DirectoryExists(_from, delegate (Object _result, Object _ud)
            {
                if ((FileSystemResult)_result == FileSystemResult.OK)
                {
                    SourceControlAction PlatformUpdateAction = new SourceControlAction("GMConfig: CopyPlatform " + _platform, null);
                    PlatformUpdateAction.CopyDirectory(_from, FileAPIPath.Combine("${options_dir}", _platform));
                    PlatformUpdateAction.End(true);
                }
            }).wait();
        }
    }
}

/*
 * Converts a legacy font XML resource into a registered font model and copies its font files into
 * the project layout. The model is flagged as importing while the child elements of the root font
 * element are read into properties, glyph and kerning tables. After that loop, the referenced TTF
 * is copied in when includeTTF is set, and the bitmap PNG is copied next to a backup copy. The
 * list properties are filled directly and announced afterwards with change notifications. Whether
 * the source bitmap was found decides if the model is marked for bitmap regeneration, and
 * conversion log entries record each outcome.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Collections.Generic;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;
using SolbeTec.FileAPI;
using SolbeTec.Core.Utils;
using Core.CoreOS.FileAPI;

namespace SolbeTec.GMX
{
    class GMXFont : GMXResource
    {
        internal override string GetResFileExt()
        {
            return ".font.gmx";
        }

        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            // The model is created and registered before any element is read, because resource.id
            // is needed later to build the TTF and bitmap destination paths.
            GMFont_Model resource = IDE.ModelManager.CreateObject<GMFont_Model>("GMFont");
            // Raised before any property is assigned and lowered only at the very end, after every
            // property, file copy and flag has been set.
            resource.isImporting = true;
            resource.name = ValidateResourceName(Name);
            // Empty collections are created up front so the ranges, glyphs and kerningPairs cases
            // can append to them directly.
            resource.ranges = new List<SolbeTec.Core.Utils.ipoint>();
            resource.glyphs = new Dictionary<int, GMGlyph_Model>();
            resource.kerningPairs = new List<GMKerningPair_Model>();
            // Registration happens here, with the tree path and index, so that resource.id is
            // valid for GetFontBitmapPath further down.
            ResourceManager.ResourceImported(resource, ResourceTreePath, ResourceIndex);

            // Remains null unless an image element is read.
            string bitmapPath = null;
            // Starts empty so the IsNullOrEmpty check in the TTF helper skips the copy when no
            // TTFName element exists.
            string ttfName = "";

            // setup includeTTF/TTFName stuff
            Action Action_setupTTFName = () =>
            {
                // The helper is invoked only after the element loop, so ttfName holds the last
                // TTFName value read, whatever order the includeTTF and TTFName elements appear
                // in.
                if (!string.IsNullOrEmpty(ttfName))
                {
                    // if the TTF file that is referenced by the XML exists, we need to copy it
                    // into our project and patch the paths.
                    if (FileSystem.FileExists(ttfName).wait() == FileError.OK)
                    {
                        // src keeps the original path, while TTFName is rewritten to point into
                        // the project: the project folder, the folder of this font's bitmap path,
                        // and the original file name.
                        string src = ttfName;

                        // try to find it and make sure it's post-conversion.
                        resource.TTFName = FileAPIPath.Combine(DefaultMacros.ProjectDir, FileAPIPath.GetDirectoryName(ResourceManager.GetFontBitmapPath(resource.id)), FileAPIPath.GetFileName(src));

                        // make sure dest exists
                        string destParentDir = FileAPIPath.GetDirectoryName(resource.TTFName);
                        // The destination folder is created only when it is not already there.
                        if (FileSystem.DirectoryExists(destParentDir).wait() != FileError.OK)
                        {
                            FileSystem.CreateDirectory(destParentDir).wait();
                        }

                        // copy (ignore result)
                        FileSystem.CopyFile(src, resource.TTFName).wait();
                    }
                }
            };

            // common property loading
            int texgroupLen = "texgroup".Length;
            // Elements are matched by name; names with no case are passed over without logging,
            // and a repeated element overwrites the value set by an earlier one.
            foreach (XmlNode n in _doc.SelectNodes("/font/*"))
            {
                switch (n.Name)
                {
                    case "name":
                        resource.fontName = n.InnerText;
                        break;
                    case "size":
                        // Convert.ToInt32 throws FormatException on non-numeric text, which stops
                        // the rest of the import.
                        resource.size = Convert.ToInt32(n.InnerText);
                        break;
                    case "bold":
                        resource.bold = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "italic":
                        resource.italic = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "charset":
                        resource.charset = Convert.ToInt32(n.InnerText);
                        break;
                    case "aa":
                        int val = Convert.ToInt32(n.InnerText);
                        // Any nonzero value maps to Normal and zero maps to Mono; for example, "2"
                        // gives Normal and "0" gives Mono.
                        resource.AntiAlias = (val != 0) ? eAntiAliasMode.Normal : eAntiAliasMode.Mono;
                        break;
                    case "includeTTF":
                        resource.includeTTF = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "TTFName":
                        ttfName = n.InnerText;
                        break;
                    case "texgroups":
                        // The list is pre-filled with one zero per child, so each child can be
                        // stored at the index parsed from its own name, in any order.
                        List<int> textureGroups = new List<int>();
                        for (int i = 0; i < n.ChildNodes.Count; ++i)
                        {
                            textureGroups.Add(0);
                        }
                        foreach (XmlNode tn in n.ChildNodes)
                        {
                            // The index is the text after the "texgroup" prefix; for example, an
                            // element named "texgroup2" with text "5" stores 5 in slot 2.
                            int index = Convert.ToInt32(tn.Name.Substring(texgroupLen));
                            textureGroups[index] = Convert.ToInt32(tn.InnerText);
                        }
                        if (textureGroups.Count > 0)
                        {
                            // The patch is deferred until the project has finished loading and
                            // runs once; the lambda captures this list.
                            IDE.OnProjectLoaded.DoOnce(_ => { resource.PatchProperty("textureGroups", textureGroups); });
                        }
                        break;
                    case "ranges":
                        foreach (XmlNode rn in n.ChildNodes)
                        {
                            // Each range is written as "start,end"; for example, "32,127" becomes
                            // ipoint(32, 127).
                            string[] rng = rn.InnerText.Split(new char[] { ',' });
                            int rangeStart = Convert.ToInt32(rng[0]);
                            int rangeEnd = Convert.ToInt32(rng[1]);
                            resource.ranges.Add(new ipoint(rangeStart, rangeEnd));
                        }
                        break;
                    case "glyphs":
                        foreach (XmlNode gn in n.SelectNodes("glyph"))
                        {
                            GMGlyph_Model glyph = IDE.ModelManager.CreateObject<GMGlyph_Model>("GMGlyph");
                            glyph.character = Convert.ToInt32(gn.Attributes["character"].Value);
                            glyph.x = Convert.ToInt32(gn.Attributes["x"].Value);
                            glyph.y = Convert.ToInt32(gn.Attributes["y"].Value);
                            glyph.w = Convert.ToInt32(gn.Attributes["w"].Value);
                            glyph.h = Convert.ToInt32(gn.Attributes["h"].Value);
                            glyph.shift = Convert.ToInt32(gn.Attributes["shift"].Value);
                            glyph.offset = Convert.ToInt32(gn.Attributes["offset"].Value);
                            // Dictionary.Add throws ArgumentException if two glyphs share the same
                            // character code.
                            resource.glyphs.Add(glyph.character, glyph);
                        }
                        break;
                    case "kerningPairs":
                        foreach (XmlNode pn in n.SelectNodes("pair"))
                        {
                            GMKerningPair_Model pair = IDE.ModelManager.CreateObject<GMKerningPair_Model>("GMKerningPair");
                            pair.first = Convert.ToInt32(pn.Attributes["first"].Value);
                            pair.second = Convert.ToInt32(pn.Attributes["second"].Value);
                            pair.amount = Convert.ToInt32(pn.Attributes["amount"].Value);
                            resource.kerningPairs.Add(pair);
                        }
                        break;
                    case "image":
                        // The element's text is not used; the PNG path is built from the GMX
                        // folder and this resource's file name with ".png" appended.
                        bitmapPath = FileAPIPath.Combine(_gmx.m_GMXPath, ResourceFileName + ".png");
                        break;
                }
            }

            // copy the referenced TTF file into the project
            if (resource.includeTTF)
            {
                // The TTF copy runs only when includeTTF was read as true.
                Action_setupTTFName();
            }

            // check to see if we need to migrate bitmaps over.
            bool maintainGms1Font = true;
            // maintainGms1Font is always true here, so regenBitmap starts false, and only the
            // missing-bitmap branch turns it on.
            bool regenBitmap = !maintainGms1Font;

            // The lists were filled without notifications, so one change notification per list is
            // raised now that parsing is done.
            resource.Throw_OnChange("ranges");
            resource.Throw_OnChange("glyphs");
            resource.Throw_OnChange("kerningPairs");

            // ok, lets see where the bitmap goes...
            string dstBitmapName = ResourceManager.GetFontBitmapPath(resource.id);

            // does the source bitmap exist?
            if (FileSystem.FileExists(bitmapPath).wait() == FileError.OK)
            {
                // keep a copy of the original bitmap in /backups
                string bitmapBackup = ResourceManager.GetGMS1FontBackupFilename(dstBitmapName);
                // The backup copy is made before the bitmap is copied to its destination, and its
                // path is written to the conversion log.
                FileSystem.CopyFile(bitmapPath, bitmapBackup).wait();

                GMXFile.WriteLocalisedConversionLog("ConversionLog_FontTextureBackedUp", bitmapBackup);

                // make ure the destination folder exists.
                FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(dstBitmapName)).wait();

                // copy it!
                FileSystem.CopyFile(bitmapPath, dstBitmapName).wait();

                regenBitmap = !maintainGms1Font;
            }
            else
            {
                // With no source bitmap to copy, the font is marked so that its bitmap gets
                // regenerated.
                regenBitmap = true;
                GMXFile.WriteLocalisedConversionLog("ConversionLog_FontTextureMissing");
            }

            // make sure we flip on the obsolete texture for upgraded projects!
            if (maintainGms1Font)
            {
                // Always reached, because maintainGms1Font is fixed to true above.
                resource.maintainGms1Font = true;
            }

            if (regenBitmap)
            {
                // The flag is written on both branches, so the model always reflects the decision
                // made above.
                resource.regenerateBitmap = true;
                GMXFile.WriteLocalisedConversionLog("ConversionLog_FontRegenerated");
            }
            else
            {
                resource.regenerateBitmap = false;
            }

            resource.isImporting = false;
        }
    }
}

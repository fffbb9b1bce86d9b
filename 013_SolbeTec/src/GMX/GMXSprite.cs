/*
 * Imports a sprite resource from its XML description into a new sprite model. ReadFromXml creates
 * the model with default sequence settings and passes every child of the root sprite element to
 * ParseSpriteNodes. It then sizes the sequence from the frames that were added and registers the
 * model with the resource manager. ParseSpriteNodes maps each element either to a model property
 * or to a file copy from the source project into the sprite's own paths, such as SWF, Spine JSON
 * and atlas with its images, or frame bitmaps, and it waits on every copy. Texture group patches
 * are deferred until the project loads, and a shared static counter tracks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Core.CoreOS.FileAPI;
using SolbeTec.FileAPI;
using SolbeTec.GMX;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.Core.Utils;

namespace SolbeTec.GMX
{
    class GMXSprite : GMXResource
    {
        /// <summary>
        /// Counts texture-group patches queued on project load across all sprites imported so far;
        /// each deferred patch decrements it, and the one that brings it to zero or below calls
        /// GMSprite_Model.PatchCompleted.
        /// </summary>
        static int SpritePatchCount = 0;

        internal override string GetResFileExt()
        {
            return ".sprite.gmx";
        }

        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            var sprite = IDE.ModelManager.CreateObject<GMSprite_Model>("GMSprite");
            // ParseSpriteNodes sets this flag again and clears it when it returns, so the
            // frame-count and sequence updates below run with the flag already false.
            sprite.isImporting = true;
            sprite.name = ValidateResourceName(Name);
            sprite.sequenceSpeed = 1f;
            // Defaults are applied before parsing, so sprite elements in the document have no
            // sequence speed setting to override them.
            sprite.sequencePlaybackSpeedType = eAnimSpeedType.FramesPerGameFrame;

            ParseSpriteNodes(_doc.SelectNodes("/sprite/*"), sprite, _gmx, this);

            // The sequence length comes from the frames added during parsing, so a frames element
            // with three frame children gives a length of 3; SyncSequenceToFrames runs only after
            // that length is set.
            sprite.frameCountIsLength = true;
            sprite.sequence.length = sprite.frameCount;
            sprite.SyncSequenceToFrames();

            sprite.isImporting = false;

            // Registration comes last, after every file has been copied and the sequence synced,
            // and uses this resource's tree path and index.
            ResourceManager.ResourceImported(sprite, this.ResourceTreePath, this.ResourceIndex);
        }

        /// <summary>
        /// Static, so an existing model can be filled from any node list; _gmxRes supplies the
        /// per-resource folder for frame images. One layer is added up front so the frame cases
        /// have a layer to copy into. Numeric elements go through Convert, so text that is not a
        /// number throws, and unknown elements are logged and skipped.
        /// </summary>
        internal static void ParseSpriteNodes(XmlNodeList _nodes, GMSprite_Model _sprite, GMXFile _gmx, GMXResource _gmxRes)
        {
            _sprite.isImporting = true;
            _sprite.ImportProcess_AddLayer();
            // This is the length of the element-name prefix before the index digits: for a child
            // named TextureGroup2, the substring from 12 yields "2".
            int textureGroupsDigitsLength = "TextureGroup".Length;
            // The sepmasks value is held until all nodes are read, because it only matters
            // together with colkind, which may appear before or after it.
            var hadSep = false;
            foreach (XmlNode node in _nodes)
            {
                switch (node.Name)
                {
                case "type":
                    // The frames case tests this value, so it only affects frame import when the
                    // type element comes earlier in the document.
                    _sprite.type = (eGMSpriteType)System.Convert.ToInt32(node.InnerText);
                    break;
                case "xorig":
                    _sprite.xorigin = System.Convert.ToInt32(node.InnerText);
                    break;
                case "yorigin":
                    _sprite.yorigin = System.Convert.ToInt32(node.InnerText);
                    break;
                case "width":
                    _sprite.width = System.Convert.ToInt32(node.InnerText);
                    break;
                case "height":
                    _sprite.height = System.Convert.ToInt32(node.InnerText);
                    break;
                case "colkind":
                    _sprite.collisionKind = (eSpriteColKind)System.Convert.ToInt32(node.InnerText);
                    break;
                case "coltolerance":
                    _sprite.coltolerance = System.Convert.ToUInt32(node.InnerText);
                    break;
                case "sepmasks":
                    hadSep = GMXHelper.GetBoolean(node.InnerText);
                    break;
                case "bboxmode":
                    _sprite.bboxMode = (eBboxMode)System.Convert.ToInt32(node.InnerText);
                    break;
                case "bbox_left":
                    _sprite.bbox_left = System.Convert.ToInt32(node.InnerText);
                    break;
                case "bbox_right":
                    _sprite.bbox_right = System.Convert.ToInt32(node.InnerText);
                    break;
                case "bbox_top":
                    _sprite.bbox_top = System.Convert.ToInt32(node.InnerText);
                    break;
                case "bbox_bottom":
                    _sprite.bbox_bottom = System.Convert.ToInt32(node.InnerText);
                    break;
                case "HTile":
                    _sprite.HTile = GMXHelper.GetBoolean(node.InnerText);
                    break;
                case "VTile":
                    _sprite.VTile = GMXHelper.GetBoolean(node.InnerText);
                    break;
                case "For3D":
                    _sprite.For3D = GMXHelper.GetBoolean(node.InnerText);
                    break;
                case "DynamicTexturePage":
                    _sprite.DynamicTexturePage = GMXHelper.GetBoolean(node.InnerText);
                    break;
                case "SWFfile":
                {
                     // A frame is added first so that frames[0] exists; its first SWF associated
                     // path is the copy target.
                     _sprite.ImportProcess_AddFrame();
                     string swfPath = _sprite.frames[0].GetAssociatedFilePath (eSpriteAssociatedFile.SWF) [0];

                     // Copy the SWF file across
                    FileSystem.CopyFile(FileAPIPath.Combine(_gmx.m_GMXPath, "sprites", node.InnerText), swfPath).wait();
                }
                break;
                case "SWFprecision":
                    _sprite.swfPrecision = System.Convert.ToSingle(node.InnerText);
                    break;
                case "SpineFile":
                    {
                         // Only names ending in .json, in any letter case, are handled; any other
                         // name adds no frame and copies nothing.
                         if (!node.InnerText.ToLower().EndsWith(".json"))
                                break;

                        // Copy the Json file across
                        _sprite.ImportProcess_AddFrame();
                        string jsonPath = _sprite.frames[0].GetAssociatedFilePath(eSpriteAssociatedFile.Json)[0];
                        FileSystem.CopyFile(FileAPIPath.Combine(_gmx.m_GMXPath, "sprites", node.InnerText), jsonPath).wait();

                        // Copy the atlas file across, then read it to find the texture images it uses
                        jsonPath = _sprite.frames[0].GetAssociatedFilePath(eSpriteAssociatedFile.Atlas)[0];
                        // The five-character .json suffix is replaced with .atlas, so hero.json
                        // becomes hero.atlas in the same source sprites folder.
                        string jsonAtlas = node.InnerText.Substring(0, node.InnerText.Length - 5) + ".atlas";
                        FileSystem.CopyFile(FileAPIPath.Combine(_gmx.m_GMXPath, "sprites", jsonAtlas), jsonPath).wait();

                        string content = string.Empty;
                        // The read runs synchronously through wait: the success callback stores
                        // the text, and the error callback does nothing, which leaves content
                        // empty so no images are copied.
                        FileSystem.ReadText(jsonPath, (a, b) => content = (string)a, (a, b, c) => { }).wait();

                        // Normalising CRLF first means splitting on newline leaves no trailing
                        // carriage return in image names.
                        content = content.Replace("\r\n", "\n");

                        string[] lines = content.Split('\n');
                        bool atlasLine = false;
                        foreach (string line in lines)
                        {
                            if (line == string.Empty)
                            {
                                // a blank line means the next line names a texture image
                                atlasLine = true;
                            }
                            else
                            {
                                // Because atlasLine starts false, only a name preceded by a blank
                                // line is taken; the property lines after it are skipped until the
                                // next blank line.
                                if(atlasLine)
                                {
                                    string copyFolder = FileAPIPath.Combine(_gmx.ProjectBase, "sprites", _sprite.name);
                                    string sourceFolder = FileAPIPath.Combine(_gmx.m_GMXPath, "sprites", "images");
                                    string copy = FileAPIPath.Combine(_gmx.ProjectBase, "sprites", _sprite.name, line);
                                    string source = FileAPIPath.Combine(_gmx.m_GMXPath, "sprites", "images", line);
                                    // Both the destination under the project's sprite folder and
                                    // the source under sprites/images must resolve inside their
                                    // folder, so a name such as ../x.png is not copied; missing
                                    // sources are skipped as well.
                                    if (IsWithinFolder(copyFolder, copy) && IsWithinFolder(sourceFolder, source)
                                        && FileSystem.FileExists(source).wait() == FileError.OK)
                                        FileSystem.CopyFile(source, copy).wait();
                                    atlasLine = false;
                                }
                            }
                        }
                    }
                    break;
                case "TextureGroups":
                {
                    var textureGroups = new List<int>();
                    // Zeros are filled in first so indexes can be assigned in any element order;
                    // three children allow indexes 0 to 2.
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                        textureGroups.Add(0);
                    foreach (XmlNode texNode in node.ChildNodes)
                    {
                        int index = System.Convert.ToInt32(texNode.Name.Substring(textureGroupsDigitsLength));
                        textureGroups[index] = System.Convert.ToInt32(texNode.InnerText);
                    }
                    if (textureGroups.Count > 0)
                    {
                        // In a normal import, the patch waits for project load and is counted in
                        // SpritePatchCount; in an extension import, it is applied at once and the
                        // counter is untouched.
                        if (_gmx.ExtensionImport == false)
                        {
                            SpritePatchCount++;
                            IDE.OnProjectLoaded.DoOnce(
                                _ =>
                                {
                                    _sprite.PatchProperty("textureGroups", textureGroups);
                                    if (--SpritePatchCount <= 0)
                                        GMSprite_Model.PatchCompleted();
                                });
                        }
                        else
                            _sprite.PatchProperty("textureGroups", textureGroups);
                    }
                    break;
                }
                case "frames":
                    // Frame bitmaps are imported only for Bitmap sprites.
                    if (_sprite.type != eGMSpriteType.Bitmap)
                        break;
                    if (_sprite.layers == null || !_sprite.layers.Any())
                        _sprite.ImportProcess_AddLayer();
                    foreach (XmlNode frameNode in node.SelectNodes("frame"))
                    {
                        var frame = _sprite.ImportProcess_AddFrame();

                        // Only the file name of each frame entry is kept and looked up in this
                        // resource's images folder, so any directory part in the text is dropped.
                        string file = FileAPIPath.GetFileName(frameNode.InnerText);
                        string imgPath = FileAPIPath.Combine(_gmx.m_GMXPath, _gmxRes.GmxFilePath, "images", file);
                        // Each image is copied twice: once into the first flat layer's file and
                        // once as the frame's composite.
                        FileSystem.CopyFile(imgPath, frame.GetLayerPath(_sprite.flatLayers[0].id)).wait();
                        FileSystem.CopyFile(imgPath, frame.GetCompositePath()).wait();
                    }
                    break;
                case "data":
                    if (_sprite.layers == null || !_sprite.layers.Any())
                        _sprite.ImportProcess_AddLayer();
                    var singleFrame = _sprite.ImportProcess_AddFrame();
                    // Unlike frames, this path is taken relative to the resource folder as
                    // written, without the images folder.
                    var srcFilePath = FileAPIPath.Combine(_gmx.m_GMXPath, _gmxRes.GmxFilePath, node.InnerText);
                    FileSystem.CopyFile(srcFilePath, singleFrame.GetLayerPath(_sprite.flatLayers[0].id)).wait();
                    FileSystem.CopyFile(srcFilePath, singleFrame.GetCompositePath()).wait();
                    break;
                // SWFnumframes is accepted silently so that it is not logged as unknown.
                case "SWFnumframes": break;
                default:
                    GMXHelper.LogUnknownNode("GMSprite", node);
                    break;
                }
            }
            // Precise collision combined with separate masks becomes PrecisePerFrame, checked
            // after all nodes so element order does not matter.
            if (_sprite.collisionKind == eSpriteColKind.Precise & hadSep)
                _sprite.collisionKind = eSpriteColKind.PrecisePerFrame;
            _sprite.isImporting = false;
        }

        /// <summary>
        /// Both paths are resolved to full form, and a separator is appended to the folder before
        /// the ordinal prefix test, so C:\p\s does not match C:\p\s2\x. For example,
        /// C:\p\s\..\t.png resolves to C:\p\t.png and fails the test.
        /// </summary>
        private static bool IsWithinFolder(string _folder, string _path)
        {
            string folder = System.IO.Path.GetFullPath(_folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string path = System.IO.Path.GetFullPath(_path);
            return path.StartsWith(folder, StringComparison.Ordinal);
        }
    }
}

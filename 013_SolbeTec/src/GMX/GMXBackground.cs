/*
 * Converts a background resource read from XML into a sprite and, when the XML marks it as a tile
 * set, also into a tile set that points at that sprite. ReadFromXml first records the
 * tile-specific child elements and strips them from the document, so the remaining elements can be
 * handed to the sprite parser. Both the sprite and the tile set are registered under the resource
 * tree path, with a leading "backgrounds" segment replaced by "tilesets".
 */
using System;
using System.Linq;
using System.Runtime;
using System.Xml;
using SolbeTec.Core;

using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;

using System.Reflection.Emit;

namespace SolbeTec.GMX
{
    class GMXBackground : GMXResource
    {
        internal override string GetResFileExt()
        {
            return ".background.gmx";
        }

        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            // Defaults apply when an element is absent: not a tile set, a 1x1 tile, and no offset
            // or separation.
            bool isTileSet = false;
            int tileWidth = 1;
            int tileHeight = 1;
            int xOffset = 0;
            int yOffset = 0;
            int hSep = 0;
            int vSep = 0;

            XmlNodeList xml_nodes = _doc.SelectNodes("/background/*");
            // Removing the current node while looping is allowed because the loop runs over a
            // copied list of the matched nodes.
            foreach (XmlNode node in xml_nodes.Cast<XmlNode>().ToList())
            {
                // Only the tile elements listed below are consumed and removed; any other element
                // stays in the document for ParseSpriteNodes.
                bool remove_node = true;
                switch (node.Name)
                {
                    case "istileset":
                        isTileSet = GMXHelper.GetBoolean(node.InnerText);
                        break;
                    case "tilewidth":
                        // Convert.ToInt32 throws on non-numeric text, so a malformed value aborts
                        // the import of this resource.
                        tileWidth = Convert.ToInt32(node.InnerText);
                        break;
                    case "tileheight":
                        tileHeight = Convert.ToInt32(node.InnerText);
                        break;
                    case "tilexoff":
                        xOffset = Convert.ToInt32(node.InnerText);
                        break;
                    case "tileyoff":
                        yOffset = Convert.ToInt32(node.InnerText);
                        break;
                    case "tilehsep":
                        hSep = Convert.ToInt32(node.InnerText);
                        break;
                    case "tilevsep":
                        vSep = Convert.ToInt32(node.InnerText);
                        break;
                    default:
                        remove_node = false;
                        break;
                }
                if (remove_node)
                {
                    if (node.ParentNode != null)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                    else
                    {
                        _doc.RemoveChild(node);
                    }
                }
            }

            // Setup the sprite from the remaining nodes:
            GMSprite_Model sprite = IDE.ModelManager.CreateObject<GMSprite_Model>("GMSprite");
            // isImporting stays true while frames are parsed and the sequence is synchronised, and
            // is cleared afterwards.
            sprite.isImporting = true;
            sprite.name = ValidateResourceName(Name);
            sprite.sequenceSpeed = 1;
            sprite.sequencePlaybackSpeedType = eAnimSpeedType.FramesPerGameFrame;

            // The query runs again so that it sees only the elements left after the removal above.
            GMXSprite.ParseSpriteNodes(_doc.SelectNodes("/background/*"), sprite, _gmx, this);

            // The sequence length is set to the frame count before syncing, so a background with
            // one frame yields a sequence of length one.
            sprite.frameCountIsLength = true;
            sprite.sequence.length = sprite.frameCount;
            sprite.SyncSequenceToFrames();


            sprite.isImporting = false;


            string originalPath = this.ResourceTreePath;
            // For example, "backgrounds/nature" becomes "tilesets/nature", and both registrations
            // below then use that path.
            if (originalPath != null && originalPath.StartsWith("backgrounds"))
            {
                //tileset/sprite path must remain in sync, so rename at the source (here) instead
                originalPath = "tilesets" + originalPath.Substring("backgrounds".Length);
            }
            sprite.isImporting = false;

            // The sprite and the tile set share this.ResourceIndex.
            ResourceManager.ResourceImported(sprite, FileAPIPath.Combine("sprites", originalPath), this.ResourceIndex);
            


            if (isTileSet)
            {
                GMTileSet_Model modelT = IDE.ModelManager.CreateObject<GMTileSet_Model>("GMTileSet");
                modelT.name = Name + "_tileset";

                // The texture group is copied from the sprite by a one-shot callback that runs
                // once the project has loaded, not at this point.
                GMTileSet_Model _modelT = modelT;
                IDE.OnProjectLoaded.DoOnce(_ =>
                {
                    _modelT.textureGroupId = sprite.textureGroupId;
                });

                modelT.tilewidth = tileWidth;
                modelT.tileheight = tileHeight;
                // The tile set refers to the sprite's view, which ties it to the sprite imported
                // above.
                modelT.spriteView = sprite.view;
                modelT.tilexoff = xOffset;
                modelT.tileyoff = yOffset;
                modelT.tilehsep = hSep;
                modelT.tilevsep = vSep;
                modelT.sprite_no_export = false;

                ResourceManager.ResourceImported(modelT, originalPath, this.ResourceIndex);
            }
            
        }
    }
}

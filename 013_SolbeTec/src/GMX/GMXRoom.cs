/*
 * Reads a .room.gmx document into a new GMRoom_Model, registered with ResourceManager before its
 * contents are read. One pass over the root's children sets room fields and gathers backgrounds,
 * views, instances and tiles into separate collections. The layers are then stacked into
 * room.layers and change notices are raised. Creation code is written out to files whose names are
 * stored on the room and its instances. Names of other resources are only recorded in the Refs
 * members, keyed by the controllers of the models that need them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;

namespace SolbeTec.GMX
{
    /// <summary>
    /// A room of an older project (read by GMXFile, with
    /// GMXRView and GMXRBackgroundLayer): size, speed, settings and creation code; backgrounds become
    /// background layers, tiles asset layers (one per depth), instances the "Compatibility_Instances"
    /// layer. The objects, backgrounds and view objects they name are kept by name here
    /// (InstanceObjectRefs, BackgroundRefs, GraphicRefs, ViewObjectRefs) until every resource is
    /// loaded and GMXFile.PatchReferences links them.
    /// </summary>
    class GMXRoom : GMXResource
    {
        internal Dictionary<GMRInstance_Controller, string> InstanceObjectRefs { get; } = new Dictionary<GMRInstance_Controller, string>();
        internal Dictionary<GMRBackgroundLayer_Controller, string> BackgroundRefs { get; } = new Dictionary<GMRBackgroundLayer_Controller, string>();
        internal Dictionary<GMRGraphic_Controller, string> GraphicRefs { get; } = new Dictionary<GMRGraphic_Controller, string>();
        /// <summary>
        /// One entry per view, added in the same pass, so entry i belongs to room.views[i] even
        /// when the view names no object.
        /// </summary>
        internal List<string> ViewObjectRefs { get; } = new List<string>();

        internal override string GetResFileExt()
        {
            return ".room.gmx";
        }

        /// <summary>
        /// A missing or unparsable attribute gives the default; with no depth, a tile lands at
        /// depth 1000000.
        /// </summary>
        static int Int(XmlNode _n, string _attr, int _default = 0)
        {
            string v = _n.Attributes?[_attr]?.Value;
            return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : _default;
        }

        static float Float(XmlNode _n, string _attr, float _default)
        {
            string v = _n.Attributes?[_attr]?.Value;
            return v != null && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : _default;
        }

        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            var room = IDE.ModelManager.CreateObject<GMRoom_Model>("GMRoom");
            room.name = ValidateResourceName(Name);
            room.layers = new List<GMRLayer_Model>();
            room.views = new List<GMRView_Model>();
            ResourceManager.ResourceImported(room, ResourceTreePath, ResourceIndex);

            var backLayers = new List<GMRLayer_Model>();
            var foreLayers = new List<GMRLayer_Model>();
            // Sorted by depth: one asset layer per distinct depth, created by the first tile at
            // that depth.
            var tileLayers = new SortedDictionary<int, GMRAssetLayer_Model>();
            var instanceLayer = IDE.ModelManager.CreateObject<GMRInstanceLayer_Model>("GMRInstanceLayer", room.view);
            instanceLayer.name = "Compatibility_Instances";
            instanceLayer.instances = new List<GMRInstance_Model>();
            string roomCode = null;
            // Creation code is held until every node is read and the layers are in place, then
            // written out at the end.
            var instanceCode = new List<KeyValuePair<GMRInstance_Model, string>>();

            foreach (XmlNode n in _doc.SelectNodes("/room/*"))
            {
                switch (n.Name)
                {
                    case "width": room.Width = Convert.ToInt32(n.InnerText); break;
                    case "height": room.Height = Convert.ToInt32(n.InnerText); break;
                    // Room speed is handed to the GMXFile rather than stored on the room model.
                    case "speed": _gmx.AddRoomSpeed(Convert.ToInt32(n.InnerText)); break;
                    case "persistent": room.persistent = GMXHelper.GetBoolean(n.InnerText); break;
                    case "enableViews": room.enableViews = GMXHelper.GetBoolean(n.InnerText); break;
                    case "clearViewBackground": room.clearViewBackground = GMXHelper.GetBoolean(n.InnerText); break;
                    case "clearDisplayBuffer": room.clearDisplayBuffer = GMXHelper.GetBoolean(n.InnerText); break;
                    case "code": roomCode = n.InnerText; break;
                    case "PhysicsWorld": room.PhysicsWorld = GMXHelper.GetBoolean(n.InnerText); break;
                    // Invariant culture reads a decimal point on any machine.
                    case "PhysicsWorldGravityX": room.PhysicsWorldGravityX = Convert.ToSingle(n.InnerText, CultureInfo.InvariantCulture); break;
                    case "PhysicsWorldGravityY": room.PhysicsWorldGravityY = Convert.ToSingle(n.InnerText, CultureInfo.InvariantCulture); break;
                    case "PhysicsWorldPixToMeters": room.PhysicsWorldPixToMeters = Convert.ToSingle(n.InnerText, CultureInfo.InvariantCulture); break;
                    case "backgrounds":
                        // Counts every background element, including ones that yield no layer, so
                        // each keeps its position in the file.
                        int index = 0;
                        foreach (XmlNode bn in n.SelectNodes("background"))
                        {
                            GMRBackgroundLayer_Model layer = GMXRBackgroundLayer.ReadFromXmlNode(bn, index++, room.view, backLayers, foreLayers, out string backgroundRef);
                            // A reference is kept only when a layer was made and names a
                            // background.
                            if (layer != null && !string.IsNullOrEmpty(backgroundRef))
                                BackgroundRefs[layer.controller] = backgroundRef;
                        }
                        break;
                    case "views":
                        foreach (XmlNode vn in n.SelectNodes("view"))
                        {
                            room.views.Add(GMXRView.ReadFromXmlNode(vn, room.view, out string objName));
                            ViewObjectRefs.Add(objName);
                        }
                        break;
                    case "instances":
                        foreach (XmlNode inn in n.SelectNodes("instance"))
                        {
                            var inst = IDE.ModelManager.CreateObject<GMRInstance_Model>("GMRInstance", room.view);
                            // Without a name attribute the name is "inst_" plus the first eight
                            // characters of the id's "N" text, upper-cased.
                            inst.name = inn.Attributes?["name"]?.Value ?? ("inst_" + inst.id.ToString("N").Substring(0, 8).ToUpperInvariant());
                            inst.x = Float(inn, "x", 0);
                            inst.y = Float(inn, "y", 0);
                            inst.scaleX = Float(inn, "scaleX", 1);
                            inst.scaleY = Float(inn, "scaleY", 1);
                            inst.rotation = Float(inn, "rotation", 0);
                            // Read as an unsigned decimal number; when missing or invalid, the
                            // model keeps its own colour.
                            if (uint.TryParse(inn.Attributes?["colour"]?.Value, out uint colour))
                                inst.colour = new Colour(colour);
                            instanceLayer.instances.Add(inst);
                            // Every instance gets an entry, empty when objName is missing.
                            InstanceObjectRefs[inst.controller] = inn.Attributes?["objName"]?.Value ?? string.Empty;
                            string code = inn.Attributes?["code"]?.Value;
                            if (!string.IsNullOrWhiteSpace(code))
                                instanceCode.Add(new KeyValuePair<GMRInstance_Model, string>(inst, code));
                        }
                        break;
                    case "tiles":
                        foreach (XmlNode tn in n.SelectNodes("tile"))
                        {
                            int depth = Int(tn, "depth", 1000000);
                            if (!tileLayers.TryGetValue(depth, out GMRAssetLayer_Model tileLayer))
                            {
                                tileLayer = IDE.ModelManager.CreateObject<GMRAssetLayer_Model>("GMRAssetLayer", room.view);
                                tileLayer.name = "Compatibility_Tiles_Depth_" + depth;
                                tileLayer.depth = depth;
                                tileLayer.userdefined_depth = true;
                                tileLayer.assets = new List<GMRItem_Model>();
                                tileLayers[depth] = tileLayer;
                            }
                            var graphic = IDE.ModelManager.CreateObject<GMRGraphic_Model>("GMRGraphic", room.view);
                            graphic.name = tn.Attributes?["name"]?.Value ?? graphic.name;
                            graphic.x = Int(tn, "x");
                            graphic.y = Int(tn, "y");
                            graphic.w = Int(tn, "w");
                            graphic.h = Int(tn, "h");
                            graphic.u0 = Int(tn, "xo");
                            graphic.v0 = Int(tn, "yo");
                            // Source rectangle in the background: xo=32 and w=16 give u0 32 and u1
                            // 48.
                            graphic.u1 = graphic.u0 + graphic.w;
                            graphic.v1 = graphic.v0 + graphic.h;
                            tileLayer.assets.Add(graphic);
                            // Every tile gets an entry, empty when bgName is missing.
                            GraphicRefs[graphic.controller] = tn.Attributes?["bgName"]?.Value ?? string.Empty;
                        }
                        break;
                }
            }

            // Foreground backgrounds draw in front, then the tiles (highest depth first), the
            // instances, and the backgrounds behind everything.
            room.layers.AddRange(foreLayers);
            room.layers.Add(instanceLayer);
            // The sorted dictionary reversed: tiles at depths 10 and 500 put the depth-500 layer
            // first.
            room.layers.AddRange(tileLayers.Reverse().Select(kv => (GMRLayer_Model)kv.Value));
            room.layers.AddRange(backLayers);
            // Instance creation order follows the order of instance elements in the file.
            room.instanceCreationOrderIDs = instanceLayer.instances.Select(i => i.id).ToList();
            // Change notices go out once the layers and views lists are complete.
            room.Throw_OnChange("layers");
            room.Throw_OnChange("views");

            if (!string.IsNullOrWhiteSpace(roomCode))
            {
                // The file path comes from the room's id; only the file name is stored on the
                // room.
                WriteCode(ResourceManager.GetRoomCreationCodePath(room.id), roomCode, room.name + " creation code");
                room.creationCodeFile = FileAPIPath.GetFileName(ResourceManager.GetRoomCreationCodePath(room.id));
            }
            foreach (var kv in instanceCode)
            {
                // One file per instance, located by the room's id and the instance's view.
                string path = ResourceManager.GetInstanceCreationCodePath(room.id, kv.Key.view);
                WriteCode(path, kv.Value, kv.Key.name + " creation code");
                kv.Key.creationCodeFile = FileAPIPath.GetFileName(path);
            }
        }

        static void WriteCode(string _path, string _code, string _name)
        {
            // Both calls are waited on, so the folder exists before the code, passed through
            // GML1XReparse first, is written.
            FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(_path)).wait();
            FileSystem.WriteText(_path, GMXFile.GML1XReparse(_code, _name, false, true), null, null, eFileMode.Create).wait();
        }
    }
}

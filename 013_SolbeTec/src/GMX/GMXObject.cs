/*
 * Converts a legacy object XML into a registered object model. Each event's code is written to its
 * own file. The sprite, parent and mask names and the depth are kept on this importer, because
 * they are resolved only after all resources are loaded. The importer adds itself to
 * GMXFile.Objects first, so that later pass can find it. The event and physics-point lists are
 * filled directly and announced with change notifications at the end.
 */
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Collections.Generic;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;

namespace SolbeTec.GMX
{
    class GMXObject : GMXResource
    {
        /// <summary>
        /// The depth is held on the importer rather than set on the model, and it is only read by
        /// later code.
        /// </summary>
        public int ImportedDepth { get; private set; }
        
        // Object specific data, resolved once all the resources are loaded
        public string SpriteName { get; private set; }
        /// <summary>
        /// Names are stored as text because the resources they refer to may not have been imported
        /// yet.
        /// </summary>
        public string ParentName { get; private set; }
        public string MaskName { get; private set; }

        internal override string GetResFileExt()
        {
            return ".object.gmx";
        }
        
        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            // Add this resource to the resources completion list.
            GMXFile.Objects.Add(this);
            
            // Load the resource.
            GMObject_Model resource = IDE.ModelManager.CreateObject<GMObject_Model>("GMObject");
            resource.name = ValidateResourceName(Name);
            resource.eventList = new List<GMEvent_Model>();
            // Registered before reading, so resource.id is valid for the event code paths.
            ResourceManager.ResourceImported(resource, ResourceTreePath, ResourceIndex);
            
            // Nodes without a case are logged as unknown; the index-based spriteIndex, mask and
            // parent nodes are skipped without logging.
            foreach (XmlNode n in _doc.SelectNodes("/object/*")) {
                switch(n.Name) {
                    case "spriteName":
                        SpriteName = n.InnerText;
                        break;
                    case "solid":
                        resource.solid = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "visible":
                        resource.visible = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    // Nothing follows the switch inside the loop, so continue and break both move
                    // on to the next node.
                    case "spriteIndex":
                        /* We don't need this. Ignore it. */
                        continue;
                    case "mask":
                        /* We don't need this. Ignore it. */
                        continue;
                    case "depth":
                        // Convert.ToInt32 throws FormatException on non-integer text.
                        ImportedDepth = Convert.ToInt32(n.InnerText);
                        break;
                    case "persistent":
                        resource.persistent = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "parentName":
                        ParentName = n.InnerText;
                        break;
                    case "maskName":
                        MaskName = n.InnerText;
                        break;
                    case "parent":
                        /* In the OLD gmk-based format, an object's parent was saved in the gmk by its index.
                         * That's no longer useful, since we abstract index IDs out on save into GMS 2.0. */
                        continue;
                    case "events":
                        foreach (XmlNode evtn in n.SelectNodes("event"))
                        {
                            string evt;
                            // GMXEvent returns the event model, and passes the event's code text
                            // back through evt.
                            GMEvent_Model evtModel = GMXEvent.ReadFromXmlNode(evtn, _gmx, null, resource.id, out evt);
                            resource.eventList.Add(evtModel);
                            
                            // Each event's code path is derived from the object id and the event's
                            // view; its folder is created first so the write can succeed.
                            string codeFile = ResourceManager.GetObjectCodePath(resource.id, evtModel.view, null);
                            FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(codeFile)).wait();
                            FileSystem.WriteText(codeFile, evt, null, null, eFileMode.CreateNew).wait();
                        }
                        break;
                    case "PhysicsObject":
                        resource.physicsObject = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "PhysicsObjectSensor":
                        resource.physicsSensor = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "PhysicsObjectShape":
                        resource.physicsShape = Convert.ToInt32(n.InnerText);
                        break;
                    case "PhysicsObjectDensity":
                        // Invariant culture makes "0.5" parse the same way under locales that use
                        // a comma as the decimal mark.
                        resource.physicsDensity = Convert.ToSingle(n.InnerText, CultureInfo.InvariantCulture.NumberFormat);
                        break;
                    case "PhysicsObjectRestitution":
                        resource.physicsRestitution = Convert.ToSingle(n.InnerText, CultureInfo.InvariantCulture.NumberFormat);
                        break;
                    case "PhysicsObjectGroup":
                        resource.physicsGroup = Convert.ToInt32(n.InnerText);
                        break;
                    case "PhysicsObjectLinearDamping":
                        resource.physicsLinearDamping = Convert.ToSingle(n.InnerText, CultureInfo.InvariantCulture.NumberFormat);
                        break;
                    case "PhysicsObjectAngularDamping":
                        resource.physicsAngularDamping = Convert.ToSingle(n.InnerText, CultureInfo.InvariantCulture.NumberFormat);
                        break;
                    case "PhysicsObjectFriction":
                        resource.physicsFriction = Convert.ToSingle(n.InnerText, CultureInfo.InvariantCulture.NumberFormat);
                        break;
                    case "PhysicsObjectAwake":
                        resource.physicsStartAwake = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "PhysicsObjectKinematic":
                        resource.physicsKinematic = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "PhysicsShapePoints":
                        // A PhysicsShapePoints element with no point children leaves an empty
                        // list.
                        resource.physicsShapePoints = new List<GMPoint_Model>();
                        foreach (XmlNode pn in n.SelectNodes("point"))
                        {
                            // Each point is "x,y"; for example, "16,32" gives x 16 and y 32.
                            string[] v = pn.InnerText.Split(new char[] { ',' });
                            GMPoint_Model p = IDE.ModelManager.CreateObject<GMPoint_Model>("GMPoint");
                            p.x = Convert.ToSingle(v[0], CultureInfo.InvariantCulture.NumberFormat);
                            p.y = Convert.ToSingle(v[1], CultureInfo.InvariantCulture.NumberFormat);
                            resource.physicsShapePoints.Add(p);
                        }
                        break;
                    default:
                        GMXHelper.LogUnknownNode("GMObject", n);
                        continue;
                }
            }

            // Now update the Model.

            resource.Throw_OnChange("eventList");
            // This notification is raised even when no PhysicsShapePoints element was read.
            resource.Throw_OnChange("physicsShapePoints");
        }
    }
}

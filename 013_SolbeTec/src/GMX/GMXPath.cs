/*
 * Converts a legacy path XML into a path model holding its kind, closed flag, precision, snap
 * values and points. Unknown elements are logged and the obsolete backroom element is ignored.
 * Unlike the font and object importers, this one registers the model only after every element has
 * been read.
 */
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Collections.Generic;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;

namespace SolbeTec.GMX
{
    class GMXPath : GMXResource
    {
        internal override string GetResFileExt()
        {
            return ".path.gmx";
        }

        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            GMPath_Model resource = IDE.ModelManager.CreateObject<GMPath_Model>("GMPath");
            resource.name = ValidateResourceName(Name);

            foreach (XmlNode n in _doc.SelectNodes("/path/*")) {
                switch(n.Name) {
                    case "kind":
                        resource.kind = Convert.ToInt32(n.InnerText);
                        break;
                    case "closed":
                        resource.closed = GMXHelper.GetBoolean(n.InnerText);
                        break;
                    case "precision":
                        resource.precision = Convert.ToInt32(n.InnerText);
                        break;
                    // The backroom element is skipped without being logged.
                    case "backroom":
                        /* no longer used */
                        continue;
                    case "hsnap":
                        resource.hsnap = Convert.ToInt32(n.InnerText);
                        break;
                    case "vsnap":
                        resource.vsnap = Convert.ToInt32(n.InnerText);
                        break;
                    case "points":
                        // A new list is made per points element, so a second points element would
                        // replace the first.
                        resource.points = new List<GMPathPoint_Model>();
                        foreach (XmlNode pn in n.SelectNodes("point"))
                        {
                            // Each point is "x,y,speed"; for example, "64,128,100" gives x 64, y
                            // 128 and speed 100; fewer than three fields throws
                            // IndexOutOfRangeException.
                            string[] v = pn.InnerText.Split(new char[] { ',' });
                            GMPathPoint_Model p = IDE.ModelManager.CreateObject<GMPathPoint_Model>("GMPathPoint");
                            p.x = Convert.ToSingle(v[0], CultureInfo.InvariantCulture.NumberFormat);
                            p.y = Convert.ToSingle(v[1], CultureInfo.InvariantCulture.NumberFormat);
                            p.speed = Convert.ToSingle(v[2], CultureInfo.InvariantCulture.NumberFormat);
                            resource.points.Add(p);
                        }
                        break;
                    default:
                        GMXHelper.LogUnknownNode("GMPath", n);
                        continue;
                }
            }
            
            // Registration comes last because no id-based path is needed while this resource is
            // parsed.
            ResourceManager.ResourceImported(resource, ResourceTreePath, ResourceIndex);
        }
    }
}

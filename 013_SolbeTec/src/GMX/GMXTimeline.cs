/*
 * Imports a timeline from XML: it creates and registers an empty model, then turns each entry that
 * has event text into a moment at that step. Each event is read through GMXEvent.ReadFromXmlNode,
 * and its code is written to the timeline's code path for that step. Moments are added straight to
 * the list, so one change notification is raised at the end.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SolbeTec.GMX;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.FileAPI;
using SolbeTec.Core.Utils;

namespace SolbeTec.GMX
{
    class GMXTimeline : GMXResource
    {
        internal override string GetResFileExt()
        {
            return ".timeline.gmx";
        }

        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            var timeline = IDE.ModelManager.CreateObject<GMTimeline_Model>("GMTimeline");
            timeline.name = ValidateResourceName(Name);
            timeline.momentList = new List<GMMoment_Model>();
            // Registering first gives the timeline the id that the code paths and events below
            // depend on.
            ResourceManager.ResourceImported(timeline, this.ResourceTreePath, this.ResourceIndex);


            foreach (XmlNode node in _doc.SelectNodes("/timeline/entry"))
            {
                int step = System.Convert.ToInt32(node.SelectSingleNode("step").InnerText);
                XmlNode eventNode = node.SelectSingleNode("event");
                // Entries with empty event text produce no moment and no file.
                if (!string.IsNullOrEmpty(eventNode.InnerText))
                {
                    string eventFilePath = ResourceManager.GetTimelineCodePath(timeline.id, step);
                    GMEvent_Model evnt = GMXEvent.ReadFromXmlNode(eventNode, _gmx, eventFilePath, timeline.id, out string content);
                    evnt.enumb = step;

                    var moment = IDE.ModelManager.CreateObject<GMMoment_Model>("GMMoment");
                    moment.moment = step;
                    moment.evnt = evnt;
                    timeline.momentList.Add(moment);

                    // The directory is created before writing, so the write does not depend on the
                    // folder already existing.
                    FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(eventFilePath)).wait();
                    FileSystem.WriteText(eventFilePath, content).wait();
                }
            }

            // Patch the moments into the timeline.
            timeline.Throw_OnChange("momentList");
        }
    }
}

/*
 * Reads one legacy room view element into a new view model owned by the given room, covering
 * visibility, view and port rectangles, borders and speeds. The followed object's name is passed
 * back unresolved through objName. Every attribute must be present: a missing one makes the
 * attribute indexer return null, and reading .Value then throws NullReferenceException.
 */
using System;
using System.Xml;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;

namespace SolbeTec.GMX
{
    class GMXRView
    {
        internal static GMRView_Model ReadFromXmlNode(XmlNode _n, GMRoom_View _room, out string objName)
        {
            GMRView_Model view = IDE.ModelManager.CreateObject<GMRView_Model>("GMRView", _room);
            view.visible = GMXHelper.GetBoolean(_n.Attributes["visible"].Value);
            // Only the object's name is returned here, and it is left for the caller to resolve to
            // an object.
            objName = _n.Attributes["objName"].Value;
            view.xview = Convert.ToInt32(_n.Attributes["xview"].Value);
            view.yview = Convert.ToInt32(_n.Attributes["yview"].Value);
            view.wview = Convert.ToInt32(_n.Attributes["wview"].Value);
            view.hview = Convert.ToInt32(_n.Attributes["hview"].Value);
            view.xport = Convert.ToInt32(_n.Attributes["xport"].Value);
            view.yport = Convert.ToInt32(_n.Attributes["yport"].Value);
            view.wport = Convert.ToInt32(_n.Attributes["wport"].Value);
            view.hport = Convert.ToInt32(_n.Attributes["hport"].Value);
            view.hborder = Convert.ToInt32(_n.Attributes["hborder"].Value);
            view.vborder = Convert.ToInt32(_n.Attributes["vborder"].Value);
            view.hspeed = Convert.ToInt32(_n.Attributes["hspeed"].Value);
            view.vspeed = Convert.ToInt32(_n.Attributes["vspeed"].Value);

            return view;
        }
    }
}

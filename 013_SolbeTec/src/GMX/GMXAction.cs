using System;
using System.Collections.Generic;
using System.Xml;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;

namespace SolbeTec.GMX
{
    /// <summary>
    /// One visual action of an older object event (read by GMXEvent):
    /// the action model with its arguments, and the action's code string (empty for
    /// actions that are not written as code), which GMXEvent turns into script.
    /// </summary>
    static class GMXAction
    {
        internal static GMAction_Model ReadFromXmlNode(XmlNode _node, GMXFile _gmx, out string _code)
        {
            GMAction_Model action = IDE.ModelManager.CreateObject<GMAction_Model>("GMAction");
            action.arguments = new List<GMArgument_Model>();
            action.functionname = string.Empty;
            action.whoName = "self";
            _code = string.Empty;
            foreach (XmlNode n in _node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "libid": action.libId = Convert.ToInt32(n.InnerText); break;
                    case "id": action.actionId = Convert.ToInt32(n.InnerText); break;
                    case "kind": action.kind = (eAction)Convert.ToInt32(n.InnerText); break;
                    case "userelative": action.userelative = GMXHelper.GetBoolean(n.InnerText); break;
                    case "isquestion": action.isquestion = GMXHelper.GetBoolean(n.InnerText); break;
                    case "useapplyto": action.useapplyto = GMXHelper.GetBoolean(n.InnerText); break;
                    case "exetype": action.exetype = (eExecuteTypes)Convert.ToInt32(n.InnerText); break;
                    case "functionname": action.functionname = n.InnerText; break;
                    case "codestring": _code = n.InnerText; break;
                    case "whoName": action.whoName = n.InnerText; break;
                    case "relative": action.relative = GMXHelper.GetBoolean(n.InnerText); break;
                    case "isnot": action.isnot = GMXHelper.GetBoolean(n.InnerText); break;
                    case "arguments":
                        foreach (XmlNode an in n.SelectNodes("argument"))
                        {
                            GMArgument_Model arg = IDE.ModelManager.CreateObject<GMArgument_Model>("GMArgument");
                            arg.kind = (eArgTypes)Convert.ToInt32(an.SelectSingleNode("kind")?.InnerText ?? "0");
                            // A resource argument names its resource in its own element ("sprite", "object", ...);
                            // the others hold their text in "string".
                            XmlNode value = an.SelectSingleNode("string") ?? an.LastChild;
                            arg.value = value != null && value.Name != "kind" ? value.InnerText : string.Empty;
                            action.arguments.Add(arg);
                        }
                        break;
                }
            }
            action.who = _gmx.FindObject(action.whoName);
            return action;
        }
    }
}

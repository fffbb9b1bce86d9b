// Stands in for the GUI toolkit's saved form of a workspace chain (SolbeTec.GUI.WorkspaceChainInfo): the names
// of its windows, written to and read from a project layout's XML.
using System.Xml;

namespace SolbeTec.GUI
{
    public class WorkspaceChainInfo
    {
        public string NodeName { get; }
        public List<string> Windows { get; } = new List<string>();

        public WorkspaceChainInfo(string _nodeName)
        {
            NodeName = _nodeName;
        }

        public WorkspaceChainInfo(WorkspaceChain _chain, string _nodeName) : this(_nodeName)
        {
            Windows.AddRange(_chain.Windows.Select(w => w.LayoutID.Name));
        }

        public void SaveLayout(XmlDocument _doc, XmlNode _parent)
        {
            var node = _doc.CreateElement(NodeName);
            foreach (var window in Windows)
                node.AppendChild(_doc.CreateElement("Window")).InnerText = window;
            _parent.AppendChild(node);
        }

        public void LoadLayout(XmlNode _node)
        {
            Windows.Clear();
            foreach (XmlNode window in _node.SelectNodes("Window"))
                Windows.Add(window.InnerText);
        }
    }
}

using System.Xml;
using SolbeTec.GUI;

namespace SolbeTec.DnD
{
    /// <summary>An input gadget of a visual (DnD) action's argument, holding a value of type T.</summary>
    public abstract class DnDGadget<T> : GUIBase
    {
        public virtual string Name => GetType().Name;
        public virtual string Organization => string.Empty;
        public virtual string LocalisedGadgetName => Name;
        public virtual bool IsLengthyInputOperation => false;

        public abstract FendaRen.Document GetDocument();
        public abstract FendaRen.DocumentView GetDocumentView();
        public abstract string GetCodeString();
        public abstract void LoadFromCodeString(string _codeString);

        public virtual string SaveSupplementaryInfo() => string.Empty;
        public virtual void LoadSupplementaryInfo(string _info) { }

        public virtual void Load(XmlElement _node)
        {
            if (_node?.GetAttribute("code") is string code)
                LoadFromCodeString(code);
        }

        public virtual XmlElement Save(XmlElement _parentNode, XmlDocument _document)
        {
            var node = _document.CreateElement(Name);
            node.SetAttribute("code", GetCodeString());
            _parentNode?.AppendChild(node);
            return node;
        }
    }
}

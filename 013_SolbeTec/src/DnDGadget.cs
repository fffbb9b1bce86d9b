using System;
using System.Collections.Generic;
using System.Xml;
using SolbeTec.GUI;

namespace SolbeTec.DnD
{
    /// <summary>An input gadget of a visual (DnD) action's argument, holding a value of type T.</summary>
    public abstract class DnDGadget<T> : GUIBase, IDnDGadgetBase
    {
        /// <summary>The node of the action whose argument the gadget edits (set when it is placed).</summary>
        public DnDNode Node { get; set; }
        public string TagName { get; set; }
        public string HelpTag { get; set; }
        public string BindPropertyName { get; set; }
        public int GroupIndex { get; set; }
        public T DefaultValue { get; set; }

        private T m_inputValue;

        /// <summary>The value; setting a different one raises OnInputValueChanged (old value, new value).</summary>
        public T InputValue
        {
            get => m_inputValue;
            set
            {
                var old = m_inputValue;
                if (EqualityComparer<T>.Default.Equals(old, value))
                    return;
                m_inputValue = value;
                OnInputValueChanged.Throw(old, value);
            }
        }

        public SolbeTec.Core.Utils.WeakEvent<Action<T, T>> OnInputValueChanged { get; } = new SolbeTec.Core.Utils.WeakEvent<Action<T, T>>();

        /// <summary>Takes the child gadget's size as its own.</summary>
        protected void AcceptSize(GUIBase _child)
        {
            Width = _child.Width;
            Height = _child.Height;
        }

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

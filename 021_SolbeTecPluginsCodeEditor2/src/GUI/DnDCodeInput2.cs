/*
 * Provides a drag-and-drop gadget that holds a code string and embeds a text editor showing it,
 * keeping the editor text and InputValue in step in both directions. The editor window is built
 * lazily once a Node is available, wrapping the action's hash and code in a GMDnDAction that
 * serves as the previewed document. Editor edits copy into InputValue, and InputValue changes push
 * text into the editor. A shared flag stops each update from echoing back. Load and Save keep
 * default_value and input_value as XML attributes, and Destroy detaches the edit handler and tears
 * down the window before base cleanup.
 */
using System;
using System.Linq;
using System.Xml;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Resources;
using SolbeTec.Plugins.CodeEditor2.Model;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    public sealed class DnDCodeInput2 : DnD.DnDGadget<string>
    {
        /// <summary>
        /// Stays null until EnsureDocumentWindow finds a Node, so every use must tolerate its
        /// absence.
        /// </summary>
        private DocumentPreviewWindow window = null;
        /// <summary>
        /// Set while one side of the editor/InputValue sync is writing, so the handler on the other
        /// side ignores the change it causes.
        /// </summary>
        private bool m_bIgnoreDocChange = false;
        
        /// <summary>
        /// Null when no window exists yet or the first window's active panel is not a
        /// TextEditorPanel.
        /// </summary>
        public TextEditorPanel Tep2 
        {
            get { return window?.Windows.FirstOrDefault()?.ActivePanel as TextEditorPanel; }
        }

        public DnDCodeInput2()
        {
            // Set before the initialization check, so a gadget created when the editor is not
            // ready still has empty values but no editor and no change handler.
            DefaultValue = string.Empty;
            InputValue = string.Empty;

            if (TextEditorPanel.IsInitialized == false)
                return;

            EnsureDocumentWindow();

            // Subscribed before the values below are assigned, so setting InputValue here already
            // goes through InputValueChanged.
            OnInputValueChanged.DoEveryTime(InputValueChanged);

            // The default ends with a line break while the input value does not.
            DefaultValue = "/// @description Execute Code\n";
            InputValue = "/// @description Execute Code";
            GroupIndex = 0;
            TagName = "code";
            HelpTag = "";
            BindPropertyName = "";
        }

        private void EnsureDocumentWindow()
        {
            // Idempotent, because it is called again from InputValueChanged and LoadFromCodeString
            // in case Node was not yet set during construction.
            if (Node == null || window != null)
                return;

            // A subresource takes precedence over the document's main resource as the parent of
            // the action.
            ResourceBase resource = Node.Document?.Subresource;
            if (resource == null)
                resource = Node.Document?.Resource;

            string uniqueHash = Node.Action.Hash;
            string code = Node.Action.Arguments["code"];

            GMDnDAction gmDnDAction = new GMDnDAction(resource, uniqueHash, code);
            // The same action is passed as both asset and sub-asset, so it is both the workspace
            // resource and the panel that gets opened.
            window = new DocumentPreviewWindow(gmDnDAction, gmDnDAction)
            {
                Width = GUIMeasurement.Percentage(100),
                Height = GUIMeasurement.Percentage(100)
            };

            AddChildGadget(window);
            AcceptSize(window);

            window.Document?.Lines.OnEditComplete.DoEveryTime(Document_OnEditComplete);
            // Closing the document when the window is destroyed releases the action's entry in
            // DocumentManager.
            window.OnDestroyed.DoEveryTime(_ => DocumentManager.Close(gmDnDAction));
        }

        private void DestroyDocumentWindow()
        {
            if (window == null)
                return;

            // The handler is removed before destruction so later edit events cannot reach this
            // gadget after window is nulled.
            window.Document?.Lines.OnEditComplete.Remove(Document_OnEditComplete);
            window.RemoveFromParent();
            window.Destroy();
            window = null;
        }

        private void Document_OnEditComplete(Document _document, int _i, int _i1)
        {
            if (m_bIgnoreDocChange)
                return;

            // Without the flag, assigning InputValue would fire InputValueChanged and call SetText
            // with the text just read from the editor.
            m_bIgnoreDocChange = true;
            InputValue = window.Document.Lines.ToString();
            m_bIgnoreDocChange = false;
        }

        private void InputValueChanged(string _oldValue, string _newValue)
        {
            EnsureDocumentWindow();

            if (window == null || m_bIgnoreDocChange)
                return;

            m_bIgnoreDocChange = true;
            // A null value clears the editor instead of being passed on.
            window.Document.Lines.SetText(_newValue ?? string.Empty);
            m_bIgnoreDocChange = false;
        }

        public override FendaRen.Document GetDocument() => null;

        public override string Name
        {
            get { return "DnD_CodeInput"; }
        }

        public override string Organization
        {
            get { return "EvdaRen Games"; }
        }

        public override string LocalisedGadgetName
        {
            get { return "GMLVisual_Gadget_CodeInput"; }
        }

        public override string GetCodeString()
        {
            return InputValue;
        }

        public override void LoadFromCodeString(string _codeString)
        {
            EnsureDocumentWindow();
            InputValue = _codeString;
        }

        public override string SaveSupplementaryInfo()
        {
            return null;
        }

        public override void LoadSupplementaryInfo(string _info)
        {
        }

        public override void Load(XmlElement _node)
        {
            base.Load(_node);

            // DefaultValue is read after base.Load, so it reflects what the base loaded from the
            // node.
            string inputMask = DefaultValue;
            // Make sure any escaped line breaks are converted to real line breaks
            if (!string.IsNullOrEmpty(inputMask))
                inputMask = inputMask.Replace("\\n", "\n");
				
            // An input_value attribute overrides the default. With none present and a default of
            // "a\\nb", InputValue becomes "a" and "b" on two lines.
            if (_node.HasAttribute( "input_value" ))
            {		
                inputMask = _node.GetAttribute("input_value");
            }
			
            InputValue = inputMask;
        }

        public override XmlElement Save(XmlElement _parentNode, XmlDocument _document)
        {
            XmlElement node = base.Save(_parentNode, _document);

            // Empty values are not written, so on reload a missing input_value falls back to the
            // default.
            if (!string.IsNullOrEmpty(DefaultValue))
                node.SetAttribute("default_value", DefaultValue);
            if (!string.IsNullOrEmpty(InputValue))
                node.SetAttribute("input_value", InputValue);

            return node;
        }

        public override bool IsLengthyInputOperation
        {
            get { return false; }
        }

        public override void Destroy()
        {
            DestroyDocumentWindow();
            base.Destroy();
        }

        public override FendaRen.DocumentView GetDocumentView()
        {
            return null;
        }
    }
}

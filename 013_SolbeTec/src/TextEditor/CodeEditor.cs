using System;
using System.Collections.Generic;
using System.Linq;
using FendaRen;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.TextEditor.Preferences;

namespace SolbeTec.TextEditor
{
    /// <summary>
    /// The older text editor (TextEditorManager.TheCodeEditor), which the output windows still show their text in: it
    /// makes documents with their settings and views on them, and the entries of a view's context menu; a document of a
    /// resource is looked up by it (the code editor 021 opens scripts, so none is here for a script).
    /// </summary>
    public class CodeEditor
    {
        private readonly List<Document> m_documents = new List<Document>();

        public IReadOnlyList<Document> Documents => m_documents;

        public WeakEvent<Action<Document>> OnDocumentAdded { get; } = new WeakEvent<Action<Document>>();
        public WeakEvent<Action<Document, List<LineId>>> OnBreakpointsUpdated { get; } = new WeakEvent<Action<Document, List<LineId>>>();

        public Document AddDocument(string _name, object _resource, string _path, string _text, IDocumentSettings _settings)
        {
            var document = new Document(_name, _text, _settings) { LookupId = _resource as Resources.ResourceBase };
            m_documents.Add(document);
            OnDocumentAdded.Throw(document);
            return document;
        }

        /// <summary>The open document of the resource, or null.</summary>
        public Document GetDocument(Resources.ResourceBase _resource) => _resource == null ? null : m_documents.FirstOrDefault(_d => _d.LookupId == _resource);

        public DocumentView AddDocumentView(Document _document, object _viewer = null) => new DocumentView(_document) { Viewer = _viewer };

        /// <summary>A new plain text document (of no resource) with its view, for an input gadget (its owner).</summary>
        public DocumentView CreateDocumentAndView(string _text, object _settings, SolbeTec.GUI.GUIBase _owner) => new TextDocument(_text).View;

        public void UpdateDocumentSettings(Document _document, IDocumentSettings _settings)
        {
            if (_document != null)
                _document.Settings = _settings;
        }

        /// <summary>The context menu of a view: copy and select all (and, for an editable view, cut and paste).</summary>
        public CodeEditorContextMenu GetContextMenu(DocumentView _view, bool _readOnly)
        {
            var menu = new CodeEditorContextMenu();
            menu.MenuEntries.Add(new ContextMenuItem("TextEditor_Copy", "Copy"));
            menu.MenuEntries.Add(new ContextMenuItem("TextEditor_SelectAll", "Select All"));
            if (!_readOnly && !(_view?.ReadOnly ?? false))
            {
                menu.MenuEntries.Add(new ContextMenuItem("TextEditor_Cut", "Cut"));
                menu.MenuEntries.Add(new ContextMenuItem("TextEditor_Paste", "Paste"));
            }
            return menu;
        }
    }

    public class CodeEditorContextMenu
    {
        public List<ContextMenuItem> MenuEntries { get; } = new List<ContextMenuItem>();
    }

    /// <summary>What a document of the older editor is shown with.</summary>
    public interface IDocumentSettings
    {
        CodeEditorSettings Settings { get; }
    }

    public class DocumentSettings : IDocumentSettings
    {
        public CodeEditorSettings Settings { get; }

        public DocumentSettings(CodeEditorSettings _settings)
        {
            Settings = _settings;
        }
    }

    /// <summary>The older editor's settings of a document: its options and the style of its text.</summary>
    public class CodeEditorSettings
    {
        public class EditorOptions
        {
            public bool ShowLineNumbers { get; set; } = true;
            public bool EnableColourCoding { get; set; } = true;
            public bool EnableCodeCompletion { get; set; } = true;
            public bool AllowBlockComment { get; set; } = true;
            public bool EnableContextMenu { get; set; } = true;
            public int UndoStackSize { get; set; } = 200;
        }

        public class EditorColours
        {
            public TextStyle NormalText { get; set; } = new TextStyle(CodeEditorColours.UseDefaultColour, CodeEditorColours.UseDefaultFont,
                CodeEditorColours.UseDefaultStyle, CodeEditorColours.UseDefaultSize, CodeEditorColours.UseDefaultAA);
        }

        public EditorOptions Options { get; } = new EditorOptions();
        public EditorColours Colours { get; } = new EditorColours();
    }
}

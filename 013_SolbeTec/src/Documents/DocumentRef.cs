using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Documents
{
    public enum eContentType
    {
        GML,
        XYYGML,
    }

    /// <summary>
    /// An open document of the older editors and the visual (DnD) editor, by file path: its content, whether it
    /// changed since it was last saved, and the resource it belongs to.
    /// </summary>
    public class DocumentRef
    {
        public delegate void OnModifiedChangedDelegate(bool _modified);

        private static readonly Dictionary<string, DocumentRef> ms_documents = new Dictionary<string, DocumentRef>();

        public string DocumentFile
        {
            get => m_file;
            set
            {
                // Retargeted (the live preview's document follows its source): looked up under the new path.
                if (m_file == value)
                    return;
                if (m_file != null && ms_documents.TryGetValue(m_file, out var open) && open == this)
                    ms_documents.Remove(m_file);
                m_file = value;
                if (value != null)
                    ms_documents[value] = this;
            }
        }
        private string m_file;
        private int m_refCount;
        public ResourceBase Resource { get; }
        public ResourceBase SubResource { get; }
        public string DocumentContent { get; private set; }
        public bool Modified { get; private set; }
        public bool IsReadOnly { get; set; }
        public eContentType ContentType { get; set; }
        /// <summary>Whether the code is checked for syntax errors as it changes (off for a read-only document).</summary>
        public bool AllowSyntaxCheck { get; set; } = true;

        /// <summary>Raised with the new content when it changes.</summary>
        public WeakEvent<System.Action<string>> DocumentUpdated { get; } = new WeakEvent<System.Action<string>>();

        /// <summary>Raised when the last holder lets the document go.</summary>
        public WeakEvent<System.Action<DocumentRef>> DocumentClosed { get; } = new WeakEvent<System.Action<DocumentRef>>();

        public WeakEvent<OnModifiedChangedDelegate> OnModifiedChanged { get; } = new WeakEvent<OnModifiedChangedDelegate>();

        private DocumentRef(string _file, ResourceBase _resource, ResourceBase _subResource)
        {
            m_file = _file;
            Resource = _resource;
            SubResource = _subResource;
        }

        /// <summary>The open document of the file, or null.</summary>
        public static DocumentRef Get(string _file) => _file != null && ms_documents.TryGetValue(_file, out var document) ? document : null;

        /// <summary>The open document of the file, opened when it is not yet; each call holds it once more (RemoveThisReference lets go).</summary>
        public static DocumentRef Create(string _file, ResourceBase _resource, ResourceBase _subResource)
        {
            if (!ms_documents.TryGetValue(_file, out var document))
                ms_documents[_file] = document = new DocumentRef(_file, _resource, _subResource);
            document.m_refCount++;
            return document;
        }

        /// <summary>The open document of a file of no resource (e.g. a preview).</summary>
        public static DocumentRef Create(string _file, ResourceBase _resource) => Create(_file, _resource, null);

        public static void Close(string _file)
        {
            if (_file != null && ms_documents.Remove(_file, out var document))
            {
                document.m_refCount = 0;
                document.DocumentClosed.Throw(document);
            }
        }

        /// <summary>One more holder of the document.</summary>
        public void IncRefCount() => m_refCount++;

        /// <summary>Its holder lets the document go: closed when none holds it any more.</summary>
        public void RemoveThisReference()
        {
            if (--m_refCount <= 0)
                Close(DocumentFile);
        }

        /// <summary>Takes new content; the document is modified when it differs and its listeners told. False when it is the same.</summary>
        public bool Update(string _content)
        {
            if (DocumentContent == _content)
                return false;
            DocumentContent = _content;
            SetModified(true);
            DocumentUpdated.Throw(_content);
            return true;
        }

        public void ClearModified() => SetModified(false);

        private void SetModified(bool _modified)
        {
            if (Modified == _modified)
                return;
            Modified = _modified;
            OnModifiedChanged.Throw(_modified);
        }
    }
}

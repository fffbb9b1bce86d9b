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

        public string DocumentFile { get; }
        public ResourceBase Resource { get; }
        public ResourceBase SubResource { get; }
        public string DocumentContent { get; private set; }
        public bool Modified { get; private set; }
        public bool IsReadOnly { get; set; }
        public eContentType ContentType { get; set; }

        public WeakEvent<OnModifiedChangedDelegate> OnModifiedChanged { get; } = new WeakEvent<OnModifiedChangedDelegate>();

        private DocumentRef(string _file, ResourceBase _resource, ResourceBase _subResource)
        {
            DocumentFile = _file;
            Resource = _resource;
            SubResource = _subResource;
        }

        /// <summary>The open document of the file, or null.</summary>
        public static DocumentRef Get(string _file) => _file != null && ms_documents.TryGetValue(_file, out var document) ? document : null;

        /// <summary>The open document of the file, opened when it is not yet.</summary>
        public static DocumentRef Create(string _file, ResourceBase _resource, ResourceBase _subResource)
        {
            if (!ms_documents.TryGetValue(_file, out var document))
                ms_documents[_file] = document = new DocumentRef(_file, _resource, _subResource);
            return document;
        }

        public static void Close(string _file) => ms_documents.Remove(_file);

        /// <summary>Closes this document (its holder lets it go).</summary>
        public void RemoveThisReference() => Close(DocumentFile);

        /// <summary>Takes new content; the document is modified when it differs.</summary>
        public void Update(string _content)
        {
            if (DocumentContent == _content)
                return;
            DocumentContent = _content;
            SetModified(true);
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

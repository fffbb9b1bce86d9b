using System;
using System.Collections.Generic;
using System.Text;
using SharpCompress.Archives.Rar;
using SolbeTec.Core.Utils;
using System.Reflection.Emit;
using SolbeTec.GMLParserLibrary;

namespace SolbeTec.GMX
{
    public partial class GMXFile
    {

        #region Constants

        const int EVENT_COLLISION = 4;

        #endregion

        #region Public Properties / Events

        // Progress events
        public event System.EventHandler<LoadCompleteArgs> OnLoadComplete = null;         // Called when a file has been completely loaded
        public event System.EventHandler<LoadProgressArgs> OnLoadProgress = null;         // Called whenever an object has been loaded

        // Other
        public string ProjectDir => DefaultMacros.ProjectDir; 	// Current Y/P directory
        public string m_GMXPath { get; internal set; }								// something.gmx file

        public string ProjectBase { get; internal set; }
        public string ProjectName { get; internal set; }

        public bool ExtensionImport { get; private set; } = false;

        #endregion

        #region Fields

        // Other
        private Stack<String> FolderStack = new Stack<String>(20);         // folder names
        internal GMXTree m_Tree;								// Tree node for user

        private List<List<GMXResource>> m_ResourceLists;             // Our resources, stored separately to their tree
        private Dictionary<string, int>[] m_ResourceIndexMaps;		// Tracks the index of each resource for faster lookup


        private int m_ResourceFileCount = 0;					// Number of files being loaded
        private int m_FileLoadCount = 0;
        private int m_FileErrorCount = 0;
        public static List<string> ObjectNames = null;
        public static List<string> ScriptNames = null;

        private PatchData m_patchData;
        private Dictionary<int, ResourceFile> m_loadedResourceFiles;
        private int m_nextResourceID;

        public static Dictionary<string, string> References { get; private set; }
        public static StringBuilder ConversionLog { get; private set; }
        public static List<string> Errors { get; private set; }
        internal static List<GMXObject> Objects { get; private set; }
        private List<int> RoomSpeeds = new List<int>();
        #endregion

        public GMXFile()
        {
            m_Tree = new GMXTree();

            // References, Errors and Objects are static and shared by every GMXFile; a new
            // instance empties them rather than replacing them, so earlier loads lose their data.
            if (GMXFile.References == null)
            {
                References = new Dictionary<string, string>();
                Errors = new List<string>();
                Objects = new List<GMXObject>();
            }
            else
            {
                References.Clear();
                Errors.Clear();
                Objects.Clear();
            }

            // The conversion log is replaced, not cleared, so a StringBuilder taken from an
            // earlier instance keeps its old text.
            GMXFile.ConversionLog = new StringBuilder();
            m_ResourceLists = new List<List<GMXResource>>((int)eResourceType.eNumTypes);
            // Only the array is sized to eNumTypes; each slot stays null until a map is assigned, so
            // lookups must check for null first.
            m_ResourceIndexMaps = new Dictionary<string, int>[(int)eResourceType.eNumTypes];
            // One list per resource kind, matching the eNumTypes index map slots, so a kind index can
            // address both.
            for (int i = 0; i < (int)eResourceType.eNumTypes; ++i)
            {
                m_ResourceLists.Add(new List<GMXResource>());
            }
        }

        internal static void WriteConversionLog(String _msg)
        {
            ConversionLog.AppendLine(_msg);
        }

        /// <summary>
        /// The message is a String.Format pattern, so literal braces in it must be doubled or the
        /// call throws.
        /// </summary>
        internal static void WriteConversionLog(String _msg, params object[] _params)
        {
            var _message = String.Format(_msg, _params);
            ConversionLog.AppendLine(_message);
        }

        internal static void WriteLocalisedConversionLog(String _msg, params string[] _params)
        {
            ConversionLog.AppendLine(Language.GetString(_msg, _params));
        }

        /// <summary>
        /// Visits depth first: the callback runs on a node before any of its children, and children
        /// run in sibling order. A null node is ignored.
        /// </summary>
        internal static void VisitAllNodes(YYGMLAstNode _node, object _data, NodeVisitor _del)
        {
            if (_node != null)
            {
                _del(_node, _data);

                // Recursion depth follows tree depth, so a very deeply nested tree can overflow
                // the stack.
                for (YYGMLAstNode child = _node.m_pChild; child != null; child = child.m_pNext)
                {
                    VisitAllNodes(child, _data, _del);
                }
            }
        }
    }
}

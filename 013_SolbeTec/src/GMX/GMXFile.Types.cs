/*
 * Declares the callback delegate types and the resource-kind enumeration used by the GMXFile
 * partial class. The import callback reports success, the resulting extension controller, and
 * whether compatibility scripts should be added. The node reader and visitor delegates fill a
 * resource from an XML node and walk parsed GML syntax nodes.
 */
using System.Xml;
using SolbeTec.MVCFormat;
using SolbeTec.GMLParserLibrary;

namespace SolbeTec.GMX
{
    public partial class GMXFile
    {
        public delegate void ImportResultCallback(bool _bSuccess, GMExtension_Controller _resource, bool _bAddCompatibilityScripts);

        private delegate void NodeReader(GMXResource res, XmlNode _node);

        internal delegate void NodeVisitor(YYGMLAstNode _n, object _data);

        public enum eResourceType
        {
            eSprite,
            eSound,
            eBackground,
            ePath,
            eScript,
            eShader,
            eFont,
            eTimeline,
            eObject,
            eRoom,
            eDataFile,
            eExtension,
            eConstants,
            eAudioGroup,
            eConfig,
            eHelp,
            /// <summary>
            /// This is not a resource kind. Its value, 16, equals the number of members declared
            /// before it.
            /// </summary>
            eNumTypes
        };
    }
}

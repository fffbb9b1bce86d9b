using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GMSCJsonLibrary;
using GMSCJsonTree;
using SolbeTec.Resources;
using SolbeTec.Resources.FastSerialisation;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser;

namespace SerialisationCompiledCode
{
    /// <summary>
    /// What a file is read in: how its links are resolved to resources, what the settings decide for a link that
    /// cannot be, and the objects made.
    /// </summary>
    public sealed class DeserialisationContext
    {
        public Func<string, string, ResourceBase> Resolver { get; }
        public SerialiserSettings Settings { get; }
        public SerialiserFileId FileId { get; }
        public List<ResourceBase> Created { get; } = new List<ResourceBase>();

        public DeserialisationContext(Func<string, string, ResourceBase> _resolver, SerialiserSettings _settings, SerialiserFileId _fileId)
        {
            Resolver = _resolver;
            Settings = _settings ?? new SerialiserSettings();
            FileId = _fileId;
        }

        internal ResourceBase Resolve(string _name, string _path)
        {
            if (_name == null && _path == null) return null;
            var found = Resolver?.Invoke(_name, _path);
            if (found != null) return found;
            var message = new LookupFailDecisionMessage(new ResourceSymbolicLink { name = _name, path = _path }, FileId);
            if (Settings.ShouldThrow(message))
            {
                PrefabLink.TryParse(_path, out string pkg, out _);
                throw new PrefabLocatorException(pkg, $"Cannot resolve {message.ResourceSymbolicLink.UIString} in {FileId}");
            }
            return null;
        }
    }

    /// <summary>The reading side: the parsers of the types outside the model, and link resolution.</summary>
    public static class ExtensionsForReader
    {
        /// <summary>Parsers tried in turn on a record: each returns the object made, or null when the record is not its type.</summary>
        public static readonly List<Func<RecordHeader, GMSCJsonReader, Type, object>> ExtendedParserFunctions = new List<Func<RecordHeader, GMSCJsonReader, Type, object>>();

        /// <summary>Reads a file image as an object of _type through the first parser that takes it, then resolves its links.</summary>
        public static object Parse(byte[] _fileImage, Type _type, DeserialisationContext _context, object _userParam = null)
        {
            object made = ParseUnlinked(_fileImage, _type, _context, out var rdr);
            rdr?.RunLinkPhase(_userParam);
            return made;
        }

        /// <summary>Reads the object without resolving its links: the reader returned holds that work (RunLinkPhase).</summary>
        public static object ParseUnlinked(byte[] _fileImage, Type _type, DeserialisationContext _context, out GMSCJsonReader _reader)
        {
            GMNode root = GMNode.Parse(_fileImage);
            foreach (var parser in ExtendedParserFunctions.ToList())
            {
                var rdr = new GMSCJsonReader(root, _context);
                var header = rdr.Header(0);
                object made = parser(header, rdr, _type);
                if (made == null) continue;
                _reader = rdr;
                return made;
            }
            _reader = null;
            return null;
        }

        public static List<T> ResolveList<T>(object _context, List<T> _list, List<ResourceSymbolicLink> _links, object _owner, object _userParam) where T : ResourceBase
        {
            if (_links == null) return null;
            var context = (DeserialisationContext)_context;
            foreach (var link in _links)
                _list.Add(context.Resolve(link.name, link.path) as T);
            return _list;
        }

        public static ResourceBase Resolve(object _context, FolderSymbolicLink _link, object _owner, object _userParam) =>
            ((DeserialisationContext)_context).Resolve(_link.name, _link.path);

        /// <summary>Records a made object with the context; the note says what was made and under what.</summary>
        public static object NotifyCreated(object _context, object _created, Stack<object> _parentage)
        {
            if (_created is ResourceBase res) ((DeserialisationContext)_context).Created.Add(res);
            return $"Created {_created.GetType().Name} {(_created as ResourceBase)?.name}" + (_parentage.Count > 0 ? $" under {_parentage.Peek()}" : "");
        }
    }

    /// <summary>The writing side: the writers of the types outside the model, and links written as name and path.</summary>
    public static class ExtensionsForWriter
    {
        public static readonly Dictionary<Type, Action<object, GMSCJsonWriter>> ExtendedWriterFunctions = new Dictionary<Type, Action<object, GMSCJsonWriter>>();

        /// <summary>
        /// The link to _target from the file of _fileRoot: its name and path, the path prefixed with the library's
        /// package when _target lives in a prefab library other than the file's project.
        /// </summary>
        internal static (string name, string path) LinkTo(object _fileRoot, ResourceBase _target)
        {
            GMProject from = _fileRoot is GMProject p ? p : (_fileRoot as ResourceBase)?.project;
            GMProject to = _target is GMProject tp ? tp : _target.project;
            string path = FileIO.ResourceReferencePath(_target.path);
            if (to != null && to != from && to.PackageIdAndVersionLink != null)
                path = PrefabLink.MakePath(to.PackageIdAndVersionLink, path);
            return (_target.name, path);
        }

        public static void GetSymbolicLink<T>(object _fileRoot, List<T> _targets, out List<ResourceSymbolicLink> _links) where T : ResourceBase
        {
            _links = _targets?.Select(_t =>
            {
                if (_t == null) return new ResourceSymbolicLink();
                var (name, path) = LinkTo(_fileRoot, _t);
                return new ResourceSymbolicLink { name = name, path = path };
            }).ToList();
        }

        public static void GetSymbolicLink(object _fileRoot, ResourceBase _target, ref FolderSymbolicLink _link)
        {
            var (name, path) = LinkTo(_fileRoot, _target);
            _link.name = name;
            _link.path = path;
        }
    }

    public static class BasicTypesFunctions
    {
        public static void Read(GMSCJsonReader _rdr, out string _value)
        {
            _value = _rdr.TakeValue() switch
            {
                GMString s => s.Value,
                GMNull => null,
                GMNode other => throw new InvalidDataException("Expected a string, found " + other.GetType().Name),
            };
        }

        public static void Write(GMSCJsonWriter _wtr, ref string _value) => _wtr.WriteString(_value);
    }

    /// <summary>Reading and writing of the link types, and whole file images.</summary>
    public static class Code
    {
        public static void ReadExact(GMSCJsonReader _rdr, out List<ResourceSymbolicLink> _links)
        {
            switch (_rdr.TakeValue())
            {
                case GMNull:
                    _links = null;
                    return;
                case GMArray array:
                    _links = array.Items.Select(_i => _i is GMRecord r
                        ? new ResourceSymbolicLink { name = (r["name"] as GMString)?.Value, path = (r["path"] as GMString)?.Value }
                        : new ResourceSymbolicLink()).ToList();
                    return;
                case GMNode other:
                    throw new InvalidDataException("Expected a list of links, found " + other.GetType().Name);
            }
            _links = null;
        }

        public static void ReadExact(GMSCJsonReader _rdr, RecordHeader _header, ref FolderSymbolicLink _link)
        {
            if (_header.Record == null)
            {
                _link = default;
                return;
            }
            _link.name = (_header.Record["name"] as GMString)?.Value;
            _link.path = (_header.Record["path"] as GMString)?.Value;
            _rdr.EndRecord();
        }

        public static void WriteExact(GMSCJsonWriter _wtr, ref List<ResourceSymbolicLink> _links)
        {
            if (_links == null)
            {
                _wtr.WriteNull();
                return;
            }
            _wtr.StartArray();
            foreach (var link in _links)
                WriteLink(_wtr, link.name, link.path);
            _wtr.EndArray();
        }

        public static void WriteExact(GMSCJsonWriter _wtr, ref FolderSymbolicLink _link) => WriteLink(_wtr, _link.name, _link.path);

        private static void WriteLink(GMSCJsonWriter _wtr, string _name, string _path)
        {
            if (_name == null && _path == null)
            {
                _wtr.WriteNull();
                return;
            }
            _wtr.StartRecord();
            _wtr.NamedField("name");
            _wtr.WriteString(_name);
            _wtr.NamedField("path");
            _wtr.WriteString(_path);
            _wtr.EndRecord();
        }

        /// <summary>
        /// The file image of an object: through its registered writer when it has one, else through the model's own
        /// JSON serialiser (resources, projects, prefab metadata) in the resource files' layout.
        /// </summary>
        public static byte[] ToJsonUtf8FileImage(object _object)
        {
            if (_object != null && ExtensionsForWriter.ExtendedWriterFunctions.TryGetValue(_object.GetType(), out var writer))
            {
                var wtr = new GMSCJsonWriter(_object);
                writer(_object, wtr);
                return wtr.Result.ToUtf8JsonFileImage();
            }
            var sw = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
            using (var jtw = new GMFormattedJsonTextWriter(sw) { Formatting = Newtonsoft.Json.Formatting.Indented })
                JSONSerialiseInfo.DefaultSerialiser.Serialize(jtw, _object);
            return new UTF8Encoding(false).GetBytes(sw.ToString());
        }
    }
}

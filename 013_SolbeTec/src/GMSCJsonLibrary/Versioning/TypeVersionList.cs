using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GMSCJsonLibrary.Versioning
{
    /// <summary>One serialised class and the version of it that is written (the value of its "$Type" key).</summary>
    public record TypeVersionInfo(string TypeName, string Version)
    {
        /// <summary>"" is version 0, "vN" is N.</summary>
        public int Number => VersionNumber(Version);

        public static int VersionNumber(string _version)
        {
            if (string.IsNullOrEmpty(_version)) return 0;
            string digits = _version.TrimStart('v', 'V');
            return int.TryParse(digits, out int n) ? n : throw new FormatException($"Unrecognised class version '{_version}'");
        }
    }

    /// <summary>
    /// The classes a release of the resource model writes, each with its version: harvested from the model's assembly
    /// or read from a resource types list file (RESOURCETYPESPATH, as SHOWVERSIONEDTYPES saves it).
    /// </summary>
    public class TypeVersionList
    {
        public ImmutableList<TypeVersionInfo> List { get; }

        public TypeVersionList(ImmutableList<TypeVersionInfo> _list)
        {
            List = _list;
        }

        public TypeVersionInfo Find(string _typeName) => List.FirstOrDefault(_x => _x.TypeName == _typeName);

        /// <summary>
        /// Every concrete class of the assembly that writes a type tag (a public TypeTag property): its name and the tag
        /// value it writes.
        /// </summary>
        public static TypeVersionList HarvestFromAssembly(Assembly _assembly)
        {
            var list = new List<TypeVersionInfo>();
            foreach (Type type in LoadableTypes(_assembly))
            {
                if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters)
                    continue;
                PropertyInfo tag = type.GetProperty("TypeTag", BindingFlags.Public | BindingFlags.Instance);
                if (tag == null || tag.PropertyType != typeof(string) || tag.GetIndexParameters().Length != 0)
                    continue;
                string version;
                try
                {
                    version = (string)tag.GetValue(RuntimeHelpers.GetUninitializedObject(type)) ?? "";
                }
                catch (Exception)
                {
                    continue;
                }
                list.Add(new TypeVersionInfo(type.Name, version));
            }
            return new TypeVersionList(list.OrderBy(_x => _x.TypeName, StringComparer.Ordinal).ToImmutableList());
        }

        private static IEnumerable<Type> LoadableTypes(Assembly _assembly)
        {
            try { return _assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(_t => _t != null); }
        }

        /// <summary>Reads a list saved by ToJsonTree: an object of class name to version.</summary>
        public static TypeVersionList LoadFromFileImage(byte[] _image, string _fileNameForErrors)
        {
            if (_image == null)
                throw new System.IO.FileNotFoundException("Cannot read resource types list", _fileNameForErrors);
            JsonNode root = JsonNode.Parse(_image, documentOptions: new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            if (root is not JsonObject obj)
                throw new FormatException($"'{_fileNameForErrors}' does not hold an object of class names and versions");
            var list = new List<TypeVersionInfo>();
            foreach (var (name, value) in obj)
            {
                if (value is not JsonValue v || !v.TryGetValue(out string version))
                    throw new FormatException($"'{_fileNameForErrors}': the version of '{name}' is not a string");
                TypeVersionInfo.VersionNumber(version);
                list.Add(new TypeVersionInfo(name, version));
            }
            return new TypeVersionList(list.ToImmutableList());
        }

        public JsonFileTree ToJsonTree()
        {
            var obj = new JsonObject();
            foreach (var info in List)
                obj[info.TypeName] = info.Version;
            return new JsonFileTree(obj);
        }

        /// <summary>
        /// What stands in the way of converting files to this list's versions with the classes of _available (this
        /// build's list): a class asked for at a higher version than this build knows, or a class it does not know.
        /// </summary>
        public List<Mismatch> GetListOfMismatchErrorsWhenTargetting(TypeVersionList _available)
        {
            var result = new List<Mismatch>();
            foreach (var wanted in List)
            {
                var ours = _available.Find(wanted.TypeName);
                if (ours == null)
                    result.Add(new TypeUnknown(wanted));
                else if (wanted.Number > ours.Number)
                    result.Add(new TypeVersionTooHigh(wanted, ours));
            }
            return result;
        }

        public abstract class Mismatch
        {
            private readonly TypeVersionInfo mInfo;

            protected Mismatch(TypeVersionInfo _info) { mInfo = _info; }

            public TypeVersionInfo TypeVersionInfo() => mInfo;

            public abstract string Message();

            public abstract bool IsFatal();
        }

        public class TypeVersionTooHigh : Mismatch
        {
            private readonly TypeVersionInfo mAvailable;

            public TypeVersionTooHigh(TypeVersionInfo _wanted, TypeVersionInfo _available) : base(_wanted) { mAvailable = _available; }

            public override string Message() => $"{TypeVersionInfo().TypeName} is asked for at version {TypeVersionInfo().Number}, this build knows up to {mAvailable.Number}";

            public override bool IsFatal() => false;
        }

        public class TypeUnknown : Mismatch
        {
            public TypeUnknown(TypeVersionInfo _wanted) : base(_wanted) { }

            public override string Message() => $"{TypeVersionInfo().TypeName} (version {TypeVersionInfo().Number}) is not a class this build knows";

            public override bool IsFatal() => true;
        }
    }
}

namespace GMSCJsonLibrary
{
    /// <summary>A JSON tree that is saved as a file.</summary>
    public class JsonFileTree
    {
        public JsonNode Root { get; }

        public JsonFileTree(JsonNode _root) { Root = _root; }

        /// <summary>The tree as an indented UTF-8 file image.</summary>
        public byte[] ToUtf8JsonFileImage()
        {
            return Encoding.UTF8.GetBytes(Root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}

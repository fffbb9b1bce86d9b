/*
 * Converts between resource file bytes and a tree of GMNode subclasses. Parse reads UTF-8 text
 * through Newtonsoft's JToken and From maps each token to a node; ToJsonText walks the tree back
 * out, each node writing itself to one shared JsonWriter. Records and arrays write their children
 * in stored order, so field order survives a round trip. The leaf nodes are immutable, and null
 * has one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GMSCJsonTree
{
    /// <summary>
    /// A JSON document as a tree of nodes: records (objects keeping their field order), arrays, strings, numbers,
    /// booleans and null. Files are written in the layout of the resource files: one field or element per line,
    /// records nested below the second level on one line.
    /// </summary>
    public abstract class GMNode
    {
        /// <summary>The node as a resource file's bytes (UTF-8, no byte order mark).</summary>
        public byte[] ToUtf8JsonFileImage() => new UTF8Encoding(false).GetBytes(ToJsonText());

        public string ToJsonText()
        {
            // Invariant culture keeps the text independent of the machine's number format; the
            // writer is disposed before ToString so its output is complete.
            var sw = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
            using (var jtw = new SolbeTec.Resources.GMFormattedJsonTextWriter(sw) { Formatting = Formatting.Indented })
                WriteTo(jtw);
            return sw.ToString();
        }

        internal abstract void WriteTo(JsonWriter _writer);

        /// <summary>Reads a file image; throws InvalidDataException for text that is not JSON.</summary>
        public static GMNode Parse(byte[] _utf8)
        {
            try
            {
                // A null image reads as empty text; dates stay strings so date-like text is
                // written back unchanged.
                using var reader = new JsonTextReader(new StringReader(Encoding.UTF8.GetString(_utf8 ?? Array.Empty<byte>()))) { DateParseHandling = DateParseHandling.None };
                return From(JToken.ReadFrom(reader));
            }
            catch (JsonReaderException e)
            {
                // Only reader errors are wrapped here; a token type From does not handle raises
                // its own InvalidDataException.
                throw new InvalidDataException("Not a JSON file image: " + e.Message, e);
            }
        }

        private static GMNode From(JToken _token)
        {
            switch (_token)
            {
                case JObject obj:
                    var r = new GMRecord();
                    // Fields are added in document order.
                    foreach (var prop in obj.Properties()) r.Add(prop.Name, From(prop.Value));
                    return r;
                case JArray arr:
                    return GMArray.Of(arr.Select(From).ToArray());
                case JValue v when v.Type == JTokenType.String:
                    return GMString.Of((string)v);
                case JValue v when v.Type == JTokenType.Null:
                    return GMNull.Instance;
                case JValue v when v.Type == JTokenType.Boolean:
                    return GMBool.Of((bool)v);
                case JValue v when v.Type == JTokenType.Integer || v.Type == JTokenType.Float:
                    // Integers and floats are kept as the invariant-culture text of the parsed
                    // value and written back raw.
                    return GMNumber.Of(Convert.ToString(v.Value, CultureInfo.InvariantCulture));
                default:
                    throw new InvalidDataException("Unsupported JSON token " + _token.Type);
            }
        }
    }

    public sealed class GMRecord : GMNode
    {
        /// <summary>
        /// A list rather than a dictionary, so fields keep their order; each lookup scans by exact
        /// name.
        /// </summary>
        private readonly List<KeyValuePair<string, GMNode>> mFields = new List<KeyValuePair<string, GMNode>>();

        public IReadOnlyList<KeyValuePair<string, GMNode>> Fields => mFields;

        /// <summary>The value of the field; false when the record has no such field.</summary>
        public bool TryFindValueOf(string _name, out GMNode _value)
        {
            int i = mFields.FindIndex(_f => _f.Key == _name);
            // A missing name gives null and false; a field holding JSON null gives true with
            // GMNull.Instance.
            _value = i < 0 ? null : mFields[i].Value;
            return i >= 0;
        }

        /// <summary>Adds a field at the end; a name already present throws.</summary>
        public void Add(string _name, GMNode _value)
        {
            if (mFields.Any(_f => _f.Key == _name)) throw new ArgumentException($"Field '{_name}' is already in the record");
            // Null is stored as GMNull.Instance, here and in the setter, so WriteTo never meets a
            // null field value.
            mFields.Add(new KeyValuePair<string, GMNode>(_name, _value ?? GMNull.Instance));
        }

        public GMNode this[string _name]
        {
            // A missing field yields null through the default pair, unlike the GMNull stored for a
            // JSON null.
            get => mFields.FirstOrDefault(_f => _f.Key == _name).Value;
            set
            {
                // An existing field is replaced in place, keeping its position; a new name is
                // appended.
                int i = mFields.FindIndex(_f => _f.Key == _name);
                if (i < 0) Add(_name, value);
                else mFields[i] = new KeyValuePair<string, GMNode>(_name, value ?? GMNull.Instance);
            }
        }

        internal override void WriteTo(JsonWriter _writer)
        {
            _writer.WriteStartObject();
            foreach (var f in mFields)
            {
                _writer.WritePropertyName(f.Key);
                f.Value.WriteTo(_writer);
            }
            _writer.WriteEndObject();
        }
    }

    public sealed class GMArray : GMNode, IEnumerable<GMNode>
    {
        public List<GMNode> Items { get; } = new List<GMNode>();

        public IEnumerator<GMNode> GetEnumerator() => Items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public static GMArray Of(params GMNode[] _items)
        {
            var a = new GMArray();
            // The items are copied, so later changes to the passed array do not affect the node.
            a.Items.AddRange(_items);
            return a;
        }

        internal override void WriteTo(JsonWriter _writer)
        {
            _writer.WriteStartArray();
            foreach (var item in Items) item.WriteTo(_writer);
            _writer.WriteEndArray();
        }
    }

    public sealed class GMString : GMNode
    {
        public string Value { get; }
        private GMString(string _value) { Value = _value; }
        /// <summary>
        /// Null becomes an empty string, so Value is never null.
        /// </summary>
        public static GMString Of(string _value) => new GMString(_value ?? string.Empty);
        /// <summary>
        /// A null GMString converts to null.
        /// </summary>
        public static implicit operator string(GMString _string) => _string?.Value;
        internal override void WriteTo(JsonWriter _writer) => _writer.WriteValue(Value);
    }

    public sealed class GMNumber : GMNode
    {
        /// <summary>The number as written (invariant culture), so it is written back unchanged.</summary>
        public string Text { get; }
        private GMNumber(string _text) { Text = _text; }
        public static GMNumber Of(string _text) => new GMNumber(_text);
        /// <summary>
        /// Written as is, with no quoting or reformatting.
        /// </summary>
        internal override void WriteTo(JsonWriter _writer) => _writer.WriteRawValue(Text);
    }

    public sealed class GMBool : GMNode
    {
        public bool Value { get; }
        private GMBool(bool _value) { Value = _value; }
        public static GMBool Of(bool _value) => new GMBool(_value);
        internal override void WriteTo(JsonWriter _writer) => _writer.WriteValue(Value);
    }

    public sealed class GMNull : GMNode
    {
        public static readonly GMNull Instance = new GMNull();
        private GMNull() { }
        internal override void WriteTo(JsonWriter _writer) => _writer.WriteNull();
    }
}

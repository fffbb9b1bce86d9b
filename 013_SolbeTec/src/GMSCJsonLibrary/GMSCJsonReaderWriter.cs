using System;
using System.Collections.Generic;
using System.IO;
using GMSCJsonTree;

namespace GMSCJsonLibrary
{
    /// <summary>
    /// The start of a record being read: its type tag (the first field, named "$" and the type, whose value is ""
    /// for version 0 or "v" and the version) when it has one.
    /// </summary>
    public sealed class RecordHeader
    {
        internal GMRecord Record { get; }
        public string TypeTag { get; }
        public int Version { get; }

        internal RecordHeader(GMRecord _record)
        {
            Record = _record;
            if (_record != null && _record.Fields.Count > 0 && _record.Fields[0].Key.StartsWith("$") && _record.Fields[0].Value is GMString tag)
            {
                TypeTag = _record.Fields[0].Key.Substring(1);
                Version = tag.Value.Length == 0 ? 0 : int.TryParse(tag.Value.TrimStart('v'), out int v) ? v : -1;
            }
        }

        /// <summary>True when the record is of that type and version; the reader then moves past the tag.</summary>
        public bool IsTag(string _type, int _version, GMSCJsonReader _rdr)
        {
            if (TypeTag != _type || Version != _version) return false;
            _rdr.SkipTag(this);
            return true;
        }
    }

    /// <summary>
    /// Reads a JSON file image field by field in the order its writer wrote it. Turning links into references is
    /// deferred: parsers queue that work with <see cref="DeferToLinkPhase"/>, run once every object of the file has
    /// been made.
    /// </summary>
    public sealed class GMSCJsonReader
    {
        private sealed class Frame
        {
            public GMRecord Record;
            public int Index;
        }

        private readonly Stack<Frame> mFrames = new Stack<Frame>();
        private readonly List<Action<object>> mLinkPhase = new List<Action<object>>();
        private GMNode mValue;

        public object UserDeserialisationContext { get; }
        public Stack<object> ParentageStack { get; } = new Stack<object>();
        public List<object> Notes { get; } = new List<object>();

        /// <summary>Reads the JSON file as a tree of nodes (records, arrays, strings...).</summary>
        public static GMNode ParseToDynamicTree(string _path) => GMNode.Parse(System.IO.File.ReadAllBytes(_path));

        public GMSCJsonReader(GMNode _root, object _userContext)
        {
            mValue = _root;
            UserDeserialisationContext = _userContext;
        }

        /// <summary>Enters the record at the reading position (null when the value there is null).</summary>
        public RecordHeader Header(int _depth)
        {
            GMNode value = TakeValue();
            if (value is GMNull) return new RecordHeader(null);
            if (value is not GMRecord record) throw new InvalidDataException("Expected a record, found " + value?.GetType().Name);
            mFrames.Push(new Frame { Record = record });
            return new RecordHeader(record);
        }

        internal void SkipTag(RecordHeader _header)
        {
            if (mFrames.Count > 0 && mFrames.Peek().Record == _header.Record && mFrames.Peek().Index == 0) mFrames.Peek().Index = 1;
        }

        /// <summary>Leaves the record entered last.</summary>
        public void EndRecord()
        {
            if (mFrames.Count > 0) mFrames.Pop();
        }

        /// <summary>True when the next field is _name (the reader then stands at its value); another field throws.</summary>
        public bool ExpectPropertyName(string _name)
        {
            if (IsPropertyName(_name)) return true;
            throw new InvalidDataException($"Expected field '{_name}' but found {NextFieldName() ?? "the end of the record"}");
        }

        /// <summary>True when the next field is _name (the reader then stands at its value); false leaves the position alone.</summary>
        public bool IsPropertyName(string _name)
        {
            if (mFrames.Count == 0) return false;
            var frame = mFrames.Peek();
            if (frame.Index >= frame.Record.Fields.Count || frame.Record.Fields[frame.Index].Key != _name) return false;
            mValue = frame.Record.Fields[frame.Index].Value;
            frame.Index++;
            return true;
        }

        private string NextFieldName()
        {
            if (mFrames.Count == 0) return null;
            var frame = mFrames.Peek();
            return frame.Index < frame.Record.Fields.Count ? "'" + frame.Record.Fields[frame.Index].Key + "'" : null;
        }

        /// <summary>The value at the reading position, once.</summary>
        public GMNode TakeValue()
        {
            GMNode value = mValue ?? throw new InvalidDataException("No value to read");
            mValue = null;
            return value;
        }

        public void DeferToLinkPhase(Action<object> _action) => mLinkPhase.Add(_action);

        /// <summary>Runs the deferred link work, in the order it was queued.</summary>
        public void RunLinkPhase(object _userParam)
        {
            foreach (var action in mLinkPhase) action(_userParam);
            mLinkPhase.Clear();
        }

        public void RecordNotes(object _note)
        {
            if (_note != null) Notes.Add(_note);
        }
    }

    /// <summary>Writes objects as a JSON tree, in field order: records, tags, named fields, arrays and values.</summary>
    public sealed class GMSCJsonWriter
    {
        private readonly Stack<GMNode> mContainers = new Stack<GMNode>();
        private readonly Stack<object> mParentage = new Stack<object>();
        private string mPendingName;

        /// <summary>The object whose file is being written: links are written relative to its project.</summary>
        public object FileRootNode { get; }

        public GMNode Result { get; private set; }

        public GMSCJsonWriter(object _fileRootNode)
        {
            FileRootNode = _fileRootNode;
        }

        private void Put(GMNode _node)
        {
            if (mContainers.Count == 0)
            {
                Result = _node;
                return;
            }
            switch (mContainers.Peek())
            {
                case GMRecord record:
                    record.Add(mPendingName ?? throw new InvalidOperationException("A record value needs a field name first"), _node);
                    mPendingName = null;
                    break;
                case GMArray array:
                    array.Items.Add(_node);
                    break;
            }
        }

        public void StartRecord()
        {
            var record = new GMRecord();
            Put(record);
            mContainers.Push(record);
        }

        public void WriteTag(string _type, int _version = 0) =>
            ((GMRecord)mContainers.Peek()).Add("$" + _type, GMString.Of(_version == 0 ? "" : "v" + _version));

        public void EndRecord() => mContainers.Pop();

        public void StartArray()
        {
            var array = new GMArray();
            Put(array);
            mContainers.Push(array);
        }

        public void EndArray() => mContainers.Pop();

        public void NamedField(string _name) => mPendingName = _name;

        public void WriteNull() => Put(GMNull.Instance);

        public void WriteString(string _value) => Put(_value == null ? GMNull.Instance : GMString.Of(_value));

        public void Push(object _object) => mParentage.Push(_object);

        public void Pop() => mParentage.Pop();
    }
}

using System;
using System.Collections.Generic;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources.YYPSerialiser
{
    /// <summary>
    /// How a project is read: whether its links into prefab libraries that cannot be resolved fail the load (the
    /// default) or are set to null, as the callback decides for each.
    /// </summary>
    public class SerialiserSettings
    {
        /// <summary>Read the resource files on several threads.</summary>
        public bool Parallel { get; }

        /// <summary>The project is read to be looked at, not edited (prefab libraries are loaded so).</summary>
        public bool ReadOnly { get; }

        /// <summary>
        /// Asked for each link that cannot be resolved: true fails the load with a PrefabLocatorException, false
        /// sets the link to null. Without a callback every such link fails the load.
        /// </summary>
        public Func<LookupFailDecisionMessage, bool> ChooseExceptionOverNull { get; }

        /// <summary>Also report each link set to null through MessageIO.</summary>
        public bool ReportNulledLinks { get; }

        public SerialiserSettings(bool _parallel = true, bool _readOnly = false, Func<LookupFailDecisionMessage, bool> _chooseExceptionOverNull = null, bool _reportNulledLinks = false)
        {
            Parallel = _parallel;
            ReadOnly = _readOnly;
            ChooseExceptionOverNull = _chooseExceptionOverNull;
            ReportNulledLinks = _reportNulledLinks;
        }

        internal bool ShouldThrow(LookupFailDecisionMessage _message)
        {
            bool exception = ChooseExceptionOverNull?.Invoke(_message) ?? true;
            if (!exception && ReportNulledLinks)
                MessageIO.ShowWarning($"Link {_message.ResourceSymbolicLink.UIString} in {_message.ReferrerFileId.PackageIdAndVersionLinkMessage} {_message.ReferrerFileId.ResourceRelPath} set to null");
            return exception;
        }
    }

    /// <summary>Names one resource file: the library it is in (null for the user's game) and its path there.</summary>
    public sealed class SerialiserFileId : IEquatable<SerialiserFileId>
    {
        /// <summary>Package ID and version of the prefab library holding the file; null for the user's game project.</summary>
        public string PackageIdAndVersionLink { get; }

        /// <summary>Path of the file relative to its project folder, e.g. "sprites/spr_rex/spr_rex.yy".</summary>
        public string ResourceRelPath { get; }

        public SerialiserFileId(string _packageIdAndVersionLink, string _resourceRelPath)
        {
            PackageIdAndVersionLink = _packageIdAndVersionLink;
            ResourceRelPath = FileIO.ResourceReferencePath(_resourceRelPath);
        }

        public static SerialiserFileId RelPathInUsersGame(string _relPath) => new SerialiserFileId(null, _relPath);

        public static SerialiserFileId InPrefab(string _packageIdAndVersion, string _relPath) => new SerialiserFileId(_packageIdAndVersion, _relPath);

        /// <summary>The file's place of a resource: its project's library (if a prefab library) and its path.</summary>
        public static SerialiserFileId Of(ResourceBase _resource) =>
            new SerialiserFileId(_resource.project?.PackageIdAndVersionLink, _resource.GetHostedFilePath());

        public bool IsInUsersGame => PackageIdAndVersionLink == null;

        /// <summary>For messages: "game" or "prefab com.dinosaurs-1.0".</summary>
        public string PackageIdAndVersionLinkMessage => IsInUsersGame ? "game" : "prefab " + PackageIdAndVersionLink;

        public bool Equals(SerialiserFileId _other) => _other != null && _other.PackageIdAndVersionLink == PackageIdAndVersionLink && _other.ResourceRelPath == ResourceRelPath;
        public override bool Equals(object _obj) => Equals(_obj as SerialiserFileId);
        public override int GetHashCode() => HashCode.Combine(PackageIdAndVersionLink, ResourceRelPath);
        public override string ToString() => PackageIdAndVersionLinkMessage + " " + ResourceRelPath;
    }

    /// <summary>A resource file's place and its JSON bytes.</summary>
    public sealed class SerialiserFileIdAndContent
    {
        public SerialiserFileId SerialiserFileId { get; }
        public byte[] JsonFileContent { get; }

        public SerialiserFileIdAndContent(SerialiserFileId _id, byte[] _content)
        {
            SerialiserFileId = _id;
            JsonFileContent = _content;
        }
    }

    /// <summary>A link that could not be resolved while reading a file, handed to <see cref="SerialiserSettings.ChooseExceptionOverNull"/>.</summary>
    public sealed class LookupFailDecisionMessage
    {
        public ResourceSymbolicLink ResourceSymbolicLink { get; }
        public SerialiserFileId ReferrerFileId { get; }

        public LookupFailDecisionMessage(ResourceSymbolicLink _link, SerialiserFileId _referrer)
        {
            ResourceSymbolicLink = _link;
            ReferrerFileId = _referrer;
        }
    }

    /// <summary>A successful load of a project or file.</summary>
    public sealed class SerialisationLoadSuccess<T>
    {
        public T LoadedObject { get; }
        public SerialisationLoadSuccess(T _loaded) { LoadedObject = _loaded; }
    }

    /// <summary>A failed load.</summary>
    public sealed class SerialisationLoadFailure
    {
        public Exception Exception { get; }
        public SerialisationLoadFailure(Exception _exception) { Exception = _exception; }
    }
}

namespace SolbeTec.Resources.YYPSerialiser.ExceptionTypes
{
    /// <summary>Every failure met while loading a project (e.g. one PrefabLocatorException per missing library).</summary>
    public class YYPSerialiserLoadingAggregateException : AggregateException
    {
        public IReadOnlyList<Exception> Exceptions { get; }

        public YYPSerialiserLoadingAggregateException(string _message, IReadOnlyList<Exception> _exceptions)
            : base(_message, _exceptions)
        {
            Exceptions = _exceptions;
        }
    }
}

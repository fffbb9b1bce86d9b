using System;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources.YYPSerialiser
{
    /// <summary>How a project load treats failures: whether exceptions are raised, simplified, and what is decided when
    /// a link cannot be resolved.</summary>
    public class SerialiserSettings
    {
        public bool AllowExceptions { get; }

        public bool SimplifyExceptions { get; }

        /// <summary>Asked when a link cannot be resolved: true to repair (null it out), false to fail with an exception.</summary>
        public Func<LookupFailDecisionMessage, bool> ExceptionChooserDelegate { get; }

        public bool UseDefaultFolders { get; }

        public SerialiserSettings(bool allowExceptions = true, bool simplifyExceptions = false, Func<LookupFailDecisionMessage, bool> exceptionChooserDelegate = null, bool useDefaultFolders = true)
        {
            AllowExceptions = allowExceptions;
            SimplifyExceptions = simplifyExceptions;
            ExceptionChooserDelegate = exceptionChooserDelegate;
            UseDefaultFolders = useDefaultFolders;
        }
    }

    /// <summary>The file a failed link stands in.</summary>
    public class ResourceFileId
    {
        public string PackageIdAndVersionLinkMessage { get; }

        public string ResourceRelPath { get; }

        public ResourceFileId(string _packageIdAndVersionLinkMessage, string _resourceRelPath)
        {
            PackageIdAndVersionLinkMessage = _packageIdAndVersionLinkMessage;
            ResourceRelPath = _resourceRelPath;
        }
    }

    /// <summary>A link that could not be resolved during a load, handed to SerialiserSettings.ExceptionChooserDelegate.</summary>
    public class LookupFailDecisionMessage
    {
        public ResourceSymbolicLink ResourceSymbolicLink { get; }

        public ResourceFileId ReferrerFileId { get; }

        public LookupFailDecisionMessage(ResourceSymbolicLink _link, ResourceFileId _referrer)
        {
            ResourceSymbolicLink = _link;
            ReferrerFileId = _referrer;
        }
    }
}

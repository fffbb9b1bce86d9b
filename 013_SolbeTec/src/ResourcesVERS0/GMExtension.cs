using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// An extension resource (no version of the model holds one; written from its callers:
    /// GMExtensionOption names it as the extension that owns it). Stored as
    /// extensions/NAME/NAME.yy.
    /// </summary>
    [DataContract]
    public class GMExtension : ResourceBase
    {
        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("extensions", _name ?? name ?? string.Empty);
        }
    }
}

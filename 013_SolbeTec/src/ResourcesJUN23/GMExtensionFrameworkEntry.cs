/*
 * Describes an extension framework entry with a weak-reference flag and an integer embed value; it
 * has no path of its own.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class GMExtensionFrameworkEntry : ResourceBase
{
    [DataMember] public bool weakReference { get => GetValue(mWeakReference, nameof(weakReference)); set => SetValueAndThrowChange(value, ref mWeakReference, nameof(weakReference)); }
    [DataMember] public int embed { get => GetValue(mEmbed, nameof(embed)); set => SetValueAndThrowChange(value, ref mEmbed, nameof(embed)); }

    bool mWeakReference = false;
    int mEmbed = 0;

    /// <summary>
    /// Writes the backing field directly, so every new entry starts named placeholder.framework.
    /// </summary>
    public GMExtensionFrameworkEntry()
    {
        mName = "placeholder.framework";
    }

    public override string GetPath(string _name = null)
    {
        return string.Empty;
    }
}

/*
 * Describes one framework entry of an extension, with a weak-reference flag and an integer embed
 * setting, both change-tracked. It has an empty path, and each new entry starts with the name
 * "placeholder.framework" until a real name is assigned.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMExtensionFrameworkEntry : ResourceBase
{
    private bool mWeakReference;
    private int mEmbed;

    [DataMember]
    public bool weakReference
    {
        get => GetValue(mWeakReference);
        set => SetValueAndThrowChange(value, ref mWeakReference);
    }

    [DataMember]
    public int embed
    {
        get => GetValue(mEmbed);
        set => SetValueAndThrowChange(value, ref mEmbed);
    }

    public override string GetPath(string? _name = null)
    {
        return string.Empty;
    }

    public GMExtensionFrameworkEntry()
    {
        // The backing field is written directly, so the placeholder name raises no change
        // notification and records no undo step.
        mName = "placeholder.framework";
    }
}

/*
 * Holds a named extension constant with a string value and a hidden flag. Both go through the base
 * change-raising setters, and the constant reports an empty path because it has no file of its
 * own.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMExtensionConstant : ResourceBase
{
    private string mValue = "";
    private bool mHidden;

    [DataMember]
    public string value
    {
        get { return GetValue(mValue); }
        set { SetValueAndThrowChange(value, ref mValue); }
    }

    [DataMember]
    public bool hidden
    {
        get => GetValue(mHidden);
        set => SetValueAndThrowChange(value, ref mHidden);
    }

    public override string GetPath(string? _name = null)
    {
        return string.Empty;
    }
}

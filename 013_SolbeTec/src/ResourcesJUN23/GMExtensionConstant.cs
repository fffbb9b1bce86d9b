/*
 * Describes an extension constant: a string value plus a hidden flag. It is held in an extension
 * file's constants list and has no path of its own.
 */
using SolbeTec.Inspector23;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23;
[DataContract]
public class GMExtensionConstant : ResourceBase
{
    [DataMember] public string value { get => GetValue(mValue, nameof(value)); set => SetValueAndThrowChange(value, ref mValue, nameof(value)); }
    [DataMember] public bool hidden { get => GetValue(mHidden, nameof(hidden)); set => SetValueAndThrowChange(value, ref mHidden, nameof(hidden)); }
    string mValue = "";
    bool mHidden = false;

    public override string GetPath(string _name = null)
    {
        return string.Empty;
    }
}

/*
 * Describes one function that an extension file exposes: its external name, help and documentation
 * text, return type, argument count and argument list. It has no path of its own, and
 * post-deserialisation does nothing beyond the base step.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class GMExtensionFunction : ResourceBase
{
    [DataMember] public string externalName { get => GetValue(mExternalName, nameof(externalName)); set => SetValueAndThrowChange(value, ref mExternalName, nameof(externalName)); }
    [DataMember][InspectableIgnore] public int kind { get => GetValue(mKind, nameof(kind)); set => SetValueAndThrowChange(value, ref mKind, nameof(kind)); }
    [DataMember] public string help { get => GetValue(mHelp, nameof(help)); set => SetValueAndThrowChange(value, ref mHelp, nameof(help)); }
    [DataMember] public bool hidden { get => GetValue(mHidden, nameof(hidden)); set => SetValueAndThrowChange(value, ref mHidden, nameof(hidden)); }
    [DataMember][InspectableIgnore] public int returnType { get => GetValue(mReturnType, nameof(returnType)); set => SetValueAndThrowChange(value, ref mReturnType, nameof(returnType)); }
    /// <summary>
    /// Nothing in this class ties argCount to the length of args; each is set on its own.
    /// </summary>
    [DataMember] public int argCount { get => GetValue(mArgCount, nameof(argCount)); set => SetValueAndThrowChange(value, ref mArgCount, nameof(argCount)); }
    [DataMember] public ResourceList<int> args { get => GetValue(mArgs, nameof(args)); set => SetValueAndAlwaysThrowChange(value, ref mArgs, nameof(args)); }
    [DataMember] public string documentation { get => GetValue(mDocumentation, nameof(documentation)); set => SetValueAndThrowChange(value, ref mDocumentation, nameof(documentation)); }

    string mExternalName = "";
    string mHelp = "";
    int mKind = 0;
    bool mHidden = false;
    int mReturnType = 0;
    int mArgCount = 0;
    ResourceList<int> mArgs = new ResourceList<int>();
    string mDocumentation = "";

    public override string GetPath(string _name = null)
    {
        return string.Empty;
    }

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
    }

    /// <summary>
    /// Gives the args list this function as its owner; when args is null, no owner is assigned.
    /// </summary>
    protected override void SetIChangeableOwners()
    {
        if (args != null) args.Owner = this;
    }
}

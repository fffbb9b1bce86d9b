/*
 * Describes one function exported by an extension file. It holds the external symbol name, integer
 * kind and return type codes, an argument count, a list of integer argument type codes, help text,
 * documentation and a hidden flag. Every setter goes through the base change-raising helpers, and
 * the args list is replaced only through the setter that always raises a change.
 * SetIChangeableOwners points that list back at the function so that edits inside it are reported
 * against this function.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMExtensionFunction : ResourceBase
{
    private string mExternalName = "";
    private int mKind;
    private string mHelp = "";
    private bool mHidden;
    private int mReturnType;
    private int mArgCount;
    /// <summary>
    /// Each entry is an integer type code for one argument. Nothing here checks that the count
    /// matches argCount, so the two values are kept in step only by whoever edits them.
    /// </summary>
    private ResourceList<int> mArgs = new ResourceList<int>();
    private string mDocumentation = "";

    [DataMember]
    public string externalName
    {
        get => GetValue(mExternalName);
        set => SetValueAndThrowChange(value, ref mExternalName);
    }

    [DataMember] 
    [InspectableIgnore]
    public int kind
    {
        get => GetValue(mKind);
        set => SetValueAndThrowChange(value, ref mKind);
    }

    [DataMember]
    public string help
    {
        get => GetValue(mHelp);
        set => SetValueAndThrowChange(value, ref mHelp);
    }

    [DataMember]
    public bool hidden
    {
        get => GetValue(mHidden);
        set => SetValueAndThrowChange(value, ref mHidden);
    }

    [DataMember] 
    [InspectableIgnore]
    public int returnType
    {
        get => GetValue(mReturnType);
        set => SetValueAndThrowChange(value, ref mReturnType);
    }

    [DataMember]
    public int argCount
    {
        get => GetValue(mArgCount);
        set => SetValueAndThrowChange(value, ref mArgCount);
    }

    [DataMember]
    public ResourceList<int> args
    {
        get => GetValue(mArgs);
        set => SetValueAndAlwaysThrowChange(value, ref mArgs);
    }

    [DataMember]
    public string documentation
    {
        get => GetValue(mDocumentation);
        set => SetValueAndThrowChange(value, ref mDocumentation);
    }

    public override string GetPath(string? _name = null)
    {
        return string.Empty;
    }

    /// <summary>
    /// Adds nothing beyond the base call, so the function does no extra fix-up after load.
    /// </summary>
    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
    }

    protected override void SetIChangeableOwners()
    {
        // The null check covers a list that was deserialised or assigned as null.
        if (args != null)
            args.Owner = this;
    }
}

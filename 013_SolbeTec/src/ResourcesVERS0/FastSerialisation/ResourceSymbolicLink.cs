using System.Runtime.Serialization;

namespace SolbeTec.Resources.FastSerialisation;

[DataContract // needed for hashing
]
public struct ResourceSymbolicLink
{
    /// <summary>
    /// Doubled braces print literal braces, giving e.g. "{ Resource path=a/b.yy, name=b }".
    /// </summary>
    public string UIString => $"{{ Resource path={path}, name={name} }}";

    // this must be public to support IsCollection serialization (and hence hashing)
    [DataMember] public string name;
    [DataMember] public string path;

    public ResourceSymbolicLink()
    {
        this.name = null;
        this.path = null;
    }

    /// <summary>
    /// Throws if resource is null; the link keeps only the name and path, not the resource.
    /// </summary>
    public ResourceSymbolicLink(ResourceBase resource)
    {
        this.name = null;
        this.path = null;
        name = resource.name;
        path = resource.path;
    }
}

/// <summary>
/// Same shape as ResourceSymbolicLink but points into the project's folder list.
/// </summary>
[DataContract // needed for hashing
]
public struct FolderSymbolicLink
{
    public string UIString => $"{{ GMProject.Folders path={path}, name={name} }}";


    // this must be public to support IsCollection serialization (and hence hashing)
    [DataMember] public string name;
    [DataMember] public string path;

    public FolderSymbolicLink()
    {
        this.name = null;
        this.path = null;
    }
}

/// <summary>
/// Points into the project's audio group list by name and path.
/// </summary>
[DataContract // needed for hashing
]
public struct AudioGroupsSymbolicLink
{
    public string UIString => $"{{ GMProject.AudioGroups path={path}, name={name} }}";

    // this must be public to support IsCollection serialization (and hence hashing)
    [DataMember] public string name;
    [DataMember] public string path;

    public AudioGroupsSymbolicLink()
    {
        this.name = null;
        this.path = null;
    }
}

/// <summary>
/// Points into the project's texture group list by name and path.
/// </summary>
[DataContract // needed for hashing
]
public struct TextureGroupsSymbolicLink
{
    public string UIString => $"{{ GMProject.TextureGroups path={path}, name={name} }}";


    // this must be public to support IsCollection serialization (and hence hashing)
    [DataMember] public string name;
    [DataMember] public string path;

    public TextureGroupsSymbolicLink()
    {
        this.name = null;
        this.path = null;
    }
}

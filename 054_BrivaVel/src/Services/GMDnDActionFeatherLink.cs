namespace SolbeTec.Resources;

/// <summary>
/// One action of a visual (drag and drop) script, addressed as a document of its own
/// (".../dnd-hash/HASH.gml"): the resource holding the action list and the action's hash.
/// </summary>
public sealed class GMDnDActionFeatherLink : ResourceBase
{
    public ResourceBase Owner { get; }
    public string ActionHash { get; }

    public GMDnDActionFeatherLink(ResourceBase owner, string actionHash)
    {
        Owner = owner;
        ActionHash = actionHash;
        name = owner?.name;
        project = owner?.project;
    }

    /// <summary>Splits a link into its owner and hash; any other resource comes back as itself with an empty hash.</summary>
    public static void Destructure(ResourceBase resource, out ResourceBase entity, out string actionHash)
    {
        if (resource is GMDnDActionFeatherLink link)
        {
            entity = link.Owner;
            actionHash = link.ActionHash;
        }
        else
        {
            entity = resource;
            actionHash = "";
        }
    }

    public override bool Equals(object obj) => obj is GMDnDActionFeatherLink other && Equals(other.Owner, Owner) && other.ActionHash == ActionHash;

    public override int GetHashCode() => HashCode.Combine(Owner, ActionHash);
}

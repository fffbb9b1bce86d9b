namespace SolbeTec.Resources
{
    /// <summary>
    /// Base undo entry: a description and the ResourceBase it acts on.
    /// </summary>
    public interface IUndoCommand
    {
        string Description { get; }
        ResourceBase Context { get; }
    }
}

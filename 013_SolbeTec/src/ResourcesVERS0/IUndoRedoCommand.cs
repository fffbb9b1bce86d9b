namespace SolbeTec.Resources
{
    /// <summary>
    /// Undo entry that can undo and redo itself and locate its property.
    /// </summary>
    public interface IUndoRedoCommand : IUndoCommand
    {
        object Undo();
        object Redo();
        ResourceLocator PropertyLocator { get; }
    }
}

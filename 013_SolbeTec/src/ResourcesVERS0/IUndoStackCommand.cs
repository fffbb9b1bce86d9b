namespace SolbeTec.Resources
{
    /// <summary>
    /// Undo entry that performs its work against an UndoStackContext.
    /// </summary>
    public interface IUndoStackCommand : IUndoCommand
    {
        void Perform(UndoStackContext context);
    }
}

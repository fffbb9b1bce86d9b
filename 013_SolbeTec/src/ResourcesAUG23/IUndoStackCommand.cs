namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// An undo command that acts directly on the undo stack context.
    /// </summary>
    public interface IUndoStackCommand : IUndoCommand
    {
        void Perform(UndoStackContext context);
    }
}

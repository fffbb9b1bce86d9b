namespace SolbeTec.Resources
{
    /// <summary>
    /// Undo or redo command that holds a property's before and after values as objects.
    /// </summary>
    public interface IPropertyUndoCommand : IUndoRedoCommand
    {
        object IFrom { get; set; }
        object ITo { get; set; }
    }
}

namespace SolbeTec.Resources
{
    /// <summary>
    /// Lifecycle states of a resource, from Uninitialised through active use, serialising, undo and
    /// redo.
    /// </summary>
    public enum ResourceState
    {
        Uninitialised,
        New,
        Created,
        Deserialising,
        Serialising,
        Destroyed,
        Active,
        Undoing,
        Redoing
    }
}

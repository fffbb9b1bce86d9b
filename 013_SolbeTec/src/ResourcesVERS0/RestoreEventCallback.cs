namespace SolbeTec.Resources
{
    /// <summary>
    /// Represents a callback to allow a Model to notify it's contents they have experienced a restore.
    /// This ocurrs as part of the object based undo/redo mechanism.
    /// </summary>
    public delegate void RestoreEventCallback(object _sender, object _userData);
}

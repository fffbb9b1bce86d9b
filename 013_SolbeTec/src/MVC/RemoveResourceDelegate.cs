namespace SolbeTec.MVC
{
    /// <summary>
    /// Notifies when a resource is removed in a view-specific manner.
    /// </summary>
    public delegate void RemoveResourceDelegate(ControllerBase _controller);
}

namespace SolbeTec.MVC
{
    /// <summary>
    /// Notifies when a new resource is created in a controller-specific manner.
    /// </summary>
    public delegate void NewResourceDelegate(ControllerBase _controller);
}

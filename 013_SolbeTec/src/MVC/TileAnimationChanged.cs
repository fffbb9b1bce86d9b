namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to notify a change to TileAnimation, used by View callbacks.
    /// </summary>
    public delegate void TileAnimationChanged(TileAnimation _sender);
}

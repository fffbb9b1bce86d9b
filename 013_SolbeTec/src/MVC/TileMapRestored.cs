namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to notify a restore, used by View callbacks.
    /// </summary>
    public delegate void TileMapRestored(TileMap _sender, object _userData);
}

namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to notify a change to TileMap, used by View callbacks.
    /// </summary>
    public delegate void TileMapChanged(TileMap _sender);
}

namespace SolbeTec.MVC
{
    /// <summary>
    /// Provides a super-cut of the callback to listen for decreases to the size of the tilemap grid.
    /// </summary>
    public delegate void TileMapSizeDecreased(int _oldWidth, int _oldHeight, int _newWidth, int _newHeight);
}

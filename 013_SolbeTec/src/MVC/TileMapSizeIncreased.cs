namespace SolbeTec.MVC
{
    /// <summary>
    /// Provides a super-cut of the callback to listen for increases to the size of the tilemap grid.
    /// </summary>
    public delegate void TileMapSizeIncreased(int _addedLeftColumns, int _addedTopRows, int _newWidth, int _newHeight);
}

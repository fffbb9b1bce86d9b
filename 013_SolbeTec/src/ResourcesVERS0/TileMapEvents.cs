// The tile map and tile animation events of the model's TileMap and TileAnimation (the 2.2 format
// declares the same delegates in SolbeTec.MVC over its own TileMap classes).
namespace SolbeTec.Resources
{
    public delegate void TileAnimationChanged(TileAnimation _sender);
    public delegate void TileMapChanged(TileMap _sender);
    public delegate void TileMapRestored(TileMap _sender, object _userData);
    public delegate void TileMapSizeIncreased(int _addedLeftColumns, int _addedTopRows, int _newWidth, int _newHeight);
    public delegate void TileMapSizeDecreased(int _oldWidth, int _oldHeight, int _newWidth, int _newHeight);
}

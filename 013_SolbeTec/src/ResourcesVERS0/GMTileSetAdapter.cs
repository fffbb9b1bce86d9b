using System;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    /// <summary>
    /// The IDE's adapter of a tileset: the output texture
    /// generated from the tileset's source sprite (tilesets/NAME/output_tileset.png), its tiles laid out in columns,
    /// each with a border.
    /// </summary>
    public class GMTileSetAdapter : ResourceAdapter
    {
        public GMTileSetAdapter(ResourceBase _resource) : base(_resource)
        {
        }

        private GMTileSet TileSet => (GMTileSet)Resource;

        /// <summary>Whether the output texture is made from a source sprite (one with a frame).</summary>
        public bool UseGeneratedTileMap() => TileSet.spriteId?.frames?.Count > 0;

        /// <summary>The output texture's full path.</summary>
        public string GeneratedTileMap() => FileIO.PathCombine(TileSet.project?.pathToProjectFolder ?? "", TileSet.GetDirectory(), TileSet.GetTilesetPath());

        /// <summary>
        /// The output's layout for a source image of that size: the source's tiles (its whole tiles across and down,
        /// after the offset, with their separation), in the tileset's output columns (or as many as the source has).
        /// </summary>
        public void RetrieveOutputTextureLayout(int _textureWidth, int _textureHeight, out int _columns, out int _rows, out int _maxTiles)
        {
            var tileset = TileSet;
            int across = Math.Max(0, (_textureWidth - tileset.tilexoff + tileset.tilehsep) / (tileset.tileWidth + tileset.tilehsep));
            int down = Math.Max(0, (_textureHeight - tileset.tileyoff + tileset.tilevsep) / (tileset.tileHeight + tileset.tilevsep));
            _maxTiles = across * down;
            _columns = Math.Max(1, tileset.out_columns > 0 ? tileset.out_columns : across);
            _rows = Math.Max(1, (_maxTiles + _columns - 1) / _columns);
        }

        /// <summary>
        /// Writes the generated texture (0xAARRGGBB pixels, row by row) to the output file and keeps its tile count
        /// and columns on the tileset.
        /// </summary>
        public void UpdateGeneratedTileMap(int _width, int _height, uint[] _data, int _tileCount)
        {
            var tileset = TileSet;
            if (_data == null || _width <= 0 || _height <= 0)
                return;

            var image = new ImageFile(_width, _height);
            Buffer.BlockCopy(_data, 0, image.Pixels, 0, _width * _height * 4);
            string path = GeneratedTileMap();
            FileIO.CreateFolder(FileIO.FolderName(path));
            image.SavePNG(path);

            int slotWidth = tileset.tileWidth + tileset.out_tilehborder * 2;
            tileset.tile_count = _tileCount;
            tileset.out_columns = Math.Max(1, _width / slotWidth);
            tileset.Throw_Change("generated_map", null, false);
        }
    }
}

/*
 * Callback type carrying the ipoint by which a tile map grid is adjusted.
 */
using SolbeTec.Core.Utils;

namespace SolbeTec.MVC
{
    public delegate void TileMapGridAdjust(ipoint _adjustAmount);
}

namespace SolbeTec.Resources
{
    /// <summary>
    /// Callback type asked about one tile cell by x and y, answering with a bool.
    /// </summary>
    public delegate bool SelectTile(int _x, int _y);
}

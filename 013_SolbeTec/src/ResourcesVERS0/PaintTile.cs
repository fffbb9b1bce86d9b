namespace SolbeTec.Resources
{
    /// <summary>
    /// Callback type that combines the current tile, a brush and a mask into the uint to store.
    /// </summary>
    public delegate uint PaintTile(uint _current, uint _brush, uint _mask);
}

namespace SolbeTec.MVC.Sequences
{
    /// <summary>
    /// Describes past/current key interpolation. Actual <see cref="GMAnimCurve"/> references can be different.
    /// </summary>
    public enum eInterpolationMode
    {
        /// <summary>
        /// Describes the interpolation only. The curve actually applied may be different.
        /// </summary>
        None,
        Linear
    }
}

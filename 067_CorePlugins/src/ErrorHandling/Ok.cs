namespace CorePlugins.ErrorHandling
{
    /// <summary>
    /// The success value of a Result that carries nothing else.
    /// </summary>
    public readonly struct Ok
    {
        public static Ok Default => default;
    }
}

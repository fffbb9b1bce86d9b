namespace SolbeTec.Resources
{
    /// <summary>
    /// Three-way answer to whether something last existed: No, Yes, or Probably.
    /// </summary>
    public enum LastExists
    {
        No,
        Yes,
        Probably
    }
}

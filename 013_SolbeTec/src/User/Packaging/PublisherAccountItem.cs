namespace SolbeTec.User.Packaging
{
    /// <summary>A publisher account of the user on the marketplace (no file declares the class; written from its callers).</summary>
    public class PublisherAccountItem
    {
        public int id { get; set; }
    }
}

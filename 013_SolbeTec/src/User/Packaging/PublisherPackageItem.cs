namespace SolbeTec.User.Packaging
{
    /// <summary>
    /// A package the user publishes (no file declares the class; written from its callers): its ID, display name,
    /// version and category.
    /// </summary>
    public class PublisherPackageItem
    {
        public string PackageID { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Category { get; set; }

        public PublisherPackageItem(string _packageId, string _name, string _version)
        {
            PackageID = _packageId;
            Name = _name;
            Version = _version;
        }
    }
}

namespace SolbeTec.Resources
{
    /// <summary>
    /// Package metadata string constants; each value equals its member name except PTypeAsset,
    /// which holds "Asset".
    /// </summary>
    public static class ProjectMeta
    {
        public const string PackageType = "PackageType";
        public const string PTypeAsset = "Asset";
        public const string PackageName = "PackageName";
        public const string PackageID = "PackageID";
        public const string PackageVersion = "PackageVersion";
        public const string PackagePublisher = "PackagePublisher";
    }
}

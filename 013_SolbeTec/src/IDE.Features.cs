namespace SolbeTec
{
    public partial class IDE
    {
        /// <summary>The package manager comes with every licence, the free one too: it waits only for the account to be known.</summary>
        public static bool PackageManager_FeatureAllowed => CurrentUser != null;

        /// <summary>The new runtime's packages: a feature of the account's licence.</summary>
        public static bool GMRT_FeatureAllowed => CurrentUser != null && CurrentUser.IsFeatureAllowed("gmrt");

    }
}

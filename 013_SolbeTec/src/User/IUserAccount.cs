namespace SolbeTec.User
{
    /// <summary>
    /// The account the IDE is signed in with (IDE.CurrentUser; no file declares its class, written from its callers).
    /// The sign-in service is the maker's: the IDE's start hands in the stand-in's account.
    /// </summary>
    public interface IUserAccount
    {
        bool IsLoggedIn { get; }
        bool Offline { get; }
        bool InternalDeveloper { get; }
        bool IsFreeLicense { get; }
        string SessionToken { get; }
        /// <summary>Where the start page's banner feed is read (may hold macros).</summary>
        string CarouselURI { get; }
        bool IsFeatureAllowed(string _feature);
        /// <summary>Whether the user's licence lets them build for the platform (e.g. "tvos").</summary>
        bool CanRunPlatform(string _platform);
    }
}

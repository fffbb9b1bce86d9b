namespace SolbeTec.User
{
    /// <summary>
    /// The account the IDE is signed in with (IDE.CurrentUser; no file declares its class, written from its callers).
    /// The sign-in service is the maker's: the IDE's start hands in the stand-in's account.
    /// </summary>
    public interface IUserAccount
    {
        bool IsLoggedIn { get; }
        /// <summary>The signed-in account's name.</summary>
        string LoginName { get; }
        bool Offline { get; }
        bool InternalDeveloper { get; }
        bool IsFreeLicense { get; }
        string SessionToken { get; }
        /// <summary>Where the start page's banner feed is read (may hold macros).</summary>
        string CarouselURI { get; }
        /// <summary>Whether the user is new to the IDE on this machine (the start page then leads to a new project).</summary>
        bool IsNewLocalUser { get; }
        bool IsFeatureAllowed(string _feature);
        /// <summary>The account's token and device id, sent to the registries that need a licence.</summary>
        string AccessToken { get; }
        string DeviceId { get; }
        string Email { get; }
        /// <summary>The tokens of the maker's single sign-on (the publishing portal takes them).</summary>
        string SSOAccessToken { get; }
        string SSORefreshToken { get; }
        System.Globalization.CultureInfo Culture { get; }
        /// <summary>What the passwords the IDE keeps for this user (devices, keystores) are encrypted with.</summary>
        string EncryptionSalt { get; }
        /// <summary>Whether the licence has the feature on the platform (e.g. "yyc" on "Windows").</summary>
        bool IsFeatureAllowed(string _feature, string _platform);
        /// <summary>The runtime modules (target platforms, lower case) the licence has.</summary>
        IEnumerable<string> GetUsersRuntimeModules();
        /// <summary>Whether the licence lets the user make packages for the platform (or product key).</summary>
        bool CanCreatePackage(string _platform);
        /// <summary>A member of the maker's staff, or an enterprise licence (both may file private bug reports).</summary>
        bool Staff { get; }
        bool Enterprise { get; }
        /// <summary>Whether the licence lets the user run games on the platform (a console's name).</summary>
        bool CanRunPlatform(string _platform);
        /// <summary>Asks the sign-in service for a fresh access token; false when it gives none.</summary>
        bool RefreshAccessToken();

        /// <summary>The platforms the account may run games on (none unless the account says).</summary>
        System.Collections.Generic.IReadOnlyList<string> GetAllRunnablePlatforms() => System.Array.Empty<string>();
    }
}

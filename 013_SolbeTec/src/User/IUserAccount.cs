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
        /// <summary>Whether the user is new to the IDE on this machine (the start page then leads to a new project).</summary>
        bool IsNewLocalUser { get; }
        bool IsFeatureAllowed(string _feature);
        /// <summary>The salt the user's stored secrets are encrypted with.</summary>
        string EncryptionSalt { get; }

        /// <summary>The platforms the account may run games on (none unless the account says).</summary>
        System.Collections.Generic.IReadOnlyList<string> GetAllRunnablePlatforms() => System.Array.Empty<string>();
    }
}

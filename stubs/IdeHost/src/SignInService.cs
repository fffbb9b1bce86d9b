// Stands in for the maker's sign-in and licence service: the user is not signed in, has the free
// licence, so no feature flags, and is not an internal developer. It is the account the IDE's shell
// holds (IDE.CurrentUser).
using SolbeTec.User;

namespace IdeHost;

public class SignInService : IUserAccount
{
    public IReadOnlyList<string> FeatureFlags => Array.Empty<string>();
    public bool IsInternalDeveloper => false;

    public bool IsLoggedIn => false;
    public bool Offline => false;
    public bool InternalDeveloper => IsInternalDeveloper;
    public bool IsFreeLicense => true;
    /// <summary>No session: the user is not signed in.</summary>
    public string SessionToken => string.Empty;
    /// <summary>The start page's banner feed (the maker's web service: a setting points it at this machine).</summary>
    public string CarouselURI => "${carousel_url}";
    public bool IsFeatureAllowed(string _feature) => FeatureFlags.Contains(_feature);
    /// <summary>The licence's platforms come with its feature flags: the free licence without any has none of them.</summary>
    public bool CanRunPlatform(string _platform) => IsFeatureAllowed(_platform);
}

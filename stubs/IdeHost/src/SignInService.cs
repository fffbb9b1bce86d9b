// Stands in for the maker's sign-in and licence service: the user is not signed in, has the free
// licence, and is not an internal developer. Its only feature flag is the code editor's ("code-editor",
// which 021's plugin asks for): the IDE here has no other editor for code. It is the account the IDE's shell
// holds (IDE.CurrentUser).
using SolbeTec.User;

namespace IdeHost;

public class SignInService : IUserAccount
{
    public IReadOnlyList<string> FeatureFlags => new[] { "code-editor" };
    public bool IsInternalDeveloper => false;

    public bool IsLoggedIn => false;
    public string LoginName => string.Empty;
    public bool Offline => false;
    public bool InternalDeveloper => IsInternalDeveloper;
    public bool IsFreeLicense => true;
    /// <summary>No session: the user is not signed in.</summary>
    public string SessionToken => string.Empty;
    /// <summary>The start page's banner feed (the maker's web service: a setting points it at this machine).</summary>
    public string CarouselURI => "${carousel_url}";
    public bool IsFeatureAllowed(string _feature) => FeatureFlags.Contains(_feature);
    /// <summary>Not signed in: no token, no device registered.</summary>
    public string AccessToken => string.Empty;
    public string DeviceId => string.Empty;
    public string Email => string.Empty;
    public string SSOAccessToken => string.Empty;
    public string SSORefreshToken => string.Empty;
    public System.Globalization.CultureInfo Culture => System.Globalization.CultureInfo.CurrentCulture;
    /// <summary>No account salt without a sign-in: the passwords the IDE keeps are salted with the machine's user.</summary>
    public string EncryptionSalt => Environment.UserName + "@" + Environment.MachineName;
    public bool IsFeatureAllowed(string _feature, string _platform) => IsFeatureAllowed(_feature);
    /// <summary>The free licence's targets: the desktop platforms and the web ones (no consoles, no mobile).</summary>
    public IEnumerable<string> GetUsersRuntimeModules() => new[] { "windows", "mac", "linux", "html5", "operagx", "wasm" };
    public bool CanCreatePackage(string _platform) => GetUsersRuntimeModules().Contains(_platform.ToLowerInvariant());
    /// <summary>Not signed in, so not known as a new user.</summary>
    public bool IsNewLocalUser => false;
    /// <summary>Not signed in: no token (there is none to refresh), not staff, no enterprise licence, no console platforms.</summary>
    public bool Staff => false;
    public bool Enterprise => false;
    public bool CanRunPlatform(string _platform) => false;
    public bool RefreshAccessToken() => false;

    /// <summary>The code asks the user to sign in: there is no sign-in service here, the user stays not signed in.</summary>
    public void SignIn(bool _legacy)
    {
        SolbeTec.Core.Utils.StudioConsole.WriteLine("Sign-in is not available: the user stays not signed in");
    }
}

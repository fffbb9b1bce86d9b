// Stands in for the maker's sign-in and licence service: the user is not signed in, has the free
// licence, so no feature flags, and is not an internal developer.
namespace IdeHost;

public class SignInService
{
    public IReadOnlyList<string> FeatureFlags => Array.Empty<string>();
    public bool IsInternalDeveloper => false;
}

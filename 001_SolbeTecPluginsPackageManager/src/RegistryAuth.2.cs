/*
 * Holds a username and password pair that cannot be changed after construction.
 */
namespace SolbeTec.Plugins.PackageManager
{
    public class RegistryAuth
    {
        public string Username { get; }
        public string Password { get; }

        public RegistryAuth(string username, string password)
        {
            Username = username;
            Password = password;
        }
    }
}

/*
 * Holds a username and password pair, both fixed at construction.
 */
namespace SolbeTec.Plugins.PackageManager;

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

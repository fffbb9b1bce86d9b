using System.Net.NetworkInformation;

namespace SolbeTec.Core.Utils
{
    /// <summary>The IDE's network checks (no file declares the class; written from its callers).</summary>
    public static class HttpUtil
    {
        /// <summary>Whether the machine has a network connection up (asks the OS; contacts no host).</summary>
        public static bool CheckForInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}

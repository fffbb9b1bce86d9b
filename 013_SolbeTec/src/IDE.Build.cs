namespace SolbeTec
{
    using System;
    using System.Threading.Tasks;
    using SolbeTec.Core.Utils;

    /// <summary>
    /// The IDE's side of a build (no file declares these members; written from the build plugin's calls): the oldest
    /// runtime the IDE builds with, the flag a running build sets, the targets and services behind the user's licence,
    /// the browser the publishing portal is opened in.
    /// </summary>
    public partial class IDE
    {
        /// <summary>The oldest runtime the IDE builds games with.</summary>
        public static BuildVersion MinimumRuntimeVersion { get; } = new BuildVersion(1, 0, 0, 0);

        /// <summary>Whether a build runs (set by BeginBuildProcess, cleared by EndBuildProcess).</summary>
        public static bool BuildInProgress { get; private set; }

        public static void BeginBuildProcess()
        {
            BuildInProgress = true;
        }

        public static void EndBuildProcess()
        {
            BuildInProgress = false;
        }

        /// <summary>Whether the Steam runtime has been set up (no Steam on this machine).</summary>

        /// <summary>The Reddit target comes with a feature of the licence.</summary>

        // Analytics is the maker's service: the stand-in sends nothing.
        public static class Analytics
        {
            public static void ProfileUnion(params string[] _values)
            {
            }
        }

        public static void LogRunAnalytic(string _platform, string _runtime, bool _debug)
        {
        }

        /// <summary>The asset compiler the runtime ships (in its bin folder).</summary>
        public static string GetAssetCompilerEXEPath()
        {
            return MacroExpansion.Expand("${runtimeLocation}/bin/GMAssetCompiler" + (OperatingSystem.IsWindows() ? ".exe" : ""));
        }

        /// <summary>Brings the gadget's desktop to the front (the IDE has one desktop).</summary>
        public static void BringDesktopToFrontForGadget(GUI.GUIBase _gadget)
        {
            WindowManager.SetFocus(_gadget);
        }

        /// <summary>Opens the publishing portal's page in the browser.</summary>
        public static void OpenOperaGXBrowser(string _url)
        {
            OpenBrowser(_url);
        }

        public static void OpenOperaGXBrowser(Uri _url)
        {
            OpenBrowser(_url.ToString());
        }

        /// <summary>
        /// Asks the sign-in service for a new single sign-on token: 0 when it gave one. The user is not signed in, so
        /// there is none to refresh.
        /// </summary>
        public static Task<int> RefreshSSOAccessToken()
        {
            return Task.FromResult(CurrentUser != null && CurrentUser.IsLoggedIn ? 0 : -1);
        }
    }
}

/*
 * Holds the npm and node paths for the package manager and starts GmpmBindings once the license
 * allows the package manager feature. Initialisation loads the assembly from the expanded
 * gmpm_path macro, then initialises npm with a "node" folder under the user directory. On success
 * it installs a GmpmPackageHandler as PackageMan.PackageHandler; on failure it passes the
 * converted result to PackageMan.ProcessGMPMResultFailure.
 */
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.GmpmBindings;

public class GmpmPreferences
{
    public string npmPath { get; set; } = "";
    public string nodePath { get; set; } = "";

    public const string PMPredIdPrefix = "machine.PackageMan.";
    public const string NPMPathId = PMPredIdPrefix + "npmPath";
    public const string NodePathId = PMPredIdPrefix + "nodePath";
    private static string nodeRootPath = null;
    /// <summary>
    /// Static, so initialisation runs at most once per process across instances; it is set before
    /// the assembly load, so a failed load is not retried.
    /// </summary>
    private static bool GMPM_PrefsInitialised = false;

    public GmpmPreferences()
    {
        if (IDE.PackageManager_FeatureAllowed)
        {
            InitGMPM();

        }
        else
        {
            // Runs on every license change; the guards in InitGMPM make calls after the first
            // successful start, or while the feature is disallowed, return at once.
            IDE.OnLicenseChanged.DoEveryTime(() =>
            {
                InitGMPM();
            });
        }
    }

    public void InitGMPM()
    {
        if (!IDE.PackageManager_FeatureAllowed ||
            GMPM_PrefsInitialised)
        {
            return;
        }
        GMPM_PrefsInitialised = true;
        var gmpmAssemblyLocation = MacroExpansion.Expand("${gmpm_path}");
        GmpmBindings.LoadGMPMAssembly(gmpmAssemblyLocation);
        // When the assembly fails to load, no handler is installed and no failure result is
        // reported.
        if (!GmpmBindings.gmpmAssemblyLoaded) {
            return;
        }

        var userDir = MacroExpansion.Expand("${user_directory}");
        nodeRootPath = FileAPIPath.Combine(userDir, "node");
        void ResultCallback(GMPMResult result)
        {
            if (result.success == false)
            {
                PackageMan.ProcessGMPMResultFailure(result.ToPackageInstallResult());
                return;
            }

            PackageMan.PackageHandler = new GmpmPackageHandler();
        };
        GmpmBindings.InitialiseGMPMWithNPM(nodeRootPath, npmPath, nodePath, ResultCallback);
    }
}

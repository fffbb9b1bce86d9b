/*
 * Initialise does the whole job: it checks for an open project, a current platform and no running
 * build, saves the project, then hands the build tool a "<platform> Clean" job. The build tool's
 * exit code reaches CleanComplete, which writes the console line. Every path ends by deactivating
 * the module: at once on a failed check or save, otherwise after the job exits. The platform and
 * runtime are read before the save and used inside its callback.
 */
using System;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// The clean command (no file declares the class; written from its callers): has the build tool remove the built
    /// games and the asset cache of the open project for the current target, then reports on the console. Nothing is
    /// cleaned while a build runs.
    /// </summary>
    [Module("Clean Program", "Clean the current program's build caches")]
    public class CleanProgram : IProvideIDE, IDisposable
    {
        public const string CLEAN_COMPLETE = "SUCCESS: Clean Program Complete";
        public const string CLEAN_FAILED = "FAILED: Clean Program Complete";

        private ModulePackage m_ide;
        private bool disposed = false;

        public ModulePackage Package => m_ide;

        public void Initialise(ModulePackage _ide)
        {
            m_ide = _ide;
            string platform = TargetManager.Platform;
            if (ProjectInfo.Current == null || platform == null || Common.BuildActive != eBuildType.Nothing)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }
            // "Test" is replaced by the actual test platform, so the job name names a real target.
            if ("Test" == platform)
                platform = TargetManager.TestPlatform_Actual;
            string runtime = TargetManager.Runtime;

            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    return;
                }
                // Marked only after a successful save; the check above then refuses another clean
                // while this one runs.
                Common.BuildActive = eBuildType.Clean;
                Common.WriteMacros();
                Common.WriteTargetOptions(runtime);
                var environment = Common.CreateDefaultEnvironment(runtime);
                environment["verbose"] = Common.Verbose;
                Common.WriteToBuildFile(environment, platform + " Clean", CleanComplete);
            });
        }

        private void CleanComplete(int _exitcode)
        {
            // Exit code 0 gives CLEAN_COMPLETE; any other code, negative included, gives
            // CLEAN_FAILED.
            StudioConsole.WriteLine(eOutputStream.SysInfo, _exitcode == 0 ? CLEAN_COMPLETE : CLEAN_FAILED);
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }
    }
}

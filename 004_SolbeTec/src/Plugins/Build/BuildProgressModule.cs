using System;
using System.Globalization;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Reports the progress of a build (no file declares the class; written from its callers): made by build_started,
    /// it shows the build's progress bar and moves it on with the build tool's progress lines ("[Progress] STEP/STEPS
    /// TEXT"); build_finished completes it.
    /// </summary>
    [Module("Build Progress", "Report build progress")]
    public class BuildProgressModule : IProvideIDE, IDisposable
    {
        public const string PROGRESS_BAR = "build_progress";
        private const string PROGRESS_PREFIX = "[Progress] ";

        private ModulePackage m_ide;

        public ModulePackage Package => m_ide;

        public void Initialise(ModulePackage _ide)
        {
            m_ide = _ide;
            IDE.WindowManager.UpdateProgressBar(PROGRESS_BAR, 0, true);
            StudioConsole.OnWrite.DoEveryTime(OnConsoleWrite);
        }

        private void OnConsoleWrite(eOutputType _type, eOutputStream _stream, Guid _key, object _data)
        {
            if (_data is not string line || !line.StartsWith(PROGRESS_PREFIX, StringComparison.Ordinal))
                return;
            string[] steps = line.Substring(PROGRESS_PREFIX.Length).Split(' ', 2)[0].Split('/');
            if (steps.Length == 2 && int.TryParse(steps[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int step)
                && int.TryParse(steps[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int total) && total > 0)
                IDE.WindowManager.UpdateProgressBar(PROGRESS_BAR, Math.Clamp((float)step / total, 0f, 1f));
        }

        [PluginFunction("build_progress_finished", "build_finished", "Complete the build progress")]
        public void BuildFinished()
        {
            StudioConsole.OnWrite.Remove(OnConsoleWrite);
            IDE.WindowManager.CompleteProgressBar(PROGRESS_BAR);
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}

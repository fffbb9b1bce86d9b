using System.Collections.Generic;

namespace SolbeTec.Core.Utils.SourceControl
{
    /// <summary>
    /// The project's source control (no file declares the class; written from its callers). Its repository
    /// actions (SolbeTec.FileAPI.SourceControlAction) do nothing in this tree, so no project is under source
    /// control: nothing is in conflict.
    /// </summary>
    public static class SourceControl
    {
        /// <summary>The paths a status request names to ask about every file of the project.</summary>
        public static readonly List<string> STATUS_ALL = new List<string>();

        /// <summary>Whether a source control system can be used (none can in this tree).</summary>
        public static bool IsAvailable()
        {
            return false;
        }

        /// <summary>The key of the text the source-control output shows before anything is written to it.</summary>
        public const string DEFAULT_OUTPUT_TEXT = "SourceControl_OutputDefaultText";
        /// <summary>True from Pause to UnPause (while the IDE writes a copy of the project, e.g. an export).</summary>
        public static bool Paused { get; private set; }

        public static void Pause()
        {
            Paused = true;
        }

        public static void UnPause()
        {
            Paused = false;
        }

        public static bool HasConflicts()
        {
            return false;
        }
    }
}

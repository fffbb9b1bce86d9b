using System;
using System.Collections.Generic;
using System.Threading;
using SolbeTec.Resources;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec
{
    public partial class IDE
    {
        private static readonly int ms_mainThreadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>True on the thread that started the IDE (where its frames and commands run).</summary>
        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == ms_mainThreadId;

        /// <summary>
        /// Whether the code editor (the feature "code-editor") is the IDE's editor for code: its preference
        /// "cloud.Code Editor 2.Enabled", which the user turns on (off by default, as the editor's settings have it).
        /// </summary>
        public static bool IsCodeEditor2Enabled => PreferencesManager.Get("cloud.Code Editor 2.Enabled", false);

        /// <summary>The bookmarks the user set in the open documents.</summary>
        public static IBookmarkManager BookmarkManager { get; set; } = new BookmarkManager();

        /// <summary>
        /// Saves the resources (with the project, as an incremental save does); _onComplete gets whether it worked and the
        /// resources not saved.
        /// </summary>
        public static void SaveSelectedResources(List<ResourceBase> _resources, Action<bool, List<ResourceBase>> _onComplete)
        {
            SaveProjectIncremental((_success, _) => _onComplete?.Invoke(_success, _success ? new List<ResourceBase>() : _resources));
        }

        /// <summary>Opens the address in the browser (alwaysFocus: brought to the front; headless, the address is printed).</summary>
        public static void OpenBrowser(string _url, bool alwaysFocus) => OpenBrowser(_url);

        /// <summary>True while a game runs under the debugger.</summary>
        public static bool Debugging { get; set; }
    }
}

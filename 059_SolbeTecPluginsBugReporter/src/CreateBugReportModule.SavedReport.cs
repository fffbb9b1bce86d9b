/*
 * Snapshot of the report form. Newtonsoft serialises it to disk so an unsent report can be
 * restored, and a copy goes into the uploaded bundle. The property names are the JSON keys, so
 * renaming one stops older drafts from filling it.
 */
using System;
using System.Collections.Generic;

using CorePlugins.Attributes;

namespace SolbeTec.Plugins.BugReporter
{
    public partial class CreateBugReportModule : IProvideIDE, IDisposable, SolbeTec.KeyboardShortcuts.IShortcutContext
    {
        private class SavedReport
        {
            public string Title { get; set; }
            public string Description { get; set; }
            public string Steps { get; set; }
            public string Visibility { get; set; }
            public bool IncludeProject { get; set; }
            public bool IncludePrefabs { get; set; }
            public string CategoryID { get; set; }
            public List<string> UsedPrefabs { get; set; }
            public List<string> AttachedFiles { get; set; }
            public string CreationTime { get; set; }

            public bool IsPrivate()
            {
                // Visibility holds the enum name chosen in the combo, so the comparison is by
                // name.
                return Visibility == eBugReportVis.Private.ToString();
            }
                 public string ManualURL { get; set; }
                 public string PrefabName { get; set; }
                 public string ExtensionName { get; set; }
                 /// <summary>
                 /// One bit per target key (1L &lt;&lt; key). It is kept only for categories that
                 /// show the platform picker.
                 /// </summary>
                 public long PlatformsMask { get; set; }
     
        }
    }
}

/*
 * Turns a SavedReport into the title, body and labels that SendReport serialises to JSON for the
 * issue endpoint; the lower-case property names become the JSON keys. The constructor does all the
 * work. It writes a markdown-style body with one ### heading per filled section (description,
 * extra field, steps, versions, OS, platforms, attachments, crash stack), truncates title and
 * body, and collects labels from visibility, category, project, dump file and console-only
 * platforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Core.CoreOS.System;
using SolbeTec.Compiler;
using SolbeTec.Core.Utils;
using SolbeTec.Runtime;
using SolbeTec.Utils;

using CorePlugins.Attributes;

namespace SolbeTec.Plugins.BugReporter
{
    public partial class CreateBugReportModule : IProvideIDE, IDisposable, SolbeTec.KeyboardShortcuts.IShortcutContext
    {
        // contains content for a post to the node server
        private class PostData
        {
            public string title { get; set; }
            public string body { get; set; }
            public string[] labels { get; set; }

            /// <summary>
            /// These limits are applied after the body is built. A value over the limit keeps its
            /// first limit-3 characters plus three dots, so a 300-character title becomes 252
            /// characters and ..., 255 in total.
            /// </summary>
            private const int kMAX_TITLE_LEN = 255;
            private const int kMAX_BODY_LEN = 50000;

            public PostData(SavedReport report, bool _projectIncluded, long _platformsMask, CrashBugReportParams _crashReport = null)
            {
                // multi-stage construction of the message that gets submitted
                title = report.Title;

                var strDesc = report.Description;
                var strSteps = report.Steps;
                var isPrivate = report.IsPrivate();
                var attachFiles = report.AttachedFiles;

                var sb = new StringBuilder();
                sb.AppendLine("### Description");
                sb.AppendLine(strDesc.Trim());

                // extra fields
                if (report.CategoryID == kCategory_ManualBug && !string.IsNullOrEmpty(report.ManualURL))
                {
                    sb.AppendLine();
                    sb.AppendLine("### Manual Link");
                    sb.AppendLine(report.ManualURL.Trim());
                }else if(report.CategoryID == kCategory_Prefab && !string.IsNullOrEmpty(report.PrefabName))
                {
                    sb.AppendLine();
                    sb.AppendLine("### Prefab Name");
                    sb.AppendLine(report.PrefabName.Trim());
                }
                else if (report.CategoryID == kCategory_Extension && !string.IsNullOrEmpty(report.ExtensionName))
                {
                    sb.AppendLine();
                    sb.AppendLine("### Extension Name");
                    sb.AppendLine(report.ExtensionName.Trim());
                }

                if (!string.IsNullOrEmpty(strSteps))
                {
                    sb.AppendLine();
                    sb.AppendLine("### Steps To Reproduce");
                    sb.AppendLine(strSteps.Trim());
                }
                // The runtime version falls back to a placeholder when no runtime is active. The
                // OS line puts the CheckIfRunningOnWINE result, or nothing, before the OS name and
                // version number.
                string strRTVersion = RuntimeEntry.Active != null ? RuntimeEntry.Active.Version.ToString() : "<unknown>";
                string strIDEVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
                string strOSVersion = $"{(Platform.CheckIfRunningOnWINE() ?? string.Empty)} {Platform.OSTypeFullName} {Platform.OSVersionNumber}";

                sb.AppendLine();
                // The two GMRT categories report the version from the first compiler for this OS
                // whose config id starts with GMRT, or a placeholder if there is none. All other
                // categories report the IDE and runtime versions.
                if (report.CategoryID == kCategory_InGame_GMRT || report.CategoryID == kCategory_Build_GMRT)
                {
                    sb.AppendLine("### Which version of GMRT are you reporting this issue for?");
                    var gmrtComp = CompilerManager.GetCompilersForCurrentOS().Values.FirstOrDefault(_cmp => _cmp.Config.Id.StartsWith("GMRT"))?.Config?.Version;
                    if (string.IsNullOrEmpty(gmrtComp))
                    {
                        gmrtComp = "<unknown>";
                    }
                    var versionMess = $"IDE v{strIDEVersion} GMRT {gmrtComp}";
                    sb.AppendLine(versionMess);
                }
                else
                {
                    sb.AppendLine("### Which version of GameMaker are you reporting this issue for?");
                    // env
                    var versionMess = $"IDE v{strIDEVersion} Runtime v{strRTVersion}";
                    sb.AppendLine(versionMess);
                }

                sb.AppendLine();
                sb.AppendLine("### Which operating system(s) are you seeing the problem on?");
                sb.AppendLine(strOSVersion);

                // platform list
                var platList = PlatformLabels(_platformsMask);
                // Empty sections are skipped. PlatformLabels returns localised names sorted
                // alphabetically, and they are joined here with commas.
                if (platList.Any())
                {
                    sb.AppendLine();
                    sb.AppendLine("### Which platform(s) are you seeing the problem on?");
                    sb.AppendLine(string.Join(", ", platList));
                }

                // attached things
                var filenames = attachFiles.Select(_fname => FileAPIPath.GetFileName(_fname));
                // Only file names are listed; the files themselves travel in the zip.
                if (filenames.Any())
                {
                    sb.AppendLine();
                    sb.AppendLine("### Attached Files");
                    foreach (var filename in filenames)
                    {
                        sb.AppendLine($"* {filename}");
                    }
                }

                // call stack from crash reports
                var callStack = _crashReport?.callStack;
                if (!string.IsNullOrEmpty(callStack))
                {
                    sb.AppendLine();
                    sb.AppendLine("### Crash call stack");
                    sb.AppendLine("```");
                    sb.AppendLine(callStack);
                    sb.AppendLine("```");
                }

                body = sb.ToString();

                // trim length appropriately
                if (title.Length > kMAX_TITLE_LEN)
                {
                    title = title.Substring(0, kMAX_TITLE_LEN - 3) + "...";
                }

                if (body.Length > kMAX_BODY_LEN)
                {
                    body = body.Substring(0, kMAX_BODY_LEN - 3) + "...";
                }

                // build json
                var labelList = new List<string>();
                
                // these come from node server defn
                if (isPrivate)
                {
                    labelList.Add("private");
                }

                // labels from category id
                var catLabels = BugCategoryLabels(ms_savedReport.CategoryID);
                // Category labels are read from the static ms_savedReport rather than the report
                // argument. SendReport passes ms_savedReport as report, so the two agree there.
                if (catLabels != null)
                {
                    labelList.AddRange(catLabels);
                }
                
                // SendReport decides projectIncluded. It is also true when a .yyz file is
                // attached, even if the project option was not chosen.
                if (_projectIncluded)
                {
                    labelList.Add("project");
                }

                if (!string.IsNullOrEmpty(_crashReport?.dumpFile))
                {
                    labelList.Add("dump");
                }

                // platform specific - any console only textfield
                var consoleMask = ConsoleTargetsMask;
                // Console labels are added only when every selected platform is a console target.
                // Example: with consoles on bits 1 and 2 (mask 6), a platform mask of 2 adds one
                // label, but 3 adds none because bit 0 is not a console. Each name gets a leading
                // underscore, after the one remap below.
                var consoleOnlyPlatforms = _platformsMask & consoleMask;
                var otherPlatforms = _platformsMask & ~consoleMask;
                if ((consoleOnlyPlatforms != 0) && (otherPlatforms == 0))
                {
                    var platNames = PlatformNames(consoleOnlyPlatforms);
                    foreach (var platform in platNames)
                    {
                        var platformLabel = platform;
                        // for convenience, remap 'xboxseriesxs' to 'xbox-series':
                        if (platformLabel == "xboxseriesxs")
                        {
                            platformLabel = "xbox-series";
                        }
                        labelList.Add("_" + platformLabel);
                    }
                }               

                labels = labelList.ToArray();
            }
        };
    }
}

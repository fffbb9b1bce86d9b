using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.SearchAndReplace
{
    /// <summary>
    /// The search output panel (open_search_output_panel; no file declares it, written from its callers: the search and
    /// replace dialog and the code editor's find references): it lists what the IDE console's SearchAndReplace stream
    /// gets, a row per result, and its last message (the search started, complete). It keeps what the stream got
    /// while it was closed, so it shows the last search when it opens. select_search_result marks a row; clicking a
    /// row opens the document at the result in the code editor, and the dialog's find next and replace go on from it.
    /// </summary>
    [Module("Search Output", "Lists the results of a search")]
    public class SearchOutputWindow : IProvideIDE, IDisposable
    {
        private static readonly List<SearchReplace.Result> ms_results = new List<SearchReplace.Result>();
        private static string ms_message;
        private static bool ms_listening;
        private static Window ms_window;
        private static ListBox ms_list;
        private static Label ms_status;

        public ModulePackage Package { get; private set; }

        /// <summary>Starts keeping what the search stream gets, from the IDE's start on.</summary>
        [PluginFunction("search_output_listen", "ide_loaded", "Keep the search results for the search output panel", "command")]
        public static void Listen()
        {
            if (ms_listening)
                return;
            ms_listening = true;
            StudioConsole.OnWrite.DoEveryTime(OnWrite);
        }

        public void Initialise(ModulePackage _ide)
        {
            Package = _ide;
            Listen();
            if (ms_window != null && !ms_window.Destroyed)
            {
                _ide.WindowManager.SetFocus(ms_window);
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            ms_window = _ide.WindowManager.CreateLayout("SearchOutputPanel").FirstOrDefault() as Window;
            ms_list = ms_window?.FindGadget<ListBox>("search_results");
            ms_status = ms_window?.FindGadget<Label>("search_status");
            if (ms_list == null || ms_status == null)
            {
                Log.WriteLine(eLog.Error, "The search output panel is missing a layout!");
                ms_window = null;
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            ms_list.OnGadgetSelected.DoEveryTime(OnRowSelected);
            ms_window.OnDestroyed.DoEveryTime(_gadget =>
            {
                ms_window = null;
                ms_list = null;
                ms_status = null;
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            });
            _ide.WindowManager.AddWindow(ms_window, false, false);
            Refresh();
        }

        /// <summary>Marks the row of the result at the index (counted over every result listed).</summary>
        [PluginFunction("yy_select_search_result", "select_search_result", "Select a result in the search output panel", "command")]
        public static void SelectSearchResult(int _index)
        {
            ms_list?.Select(_index, false);
        }

        [PluginFunction("close_search_output_panel", "close_project_layout", "Close the search output panel", "function")]
        public static void ClosePanel()
        {
            ms_window?.Close(eWindowCloseReason.Code);
        }

        private static void OnWrite(eOutputType _type, eOutputStream _stream, Guid _key, object _data)
        {
            if (_stream != eOutputStream.SearchAndReplace)
                return;
            if (_key == StudioConsole.CMD_Clear)
            {
                ms_results.Clear();
                ms_message = null;
            }
            else
            {
                switch (_data)
                {
                    case string text:
                        // A localisation key (e.g. SearchReplace_Complete) or a line already made.
                        ms_message = Language.GetString(text);
                        break;
                    case IEnumerable<SearchReplace.Replace> replaced:
                        // A result replaced in its document: it goes, and the others of its line moved.
                        foreach (var replace in replaced.Where(r => r.to == null))
                            ms_results.Remove(replace.from);
                        break;
                    case IEnumerable<SearchReplace.Result> results:
                        ms_results.AddRange(results);
                        break;
                }
            }
            Refresh();
        }

        private static void Refresh()
        {
            if (ms_list == null)
                return;
            ms_list.RemoveAllListItems(true);
            foreach (var result in ms_results)
                ms_list.AddListItem(new Label($"{result.name}({result.lineNum + 1}): {result.context}") { Tag = result });
            ms_status.Caption = ms_message ?? string.Empty;
        }

        private static void OnRowSelected(GUIBase _row, int _index)
        {
            if (_row?.Tag is not SearchReplace.Result result)
                return;
            // The dialog goes on (find next, replace) from the result picked.
            SearchReplaceDialog.SetSearchResult(_index);
            SearchReplace.Open(result);
        }

        public void Dispose()
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.GUI.Gadgets.Documents
{
    /// <summary>
    /// A tab of a document window showing a document of the older editors by its file (no file declares the class;
    /// written from its callers: the visual editor and its live preview): found and closed by the file.
    /// </summary>
    public class DocumentTabItem : TabItem
    {
        private static readonly List<DocumentTabItem> ms_tabs = new List<DocumentTabItem>();

        public string DocumentFile { get; }

        public DocumentTabItem(string _file)
        {
            DocumentFile = _file;
            ms_tabs.Add(this);
            OnDestroyed.DoOnce(_ => ms_tabs.Remove(this));
        }

        /// <summary>The open tab of the file, or null.</summary>
        public static DocumentTabItem FindDocumentTab(string _file) => ms_tabs.LastOrDefault(_t => _t.DocumentFile == _file && !_t.Destroyed);

        /// <summary>Closes the file's tabs; the callback gets whether any was open.</summary>
        public static void CloseTabs(string _file, Action<bool> _closed)
        {
            var tabs = ms_tabs.Where(_t => _t.DocumentFile == _file).ToList();
            foreach (var tab in tabs)
            {
                if (tab.TabControlGadget != null)
                    tab.TabControlGadget.CloseTab(tab);
                else
                    tab.Close();
            }
            _closed?.Invoke(tabs.Count > 0);
        }

        /// <summary>The tab's window entries (close) in a menu.</summary>
        public void AddMenuOptions(ContextMenu _menu) => _menu.AddLocalisedEntry("DocumentTab_Close", () => TabControlGadget?.CloseTab(this));

        public void AddContextMenuOptions(ContextMenu _menu)
        {
        }
    }

    /// <summary>A document tab showing a text document of the older editor (its text is the tab's).</summary>
    public class TextDocumentTabItem : DocumentTabItem
    {
        private readonly FendaRen.TextDocument m_document;
        private string m_title;

        public TextDocumentTabItem(string _file, string _content) : base(_file)
        {
            m_document = new FendaRen.TextDocument(_content);
            LayoutID = new LayoutID(System.IO.Path.GetFileName(_file));
        }

        public FendaRen.DocumentView GetDocument() => m_document.View;

        /// <summary>Titles the tab by the localised string of the key, with its arguments.</summary>
        public void SetTabTitle(string _key, params object[] _args) => m_title = SolbeTec.Core.Utils.Language.GetString(_key, _args.Select(_a => _a?.ToString()).ToArray());

        public string Title => m_title;

        public override string DisplayText => m_document.GetText();
    }

    public static class DocumentTabControlExtensions
    {
        /// <summary>Adds a tab showing the text of the file, selected.</summary>
        public static TextDocumentTabItem AddTextDocumentTab(this TabControl _control, string _file, string _content, object _settings, bool _a, bool _b, bool _c)
        {
            var tab = new TextDocumentTabItem(_file, _content) { TabControlGadget = _control };
            _control.AddChildGadget(tab);
            _control.Select(tab);
            return tab;
        }
    }
}

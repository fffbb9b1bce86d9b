/*
 * Provides shared machinery for output panels. Init creates the window from the "OutputPanel"
 * layout, subscribes Write to console output and ProcessEvent to the window manager's pre-process
 * event, and restores or docks the window. Write filters packets by stream flag and queues them in
 * a concurrent queue. ProcessEvent drains up to a fixed count per frame, turning the clear key
 * into ClearOutput and everything else into appended text via DisplayOutput. CreateTextEditorPanel
 * must follow Init, since it reads the stream type and sets m_textPanel; until then, dequeued
 * packets are discarded. Window destruction calls Shutdown, which removes both subscriptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.TextEditor.Preferences;
using static SolbeTec.User.UserPrefs;
using FendaRen;


namespace SolbeTec.Plugins.OutputWindow
{
    public class OutputWindowBase
    {
        /// <summary>
        /// One console write as queued by Write: the output type decides line endings, the key
        /// marks the clear command, and DisplayOutput handles data that is a string or a list of
        /// strings.
        /// </summary>
        protected class OutputPacket
        {
            public OutputPacket(eOutputType _writetype, eOutputStream _stream, Guid _key, object _data)
            {
                writetype = _writetype;
                stream = _stream;
                key = _key;
                data = _data;
            }

            public eOutputType writetype;
            public eOutputStream stream;
            public Guid key;
            public object data;
        }

        protected ModulePackage m_ide;
        public ModulePackage Package { get { return m_ide; } }

        protected bool disposed = false;

        /// <summary>
        /// Created in Init before Write is subscribed, so Write never sees it null.
        /// </summary>
        protected ConcurrentQueue<OutputPacket> StringsToOutput;

        /// <summary>
        /// Bit flags compared against each packet's stream in Write.
        /// </summary>
        private eOutputStream m_streamType;

        /// <summary>
        /// Write drops packets once the queue holds more than kMaxQueueSize, and ProcessEvent
        /// handles at most kMaxOutputCount per frame.
        /// </summary>
        private const int kMaxQueueSize = 10000;
        private const int kMaxOutputCount = 1000;

        protected TextEditorPanel m_textPanel;
        private Window m_window;
        private ContextMenu m_contextMenu;

        [PluginFunction("close_output_window", "close_project_layout", "Close the output window", "function", null)]
        public void close_output_window()
        {
            if(m_window != null)
                m_window.Close(eWindowCloseReason.Code);
        }

        protected bool Init(ModulePackage _ide, eOutputStream _stream, ref Window _window, string _dockTabTitle = null)
        {
            m_ide = _ide;
            m_streamType = _stream;

            // A live window, neither destroyed nor closing, is only focused; returning false tells
            // the caller no new window was built.
            if(_window != null && !_window.Destroyed && !_window.Closing)
            {
                _ide.WindowManager.SetFocus(_window, true, false, false);
                return false;
            }

            List<IGadget> gadgets = m_ide.WindowManager.CreateLayout("OutputPanel");
            // The layout's first gadget must be a Window, or Init fails before anything is
            // subscribed.
            m_window = gadgets[0] as Window;
            if(m_window == null)
                return false;

            // A destroyed or closing previous window is closed, and the caller's reference is
            // replaced by the new one.
            if(_window != null)
                _window.Close(eWindowCloseReason.Code);
            _window = m_window;

            StringsToOutput = new ConcurrentQueue<OutputPacket>();

            StudioConsole.OnWrite.DoEveryTime(Write);
            m_registration_ProcessEvent = WindowManager.OnPreProcess.DoEveryTime(ProcessEvent);

            // Destroying the window runs Shutdown, which undoes both subscriptions above.
            m_window.OnDestroyed.DoEveryTime(_ => { Shutdown(); });
            m_ide.WindowManager.AddWindow(m_window, false, false, -1);

            // check if we need to restore the window position from xml
            XmlNode xmlNode = null;

            if(_ide.Params != null && _ide.Params.Length > 0)
            {
                // When the first parameter is an XmlNode, it holds a saved layout; its presence
                // also suppresses the default docking below.
                xmlNode = _ide.Params[0] as XmlNode;
                if(xmlNode != null)
                    RestoreLayout(xmlNode);
            }

            // dock only when there is an open project and no saved layout was found.
            if(xmlNode == null && _dockTabTitle != null && ProjectInfo.Current != null)
            {
                // Docks the window into a new tab, titled with _dockTabTitle, of the bottom dock
                // container.
                IDockContainer dock = m_ide.WindowManager.GetDock(eDockContainerType.BottomDockContainer, -1, default(System.Guid));
                int tab = dock.CreateTab(_dockTabTitle, null);

                dock.DockGadget(m_window, tab, true, -1);
            }

            StudioConsole.HasActiveOutputPanel = true;
            return true;
        }

        protected void CreateTextEditorPanel(Window _window, TextStyle _style = null, Document _existingDoc = null)
        {
            // The document is named after the stream type, e.g. "Default" for
            // eOutputStream.Default.
            string name = m_streamType.ToString();
            IDocumentSettings settings = GetTextEditorSettings(_style);
            CodeEditor editor = TextEditorManager.TheCodeEditor;
            // An existing document is reused as it is, keeping its text; the settings built above
            // only apply when a new document is created.
            Document doc = _existingDoc ?? editor.AddDocument(name, null, null, String.Empty, settings);

            DocumentView view = editor.AddDocumentView(doc);
            // Read-only view, so text reaches the panel only through the Document.
            view.ReadOnly = true;

            // Hide the gutter
            m_textPanel = new TextEditorPanel
            {
                LayoutID = new LayoutID("output_panel"),
                DocumentView = view,
                ShowGutter = false
            };

            view.Viewer = m_textPanel;

            _window.AddChildGadget(m_textPanel);

            // Add a context menu.
            m_contextMenu = new ContextMenu();
            // Copies the editor's standard context menu entries, then adds the panel's own options
            // and a Clear entry after a separator.
            foreach(ContextMenuItem cmi in TextEditorManager.TheCodeEditor.GetContextMenu(view, true).MenuEntries)
            {
                TextEditorManager.AddContextMenuEntry(m_contextMenu, cmi, true);
            }
            m_textPanel.AddMenuOptions(m_contextMenu);
            m_contextMenu.AddSeparator();
            m_contextMenu.AddLocalisedEntry("TextEditor_Clear", ClearOutput);
            m_contextMenu.AttachToGadget(m_textPanel);

            m_textPanel.OnPostClientRender.DoOnce((_, __) =>
            {
                //our first time thru the loop so scroll here, initial scrolling is when its the correct size
                m_textPanel.ScrollToCursor();
            });
        }

        protected IDocumentSettings GetTextEditorSettings(TextStyle _textStyle = null)
        {
            // Configure output text editor
            CodeEditorSettings settings = new CodeEditorSettings();
            // Plain, uncoloured output without line numbers, code completion or block comments,
            // with an undo stack size of zero.
            settings.Options.ShowLineNumbers = false;
            settings.Options.EnableColourCoding = false;
            settings.Options.EnableCodeCompletion = false;
            settings.Options.AllowBlockComment = false;
            settings.Options.EnableContextMenu = true;
            settings.Options.UndoStackSize = 0;

            // update the output text style based on the user preferences
            if(_textStyle != null)
            {
                // Copies each field of the preferred style over the normal-text colours; with no
                // style, the editor defaults stay.
                settings.Colours.NormalText.aa = _textStyle.aa;
                settings.Colours.NormalText.colour = _textStyle.colour;
                settings.Colours.NormalText.name = _textStyle.name;
                settings.Colours.NormalText.size = _textStyle.size;
                settings.Colours.NormalText.style = _textStyle.style;
            }

            return new TextEditor.DocumentSettings(settings);
        }

        protected void Write(eOutputType _WriteType, eOutputStream _stream, Guid _key, object _obj)
        {
            // Just return if we don't care about this event.
            if((m_streamType & _stream) == 0)
                return;

            // Once more than kMaxQueueSize packets wait, new ones are dropped rather than queued;
            // e.g. the 10,002nd pending write is lost until ProcessEvent drains some.
            if(StringsToOutput.Count > kMaxQueueSize)
                return;

            StringsToOutput.Enqueue(new OutputPacket(_WriteType, _stream, _key, _obj));
        }

        protected void SaveLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
        {
            WindowInfo info = new WindowInfo(m_window, "Window");
            info.SaveLayout(_xmlDoc, _layoutNode);
        }

        protected void RestoreLayout(XmlNode xmlNode)
        {
            WindowInfo info = new WindowInfo("Window");

            if(info.LoadLayout(xmlNode) != null)
            {
                m_window.Left = info.left;
                m_window.Top = info.top;
                m_window.Width = info.width;
                m_window.Height = info.height;
            }

            m_ide.RestoreDockState(m_window);
        }

        protected virtual void ProcessEvent(TimeSpan _dt)
        {
            // handle at most kMaxOutputCount queued packets per frame.
            int maxIterations = Math.Min(StringsToOutput.Count, kMaxOutputCount);
            // The pre-decrement runs the body exactly maxIterations times; e.g. 2,500 queued
            // packets take three frames: 1,000, 1,000, then 500. Packets added meanwhile wait for
            // a later frame, since the count is fixed at the start.
            while(--maxIterations >= 0)
            {
                OutputPacket packet;
                if(StringsToOutput.TryDequeue(out packet))
                {
                    var key = packet.key;

                    // The clear command travels through the queue, so it takes effect in order
                    // relative to earlier writes.
                    if(key == StudioConsole.CMD_Clear)
                    {
                        ClearOutput();
                    }
                    else
                    {
                        DisplayOutput(packet);
                    }
                }
            }
        }

        protected virtual void DisplayOutput(OutputPacket p)
        {
            object data = p.data;
            List<string> lArray = data as List<string>;
            string sString = data as string;
            eOutputType writeType = p.writetype;

            if(m_textPanel == null)
                return;

            var doc_view = m_textPanel.DocumentView;
            if(doc_view == null) //The console may have been deleted!
                return;

            // Checked before appending, so the view only follows new text when the cursor was
            // already at the end.
            bool auto_scroll = doc_view.CursorAtEnd();

            Document doc = doc_view.GetDocument();

            // A list becomes one string. For LinedOutput each item gets a newline, e.g. ["a","b"]
            // gives "a", newline, "b", newline; other types join the items with nothing between.
            if(lArray != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach(string s in lArray)
                {
                    if(writeType == eOutputType.LinedOutput)
                    {
                        sb.AppendLine(s);
                    }
                    else
                    {
                        sb.Append(s);
                    }
                }
                sString = sb.ToString();
            }
            else
            {
                // A single string gets one trailing newline for LinedOutput.
                if(writeType == eOutputType.LinedOutput)
                    sString += Environment.NewLine;
            }

            doc.AppendText(sString);
            int lineCount = doc.GetLineCount();
            // remove any lines over the max (1000,000)
            if(lineCount > 1001000)
            {
                // Trimming waits until 1,000 lines past the cap, so deletions come in batches;
                // e.g. 1,001,001 lines delete the oldest 1,001, leaving 1,000,000.
                int numLinesToDelete = lineCount - 1000000;
                doc.DeleteLines(0, numLinesToDelete);
            }
            if(auto_scroll)
                doc_view.SetCursorToEnd();
        }

        protected virtual void ClearOutput()
        {
            // Does nothing when no panel has been created yet.
            m_textPanel?.DocumentView.GetDocument().SetText("");
        }

        public string GetOutput()
        {
            // Returns an empty string when the panel, view or document is missing.
            return m_textPanel?.DocumentView?.GetDocument()?.GetText() ?? "";
        }


        protected virtual void Shutdown()
        {
            // Destroys the context menu and removes both subscriptions made in Init; the window
            // itself is not closed here.
            if(m_contextMenu != null)
                m_contextMenu.Destroy();

            StudioConsole.OnWrite.Remove(Write);
            m_registration_ProcessEvent?.Remove();
        }

        private SystemWeakEventRegistration<PreProcessEvent> m_registration_ProcessEvent;
    }
}

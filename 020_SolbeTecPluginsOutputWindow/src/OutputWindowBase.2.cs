/*
 * Shared machinery for an output panel that shows console text. Init creates the single window,
 * subscribes Write to console writes and ProcessEvent to the window manager's pre-process event,
 * and routes the window's destruction to Shutdown. Write filters packets by stream flags into a
 * bounded concurrent queue, and ProcessEvent drains up to 1000 per call, either clearing the
 * read-only document or appending to it. CreateTextEditorPanel must follow a successful Init,
 * since it names the document after the stream type and the panel it builds is what display and
 * clearing act on.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.User.UserPrefs;
using SolbeTec.TextEditor.Preferences;
using CorePlugins.Attributes;
using FendaRen;
using FendaRen.Preferences;
using static SolbeTec.Resources.ResourceManager;
using static CorePlugins.PluginManager;

namespace SolbeTec.Plugins.OutputWindow
{
    public class OutputWindowBase
    {
        protected ModulePackage m_ide;
        /// <summary>
        /// Filled by Write and drained by ProcessEvent; created in Init, so both need Init to have
        /// succeeded.
        /// </summary>
        protected ConcurrentQueue<OutputPacket> StringsToOutput;
        private eOutputStream m_streamType;
        /// <summary>
        /// Write drops packets once more than this many are waiting, so the queue can hold at most
        /// 10001 entries.
        /// </summary>
        private const int kMaxQueueSize = 10000;
        /// <summary>
        /// Maximum packets handled per ProcessEvent call; the remainder waits for later calls.
        /// </summary>
        private const int kMaxOutputCount = 1000;
        protected TextEditorPanel m_textPanel;
        private Window m_window;
        private ContextMenu m_contextMenu;
        protected bool disposed;

        public ModulePackage Package => m_ide;

        /// <summary>
        /// One queued console write: the output kind, the stream it targets, a key that can mark a
        /// clear command, and a string or List&lt;string&gt; payload.
        /// </summary>
        protected class OutputPacket
        {
            public eOutputType writetype;
            public eOutputStream stream;
            public Guid key;
            public object data;

            public OutputPacket(eOutputType _writetype, eOutputStream _stream, Guid _key, object _data)
            {
                writetype = _writetype;
                stream = _stream;
                key = _key;
                data = _data;
            }
        }

        [PluginFunction("close_output_window", "close_project_layout", "Close the output window", "function", null)]
        public void close_output_window()
        {
            if (m_window != null)
            {
                m_window.Close( eWindowCloseReason.Instant );
            }
        }

        /// <summary>
        /// The ref window is the caller's single-instance slot: if already set, the existing window
        /// is focused and false returned. Otherwise the created window is stored in it before any
        /// handlers are hooked.
        /// </summary>
        protected bool Init(ModulePackage _ide, eOutputStream _stream, ref Window _window, string _dockTabTitle = null)
        {
            m_ide = _ide;
            m_streamType = _stream;

            if (_window != null)
            {
                _ide.WindowManager.SetFocus(_window, true);
                return false;
            }

            // Create Window
            var windows = m_ide.WindowManager.CreateLayout("OutputPanel");
            m_window = windows[0] as Window;
            if (m_window == null)
            {
                return false;
            }
            _window = m_window;

            // Create queue for outputting messages
            StringsToOutput = new ConcurrentQueue<OutputPacket>();
            StudioConsole.OnWrite.DoEveryTime(Write);
            WindowManager.OnPreProcess.DoEveryTime(ProcessEvent);

            m_window.OnDestroyed.DoEveryTime((g) => { Shutdown(); });
            m_ide.WindowManager.AddWindow(m_window);

            // Restore from saved layout file if params given.
            XmlNode dockLayout = null;
            // A saved layout passes its XmlNode as the first parameter, which restores position,
            // size and dock state instead of creating a new tab.
            if (m_ide.Params != null && m_ide.Params.Length > 0)
            {
                dockLayout = m_ide.Params[ 0 ] as XmlNode;
                if ( dockLayout != null ) RestoreLayout(dockLayout);
            }

            // Create the tab for new windows, but restored windows already have tab data in the layout file
            if (dockLayout == null && _dockTabTitle != null && ProjectInfo.Current is not null)
            {
                // Put it in the default dock location
                IDockContainer defaultDock = m_ide.WindowManager.GetDock( eDockContainerType.eDCT_Side, -1 );
                int tab = defaultDock.CreateTab(_dockTabTitle, null);
                defaultDock.DockGadget(m_window, tab);
            }

            // Set only on success, after the handlers are in place.
            StudioConsole.HasActiveOutputPanel = true;

            return true;
        }

        protected void CreateTextEditorPanel(Window _window, TextStyle _style = null, Document _existingDoc = null )
        {
            var filename = m_streamType.ToString();
            IDocumentSettings settings = GetTextEditorSettings(_style);

            var codeEditor = TextEditorManager.TheCodeEditor;
            // Reuses a supplied document so existing text is kept; otherwise a new empty document
            // named after the stream type is added.
            var doc = _existingDoc ?? codeEditor.AddDocument(filename, null, null, String.Empty, settings);
            var docView = codeEditor.AddDocumentView(doc);
            docView.ReadOnly = true;

            m_textPanel = new TextEditorPanel();
            // DefaultOutputWindow finds this panel again by this ID when clearing or applying
            // preference changes.
            m_textPanel.LayoutID = new LayoutID("output_panel");
            m_textPanel.DocumentView = docView;
            m_textPanel.ShowGutter = false;

            docView.Viewer = m_textPanel;

            _window.AddChildGadget( m_textPanel );

            // Create context menu with default text editor functions
            m_contextMenu = new ContextMenu();
            var contextMenu = TextEditorManager.TheCodeEditor.GetContextMenu(docView, true);
            // Copies the code editor's standard entries first, so Clear appears after them behind
            // a separator.
            foreach (var m in contextMenu.MenuEntries)
                TextEditorManager.AddContextMenuEntry(m_contextMenu, m, true);

            m_textPanel.AddMenuOptions(m_contextMenu);
            m_contextMenu.AddSeparator();
            m_contextMenu.AddLocalisedEntry("TextEditor_Clear", ClearOutput);
            m_contextMenu.AttachToGadget(m_textPanel);

            // For some reason the first text output does not begin at the bottom of panel - fix it!
            m_textPanel.OnPostClientRender.DoOnce((dt,rc) => { m_textPanel.ScrollToCursor(); });
        }

        /// <summary>
        /// Returns fixed output-panel options: no line numbers, colouring, completion or block
        /// comments, and an undo stack of 0. With a style, aa, name, size and style are always
        /// copied, but colour only when it is not the use-default marker; a null style keeps the
        /// defaults.
        /// </summary>
        protected IDocumentSettings GetTextEditorSettings(TextStyle _textStyle = null)
        {
            // Get some defaults from the studio prefs
            CodeEditorSettings es = new CodeEditorSettings();

            es.Options.ShowLineNumbers = false;
            es.Options.EnableColourCoding = false;
            es.Options.EnableCodeCompletion = false;
            es.Options.AllowBlockComment = false;
            es.Options.EnableContextMenu = true;
            es.Options.UndoStackSize = 0;

            if ( _textStyle != null )
            {
                es.Colours.NormalText.aa = _textStyle.aa;
                if ( _textStyle.colour != CodeEditorColours.UseDefaultColour ) es.Colours.NormalText.colour = _textStyle.colour;
                es.Colours.NormalText.name = _textStyle.name;
                es.Colours.NormalText.size = _textStyle.size;
                es.Colours.NormalText.style = _textStyle.style;
            }

            IDocumentSettings docSettings = new DocumentSettings(es);

            return docSettings;
        }

        protected void Write(eOutputType _WriteType, eOutputStream _stream, Guid _key, object _obj)
        {
            // The stream values are tested as bit flags: a packet is kept when its stream shares
            // any bit with this window's stream type.
            if ((m_streamType & _stream) == 0)
                return;

            // Once more than 10000 packets are pending, further writes are silently discarded
            // rather than growing the queue.
            if (StringsToOutput.Count > kMaxQueueSize)
                return;
            else
                StringsToOutput.Enqueue(new OutputPacket(_WriteType, _stream, _key, _obj));
        }

        protected void SaveLayout(System.Xml.XmlDocument _xmlDoc, System.Xml.XmlElement _layoutNode)
        {
            WindowInfo wi = new WindowInfo(m_window, "Window" );
            wi.SaveLayout(_xmlDoc, _layoutNode);
        }

        /// <summary>
        /// Position and size are applied only when the node loads; the dock state is restored
        /// either way.
        /// </summary>
        protected void RestoreLayout(XmlNode xmlNode)
        {
            WindowInfo wi = new WindowInfo( "Window" );
            if (wi.LoadLayout( xmlNode ) != null)
            {
                m_window.Left = wi.left;
                m_window.Top = wi.top;
                m_window.Width = wi.width;
                m_window.Height = wi.height;
            }
            
            m_ide.RestoreDockState( m_window );
        }

        protected virtual void ProcessEvent(TimeSpan _dt)
        {
            var count = StringsToOutput.Count;

            // Get stuff to output and write that sucka.
            if (count > kMaxOutputCount)
                count = kMaxOutputCount;

            // Runs exactly count times, e.g. 2500 queued gives count 1000, so 1000 packets are
            // shown now and 1500 wait; with an empty queue the loop never runs.
            while (--count >= 0)
            {
                OutputPacket packet;
                if (StringsToOutput.TryDequeue(out packet))
                {
                    Guid key = packet.key;

                    // A packet keyed with the console's clear command empties the panel instead of
                    // being displayed, in queue order with the other writes.
                    if (key == StudioConsole.CMD_Clear)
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

        /// <summary>
        /// Builds the text to append and keeps the view following new output only if the cursor was
        /// at the end before appending; if the user had moved it, it stays put.
        /// </summary>
        protected virtual void DisplayOutput(OutputPacket p)
        {
            object output = (object)p.data;

            bool bIsList = output is List<string>;
            string text = output as string;
            eOutputType writetype = p.writetype;

            if (m_textPanel == null) return;

            var docView = m_textPanel.DocumentView;
            if (docView == null) return;

            var atEnd = docView.CursorAtEnd();
            var doc = docView.GetDocument();

            // With Line output each list item gets its own newline, e.g. ["a","b"] becomes
            // "a\nb\n" on a newline platform; otherwise the items are joined with nothing between
            // them.
            if (bIsList) // We only get passed a List<string> if we only need to lock once, otherwise it's always a string
            {
                StringBuilder sb = new StringBuilder();

                var list = output as List<string>;
                foreach (string s in list)
                {
                    if (writetype == eOutputType.Line)
                        sb.AppendLine(s);
                    else
                        sb.Append(s);
                }

                text = sb.ToString();
            }
            else if (writetype == eOutputType.Line)
            {
                text += Environment.NewLine;
            }

            doc.AppendText(text);

            var lineCount = doc.GetLineCount();

            // Chop output if it gets massive - just keep the last 'n' lines
            if (lineCount > 1001000)
            {
                var lines = lineCount - 1000000;
                doc.DeleteLines(0, lines);
            }

            if (atEnd)
                docView.SetCursorToEnd();
        }


        /// <summary>
        /// Used both for the clear-command packet and the context-menu Clear entry; does nothing
        /// before the panel exists.
        /// </summary>
        protected virtual void ClearOutput()
        {
            TextEditorPanel panel = m_textPanel;
            if ( panel != null ) panel.DocumentView.GetDocument().SetText( "" );
        }

        /// <summary>
        /// Get the output window text
        /// </summary>
        public string GetOutput()
        {
            // Returns an empty string when the panel, view or document is missing.
            return m_textPanel?.DocumentView?.GetDocument()?.GetText() ?? "";
        }

        /// <summary>
        /// Destroys the context menu and unsubscribes both handlers hooked in Init; overrides must
        /// call this to stop further writes reaching the queue.
        /// </summary>
        protected virtual void Shutdown()
        {
            if (m_contextMenu != null)
            {
                m_contextMenu.Destroy();
            }

            StudioConsole.OnWrite.Remove(Write);
            WindowManager.OnPreProcess.Remove(ProcessEvent);
        }
    }
}

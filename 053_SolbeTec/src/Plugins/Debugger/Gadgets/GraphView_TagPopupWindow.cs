/*
 * A popup that lists the debug tags of one graph tick, showing each distinct tag once with a
 * colour from the graph view, and a link that opens the same list in a separate, resizable
 * floating window. SetTags must run before the link is clicked: it stores the tick and tags that
 * OpenInWindow reads, fills the popup's list and disables the link when there are no tags. The
 * floating window is built on first use, reused afterwards, forgotten when it is destroyed, and
 * force-closed when the popup is destroyed.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;

namespace SolbeTec.Plugins.Debugger.Gadgets;

internal class GraphView_TagPopupWindow : PopupWindow
{
    private readonly Debugger_GraphView m_graphView;
    /// <summary>
    /// Set by SetTags and read again by OpenInWindow, so the window shows the same tags as the
    /// popup.
    /// </summary>
    private DebugTag[] m_currentTags;
    private LinkLabel m_linkLabel;
    private Window m_tagWindow;
    private ListBox m_listBox;
    private int m_tick;

    public GraphView_TagPopupWindow(Debugger_GraphView _graphView)
    {
        m_graphView = _graphView;
        StyleName = "debugger_graph_view_tag_popup";
        DisableCloseAnimation = true;
        
        AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_GraphView_Popup")));
        LayoutCreated();
        
        // Alpha 0 makes the client panel's content colour fully transparent.
        ClientPanel.ContentColour = new Colour(0, 0, 0, 0);

        m_listBox = FindGadget<ListBox>("list_box");
        m_linkLabel = FindGadget<LinkLabel>("label");

        m_linkLabel.OnClick += OpenInWindow;
    }

    private void OpenInWindow()
    {
        if (m_tagWindow == null)
        {
            // When the layout is missing or its first gadget is not a Window, the problem is
            // reported and no window is opened.
            var layout = DebuggerModule.Ide.WindowManager.CreateLayout("Debugger_GraphView_TagList");
            if (layout == null)
            {
                NorraVio.MissingLayout("Debugger_GraphView_TagList", "OpenInWindow");
                return;
            }
        
            m_tagWindow = layout[0] as Window;
            if (m_tagWindow == null)
            {
                NorraVio.MissingLayout("Debugger_GraphView_TagList", "OpenInWindow");
                return;
            }

            m_tagWindow.WindowFlags = eWindowFlags.WindowLinked | eWindowFlags.AllowResize | eWindowFlags.FloatingDockWindow;
            // Clearing the field when the window is destroyed makes the next click build a new one
            // instead of using a dead window.
            m_tagWindow.OnDestroyed.DoEveryTime(_ => m_tagWindow = null);
            DebuggerModule.Ide.WindowManager.SetOwner(m_tagWindow);
            DebuggerModule.Ide.WindowManager.AddWindow(m_tagWindow, false, false);
        }

        // The window's localised text gets the tick number as its one argument, for example tick
        // 42 as "42".
        m_tagWindow.LocaliseArgs = new string[] { m_tick.ToString() };

        var listbox = m_tagWindow.FindGadget<ListBox>("listbox");
        // The list is rebuilt each time, so repeated clicks do not add rows twice.
        listbox.RemoveAllListItems();
        
        var items = new System.Collections.Generic.List<string>();
        foreach(var tag in m_currentTags)
        {
            // The key joins type and name, so two tags named "Spawn" with different types make two
            // rows.
            var name = tag.Type.ToString() + tag.TagName;
            if (!items.Contains(name))
            {
                items.Add(name);
                
                var listItem = CreateTagItem();
                GUIBase tagTypeIcon = listItem.FindGadget("type");
                var label = listItem.FindGadget<Label>("label");
            
                tagTypeIcon.ContentColour = m_graphView.GetTagColor(tag);
                // Unlike the popup, rows here show the bare name with no duplicate count.
                label.Caption = tag.TagName;
                tagTypeIcon.ToolTipCaption = tag.TagName;
                
                listbox.AddListItem(listItem);
            }
        }

        DebuggerModule.Ide.WindowManager.SetFocus(m_tagWindow);
    }

    public void SetTags(int _tick, DebugTag[] _tags)
    {
        m_tick = _tick;
        m_currentTags = _tags;

        m_listBox.RemoveAllListItems();

        if (_tags == null || _tags.Length == 0)
        {
            m_linkLabel.RequestDisabled = true;
            return;
        }

        m_linkLabel.RequestDisabled = false;

        System.Collections.Generic.IList<string> items = new System.Collections.Generic.List<string>();
        foreach(var tag in _tags)
        {
            var name = tag.Type.ToString() + tag.TagName;
            if (!items.Contains(name))
            {
                items.Add(name);

                var tag_name = tag.TagName;
                
                // Duplicate count
                var dup_count = _tags.Count(_d => _d.TagName == tag_name);
                // The count matches by name only, so tags A, A, B give rows "A (x2)" and "B", and
                // same-named tags of different types each show the total.
                if (dup_count > 1)
                {
                    tag_name += " (x" + dup_count + ")";
                }

                var listItem = CreateTagItem();
                GUIBase tagTypeIcon = listItem.FindGadget("type");
                var label = listItem.FindGadget<Label>("label");
            
                tagTypeIcon.ContentColour = m_graphView.GetTagColor(tag);
                label.Caption = tag_name;
                tagTypeIcon.ToolTipCaption = tag.TagName;
                
                m_listBox.AddListItem(listItem);
            }
        }
        
        // Reached only when there is at least one tag, and scrolls the refilled list back to its
        // first row.
        m_listBox.ScrollToItem(m_listBox.Items[0]);
    }

    /// <summary>
    /// Builds one list row from its layout, or reports the missing layout and returns null when the
    /// layout is missing or empty.
    /// </summary>
    private static GUIBase CreateTagItem()
    {
        System.Collections.Generic.IList<IGadget> layout = DebuggerModule.Ide.WindowManager.CreateLayout("Debugger_GraphView_TagListItem");
        if (layout == null || layout.Count == 0)
        {
            NorraVio.MissingLayout("Debugger_GraphView_TagListItem", "CreateTagItem");
            return null;
        }
            
        GUIBase g = (GUIBase)layout[0];
        g.FindGadget("label").HandleMouseEvents = false;

        return g;
    }

    public override void Destroy()
    {
        if (m_tagWindow != null)
        {
            // Force-closing here keeps the floating window from outliving the popup that opened
            // it.
            m_tagWindow.Close(eWindowCloseReason.CloseReasonForce);
        }
            
        base.Destroy();
    }
}

/*
 * Shows a scrollable, reorderable list of story entries and keeps its list box rows in step with
 * the public Entries collection. Adding to Entries builds a row with a drag handle at the same
 * index, and removing destroys the entry, whose destroyed hook then destroys its row. A dragged
 * row is checked against the workspace insertion rules, then either moved back or passed on as a
 * node reorder request. Each render draws underlays for the visible rows, and the list box scroll
 * offset can be saved to and loaded from layout XML.
 */
using System.Globalization;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.GMLVisual.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace SolbeTec.Plugins.GMLVisual.Gadgets.Story;

public class DnDStory : ScrollPanel
{
    public DnDWorkspaceGrid WorkspaceGrid { get; private set; }
    /// <summary>
    /// Subscribing to Entries comes before CreateLayout, and rows are only built by EntriesChanged,
    /// so entries must be added after construction to get a row.
    /// </summary>
    public DnDStory(DnDModule _module)
    {
        WorkspaceGrid = _module.WorkspaceArea;
        StyleName = "dnd_story";
        m_module = _module;
        ScrollPanelFlags = eScrollPanelFlags.CombinedHeight;

        Entries.CollectionChanged += EntriesChanged;
        OnRender.DoEveryTime(RenderEntries);
        CreateLayout(_module.Package.WindowManager);
        
        // The same focus handler is also hooked to the list box and the empty panel in
        // CreateLayout, so focusing any of them sets the undo context.
        OnFocus.DoEveryTime(Window_OnFocus);
    }

    private void Window_OnFocus(bool _focus)
    {
        if(_focus)
        {
            UndoManager.SetContext(m_module);
        }
    }

    /// <summary>
    /// The layout's first element is either the list box itself or a container holding a gadget
    /// named "listbox". An optional second element is the panel shown when there are no entries.
    /// </summary>
    private void CreateLayout(IWindowInterface _win)
    {
        //NOTE: If you change the XML ordering, you must change the code indexes!
        var createdLayout = _win.CreateLayout("StoryPanel");
        if(createdLayout == null || !createdLayout.Any())
        {
            Log.WriteLine(eLog.Info, "Story panel layout is missing!");
            Console.WriteLine("################### Story panel layout is missing or wrong! ###################");
            NorraVio.BreakDebugger();
            return;
        }

        GUIBase layout = createdLayout[0] as GUIBase;
        m_listbox = layout as ListBox ?? layout.FindGadget<ListBox>("listbox");
        m_listbox.OnGadgetMoved.DoEveryTime(EntryReordered);
        
        AddChildGadget(layout);
        m_listbox.OnFocus.DoEveryTime(Window_OnFocus);
        
        m_emptyPanel = createdLayout.Count() > 1 ? createdLayout[1] as GUIBase : null;
        if(m_emptyPanel != null)
        {
            CheckEmptyPanel();
            AddChildGadget(m_emptyPanel);
            OnLayoutUpdate.DoEveryTime(LayoutUpdated);
            m_emptyPanel.OnFocus.DoEveryTime(Window_OnFocus);
        }
    }

    /// <summary>
    /// Receives the list box's indices after it has already moved the row visually. A forward drag
    /// targets Below the entry at the new index, and a backward drag targets Above it. Example:
    /// from 2 to 4 gives Below Entries[4]; from 5 to 2 gives Above Entries[2], rewritten as Below
    /// Entries[1].
    /// </summary>
    private void EntryReordered(int _oldindex, int _newindex)
    {
        var entry = Entries[_oldindex];
        
        //NOTE: If it's -1, it must go at the end. Dragging it explicitly to the end is impossible.
        // Drop zone may switch between above and below depending on drag direction
        if(_newindex == -1) _newindex = Entries.Count - 1;
        int newIndex = MathHelper.Clamp(_newindex, 0, Entries.Count - 1);
        var target = Entries[newIndex];
        eDropZone zone = _oldindex > newIndex ? eDropZone.Above : eDropZone.Below;
        // Above the first entry has no previous entry to attach below, so only index 0 keeps the
        // Above zone.
        if(zone == eDropZone.Above && newIndex > 0)
        {
            //NOTE: Above over indefinitely will be the equivalent of Below.
            // A one-off below shouldn't be used: pretend it didn't happen. 
            target = Entries[newIndex-1];
            zone = eDropZone.Below;
        }
        
        // A rejected drop moves the row back to its old index so the list box matches Entries
        // again.
        if(!DnDHelper.IsValidInsertion(entry.NodeWindow, entry.NodeWindow.Node.ActionType, target.NodeWindow, zone))
        {
            m_listbox.MoveListItem(m_listbox.Items[newIndex], _oldindex);
            return;
        }
        
        // The method leaves Entries unchanged; the reorder is handed to the node's event
        // listeners, with the dragged node as the only selection.
        WorkspaceGrid.Workspace.DeselectAllNodes(entry.NodeWindow);
        entry.NodeWindow.IsSelected = true;
        
        entry.NodeWindow.OnNodeCompleteReorder.Throw(entry.NodeWindow, target.NodeWindow.ParentChain, target.NodeWindow.ChainIndex,
            zone);
    }

    /// <summary>
    /// Below 130 units of width the empty panel is always hidden. At wider sizes it is re-checked
    /// only while hidden, and it reappears only when there are no entries.
    /// </summary>
    private void LayoutUpdated(bool _updated, rect _contentarea, rect _cliparea)
    {
        if(!_updated) return;

        if(m_emptyPanel != null)
        {
            if(_contentarea.w < 130)
            {
                m_emptyPanel.RequestDisabled = true;
            }
            else
            {
                if(m_emptyPanel.RequestDisabled) CheckEmptyPanel();
            }
        }
    }
    private void CheckEmptyPanel()
    {
        // The empty panel is hidden whenever at least one entry exists.
        m_emptyPanel.RequestDisabled = Entries.Any();
    }

    public readonly IList<DnDStoryEntry> SelectedEntries = new List<DnDStoryEntry>();
    /// <summary>
    /// Iterates over a copy, because removing from SelectedEntries while enumerating it directly
    /// would throw.
    /// </summary>
    public void ClearSelection()
    {
        foreach(var entry in SelectedEntries.ToArray())
        {
            entry.IsSelected = false;
            entry.NodeWindow.IsSelected = false;
            SelectedEntries.Remove(entry);
        }
    }
    
    /// <summary>
    /// Row i in the list box is assumed to show Entries[i], which holds while rows are only
    /// inserted by EntriesChanged.
    /// </summary>
    private void RenderEntries(TimeSpan _deltatime, rect _contentarea)
    {
        if(_contentarea.w == 0)
            return;
        
        var targets = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.TriangleStrip, 16 * Entries.Count, "DnD Story");
        for(int i = 0; i < m_listbox.Items.Count; ++i)
        {
            var item = m_listbox.Items[i];
            var itemrect = item.RenderRect;
            // Skips rows whose vertical span lies wholly above or below the scrolled viewport.
            if(itemrect.y + itemrect.h < m_listbox.VerticalScrollValue || 
               itemrect.y > m_listbox.VerticalScrollValue + _contentarea.h)
                continue;
            var target = Entries[i];
            // Converts the row position from list space to screen space by adding the content
            // origin and subtracting both scroll offsets.
            var clipped = new rect(_contentarea.x + target.RenderRect.x - m_listbox.HorizontalScrollValue + 1, _contentarea.y + itemrect.y - m_listbox.VerticalScrollValue,
                target.RenderRect.w, itemrect.h, true);
            target.RenderUnderlays(targets, clipped);
        }
        targets.End();
    }
    
    /// <summary>
    /// Only Add and Remove touch the list box, but the empty panel is re-checked for every action.
    /// </summary>
    private void EntriesChanged(object _sender, NotifyCollectionChangedEventArgs _e)
    {
        switch(_e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach(DnDStoryEntry entry in _e.NewItems)
                {
                    StackPanel panel = new StackPanel();
                    panel.StyleName = "dnd_story_panel";
                    var drag = new Image();
                    drag.StyleName = "dnd_story_drag_widget";
                    panel.AddChildGadget(drag);
                    panel.AddChildGadget(entry);
                    // Destroying an entry also destroys its wrapping row, whether the entry was
                    // removed from Entries or destroyed some other way.
                    entry.OnDestroyed.DoEveryTime((GUIBase _c) =>
                    {
                        if(!panel.Destroyed) panel.Destroy();
                    });
                    
                    m_listbox.AddListItem(panel, _e.NewStartingIndex);
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach(DnDStoryEntry entry in _e.OldItems)
                {
                    entry.Destroy();
                }
                break;
        }

        if(m_emptyPanel != null)
        {
            CheckEmptyPanel();
        }
    }

    /// <summary>
    /// Writes a Story element only when the list is scrolled, so an unscrolled list leaves no trace
    /// in the layout.
    /// </summary>
    public void SaveLayout(XmlDocument _document, XmlElement _layoutNode)
    {
        if(m_listbox.VerticalScrollValue != 0)
        {
            XmlElement root = _document.CreateElement("Story");
            _layoutNode.AppendChild(root);
            root.SetAttribute("vertical_scroll", m_listbox.VerticalScrollValue.ToString(CultureInfo.InvariantCulture));
        }
    }
    /// <summary>
    /// A missing node, no attributes, or a value that fails to parse leaves the scroll position
    /// unchanged; the value is parsed with the invariant culture to match SaveLayout.
    /// </summary>
    public void LoadLayout(XmlNode _selectSingleNode)
    {
        if(_selectSingleNode == null)
            return;
        if(_selectSingleNode.Attributes == null)
            return;
        XmlAttribute attr = _selectSingleNode.Attributes["vertical_scroll"];
        if(attr != null)
        {
            if(float.TryParse(attr.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
                m_listbox.Scroll(eGUIDirection.Up, value);
        }
    }

    public readonly ObservableCollection<DnDStoryEntry> Entries = new ObservableCollection<DnDStoryEntry>();
    
    private ListBox m_listbox;
    private DnDModule m_module;
    private GUIBase m_emptyPanel;
    
    public override void Destroy()
    {
        base.Destroy();
        Entries.CollectionChanged -= EntriesChanged;
    }
}

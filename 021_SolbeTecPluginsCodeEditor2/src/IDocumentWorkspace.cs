/*
 * Describes a document workspace: its tab, navigation, document windows, current resource and
 * focus state, weak events for active-panel and resource changes, and methods to add, remove,
 * reset and find layout panels.
 */
using System.Collections.Generic;

using static SolbeTec.Plugins.CodeEditor2.GUI.DocumentWorkspace;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;


namespace SolbeTec.Plugins.CodeEditor2;

public interface IDocumentWorkspace
{
    TabItem WorkspaceTab { get; }

    DocumentWindow_Navigation Navigation { get; }

    List<DocumentWindow> Windows{ get; }

    ResourceBase Resource { get; }

    bool Focused { get; }

    /// <summary>
    /// The weak-event structs are returned by ref, so subscribing changes the stored struct rather
    /// than a copy.
    /// </summary>
    ref WeakEventStruct<OnActivePanelChangedDel> OnActivePanelChanged { get;  }

    ref WeakEventStruct<OnResourceChangedDel> OnResourceChanged { get; }

    GridSplitter AddPanel(GUIBase gadget, eGUIDirection direction, int originCol = -1, int originRow = -1);

    void RemovePanel(GUIBase gadget);

    void ResetLayout();

    GUIBase FindGadget(string layoutid, bool rescurse);
}

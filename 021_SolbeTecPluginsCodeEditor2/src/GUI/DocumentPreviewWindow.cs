/*
 * Provides a minimal document workspace holding a single DocumentWindow, so that one text document
 * can be shown inside another gadget. The constructor checks that the asset provides text, builds
 * the frame, opens the panel for the sub-asset and gives it focus. Layout operations such as
 * adding, removing and resetting panels do nothing, and tab and navigation lookups return null.
 * Focused always reports true. Document exposes the active panel's document only while that panel
 * is a TextEditorPanel.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    public sealed class DocumentPreviewWindow : GUIBase, IDocumentWorkspace
    {
        /// <summary>
        /// Created once in the constructor, and the only window this workspace ever has.
        /// </summary>
        private readonly DocumentWindow documentFrame;

        public TabItem WorkspaceTab
        {
            get { return null; }
        }

        public ResourceBase Resource { get; }
        public List<DocumentWindow> Windows { get; }

        public DocumentWindow_Navigation Navigation
        {
            get { return null; }
        }

        public bool Focused
        {
            get { return true; }
        }

        public ref WeakEventStruct<DocumentWorkspace.OnActivePanelChangedDel> OnActivePanelChanged => ref m_OnActivePanelChanged;
        private WeakEventStruct<DocumentWorkspace.OnActivePanelChangedDel> m_OnActivePanelChanged =
            new WeakEventStruct<DocumentWorkspace.OnActivePanelChangedDel>();

        public ref WeakEventStruct<DocumentWorkspace.OnResourceChangedDel> OnResourceChanged => ref m_OnResourceChanged;
        private WeakEventStruct<DocumentWorkspace.OnResourceChangedDel> m_OnResourceChanged =
            new WeakEventStruct<DocumentWorkspace.OnResourceChangedDel>();

        public Document Document
        {
            // Null when the active panel is missing or is not a text editor.
            get { return (documentFrame.ActivePanel as TextEditorPanel)?.Document; }
        }

        public DocumentPreviewWindow(ResourceBase asset, ResourceBase subAsset)
        {
            if (asset == null)
                throw new ArgumentNullException(nameof(asset));

            if (subAsset == null)
                throw new ArgumentNullException(nameof(subAsset));

            // The asset must implement IProvideText; the sub-asset is only checked for null.
            if (!(asset is IProvideText))
                throw new ArgumentException("Expected IProvideText");

            Resource = asset;

            documentFrame = new DocumentWindow(this);
            // Turns off the language dropdown only when the second scroll bar is the text editor's
            // horizontal bar; otherwise it is left as it is.
            if (documentFrame.ScrollPanel.ScrollBars[1] is TextEditorPanelHorizontalScrollBar horizontalScrollBar)
                horizontalScrollBar.LanguageDropdownEnabled = false;
            AddChildGadget(documentFrame);

            // Opening the panel goes through the frame's own lookup for the sub-asset, and the
            // result is then focused.
            GUIBase textPanel = GetPanelForAsset<GUIBase>(subAsset);
            IDE.WindowManager.SetFocus(textPanel);

            Windows = new List<DocumentWindow>() { documentFrame };
        }

        public T GetPanelForAsset<T>(ResourceBase asset) where T : GUIBase
        {
            return documentFrame.GetPanelForAsset<T>(asset);
        }

        /// <summary>
        /// Returns null instead of a splitter, so callers cannot add panels here.
        /// </summary>
        public GridSplitter AddPanel(GUIBase gadget, eGUIDirection direction, int originCol = -1, int originRow = -1)
        {
            return null;
        }

        public void RemovePanel(GUIBase panel)
        {

        }

        public void ResetLayout() { }
    }
}

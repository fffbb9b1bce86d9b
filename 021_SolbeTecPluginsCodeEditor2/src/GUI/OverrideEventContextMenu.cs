/*
 * Builds the right-click menu for an event's code panel, with three actions: open the parent
 * object's version of the event, inherit it, or override it. The constructor wires the entries and
 * greys out inherit and override when the window's object is from another project or is a ghost.
 * Inherit and override both go through AddNewEvent and differ only in a flag. AddNewEvent either
 * focuses the object's existing matching event or, through a language dialog, adds a new one with
 * default content.
 */
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    public sealed class OverrideEventContextMenu
    {
        /// <summary>
        /// Anchors the menu and the dialog, and is treated as the current text editor when jumping
        /// to the parent.
        /// </summary>
        private readonly GUIBase focusGadget;
        private readonly ResourceBase asset;
        private readonly DocumentWindow window;       

        private readonly ContextMenu menu;

        public OverrideEventContextMenu(ResourceBase asset, GUIBase focusGadget, DocumentWindow window)
        {
            this.asset = asset;
            this.focusGadget = focusGadget;
            this.window = window;

            menu = new ContextMenu();

            menu.AddLocalisedEntry("ObjectEditor_OpenParentObject", new ButtonClick(ContextMenu_OpenParentEvent));
            // Inherit and override entries are kept in locals so the check below can disable them.
            MenuEntry inheritEvent = menu.AddLocalisedEntry("ObjectEditor_InheritParentEvent", new ButtonClick(ContextMenu_InheritParentEvent));
            MenuEntry overrideEvent = menu.AddLocalisedEntry("ObjectEditor_OverrideParentEvent", new ButtonClick(ContextMenu_OverrideParentEvent));

            // Handle displaying menu only when its valid
            GMObject obj = window?.Resource as GMObject;
            // Runs only when the window's resource is a GMObject, so a null window or a non-object
            // resource leaves both entries active.
            if (obj != null && (obj.project != ProjectInfo.Current || obj.IsGhost()))
            {
                inheritEvent.Active = false;
                overrideEvent.Active = false;
            }
        }

        public void ActivateMenuAtDesktopPos(int posX, int posY)
        {
            menu.ActivateMenuAtDesktopPos(posX, posY, focusGadget, false);
        }

        public void ActivateMenuAtGadgetPos()
        {
            menu.ActivateMenuAtGadgetPos(focusGadget, true);
        }

        public void ActivateMenuAtMousePos()
        {
            menu.ActivateMenuAtMousePos(focusGadget, false);
        }

        private void ContextMenu_OpenParentEvent()
        {
            GMEvent asset_gmEvent = asset as GMEvent;
            // Needs an event whose parent is a GMObject, otherwise there is nothing to open.
            if (asset_gmEvent == null || asset_gmEvent.parent as GMObject == null)
            {
                return;
            }
            // This piece of code is meant to store the cursor position in the current script before going to the new code
            TextEditorPanel currentScript = focusGadget as TextEditorPanel;
            // Records the current cursor before focus moves away.
            currentScript?.Cursor.PushHistory();

            // Open the parent's event code, if it's not already open, and push the panel's cursor position onto its history
            TextEditorPanel gmScriptEditPanel = DocumentWorkspaceManager.OpenExistingOrNew((GMObject)asset_gmEvent.parent)?.GetPanelForAsset<TextEditorPanel>(asset_gmEvent);
            gmScriptEditPanel?.Cursor.PushHistory();

            IDE.WindowManager.SetFocus(gmScriptEditPanel, true);
        }

        private void ContextMenu_InheritParentEvent()
        {
            GMEvent gmEvent = asset as GMEvent;
            if (gmEvent == null)
            {
                return;
            }
            // Passing true asks for the inheriting default content.
            AddNewEvent(gmEvent.eventType, gmEvent.eventNum, gmEvent.collisionObjectId, true);
        }

        private void ContextMenu_OverrideParentEvent()
        {
            GMEvent gmEvent = asset as GMEvent;
            if (gmEvent == null)
            {
                return;
            }
            AddNewEvent(gmEvent.eventType, gmEvent.eventNum, gmEvent.collisionObjectId, false);
        }

        /// <summary>
        /// The first two parameters receive the event's type and number.
        /// </summary>
        private void AddNewEvent(int nEventNum, int nSubEvent, GMObject collisionObject, bool inheritEvent)
        {
            GMObject gmObject = window.Resource as GMObject;
            if (gmObject == null)
            {
                return;
            }

            // Searches the window's object, not the event's parent, so an event that already
            // exists is focused instead of being added again.
            GMEvent gmEvent = gmObject.FindEvent(nEventNum, nSubEvent, collisionObject);
            if (gmEvent != null)
            {
                // Event already exists
                TextEditorPanel scriptEditPanel = window.GetPanelForAsset<TextEditorPanel>(gmEvent);
                IDE.WindowManager.SetFocus(scriptEditPanel, true);
            }
            else
            {                
                // The event is added only inside the callback given to the dialog.
                ScriptLangSelect.ShowDialog(() =>
                {
                    string content = GMObject.GetDefaultEventContent(inheritEvent);
                    gmObject.AddNewEvent(nEventNum, nSubEvent, collisionObject, null, content);

                    // Refreshes so the newly added event shows in the window.
                    window.RefreshView(false);

                }, null, focusGadget, false);
            }
        }
    }
}

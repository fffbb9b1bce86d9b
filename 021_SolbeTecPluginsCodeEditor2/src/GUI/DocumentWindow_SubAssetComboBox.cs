/*
 * Lists the document links of a workspace's resource as rows in a drop-down, and moves focus and
 * scroll to the matching editor panel when a row is picked. UpdateItems rebuilds every row from
 * the resource's DocumentLinks and keeps the previous selection by resource identity. It runs at
 * construction, when the workspace resource changes, and when watched properties change.
 * DocumentWindow_OnResourceChanged moves the property watchers from the old resource to the new
 * one, and Destroy removes them. A suppress flag shared by UpdateItems, the active-panel handler
 * and the selection handler lets the display follow the editor without stealing focus.
 */
using System.Collections.Generic;
using System.Linq;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using static SolbeTec.Resources.CodePublisher2;
using JetBrains.Annotations;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    public sealed class DocumentWindow_SubAssetComboBox : ComboBox
    {
        /// <summary>
        /// A row in the list with four columns: column 0 holds the caption, column 1 the optional
        /// code description label, and column 3 the inherited-event icon and the delete button that
        /// appears on hover.
        /// </summary>
        public sealed class ItemControl : Grid
        {
            private readonly DocumentWorkspace workspace;

            public DocumentLink DocumentLink { get; }

            private readonly Button btnDelete;
            private readonly Image eventInheritedImage;
            /// <summary>
            /// 0 means no inherited event matches. 1 means the event belongs to the workspace's own
            /// object while a parent also defines it (overridden). 2 means the shown event comes
            /// from a parent. The combo box reads this to drive its override button.
            /// </summary>
            public int InheritedEventType { get; }

            //constructor
            public ItemControl([NotNull] DocumentWorkspace workspace, [NotNull] DocumentLink documentLink) : base(4, 1, "grid_container")
            {
                this.workspace = workspace ?? throw new System.ArgumentNullException(nameof(workspace));

                DocumentLink = documentLink ?? throw new System.ArgumentNullException(nameof(documentLink));
                Height = GUIMeasurement.DpiPixels(19);

                GridResizeMode = eGridResizeMode.Pad;
                GridColumnLayout[0] = new GridLayout(1.0f, eGridLayoutMode.Star);
                GridColumnLayout[1] = new GridLayout(1.0f, eGridLayoutMode.Star);
                GridColumnLayout[2] = new GridLayout(1.0f, eGridLayoutMode.Auto);
                // This column starts at 32 pixels and is widened to 64 when the inherited icon is
                // present, so the icon and the hover delete button both fit.
                GridColumnLayout[3] = new GridLayout(32.0f, eGridLayoutMode.Pixels);
                GridRowLayout[0] = new GridLayout(19.0f, eGridLayoutMode.Pixels);

                GMEvent gmEvent = documentLink.Resource as GMEvent;
                GMObject gmObject = workspace.Resource as GMObject;

                //NOTE: label can contain nested icon images, which is why it's wrapped in a Grid and this label is the first item added (so that it retains render order over the next label)
                string name = Language.GetString(documentLink.Name, documentLink.NameArguments);
                // The description label is added only for non-DnD events shown in an object
                // workspace.
                if (gmEvent != null && gmObject != null && !gmEvent.isDnD)
                {
                    Label label = new Label { Left = GUIMeasurement.ZeroDpiPixels };
                    this[1, 0].AddChildGadget(label);
                    Driver.HookCodeDescription(label, gmObject, gmEvent, this);
                }

                IconLabel caption = new IconLabel
                {
                    Caption = name,
                    FontImagePath = documentLink.IconPath,
                    Height = GUIMeasurement.DpiPixels(19),
                    Width = GUIMeasurement.Percentage(100),
                    MarginLeft = GUIMeasurement.DpiPixels(5),
                    Top = GUIMeasurement.DpiPixels(0),
                };
                this[0, 0].AddChildGadget(caption);

                // A non-null result means some ancestor of the object defines the same event. Only
                // then is the inheritance icon built.
                if (gmEvent != null && gmObject != null && gmObject.FindInheritedEvent(gmEvent, out _) != null)
                {
                    // Example: if the object itself owns the event and its parent also has one,
                    // the event's parent is the workspace resource, so is_overridden is true and
                    // the type is 1.
                    bool is_overridden = gmEvent.parent == workspace.Resource;
                    eventInheritedImage = new Image
                    {
                        ImagePath = FileAPIPath.Combine("Images", "MenuIcons", is_overridden ? "icon_IDE_overridden.png" : "icon_IDE_parent.png"),
                        ImageFlags = eImageFlags.CenterH | eImageFlags.CenterV | eImageFlags.KeepAspect,
                        Height = GUIMeasurement.DpiPixels(13),
                        Width = GUIMeasurement.Percentage(100),
                        Right = GUIMeasurement.DpiPixels(-17),
                        HandleMouseEvents = false,
                    };
                    this[3, 0].AddChildGadget(eventInheritedImage);
                    GridColumnLayout[3] = GridColumnLayout[3].WithValue(32.0f + 32.0f);

                    InheritedEventType = is_overridden ? 1 : 2;

                    // Overridden rows are drawn white and parent-only rows gray. The caption takes
                    // the same colour as the icon.
                    eventInheritedImage.ContentColour = is_overridden ? Colour.White : Colour.Gray;
                    caption.LabelColour = eventInheritedImage.ContentColour;
                }
                else
                {
                    InheritedEventType = 0;
                }

                //delete button
                btnDelete = new Button(eButtonFlags.None, "te2_close_button");
                btnDelete.StyleName = "tab_close_" + btnDelete.StyleName;
                btnDelete.StyleName = "te2_item_close_button";
                btnDelete.Width = GUIMeasurement.DpiPixels(20);
                btnDelete.OnButtonClick.DoEveryTime(DeleteButton_OnClick);

                OnEnter.DoEveryTime(ItemControl_OnMouseEnter);
                OnLeave.DoEveryTime(ItemControl_OnMouseLeave);

                // The button carries the same enter and leave handlers as the row. Moving the
                // pointer from the row onto the button therefore keeps the button, because the
                // leave handler sees the button under the mouse.
                btnDelete.OnEnter.DoEveryTime(ItemControl_OnMouseEnter);
                btnDelete.OnLeave.DoEveryTime(ItemControl_OnMouseLeave);

                GUIFlags |= eGUIFlags.AllowPTFETSelection; //workaround raypick bugger

                //NOTE: disable if !provider.DeleteDocumentCommand.HasElements() instead of hiding
                if (string.IsNullOrEmpty(((IProvideText)workspace.Resource).DeleteDocumentCommand)
                    || (workspace.Resource is GMObject && (documentLink.Resource.parent != workspace.Resource || workspace.Resource.project != ProjectInfo.Current || workspace.Resource.IsGhost()))
                    || workspace.WorkspaceTab.Tag == DocumentWorkspace.DebuggerTag
                    )
                {
                    // A disabled button is never shown, because the enter handler skips it. It is
                    // disabled when the resource has no delete command, when the object's row
                    // belongs to another parent or the resource is from another project or is a
                    // ghost, and in the debugger tab.
                    btnDelete.RequestDisabled = true;
                }
            }

            private void ItemControl_OnMouseEnter(float _mousex, float _mousey, eMouseButtons _buttons)
            {
                // The parent check stops repeated enter events from adding the button twice. The
                // icon shifts from -17 to 7 to make room beside it, and leave restores it.
                if (btnDelete.parent == null && !btnDelete.RequestDisabled)
                {
                    if (eventInheritedImage != null)
                        eventInheritedImage.Right = GUIMeasurement.DpiPixels(7);
                    this[3, 0].AddChildGadget(btnDelete);
                }
            }

            private void ItemControl_OnMouseLeave(float _mousex, float _mousey, eMouseButtons _buttons)
            {
                GUIBase mouse_over = IDE.WindowManager.GetMouseOverGadget();
                // Leaving the row for its own button, or the reverse, keeps the button. A disabled
                // button was never added, so there is nothing to remove.
                if (mouse_over != btnDelete && mouse_over != this && !btnDelete.RequestDisabled)
                {
                    btnDelete.RemoveFromParent();
                    if (eventInheritedImage != null)
                        eventInheritedImage.Right = GUIMeasurement.DpiPixels(-17);
                }
            }

            private void DeleteButton_OnClick()
            {
                IProvideText ipt = (IProvideText)workspace.Resource;
                // The command can be empty, so this is checked again at click time. The row's
                // linked resource is passed as the command argument.
                if (string.IsNullOrEmpty(ipt.DeleteDocumentCommand))
                    return;

                Command.execute(ipt.DeleteDocumentCommand, DocumentLink.Resource);
            }
        }

        /// <summary>
        /// Shows the inheritance icon for the selected row. It is enabled only while the selection
        /// is an inherited or overridden row.
        /// </summary>
        private readonly FlowGadget overrideFlowGadget;

        /// <summary>
        /// Covers the right end of the bar behind the buttons. Its width is the sum computed in
        /// UpdateBackplateWidth, and its right edge is aligned with the add button.
        /// </summary>
        private readonly GUIBase backplateGadget;

        public FlowGadget AddFlowGadget { get; }

        [NotNull] public DocumentWorkspace Workspace { get; }

        /// <summary>
        /// Maps each document resource to its last vertical scroll value. It is created on first
        /// use and used only in single-document mode.
        /// </summary>
        private Dictionary<ResourceBase, float> vscrollOffsets; //could move to DocumentWorkspace...


        /// <summary>
        /// Builds the gadgets first and fills the rows, then subscribes. Finally it calls both
        /// workspace handlers directly so the selection, icons and resource watchers match the
        /// current state from the start.
        /// </summary>
        public DocumentWindow_SubAssetComboBox([NotNull] DocumentWorkspace workspace)
        {
            this.Workspace = workspace ?? throw new System.ArgumentNullException(nameof(workspace));
            StyleName = "texteditor2_combobox_panel";
            DropDownSelectorStyle = "texteditor2_dropdown_selector";

            //we want selecting item in list not to show a highlight colour while list remains open, artist says
            SelectionListBox.HighlightColour = Colour.Transparent;

            Width = GUIMeasurement.Percentage(100);
            Height = GUIMeasurement.DpiPixels(22);
            

            //cover end of toggle button, whitespace and close button (to prevent dragging)
            backplateGadget = new GUIBase("backplate");
            backplateGadget.Width = GUIMeasurement.ZeroDpiPixels; //this will be shifted to as much of the end of the browser gadget we need to cover
            backplateGadget.Height = GUIMeasurement.Percentage(100);
            backplateGadget.ContentColour = ContentColour;
            backplateGadget.Top = GUIMeasurement.ZeroDpiPixels;
            backplateGadget.HandleMouseEvents = false;
            backplateGadget.OnRender.DoEveryTime(backplateGadget.RenderContent);

            AddFlowGadget = new FlowGadget("dropDownAddButton");
            AddFlowGadget.StyleName = "disable_mouse_on_deactivate";
            AddFlowGadget.StyleName = "dropdown_add_button";
            backplateGadget.Right = AddFlowGadget.Right;
            Image addButtonIcon = new Image();
            addButtonIcon.StyleName = "dropdown_add_button_icon";
            addButtonIcon.HandleMouseEvents = false;
            AddFlowGadget.AddChildGadget(addButtonIcon, -1);
            // A mouse press creates a document at once. Enter does the same only when the list is
            // closed and the box is not deactivated.
            AddFlowGadget.OnMouseDown.DoEveryTime((mx, my, buttons) => OnAddButtonInvoked());
            AddFlowGadget.OnFlowInputAccept.DoEveryTime(ToggleListBoxVisibility);
            AddFlowGadget.OnKeyDown.DoEveryTime((key, scanCode, modifiers, repeat) =>
            {
                if (key == Key.Enter && !ListVisible && !Deactivated)
                {
                    OnAddButtonInvoked();
                }
                // The key handler always returns false whatever key was pressed.
                return false;
            });

            overrideFlowGadget = new FlowGadget("dropDownOverrideButton");
            overrideFlowGadget.StyleName = "disable_mouse_on_deactivate";
            overrideFlowGadget.Right = GUIMeasurement.DpiPixels(43);
            overrideFlowGadget.Top = GUIMeasurement.NativePixels(0);
            overrideFlowGadget.Width = GUIMeasurement.DpiPixels(20);
            overrideFlowGadget.Height = GUIMeasurement.Percentage(100);
            // The button starts disabled. The selection handler enables it once an inherited or
            // overridden row is chosen.
            overrideFlowGadget.RequestDisabled = true;
            overrideFlowGadget.OnMouseDown.DoEveryTime((a, b, c) =>
            {
                // Only a parent-only event (type 2) opens the override menu. Clicking on an
                // overridden row does nothing.
                if (DisplayGadget is ItemControl item && item.InheritedEventType == 2)
                {
                    var menu = new OverrideEventContextMenu(item.DocumentLink.Resource, overrideFlowGadget, Workspace.ActiveWindow);
                    menu.ActivateMenuAtGadgetPos();
                }
            });

            // The backplate is added before both buttons.
            AddGadget(backplateGadget);

            AddGadget(overrideFlowGadget);

            AddGadget(AddFlowGadget);


            // The item list is filled before the handlers are subscribed.
            UpdateItems();

            //NOTE: these are persisted between document closings, which is why they can't unsubscribe, they're unsubscribed in ::Destroy()
            Workspace.OnResourceChanged.DoEveryTime(DocumentWindow_OnResourceChanged);
            Workspace.OnActivePanelChanged.DoEveryTime(DocumentWindow_OnActivePanelChanged);

            OnSelectionChange.DoEveryTime(SubAssetComboBox_OnSelectionChanged);

            DocumentWindow_OnActivePanelChanged(Workspace.ActivePanel, null);
            // Passing a null old resource means no watcher is removed. The current resource's
            // watchers are started and the rows are built a second time.
            DocumentWindow_OnResourceChanged(Workspace.Resource, null);
        }


        /// <summary>
        /// Sums the widths of the visible buttons plus 2 pixels each. Example: with only a 20-pixel
        /// add button the width is 22. If the selected row is also inherited and the override
        /// button is 20 pixels, the width is 44. Each button is updated early so its layout width
        /// can be read.
        /// </summary>
        private void UpdateBackplateWidth()
        {
            float totalWidth = 0;

            if (!AddFlowGadget.RequestDisabled)
            {
                EarlyUpdateGadget(AddFlowGadget, false, true);
                rect area = AddFlowGadget.Layout.GetRelativeAreaRect(1);
                totalWidth += area.w;
                totalWidth += 2;
            }

            if (DisplayGadget is ItemControl item && item.InheritedEventType != 0)
            {
                EarlyUpdateGadget(overrideFlowGadget, false, true);
                rect area = overrideFlowGadget.Layout.GetRelativeAreaRect(1);
                totalWidth += area.w;
                totalWidth += 2;
            }

            backplateGadget.Width = GUIMeasurement.NativePixels(totalWidth);
        }

        /// <summary>
        /// Removes the subscriptions made in the constructor. Only the current resource's watchers
        /// are stopped here, because older resources were unhooked when the resource changed.
        /// </summary>
        public override void Destroy()
        {
            Workspace.OnResourceChanged.Remove(DocumentWindow_OnResourceChanged);
            Workspace.OnActivePanelChanged.Remove(DocumentWindow_OnActivePanelChanged);

            OnSelectionChange.Remove(SubAssetComboBox_OnSelectionChanged);

            if (Workspace.Resource is IProvideText ipt0)
            {
                Workspace.Resource.StopWatchingForChange(Resource_OnPropertyChanged, ipt0.DocumentLinksSourceProperty);

                if (Workspace.Resource is GMObject gmo)
                    gmo.StopWatchingForChange(HACK_OnGMObjectChanged);
                else if (Workspace.Resource is GMRoom room)
                {
                    ProjectInfo.Current.StopWatchingForChange(HACK_OnGMRoomChanged, "name");
                    room.StopWatchingForChange(HACK_OnGMRoomChanged);
                }
            }

            base.Destroy();
        }

        public void ShowCreateDocument(GUIBase focusParent = null)
        {
            OnAddButtonInvoked(focusParent);
        }

        /// <summary>
        /// Remembers the selected link, clears all rows and builds a new ItemControl per link. The
        /// old selection is matched by resource reference because the rows are new objects. If
        /// there is no match, it falls back to the first row, or null when there are no links.
        /// </summary>
        public void UpdateItems()
        {
            DocumentLink wasSelection = DisplayGadget?.Tag as DocumentLink;

            RemoveAllItems(true); //gets rid of scrollbar value memory

            if (Workspace.Resource is IProvideText ipt)
            {
                // Add is disabled without a create command, in the debugger tab, for resources of
                // another project, and for ghosts.
                AddFlowGadget.RequestDisabled = ipt.CreateNewDocumentCommand == null || Workspace.WorkspaceTab.Tag == DocumentWorkspace.DebuggerTag || (Workspace.Resource.project != ProjectInfo.Current || Workspace.Resource.IsGhost()); //hide on datafiles from other projects (project file uses it)

                GUIBase reSelect = null;
                foreach (var item in ipt.DocumentLinks)
                {
                    ItemControl itemGadget = new ItemControl(Workspace, item)
                    {
                        Tag = item
                    };
                    AddItem(itemGadget);

                    if (wasSelection != null && (ReferenceEquals(item.Resource, wasSelection.Resource)))
                    {
                        reSelect = itemGadget;
                    }
                }

                if (reSelect == null)
                {
                    reSelect = SelectionListBox.Items.FirstOrDefault();
                }

                // With the flag set, any selection handler run here only refreshes the override
                // and read-only icons and returns before focus or scroll moves.
                SubAssetComboBox_OnSelectionChanged_suppress = true;
                SelectionListBox.SelectSingleGadget(reSelect);
                SubAssetComboBox_OnSelectionChanged_suppress = false;

                UpdateBackplateWidth();

                DirtyLayout();
                RequireRender = true;
            }
            else
            {
                // For resources without text documents the button stays enabled, but
                // OnAddButtonInvoked returns early because there is no IProvideText.
                AddFlowGadget.RequestDisabled = false;
            }
        }

        private void OnAddButtonInvoked(GUIBase focusParent = null)
        {
            if (!(Workspace.Resource is IProvideText ipt) || ipt.CreateNewDocumentCommand == null)
                return;

            // Uses the add button as focus parent while it is still a child of this box. After
            // SetListBoxMode removes it, the box itself is used.
            focusParent = focusParent ?? (AddFlowGadget.parent == this ? AddFlowGadget : this);
            Command.execute(ipt.CreateNewDocumentCommand, Workspace.Resource, focusParent);
        }

        private void Resource_OnPropertyChanged(object sender, string property)
        {
            UpdateItems();
        }
        
        private void DocumentWindow_OnResourceChanged(ResourceBase newResource, ResourceBase oldResource)
        {
            // The old resource is unhooked before the rebuild and the new one is hooked after it.
            // Rooms also watch the current project's "name" property, and their handler rebuilds
            // only on "name".
            if (oldResource is IProvideText ipt2)
            {
                oldResource.StopWatchingForChange(Resource_OnPropertyChanged, ipt2.DocumentLinksSourceProperty);

                if (oldResource is GMObject oldObj)
                    oldObj.StopWatchingForChange(HACK_OnGMObjectChanged);
                else if (oldResource is GMRoom oldRoom)
                {
                    ProjectInfo.Current.StopWatchingForChange(HACK_OnGMRoomChanged, "name");
                    oldRoom.StopWatchingForChange(HACK_OnGMRoomChanged);
                }
            }

            UpdateItems();
            
            if (newResource is IProvideText ipt3)
            {
                newResource.StartWatchingForChange(Resource_OnPropertyChanged, ipt3.DocumentLinksSourceProperty);

                if (newResource is GMObject newObj)
                    newObj.StartWatchingForChange(HACK_OnGMObjectChanged);
                else if (newResource is GMRoom newRoom)
                {
                    ProjectInfo.Current.StartWatchingForChange(HACK_OnGMRoomChanged, "name");
                    newRoom.StartWatchingForChange(HACK_OnGMRoomChanged);
                }
            }
        }

        private void HACK_OnGMRoomChanged(object _sender, string _propertyName)
        {
            if (_propertyName == "name")
            {
                UpdateItems();
            }
        }

        /// <summary>
        /// A direct parent change rebuilds the rows. For nested paths, only those ending in
        /// ".eventList" or ".parentObjectId" rebuild. Example: "parentObjectId.eventList" rebuilds,
        /// while "parentObjectId.name" does not.
        /// </summary>
        private void HACK_OnGMObjectChanged(object _sender, string _propertyName)
        {
            if (_propertyName == "parentObjectId")
            {
                UpdateItems();
            }
            else if (_propertyName.StartsWith("parentObjectId"))
            {
                if (_propertyName.EndsWith(".eventList") || _propertyName.EndsWith(".parentObjectId"))
                    UpdateItems();
            }
        }

        /// <summary>
        /// Shows the row whose link resource equals the new panel's tag, or no row if none matches.
        /// The active gadget is saved and refocused if showing the row moved focus. The flag keeps
        /// the selection handler from moving focus itself.
        /// </summary>
        void DocumentWindow_OnActivePanelChanged(GUIBase newFocus, GUIBase oldFocus)
        {
            if (newFocus == null)
                return;

            //show our new selection, but remain focused
            GUIBase current = IDE.WindowManager.ActiveGadget;
            SubAssetComboBox_OnSelectionChanged_suppress = true;
            SetDisplayGadget(SelectionListBox.Items.FirstOrDefault(x => x.Tag is DocumentLink link && link.Resource.Equals(newFocus.Tag)));
            UpdateBackplateWidth();
            DirtyLayout();
            RequireRender = true;
            if (IDE.WindowManager.ActiveGadget != current)
            {
                IDE.WindowManager.SetFocus(current);
            }
            SubAssetComboBox_OnSelectionChanged_suppress = false;
        }

        /// <summary>
        /// Set while the selection changes from code, so the handler updates only the icons.
        /// </summary>
        private bool SubAssetComboBox_OnSelectionChanged_suppress;
        private void SubAssetComboBox_OnSelectionChanged(GUIBase selection)
        {
            // Rows without a DocumentLink tag, and a null selection, are ignored.
            if (!(selection?.Tag is DocumentLink link))
                return;

            // The icon is rebuilt each time: old children are removed first so only one image
            // remains. Here overridden is gray and parent-only is white. In single-document mode
            // the tab shows the read-only icon for parent-only events.
            if (selection is ItemControl item && item.InheritedEventType != 0)
            {
                while (overrideFlowGadget.ChildGadgets.Count > 0)
                    overrideFlowGadget.RemoveGadget(overrideFlowGadget.ChildGadgets[0]);

                bool is_overridden = item.InheritedEventType == 1;
                Image overrideImage = new Image()
                {
                    ImagePath = FileAPIPath.Combine("Images", "MenuIcons", is_overridden ? "icon_IDE_overridden.png" : "icon_IDE_parent.png"),
                    ImageFlags = eImageFlags.CenterH | eImageFlags.CenterV | eImageFlags.KeepAspect,
                    Height = GUIMeasurement.DpiPixels(13),
                    Width = GUIMeasurement.Percentage(100),
                    Right = GUIMeasurement.DpiPixels(0),
                    ContentColour = is_overridden ? Colour.Gray : Colour.White,
                    HandleMouseEvents = false,
                };
                overrideFlowGadget.AddChildGadget(overrideImage);
                overrideFlowGadget.RequestDisabled = false;

                if (!TextEditorPanel.Options.MultiDocumentMode)
                {
                    Workspace.WorkspaceTab.EnableReadOnlyIcon(!is_overridden);
                }
            }
            else
            {
                overrideFlowGadget.RequestDisabled = true;
                Workspace.WorkspaceTab.EnableReadOnlyIcon(false);
            }

            if (SubAssetComboBox_OnSelectionChanged_suppress)
            {
                return;
            }

            // In multi-document mode only the active window is used, and the loop stops after the
            // first window with a matching panel. Otherwise, each window with a panel for the
            // asset gets focus and its scroll restored.
            foreach (DocumentWindow w in Workspace.Windows)
            {
                if (TextEditorPanel.Options.MultiDocumentMode && w != Workspace.ActiveWindow)
                    continue;

                GUIBase panel = w.GetPanelForAsset<GUIBase>(link.Resource);
                if (panel == null)
                    continue;

                GUIBase wasPanel = Workspace.ActivePanel;
                IDE.WindowManager.SetFocus(panel);

                if (TextEditorPanel.Options.MultiDocumentMode)
                {
                    //scroll to asset title (accounting for comments), not to syntax panel
                    GUIBase title = panel;
                    // Walks up the parents to the nearest folding panel, the section holding the
                    // asset's title.
                    while (title != null && !(title is DocumentWindow_FoldingPanel))
                        title = title.parent;
                    if (title != null)
                        Workspace.ActiveWindow.ScrollTo(title);
                }
                else
                {
                    //save scroll for previous, set scroll to last for new
                    vscrollOffsets = vscrollOffsets ?? new Dictionary<ResourceBase, float>();
                    // Saves the outgoing editor's scroll under its document resource, then
                    // restores the incoming asset's saved value. Example: leaving one document at
                    // 350 stores 350. Opening one never seen before gives 0, and returning to the
                    // first restores 350.
                    if (wasPanel is TextEditorPanel tep)
                        vscrollOffsets[tep.Document.Link.Resource] = Workspace.ActiveWindow.ScrollPanel.VerticalScrollValue;
                    float scroll = vscrollOffsets.GetValueOrDefault(link.Resource, 0f);
                    Workspace.ActiveWindow.ScrollPanel.VerticalScrollValue = scroll;
                }

                if (TextEditorPanel.Options.MultiDocumentMode)
                    break;
            }
        }

        public void ToggleDropdown()
        {
            ToggleListBoxVisibility();
        }

        /// <summary>
        /// Removes every gadget, including the backplate and both buttons, and shows the selection
        /// list in their place at full height.
        /// </summary>
        public void SetListBoxMode()
        {
            while (Gadgets.Count > 0)
                RemoveGadget(Gadgets[0]);
            AddGadget(SelectionListBox);
            Height = GUIMeasurement.Percentage(100);
        }
    }
}

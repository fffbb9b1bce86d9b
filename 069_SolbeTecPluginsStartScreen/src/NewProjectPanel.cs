/*
 * Drives the start screen's new-project page. The user picks a template type (game, live wallpaper
 * or game strip), then a template, then a project name and location. Each type's button list holds
 * a blank project, the official templates from ProjectTemplateManager and user templates scanned
 * from disk. Hovering previews a type or template in the right-hand cell until a template is
 * clicked; after that, previews stop and the name and location panel appears. Go validates the
 * path, creates the project folder and imports the archive: blank and user templates straight
 * away, official templates after a download if needed. Call Init before each showing and Destroy
 * when finished.
 */
using Core.CoreOS;
using Core.CoreOS.Input;
using SIO = System.IO;
using SOS = Core.CoreOS.System;
using System;
using Core.CoreOS.FileAPI;
using System.Collections.Generic;
using SolbeTec.GUI.Styles;
using SolbeTec.GUI.Gadgets;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.GUI.Gadgets.Radio;
using SolbeTec.GUI;
using Graphics;
using SolbeTec.FileAPI;
using System.Text;
using static SolbeTec.GUI.Gadgets.Label;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// Owns the gadget tree loaded from the SS_NewProjectFrame3 layout and all selection state for
    /// it. Panels are shown and hidden by toggling RequestDisabled rather than by creating and
    /// destroying gadgets.
    /// </summary>
    class NewProjectPanel
    {
        /// <summary>
        /// First gadget of the loaded layout. Destroy sets it to null, and PopulateTemplates checks
        /// for that and returns early.
        /// </summary>
        public GUIBase RootPanel;

        public IWindowInterface WindowInterface { get; private set; }
        /// <summary>
        /// Raised from the close icon, after any running download has been cancelled and its folder
        /// deleted.
        /// </summary>
        public event Action OnCancel;
        /// <summary>
        /// Raised once ProjectPathHelper accepts the save location, just before DoCreateProject
        /// runs.
        /// </summary>
        public event Action OnGo;
        /// <summary>
        /// Raised at the end of SelectTemplateType, which also runs for the Cancel button and for a
        /// right-click that drops a selected template.
        /// </summary>
        public event Action OnTemplateTypeSelected;
        /// <summary>
        /// Within this class it is raised only from SelectTemplateProject, and only with true.
        /// </summary>
        public event Action<bool> OnTemplateSelect;

        /// <summary>
        /// Display names of templates clicked since the last Init. They are reported, minus the one
        /// finally used, as a comma-separated list in the project-created analytic.
        /// </summary>
        private HashSet<string> m_viewedTemplates = new HashSet<string>();

        /// <summary>
        /// Two fixed slots: index 0 is the project-type tour icon and index 1 is the project-name
        /// icon. ShowTourIcons indexes this array.
        /// </summary>
        private SSTourIcon[] m_tourIcons = new SSTourIcon[2];

        private GUIBase m_blankProjImagePanel;
        private GUIBase m_templateImagePanel;
        private GUIBase m_detailsPanel;

        private GUIBase m_noSelectionPanel;
        private GUIBase m_rhsCell;

        private Grid m_projDetailsContainer;
        private GUIBase m_projButtonsContainer;

        private Label m_templateNameLabel;
        private Image m_templateImage;
        private ScrollPanel m_descScrollPanel;
        private Label m_templateDescLabel;

        private GUIBase m_scriptTypePanel;

        private RadioButton m_gmlRadio;
        private RadioButton m_dndRadio;

        private GUIBase m_projNamePanel;

        private Image m_closeIcon;

        private Grid m_loadingPanel;
        private GUIBase m_templatePanel;

        private StackPanel m_templateStack;
        private ScrollPanel m_newTemplateScrollPanel;
        private ScrollPanel m_templateScrollPanel;

        private StackPanel m_templateTypeStack;

        private ComboBox m_filterCombo;
        private GUIBase m_filterComboOverlay;

        private Label m_titleLabel;

        private Label m_selectTemplateLabel;

        private GUIBase m_offlinePanel;
        /// <summary>
        /// True while the page shows offline mode. In that mode, lists drop templates without a
        /// local file and script radios for missing files are deactivated. SetOffline only acts
        /// when this value changes.
        /// </summary>
        private bool m_bOfflineDisplay;

        private Image m_loadingImage;
        private Label m_loadingLabel;
        private Label m_errorLabel;
        private Button m_loadCancelButton;
        private float m_downloadProgress;

        /// <summary>
        /// Set while a package download is running, and also while an invalid-URL error is shown.
        /// CancelDownload deletes the project folder only when this is set.
        /// </summary>
        private bool m_bDownloading;
        /// <summary>
        /// The URL of the running download, passed back to ProjectTemplateManager.CancelDownload as
        /// its key.
        /// </summary>
        private string m_currentDownloadURL;

        private TextBox m_nameTextbox;
        private FileInputGadget m_locationBrowse;
        private Label m_projNameWarningLabel;

        private Button m_btnCancel;
        private Button m_btnGo;

        // templates
        private ProjectTemplateManager m_demoMan;
        private eTemplateFilter m_templateFilter;
        /// <summary>
        /// Null while the user is browsing. Once set by a click, hover previews stop, the other
        /// template buttons are dimmed, and the name panel is shown.
        /// </summary>
        private ITemplateProject m_selectedTemplate;
        /// <summary>
        /// Full path of the new .yyp file, recorded by OnGoClick. The loaders, the analytics calls
        /// and AddGitDefaults all read it.
        /// </summary>
        private string m_selectedProjectPath;
        /// <summary>
        /// Folder created by DoCreateProject. It is deleted when a template download fails or is
        /// cancelled, so a half-filled project is not left behind.
        /// </summary>
        private string m_projectFolder;

        private List<UserTemplateProject> m_userTemplates = new List<UserTemplateProject>();
        private bool m_bUserTemplatesReady;

        /// <summary>
        /// Set by any value change on the location gadget. Once set, SetActualProjectsLocation
        /// stops overwriting the location when a template is picked.
        /// </summary>
        private bool locationBrowseChangedByUser;

        /// <summary>
        /// Static, so the last script radio chosen is kept across panel instances. GMLVisual stands
        /// for the DnD radio; ShowScriptSelectionRadios uses it as the default when both types are
        /// available.
        /// </summary>
        private static eDefaultScriptType ms_lastSelectedScriptType = eDefaultScriptType.GML;

        /// <summary>
        /// Colour of the box drawn around the template preview image by its OnRender handler.
        /// </summary>
        [CSS("frame_colour", "template frame colour", eCSSMode.Default)]
        public Colour FrameColour { get; set; }

        /// <summary>
        /// Copied into each type button and blank-template button when they are created. A later
        /// change does not reach existing buttons until they are rebuilt.
        /// </summary>
        [CSS("button_up_colour",
             "text/icon colour for new blank button",
             eCSSMode.Default)]
        public Colour NewButtonUpColour { get; set; } = Colour.White;

        /// <summary>
        /// Copied into the type and blank buttons at creation, like NewButtonUpColour.
        /// </summary>
        [CSS("button_down_colour",
             "text/icon colour for new blank button",
             eCSSMode.Default)]
        public Colour NewButtonDownColour { get; set; } = Colour.White;

        private GUIBase m_templateTypePanel;
        private Image m_templateTypeIcon;
        private Label m_templateTypeTitle;
        private Label m_templateTypeDesc;

        private List<SSBlankTemplateButton> m_newProjectButtons = new List<SSBlankTemplateButton>();
        /// <summary>
        /// None means no type has been clicked yet. Hover logic, PopulateTemplates and the Cancel
        /// button all read this to pick the list and the panel to show.
        /// </summary>
        private eTemplateType mSelectedTemplateType = eTemplateType.None;

        /// <summary>
        /// Names of the subfolders found in the chosen location, filled asynchronously by
        /// CheckProjectLocation. UpdateProjNameWarning uses them as a quick clash test.
        /// </summary>
        private List<string> m_projLocationDirectories = new List<string>();
        /// <summary>
        /// Folder that m_projLocationDirectories was read from. It is null after CreateLayout, so
        /// the first check always lists the folder.
        /// </summary>
        private string m_lastScanDir;

        /// <summary>
        /// Limit on the full .yyp path that OnGoClick builds, folder plus name twice plus
        /// extension. A longer path shows a warning and stops project creation.
        /// </summary>
        private const int kMaxProjPathLength = 240;
        /// <summary>
        /// Project names longer than this get a warning while typing and are truncated to this
        /// length by OnGoClick.
        /// </summary>
        private const int kMaxProjNameLength = 80;
        /// <summary>
        /// Static, so it holds the last folder accepted by Go across instances. GetProjectsPath
        /// prefers it while that folder still exists.
        /// </summary>
        private static string m_defaultProjectPath = null;

        /// <summary>
        /// One entry per template type. An entry's position must equal the integer value of its
        /// TemplateType, because GetTemplateTypeInfo, SelectedTemplateTypeInfo and
        /// CreateTemplateButtons index this array by that value. The strings are icon-font names,
        /// localisation keys and a YYZ path relative to the ProjectTemplates folder beside the
        /// executable. A type with a FeatureFlag is listed only when that IDE feature is enabled.
        /// </summary>
        private static TemplateTypeInfo[] s_templateTypes = new[]
        {
            new TemplateTypeInfo {
                Icon = "icon_newblank_template",
                Label = "SS_Template_Game",
                Title = "SS_GameTemplates_Title",
                Description = "SS_GameTemplates_Desc",
                TemplateType = eTemplateType.game,
                BlankButtonCaption = "SSNew_Game_ButtonCaption",
                BlankTitle = "SSNew_Game_Title",
                BlankDescription = "SSNew_Game_Desc",
                YYZFile = "new_blank/new_blank.yyz",
            },
            new TemplateTypeInfo {
                Icon = "icon_new_live_wallpaper",
                Label = "SS_Template_Wallpaper",
                Title = "SS_WallpaperTemplates_Title",
                Description = "SS_WallpaperTemplates_Desc",
                FeatureFlag = "gx_mod_wallpaper",
                TemplateType = eTemplateType.live_wallpaper,
                BlankButtonCaption = "SSNew_Wallpaper_ButtonCaption",
                BlankTitle = "SSNew_Wallpaper_Title",
                BlankDescription = "SSNew_Wallpaper_Desc",
                YYZFile = "new_wallpaper/LiveWallpaperTemplate.yyz",
            },
            new TemplateTypeInfo {
                Icon = "icon_new_game_strip",
                Label = "SS_Template_Gamestrip",
                Title = "SS_GameStrips_Title",
                Description = "SS_GameStrips_Desc",
                FeatureFlag = "gx_mod_gamestrip",
                TemplateType = eTemplateType.game_strip,
                BlankButtonCaption = "SSNew_Gamestrip_ButtonCaption",
                BlankTitle = "SSNew_Gamestrip_Title",
                BlankDescription = "SSNew_Gamestrip_Desc",
                YYZFile = "new_gamestrip/GamestripTemplate.yyz",
            },
        };

        /// <summary>
        /// Static description of one template type: its type-button icon, label and description
        /// keys, and the blank project that heads its template list.
        /// </summary>
        public class TemplateTypeInfo
        {
            public string Icon;
            public string Label;
            public string Title;
            public string Description;
            public string FeatureFlag;
            public eTemplateType TemplateType;
            public string BlankButtonCaption;
            public string BlankTitle;
            public string BlankDescription;
            public string YYZFile;
        }

        /// <summary>
        /// Parses a stored template type name, ignoring case. Null, empty, None and Max all give
        /// game, so an older or damaged value still yields a type with a table entry. For example,
        /// "LIVE_WALLPAPER" gives live_wallpaper, and "" gives game.
        /// </summary>
        public static eTemplateType TemplateTypeFromString(string templateString)
        {
            eTemplateType ret = eTemplateType.game;
            if (!string.IsNullOrEmpty(templateString))
            {
                if (Enum.TryParse(templateString, true, out ret))
                {
                    if (ret == eTemplateType.None ||
                        ret == eTemplateType.Max)
                    {
                        ret = eTemplateType.game;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Inverse of TemplateTypeFromString. It writes the enum name, which the parser accepts
        /// back because it ignores case.
        /// </summary>
        public static string TemplateTypeToString(eTemplateType templateType)
        {
            return templateType.ToString();
        }

        /// <summary>
        /// Removes the given name from the viewed set, which changes the set itself, then joins
        /// what is left with commas. For example, viewed {A, B, C} with B selected returns "A,C" in
        /// HashSet enumeration order. With null nothing is removed.
        /// </summary>
        private string GetViewedTemplateList(string _selectedTemplate)
        {
            if (_selectedTemplate != null)
            {
                m_viewedTemplates.Remove(_selectedTemplate);
            }
            return string.Join(',', m_viewedTemplates);
        }

        /// <summary>
        /// Read from preferences on each access and stamped onto each created project as its
        /// default script type. This is separate from the radio choice.
        /// </summary>
        private eDefaultScriptType DefaultScriptType
        {
            get
            {
                return PreferencesManager.Get<eDefaultScriptType>("cloud.Languages.default_script_pref");
            }
        }

        /// <summary>
        /// Returns DnD only when the DnD radio exists and is selected. Otherwise, including before
        /// the radios are found, it returns GML.
        /// </summary>
        private eProjectScriptType SelectedScriptType
        {
            get
            {
                return (m_dndRadio?.Selected ?? false) ? eProjectScriptType.DnD : eProjectScriptType.GML;
            }
        }



        /// <summary>
        /// Subscribes to template-list updates, which Destroy removes again, and loads the saved
        /// filter. The style is set before CreateLayout, and CreateLayout copies NewButtonUpColour
        /// and NewButtonDownColour into the type buttons it creates.
        /// </summary>
        public NewProjectPanel(IWindowInterface _wi, ProjectTemplateManager _demoMan)
        {
            WindowInterface = _wi;

            m_demoMan = _demoMan;
            m_demoMan.OnTemplatesUpdated.DoEveryTime(OnTemplatesUpdated);

            StyleManager.Set(this, "ss_newprojpanel_style");

            m_templateFilter = PreferencesManager.Get<eTemplateFilter>("cloud.Start Page.TemplateFilterDefault");

            CreateLayout();
        }

        /// <summary>
        /// Template buttons are destroyed on their own because they live in m_templateButtons even
        /// when they are not in the stack. Clearing the events drops the subscribers' handlers.
        /// Afterwards RootPanel is null, so a late template update does nothing.
        /// </summary>
        public void Destroy()
        {
            m_demoMan.OnTemplatesUpdated.Remove(OnTemplatesUpdated);
            DestroyTemplateButtons();
            RootPanel.Destroy();
            RootPanel = null;

            OnCancel = null;
            OnGo = null;
            OnTemplateTypeSelected = null;
            OnTemplateSelect = null;
        }

        /// <summary>
        /// A new list rebuilds every template button and repopulates. Without a new list, only
        /// offline mode repopulates, because offline filtering depends on HasLocalFile, which an
        /// update may have changed.
        /// </summary>
        private void OnTemplatesUpdated(bool _newList)
        {
            if (_newList)
            {
                CreateTemplateButtons();
            }

            if (_newList ||
                m_bOfflineDisplay)
            {
                PopulateTemplates(mSelectedTemplateType);
            }
        }

        /// <summary>
        /// Looks up every named gadget in the layout once and wires its handlers. Most lookups are
        /// used without null checks, so the layout must supply those names. The offline panel,
        /// filter combo and overlay are null-checked here.
        /// </summary>
        private void CreateLayout()
        {
            RootPanel = WindowInterface.CreateLayout("SS_NewProjectFrame3")[0] as GUIBase;

            m_filterCombo = RootPanel.FindGadget<ComboBox>("filter_combo");
            m_filterComboOverlay = RootPanel.FindGadget("filter_combo_fade");

            m_offlinePanel = RootPanel.FindGadget("offline_panel");
            if (m_offlinePanel != null)
            {
                m_offlinePanel.RequestDisabled = true;
            }

            m_templateStack = RootPanel.FindGadget<StackPanel>("template_stack");
            m_newTemplateScrollPanel = RootPanel.FindGadget<ScrollPanel>("new_template_scroll");
            m_templateScrollPanel = RootPanel.FindGadget<ScrollPanel>("template_scroll_panel");
            m_titleLabel = RootPanel.FindGadget<Label>("title_label");
            m_selectTemplateLabel = RootPanel.FindGadget<Label>("select_template_label");

            m_noSelectionPanel = RootPanel.FindGadget("empty_panel");
            m_rhsCell = RootPanel.FindGadget("rhs_cell");
            m_projDetailsContainer = RootPanel.FindGadget<Grid>("proj_details_container");
            m_projButtonsContainer = RootPanel.FindGadget("proj_buttons_container");

            // loading
            m_loadingPanel = RootPanel.FindGadget<Grid>("loading_panel");
            m_loadingImage = m_loadingPanel.FindGadget<Image>("loading_image");
            m_loadingLabel = m_loadingPanel.FindGadget<Label>("loading_label");
            m_errorLabel = m_loadingPanel.FindGadget<Label>("error_label");
            m_loadCancelButton = m_loadingPanel.FindGadget<Button>("loading_cancel_button");
            // The same button becomes OK after a download error (see DownloadComplete). It still
            // runs CancelDownload, which then only hides the loading panel.
            m_loadCancelButton.OnButtonClick.DoEveryTime(() =>
            {
                CancelDownload();
            });

            // templates
            m_templateTypeStack = RootPanel.FindGadget<StackPanel>("new_template_stack");

            m_templatePanel = RootPanel.FindGadget<Grid>("template_grid");

            // A right-click on either list drops the selected template and returns to browsing
            // (see OnTemplatePanelMouseDown).
            m_newTemplateScrollPanel.OnMouseDown.DoEveryTime(OnTemplatePanelMouseDown);
            m_templateScrollPanel.OnMouseDown.DoEveryTime(OnTemplatePanelMouseDown);

            // details
            m_detailsPanel = RootPanel.FindGadget("details_panel");
            m_templateNameLabel = RootPanel.FindGadget<Label>("template_name");
            m_templateImagePanel = RootPanel.FindGadget("template_image_panel");
            m_templateImage = RootPanel.FindGadget<Image>("template_image");

            m_templateDescLabel = RootPanel.FindGadget<EmbeddedLinkLabel>("template_desc_label");
            m_descScrollPanel = RootPanel.FindGadget<ScrollPanel>("template_desc_scrollpanel");

            // script type
            m_scriptTypePanel = RootPanel.FindGadget("script_type_panel");
            m_gmlRadio = RootPanel.FindGadget<RadioButton>("radio_code");
            m_dndRadio = RootPanel.FindGadget<RadioButton>("radio_dnd");

            // Each manual radio choice is remembered statically, so the next template defaults to
            // the same script type.
            m_gmlRadio.OnSelected.DoEveryTime(() => { ms_lastSelectedScriptType = eDefaultScriptType.GML; });
            m_dndRadio.OnSelected.DoEveryTime(() => { ms_lastSelectedScriptType = eDefaultScriptType.GMLVisual; });

            m_projNamePanel = RootPanel.FindGadget("projname_stack");
            // Needs m_templateTypeStack, found above, to receive the buttons.
            PopulateTemplateTypeButtons();
            m_blankProjImagePanel = RootPanel.FindGadget("blank_image_panel");

            // file selection
            m_nameTextbox = RootPanel.FindGadget<TextBox>("name_textbox");
            m_locationBrowse = RootPanel.FindGadget<FileInputGadget>("location_browse");
            m_projNameWarningLabel = RootPanel.FindGadget<Label>("existing_project_name_label");
            m_projNameWarningLabel.Caption = string.Empty;
            m_locationBrowse.FolderOnly = true;
            m_locationBrowse.ShowNewFolder = true;

            // Starts from GetProjectsPath. Clearing m_lastScanDir makes the next
            // CheckProjectLocation list the folder again.
            var projpath = GetProjectsPath();
            m_locationBrowse.TextBox.Text = projpath;
            m_lastScanDir = null;

            // Each change re-evaluates Go, lists the new folder for name clashes, and marks the
            // location as user-chosen, so picking another template no longer resets it.
            m_locationBrowse.OnValueChanged.DoEveryTime((_path) =>
            {
                UpdateGoButtonState();
                CheckProjectLocation();
                locationBrowseChangedByUser = true;
            });

            // Blocks characters that are invalid in file names as the user types. OnGoClick checks
            // the name again through ProjectPathHelper.
            var chars = new string(FileAPIPath.GetInvalidFileNameChars());
            m_nameTextbox.InvalidChars = chars;
            m_nameTextbox.OnTextChanged.DoEveryTime((_text) =>
            {
                UpdateGoButtonState();
                UpdateProjNameWarning();
            });

            // accept/cancel buttons
            m_btnCancel = RootPanel.FindGadget<Button>("cancel_button");
            m_btnGo = RootPanel.FindGadget<Button>("go_button");
            m_tourIcons[0] = RootPanel.FindGadget<SSTourIcon>("touricon_projtype");
            m_tourIcons[1] = RootPanel.FindGadget<SSTourIcon>("touricon_projname");

            // Cancel does not close the page. It reselects the current type, which clears the
            // chosen template and returns to the browsable list.
            m_btnCancel.OnButtonClick.DoEveryTime(() =>
            {
                SelectTemplateType(mSelectedTemplateType);
            });

            m_btnGo.OnButtonClick.DoEveryTime(OnGoClick);

            // Items are added in enum declaration order, and FilterTypeChanged casts the item
            // index back to eTemplateFilter, so the two must stay aligned.
            if (m_filterCombo != null)
            {
                m_filterCombo.SelectionListBox.AddEnumList(typeof(eTemplateFilter));
                m_filterCombo.SelectionListBox.SelectListItem((int)m_templateFilter);
                m_filterCombo.OnSelectionChange.DoEveryTime(FilterTypeChanged);
            }

            // A fade drawn over the combo with 75% alpha of the default background. It takes no
            // mouse events. ShowFilterCombo shows it only for the faded hover preview before a
            // type is chosen.
            if (m_filterComboOverlay != null)
            {
                m_filterComboOverlay.HandleMouseEvents = false;
                m_filterComboOverlay.ContentColour = StyleManager.DefaultBGColour;
                m_filterComboOverlay.ContentColour.alphaf = 0.75f;
            }

            m_closeIcon = RootPanel.FindGadget<Image>("close_icon");

            m_closeIcon.OnEnter.DoEveryTime((b, p, t) => { m_closeIcon.StyleName = "ss_close_icon_over"; });
            m_closeIcon.OnLeave.DoEveryTime((b, p, t) => { m_closeIcon.StyleName = "ss_close_icon_up"; });
            // Cancelling first deletes any half-downloaded project folder, then tells the owner to
            // close the page.
            m_closeIcon.OnMouseDown.DoEveryTime((_mousex, _mousey, _buttons) =>
            {
                CancelDownload();
                OnCancel?.Invoke();
            });

            // Enter and keypad Enter in the name box act as a Go click. ConsumeEnter is false and
            // the handler returns false, so the key is not swallowed here.
            m_nameTextbox.ConsumeEnter = false;
            m_nameTextbox.OnKeyDown.DoEveryTime((key, scancode, modifiers, repeat) =>
            {
                if (key == Key.Enter ||
                    key == Key.KP_ENTER)
                {
                    m_btnGo.ClickButton();
                }
                return false;
            });

            // Draws a FrameColour box over the image's content area on every render.
            m_templateImage.OnRender.DoEveryTime((_deltatime, _contentArea) =>
            {
                var r = _contentArea;
                Scene.DrawBox(r.x, r.y, r.w, r.h, FrameColour);
            });

            // template type panel (not in layout)
            m_templateTypePanel = WindowInterface.CreateLayout("SS_TemplateTypeDesc")[0] as GUIBase;
            m_templateTypeIcon = m_templateTypePanel.FindGadget<Image>("icon");
            m_templateTypeTitle = m_templateTypePanel.FindGadget<Label>("title_label");
            m_templateTypeDesc = m_templateTypePanel.FindGadget<Label>("desc_label");
            m_rhsCell.AddChildGadget(m_templateTypePanel);
            m_templateTypePanel.RequestDisabled = true;
        }

        /// <summary>
        /// Rebuilds the type buttons so that types behind feature flags appear or disappear after a
        /// licence change.
        /// </summary>
        public void RefreshOnLicenseChange()
        {
            PopulateTemplateTypeButtons();
        }

        /// <summary>
        /// Table entry for the selected type, or null when no type is selected or the value falls
        /// outside the table.
        /// </summary>
        public TemplateTypeInfo SelectedTemplateTypeInfo
        {
            get
            {
                var index = (int)mSelectedTemplateType;
                if (index < 0 ||
                    index >= s_templateTypes.Length)
                {
                    return null;
                }
                return s_templateTypes[index];
            }
        }

        /// <summary>
        /// Has no bounds check, so the caller must pass a type that has a table entry, not None or
        /// Max.
        /// </summary>
        private static TemplateTypeInfo GetTemplateTypeInfo(eTemplateType type)
        {
            return s_templateTypes[(int)type];
        }

        /// <summary>
        /// A null info or an empty FeatureFlag counts as available. Otherwise the IDE feature
        /// decides.
        /// </summary>
        private bool IsTemplateTypeAvailable(TemplateTypeInfo info)
        {
            if (info != null && !String.IsNullOrEmpty(info.FeatureFlag))
            {
                return IDE.IsFeatureEnabled(info.FeatureFlag);
            }
            return true;
        }

        /// <summary>
        /// Destroys and rebuilds the type buttons, so repeated calls do not add duplicates. Before
        /// any type is chosen, hovering a button previews that type's description and list with a
        /// faded filter combo, and leaving restores the empty panel. After a type is chosen,
        /// hovering only swaps the description, and leaving restores the chosen type's description.
        /// Once a template is selected, hovering changes nothing on the right.
        /// </summary>
        private void PopulateTemplateTypeButtons()
        {
            foreach (var btn in m_newProjectButtons)
            {
                btn.Destroy();
            }
            m_newProjectButtons.Clear();

            foreach (var type in s_templateTypes)
            {
                if (!IsTemplateTypeAvailable(type))
                {
                    continue;
                }

                // Unavailable types are skipped above, so the stack can hold fewer buttons than
                // the table has entries.
                var button = new SSBlankTemplateButton(type.Icon, type.Label, type.TemplateType);
                button.Top = GUIMeasurement.NativePixels(0);
                
                // override
                button.NewButtonUpColour = NewButtonUpColour;
                button.NewButtonDownColour = NewButtonDownColour;

                m_templateTypeStack.AddChildGadget(button);
                m_newProjectButtons.Add(button);

                // The handlers capture this iteration's button; C# foreach gives each iteration
                // its own variable.
                button.OnButtonClick.DoEveryTime(() =>
                {
                    SelectTemplateType(button.TemplateType);
                });

                button.OnEnter.DoEveryTime((_, _, _) =>
                {
                    if (m_selectedTemplate == null)
                    {
                        // Repopulates the list only while no type is selected; otherwise the
                        // selected type's list stays visible under the hover description.
                        ShowTemplateType(button.TemplateType, mSelectedTemplateType == eTemplateType.None);
                    }

                    if (mSelectedTemplateType == eTemplateType.None)
                    {
                        ShowFilterCombo(true, true);
                    }
                });

                button.OnLeave.DoEveryTime((_, _, _) =>
                {
                    if (mSelectedTemplateType == eTemplateType.None)
                    {
                        m_noSelectionPanel.RequestDisabled = false;

                        ShowFilterCombo(false);
                        m_templateTypePanel.RequestDisabled = true;
                        PopulateTemplates(eTemplateType.None);
                    }
                    else
                    {
                        if (m_selectedTemplate == null)
                        {
                            ShowTemplateType(mSelectedTemplateType, false);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Replaces the empty and details panels with the type's title, description and icon from
        /// the start-screen icon font. With _populateTemplates false the template list is left as
        /// it is.
        /// </summary>
        private void ShowTemplateType(eTemplateType _type, bool _populateTemplates = true)
        {
            var info = GetTemplateTypeInfo(_type);

            m_noSelectionPanel.RequestDisabled = true;
            m_detailsPanel.RequestDisabled = true;

            m_templateTypePanel.RequestDisabled = false;
            m_templateTypeTitle.LocalisationCaption = info.Title;
            m_templateTypeDesc.LocalisationCaption = info.Description;

            m_templateTypeIcon.FontIcon = new IconTTF("start_screen_icon_font", info.Icon);

            if (_populateTemplates)
            {
                PopulateTemplates(_type);
            }
        }

        /// <summary>
        /// Makes _type the only pressed type button. The "select a template" prompt is shown unless
        /// offline. Pressed state is cleared on the buttons still in the stack before the list is
        /// replaced; the buttons are reused across lists and would otherwise stay pressed. Clearing
        /// m_selectedTemplate before repopulating lets RefreshTemplateButtonState leave every
        /// button active.
        /// </summary>
        private void SelectTemplateType(eTemplateType _type)
        {
            mSelectedTemplateType = _type;

            foreach (var btn in m_newProjectButtons)
            {
                btn.SetPressed(btn.TemplateType == _type);
            }

            if (!m_bOfflineDisplay)
            {
                m_selectTemplateLabel.RequestDisabled = false;
            }

            DeactivateTemplateButtons(null, false, true);
            m_selectedTemplate = null;

            ShowTemplateType(mSelectedTemplateType, true);
            ShowFilterCombo(true, false);

            OnTemplateTypeSelected?.Invoke();
        }

        /// <summary>
        /// Tries three sources in order: the static folder last accepted by Go, the projects-folder
        /// preference, then the my_projects_directory macro. Each of the first two is skipped if
        /// empty or no longer present. For example, a deleted last-used folder falls back to the
        /// preference.
        /// </summary>
        private static string GetProjectsPath()
        {
            string projpath = m_defaultProjectPath;
            if (string.IsNullOrEmpty(projpath) ||
                !FileIO.CheckFolderExists(projpath))
            {
                // fallback: use preference dir or My Documents folder
                projpath = PreferencesManager.Get<string>("machine.General Settings.Paths.IDE.MyProjectsFolder");
                if (string.IsNullOrEmpty(projpath) ||
                    !FileIO.CheckFolderExists(projpath))
                {
                    projpath = MacroExpansion.Expand("${my_projects_directory}");
                }
            }
            return projpath;
        }

        /// <summary>
        /// Rebuilds the user template list from the top-level subfolders of the templates-folder
        /// preference, queueing each .yyz file in each subfolder. It then rebuilds the buttons and
        /// the current list. The preference must name an existing folder, because
        /// Directory.GetDirectories throws otherwise.
        /// </summary>
        private void ScanForTemplates()
        {
            m_userTemplates.Clear();

            // work out the new projects directory
            var tmplatesPath = PreferencesManager.Get<string>("machine.General Settings.Paths.IDE.MyTemplateProjectsFolder");

            // scan for files under the "new projects" directory
            var directories = SIO.Directory.GetDirectories(tmplatesPath, "*", SIO.SearchOption.TopDirectoryOnly);
            foreach (var d in directories)
            {
                var yyzFiles = SIO.Directory.GetFiles(d, "*.yyz", SIO.SearchOption.TopDirectoryOnly);

                foreach (var yyzF in yyzFiles)
                {
                    AddUserTemplate(yyzF);
                }
            }

            m_bUserTemplatesReady = true;
            CreateTemplateButtons();
            PopulateTemplates(mSelectedTemplateType);
        }

        /// <summary>
        /// Skips a file whose normalised path equals an existing template's GML local path. The
        /// template is added inside the GetTemplateInfo callback, and only when a result arrives.
        /// Missing description, image or icon entries keep the template's defaults, and an unknown
        /// type string becomes game.
        /// </summary>
        private void AddUserTemplate(string _yyzFilePath)
        {
            // check whether we already have one matching this directory
            var normPath = FileIO.ResourceReferencePath(_yyzFilePath);
            var findExisting = m_userTemplates.Find(_ut => _ut.GetLocalFilePath(eProjectScriptType.GML) == normPath);
            if (findExisting != null)
            {
                Console.WriteLine("already added template: {0}", normPath);
                return;
            }

            Console.WriteLine("adding user template: {0}", normPath);

            // work out the directory
            var directory = FileAPIPath.GetDirectoryName(_yyzFilePath);
            var filename = FileAPIPath.GetFileNameWithoutExtension(_yyzFilePath);

            TemplateProjects.GetTemplateInfo(_yyzFilePath, (_result) =>
            {
                if (_result != null)
                {
                    var newUserTemplate = new UserTemplateProject(normPath);

                    // apply existing file data
                    if (_result.Description != null)
                    {
                        newUserTemplate.DescriptionUnicode = _result.Description;
                    }

                    if (_result.ImagePath != null)
                    {
                        newUserTemplate.ImageFilePath = _result.ImagePath;
                    }

                    if (_result.IconPath != null)
                    {
                        newUserTemplate.IconFilePath = _result.IconPath;
                    }

                    newUserTemplate.ProjectFlags = _result.ProjectFlags;
                    newUserTemplate.TemplateType = TemplateTypeFromString(_result.TemplateType);

                    m_userTemplates.Add(newUserTemplate);
                }
            });
        }

        /// <summary>
        /// Go is enabled when both name and location are non-empty. Name warnings do not disable
        /// it; OnGoClick and DoCreateProject check again.
        /// </summary>
        private void UpdateGoButtonState()
        {
            var goEnabled = (!string.IsNullOrEmpty(m_nameTextbox.Text) && !string.IsNullOrEmpty(m_locationBrowse.ValueToString()));
            m_btnGo.Deactivated = !goEnabled;
        }
        
        /// <summary>
        /// Uppercases the first character on Windows and writes it back, so "c:\Work" becomes
        /// "C:\Work". This keeps the cache comparison below consistent. A folder that is already
        /// cached only re-checks the name. Otherwise the warning is cleared and the folder is
        /// listed asynchronously. The callback keeps only directory entries by their last name
        /// component, logs and skips entries it cannot read, then replaces the whole list and
        /// updates the warning. The failure callback leaves the list empty.
        /// </summary>
        private void CheckProjectLocation()
        {
            var dir = m_locationBrowse.ValueToString();

            if (string.IsNullOrEmpty(dir))
            {
                return;
            }

            // make sure drive letter is upper case
            if (global::Core.CoreOS.System.Platform.OSType == OSType.Windows)
            {
                dir = string.Concat(dir[0].ToString().ToUpper(), dir.AsSpan(1));
                m_locationBrowse.ValueFromString(dir);
            }

            // Plain string equality, so only an exact repeat of the last folder uses the cached
            // listing.
            if (m_lastScanDir != null &&
                dir == m_lastScanDir)
            {
                // folder-list already cached
                UpdateProjNameWarning();
                return;
            }
            m_lastScanDir = dir;

            // clear any existing warning
            m_projLocationDirectories.Clear();
            m_projNameWarningLabel.Caption = string.Empty;

            // build a list of directories already existing in the project location
            if (!string.IsNullOrEmpty(dir))
            {
                FileSystem.GetDirectoryEntries(dir,
                (_result, _userData) =>
                {
                    // The result is cast as a string array of full entry paths, which
                    // GetAttributes and DirectoryInfo below need.
                    var fileEntries = _result as string[];
                    var addList = new List<string>();

                    foreach (var file in fileEntries)
                    {
                        try
                        {
                            if (SIO.File.GetAttributes(file).HasFlag(SIO.FileAttributes.Directory))
                            {
                                var folderName = new System.IO.DirectoryInfo(file).Name;

                                addList.Add(folderName);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(eLog.Error, "CheckProjectLocation exception: {0}", e.Message);
                        }
                    }

                    m_projLocationDirectories = addList;
                    UpdateProjNameWarning();
                },
                (_result, _message, _userData) =>
                {
                });
            }
        }

        /// <summary>
        /// Sets at most one warning. A name over kMaxProjNameLength wins. Otherwise, a
        /// case-insensitive match against the cached listing is confirmed on disk, because the
        /// listing may be stale. For example, with "MyGame" in the location, typing "mygame"
        /// matches, and the live folder check decides whether "SS_ProjDirInUse" shows. A path that
        /// cannot be combined leaves no warning.
        /// </summary>
        private void UpdateProjNameWarning()
        {
            string warnLanguageKey = null;

            var proposedName = m_nameTextbox.Text;
            if (!string.IsNullOrEmpty(proposedName))
            {
                // check name length
                if (proposedName.Length > kMaxProjNameLength)
                {
                    warnLanguageKey = "SS_ProjNameTooLong";
                }
                else
                {

                    var exists = m_projLocationDirectories.Contains(proposedName, StringComparer.OrdinalIgnoreCase);
                    if (exists)
                    {
                        // potential directory clash: check proposed directory does not exist
                        try
                        {
                            var proposedDir = FileAPIPath.Combine(m_locationBrowse.ValueToString(), proposedName);
                            var dirExists = FileIO.CheckFolderExists(proposedDir);
                            if (dirExists)
                            {
                                warnLanguageKey = "SS_ProjDirInUse";
                            }
                        }
                        catch (Exception)
                        {
                            // badly formed string for file system(illegal chars etc.)
                        }
                    }
                }
            }

            if (warnLanguageKey != null)
            {
                m_projNameWarningLabel.LocalisationCaption = warnLanguageKey;
            }
            else
            {
                m_projNameWarningLabel.Caption = string.Empty;
            }
        }

        /// <summary>
        /// Filter type from combo box changed: update current templates
        /// </summary>
        /// <param name="_g"></param>
        private void FilterTypeChanged(GUIBase _g)
        {
            // The item's index is the filter value. The choice goes into the cloud preference that
            // the constructor reads, so the next panel starts with it. The change is made between
            // UpdateBegin and UpdateEnd and then saved to the user directory.
            var index = m_filterCombo.SelectionListBox.GetListItemIndex(_g);
            if (index >= 0)
            {
                m_templateFilter = (eTemplateFilter)index;
                PopulateTemplates(mSelectedTemplateType);

                // save to preferences
                PreferencesManager.UpdateBegin();
                PreferencesManager.Set("cloud.Start Page.TemplateFilterDefault", m_templateFilter);
                PreferencesManager.UpdateEnd();
                PreferencesManager.Save("${user_directory}");
            }
        }

        /// <summary>
        /// Deactivates or reactivates every gadget under the details container, searching
        /// recursively. Accept and Cancel are set separately so they follow the same state. During
        /// downloads this stops a second project being started.
        /// </summary>
        private void DeactivateDetails(bool _deactivate)
        {
            var children = new List<GUIBase>();
            m_projDetailsContainer.FindGadgets(typeof(GUIBase), children, true, true, true);
            foreach (var btn in children)
            {
                btn.Deactivated = _deactivate;
            }

            // make sure accept/cancel are also disabled
            m_btnCancel.Deactivated = _deactivate;
            m_btnGo.Deactivated = _deactivate;
        }

        /// <summary>
        /// The overlay shows only when the combo is shown and faded: (false) hides both, (true,
        /// false) shows the plain combo, and (true, true) shows the combo under its fade.
        /// </summary>
        private void ShowFilterCombo(bool _show, bool _faded = false)
        {
            m_filterCombo.RequestDisabled = !_show;
            m_filterComboOverlay.RequestDisabled = !(_show && _faded);
        }

        /// <summary>
        /// Resets the page to its no-type state each time it is shown: prompts and tour icons
        /// hidden, empty panel shown, name cleared, loading UI closed. The buttons are rebuilt,
        /// then rebuilt again by ScanForTemplates once user templates are listed. With
        /// _selectBlankGame, the game type is selected and its first button is clicked for the
        /// user.
        /// </summary>
        public void Init(bool _offlineMode, bool _selectBlankGame)
        {
            foreach (var tip in m_tourIcons)
            {
                tip.RequestDisabled = true;
            }

            m_selectTemplateLabel.RequestDisabled = true;

            m_noSelectionPanel.RequestDisabled = false;

            ShowFilterCombo(false);

            m_templateTypePanel.RequestDisabled = true;
            m_detailsPanel.RequestDisabled = true;
            m_templateImagePanel.RequestDisabled = true;

            m_projNamePanel.RequestDisabled = true;

            mSelectedTemplateType = eTemplateType.None;
            m_selectedTemplate = null;

            foreach (var btn in m_newProjectButtons)
            {
                btn.SetPressed(false);
            }

            m_nameTextbox.Text = string.Empty;
            m_nameTextbox.SetTextCursorToEnd();

            ShowLoadingUI(false);
            // Refreshes only if the offline state actually changed; the rebuild below covers the
            // other case.
            SetOffline(_offlineMode, true);
            CreateTemplateButtons();

            DeactivateTemplateButtons();

            if (m_templateScrollPanel != null)
            {
                m_templateScrollPanel.Scroll(eGUIDirection.Vertical, 0);
            }

            m_viewedTemplates.Clear();
            ScanForTemplates();

            if (_selectBlankGame)
            {
                SelectTemplateType(eTemplateType.game);
                // The first entry of every button list is the blank project that
                // CreateTemplateButtons inserts at position 0, so this picks the blank game when
                // list 0 belongs to game.
                var btn = m_templateButtons?[0]?.FirstOrDefault();
                if (btn != null)
                {
                    ShowProjectInfo(btn.AssetItem);
                    SelectTemplateProject(btn);
                }
            }
        }

        /// <summary>
        /// A right-click on a list while a template is selected returns to browsing the same type.
        /// Other clicks, or a right-click with nothing selected, are ignored.
        /// </summary>
        private void OnTemplatePanelMouseDown(float _mx, float _my, eMouseButtons _buttons)
        {
            // right clicked ?
            if (_buttons.HasFlag(eMouseButtons.Right) && m_selectedTemplate != null)
            {
                SelectTemplateType(mSelectedTemplateType);
            }
        }

        /// <summary>
        /// Shows only the tour icon at _index. Any other index, such as -1, hides both.
        /// </summary>
        public void ShowTourIcons(int _index)
        {
            for (int n = 0; n < m_tourIcons.Length; ++n)
            {
                m_tourIcons[n].RequestDisabled = (_index != n);
            }
        }

        /// <summary>
        /// Does nothing if the state is unchanged. Otherwise it toggles the offline panel and the
        /// prompt and, with _refresh, repopulates. If the selected template's button was filtered
        /// out, the selection is dropped by reselecting the type. Otherwise visible radios are
        /// refreshed, so a script type whose file is not local gets deactivated and the other one
        /// chosen.
        /// </summary>
        public void SetOffline(bool _offline, bool _refresh = true)
        {
            if (m_bOfflineDisplay != _offline)
            {
                m_bOfflineDisplay = _offline;

                if (m_offlinePanel != null)
                {
                    m_offlinePanel.RequestDisabled = !(_offline);
                }
                m_selectTemplateLabel.RequestDisabled = (_offline || mSelectedTemplateType == eTemplateType.None);

                if (_refresh)
                {
                    PopulateTemplates(mSelectedTemplateType);

                    if (m_selectedTemplate != null)
                    {
                        // project type current selected but not the template
                        if (SelectedTemplateButton == null)
                        {
                            SelectTemplateType(mSelectedTemplateType);
                        }
                        else
                        {
                            if (!m_scriptTypePanel.RequestDisabled)
                            {
                                ShowScriptSelectionRadios(m_selectedTemplate, true);
                            }
                        }
                    }
                }
            }
        }

        private IEnumerable<ITemplateProject> SortFilterTemplates(IEnumerable<ITemplateProject> _items)
        {
            IEnumerable<ITemplateProject> items = _items;

            switch (m_templateFilter)
            {
                case eTemplateFilter.Official:
                    items = _items.Where(_item => _item is TemplateProjectItem);
                    break;
                case eTemplateFilter.User:
                    items = _items.Where(_item => _item is UserTemplateProject);
                    break;
                case eTemplateFilter.ShowAll:
                    // no sorting
                    break;
            }

            // filter out missing items if offline
            if (m_bOfflineDisplay)
            {
                items = items.Where(_item => _item.HasLocalFile);
            }

            items = items.OrderBy(_item => _item is UserTemplateProject)
                         .ThenBy(_item => _item.Position)
                         .ThenBy(_item => _item.DisplayName);

            return items;
        }

        /// <summary>
        /// One list per template type, indexed by the enum value, with Max lists in total. Each
        /// list holds the blank button first, then official and user templates in sorted order.
        /// PopulateTemplates moves these buttons in and out of the stack without destroying them.
        /// </summary>
        private List<SSTemplateButton>[] m_templateButtons;
        /// <summary>
        /// Skips buttons that are already destroyed. The array itself is kept until
        /// CreateTemplateButtons replaces it.
        /// </summary>
        private void DestroyTemplateButtons()
        {
            int numTypes = (int)(eTemplateType.Max);
            if (m_templateButtons != null)
            {
                for (int n = 0; n < numTypes; ++n)
                {
                    foreach (var item in m_templateButtons[n])
                    {
                        if (!item.Destroyed)
                        {
                            item.Destroy();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts official templates before user ones (false orders before true), then by Position,
        /// then by name. For example, official "B" and "A" at Position 2 and a user template at
        /// Position 0 give A, B, then the user template. Each item's TemplateType must be below Max
        /// because it indexes the array. Icons load through a callback that checks whether the
        /// button has been destroyed, since a rebuild can happen first.
        /// </summary>
        private void CreateTemplateButtons()
        {
            int numTypes = (int)(eTemplateType.Max);
            DestroyTemplateButtons();
            m_templateButtons = new List<SSTemplateButton>[numTypes];
            for (int n = 0; n < numTypes; ++n)
            {
                m_templateButtons[n] = new List<SSTemplateButton>();
            }

            var templateList = new List<ITemplateProject>(m_demoMan.GetTemplateItems());
            templateList.AddRange(m_userTemplates);
            foreach (var item in templateList.OrderBy(_item => _item is UserTemplateProject)
                                             .ThenBy(_item => _item.Position)
                                             .ThenBy(_item => _item.DisplayName))
            {
                SSTemplateButton btn = new SSTemplateButton(item);
                item.GetIconFilePath((_filename) =>
                {
                    if (!btn.Destroyed)
                    {
                        if (item.IconFilePath != null)
                        {
                            btn.SetImage(item.IconFilePath);
                        }
                    }
                });

                var type = item.TemplateType;
                m_templateButtons[(int)type].Add(btn);
            }

            // Requires a table entry for every value from 0 up to Max, since GetTemplateTypeInfo
            // has no bounds check.
            for (var s = 0; s < numTypes; s++)
            {
                // one per template type
                eTemplateType type = (eTemplateType)s;

                var info = GetTemplateTypeInfo(type);
                var newBlankProject = new BlankTemplateProject(info.YYZFile, info.TemplateType)
                {
                    DisplayName = Language.GetString(info.BlankTitle),
                    DescriptionUnicode = Language.GetString(info.BlankDescription),
                };

                SSTemplateButton blankButton = new SSTemplateButton(info.Icon, info.BlankButtonCaption, newBlankProject);
                blankButton.LabelColour_Up = NewButtonUpColour;
                blankButton.LabelColour_Down = NewButtonDownColour;

                var typeButtons = m_templateButtons[(int)type];
                typeButtons.Insert(0, blankButton);

                // Attached after the blank button is inserted, so the blank button gets the same
                // hover-preview and click-to-select behaviour as the others.
                foreach (var btn in typeButtons)
                {
                    btn.OnEnter.DoEveryTime((_, _, _) =>
                    {
                        if (m_selectedTemplate == null)
                        {
                            ShowProjectInfo(btn.AssetItem);
                        }
                    });

                    btn.OnButtonClick.DoEveryTime(() =>
                    {
                        ShowProjectInfo(btn.AssetItem);
                        SelectTemplateProject(btn);
                    });
                }
            }
        }

        /// <summary>
        /// Switches the right-hand cell to the details panel and hides the name panel and Go
        /// buttons until SelectTemplateProject shows them. Blank projects use the fixed blank image
        /// panel. Other templates load their image through a callback that checks whether the image
        /// gadget has been destroyed. Only official templates show script radios, here in preview
        /// form with allowSelect false.
        /// </summary>
        private void ShowProjectInfo(ITemplateProject item)
        {
            m_templateTypePanel.RequestDisabled = true;
            m_noSelectionPanel.RequestDisabled = true;
            m_detailsPanel.RequestDisabled = false;
            m_projNamePanel.RequestDisabled = true;
            m_projButtonsContainer.RequestDisabled = true;
            m_templateNameLabel.Caption = item.DisplayName;
            // Turns https addresses in the description into anchors for the embedded-link label.
            var description = FormatLinks(item.DescriptionUnicode);
            m_templateDescLabel.Caption = description;

            if (item.BlankProject)
            {
                m_blankProjImagePanel.RequestDisabled = false;
                m_templateImagePanel.RequestDisabled = true;
            }
            else
            {
                m_templateImagePanel.RequestDisabled = false;
                m_blankProjImagePanel.RequestDisabled = true;

                item.GetImageFilePath((_filename) =>
                {
                    if (m_templateImage != null &&
                        !m_templateImage.Destroyed)
                    {
                        if (item.ImageFilePath != null)
                        {
                            m_templateImage.ImageFlags = eImageFlags.Tile | eImageFlags.KeepAspect | eImageFlags.AspectCropped;
                            m_templateImage.FontImagePath = item.ImageFilePath;
                        }
                    }
                });
            }

            m_descScrollPanel.Scroll(eGUIDirection.Vertical, 0);

            if (item is TemplateProjectItem)
            {
                // official project
                ShowScriptSelectionRadios(item, false);
            }
            else
            {
                m_scriptTypePanel.RequestDisabled = true;
            }
        }

        /// <summary>
        /// Hides a radio whose script type the template lacks, and deactivates it when offline
        /// without a local file. With _allowSelect, the choice goes to whichever radio is usable;
        /// when both are usable it follows the last user choice. For example, both available with
        /// last choice GMLVisual selects DnD. The remembered value is read first and written back
        /// at the end, so an OnSelected handler fired by a forced choice does not replace it.
        /// </summary>
        private void ShowScriptSelectionRadios(ITemplateProject item, bool _allowSelect)
        {
            m_scriptTypePanel.RequestDisabled = false;

            var hasCode = item.ProjectTypes.Contains(eProjectScriptType.GML);
            var hasDND = item.ProjectTypes.Contains(eProjectScriptType.DnD);

            m_gmlRadio.RequestDisabled = !hasCode;
            m_dndRadio.RequestDisabled = !hasDND;

            // have mandatory files been downloaded for current type ?
            m_gmlRadio.Deactivated = (m_bOfflineDisplay && !item.GetHasLocalFile(eProjectScriptType.GML));
            m_dndRadio.Deactivated = (m_bOfflineDisplay && !item.GetHasLocalFile(eProjectScriptType.DnD));

            if (!_allowSelect)
            {
                m_gmlRadio.Icon.ContentColour = Colour.NOALPHA_Black;
                m_dndRadio.Icon.ContentColour = Colour.NOALPHA_Black;
            }
            else
            {
                m_gmlRadio.Icon.ContentColour = Colour.White;
                m_dndRadio.Icon.ContentColour = Colour.White;

                // default selected type: use last selected (if available)
                var lastSelectedType = ms_lastSelectedScriptType;

                // always select enabled type always
                if (m_dndRadio.RequestDisabled ||
                    m_dndRadio.Deactivated)
                {
                    m_gmlRadio.Selected = true;
                }
                else
                if (m_gmlRadio.RequestDisabled ||
                    m_gmlRadio.Deactivated)
                {
                    m_dndRadio.Selected = true;
                }
                else if (lastSelectedType == eDefaultScriptType.GMLVisual)
                {
                    m_dndRadio.Selected = true;
                }
                else
                {
                    m_gmlRadio.Selected = true;
                }
                ms_lastSelectedScriptType = lastSelectedType;
            }
        }

        /// <summary>
        /// Official and User keep blank buttons as well as their own kind; ShowAll keeps
        /// everything. Offline, every button without a local file is then dropped.
        /// </summary>
        private IEnumerable<SSTemplateButton> FilterTemplateButtons(IEnumerable<SSTemplateButton> _items)
        {
            IEnumerable<SSTemplateButton> items = _items;

            switch (m_templateFilter)
            {
                case eTemplateFilter.Official:
                    items = _items.Where(_item => _item.AssetItem is TemplateProjectItem || _item.AssetItem.BlankProject);
                    break;
                case eTemplateFilter.User:
                    items = _items.Where(_item => _item.AssetItem is UserTemplateProject || _item.AssetItem.BlankProject);
                    break;
                case eTemplateFilter.ShowAll:
                    // no sorting
                    break;
            }

            // filter out missing items if offline
            if (m_bOfflineDisplay)
            {
                items = items.Where(_item => _item.AssetItem.HasLocalFile);
            }
            return items;
        }

        /// <summary>
        /// Returns early before the layout or buttons exist. None hides the list. Otherwise the
        /// stack is emptied by detaching children from the end, without destroying them, because
        /// the buttons are reused from m_templateButtons. The filtered buttons for the type are
        /// then added.
        /// </summary>
        private void PopulateTemplates(eTemplateType templateType)
        {
            if (RootPanel == null ||
                m_templateStack == null ||
                m_templateButtons == null)
            {
                return;
            }

            if (templateType == eTemplateType.None)
            {
                m_templateScrollPanel.RequestDisabled = true;
                return;
            }
            m_templateScrollPanel.RequestDisabled = false;

            // clear template stack
            while (m_templateStack.ChildGadgets.Any())
            {
                m_templateStack.ChildGadgets.Last().RemoveFromParent();
            }

            // add new template buttons
            var sourceList = m_templateButtons[(int)templateType];
            var filteredItems = FilterTemplateButtons(sourceList);

            foreach (var item in filteredItems)
            {
                m_templateStack.AddChildGadget(item);
            }

            RefreshTemplateButtonState();
        }

        /// <summary>
        /// Dims every button when no type is chosen or a template is already selected; otherwise
        /// all are reactivated. If the selected template's button is still in the stack, it is
        /// reactivated and shown pressed.
        /// </summary>
        private void RefreshTemplateButtonState()
        {
            var shouldDeactivate = (mSelectedTemplateType == eTemplateType.None || m_selectedTemplate != null);
            DeactivateTemplateButtons(null, shouldDeactivate);

            if (m_selectedTemplate != null)
            {
                var selBtn = SelectedTemplateButton;
                if (selBtn != null)
                {
                    selBtn.DeactivateButton(false);
                    selBtn.Pressed = true;
                }
            }
        }

        /// <summary>
        /// Finds the stacked button whose item Id matches the selection. It returns null when the
        /// filter or offline mode has removed that button, which SetOffline uses to drop the
        /// selection.
        /// </summary>
        private SSTemplateButton SelectedTemplateButton
        {
            get
            {
                SSTemplateButton selBtn = null;
                if (m_selectedTemplate != null && m_templateStack != null)
                {
                    selBtn = m_templateStack.StackedGadgets
                                            .Select(_g => _g as SSTemplateButton)
                                            .Where(_btn => _btn != null)
                                            .ToList()
                                            .Find(_btn => _btn.AssetItem.Id == m_selectedTemplate?.Id);
                }
                return selBtn;
            }
        }

        /// <summary>
        /// Acts only on buttons currently in the stack. The value of _dim is passed to
        /// DeactivateButton, so false reactivates. _exceptBtn keeps the selected button as it is.
        /// </summary>
        private void DeactivateTemplateButtons(SSTemplateButton _exceptBtn = null, bool _dim = true, bool _clearPressed = false)
        {
            // deactivate all buttons except selected button
            var buttons = m_templateStack.StackedGadgets
                .Select(_g => _g as SSTemplateButton)
                .Where(_btn => _btn != null).ToList();

            foreach (var btn in buttons)
            {
                if (btn != _exceptBtn)
                {
                    btn.DeactivateButton(_dim);
                    if (_clearPressed)
                    {
                        btn.Pressed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Records the selection and opens the name panel. Official templates get selectable script
        /// radios. The location is set before the default name, because naming checks the location
        /// for existing folders. The other buttons are then dimmed and the chosen one kept active.
        /// Go state and the clash listing are refreshed against the new name, the name box gets
        /// focus, and the template is added to the viewed set for analytics.
        /// </summary>
        private void SelectTemplateProject(SSTemplateButton _btn)
        {
            var item = _btn.AssetItem;
            m_selectedTemplate = item;
            _btn.Pressed = true;

            m_projNamePanel.RequestDisabled = false;
            m_projButtonsContainer.RequestDisabled = false;

            if (item is TemplateProjectItem)
            {
                ShowScriptSelectionRadios(item, true);
            }

            SetActualProjectsLocation();
            SetDefaultProjectName(m_selectedTemplate);

            DeactivateTemplateButtons(_btn);
            _btn.DeactivateButton(false);

            OnTemplateSelect?.Invoke(true);

            UpdateGoButtonState();
            CheckProjectLocation();

            // give textbox focus
            WindowInterface.SetFocus(m_nameTextbox);

            // remember viewed templates
            m_viewedTemplates.Add(item.DisplayName);
        }

        private string FormatLinks(string _text)
        {
            string result;
            try
            {
                int index = 0;
                StringBuilder sbuilder = new StringBuilder();
                while (index < _text.Length)
                {
                    var linkIndex = _text.IndexOf("https://", index);
                    if (linkIndex >= 0)
                    {
                        var start = linkIndex;
                        var end = -1;

                        // find end of link
                        for (var n = linkIndex; end < 0; ++n)
                        {
                            if (n == _text.Length - 1)
                            {
                                end = n + 1;
                            }
                            else if (Char.IsWhiteSpace(_text[n]))
                            {
                                end = n;
                                break;
                            }
                        }

                        var linkText = _text.Substring(start, end - start);
                        var linkString = $"<a href=\"{linkText}\">{linkText}</a>";
                        sbuilder.Append(_text, index, start - index);
                        sbuilder.Append(linkString);
                        index = end;
                    }
                    else
                    {
                        var push = _text.Substring(index, _text.Length - index);
                        sbuilder.Append(push);
                        break;
                    }
                }

                result = sbuilder.ToString();
            }
            catch (Exception e)
            {
                result = _text;
                Log.WriteLine(eLog.Error, "FormatLinks: error formatting text:'{0}' : {1}", _text, e.Message);
            }
            return result;
        }

        /// <summary>
        /// Leaves a location the user has changed alone. Otherwise it re-applies GetProjectsPath,
        /// which may have changed since the page was built.
        /// </summary>
        private void SetActualProjectsLocation()
        {
            if (locationBrowseChangedByUser)
            {
                return;
            }

            string projpath = GetProjectsPath();
            m_locationBrowse.TextBox.Text = projpath;
        }

        /// <summary>
        /// Builds a folder-friendly name from the template's display name by removing invalid
        /// filename characters and dots. For example, "Space Rocks 2.0" becomes "Space Rocks 20".
        /// If that folder already exists in the location, it asks GetCandidateRenamedName for
        /// candidates with n = 1, 2 and so on until one is free.
        /// </summary>
        private void SetDefaultProjectName(ITemplateProject _selected)
        {
            var baseName = _selected.DisplayName;

            // cleanup project name
            var invalidNameChars = FileAPIPath.GetInvalidFileNameChars().ToList<char>();
            invalidNameChars.Add('.');
            foreach (var c in invalidNameChars)
            {
                if (baseName.Contains(c.ToString()))
                {
                    baseName = baseName.Replace(c.ToString(), "");
                }
            }

            var projectName = baseName;

            // check directory exists: if so modify project name until it becomes free
            int n = 1;
            while (FileIO.CheckFolderExists(FileAPIPath.Combine(m_locationBrowse.ValueToString(), projectName)))
            {
                projectName = ResourceBase.GetCandidateRenamedName(baseName, n);
                ++n;
            }

            m_nameTextbox.Text = projectName;
            m_nameTextbox.SetTextCursorToEnd();
        }

        /// <summary>
        /// Validates in order: empty fields return silently, an over-long name is truncated, then
        /// the path length, the folder's existence and the name characters are checked, each
        /// failure showing a warning. The path is folder/name/name.yyp, so "Foo" under "C:\P" gives
        /// "C:\P\Foo\Foo.yyp". The static default folder is recorded once the folder is known to
        /// exist, before the name check. The final save-location check is asynchronous, and only
        /// its accept branch raises OnGo and creates the project.
        /// </summary>
        private void OnGoClick()
        {
            // get the folder path & project name
            var targetFolder = m_locationBrowse.ValueToString().Trim();
            var targetFilename = m_nameTextbox.Text.Trim();

            if (string.IsNullOrEmpty(targetFolder) ||
                string.IsNullOrEmpty(targetFilename))
            {
                return;
            }

            // hard limit for project name, this should be small enough not to overflow Windows' max path limit (260 chars)
            if (targetFilename.Length > kMaxProjNameLength)
            {
                targetFilename = targetFilename.Substring(0, kMaxProjNameLength).TrimEnd();
            }

            // filename
            var projDir = targetFilename;
            var projectPath = FileAPIPath.Combine(targetFolder, projDir, projDir + ".yyp");

            // check for OS path length limit
            if (projectPath.Length > kMaxProjPathLength)
            {
                StartScreenModule.ShowDialog(
                    () => MessageDialog.ShowWarning("Error_CreateNewProjectTitle", "SS_ProjPathTooLong", new[] { targetFolder }));
                return;
            }

            m_selectedProjectPath = projectPath;

            // check that target folder exists (can have invalid chars and still pass other tests ??)
            if (!FileIO.CheckFolderExists(targetFolder))
            {
                StartScreenModule.ShowDialog(
                    () => MessageDialog.ShowWarning("Dialog_Error", "SS_DirectoryNotExists", new[] { targetFolder }));
                return;
            }

            // save custom path - used as default everywhere
            m_defaultProjectPath = targetFolder;

            // project name: remove invalid filename chars - have to re-do here in case user has typed invalid chars into edit box
            var invalidChars = ProjectPathHelper.ValidateProjectName(targetFilename);
            if (!string.IsNullOrEmpty(invalidChars))
            {
                StartScreenModule.ShowDialog(
                    () => MessageDialog.ShowWarning("Dialog_Error", "Error_InvalidProjectName", new[] { targetFilename, invalidChars }));
                return;
            }

            ProjectPathHelper.CheckProjectSaveLocation(projectPath,
                () =>
                {
                    OnGo?.Invoke();
                    DoCreateProject(projectPath);
                },
                () =>
                {
                    // user cancelled - no opinion so can't complete
                    return;
                });
        }

        /// <summary>
        /// Refuses to overwrite an existing project folder. A user template whose file has gone is
        /// reported, removed from the list and the buttons are rebuilt. The folder is then created
        /// and recorded for cleanup. The loader is chosen by the selection's concrete type, tested
        /// in the order blank, official, user.
        /// </summary>
        private void DoCreateProject(string _path)
        {
            // extract proposed folder file structure
            var dir = FileAPIPath.GetDirectoryName(_path);
            var filename = FileAPIPath.GetFileNameWithoutExtension(_path);

            // display error to user if directory already exists
            if (FileIO.CheckFolderExists(dir))
            {
                StartScreenModule.ShowDialog(
                    () =>
                    {
                        var args = new[] { filename, dir };
                        return MessageDialog.ShowWarning("Error_CreateNewProjectTitle", "SS_DirAlreadyExists", args);
                    });
                return;
            }

            var demo = m_selectedTemplate as TemplateProjectItem;
            var userItem = m_selectedTemplate as UserTemplateProject;
            var blankItem = m_selectedTemplate as BlankTemplateProject;

            // confirm blank and user item is available
            if (userItem != null &&
                !CheckAssetFileExists(userItem, SelectedScriptType))
            {
                StartScreenModule.ShowDialog(
                    () =>
                    {
                        var args = new[] { userItem.GetLocalFilePath(eProjectScriptType.GML) };
                        return MessageDialog.ShowWarning("Dialog_Error", "SS_TemplateFileMissing", args);
                    });

                // delete user template
                if (m_userTemplates.Remove(userItem))
                {
                    CreateTemplateButtons();
                    PopulateTemplates(mSelectedTemplateType);
                }

                return;
            }

            // create directories
            if (!FileIO.CreateFolder(dir))
            {
                StartScreenModule.ShowDialog(
                    () => MessageDialog.ShowWarning("Error_CreateNewProjectTitle", "Error_CreateNewProjectMessage"));
                Log.WriteLine(eLog.Warn, "Error_CreateNewProjectDialog");
                return;
            }

            m_projectFolder = dir;

            // Templates
            if (blankItem != null)
            {
                LoadBlankTemplateProject(blankItem);
            }
            else
            if (demo != null)
            {
                LoadDemoTemplate(demo);
            }
            else
            if (userItem != null)
            {
                LoadUserTemplate(userItem);
            }
        }

        /// <summary>
        /// Copies .gitignore and .gitattributes from ProjectTemplates/git_defaults beside the
        /// executable into the folder holding the new .yyp. This only happens when the Git plugin's
        /// preference is on, and each file is copied only if it is present.
        /// </summary>
        private void AddGitDefaults()
        {
            var templatePath = FileAPIPath.Combine(MacroExpansion.Expand("${exe_path}"), "ProjectTemplates", "git_defaults");
            //check if preference is enabled
            if (PreferencesManager.GetSetting<bool>("machine.Plugins.Source Control (Git).AddGitDefaultsNew"))
            { 
                //check if file exists .gitignore
                if (FileIO.CheckFileExists(FileAPIPath.Combine(templatePath, ".gitignore")))
                {
                    string sourcePath = FileAPIPath.Combine(templatePath, ".gitignore");
                    string destinationPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(m_selectedProjectPath), ".gitignore");
                    FileIO.CopyFile(sourcePath, destinationPath);
                }
                //check if file exists .gitattributes
                if (FileIO.CheckFileExists(FileAPIPath.Combine(templatePath, ".gitattributes")))
                {
                    string sourcePath = FileAPIPath.Combine(templatePath, ".gitattributes");
                    string destinationPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(m_selectedProjectPath), ".gitattributes");
                    FileIO.CopyFile(sourcePath, destinationPath);
                }
            }
        }

        /// <summary>
        /// Checks the file again for the selected script type, sends the "user" analytic, then
        /// imports the template's GML archive into m_selectedProjectPath. finalActions does its
        /// work only once a project is current. It adds Git defaults, gives the project a fresh
        /// game GUID and stamps the default script type and template type.
        /// </summary>
        private void LoadUserTemplate(UserTemplateProject _item)
        {
            // confirm the asset file exists
            if (!CheckAssetFileExists(_item, SelectedScriptType))
            {
                // asset file go missing
                Console.WriteLine("local asset file missing? {0}", _item.GetLocalFilePath(eProjectScriptType.GML));
                return;
            }

            // get the list of templates being viewed
            var templateViewed = GetViewedTemplateList(_item.DisplayName);
            IDE.SendProjectCreatedAnalytic(m_selectedProjectPath, _item.ProjectFlags, _item.DisplayName, "user", templateViewed);

            Action finalActions = () =>
            {
                var project = ProjectManager.Current;
                if (project == null)
                {
                    // well, this was unexpected but let's bail out anyway
                    return;
                }

                AddGitDefaults();

                // generate a new options GUID for the project
                var options = project.adapter<GMProjectAdapter>().GetMainOptions();
                options.option_gameguid = System.Guid.NewGuid().ToString();

                project.defaultScriptType = DefaultScriptType;
                project.templateType = TemplateTypeToString(_item.TemplateType);
            };

            // import YYZ file
            var finalArgs = new object[] { _item.GetLocalFilePath(eProjectScriptType.GML), m_selectedProjectPath, false, finalActions };

            Command.execute("import_yyz_archive", finalArgs);
        }

        /// <summary>
        /// Sends the "blank" analytic with the default script type. It imports the blank archive
        /// for the selected script type from the ProjectTemplates folder beside the executable. The
        /// final actions then add default folders, file existing resources into them by their
        /// runtime type, set a fresh game GUID and, for game projects, apply the preferred room
        /// size to the first room.
        /// </summary>
        private void LoadBlankTemplateProject(ITemplateProject _info)
        {
            // get the list of templates being viewed
            var templateViewed = GetViewedTemplateList(null);
            IDE.SendProjectCreatedAnalytic(m_selectedProjectPath, DefaultScriptType, _info.DisplayName, "blank", templateViewed);

            var templatesDir = FileAPIPath.Combine(MacroExpansion.Expand("${exe_path}"), "ProjectTemplates");
            var createPath = FileAPIPath.Combine(templatesDir, _info.GetLocalFilePath(SelectedScriptType));

            Action finalActions = () =>
            {
                var project = ProjectManager.Current;
                if (project == null)
                {
                    // well, this was unexpected but let's bail out anyway
                    return;
                }

                AddGitDefaults();

                // Taken before the default folders are added, so the move loop below handles only
                // the archive's own resources.
                var existingResources = project.GetResources(ContainerSorting.PrimaryResOrFolder);
                Dictionary<Type, IResourceContainer> defaultFolders = ProjectManager.AddDefaultFoldersToProject(project);

                // we have to generate a new options GUID for the templates, otherwise all projects will share the same one
                var options = project.adapter<GMProjectAdapter>().GetMainOptions();
                options.option_gameguid = System.Guid.NewGuid().ToString();

                project.defaultScriptType = DefaultScriptType;
                project.templateType = TemplateTypeToString(_info.TemplateType);

                // move the pre-existing resources into the default folders
                if (defaultFolders != null)
                {
                    foreach (var res in existingResources)
                    {
                        IResourceContainer container = null;
                        if (defaultFolders.TryGetValue(res.GetType(), out container))
                        {
                            ProjectManager.MoveResource(res, container);
                        }
                    }
                }

                if (_info.TemplateType == eTemplateType.game)
                {
                    // patch window size for standard blank game
                    var room = project.GetResourcesByType<GMRoom>()?.FirstOrDefault() as GMRoom;
                    if (room != null)
                    {
                        var defaultRoomWidth = PreferencesManager.Get<int>("cloud.Room Editor.DefaultWidth");
                        var defaultRoomHeight = PreferencesManager.Get<int>("cloud.Room Editor.DefaultHeight");
                        room.roomSettings.Width = defaultRoomWidth;
                        room.roomSettings.Height = defaultRoomHeight;
                    }
                }
            };

            // import YYZ file
            var finalArgs = new object[] { createPath, m_selectedProjectPath, false, finalActions };

            Command.execute("import_yyz_archive", finalArgs);
        }

        /// <summary>
        /// Uses the local package if it is already present. Otherwise it downloads it, making a
        /// relative URL absolute with the marketplace API prefix. A missing URL or local path opens
        /// the loading panel straight into its error state, with m_bDownloading set so that OK
        /// still runs the folder cleanup. A started download shows 0% until the first progress
        /// callback.
        /// </summary>
        private void LoadDemoTemplate(TemplateProjectItem Demo)
        {
            if (Demo == null)
            {
                return;
            }

            var scriptType = SelectedScriptType;
            var callPath = Demo.GetLocalFilePath(scriptType);

            var packageURL = Demo.GetDownloadURL(scriptType);
            if (!string.IsNullOrEmpty(packageURL) && !packageURL.StartsWith("http"))
            {
                // relative URL: prefix the marketplace address
                packageURL = MacroExpansion.Expand("${marketplaceAPIURI}") + packageURL;
            }

            Console.WriteLine($"Load Demo Template: scriptType:{scriptType} : LocalPath={callPath} HasLocalFile={Demo.GetHasLocalFile(scriptType)}");

            if (OpenDemoTemplate(scriptType))
            {
                return;
            }
            if (string.IsNullOrEmpty(packageURL) ||
                string.IsNullOrEmpty(callPath))
            {
                Log.WriteLine(eLog.Error, "Unable to download template: download_url:{0} local_url:{1}", packageURL, callPath);

                m_bDownloading = true;
                ShowLoadingUI(true);

                DownloadComplete(ProjectTemplateManager.eResult.Failed, Language.GetString("SS_TemplateInvalidURL"));
                return;
            }

            if (m_demoMan.DownloadPackage(packageURL,
                                      callPath,
                                      UpdateDownloadProgress,
                                      DownloadComplete))
            {
                m_bDownloading = true;
                m_currentDownloadURL = packageURL;

                ShowLoadingUI(true);
                UpdateDownloadProgress(0.0f);
            }
        }

        /// <summary>
        /// Showing replaces the template grid with the loading panel, resets the spinner, error
        /// text and Cancel label, deactivates details and hides the close icon, so the page stays
        /// open during a download. Hiding reverses this and restores the page title.
        /// </summary>
        private void ShowLoadingUI(bool _show)
        {
            if (_show)
            {
                m_loadingPanel.RequestDisabled = false;
                m_templatePanel.RequestDisabled = true;

                m_titleLabel.LocalisationCaption = "SS_DownloadingTemplate";
                m_loadingImage.StyleName = "ss_loading_spinner";
                m_errorLabel.Caption = string.Empty;

                m_loadCancelButton.Deactivated = false;
                m_loadCancelButton.LocalisedLabel = "Button_Cancel";

                DeactivateDetails(true);
                m_closeIcon.RequestDisabled = true;
            }
            else
            {
                m_loadingPanel.RequestDisabled = true;
                m_templatePanel.RequestDisabled = false;

                DeactivateDetails(false);

                m_titleLabel.LocalisationCaption = "SS_SelectProjectType";
                m_closeIcon.RequestDisabled = false;
            }
        }

        /// <summary>
        /// Progress arrives as a fraction and is truncated to a whole percent, so 0.427 shows as
        /// 42.
        /// </summary>
        private void UpdateDownloadProgress(float _progress)
        {
            m_downloadProgress = _progress;
            int percProgress = (int)(m_downloadProgress * 100.0f);

            m_loadingLabel.LocalisationCaption = "SS_DownloadTemplateProgress";
            m_loadingLabel.LocalisationArguments = new string[] { percProgress.ToString() };
        }

        private static bool bSpoofDownloadError = false;
        /// <summary>
        /// A cancelled result does nothing more, because CancelDownload has already cleaned up. On
        /// success the package is opened. If the expected file is absent, the code falls through to
        /// the error path with a file-missing message. On error the panel shows an error icon,
        /// turns Cancel into OK, uses a generic message when none was given, and deletes the
        /// project folder.
        /// </summary>
        private void DownloadComplete(ProjectTemplateManager.eResult _result, string _errorMsg)
        {
            m_bDownloading = false;
            if (_result == ProjectTemplateManager.eResult.Cancelled)
            {
                return;
            }

            // TEST error message
            if (bSpoofDownloadError)
            {
                _result = ProjectTemplateManager.eResult.Failed;
                _errorMsg = "TEST download error";
            }

            if (_result == ProjectTemplateManager.eResult.Success)
            {
                m_loadCancelButton.Deactivated = true;
                if (OpenDemoTemplate(SelectedScriptType))
                {
                    return;
                }
                _errorMsg = Language.GetString("SS_TemplateFileMissing", m_selectedTemplate.GetLocalFilePath(SelectedScriptType));
            }

            // download failed
            Console.WriteLine("Demo download failed/not found: result={0} msg={1}", _result, _errorMsg);

            // update UI
            m_loadCancelButton.Deactivated = false;
            m_loadCancelButton.LocalisedLabel = "Button_OK";
            m_loadingImage.StyleName = "ss_error_icon";
            m_loadingLabel.LocalisationCaption = "SS_TemplateLoadError";
            m_errorLabel.Caption = !string.IsNullOrEmpty(_errorMsg) ? _errorMsg : Language.GetString("SS_TemplateDownloadErrorMsg");

            // delete project folder (as this could be from a half-downloaded template)
            if (!string.IsNullOrEmpty(m_projectFolder))
            {
                FileIO.DeleteFolder(m_projectFolder);
            }
        }

        /// <summary>
        /// Only a running download, or the invalid-URL error state, triggers cleanup. The manager
        /// is asked to stop only for an official template, then the project folder is deleted. The
        /// loading panel is hidden in every case, so the same method also closes an error display.
        /// </summary>
        private void CancelDownload()
        {
            if (m_bDownloading)
            {
                Console.WriteLine("Download cancelled");
                m_bDownloading = false;
                if (SelectedDemo != null)
                {
                    // cancel download if it's in progress
                    m_demoMan.CancelDownload(m_currentDownloadURL);
                }

                // delete project folder (as this could be from a half-downloaded template)
                if (!string.IsNullOrEmpty(m_projectFolder))
                {
                    FileIO.DeleteFolder(m_projectFolder);
                }
            }

            ShowLoadingUI(false);
        }

        /// <summary>
        /// The selection as an official template, or null for blank and user templates.
        /// </summary>
        private TemplateProjectItem SelectedDemo
        {
            get
            {
                return m_selectedTemplate as TemplateProjectItem;
            }
        }

        private UserTemplateProject SelectedUserTemplate
        {
            get
            {
                return m_selectedTemplate as UserTemplateProject;
            }
        }

        /// <summary>
        /// True only when the item has a local path for the script type and a file exists there; a
        /// null path gives false.
        /// </summary>
        private bool CheckAssetFileExists(ITemplateProject asset, eProjectScriptType _scriptType)
        {
            var callPath = asset.GetLocalFilePath(_scriptType);
            if (callPath != null)
            {
                // load preview package
                var bExists = FileIO.CheckFileExists(callPath);
                if (bExists)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the selection is not official or its package is not on disk; the
        /// caller then downloads or reports an error. Otherwise it marks the file as local, closes
        /// the loading UI and deactivates Cancel and Go so a second creation cannot start. It then
        /// closes the current project and imports the package. The path and package are copied into
        /// locals before the asynchronous close. The final actions set script and template type,
        /// send the "official" analytic and add Git defaults.
        /// </summary>
        private bool OpenDemoTemplate(eProjectScriptType _scriptType)
        {
            var asset = SelectedDemo;
            if (asset == null)
            {
                return false;
            }

            // confirm the asset file exists
            if (!CheckAssetFileExists(asset, _scriptType))
            {
                // asset file missing for this project type
                Console.WriteLine("no local asset file for:{0}", asset.GetLocalFilePath(_scriptType));
                return false;
            }

            // open a preview
            asset.SetHasLocalFile(_scriptType, true);

            var projectPath = m_selectedProjectPath;
            var srcPackage = asset.GetLocalFilePath(_scriptType);

            ShowLoadingUI(false);
            m_btnCancel.Deactivated = true;
            m_btnGo.Deactivated = true; 

            IDE.CloseProject(() =>
            {
                string templateName = asset.DisplayName;
                Action finalActions = () =>
                {
                    var project = ProjectInfo.Current;
                    if (project != null)
                    {
                        project.defaultScriptType = DefaultScriptType;
                        project.templateType = TemplateTypeToString(asset.TemplateType);

                        var templateViewed = GetViewedTemplateList(templateName);
                        IDE.SendProjectCreatedAnalytic(projectPath, project.defaultScriptType, templateName, "official", templateViewed);
                    }
                    AddGitDefaults();


                };

                Command.execute("import_template_package", srcPackage, projectPath, finalActions);
            });

            return true;
        }
    }
}

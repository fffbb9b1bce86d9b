/*
 * Builds and runs the IDE start page: a title bar and a root grid added as windows, a banner cell
 * holding a slide carousel, tour panel or setup wizard, a content cell that swaps recent and new
 * project panels, and side media panels filled from a marketplace request. Initialise stores the
 * package, starts async side-panel and licence loads, builds the page and then subscribes to IDE
 * events. SetFlowState moves between Tour, Wizard and Normal, exiting the old state before
 * entering the new one. Layout callbacks size grid columns and rows from the window size and can
 * hide or restore the wizard. CloseStartScreen destroys the gadgets and clears m_bCreated, which
 * the handlers check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Core.CoreOS.FileAPI;
using CorePlugins.Attributes;
using Graphics;
using SolbeTec;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.Graphics;
using SolbeTec.KeyboardShortcuts;
using static SolbeTec.IDE;
using SolbeTec.Timers;


namespace SolbeTec.Plugins.StartScreen
{
	/// <summary>
	/// Page gadgets live in instance fields, while the IDE package, first-launch flag, dialog,
	/// licence list and shaders are static and outlast CloseStartScreen and re-creation.
	/// </summary>
	[Module("Start Screen", "")]
    public class StartScreenModule : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Returns the static Ide assigned in Initialise, so it is null before Initialise runs.
        /// </summary>
        public ModulePackage Package => Ide;

        /// <summary>
        /// Gradient colours read by BGRender and filled from the startscreen_style CSS through
        /// StyleManager.Set, which Initialise and CreateStartScreen both call.
        /// </summary>
        [CSS("bgColTop", "bg colour top")]
        public Colour bgCol0 { get; set; }
        [CSS("bgColBottom", "bg colour bottom")]
        public Colour bgCol1 { get; set; }
        
        /// <summary>
        /// Index order is fixed by CreateStartScreen: 0 new, 1 open, 2 import, 3 browse. Slot 0 is
        /// the radio button that ShowContentPanel presses and EnableTourButton(0) targets, and the
        /// tour gives slot i the icon number i + 1.
        /// </summary>
        private readonly SSTourButton[] m_buttons = new SSTourButton[4];

        /// <summary>
        /// Fill put on a hovered panel during the tour; HighlightElement sets it back to
        /// Colour.NOALPHA_Black on leave.
        /// </summary>
        [CSS("tour_hi_colour", "highlight colour for tour panels")]
        public Colour TourHiColour { get; set; } = new Colour(0xff3B3B3B);

        /// <summary>
        /// Last content sizes seen by SidePanelLayoutUpdate and RootLayoutUpdate. -1 never equals a
        /// real size, so the first layout pass after creation always recomputes; CloseStartScreen
        /// resets them to -1 for the same reason.
        /// </summary>
        private float m_sideW = -1;
        private float m_sideH = -1;
        private float m_width = -1;
        private float m_height = -1;

        /// <summary>
        /// The setter acts only when the value changes, so repeated CheckOffline calls with the
        /// same result do not re-run NewProjectPanel.SetOffline.
        /// </summary>
        private bool OfflineMode
        {
            get { return m_bOfflineMode;}
            set
            {
                if (value != m_bOfflineMode)
                {
                    m_bOfflineMode = value;
                    if (m_offlineLabel != null)
                    {
                        m_offlineLabel.RequestDisabled = !m_bOfflineMode;
                    }
                    m_newProjectPanel?.SetOffline(m_bOfflineMode, true);
                }
            }
        }
        /// <summary>
        /// Static and shared by every instance; set from CurrentUser.IsNewLocalUser only on the
        /// first creation and cleared when the new project panel is cancelled. While true the
        /// wizard numbers its steps without GetStarted and clicks the new project button for the
        /// user.
        /// </summary>
        private static bool NewUserFlow { get; set; }

        /// <summary>
        /// Offline if the user is flagged offline, the marketplace server is unavailable, the
        /// internet check fails, or s_bTestOffline is on. The || chain short-circuits, so when
        /// CurrentUser.Offline is true no network check runs.
        /// </summary>
        private void CheckOffline()
        {
            bool bOffline = CurrentUser.Offline || !HttpUtil.IsMarketplaceServerAvailable || !HttpUtil.CheckForInternetConnection();
            bOffline |= s_bTestOffline;
            OfflineMode = bOffline;
        }

        /// <summary>
        /// Static, so templates are initialised once in Initialise and reused by every
        /// NewProjectPanel built later.
        /// </summary>
        private static readonly ProjectTemplateManager TemplateMan = new ProjectTemplateManager();

        // will be true for first launch
        private static bool m_bFirstTime = true;
        /// <summary>
        /// Set by SetUserDetails on page creation, user change and language change; holds the
        /// thread's current culture until then.
        /// </summary>
        public static CultureInfo UICulture { get; private set; } = CultureInfo.CurrentCulture;

        /// <summary>
        /// Tint loaded into both tint shaders each tour frame; s_enableOverlay turns that tint off,
        /// and s_bTestOffline forces offline mode in CheckOffline.
        /// </summary>
        private static Colour s_overlayTint = new Colour(0xff666666);
        private static bool s_enableOverlay = true;
        private static bool s_bTestOffline = false;
        /// <summary>
        /// Thresholds in DPI pixels for RootLayoutUpdate: below minH height the top rows collapse
        /// and the wizard is hidden, and minCentreW is the width the centre column is pinned to
        /// when it would get too narrow.
        /// </summary>
        private static int minH = 800;
        private static int minCentreW = 800;

        /// <summary>
        /// Factory handed to ShowDialog, which destroys the previous dialog before calling it.
        /// </summary>
        public delegate GUIBase CreateDialogFunc();

        private GUIBase m_bannerRoot;
        private StartScreenBanner m_banner;
        private GUIBase m_panelSlideButtons;
        private Carousel m_carousel;
        /// <summary>
        /// Count of slides whose local image is ready; OnCarouselSlideReady adds slides to the
        /// banner only once it reaches the slide count.
        /// </summary>
        private int m_slidesCount;
        public const string FOLDER = "StartPage";
        /// <summary>
        /// CAROUSEL names the cache subfolder that GetCarouselCacheFiles resolves through
        /// SSDownloadCache.GetCacheDir.
        /// </summary>
        public const string CAROUSEL = "Banner";
        public const string CACHE = "${system_cache_directory}";

        /// <summary>
        /// Static, assigned in Initialise; layout creation and window adding, removal and focus in
        /// this class go through its WindowManager.
        /// </summary>
        public static ModulePackage Ide;
        private GUIBase m_bannerCell;
        private GUIBase m_contentCell;
        private GUIBase m_mediaCell;
        private Grid m_mediaGrid;
        private Label m_tourTitleLabel;
        private Label m_tourDescLabel1;
        private Label m_tourDescLabel2;
        private StackPanel m_labelStack;
        private Label m_tourSkipLabel;
        private SSTourIcon m_titleTourIcon;
        private SSTourIcon m_labelTourIcon;
        private GUIBase m_titleBar;
        private Label m_offlineLabel;
        private Label m_welcomeLabel;
        private Grid m_rootGrid;
        private Grid m_centreGrid;
        /// <summary>
        /// Snapshot of the root grid's column layout taken right after the grid is created, before
        /// RootLayoutUpdate edits it, so it keeps the layout file's defaults for later restores.
        /// </summary>
        private GridLayout[] m_defaultGridLayout;
        private RecentProjectsPanel m_recentProjects;
        private NewProjectPanel m_newProjectPanel;
        private ScrollPanel m_newProjectFrame;
        private ScrollPanel m_alphaOverlay;
        private TextureRef m_bgTex;
        private static Shader TintShader;
        private static Shader TintShader_NoTex;
        /// <summary>
        /// True between CreateStartScreen and CloseStartScreen; the event and timer handlers check
        /// it so they leave a closed page alone.
        /// </summary>
        private bool m_bCreated;
        private bool m_bOfflineMode;
        /// <summary>
        /// Auto-restarting 30 second timer made once in Initialise, started by CreateStartScreen
        /// and stopped by CloseStartScreen.
        /// </summary>
        private EvdaRenTimer m_netCheckTimer;
        private GUIBase m_tourPanel;
        private GUIBase m_wizardPanel;
        private Label m_wizTitleLabel;
        private CheckBox m_wizShowCheck;
        private Label m_wizCloseLabel;
        private GUIBase m_wizLabelStack;

        /// <summary>
        /// Set when HideWizardPanel forced Normal because the window was too short, so
        /// ShowWizardPanel only brings back a wizard hidden that way and not one the user closed.
        /// </summary>
        bool m_wizPanelHidden;

        /// <summary>
        /// Registers named glyphs for the icon font and the StartScreenPrefs preference type; meant
        /// to run once at plugin load, before a page is built.
        /// </summary>
        public static void PluginInitialised()
        {
            IconTTF.Indirection.Add("icon_new_game_strip", 0xE900u);
            IconTTF.Indirection.Add("icon_new_live_wallpaper", 0xE901u);
            IconTTF.Indirection.Add("icon_browse_folder", 0xE902u);
            IconTTF.Indirection.Add("icon_browse_external", 0xE903u);
            IconTTF.Indirection.Add("icon_templates", 0xE904u);
            IconTTF.Indirection.Add("icon_platformer_template", 0xE905u);
            IconTTF.Indirection.Add("icon_newblank_template", 0xE906u);
            IconTTF.Indirection.Add("icon_grid_view", 0xE907u);
            IconTTF.Indirection.Add("icon_list_view", 0xE908u);
            IconTTF.Indirection.Add("icon_tooltip_hex", 0xE909u);
            
            IconTTF.Indirection.Add("img_chevron_down", 0xE921u);
            
            SolbeTec.Core.Utils.Preferences.PreferencesManager.Register(typeof(StartScreenPrefs));
        }

        /// <summary>
        /// Sends one start_page_marketing analytics event whose data is a flat array of alternating
        /// keys and values: location, name and link.
        /// </summary>
        internal static void Analytics_SendMarketingClick(string _location, string _title, string _url)
        {
            string[] analyticsData = { "location", _location, "name", _title, "link", _url };
            SolbeTec.IDE.Analytics_Send("start_page_marketing", analyticsData);
        }

        /// <summary>
        /// None is only the value before the first SetFlowState call; leaving None or Normal runs
        /// no exit step.
        /// </summary>
        private enum eFlowState
        {
            None,
            Tour,
            Wizard,
            Normal,
        }
        private static eFlowState ms_testState = eFlowState.Wizard;
        
        /// <summary>
        /// Current flow state; change it only through SetFlowState so the old state's panel and
        /// handlers are torn down first.
        /// </summary>
        eFlowState m_state = eFlowState.None; 
        /// <summary>
        /// Last wizard step, recorded even while the wizard is not showing so ShowWizardPanel can
        /// return to it.
        /// </summary>
        eWizardState m_wizardState;
        /// <summary>
        /// The numeric values are the step numbers shown to the user: GetStarted 1,
        /// SelectProjectType 2, SelectTemplate 3, EnterDetails 4; Count aliases EnterDetails, so
        /// the total is 4.
        /// </summary>
        private enum eWizardState
        {
            None,
            GetStarted,
            SelectProjectType,
            SelectTemplate,
            EnterDetails,
            Count = EnterDetails
        }
		/// <summary>
		/// Order matters: the timer must exist before CreateStartScreen starts it, the style is
		/// applied before building so the CSS-bound colours are set, and the side-panel and licence
		/// loads start first so their replies may land at any time. m_bFirstTime is cleared only
		/// after CreateStartScreen, so first-launch wizard logic runs once per process.
		/// Subscriptions use DoEveryTime and stay attached across close and reopen.
		/// </summary>
		public void Initialise(ModulePackage _ide)
        {
            Desktop mainDesktop = DesktopManager.Get(DesktopManager.PrimaryDesktop);
            Log.WriteLine(eLog.Debug, $"StartScreen Init: Display Size w:{GUI.WindowManager.Width} " +
                $"h:{GUI.WindowManager.Height} dpi:{mainDesktop?.DpiX.dpi} dpiFactor:{mainDesktop?.DpiXFactor }");

            Ide = _ide;
            
            m_netCheckTimer = new EvdaRenTimer(true, 30*1000, OnNetCheckElapsed);		// auto restart 30 seconds
			
            StyleManager.Set(this, "startscreen_style");

            SSDownloadCache.CreateCacheFolders();
            LoadSidePanelData( );
            
            TemplateMan.Initialise();
            
            LoadLicences();

            CreateStartScreen();

            // first time init done
            m_bFirstTime = false;

            // The shaders are static and fetched once; the tour's pre-render hook and PopHighlight
            // install them.
            if (TintShader == null)
            {
                TintShader = ShaderManager.Get("tint");
            }
            if (TintShader_NoTex == null)
            {
                TintShader_NoTex = ShaderManager.Get("tint_notex");
            }
            
            // CloseStartScreen takes a string so it fits this event; the page closes whenever a
            // project load begins.
            IDE.OnProjectLoadBegun.DoEveryTime(CloseStartScreen);
            IDE.OnUserChanged.DoEveryTime(UserChanged);
            IDE.OnLicenseChanged.DoEveryTime(LicenseChanged);
            PreferencesManager.OnLoaded.DoEveryTime(OnPreferencesLoaded);
            Language.OnLanguageUpdated.DoEveryTime(LanguageUpdated);
        }
        
        /// <summary>
        /// Re-resolves UICulture and refreshes the recent projects list, but only while the page
        /// exists.
        /// </summary>
        private void UserChanged()
        {
            if (m_bCreated)
            {
                SetUserDetails();
                if (m_recentProjects != null)
                {
                    m_recentProjects.Refresh();
                }
            }
        }
        
        /// <summary>
        /// Can fire while the page is closed, but m_newProjectPanel is null then, so nothing
        /// happens.
        /// </summary>
        private void LicenseChanged()
        {
            if (m_newProjectPanel != null)
            {
                m_newProjectPanel.RefreshOnLicenseChange();
            }
        }

        
        private void OnPreferencesLoaded()
        {
            // If the wizard is showing and the loaded preferences say not to show it, hide wizard
            if (m_bCreated && m_state == eFlowState.Wizard && !PreferencesManager.Get<bool>("cloud.Start Page.ShowSetupWizard"))
            {
                // Switching to Normal runs ExitWizard, which only writes the preference again if
                // its checkbox is ticked.
                SetFlowState(eFlowState.Normal);
            }
        }
        
        /// <summary>
        /// Same refresh as UserChanged, since culture and recent project text follow the language.
        /// </summary>
        private void LanguageUpdated() 
        { 
            if (m_bCreated)
            {
                SetUserDetails();
                if (m_recentProjects != null)
                {
                    m_recentProjects.Refresh();
                }
            }
        }
        
        /// <summary>
        /// Timer tick; the m_bCreated check makes a tick after close do no work.
        /// </summary>
        private void OnNetCheckElapsed()
        {
			if (m_bCreated)
			{
            	CheckOffline();
			}
        }

        /// <summary>
        /// Whether the last OnTemplateSelect reported a template project; set by the wizard
        /// handler.
        /// </summary>
        private bool m_bTemplateSelected = false;

        /// <summary>
        /// Number of media_cellN slots CreateSidePanel looks for; item positions outside 0 to 4 are
        /// ignored by PopulateMediaCells.
        /// </summary>
        const int	kNumMediaCells = 5;
        private List<SidePanelItem> 	m_sidePanelData;
        private Grid 					m_tutorialsPanel;
        private SSMediaPanel[] 			m_mediaPanels;

        /// <summary>
        /// Depth of highlighted gadgets currently rendering during the tour; the root grid's
        /// pre-render hook resets it to 0 each frame.
        /// </summary>
        private int m_highlightCount = 0;
        //  - - - - - -

        #region Carousel
        private void CreateCarousel()
        {
            // Loads the banner layout into the banner cell and asks CarouselManager for slides;
            // the answer arrives later in GetCarouselSuccess or GetCarouselFailure.
            IList<IGadget> glist = Ide.WindowManager.CreateLayout("StartScreenBanner");
            if (glist == null || glist.Count == 0)
            {
                NorraVio.BreakDebugger();
                Log.WriteLine(eLog.Error, "Start Screen: No layout was found");
                return;
            }

            GUIBase bannerRoot = glist[0] as GUIBase;
            bannerRoot.ContentColour = Colour.NOALPHA_Black;
            m_bannerRoot = bannerRoot;
            m_banner = bannerRoot.FindGadget<StartScreenBanner>("panel_slides");
            // Clears any slide buttons in the layout so only the ones AddSlideImage creates
            // remain.
            m_panelSlideButtons = bannerRoot.FindGadget("stack_slide_buttons");
            if (m_panelSlideButtons != null)
            {
                RemoveChildGadgets(m_panelSlideButtons);
            }

            m_bannerCell.AddChildGadget(m_bannerRoot);
            // Disabled until AddSlideImage adds the first slide, so an empty banner stays hidden.
            m_bannerRoot.RequestDisabled = true;

            CarouselManager.GetCarousel(GetCarouselSuccess, GetCarouselFailure);
        }

        /// <summary>
        /// Called once per slide whose local file is ready, from the file check or after a download
        /// write. Only the call that brings m_slidesCount up to the slide count adds all slides and
        /// starts the banner. Example: with 3 slides the first two calls return early and the third
        /// adds all 3, each with a slide button since the count is above 1.
        /// </summary>
        private void OnCarouselSlideReady()
        {
            // The banner can be destroyed by CloseStartScreen while file checks or downloads are
            // still pending.
            if (m_banner.Destroyed)
            {
                return;
            }

            m_slidesCount++;
            if (m_slidesCount < m_carousel.Slides.Count)
            {
                return;
            }

            // all slides are available, add them to the banner
            bool addSlideButtons = m_carousel.Slides.Count > 1;
            foreach (CarouselSlide slide in m_carousel.Slides)
            {
                AddSlideImage(slide.LocalFilename, slide, addSlideButtons);
            }
            m_banner.Start();
        }

        private void AddSlideImage(string _localpath, CarouselSlide _slide, bool _addSlideButton)
        {
            if (m_banner.Destroyed)
            {
                return;
            }

            m_bannerRoot.RequestDisabled = false;

            string link = _slide == null ? "" : _slide.Link;
            if (link != null && link.StartsWith("yystartpage:///Link/"))
            {
                link = link.Substring("yystartpage:///Link/".Length);
            }

            // A button is only made when asked for, so a single-slide banner passes null to
            // AddSlide.
            StartScreenSlideButton slideButton = null;
            if (_addSlideButton)
            {
                slideButton = new StartScreenSlideButton();
                slideButton.Banner = m_banner;
                m_panelSlideButtons.AddChildGadget(slideButton);
            }

            m_banner.AddSlide(_localpath, link, slideButton);
        }

        /// <summary>
        /// Resets the ready counter and, when new slides exist, clears the old ones; each slide's
        /// local file is then checked, counting present files as ready at once and downloading
        /// missing ones first.
        /// </summary>
        private void DisplayCarousel(Carousel _carousel)
        {
            m_slidesCount = 0;

            if (_carousel.Slides.Count > 0)
            {
                RemoveChildGadgets(m_banner);
            }

            foreach (CarouselSlide slide in _carousel.Slides)
            {
                string localpath = slide.LocalFilename;
                // The check is asynchronous, so readiness for cached and downloaded slides can
                // arrive in any order.
                FileSystem.FileExists(localpath,
                    delegate (object _result, object _data)
                    {
                        if ((FileError)_result == FileError.NoError)
                        {
                            OnCarouselSlideReady();
                            return;
                        }
                        DownloadCarouselImage(localpath, slide);
                    },
                    delegate (FileError _result, string _message, object _data)
                    {
                        NorraVio.BreakDebugger();
                        Log.WriteLine(eLog.Warn, "Carousel slide failed file check: " + _message);
                    });
            }
        }

        /// <summary>
        /// Returns at once if the banner is gone or the user is offline. The download runs
        /// asynchronously; its completion handler skips cancelled, failed or empty results and
        /// defers the file write to the main thread through OnPostInput.
        /// </summary>
        private void DownloadCarouselImage(string _localpath, CarouselSlide _slide)
        {
            if (m_banner.Destroyed)
            {
                return;
            }

            if (CurrentUser.Offline)
            {
                return;
            }

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadDataCompleted += delegate (object _sender, DownloadDataCompletedEventArgs _args)
                    {
                        if (_args.Cancelled || _args.Error != null)
                        {
                            return;
                        }
                        if (_args.Result == null || _args.Result.Length == 0)
                        {
                            return;
                        }

                        // write the image on the main thread
                        GUI.WindowManager.OnPostInput.DoOnce(delegate
                        {
                            FileSystem.WriteBinary(_localpath, _args.Result,
                                delegate (object _result, object _data)
                                {
                                    OnCarouselSlideReady();
                                },
                                delegate (FileError _result, string _message, object _data)
                                {
                                    // A slide whose image cannot be written is removed from
                                    // m_carousel.Slides before signalling, so the total
                                    // OnCarouselSlideReady compares against shrinks with it.
                                    // Example: 3 slides with the first failing gives total 2 and
                                    // count 1, then the next success reaches 2 and shows the rest.
                                    m_carousel.Slides.Remove(_slide);
                                    OnCarouselSlideReady();
                                });
                        });
                    };
                    client.DownloadDataAsync(new Uri(_slide.ImageUrl));
                }
            }
            catch (Exception exception)
            {
                NorraVio.PrintException("Carousel image download failed", exception);
            }
        }

        /// <summary>
        /// Keeps only cached PNGs whose file name matches a current slide's local file name; the
        /// match is by name alone, so directories are not compared.
        /// </summary>
        private void DeleteOldCarouselCache(Carousel _carousel)
        {
            string[] paths = new string[_carousel.Slides.Count];
            for (int i = 0; i < _carousel.Slides.Count; i++)
            {
                paths[i] = FileAPIPath.GetFileName(_carousel.Slides[i].LocalFilename);
            }

            GetCarouselCacheFiles(delegate (string[] _files)
            {
                foreach (string file in _files)
                {
                    if (!paths.Contains(FileAPIPath.GetFileName(file)))
                    {
                        FileSystem.DeleteFile(file, null, null, 999, null);
                    }
                }
            });
        }

        /// <summary>
        /// Stored before the destroyed check so pending download callbacks can still reach
        /// m_carousel.
        /// </summary>
        private void GetCarouselSuccess(Carousel _carousel)
        {
            m_carousel = _carousel;
            if (m_banner.Destroyed)
            {
                return;
            }

            DisplayCarousel(_carousel);
            DeleteOldCarouselCache(_carousel);
        }

        /// <summary>
        /// If the banner still exists, shows the first cached PNG as a single slide with no link
        /// and no button; a missing or empty cache leaves the banner disabled. The reason is only
        /// logged at debug level.
        /// </summary>
        private void GetCarouselFailure(CarouselManager.eFailureReason _reason, string _message)
        {
            if (!m_banner.Destroyed)
            {
                // fall back to the first cached image
                GetCarouselCacheFiles(delegate (string[] _files)
                {
                    if (_files == null || _files.Length == 0)
                    {
                        return;
                    }

                    GUI.WindowManager.OnPostInput.DoOnce(delegate
                    {
                        RemoveChildGadgets(m_banner);
                        AddSlideImage(_files[0], null, false);
                        m_banner.Start();
                    });
                });
            }

            switch (_reason)
            {
                case CarouselManager.eFailureReason.NoInternetConnection:
                    Log.WriteLine(eLog.Debug, "Start page carousel failed, no internet connection: " + _message);
                    break;
                case CarouselManager.eFailureReason.ServerNotResponding:
                    Log.WriteLine(eLog.Debug, "Start page carousel failed, server not responding: " + _message);
                    break;
                case CarouselManager.eFailureReason.Timeout:
                    Log.WriteLine(eLog.Debug, "Start page carousel failed, timeout: " + _message);
                    break;
                case CarouselManager.eFailureReason.SerializationError:
                    Log.WriteLine(eLog.Debug, "Start page carousel failed, serialization error: " + _message);
                    break;
                default:
                    Log.WriteLine(eLog.Debug, "Start page carousel failed, unknown reason: " + _message);
                    break;
            }
        }

        /// <summary>
        /// Calls _complete only when the cache directory exists, passing its top-level PNG files;
        /// otherwise this method does not call it.
        /// </summary>
        private static void GetCarouselCacheFiles(Action<string[]> _complete)
        {
            string dir = SSDownloadCache.GetCacheDir(CAROUSEL);
            FileSystem.DirectoryExists(dir,
                delegate (object _result, object _data)
                {
                    if ((FileError)_result == FileError.NoError)
                    {
                        FileSystem.GetFiles(dir, "*.png", SearchOption.TopDirectoryOnly,
                            delegate (object _files, object _userData)
                            {
                                _complete(_files as string[]);
                            }, null);
                    }
                }, null);
        }

        /// <summary>
        /// Iterates over a copy of the child list because removing children while enumerating the
        /// live collection would change it mid-loop. Children are also destroyed unless _destroy is
        /// false; exceptions are logged, not rethrown.
        /// </summary>
        private static void RemoveChildGadgets(GUIBase _guibase, bool _destroy = true)
        {
            try
            {
                if (_guibase.ChildGadgets != null)
                {
                    foreach (GUIBase child in _guibase.ChildGadgets.ToList())
                    {
                        child.RemoveFromParent();
                        if (_destroy)
                        {
                            child.Destroy();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                NorraVio.PrintException("StartPage RemoveChildGadgets layout error", exception);
            }
        }
        #endregion

        /// <summary>
        /// Builds the whole page and pairs with CloseStartScreen; ShowStartPage guards it with
        /// m_bCreated. It adds the title bar and root grid as windows, wires the buttons, builds
        /// the side and content panels, picks the flow state and registers layout handlers. On the
        /// first creation the ShowSetupWizard preference chooses Wizard or Normal; later creations
        /// go to Normal.
        /// </summary>
        private void CreateStartScreen()
        {
            m_bCreated = true;

            // care if the IDE window is in unusual state
            Desktop mainDesktop = DesktopManager.Get(DesktopManager.PrimaryDesktop);
            if (mainDesktop != null)
            {
                string title = FormatWindowTitle(Language.GetString("StartPage_Title"));
                mainDesktop.Title = title;
            }

            // m_IDEMenuEnabled is static, so the menu bars are enabled and start_screen_ready runs
            // once per process, not on each reopen.
            if (!m_IDEMenuEnabled)
            {
                m_IDEMenuEnabled = true;
                Ide.WindowManager.EnableIDEMenuBars(true);
                Command.execute("start_screen_ready");
            }

            // load style CSS info - so that we are up to date with user changes
            StyleManager.Set(this, "startscreen_style");
            
            // MAIN WINDOW

            // Create the titlebar row
            IList<IGadget> glist = Ide.WindowManager.CreateLayout("StartScreen_TitleBar");
            // Assumes the StartScreen_TitleBar layout yields at least one gadget and that the
            // first is a GUIBase.
            GUIBase titleBar = glist[0] as GUIBase;
            titleBar.HandleMouseEvents = true;
            Ide.WindowManager.AddWindow(titleBar);		// allow interaction
			m_titleBar = titleBar;

            // Aligns the title bar with the top of the master desktop toolbar in pixels;
            // RootLayoutUpdate repeats this when the toolbar moves.
            GUIBase masterEditor = Ide.WindowManager.GetDesktopDetails(IDE.MasterDesktopID)?.MasterToolBar;
            if (masterEditor != null)
            {
                m_titleBar.Top = new GUIMeasurement(masterEditor.AbsoluteContentRect.top,eGUIMeasurementMode.Pixels);
            }
            
            m_welcomeLabel = m_titleBar.FindGadget<Label>("welcome_label");
            SetUserDetails();
            
            // offline logic
            m_bOfflineMode = false;
            // The backing field is reset directly, bypassing the setter, so CheckOffline's setter
            // call only reaches the panels when it finds the IDE offline.
            CheckOffline();
            m_netCheckTimer.Start();

            // Create the root grid
            glist = Ide.WindowManager.CreateLayout("StartScreen_RootGrid2");
            Grid rootGrid = glist[0] as Grid;
            m_bannerCell = rootGrid.FindGadget("banner_cell");
            GUIBase headersCell = rootGrid.FindGadget("header_cell");
            m_contentCell = rootGrid.FindGadget("content_cell");

            // The root grid starts where the title bar ends. Example: a title bar at top 30 with
            // height 40 puts the grid top at 70 pixels.
            float titleHeight = m_titleBar.Top.ToPixels(rootGrid) + m_titleBar.Height.ToPixels(rootGrid);
            rootGrid.Top = new GUIMeasurement(titleHeight, eGUIMeasurementMode.Pixels);
            rootGrid.Bottom = GUIMeasurement.NativePixels(0);
            Ide.WindowManager.AddWindow(rootGrid);
            m_rootGrid = rootGrid;
			
			m_centreGrid = rootGrid.FindGadget<Grid>("centre_grid");
			// Copied before any RootLayoutUpdate changes the columns, so it keeps the layout
			// file's default column widths.
			m_defaultGridLayout = m_rootGrid.GridColumnLayout.ToArray();

            // button bar
            glist = Ide.WindowManager.CreateLayout("StartScreen_ButtonBar");
			GUIBase buttonBar = glist[0] as GUIBase;
            m_buttons[0] = buttonBar.FindGadget<SSTourButton>("button_new");
            m_buttons[1] = buttonBar.FindGadget<SSTourButton>("button_open");
            m_buttons[2] = buttonBar.FindGadget<SSTourButton>("button_import");
            m_buttons[3] = buttonBar.FindGadget<SSTourButton>("button_browse");
            headersCell.AddChildGadget(buttonBar);

            // new project defaults to pressed
            m_buttons[0].m_button.ButtonFlags |= eButtonFlags.RADIO_CHECK;
            
            // Handlers are attached once per creation, as each creation builds a new button bar.
            m_buttons[0].m_button.OnButtonClick.DoEveryTime(NewProjectClick);
            m_buttons[1].m_button.OnButtonClick.DoEveryTime(OpenProjectClick);
            m_buttons[2].m_button.OnButtonClick.DoEveryTime(ImportClick);
            m_buttons[3].m_button.OnButtonClick.DoEveryTime(BrowseTutorialsClick);
            
            // The logo is drawn each frame by BGRender, which is attached to the root grid's
            // client render.
            m_bgTex = TextureManager.Load(GUIStyle.ResolveGUIPath("StartScreen/G_cropped.png"));
            rootGrid.OnClientRender.DoEveryTime(BGRender);

            // Create the sidepanel
            GUIBase mediaCell = rootGrid.FindGadget("media_cell");
            m_mediaGrid = rootGrid.FindGadget<Grid>("media_grid");

            // Creates the media panels, which also fills them if LoadSidePanelData has already
            // replied.
            CreateSidePanel(mediaCell);
            m_mediaCell = mediaCell;
            
            // content panels
            m_recentProjects = new RecentProjectsPanel(Ide.WindowManager, true);
            m_newProjectPanel = new NewProjectPanel(Ide.WindowManager, TemplateMan);
            // Cancelling goes back to recent projects, ends the new-user flow and resets the
            // wizard to its first step; SetWizardState changes labels only while the wizard shows.
            m_newProjectPanel.OnCancel += delegate
            {
                ShowContentPanel(eContentPanel.RecentProjects);
                NewUserFlow = false;
                SetWizardState(eWizardState.GetStarted);
            };

            // Recent projects is always the first content; the new-user wizard path switches to
            // the new project panel inside StartWizard.
            ShowContentPanel(eContentPanel.RecentProjects);

            if (!m_bFirstTime)
            {
                SetFlowState(eFlowState.Normal);
            }
            else
            {
                NewUserFlow = CurrentUser.IsNewLocalUser;

                bool showWizard = PreferencesManager.Get<bool>("cloud.Start Page.ShowSetupWizard");
                if (showWizard)
                {
                    SetFlowState(eFlowState.Wizard);
                }
                else
                {
                    SetFlowState(eFlowState.Normal);
                }
            }

            m_rootGrid.OnLayoutUpdate.DoEveryTime(RootLayoutUpdate);
            m_mediaCell.OnLayoutUpdate.DoEveryTime(SidePanelLayoutUpdate);
            m_tutorialsPanel.Top = GUIMeasurement.NativePixels(0);

            // layout event for slide panel
            m_bannerCell.OnLayoutUpdate.DoEveryTime(
                delegate(bool _updated, rect _contentArea, rect _clipArea)
                {
                    // In tour or wizard mode, disables the label stack when the banner cell is
                    // narrower than s_minTourInfoWidth DPI pixels. Example: 1000 screen pixels at
                    // a 0.5 conversion is 500 DPI pixels, under 780, so the stack is disabled.
                    if (m_state == eFlowState.Tour || m_state == eFlowState.Wizard)
                    {
                        if(m_wizLabelStack != null && !m_wizLabelStack.Destroyed)
                        {
                            // pixel measure is normalised to 1x display density
                            // convert to dpi:
                            float _rootWidthDPIPixels = _contentArea.w * m_rootGrid.ScreenToDPIPixelConversion;
                            bool _disable = _rootWidthDPIPixels < s_minTourInfoWidth;
                            m_wizLabelStack.RequestDisabled = _disable;
                        }
                    }
                });
        }

        /// <summary>
        /// Resizes the media cell toward the 490:785 aspect, about 0.624, caching the last size to
        /// skip repeat work. A cell narrower than that is widened, with the widening capped at 80
        /// times the root grid's ScreenToDPIPixelConversion; if the cap bites, the height shrinks
        /// and the cell is offset by half the change. Example at conversion 1: w 300, h 600 gives
        /// target width 374.6, delta -74.6 and newH 600, so only the width grows.
        /// </summary>
        private void SidePanelLayoutUpdate(bool _updated, rect _contentArea, rect _clipArea)
        {
            if (_contentArea.w == m_sideW && _contentArea.h == m_sideH)
            {
                return;
            }

            m_sideW = _contentArea.w;
            m_sideH = _contentArea.h;

            float w = _contentArea.w;
            float h = _contentArea.h;

            float srcW = 490;
            float srcH = 785;
            float imgAspect = srcW / srcH;

            float cellAspect = w / h;
            // img wider than cell, extend width
            if (cellAspect < imgAspect)
            {
                // keep height, compute newWidth
                float newW = h * imgAspect;
                float delta = w - newW;

				// Example at conversion 1: w 200, h 600 gives newW 374.6 and delta -174.6, clamped
				// to -80, so newH is 280 / 0.624, about 448.6; the height changes by about -151
				// and the position by about -76.
				delta = Math.Max(delta, -80f * m_rootGrid.ScreenToDPIPixelConversion);
				
                float newH = (w - delta) / imgAspect;

                m_mediaCell.Layout.AdjustAreaDimensions(m_mediaCell.DPIPixelToScreenConversion, -delta, newH - h, true);
                m_mediaCell.Layout.AdjustAreaPositions(0, (newH - h) * 0.5f);
            }
            // center
            else if (cellAspect > imgAspect)
            {
                float newH = h * imgAspect;
                // newH here holds the target width, h times the aspect; delta is negative, so the
                // width shrinks. Example: w 600, h 600 gives 374.6 and delta -225.4.
                float delta = newH - w;
                m_mediaCell.Layout.AdjustAreaDimensions(m_mediaCell.DPIPixelToScreenConversion, delta, 0, true);
            }
        }

        /// <summary>
        /// Runs on every root grid layout pass. It first keeps the title bar and root grid under
        /// the master toolbar, then, only when the content size changed, converts it to DPI pixels
        /// and picks column widths and row heights. Column changes trigger a forced relayout; row
        /// layouts are assigned on every size change. Wizard hiding or restoring is queued to run
        /// after layout, chosen by height.
        /// </summary>
        private void RootLayoutUpdate(bool _updated, rect _contentArea, rect _clipArea)
        {
            // keep us lined up with top bar
            Desktop mainDesktop = DesktopManager.Get(DesktopManager.PrimaryDesktop);
            GUIBase masterEditor = Ide.WindowManager.GetDesktopDetails(IDE.MasterDesktopID)?.MasterToolBar;
            if (masterEditor != null)
            {
                float newTop = masterEditor.AbsoluteContentRect.top;
                // Done before the size cache check so toolbar moves are followed even when the
                // grid size is unchanged.
                if (m_titleBar?.Top?.ToPixels(m_titleBar) != newTop)
                {
                    m_titleBar.Top = new GUIMeasurement(masterEditor.AbsoluteContentRect.top,eGUIMeasurementMode.Pixels);

                   float titleHeight = m_titleBar.Top.ToPixels(m_titleBar) + m_titleBar.Height.ToPixels(m_titleBar);
                   
                   m_rootGrid.Top = new GUIMeasurement(titleHeight, eGUIMeasurementMode.Pixels);
                }
            }
            
            if (_contentArea.w == m_width && _contentArea.h == m_height)
            {
                return;		// no change
            }

            m_width = _contentArea.w;
            m_height = _contentArea.h;

            // The cache is updated first, so a zero or negative size is remembered and not retried
            // until the size changes.
            if (m_width <= 0 || m_height <= 0)
                return;

            float dpiFactor = m_rootGrid.ScreenToDPIPixelConversion;
			
            float w = dpiFactor * m_width;
            float h = dpiFactor * m_height;

            // adjust from layout
            GridLayout[] layout = m_rootGrid.GridColumnLayout.ToArray();
            // banner widths
            float toolWidth = 194;
      
            // Column 0 only grows once the width passes 1726, that is 1920 minus 194. Example: w
            // 1800 gives column 0 = 74 pixels; w 1500 gives 0.
            if (w < 1920)
            {
                // using the screen width as reference, down-scaling the play area is not enough, 
                // but we don't want to scale the tool area down yet. 
                float deltaWidth = w - (1920-toolWidth);
                deltaWidth = Math.Max(deltaWidth, 0);
                layout[0] = new GridLayout(deltaWidth,eGridLayoutMode.Pixels);

                // Below 1080 the centre column takes all remaining space and column 2 sizes to its
                // content.
                if (w < 1080)
                {
                    layout[1] = new GridLayout(1.0f,eGridLayoutMode.Star);
                    layout[2] = new GridLayout(0,eGridLayoutMode.Auto);
                }
                else
                {
                    layout[1] = m_defaultGridLayout[1];
                    // With column 0 at zero the centre keeps its default unless w times 1136/1726
                    // is under minCentreW. Example: w 1200 gives about 790, under 800, so the
                    // centre is pinned at 800 pixels; w 1500 gives about 987 and keeps the
                    // default.
                    if (deltaWidth == 0)
                    {
                        // when the layout cant expand any more, we let the tech area go beyond the window 
                        float scaleDown = 1136.0f / 1726.0f;
                        if (w * scaleDown < minCentreW)
                        {
                            layout[1] = new GridLayout(minCentreW,eGridLayoutMode.Pixels);
                        }
                    }
                    layout[2] = m_defaultGridLayout[2];
                }
            }
            else
            {
                // At 1920 or wider, columns 0 and 2 become fixed pixel widths from the defaults
                // and the centre is star-sized.
                layout[0] = new GridLayout(m_defaultGridLayout[0].value, eGridLayoutMode.Pixels);
                layout[1] = new GridLayout(1.0f, eGridLayoutMode.Star);
                layout[2] = new GridLayout(m_defaultGridLayout[2].value, eGridLayoutMode.Pixels);
            }
            
            // Only a difference in mode or value from the grid's current columns sets
            // layoutChanged and leads to the relayout below.
            bool layoutChanged = false;
            for (int i = 0; i < layout.Length; i++)
            {
                GridLayout g = m_rootGrid.GridColumnLayout[i];
                if (layout[i].mode != g.mode || layout[i].value != g.value)
                {
                    layoutChanged = true;
                    break;
                }
            }

            // handle vertical buttons
            GridLayout[] gridRowLayout = m_centreGrid.GridRowLayout;
            GridLayout[] gridRowLayoutMedia = m_mediaGrid.GridRowLayout;

            // handle wizard visibility
            if (h < minH)
            {
                // Below minH DPI pixels the top rows of the centre and media grids size to content
                // and HideWizardPanel is queued; otherwise they are 124 pixels and ShowWizardPanel
                // is queued, each to run once after the current layout pass.
                gridRowLayout[0] = new GridLayout(0, eGridLayoutMode.Auto);
                gridRowLayoutMedia[0] = new GridLayout(0, eGridLayoutMode.Auto);

                GUI.WindowManager.OnPostLayout.DoOnce(HideWizardPanel);
            }
            else
            {
                gridRowLayout[0] = new GridLayout(124,eGridLayoutMode.Pixels);
                gridRowLayoutMedia[0] = new GridLayout(124,eGridLayoutMode.Pixels);

                GUI.WindowManager.OnPostLayout.DoOnce(ShowWizardPanel);
            }
            
            m_centreGrid.GridRowLayout = gridRowLayout;
            m_mediaGrid.GridRowLayout = gridRowLayoutMedia;
			
            // dirty the layout when the settings have changed
            if (layoutChanged)
            {
                m_rootGrid.GridColumnLayout = layout;
                
                if (mainDesktop != null)
                {
                    // Forces an immediate relayout with the whole desktop as the area, then marks
                    // the layout dirty so absolute positions are recomputed.
                    rect dpiSpace = new rect(0, 0, mainDesktop.Width, mainDesktop.Height, false);
					m_rootGrid.UpdateLayout(true, true, dpiSpace, dpiSpace,dpiSpace, 1.0f, 0.0f, 0.0f);
					m_rootGrid.DirtyLayout();
                    m_rootGrid.Layout.DirtyAbsoluteLayout = true;
                }
            }
        }
        
        /// <summary>
        /// Drops any tour or wizard to Normal and records that it happened, so ShowWizardPanel can
        /// bring the wizard back when the window grows.
        /// </summary>
        void HideWizardPanel()
        {
            if (m_state != eFlowState.Normal)
            {
                SetFlowState(eFlowState.Normal);
                m_wizPanelHidden = true;
            }
        }
        
        /// <summary>
        /// Restores the wizard only if HideWizardPanel hid it and the preference still allows it.
        /// StartWizard resets to GetStarted, so the saved step is read first and set again
        /// afterwards.
        /// </summary>
        void ShowWizardPanel()
        {
            bool showWizard = PreferencesManager.GetSetting<bool>("cloud.Start Page.ShowSetupWizard");
            if (m_state == eFlowState.Normal && m_wizPanelHidden && showWizard)
            {
                eWizardState oldState = m_wizardState;
                
                SetFlowState(eFlowState.Wizard);
                
                SetWizardState(oldState);
            }
        }
        
        /// <summary>
        /// Stops the timer and destroys the title bar, root grid, overlay, panels and any open
        /// dialog, nulling each field so the next CreateStartScreen builds fresh gadgets. Returns
        /// at once when the page is not built, so a second call does nothing.
        /// </summary>
        private void CloseStartScreen(string path)
        {
            if (!m_bCreated)
            {
                return;
            }

            m_netCheckTimer.Stop();
            
            if (m_titleBar != null)
            {
                Ide.WindowManager.RemoveWindow(m_titleBar);
                m_titleBar.Destroy();
                m_titleBar = null;
            }
            if (m_rootGrid != null)
            {
                Ide.WindowManager.RemoveWindow(m_rootGrid);
                m_rootGrid.Destroy();
                m_rootGrid = null;
            }
            if (m_newProjectFrame != null)
            {
                Ide.WindowManager.RemoveWindow(m_newProjectFrame);
                m_newProjectFrame.Destroy();
                m_newProjectFrame = null;
            }
            if (m_alphaOverlay != null)
            {
                m_alphaOverlay.Destroy();
                m_alphaOverlay = null;
            }
            if (m_newProjectPanel != null)
            {
                m_newProjectPanel.Destroy();
                m_newProjectPanel = null;
            }
            if (m_newProjectFrame != null)
            {
                m_newProjectFrame.Destroy();
                m_newProjectFrame = null;
            }
            if (m_recentProjects != null)
            {
                m_recentProjects.Destroy();
                m_recentProjects = null;
            }

            // Dropping the array makes PopulateMediaCells return early until CreateSidePanel
            // builds new panels.
            m_mediaPanels = null;
            
            m_bCreated = false;
            // Reset so the size caches do not skip the first layout pass of the next creation.
            m_sideW = m_sideH = -1;
            m_width = m_height = -1;
            
            m_dialog?.Destroy();
            m_dialog = null;
        }


		/// <summary>
		/// Picks the UI culture through Language, passing the US_Customs machine preference to the
		/// lookup.
		/// </summary>
		private void SetUserDetails()
		{
			UICulture = Language.GetLanguageCulture(PreferencesManager.Get<bool>("machine.General Settings.US_Customs"));
		}

        /// <summary>
        /// Does nothing while the page already exists.
        /// </summary>
        [PluginFunction("show_start_page", "", "show the start page")]
        public void ShowStartPage()
        {
            if (m_bCreated)
            {
                return;
            }
            CreateStartScreen();
        }

        [PluginFunction("close_start_page", "", "close the start page")]
        public void CloseStartPage()
        {
            CloseStartScreen(null);
        }

        /// <summary>
        /// Covers the root grid with a mouse-handling overlay while a package import runs; a second
        /// call reuses the existing overlay, and the call is ignored when the page is closed.
        /// </summary>
        [PluginFunction("import_local_package", "", "local package import started")]
        public  void PackageImportBegin()
        {
            if (m_rootGrid == null)
            {
                return;
            }

            if (m_alphaOverlay == null)
            {
                m_alphaOverlay = new ScrollPanel();
                m_alphaOverlay.ContentColour = new Colour(0x80080000);
                m_alphaOverlay.HandleMouseEvents = true;
                m_rootGrid.AddGadget(m_alphaOverlay);
            }
        }
		
        /// <summary>
        /// Removes the overlay made by PackageImportBegin; does nothing if none exists.
        /// </summary>
        [PluginFunction("import_complete", "", "package import ended")]
        public void PackageImportEnd()
        {
            if (m_alphaOverlay != null)
            {
                m_alphaOverlay.Destroy();
                m_alphaOverlay = null;
            }
        }
        /// <summary>
        /// Builds the page if needed, then acts like a click on the new project button, which also
        /// moves the wizard to the project-type step.
        /// </summary>
        [PluginFunction("show_startscreen_newproject", "","show the start page")]
        public void ShowNewProjectPanel()
        {
            if (!m_bCreated)
            {
                CreateStartScreen();
            }
            NewProjectClick();
        }

        private void OnCloseProjectEvent()
        {
            CloseStartScreen(null);
        }
        
        private enum eContentPanel 
        {
            RecentProjects,
            NewProject
        }
        
        /// <summary>
        /// Swaps the content cell between the two panels by detaching one root panel and adding the
        /// other, and sets the new project button's pressed state to match.
        /// </summary>
        private void ShowContentPanel(eContentPanel _type)
        {
            switch (_type)
            {
                case eContentPanel.RecentProjects:
                    {
                        m_newProjectPanel.RootPanel.RemoveFromParent();
                        m_contentCell.AddChildGadget(m_recentProjects.RootPanel);
                        m_buttons[0].m_button.Pressed = false;
                    } break;
                case eContentPanel.NewProject:
                    {
                        CheckOffline();		// might have left the page open and switched to offline mode - changing games, exiting etc.
						m_recentProjects.RootPanel.RemoveFromParent();
                        m_contentCell.AddChildGadget(m_newProjectPanel.RootPanel);
                        // Store templates are requested only in Normal state.
                        bool bShowStoreTemplates = m_state == eFlowState.Normal;
                        m_newProjectPanel.Init(OfflineMode, bShowStoreTemplates);
                        m_buttons[0].m_button.Pressed = true;
                    } break;
            }
            
        }
        
        /// <summary>
        /// Index given to the latest ShowTourDescription call; -1 means the intro text.
        /// </summary>
        private int m_tourDescriptionIndex = -1;

        /// <summary>
        /// Single entry point for flow changes: runs the current state's exit step, then the new
        /// state's start step. Setting the same state again re-runs both steps for that state.
        /// _clearTour is only forwarded to ExitTour.
        /// </summary>
        void SetFlowState(eFlowState _state, bool _clearTour = true)
        {
            switch (m_state)
            {
                case eFlowState.Tour:	ExitTour(_clearTour); 		break;
                case eFlowState.Wizard: ExitWizard(); 		break;
            }

            m_state = _state;

            switch (m_state)
            {
                case eFlowState.Tour: 	StartTour();		break;
                case eFlowState.Wizard:	StartWizard();		break;
                case eFlowState.Normal: StartNormal();		break;
            }
        }

        /// <summary>
        /// Gives the buttons their mouse input back, hides their tour icons and loads the carousel
        /// into the banner cell.
        /// </summary>
        private void StartNormal()
        {
            for (int i = 0; i < m_buttons.Length; i++)
            {
                m_buttons[i].m_button.HandleMouseEvents = true;
                m_buttons[i].TourIcon.RequestDisabled = true;
            }

            CreateCarousel();
   
        }

        /// <summary>
        /// Loads the tour panel into the banner cell and attaches hover handlers to the buttons and
        /// recent panel. Buttons get icon numbers 1 to 4 and the recent panel 5; the number picks
        /// the StartScreen_TourTitle_n and StartScreen_TourDesc_n text. While the tour runs the
        /// root grid draws through global tint shaders, and highlighted gadgets switch back to
        /// standard shaders around their own rendering.
        /// </summary>
        private void StartTour()
        {
            // Read once here; the skip handler uses this captured value, so a later preference
            // change does not alter where skip leads.
            bool showWizard = PreferencesManager.Get<bool>("cloud.Start Page.ShowSetupWizard");
            
            GUIBase tourPanel = Ide.WindowManager.CreateLayout("StartScreen_TourPanelB")[0] as GUIBase;
            m_tourPanel = tourPanel;
            
            m_bannerCell.AddChildGadget(tourPanel);
            
            m_tourTitleLabel = tourPanel.FindGadget<Label>("title_label");
            m_labelStack = tourPanel.FindGadget<StackPanel>("label_stack");
            m_tourDescLabel1 = tourPanel.FindGadget<Label>("desc_label1");
            m_tourDescLabel2 = tourPanel.FindGadget<Label>("desc_label2");
            m_wizLabelStack =tourPanel.FindGadget("label_stack");
            
            SetHighlightMode(tourPanel, true);
            
            m_titleTourIcon = tourPanel.FindGadget<SSTourIcon>("title_tour_icon");
            SetHighlightMode(m_titleTourIcon, true);
            
            m_tourSkipLabel = tourPanel.FindGadget<Label>("skip_label");
            m_tourSkipLabel.HandleMouseEvents = true;
            m_tourSkipLabel.OnMouseDown.DoEveryTime(
                delegate (float _x, float _y, eMouseButtons _buttons)
                {
                    if(showWizard)
                    {
                        SetFlowState(eFlowState.Wizard);
                    }
                    else
                    {
                        SetFlowState(eFlowState.Normal);
                    }
                });
            m_tourSkipLabel.OnEnter.DoEveryTime(
                delegate (float _x, float _y, eMouseButtons _buttons)
                {
                    m_tourSkipLabel.StyleName = "ss_label_green_over";
                });
            m_tourSkipLabel.OnLeave.DoEveryTime(
                delegate (float _x, float _y, eMouseButtons _buttons)
                {
                    m_tourSkipLabel.StyleName = "ss_label_green";
                });

            // With no wizard to follow, the skip label caption becomes the skip-tour text.
            if(!showWizard)
            {
                m_tourSkipLabel.LocalisationCaption = "StartScreen_SkipTour";
            }

            // setup button
            SSTourIcon tourIcon = m_recentProjects.TourIcon;
            tourIcon.RequestDisabled = false;
            tourIcon.IconNumber = 5;
            SetHighlightMode(tourIcon, true);

            // setup the left TourButton hints
            for (int i = 0; i < m_buttons.Length; i++)
            {
                // Declared inside the loop so each hover delegate captures its own button.
                SSTourButton b = m_buttons[i];
                // Buttons stop taking clicks during the tour, so hovering only shows descriptions.
                // Example: hovering the open button, index 1, uses icon 2 and
                // StartScreen_TourTitle_2.
                b.m_button.HandleMouseEvents = false;
                b.IconNumber = i + 1;
                SetHighlightMode(b.TourIcon,true);
                b.OnEnter.DoEveryTime(
                    delegate (float _x, float _y, eMouseButtons _buttons)
                    {
                        HighlightElement(b,b.IconNumber);
                    });
                b.OnLeave.DoEveryTime(
                    delegate (float _x, float _y, eMouseButtons _buttons)
                    {
                        HighlightElement(b,-1);
                    });
            }
            
            // The surround panel takes the hover and gets TourHiColour, while the highlight render
            // hooks go on the root panel.
            GUIBase recentPanel = m_recentProjects.SurroundPanel;
            recentPanel.OnEnter.DoEveryTime(
                delegate (float _x, float _y, eMouseButtons _buttons)
                {
                    HighlightElement(m_recentProjects.RootPanel, 5, recentPanel);
                });
            recentPanel.OnLeave.DoEveryTime(
                delegate (float _x, float _y, eMouseButtons _buttons)
                {
                    HighlightElement(m_recentProjects.RootPanel, -1, recentPanel);
                });
            
            // highlight intercept
            m_rootGrid.OnPreRender.DoEveryTime(
                delegate(TimeSpan _deltatime, rect _contentArea)
                {
                    // Each frame starts with no highlighted gadget open, then installs the tint
                    // shaders for everything the root grid draws.
                    m_highlightCount = 0;

                    if (s_enableOverlay)
                    {
                        TintShader.SetColour("Tint", s_overlayTint);
                        TintShader_NoTex.SetColour("Tint", s_overlayTint);
                        ShaderManager.SetGlobalTextureShader(TintShader);
                        ShaderManager.SetGlobalFlatShader(TintShader_NoTex);
                    }
                });
            m_rootGrid.OnPostRender.DoEveryTime(
                delegate(TimeSpan _deltatime, rect _contentArea)
                {
                    // Standard shaders return after the grid draws, so later drawing is untinted.
                    ShaderManager.RestoreStandardShaders();
                });

            // find the description icon locations
            m_labelTourIcon = new SSTourIcon();
            // The # icon sits in the second description label and is moved onto the # in its text
            // by LabelLayoutUpdate.
            m_labelTourIcon.IconLabel = "#";
            
            m_tourDescLabel2.AddGadget(m_labelTourIcon);
            m_tourDescLabel2.OnLayoutUpdate.DoEveryTime(LabelLayoutUpdate);
        }
        
        /// <summary>
        /// Places the # icon on the # marker by measuring the text before it. Left is the prefix
        /// width plus the -6 offset, not below -2; Top is the prefix height minus one font height
        /// plus the offset y. Example: a prefix measuring 0 wide gives Left max(-6, -2) = -2.
        /// Returns while the label is detached for a specific description.
        /// </summary>
        private void LabelLayoutUpdate(bool _updated, rect _contentArea, rect _clipArea)
        {
            if (m_tourDescLabel2.parent == null)
            {
                return;
            }
            
            string caption = m_tourDescLabel2.GetAutoSizeMeasureString();
            int index = caption.IndexOf("#");
            if (index >= 0)
            {
                float height = m_tourDescLabel2.Font.FontForCurrentDPI().FontHeight;
                string preString = caption.Substring(0,index);
                m_tourDescLabel2.MeasureString(preString, out float preW, out float preH);

                m_labelTourIcon.Left = new GUIMeasurement(Math.Max(preW + m_labelIconOffset.x, -2), eGUIMeasurementMode.Pixels);
                m_labelTourIcon.Top = new GUIMeasurement(preH - height + m_labelIconOffset.y, eGUIMeasurementMode.Pixels);
            }
        }
        
        /// <summary>
        /// Restores standard shaders, drops the tour render hooks and highlights, destroys the tour
        /// panel and returns the buttons and recent panel to normal. The highlight set is copied
        /// first because SetHighlightMode removes entries during the loop.
        /// </summary>
        private void ExitTour(bool _clearTourPref)
        {
            ShaderManager.RestoreStandardShaders();

            // we can clear up all these intercept events before destroying the tour
            m_rootGrid.OnPreRender.ClearListeners();
            m_rootGrid.OnPostRender.ClearListeners();
            
            List<GUIBase> hiLights = m_hilightGadgets.ToList();
            foreach (GUIBase g in hiLights)
            {
                SetHighlightMode(g, false);
            }

            m_tourPanel?.Destroy();
            m_tourPanel = null;
            
            // clear up mouse over handlers and tour icons
            foreach(SSTourButton b in m_buttons)
            {
                b.m_button.HandleMouseEvents = true;
                b.TourIcon.RequestDisabled = true;
                b.IconNumber = -1;
                
                b.OnEnter.ClearListeners();
                b.OnLeave.ClearListeners();
            }
            
            m_recentProjects.TourIcon.RequestDisabled = true;
            m_recentProjects.SurroundPanel.OnEnter.ClearListeners();
            m_recentProjects.SurroundPanel.OnLeave.ClearListeners();
        }

        /// <summary>
        /// wiz_label1 to wiz_label3: step counter, step description and a third line cleared on
        /// every step.
        /// </summary>
        private readonly Label[] m_wizStepLabels = new Label[3];

        /// <summary>
        /// Loads the wizard panel into the banner cell, wires its close label to Normal and
        /// advances steps from new project panel events: picking a template type moves to
        /// SelectTemplate, picking a template to EnterDetails. It starts at GetStarted; in the
        /// new-user flow it then clicks the new project button, going straight to
        /// SelectProjectType.
        /// </summary>
        void StartWizard()
        {
            GUIBase wizPanel = Ide.WindowManager.CreateLayout("StartScreen_WizardPanel")[0] as GUIBase;
            m_wizardPanel = wizPanel;
            
            m_bannerCell.AddChildGadget(wizPanel);

            m_wizTitleLabel = wizPanel.FindGadget<Label>("title_label");
            m_wizStepLabels[0] = wizPanel.FindGadget<Label>("wiz_label1");
            m_wizStepLabels[1] = wizPanel.FindGadget<Label>("wiz_label2");
            m_wizStepLabels[2] = wizPanel.FindGadget<Label>("wiz_label3");
            m_wizShowCheck = wizPanel.FindGadget<CheckBox>("show_check");
            m_wizLabelStack = wizPanel.FindGadget("label_stack");
            m_wizShowCheck.LabelGadget.ContentColour = Colour.White;
            
            m_wizCloseLabel = wizPanel.FindGadget<Label>("close_label");
            m_wizCloseLabel.HandleMouseEvents = true;
            m_wizCloseLabel.OnMouseDown.DoEveryTime(
            delegate (float _mousex, float _mousey, eMouseButtons _buttons)
            {
                SetFlowState(eFlowState.Normal);
            });
            m_wizCloseLabel.OnEnter.DoEveryTime(
            delegate (float _mousex, float _mousey, eMouseButtons _buttons)
            {
                m_wizCloseLabel.StyleName = "ss_label_green_over";
            });
            m_wizCloseLabel.OnLeave.DoEveryTime(
            delegate (float _mousex, float _mousey, eMouseButtons _buttons)
            {
                m_wizCloseLabel.StyleName = "ss_label_green";
            });
            
            m_newProjectPanel.OnTemplateTypeSelected +=
                delegate
                {
                    SetWizardState(eWizardState.SelectTemplate);
                };
            
            m_newProjectPanel.OnTemplateSelect +=
                delegate(bool _templateProj)
                {
                    m_bTemplateSelected = _templateProj;
                    SetWizardState(eWizardState.EnterDetails);
                };
            
            m_wizPanelHidden = false;
            
            SetWizardState(eWizardState.GetStarted);
            
            if (NewUserFlow)
            {
                // fake a startscreen_new click
                m_buttons[0].m_button.ClickButton();
            }
        }
        
        /// <summary>
        /// Shows the tour icon only on the button at _index; -1 hides all of them.
        /// </summary>
        private void EnableTourButton(int _index)
        {
            for (int i = 0; i < m_buttons.Length; i++)
            {
                m_buttons[i].TourIcon.RequestDisabled = _index != i;
            }
        }
            
        /// <summary>
        /// Always records the step, but updates labels and icons only while the wizard shows. The
        /// counter shows the step value out of 4; in the new-user flow both drop by one because
        /// GetStarted is left out. Example: SelectTemplate shows 3 of 4 normally and 2 of 3 for a
        /// new user.
        /// </summary>
        void SetWizardState(eWizardState _state)
        {
            m_wizardState = _state;

            if (m_state == eFlowState.Wizard)
            {
                int stepNumber = (int)_state;
                int stepSize = (int)eWizardState.Count;
                if (NewUserFlow)
                {
                    stepNumber = (int)_state - 1;
                    stepSize--;
                }
                m_wizStepLabels[0].LocalisationArguments = new [] {stepNumber.ToString(), stepSize.ToString()};
                m_wizStepLabels[2].Caption = String.Empty;
             
                switch (_state)
                {
                    case eWizardState.GetStarted:
                    {
                        m_wizStepLabels[1].LocalisationCaption = "SS_Wizard_StepDesc_1";
                        EnableTourButton(0);
                        m_newProjectPanel.ShowTourIcons(-1);
                    } break;
                    case eWizardState.SelectProjectType:
                    {
                        m_wizStepLabels[1].LocalisationCaption = "SS_Wizard_StepDesc_2";
                        EnableTourButton(-1);
                        m_newProjectPanel.ShowTourIcons(0);
                    } break;
                    case eWizardState.SelectTemplate:
                    {
                        m_wizStepLabels[1].LocalisationCaption = "SS_Wizard_StepDesc_3";
                        // The selected type's blank-button caption, with line breaks made into
                        // spaces and wrapped in quotes, becomes the description argument.
                        string templateCaption = Language.GetString(m_newProjectPanel?.SelectedTemplateTypeInfo?.BlankButtonCaption);
                        templateCaption = templateCaption.Replace("\n", " ");
                        m_wizStepLabels[1].LocalisationArguments = new[] { $"\"{templateCaption}\"" };
                        EnableTourButton(-1);

                        m_newProjectPanel.ShowTourIcons(0);
                    } break;
                    case eWizardState.EnterDetails:
                    {
                        m_wizStepLabels[1].LocalisationCaption = "SS_Wizard_StepDesc_4";
                        EnableTourButton(-1);
                        m_newProjectPanel.ShowTourIcons(1);
                    } break;
                }
            }
       
        }
        
        /// <summary>
        /// A ticked show_check turns the ShowSetupWizard preference off and saves it to the user
        /// directory, so later first creations start in Normal.
        /// </summary>
        void ExitWizard()
        {
            if (m_wizShowCheck != null && m_wizShowCheck.Checked)
            {
                PreferencesManager.Set<bool>("cloud.Start Page.ShowSetupWizard", false);
                PreferencesManager.Save("${user_directory}");
            }
            
            m_wizardPanel?.Destroy();
            m_wizardPanel = null;
            
            m_newProjectPanel?.ShowTourIcons(-1);
        }
		
        /// <summary>
        /// Shows the new project panel and, when the wizard shows, moves it to the project-type
        /// step.
        /// </summary>
        private void NewProjectClick()
        {
            ShowContentPanel(eContentPanel.NewProject);
            SetWizardState(eWizardState.SelectProjectType);
        }

        private void OpenProjectClick()
        {
            Command.execute("load_project_dialog");
        }

        private void ImportClick()
        {
            Command.execute("import_project_dialog");
        }

        private void BrowseTutorialsClick()
        {
            OpenBrowser(Language.GetString("_TUTORIALS_ONLINE_URL"),true);
        }

        /// <summary>
        /// Paints the root grid background as a quad with bgCol0 on its first two corners and
        /// bgCol1 on the last two, then the logo in the bottom-left at twice its size scaled by the
        /// media grid's DPI conversion. Example: a 100 by 50 texture at conversion 1 is drawn 200
        /// by 100 with its bottom on the rect bottom. bgRender turns this off.
        /// </summary>
        private void BGRender(TimeSpan _deltatime, rect _r)
        {
            if (!bgRender)
                return;

            // background
            Scene.DrawQuad(_r.x,
                _r.y,
                _r.w,
                _r.h,
                new Colour[]
                {
                    bgCol0,
                    bgCol0,
                    bgCol1, 
                    bgCol1
                });
                
            // logo
            if (m_bgTex != null)
            {
                float res = m_mediaGrid.DPIPixelToScreenConversion;

                float w = m_bgTex.width * res * 2;
                float h = m_bgTex.height * res * 2;
                rect or = new rect(
                    0,
                    _r.bottom - h,
                    w,
                    h,
                    true);

                rect sr = new rect(
                    0,
                    0,
                    m_bgTex.width,
                    m_bgTex.height,
                    false);

                Scene.DrawTexturedQuadRegion(m_bgTex, or, sr, new Colour(0x40ffffff));
            }
        }

        /// <summary>
        /// Static, so enabling the IDE menus happens once per process.
        /// </summary>
        private static bool m_IDEMenuEnabled = false;

        /// <summary>
        /// For a tour index of 0 or more, highlights _g, colours _panel (or _g when none is given)
        /// and shows that description; a negative index undoes both and shows the intro text.
        /// </summary>
        void HighlightElement(GUIBase _g, int _tourIndex, GUIBase _panel = null)
        {
            GUIBase panel = _panel == null ? _g : _panel;

            if (_tourIndex >= 0)
            {
                SetHighlightMode(_g, true);
                panel.ContentColour = TourHiColour;
                ShowTourDescription(_tourIndex);
            }
            else
            {
                SetHighlightMode(_g, false);
                panel.ContentColour = Colour.NOALPHA_Black;
                ShowTourDescription(-1);
            }
        }

        /// <summary>
        /// Gadgets with highlight render hooks attached; ExitTour walks it to remove them all.
        /// </summary>
        private readonly HashSet<GUIBase> m_hilightGadgets = new HashSet<GUIBase>();

        /// <summary>
        /// Highlighting hooks the gadget's pre and post render to PushHighlight and PopHighlight so
        /// it draws with standard shaders inside the tint; unhighlighting clears all of its render
        /// listeners. RequireRender forces a redraw so the change shows at once.
        /// </summary>
        void SetHighlightMode(GUIBase _g, bool _highlight)
        {
            if (_highlight)
            {
                _g.OnPreRender.DoEveryTime(PushHighlight);
                _g.OnPostRender.DoEveryTime(PopHighlight);
                m_hilightGadgets.Add(_g);
            }
            else
            {
                _g.OnPreRender.ClearListeners();
                _g.OnPostRender.ClearListeners();
                m_hilightGadgets.Remove(_g);
            }
            _g.RequireRender = true;
        }

        /// <summary>
        /// The outermost highlighted gadget swaps the tint out; nested ones only raise the count.
        /// </summary>
        void PushHighlight(TimeSpan _deltatime, rect _contentArea)
        {
            if (m_highlightCount <= 0)
            {
                ShaderManager.RestoreStandardShaders();
            }
            m_highlightCount++;
        }

        /// <summary>
        /// When the outermost highlighted gadget finishes, the tint shaders go back on for the rest
        /// of the grid. Example: parent push 0 to 1 with standard shaders, child push 1 to 2, child
        /// pop 2 to 1 still standard, parent pop 1 to 0 and the tint returns.
        /// </summary>
        void PopHighlight(TimeSpan _deltatime, rect _contentArea)
        {
            m_highlightCount--;
            if (m_highlightCount <= 0)
            {
                ShaderManager.SetGlobalTextureShader(TintShader);
                ShaderManager.SetGlobalFlatShader(TintShader_NoTex);
            }
        }

        /// <summary>
        /// Offset added to the measured # position; s_minTourInfoWidth is the banner width in DPI
        /// pixels below which the tour or wizard label stack is disabled.
        /// </summary>
        private static point m_labelIconOffset = new point(-6,0);
        private static float s_minTourInfoWidth = 780;

        /// <summary>
        /// A non-negative index picks StartScreen_TourTitle_n and StartScreen_TourDesc_n and
        /// detaches the second label; -1 restores the intro captions and re-adds the second label,
        /// which carries the # icon. The title icon shows the same index.
        /// </summary>
        void ShowTourDescription(int _index)
        {
            m_tourDescriptionIndex = _index;

            if (_index >= 0)
            {
                string title = $"StartScreen_TourTitle_{_index}";
                string desc1 = $"StartScreen_TourDesc_{_index}";
        
                m_tourTitleLabel.LocalisationCaption = title;
                m_tourDescLabel1.LocalisationCaption = desc1;
                m_tourDescLabel2.RemoveFromParent();
            }
            else
            {
                m_tourTitleLabel.LocalisationCaption = "StartScreen_TourIntroTitle";
                m_tourDescLabel1.LocalisationCaption = "StartScreen_TourIntro_Desc1";
                m_labelStack.AddChildGadget(m_tourDescLabel2);
                m_tourDescLabel2.LocalisationCaption = "StartScreen_TourIntro_Desc2";
            }

            m_titleTourIcon.IconNumber = _index;
        }
        
        #region Dialog system
        /// <summary>
        /// Static, so one dialog at a time across all instances.
        /// </summary>
        private static GUIBase m_dialog;
        /// <summary>
        /// Destroys any current dialog before building the next. The OnDestroyed handler clears the
        /// field only if the destroyed gadget is still the current dialog, so a replaced dialog's
        /// destruction does not wipe out its successor.
        /// </summary>
        public static void ShowDialog(CreateDialogFunc _dialogFunc)
        {
            m_dialog?.Destroy();
            m_dialog = _dialogFunc();
            if (m_dialog != null)
            {
                m_dialog.OnDestroyed.DoEveryTime(delegate(GUIBase _g)
                {
                    if (_g == m_dialog)
                    {
                        m_dialog = null;
                    }
                });
            }
        }
        #endregion
        
        #region Disposable pattern
        /// <summary>
        /// Dispose and the finalizer both route into Dispose(bool), which records that disposal
        /// happened.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~StartScreenModule()
        {
            Dispose(false);
        }
            
        private bool m_disposed = false;
        private void Dispose(bool _alsoManaged)
        {
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }
        #endregion

        #region Licenses

        /// <summary>
        /// Licence window while open; its OnDestroyed handler clears this so ShowLicensesPage
        /// rebuilds it next time.
        /// </summary>
        private Window m_licenceWin;

        
        /// <summary>
        /// Static list of licence file paths, replaced by LoadLicences when its scan returns files.
        /// </summary>
        private static IList<string> m_licenses = new List<string>(64);

        /// <summary>
        /// Scans the licences folder and all subfolders asynchronously; an empty or failed scan
        /// leaves the previous list in place.
        /// </summary>
        private void LoadLicences()
        {
            FileSystem.GetFiles("${licenses_path}", "*.*", SearchOption.AllDirectories,
                delegate (object _result, object _data)
                {
                    string[] files = _result as string[];

                    if (files == null || files.Length == 0)
                    {
                        return;
                    }

                    m_licenses = files.ToList();
                }, 
                delegate(FileError _result, string _message, object _data) { Log.WriteLine(eLog.Debug, "Start screen failed to get licenses"); });
        }

        /// <summary>
        /// On first call builds the window with one button per path in m_licenses at that moment,
        /// then focuses it; later calls only focus the open window. A missing layout or container
        /// logs an error and returns without a window.
        /// </summary>
        [PluginFunction("show_licenses_page", "", "show licenses page")]
        public void ShowLicensesPage()
        {
            if(m_licenceWin == null)
            {
                IList<IGadget> glist = Ide.WindowManager.CreateLayout("Startscreen_Licences");
                Window win = glist != null && glist.Count > 0 ? glist[0] as Window : null;
                GUIBase licenseContainer = win?.FindGadget("container_licenses");

                if (win == null || licenseContainer == null)
                {
                    NorraVio.BreakDebugger();
                    Log.WriteLine(eLog.Error, "Start Page: No layout was found for licenses");
                    return;
                }
                
                m_licenceWin = win;
                
                foreach(string s in m_licenses)
                {
                    LicenseButton licenseButton = new LicenseButton();
                    licenseButton.LicensePath = s;
                    licenseContainer.AddChildGadget(licenseButton);
                }
                
                win.OnDestroyed.DoEveryTime(delegate(GUIBase _g)
                {
                    if (_g == m_licenceWin)
                    {
                        m_licenceWin = null;
                    }
                });
                
                Ide.WindowManager.AddWindow(win);
            }            
            Ide.WindowManager.SetFocus(m_licenceWin, true);
        }		

        #endregion

        /// <summary>
        /// Switch read by BGRender.
        /// </summary>
        private static bool bgRender = true;

        /// <summary>
        /// Posts the session token to the marketplace start screen endpoint, asking for the
        /// side_panel component. On success the JSON object is read as a dictionary of
        /// SidePanelItem, the values fill the media cells, and Media cache files not named by any
        /// item's image or modal image URL are removed. The reply may come before or after
        /// CreateSidePanel; PopulateMediaCells copes with both. Parse errors are logged at debug
        /// level.
        /// </summary>
        private void LoadSidePanelData( )
        {
            string url = MacroExpansion.Expand($"${{marketplaceAPIURI}}/api/2/startscreen");
            string postString = $"session={CurrentUser.SessionToken}&component=side_panel";
            byte[] postData = System.Text.Encoding.ASCII.GetBytes(postString);

            HttpUtil.Post(url, postData, delegate(bool _bSuccess, string _response)
            {
                Console.WriteLine(_response);
                if (_bSuccess)
                {
                    try
                    {
                        // de-serialise payload to get the details and build a new panel
                        Dictionary<string, SidePanelItem> items = 
                            Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, SidePanelItem>>(_response);
                        m_sidePanelData = new List<SidePanelItem>(items.Values);

                        // has the side panel items been created?
                        PopulateMediaCells();

                        // clean up cache
                        List<string> usedFilenames = new List<string>( );
                        foreach(SidePanelItem sp in m_sidePanelData)
                        {
                            if(!string.IsNullOrEmpty(sp.image_url))
                                usedFilenames.Add(SSDownloadCache.UrlToFilename(sp.image_url, ".png"));
                            if (!string.IsNullOrEmpty(sp.modal_image_url))
                                usedFilenames.Add(SSDownloadCache.UrlToFilename(sp.modal_image_url, ".png"));
                        }

                        SSDownloadCache.RemovedUnusedFiles("Media", usedFilenames);
                    }
                    catch (Exception exception)
                    {
                        Log.WriteLine(eLog.Debug, "StartScreen:Error deserialising for url:{0} :'{1}'", url, exception.Message);
                    }
                }
            } );
        }


        /// <summary>
        /// Loads the tutorials grid into the container and makes one SSMediaPanel for each
        /// media_cell0 to media_cell4 gadget found; a missing cell leaves a null slot. Then fills
        /// them from any data already loaded.
        /// </summary>
        private void CreateSidePanel(GUIBase _container)
        {
            // create the tutorials panel (container for our media panels)

            List<IGadget> sidePanel = Ide.WindowManager.CreateLayout("SS_TutorialsPanel");
            m_tutorialsPanel = sidePanel[0] as Grid;
            _container.AddChildGadget(m_tutorialsPanel);

            // find our media cell holders
            m_mediaPanels = new SSMediaPanel[kNumMediaCells];
            for (int i = 0; i < kNumMediaCells; i++)
            {
                GUIBase gadget = m_tutorialsPanel.FindGadget("media_cell" + i);
                if (gadget != null)
                {
                    SSMediaPanel panel = new SSMediaPanel(i);
                    m_mediaPanels[i] = panel;

                    gadget.AddChildGadget(panel);
                }
            }

            PopulateMediaCells();
        }


        /// <summary>
        /// Waits until both panels and data exist, then hands each item to the panel at its
        /// position. Example: position 2 goes to media_cell2; position 5 or -1 is skipped, as is a
        /// slot without a panel.
        /// </summary>
        private void PopulateMediaCells()
        {
            if (m_mediaPanels == null || m_sidePanelData == null)
            {
                return;
            }

            foreach (SidePanelItem item in m_sidePanelData)
            {
                if (item.position >= 0 && item.position < m_mediaPanels.Length)
                {
                    SSMediaPanel tutorialsPanel = m_mediaPanels[item.position];
                    tutorialsPanel?.Init(item);
                }
            }
        }

    }
}

/*
 * Drives the IDE help menu. The host calls Initialise with a package whose window manager is kept,
 * then invokes the attributed commands by name. DisplayAboutBox builds the about window from the
 * "ide_about_box" layout, fills its labels once and adds it to the window manager, while Tick,
 * hooked to each IDE tick, keeps that window redrawing and refreshes its use-time label. A static
 * Opened flag, cleared by the window's destroyed callback, limits the IDE to one about box at a
 * time. The remaining commands open a browser on fixed addresses or on macro-expanded paths.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Graphics;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Runtime;
using SolbeTec.Timers;

namespace SolbeTec.Plugins.HelpPlugins
{
  [Module("Menu menu items", "Container for all things on the help menu")]
  public class HelpMenu : IProvideIDE, IDisposable, IShortcutContext
  {
    private ModulePackage m_ide;

    public ModulePackage Package => this.m_ide;

    /// <summary>
    /// Static, so it is shared by every HelpMenu instance; it is set before the layout is created
    /// and cleared only when the tracked about window is destroyed.
    /// </summary>
    private static bool Opened = false;
    private IWindowInterface m_WindowManager;
    private GUI.Window m_AboutBox;
    private float m_ScrollOffset, m_ScrollBase;
    private Grid credits_grid;
    private List<FontTTF> Fonts;
    private List<TextStyle> Credits;
  
    private bool disposed;

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Guarded so repeated calls return early; nothing is released beyond setting the flag.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (disposed) {
        return;
      }

      disposed = true;
    }

    ~HelpMenu() {
      Dispose(false);
    }

    public class TextStyle
    {
      public Colour col;
      public string text;
      public int font;

      /// <summary>
      /// Defaults to white text and font index 1.
      /// </summary>
      public TextStyle()
      {
        col = Colour.White;
        font = 1;
      }
    }
    
    /// <summary>
    /// Must run before DisplayAboutBox, which uses m_WindowManager to create and add the window.
    /// </summary>
    public void Initialise(ModulePackage _ide)
    {
      m_ide = _ide;
      m_WindowManager = _ide.WindowManager;
    }

    [PluginFunction("aboutbox_tick", "ide_tick", "Animate the about box...", "command")]
    public void Tick()
    {
      // Skipped when no about box exists or it has been destroyed, so ticks do no work while it is
      // closed.
      if (m_AboutBox != null && !m_AboutBox.Destroyed)
      {
        // Forces a redraw on every tick so the running use-time text stays current.
        m_AboutBox.RequireRender = true;
        Label usetimerlabel = m_AboutBox.FindGadget<Label>("aboutbox_usetimer");
        // If the localised time format string is rejected, the FormatException is swallowed and
        // the label keeps its previous caption.
        try
        {
          if (usetimerlabel != null)
            usetimerlabel.Caption = RunTimers.OverallUseTime().ToString(Language.GetString(RuntimerGadget.TIME_FORMAT));
        }
        catch (FormatException) {  }
      }
    }

    [PluginFunction("ide_about_box", "open_about_box", "Display the about box", "command")]
    public void DisplayAboutBox()
    {
      // Returns early while an about box is already open, so repeated commands do not stack
      // windows.
      if (Opened)
        return;
      Opened = true;
      m_ScrollOffset = 0;

      List<IGadget> layout = m_WindowManager.CreateLayout("ide_about_box");
      if (layout != null)
      {
        m_AboutBox = layout[0] as GUI.Window;
        if (m_AboutBox != null)
        {
          // State is cleared only when the destroyed gadget is the current about box, so other
          // windows closing leave Opened set.
          m_AboutBox.OnDestroyed.DoEveryTime((_g) =>
          {
            if (_g == m_AboutBox)
            {
              m_AboutBox = null;
              Opened = false;
            }
          });
          
          // Index 0 is a bold 16-point face and index 1 a 12-point face in the IDE's default
          // style.
          Fonts = new List<FontTTF>
          {
            FontManager.GetFont("Open Sans", 16.0f, eFontStyleFlags.Bold, eRenderMode.DEFAULT),
            FontManager.GetFont("Open Sans", 12.0f, IDE.DefaultFontStyle, eRenderMode.DEFAULT)
          };

          Label vlabel = m_AboutBox.FindGadget<Label>("aboutbox_version");
          Label label = m_AboutBox.FindGadget<Label>("aboutbox_runtime");
          Label usetimerlabel = m_AboutBox.FindGadget<Label>("aboutbox_usetimer");
          Label copyright = m_AboutBox.FindGadget<Label>("aboutbox_copyright");
          Label username = m_AboutBox.FindGadget<Label>("aboutbox_username");
          Label onLine = m_AboutBox.FindGadget<Label>("aboutbox_onlinestatus");
          Label cpuvendor = m_AboutBox.FindGadget<Label>("aboutbox_cpuvendor");
          LinkLabel contributors = m_AboutBox.FindGadget<LinkLabel>("aboutbox_credits");
          
          string version_str = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();

          if (IDE.IsBeta)
            version_str = "Beta " + version_str;

          if (IDE.SteamInitialised)
            version_str += " Steam";

          vlabel.Caption = version_str;
          // Falls back to "<unknown>" without an active runtime; the beta prefix below still
          // applies, giving "Beta <unknown>".
          label.Caption = RuntimeEntry.Active != null ? RuntimeEntry.Active.Version.ToString() : "<unknown>";
          if (RuntimeFeedManager.IsBeta)
          {
            label.Caption = "Beta " + label.Caption;
          }
          username.Caption = IDE.CurrentUser.IsLoggedIn ? IDE.CurrentUser.LoginName : Language.GetString("aboutbox_username_notsignedin");
          // Evaluation short-circuits, so the internet connection check runs only when the user is
          // not flagged offline and the marketplace server is reported available.
          bool isOffline = IDE.CurrentUser.Offline || !HttpUtil.IsMarketplaceServerAvailable || !HttpUtil.CheckForInternetConnection();
          onLine.LocalisationCaption = isOffline ? "aboutbox_onlinestatus_isoffline" : "aboutbox_onlinestatus_isonline";
          cpuvendor.Caption = Analytics.GetCPUInfo();
          contributors.LocalisationCaption = "aboutbox_credits";

          // Same format handling as Tick: a bad format string leaves the caption the layout gave
          // the label.
          try
          {
            usetimerlabel.Caption = RunTimers.OverallUseTime().ToString(Language.GetString(RuntimerGadget.TIME_FORMAT));
          }
          catch (FormatException) {}

          copyright.Caption = "Copyright © 2020 Example Software AS. All rights reserved.";
          // The window appears only once it is added here, after every label has been filled.
          m_WindowManager.AddWindow(m_AboutBox);
        }
      }

    }

    [PluginFunction("open_yyg", "", "Open a browser with the company website", "command")]
    public void OpenEvdaRenGames()
    {
      IDE.OpenBrowser("http://www.studio-home.example/", true);
    }

    [PluginFunction("open_gmc", "", "Open a browser with the gmc forum", "command")]
    public void OpenGMC()
    {
      IDE.OpenBrowser("https://forum.studio-home.example/", true);
    }
    
    [PluginFunction("open_sdks", "", "Open a browser with the required sdks", "command")]
    public void OpenSDKs()
    {
      IDE.OpenBrowser("https://bugs.studio-home.example/wiki", true);
    }
    
    [PluginFunction("open_project_explorer", "", "Open project in file browser", "command")]
    public void OpenProjectExporer()
    {
      // Deferred with DoOnce to the next window-manager process pass; the directory comes from
      // expanding the ${project_dir} macro.
      WindowManager.OnProcess.DoOnce((a) => IDE.OpenBrowser(MacroExpansion.Expand("${project_dir}"), alwaysFocus: true));
    }

    [PluginFunction("open_log_explorer", "", "Open log file in file browser", "command")]
    public void OpenLogFileExplorer()
    {
      // Expands the log file path and opens its containing directory rather than the file itself,
      // also on the next process pass.
      WindowManager.OnProcess.DoOnce((a) => IDE.OpenBrowser(FileAPIPath.GetDirectoryName(MacroExpansion.Expand(Log.LogFile)), alwaysFocus: true));
    }

    [PluginFunction("open_knowledgebase", "", "Open a browser with the knowledge base", "command")]
    public void OpenKnowledgeBase()
    {
      IDE.OpenBrowser("https://studio-home.example/en/help" , alwaysFocus: true);
    }

    [PluginFunction("open_reportbug", "", "Open a browser with the bug report page", "command")]
    public void OpenReportBug()
    {
      IDE.OpenBrowser("https://contact.studio-home.example/en/contact-us", alwaysFocus: true);
    }

    [PluginFunction("open_releasenotes", "", "Open a browser with the release notes page", "command")]
    public void OpenReleaseNotes()
    {
      // The address is not fixed here but taken from expanding the ${releaseNotesURI} macro.
      IDE.OpenBrowser(MacroExpansion.Expand("${releaseNotesURI}"), alwaysFocus: true);
    }

  }
}

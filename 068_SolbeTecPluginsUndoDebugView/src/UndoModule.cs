/*
 * Shows the current project's undo stack for the active undo context in one window, with buttons
 * to undo, redo, clear, save and load the stack and a checkbox that turns the undo system on or
 * off. Initialise builds the window only once, because the window reference is static; any later
 * instance just focuses the existing window and deactivates itself. While the window is open,
 * project change notifications, focus changes and undo-context changes all lead to
 * OnUndoStacksUpdated, which rebuilds the list of action labels. Shutdown is reached from window
 * close, window destroy or the close_undo command; it unhooks these handlers and clears the static
 * window so the next Initialise builds a new one.
 */
namespace SolbeTec.Plugins.UndoDebugView
{
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using global::Core.CoreOS.FileAPI;
  using CorePlugins.Attributes;
  using GUI;
  using GUI.Gadgets;
  using Graphics;
  using User;
  using Core.Utils;

  [CorePlugins.Attributes.Module("UndoStack Viewer", "Displays Undo Stack on Current Project")]
  public class UndoModule : IProvideIDE, IDisposable, KeyboardShortcuts.IShortcutContext
  {
    #region Variables and Properties

    /// <summary>
    /// Labels currently shown in the actions panel; each refresh removes them from their parent and
    /// empties the list before new ones are added.
    /// </summary>
    private List< Label > m_actionLabels = new List< Label >();
    /// <summary>
    /// Guards Dispose(bool) so its body runs only on the first call.
    /// </summary>
    private bool disposed = false;

    /// <summary>
    /// Returns the Package used by this module.
    /// </summary>
    public ModulePackage Package { get { return m_ide; } }

    /// <summary>
    /// The IDE interface we are using.
    /// </summary>
    private ModulePackage m_ide;

    /// <summary>
    /// The root window of the undo history view
    /// </summary>
    private static SolbeTec.GUI.Window m_rootWindow;

    /// <summary>
    /// Panel the action labels are appended to, found by the name "actions_panel" in CreateUI.
    /// </summary>
    private SolbeTec.GUI.Gadgets.StackPanel m_displayPanel;

    /// <summary>
    /// Shows the current undo context as "name:TypeName", or "No Context" when there is none.
    /// </summary>
    private SolbeTec.GUI.Gadgets.Label m_contextLabel;

    #endregion

    #region Main Entry Point

    /// <summary>
    /// Called when the module is first loaded.
    /// Will load the undo history window and set it up for use.
    /// </summary>
    /// <param name="_ide">The ide interface that we will use to communicate with the rest of the ide</param>
    public void Initialise( ModulePackage _ide )
    {
      // remember the package
      m_ide = _ide;

      // The window is static and shared, so only the first instance builds the UI.
      if ( m_rootWindow == null )
      {
        CreateUI( m_ide );
      }
      else
      {
        m_ide.WindowManager.SetFocus( m_rootWindow, true, false, false );
        // This instance adds nothing of its own, so it deactivates itself right after handing
        // focus to the existing window.
        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
      }
    }

    /// <summary>
    /// Shuts down the module window.
    /// </summary>
    private void Shutdown()
    {
      // With no window this does nothing, so a second call, such as close_undo after the window is
      // gone, has no effect.
      if( m_rootWindow != null )
      {
        // Deactivate module for this project
        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
        UnlinkFromCurrentProject();
        // The handlers are removed before Close, so closing the window here does not call Shutdown
        // again through these events.
        m_rootWindow.OnDestroyed.Remove( Destroyed );
        m_rootWindow.OnCloseComplete.Remove( Shutdown );
        // Skips Close when the window is already closing, which is the case when Shutdown was
        // reached from OnCloseComplete.
        if( !m_rootWindow.Closing )
        {
          m_rootWindow.Close(eWindowCloseReason.Code);
        }

        // Clearing the static reference lets the next Initialise create a fresh window.
        m_rootWindow = null;
        IDE.OnProjectLoaded.Remove( OnProjectLoaded );
        IDE.OnProjectClosed.Remove( OnProjectClosed );
      }
    }

    /// <summary>
    /// Handles the destroy event for the root window.
    /// </summary>
    /// <param name="_g">GUIBase : the root window</param>
    private void Destroyed( GUIBase _g )
    {
      Shutdown();
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Creates the interface for the module using information from the ide.
    /// </summary>
    private void CreateUI( ModulePackage _ide )
    {
      // Add our layout to the window manager and store a ref to the root gadget
      m_rootWindow = _ide.WindowManager.CreateLayout( "UndoActionHistory" )[ 0 ] as Window;

      // If the first element of the layout is not a Window, the as-cast yields null and no gadgets
      // or handlers are set up.
      if( m_rootWindow != null )
      {
        m_ide.WindowManager.AddWindow( m_rootWindow, false, false, -1 );
        // Either closing or destroying the window runs Shutdown.
        m_rootWindow.OnCloseComplete.DoEveryTime( Shutdown );
        m_rootWindow.OnDestroyed.DoEveryTime( Destroyed );

        m_contextLabel = m_rootWindow.FindGadget<Label>( "context_label", true );
        m_contextLabel.Caption = "No Context";

        // Find the list of undo/redo actions
        m_displayPanel = m_rootWindow.FindGadget< StackPanel >("actions_panel", true );

        Button undoButton = m_rootWindow.FindGadget<Button>("undo_button", true);
        undoButton.OnButtonClick.DoEveryTime(() =>
        {
          // Undo, redo and clear act on the stack of whatever context the UndoManager reports at
          // click time; with no current project, ?. skips the call and Refocus receives null.
          Resources.ResourceBase context = Core.Utils.UndoManager.GetParentContext();
          Core.Utils.UndoManager.Refocus(SolbeTec.Resources.ProjectInfo.Current?.ProjectUndo.Undo(context));
        });

        Button redoButton = m_rootWindow.FindGadget<Button>("redo_button",true);
        redoButton.OnButtonClick.DoEveryTime(() =>
        {
          Resources.ResourceBase context = Core.Utils.UndoManager.GetParentContext();
          Core.Utils.UndoManager.Refocus(SolbeTec.Resources.ProjectInfo.Current?.ProjectUndo.Redo(context));
        });

        Button clearButton = m_rootWindow.FindGadget<Button>("clear_button", true);
        clearButton.OnButtonClick.DoEveryTime(() =>
        {
          Resources.ResourceBase context = Core.Utils.UndoManager.GetParentContext();
          Resources.ProjectInfo.Current?.ProjectUndo.Clear(context, true);
        });

        Button saveStackButton = m_rootWindow.FindGadget<Button>("save_button", true);
        // The suggested file name is the project name plus ".undo"; the two-argument callback
        // receives the chosen path as its first argument, and the three-argument callback is left
        // empty.
        saveStackButton.OnButtonClick.DoEveryTime(() => {
          ISaveFileDialog dlg = FileAPI.FileSystem.SaveFileDialog();
          dlg.Filters.Add(new Tuple<string, string>("Undo Stack", "*.undo"));
          dlg.FileName = SolbeTec.Resources.ProjectInfo.Current?.name + ".undo";
          dlg.MessageString = "Save Undo Stack";
          dlg.ShowDialog(
              (_a, _b) => {
                string saveLocation = (string)_a;
                SolbeTec.Resources.ProjectInfo.Current?.ProjectUndo.SaveStack(saveLocation);
              },
              (_a, _t, _b) => { });
        });

        Button loadStackButton = m_rootWindow.FindGadget<Button>("load_button", true);
        // Mirrors the save button: the chosen path is passed to LoadStack on the current project,
        // if there is one.
        loadStackButton.OnButtonClick.DoEveryTime(() => {
          IOpenFileDialog dlg = FileAPI.FileSystem.OpenFileDialog();
          dlg.Filters.Add(new Tuple<string, string>("Undo Stack", "*.undo"));
          dlg.Title = "Load Undo Stack";
          dlg.ShowDialog(
              (_a, _b) => {
                string loadLocation = (string)_a;
                SolbeTec.Resources.ProjectInfo.Current?.ProjectUndo.LoadStack(loadLocation);
              },
              (_a, _t, _b) => { });
        });

        CheckBox undoActive = m_rootWindow.FindGadget<CheckBox>("isActive", true);
        // The checkbox starts from the project's IsActive only when a project is open; otherwise
        // it keeps its layout default.
        if(SolbeTec.Resources.ProjectInfo.Current != null)
        {
          undoActive.Checked = SolbeTec.Resources.ProjectInfo.Current.ProjectUndo.IsActive;
        }
        // Changes are written back only while a project is open.
        undoActive.OnValueChanged.DoEveryTime((string _value) => {
          if(SolbeTec.Resources.ProjectInfo.Current != null)
          {
            SolbeTec.Resources.ProjectInfo.Current.ProjectUndo.IsActive = undoActive.Checked;
          } });

        // Register our project layout handler
        UserPrefs.ProjectLayout.RegisterForSave( m_rootWindow, this, SaveProjectLayout, "open_undo_history" );
        // Register our bookmark handler
        Command.execute("register_bookmark_type", this, "open_undo_history");
        // If we have some startup parameters handle them
        if( _ide.Params.Length > 0 )
        {
          // The first startup parameter is treated as saved layout XML; if it is not an XmlNode, a
          // null node is passed.
          LoadProjectLayout( _ide.Params[ 0 ] as XmlNode );
        }

        // Linking comes before the first refresh, so the list is filled at once and then kept
        // current by the watched notifications.
        LinkToCurrentProject();
        Core.Utils.UndoManager.RegisterContextFreeModule(this);
        OnUndoStacksUpdated(null, null);
        // Project load and close re-link or unlink the watchers for whichever project is current.
        IDE.OnProjectLoaded.DoEveryTime(OnProjectLoaded);
        IDE.OnProjectClosed.DoEveryTime(OnProjectClosed);
      }
    }

    /// <summary>
    /// Only unhooks; the labels already shown stay until the next refresh.
    /// </summary>
    private void OnProjectClosed()
    {
      UnlinkFromCurrentProject();
    }

    private void OnProjectLoaded(IDE.ProjectLoadedMessage projectLoadedMessage)
    {
      // Watchers are attached to the newly current project, and the list is rebuilt for it at
      // once.
      LinkToCurrentProject();
      OnUndoStacksUpdated(null, null);
    }

    /// <summary>
    /// Four project property names all route to the same refresh; with no current project, only the
    /// focus and context handlers are attached.
    /// </summary>
    private void LinkToCurrentProject()
    {
      SolbeTec.Resources.ProjectInfo.Current?.StartWatchingForChange(OnUndoStacksUpdated, "Undo");
      SolbeTec.Resources.ProjectInfo.Current?.StartWatchingForChange(OnUndoStacksUpdated, "Redo");
      SolbeTec.Resources.ProjectInfo.Current?.StartWatchingForChange(OnUndoStacksUpdated, "NewUndoAction");
      SolbeTec.Resources.ProjectInfo.Current?.StartWatchingForChange(OnUndoStacksUpdated, "UndoSystemActive");
      GUI.WindowManager.OnFocusChange.DoEveryTime(OnFocusChanged);
      Core.Utils.UndoManager.OnContextChanged.DoEveryTime(UndoManager_OnContextChanged);
    }

    /// <summary>
    /// Mirrors LinkToCurrentProject so each handler it added is removed.
    /// </summary>
    private void UnlinkFromCurrentProject()
    {
      SolbeTec.Resources.ProjectInfo.Current?.StopWatchingForChange(OnUndoStacksUpdated, "Undo");
      SolbeTec.Resources.ProjectInfo.Current?.StopWatchingForChange(OnUndoStacksUpdated, "Redo");
      SolbeTec.Resources.ProjectInfo.Current?.StopWatchingForChange(OnUndoStacksUpdated, "NewUndoAction");
      SolbeTec.Resources.ProjectInfo.Current?.StopWatchingForChange(OnUndoStacksUpdated, "UndoSystemActive");
      Core.Utils.UndoManager.OnContextChanged.Remove(UndoManager_OnContextChanged);
      GUI.WindowManager.OnFocusChange.Remove(OnFocusChanged);
    }

    private void UndoManager_OnContextChanged(object _context)
    {
      OnUndoStacksUpdated(null, null);
    }

    private void OnFocusChanged(GUIBase _activeGadget, GUIBase _activeWindow)
    {
      // The refresh ignores both arguments, so the active gadget passed here has no effect on the
      // result.
      OnUndoStacksUpdated(_activeGadget, null);
    }

    /// <summary>
    /// Rebuilds the list from scratch on every call: labels are added in ReadStack order, and those
    /// before the context's stack index are grayed. For example, with 5 commands and index 2, the
    /// first two labels are gray and the last three keep the default colour. With no current
    /// project, the old labels are removed, nothing is added and the context label keeps its text.
    /// </summary>
    private void OnUndoStacksUpdated(object _obj, string _property)
    {
      foreach( Label l in m_actionLabels )
      {
        l.RemoveFromParent();
      }
      m_actionLabels?.Clear();

      if (SolbeTec.Resources.ProjectInfo.Current != null)
      {
        Resources.ResourceBase context = Core.Utils.UndoManager.GetParentContext();
        // For example, a context named "level1" of type Room shows as "level1:Room".
        m_contextLabel.Caption = context == null ? "No Context" : string.Format("{0}:{1}", context.name, context.GetType().Name);

        int count = 0;
        int index = SolbeTec.Resources.ProjectInfo.Current.ProjectUndo.GetIndex(context);
        foreach (Resources.IUndoCommand command in SolbeTec.Resources.ProjectInfo.Current.ProjectUndo.ReadStack(context))
        {
          // A null command yields a label whose caption is null.
          Label label = new Label(command?.Description);
          if (count < index)
          {
            label.ContentColour = Core.Utils.Colour.Gray;
          }
          label.HAlignment = SolbeTec.Graphics.eFontAlign.Left;
          label.Left = new GUI.GUIAlignmentInput(0, eGUIAlignmentMode.PIXEL, false);
          m_displayPanel.AddChildGadget(label, -1);
          m_actionLabels.Add(label);
          count++;
        }

        // Re-reads IsActive so a change made elsewhere, reported as "UndoSystemActive", shows in
        // the checkbox.
        if(m_rootWindow != null)
        {
          var undoActive = m_rootWindow.FindGadget<CheckBox>("isActive", true);
          if (undoActive != null)
          {
            undoActive.Checked = SolbeTec.Resources.ProjectInfo.Current.ProjectUndo.IsActive;
          }
        }
      }
    }

    private void SaveProjectLayout( XmlDocument _xmlDoc, XmlElement _layoutNode )
    {
      // Saves the window under the key "HistoryWindow", which LoadProjectLayout reads back.
      new UserPrefs.WindowInfo( m_rootWindow, "HistoryWindow", false, -1 ).SaveLayout( _xmlDoc, _layoutNode );
    }

    private void LoadProjectLayout( XmlNode xmlNode )
    {
      UserPrefs.WindowInfo info = new UserPrefs.WindowInfo( "HistoryWindow" );
      // Position and size are applied only when LoadLayout returns non-null; dock state is
      // restored either way.
      if( info.LoadLayout( xmlNode ) != null )
      {
        m_rootWindow.Left = info.left;
        m_rootWindow.Top = info.top;
        m_rootWindow.Width = info.width;
        m_rootWindow.Height = info.height;
      }

      m_ide.RestoreDockState( m_rootWindow );
    }
    #endregion

    #region Plugin Entry Points

    /// <summary>
    /// Closes the window through the same path as the user closing it.
    /// </summary>
    [PluginFunction("close_undo", "close_project_layout", "Close undo window", "function")]
    public void close_undo()
    {
      Shutdown();
    }

    /// <summary>
    /// Returns a bookmark for use when restoring the current state of the Undo Stack window.
    /// </summary>
    [PluginFunction("set_bookmark", "", "Set a bookmark", "function")]
    public Bookmark SetBookmark()
    {
      // The bookmark holds the active gadget, or the active window when no gadget is active, with
      // this module as its owner.
      var bookmark = new Bookmark()
      {
        _gadget = m_ide.WindowManager.ActiveGadget ?? m_ide.WindowManager.ActiveWindow,
        _owner = this
      };
      return bookmark;
    }
    #endregion

    #region IDispose Implementation
    /// <summary>
    /// Only sets the disposed flag; the window and event hooks are released by Shutdown, not here.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize( this );
    }

    protected virtual void Dispose( bool disposing )
    {
      if( !disposed )
      {
        disposed = true;
      }
    }

    /// <summary>
    /// The finalizer passes false, and SuppressFinalize in Dispose() keeps it from running once
    /// Dispose has been called.
    /// </summary>
    ~UndoModule()
    {
      Dispose( false );
    }
    #endregion
  }
}

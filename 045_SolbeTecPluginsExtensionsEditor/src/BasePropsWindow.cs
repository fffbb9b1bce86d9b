/*
 * Holds the state and defaults shared by the extension editor's property panes: the module, the
 * window each subclass builds, and child panes keyed by Guid. Refresh does nothing, and both key
 * handlers return false unless a subclass overrides them.
 */
using System.Collections.Generic;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;


namespace SolbeTec.Plugins.ExtensionsEditor
{
  public abstract class BasePropsWindow
  {
    protected ExtensionEditorModule m_module;
    protected Window m_window;

    protected Dictionary<System.Guid, BasePropsWindow> m_childPropWindows
      = new Dictionary<System.Guid, BasePropsWindow>();

    protected BasePropsWindow( ExtensionEditorModule _module )
    {
      m_module = _module;
    }

    internal virtual void Refresh()
    {
    }

    public Window Window => m_window;

    internal virtual bool RenameKeyPressed()
    {
      return false;
    }

    internal virtual bool DeleteKeyPressed()
    {
      return false;
    }
  }
}

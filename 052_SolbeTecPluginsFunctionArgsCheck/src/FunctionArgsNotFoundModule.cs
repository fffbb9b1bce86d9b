/*
 * Supplies argument hint strings for functions the text editor's code definitions cannot resolve,
 * by searching every GMExtension resource's files for a function whose name matches, ignoring
 * case. Initialise registers the handler with the editor's OnFunctionArgsNotFound hook and Dispose
 * removes it, so Initialise must run before disposal.
 */
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.TextEditor;

namespace SolbeTec.Plugins.FunctionArgsChecker;

[Module("Function arguments not found Module", "Checks extensions for missing function arguments")]

internal class FunctionArgsNotFoundModule : IProvideIDE, IDisposable, IShortcutContext
{
    public ModulePackage Package { get; private set; }
    
    public void Initialise(ModulePackage _ide)
    {
        Package = _ide;
        TextEditorManager.CodeDef.OnFunctionArgsNotFound.DoEveryTime(OnFunctionArgsNotFound);
    }

    public string OnFunctionArgsNotFound(string _functionName)
    {
        foreach (var extension in ResourcesHelper.RetrieveResourceListByType<GMExtension>())
        {
            foreach (var file in extension.files)
            {
                // The first match wins, in extension then file order.
                var function = file.functions.Find(f => f.name.Equals(_functionName, StringComparison.OrdinalIgnoreCase));
                if (function != null)
                {
                    return function.adapter<GMExtensionFunctionAdapter>().GetArgsString();
                }
            }
        }
        // Null means no extension defines the name.
        return null;
    }
    
    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // m_disposed makes repeated Dispose calls do nothing.
        if (!m_disposed)
        {
            // The finalizer passes false, which skips removing the handler.
            if (disposing)
            {
                TextEditorManager.CodeDef.OnFunctionArgsNotFound.Remove(OnFunctionArgsNotFound);
            }
            m_disposed = true;
        }
    }
    
    ~FunctionArgsNotFoundModule()
    {
        Dispose(false);
    }

    private bool m_disposed;
    #endregion
}

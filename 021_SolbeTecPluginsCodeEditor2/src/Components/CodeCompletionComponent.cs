/*
 * Forwards key and text input to a completion popup. It dismisses that popup on any mouse press in
 * the editor, or when focus leaves the editor for something other than the popup.
 */
using Core.CoreOS.Input;

using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2.GUI;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;

namespace SolbeTec.Plugins.CodeEditor2.Components;

#region Documentation
// CodeCompletionComponent.cs
//
// A simple Code Editor component which handles the active code completion window.
#endregion
public sealed class CodeCompletionComponent : TextEditorComponent
{
    // The completion popup driven by this component
    private readonly CodeCompletionWindow window;

    public override int Priority => -100;


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="panel">Our main text editor panel.</param>
    public CodeCompletionComponent( TextEditorPanel panel ) : base( panel )
    {
        window = new CodeCompletionWindow( panel );
    }


    public override void Destroy()
    {
        window.Destroy();
    }


    public override bool OnKeyDown( Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat )
    {
        // Keys reach the popup only when the document has a language client; otherwise the key is
        // left unhandled.
        if ( ( Document == null ) || ( Document.Client == null ) )
        {
            return false;
        }

        return window.OnKeyDown( key, scanCode, modifiers, repeat );
    }


    public override bool OnTextInput( char ch )
    {
        return window.OnTextInput( ch );
    }


    public override void OnFocusChanged( bool focus )
    {
        if ( focus )
        {
            return;
        }

        // Walks up from the newly active gadget. If that gadget is the popup or sits inside it,
        // focus moved into the completion window, so it stays open.
        for ( GUIBase gadget = IDE.WindowManager.ActiveGadget; gadget != null; gadget = gadget.parent )
        {
            if ( gadget == window.window )
            {
                return;
            }
        }

        // Dismissal is deferred to run once after the next layout pass.
        WindowManager.OnPostLayout.DoOnce( window.Dismiss );
    }


    public override void OnMouseDown( float mousex, float mousey, eMouseButtons buttons )
    {
        WindowManager.OnPostLayout.DoOnce( window.Dismiss );
    }
}

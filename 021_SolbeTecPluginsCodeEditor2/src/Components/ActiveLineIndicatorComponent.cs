/*
 * Draws a faint full-width band behind the cursor's line, but only while the panel has focus, the
 * highlight-cursor-line option is on and no selection is valid. The constructor names two styles,
 * and Render draws one quad in the theme's line-highlight colour.
 */
using System;

using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.CodeEditor2.GUI;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;

namespace SolbeTec.Plugins.CodeEditor2.Components;

#region Documentation
// ActiveLineIndicatorComponent.cs
//
// A simple Code Editor component which handles the display of an active line indicator.
#endregion
public sealed class ActiveLineIndicatorComponent : TextEditorComponent
{
    public override int Priority => 50;

    private readonly GUIStyle lineIndicatorLine = new();
    private readonly GUIStyle lineIndicatorArrow = new();


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="panel">Our main text editor panel.</param>
    public ActiveLineIndicatorComponent( TextEditorPanel panel ) : base( panel )
    {
        lineIndicatorArrow.StyleName = "text_editor_line_indicator_arrow";
        lineIndicatorLine.StyleName = "text_editor_line_indicator";
    }


    public override void Render( TimeSpan deltaTime, rect contentArea, VirtualPage page )
    {
        if ( Panel.Focused && TextEditorPanel.Options.HighlightCursorLine )
        {
            if ( !Selection.IsValid() )
            {
                float lineHeight = Panel.LineHeight;

                // Draw as a highlight
                TextEditorPanel.Theme.TmTheme.LineHighlight.alphaf = 0.08f;

                Scene.DrawQuad( contentArea.x, contentArea.y + page.ToVirtualLine( Cursor.Line ) * lineHeight, contentArea.w, lineHeight, TextEditorPanel.Theme.TmTheme.LineHighlight );
            }
        }
    }
}

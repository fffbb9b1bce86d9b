/*
 * Draws a toolbox title bar that pops the toolbox out when the pointer is pressed on it and then
 * moved. A press records its point; the first later move to a different position calls PopOut with
 * the press point and clears it, so one press pops out at most once. Releasing the button clears
 * the recorded point without popping out.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox;

internal class ToolboxChrome : GUIBase
{
    public DnDToolbox Toolbox { get; private set; }
    
    public ToolboxChrome(DnDToolbox _toolbox)
    {
        Toolbox = _toolbox;
        StyleName = "dnd_toolbox_chrome";
        
        OnRender.DoEveryTime(RenderContent);
        AddChildGadget(new Label() {LocalisationCaption = "GMLVisualModule_Toolbox_Title", StyleName = "dnd_toolbox_chrome_label"});
        
        OnMouseDown.DoEveryTime(Chrome_OnMouseDown);
        OnMouseMove.DoEveryTime(Chrome_OnMouseMove);
        OnMouseUp.DoEveryTime(Chrome_OnMouseUp);
    }

    private void Chrome_OnMouseMove(float _mousex, float _mousey, eMouseButtons _buttons)
    {
        if(m_click == null) return;
        if(m_click.x == _mousex && m_click.y == _mousey) return;
        
        Toolbox.PopOut(m_click.x, m_click.y);
        m_click = null;
    }


    private void Chrome_OnMouseUp(float _mousex, float _mousey, eMouseButtons _buttons)
    {
        m_click = null;
    }

    private point m_click;
    private void Chrome_OnMouseDown(float _mousex, float _mousey, eMouseButtons _buttons)
    {
        m_click = new point(_mousex, _mousey);
    }
}

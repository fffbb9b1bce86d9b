/*
 * Draws one breakpoint icon per line in a text editor gutter. GetWidth sizes the icon and stores
 * it in m_size, Setup caches the document's breakpoint list, and RenderLine draws an icon on lines
 * that have one, so RenderLine depends on both having run first. RequiresRender asks for a redraw
 * after the breakpoint texture finishes loading or when BreakpointManager reports changes for the
 * resource.
 */
using System;
using System.Collections.Generic;
using CorePlugins.Attributes;
using FendaRen;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.Settings.Base.Settings;
using SolbeTec.TextEditor;

namespace SolbeTec.Plugins.BreakpointPlugins
{
  [Module("Breakpoints", "Handles breakpoints in the text editor")]
  class BreakpointGutterPlugin : GUIBase, IGutterPlugin
  {
    List<BreakpointDef> m_currentDocBreakpoints;
    static TextureRef breakpointTexture;
    static TextureRef disabledTexture;
    bool RenderRequired = false;
    int m_size;

    public int Priority
    {
      get { return 0; }
    }

    public eGutterPluginType PluginType
    {
      get { return eGutterPluginType.Breakpoints; }
    }

    public int GetWidth(DocumentView _document, float dpiPixelToScreenConversion)
    {
      if (_document == null)
      {
        return 0;
      }

      float pixelToScreenConversion = dpiPixelToScreenConversion;

      //Calculate the breakpoint width for pixel perfect rendering and to allow last character rendering
      int iwidth = (int)Math.Min(_document.GetDocument().Settings.StyleConfig.LineHeight - 4 * pixelToScreenConversion, 16 * pixelToScreenConversion);
      // Kept for RenderLine: a line height of 18 at conversion 1 gives min(14, 16) = 14 pixels,
      // while tall lines are capped at 16.
      m_size = iwidth;
      return iwidth;
    }

    float m_aspectRatio = 1.0f;

    public BreakpointGutterPlugin() : base()
    {
      // The textures are static, so only the first instance loads them and registers the load
      // callback that sets m_aspectRatio and RenderRequired on that instance.
      if (breakpointTexture == null)
      {
        breakpointTexture = TextureManager.Load(GUIStyle.ResolveGUIPath("BreakPoint.png"));
        if (breakpointTexture.IsLoaded)
        {
          m_aspectRatio = breakpointTexture.height / breakpointTexture.width;
        }

        breakpointTexture.GetActualTexture().ImageRef.OnLoad.DoOnce((ImageRef _sender) =>
        {
          m_aspectRatio = breakpointTexture.height / breakpointTexture.width;
          RenderRequired = true;
        });
      }

      if (disabledTexture == null)
      {
        disabledTexture = TextureManager.Load(GUIStyle.ResolveGUIPath("BreakPoint_disabled.png"));
      }
    }

    public void Setup(DocumentView _document, ResourceBase _res, float _left)
    {
      if (_res != null)
      {
        m_currentDocBreakpoints = BreakpointManager.GetBreakpointsForDocument(_res);
      }
      else
      {
        // With no resource, RenderLine draws nothing.
        m_currentDocBreakpoints = null;
      }
    }

    public bool RequiresRender(DocumentView _document, ResourceBase _res)
    {
      return RenderRequired || BreakpointManager.BreakpointsChangedForDocument(_res);
    }

    public void RenderLine(
      DocumentView _document,
      int _lineNumber,
      rect _pluginArea,
      rect _fullLineArea,
      bool _readOnly,
      int _foldedLines,
      float dpiPixelToScreenConversion)
    {
      // This is cleared on any line render, so one render pass answers a texture-load request.
      RenderRequired = false;

      if (m_currentDocBreakpoints != null)
      {
        // Find returns the first breakpoint on the line, so at most one icon is drawn per line.
        var foundBp = m_currentDocBreakpoints.Find(x => x.LineNumber == _lineNumber);
        if (foundBp != null)
        {
          var tex = foundBp.Disabled ? disabledTexture : breakpointTexture;

          //Subtract half of the bp height such that the plugin is centered in the pluginarea
          float yPos = _pluginArea.y + (_pluginArea.h - m_size) / 2;
          // This centers the icon vertically: a 20-high area with m_size 16 puts it at y + 2.
          rect location = new rect(_pluginArea.x, yPos, m_size, m_size, true);

          // The uv spans the whole texture.
          rect uv = new rect(0, 0, tex.width, tex.height, false);
          Scene.DrawTexturedQuadRegion(tex, location, uv);
        }
      }
    }
  }
}

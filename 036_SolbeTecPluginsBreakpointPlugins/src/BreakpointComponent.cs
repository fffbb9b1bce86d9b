/*
 * Draws breakpoint markers in a text editor gutter rail, and turns clicks or a hotkey on that rail
 * into toggle_breakpoint commands. Mouse-down records the line under the cursor in mouseDownLine.
 * Mouse-up toggles only if the release lands on that same line while the panel is Locked.
 * Mouse-move tracks the hovered line in prevMouseLine and dirties the layout when it changes.
 * RenderGutter reads the live mouse position again to draw a hover preview with the disabled
 * texture, then draws the document's stored breakpoints from BreakpointManager.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.BreakpointPlugins
{
  public sealed class BreakpointComponent : TextEditorComponent
  {
    /// <summary>
    /// Shared by every quad this component draws: each draw overwrites y and the uv size, while x,
    /// w and h are set once per RenderGutter call.
    /// </summary>
    private readonly rect texPos = new();
    private readonly rect texUv = new();

    /// <summary>
    /// Both textures are static, so they are loaded once for the type and shared by every panel.
    /// </summary>
    private static readonly TextureRef BreakpointTexture = TextureManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine([
      "BreakPoint.png",
    ])));

    private static readonly TextureRef DisabledTexture = TextureManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine([
      "BreakPoint_disabled.png",
    ])));

    private int prevMouseLine;

    public override int Priority => 59;

    public override int GutterRail => 10;

    /// <summary>
    /// The gutter width is the native line height truncated to whole pixels.
    /// </summary>
    public override float GutterWidthPx => (int)this.Panel.NativeLineHeight;

    public BreakpointComponent(TextEditorPanel panel) : base(panel)
    {
    }

    public override void RenderGutter(
      TimeSpan deltaTime,
      rect contentArea,
      TextEditorPanel.GutterRail rail,
      VirtualPage page)
    {
      var pixelToScreenConversion = this.Panel.DPIPixelToScreenConversion;

      // The marker sits one screen pixel in from the rail edge and is two pixels narrower than a
      // line, leaving a one-pixel margin on each side; its height copies its width, so the quad is
      // square.
      this.texPos.x = contentArea.x + rail.X + 1f * pixelToScreenConversion;
      this.texPos.w = this.Panel.LineHeight - 2f * pixelToScreenConversion;
      this.texPos.h = this.texPos.w;

      this.Panel.Layout.ConvertScreenPositionToRelative(
        WindowManager.MouseX,
        WindowManager.MouseY,
        out float x,
        out float y);

      // Subtracting the horizontal scroll puts the mouse in the same space as rail.X, as the mouse
      // handlers also do.
      x -= this.Panel.HorizontalScrollValue;

      if (x >= rail.X && x <= rail.X + rail.WidthPx && y >= 0 && y <= contentArea.h)
      {
        // The hover preview is drawn only when the panel is not Locked or a press on this rail is
        // pending.
        var add = (this.Panel.SysFlags & eSysFlags.Locked) != 0u;
        this.Panel.XyToLineColumn(x, y, out int mouseLine, out _, false);

        if (!add || this.mouseDownLine != -1)
        {
          // The preview is drawn before the stored breakpoints, so a real marker on the hovered
          // line covers it.
          this.texPos.y = contentArea.y + page.ToVirtualLine(mouseLine) * this.Panel.LineHeight;
          this.texUv.w = DisabledTexture.ActualTexture.width;
          this.texUv.h = DisabledTexture.ActualTexture.height;

          Scene.DrawTexturedQuadRegion(BreakpointComponent.DisabledTexture, this.texPos, this.texUv);
        }
      }

      // Render actual breakpoints
      List<BreakpointDef> breakpoints = BreakpointManager.GetBreakpointsForDocument(this.Document.Link.Resource);
      // A document with no breakpoint list gets only the hover preview.
      if (breakpoints is null)
      {
        return;
      }

      for (var i = 0; i < breakpoints.Count; i++)
      {
        var breakpoint = breakpoints[i];
        var texture = breakpoint.Disabled ? BreakpointComponent.DisabledTexture : BreakpointComponent.BreakpointTexture;

        // The displayed row times LineHeight gives the offset; for example, row 3 with LineHeight
        // 18 puts the marker at contentArea.y + 54.
        this.texPos.y = contentArea.y + page.ToVirtualLine(breakpoint.LineNumber) * this.Panel.LineHeight;
        this.texUv.w = texture.ActualTexture.width;
        this.texUv.h = texture.ActualTexture.height;

        Scene.DrawTexturedQuadRegion(texture, this.texPos, this.texUv);
      }
    }

    private int mouseDownLine = -1;

    public override void OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
    {
      mousex -= this.Panel.HorizontalScrollValue;

      // This is reset first, so a press with another button or outside the rail clears any earlier
      // pending line.
      this.mouseDownLine = -1;
      if ((buttons & eMouseButtons.Left) == 0u)
      {
        return;
      }

      var gutterRail = this.Panel.GetGutterRail(this.GutterRail);
      if (mousex >= gutterRail.X && mousex <= gutterRail.X + gutterRail.WidthPx && mousey >= 0 &&
          mousey <= this.Panel.RelativeContentRect.h)
      {
        this.Panel.XyToLineColumn(mousex, mousey, out int line, out _, false);
        this.mouseDownLine = line;
      }
    }

    public override void OnMouseUp(float mousex, float mousey, eMouseButtons buttons)
    {
      mousex -= this.Panel.HorizontalScrollValue;
      var gutterRail = this.Panel.GetGutterRail(this.GutterRail);
      // A toggle needs the Locked flag, the left bit clear in buttons and a release inside the
      // rail horizontally; the vertical position is not checked here.
      if ((this.Panel.SysFlags & eSysFlags.Locked) == eSysFlags.Locked &&
          (buttons & eMouseButtons.Left) == 0u && mousex >= gutterRail.X &&
          mousex <= gutterRail.X + gutterRail.WidthPx)
      {
        this.Panel.XyToLineColumn(mousex, mousey, out int line, out _, false);
        // The press and release must fall on the same line, so a drag across lines toggles
        // nothing.
        if (line == this.mouseDownLine)
        {
          this.ToggleBreakpointAtLine(line);
        }
      }

      // Cleared on every release, so a later release cannot reuse an old press.
      this.mouseDownLine = -1;
    }

    public override void OnMouseMove(float mousex, float mousey, eMouseButtons buttons)
    {
      // Stays -1 when the cursor is outside the rail, so leaving the rail also counts as a change.
      int prevMouseY = -1;
      var gutterRail = this.Panel.GetGutterRail(this.GutterRail);

      // The passed coordinates are ignored, and the live window mouse position is converted
      // instead.
      this.Panel.Layout.ConvertScreenPositionToRelative(
        WindowManager.MouseX,
        WindowManager.MouseY,
        out float x,
        out float y);

      x -= this.Panel.HorizontalScrollValue;
      if (x >= gutterRail.X && x <= gutterRail.X + gutterRail.WidthPx && y >= 0 && y <= this.Panel.Height.value)
      {
        this.Panel.XyToLineColumn(x, y, out prevMouseY, out _, false);
      }

      if (prevMouseY != this.prevMouseLine)
      {
        // A change of hovered line forces a relayout, so RenderGutter moves or hides the preview.
        this.Panel.DirtyLayout();
      }

      this.prevMouseLine = prevMouseY;
    }

    public override bool OnKeyDown(global::Core.CoreOS.Input.Key key, global::Core.CoreOS.Input.Scancode scanCode, global::Core.CoreOS.Input.KeyModifiers modifiers, bool repeat)
    {
      // Returning true marks the key as handled; any other key returns false.
      if (KeyboardShortcuts.Hotkey.IsPressed("Toggle Breakpoints"))
      {
        this.ToggleBreakpointAtLine(this.Cursor.Line);
      }
      else
      {
        return false;
      }

      return true;
    }

    private void ToggleBreakpointAtLine(int line)
    {
      Command.execute("toggle_breakpoint", [
        this.Document.SourceFile,
        this.Panel.Window.Resource,
        this.Document.Link.Resource,
        line,
      ]);

      // After the command runs, the layout is dirtied and a render requested so the gutter
      // redraws.
      this.Panel.DirtyLayout();
      this.Panel.RequireRender = true;
    }
  }
}

/*
 * Defines the context-menu entry record and the abstract base for pluggable text-editor
 * components. Each component is bound to one TextEditorPanel at construction. It reads cursor,
 * selection, document and folding through that panel on every access, so they follow whatever
 * document the panel holds. Subclasses override only the hooks they need. By default a component
 * renders nothing, reserves no gutter width, and returns false from key and text input.
 */
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.GUI;

public sealed record ContextMenuItem
{
	public string Description { get; }
	public string? HotkeyName { get; }
	public string? IconFile { get; }
	public List<ContextMenuItem>? SubMenu { get; set; }
	public bool Disabled { get; set; }
	public Func<bool>? ResolveDisabled { get; set; }
	public int SortOrder { get; }
	internal ButtonClick Action { get; }

	public ContextMenuItem() { }

	/// <summary>An entry that only opens its SubMenu.</summary>
	public ContextMenuItem(string description) : this(description, null) { }

	/// <summary>
	/// The one-argument constructor routes here with a null action, so the entry gets no hotkey or
	/// icon, stays enabled, has no ResolveDisabled and gets a SortOrder of int.MaxValue.
	/// </summary>
	public ContextMenuItem(string description, ButtonClick action, string? _hotkeyName = null, string? iconFile = null, bool disabled = false, int sortOrder = int.MaxValue,
		Func<bool>? resolveDisabled = null)
	{
		Description = description;
		Action = action;
		HotkeyName = _hotkeyName;
		IconFile = iconFile;
		Disabled = disabled;
		SortOrder = sortOrder;
		ResolveDisabled = resolveDisabled;
	}
}
public abstract class TextEditorComponent
{
	/// <summary>
	/// Rail identifiers returned from GutterRail: RailNone (-1) is the default and sits below every
	/// real rail, which step by ten from 10 to 40.
	/// </summary>
	public const int RailNone = -1;
	public const int RailTogglables = 10;
	public const int RailContextual = 20;
	public const int RailLineNumbers = 30;
	public const int RailFolding = 40;

	protected TextEditorPanel Panel { get; }

	protected Cursor Cursor => Panel.Cursor;

	protected Selection Selection => Panel.Selection;

	protected Folding Folding => Panel.Document.Folding;

	protected Document Document => Panel.Document;

	protected TextEditorComponent(TextEditorPanel panel)
	{
		// A null panel throws here, so the delegating properties below never dereference a null
		// Panel.
		Panel = panel ?? throw new ArgumentNullException(nameof(panel));
	}

	public abstract int Priority { get; }

	public virtual int GutterRail => RailNone;

	public virtual float GutterWidthPx => 0.0f;

	public virtual void Destroy() { }

	public virtual void Render(TimeSpan deltaTime, rect contentArea, Folding.VirtualPage page) { }

	public virtual void RenderGutter(TimeSpan deltaTime, rect contentArea, TextEditorPanel.GutterRail rail, Folding.VirtualPage page) { }

	public virtual void OnFocusChanged(bool focus) { }

	public virtual bool OnTextInput(char ch) => false;

	public virtual void OnIMETextInput(string text, int start, int length) { }

	public virtual bool OnKeyDown(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat) => false;

	public virtual void OnMouseOver(float mousex, float mousey, eMouseButtons buttons) { }

	public virtual void OnMouseLeave(float mousex, float mousey, eMouseButtons buttons) { }

	public virtual void OnMouseMove(float mousex, float mousey, eMouseButtons buttons) { }

	public virtual void OnMouseDown(float mousex, float mousey, eMouseButtons buttons) { }

	public virtual void OnMouseUp(float mousex, float mousey, eMouseButtons buttons) { }

	public virtual void OnBuildContextMenu(List<ContextMenuItem> entries) { }

	public virtual void OnBuildEditMenu(List<ContextMenuItem> entries) { }
}

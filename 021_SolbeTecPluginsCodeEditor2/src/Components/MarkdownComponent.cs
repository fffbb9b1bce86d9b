/*
 * Adds a live preview pane beside markdown documents and keeps it in step with the text. After
 * construction it waits one pre-process pass, then attaches a preview by itself if the workspace
 * holds a single window; the context menu also offers to open or close it. Attaching either reuses
 * a gadget already laid out as "MarkdownPreview" or builds a new MarkdownPanel inside a
 * ScrollPanel docked to the right. Only a preview built here makes the component its owner: it
 * then subscribes to document changes and editor scrolling, and unsubscribes when that preview is
 * destroyed.
 */
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;

namespace SolbeTec.Plugins.CodeEditor2.Components;

public sealed class MarkdownComponent : TextEditorComponent
{
	/// <summary>
	/// Set only when this component built the preview and hooked its events; the preview's
	/// OnDestroyed handler clears it, so Destroy resets the layout only while that preview is
	/// alive.
	/// </summary>
	private bool ownsMarkdownPanel;
	/// <summary>
	/// Holds the preview's wrapper, either found as the parent of an existing preview or created
	/// here; it detects an already-attached preview and receives synced scroll positions.
	/// </summary>
	private ScrollPanel? scrollPanel;

	public override int Priority => 1000;

	private bool IsMarkdownDocument => Panel.Document.GrammarScope == "source.markdown";

	public MarkdownComponent(TextEditorPanel panel) : base(panel)
	{
		// The window count is read on the next pre-process pass, not at construction time.
		WindowManager.OnPreProcess.DoOnce(_ =>
		{
			if (Panel.Window.Workspace!.Windows.Count == 1)
			{
				AttachMarkdownPreview();
			}
		});
	}

	public override void Destroy()
	{
		if (ownsMarkdownPanel)
		{
			Panel.Window.Workspace!.ResetLayout();
		}
	}

	public override void OnBuildContextMenu(List<ContextMenuItem> entries)
	{
		if (!IsMarkdownDocument || Panel.Window.Workspace == null)
		{
			return;
		}

		// Add action to open or close the markdown preview for this specific document
		if (Panel.Window.Workspace.FindGadget("MarkdownPreview", rescurse: true) != null)
		{
			// The search is recursive across the whole workspace, so a preview opened for any
			// document turns this entry into "close".
			entries.Add(new("TextEditor_CloseMarkdownPreview", CloseMarkdownPreview, null, null, false, -100, null));
		}
		else
		{
			entries.Add(new("TextEditor_OpenMarkdownPreview", AttachMarkdownPreview, null, null, false, -100, null));
		}

		entries.Add(new(null, null, null, null, false, -99, null));
	}
	
	private void CloseMarkdownPreview()
	{
		IDocumentWorkspace workspace = this.Panel.Window.Workspace!;
		
		GUIBase? markdownPreview = workspace.FindGadget("MarkdownPreview", rescurse: true);
		if (markdownPreview != null)
			workspace.RemovePanel(markdownPreview);
	}

	private void AttachMarkdownPreview()
	{
		if (!IsMarkdownDocument || Panel.Window.Workspace == null)
		{
			return;
		}

		// If a panel is already open...
		if (scrollPanel != null && scrollPanel.parent != null)
		{
			// A wrapper that still has a parent is in the layout, so attaching again would dock a
			// second preview.
			return;
		}
		
		// Grab or create the markdown panel that is shown in the panels
		GUIBase? predefinedMarkdown = Panel.Window.Workspace.FindGadget("MarkdownPreview", rescurse: true);
		var markdownPreview = predefinedMarkdown as MarkdownPanel;
		if (predefinedMarkdown != null)
		{
			// A found gadget that is not a MarkdownPanel leaves markdownPreview null, so a new
			// preview and wrapper are built below and replace this scrollPanel.
			scrollPanel = predefinedMarkdown.parent as ScrollPanel;
		}
		
		if (markdownPreview == null)
		{
			// The left inset is 6 * 4 + 2 = 26 DPI pixels.
			markdownPreview = new MarkdownPanel
			{
				LayoutID = new("MarkdownPreview"),
				Left = GUIMeasurement.DpiPixels(6 * 4 + 2),
				Top = GUIMeasurement.DpiPixels(14),
				Right = GUIMeasurement.DpiPixels(52),
			};
			
			this.scrollPanel = new ScrollPanel
			{
				LayoutID = new("markdown_scrollpanel"),
				Width = GUIMeasurement.Percentage(100),
				Height = GUIMeasurement.Percentage(100),
				ScrollPanelFlags = eScrollPanelFlags.HScrollDisabled,
				ContentColour = new(34, 34, 34, 255),
			};
			
			this.scrollPanel.AddChildGadget(markdownPreview);
		
			// Attach the markdown preview to the document
			this.Panel.Window.Workspace.AddPanel(this.scrollPanel, eGUIDirection.Right);
		}

		// The checkbox callback and SyncPreviewScroll both capture this local, so each built
		// preview keeps its own lock flag.
		bool scrollLock = true;
		
		// Subscriptions happen only for a preview built in this call; a reused preview only gets
		// its content refreshed at the end.
		if (!ownsMarkdownPanel && predefinedMarkdown == null)
		{
			ownsMarkdownPanel = true;
			markdownPreview!.Style.CodeBoxCreate = () => new HScrollCodeBox();

			markdownPreview.ContextMenu.AddCheckBoxEntry("Lock preview scroll to source", scrollLock, value => scrollLock = value);

			void UpdatePreviewContent(Document doc, int startline, int startcolumn, int endline, int endcolumn, string text)
			{
				// The whole document text is rendered again on every change; the changed range
				// passed in is not used.
				markdownPreview.MarkdownContent = Document.Lines.ToString();
			}

			void SyncPreviewScroll(eGUIDirection dir, float value)
			{
				if (!scrollLock)
					return;
				
				if (dir != eGUIDirection.Vertical || !scrollPanel!.ScrollPanelFlags.HasFlag(eScrollPanelFlags.VScrollEnabled))
					return;

				// Maps the editor's scroll fraction onto the preview: editor at 300 of a 600
				// maximum gives 0.5, and a preview maximum of 1000 scrolls it to 500.
				float scrollPos = value / Panel.Window.ScrollPanel.MaxVScroll;
				float maxScroll = scrollPanel.MaxVScroll;
				scrollPanel.VerticalScrollValue = maxScroll * scrollPos;
			}

			Document.OnDocumentChanged.DoEveryTime(UpdatePreviewContent);
			// Clearing ownership and removing both handlers lets a later attach build and hook a
			// fresh preview.
			markdownPreview.OnDestroyed.DoEveryTime(_g =>
			{
				ownsMarkdownPanel = false;
				Document?.OnDocumentChanged.Remove(UpdatePreviewContent);
				Panel?.Window?.ScrollPanel?.OnScroll.Remove(SyncPreviewScroll);
			});

			Panel.Window!.ScrollPanel.OnScroll.DoEveryTime(SyncPreviewScroll);
		}

		markdownPreview!.MarkdownContent = Document.Lines.ToString();
	}
}

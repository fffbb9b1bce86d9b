/*
 * Adds go-to-definition, inline definition preview, find-usages and URL opening to a text editor
 * panel. Hotkeys, Ctrl-click and context-menu entries all lead into GoToDefinition or FindUsages,
 * which query the document's language client. GoToDefinition defers Open to the next pre-process
 * pass, and Open sends help links to the help viewer or a hover preview, web links to the browser,
 * and project assets to either an inline preview or a full editor. FindUsages turns workspace
 * symbols into search results, reads each result's source line from disk and writes them to the
 * search output panel after layout. Two fields are shared: cursorId tracks a hand cursor shown
 * while Ctrl hovers a URL, and preview holds the single inline preview window that opens under the
 * cursor line.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using DocumentLink = SolbeTec.Resources.DocumentLink;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Resources;
using static SolbeTec.Utils.SearchReplace;

using Core.CoreOS.Input;
using Core.CoreOS;
using Core.CoreOS.System;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2.Buffer;

namespace SolbeTec.Plugins.CodeEditor2.Components;

public sealed class GoToDeclarationComponent : TextEditorComponent
{
  /// <summary>
  /// -1 means no hand cursor is pushed; otherwise it holds the id from PushCursor, so every removal
  /// path resets it to -1 to avoid removing the same cursor twice.
  /// </summary>
  private int cursorId;
  /// <summary>
  /// At most one inline preview is kept: Open closes the current one before building a new preview,
  /// and each preview's OnDestroyed handler sets this back to null.
  /// </summary>
  private InlineDocumentPreviewWindow preview;

  public override int Priority => 100;

  public GoToDeclarationComponent(TextEditorPanel panel) : base(panel)
  {
    cursorId = -1;
  }

  /// <summary>
  /// The key arguments are not inspected for the hotkeys; named hotkeys are checked instead, and
  /// true is returned only when one of the three was handled.
  /// </summary>
  public override bool OnKeyDown(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
  {
    KeyModifiers modCtrl = Platform.OSType == OSType.Mac ? KeyModifiers.LeftMeta | KeyModifiers.RightMeta : KeyModifiers.LeftControl | KeyModifiers.RightControl;
    // Any key press made without Ctrl (Command on macOS) drops the hand cursor that OnMouseMove
    // shows over URLs, since that cursor only applies while the modifier is held.
    if ((modifiers & modCtrl) == KeyModifiers.None && cursorId != -1)
    {
      SolbeTec.IDE.WindowManager.RemoveCursor(cursorId);
      cursorId = -1;
    }

    // Preview is tested before plain go-to, so it wins if both report pressed; only the go-to
    // hotkey passes true for _showHelpHome, which opens help when no definition is available.
    if (Hotkey.IsPressed("PreviewDefinitionHotkey"))
    {
      GoToDefinition(Cursor.Line, Cursor.Character, true);
    }
    else if (Hotkey.IsPressed("GoToDefinitionHotkey"))
    {
      GoToDefinition(Cursor.Line, Cursor.Character, false, true);
    }
    else if (Hotkey.IsPressed("FindUsagesHotkey"))
    {
      FindUsages();
    }
    else
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Leaving the panel drops the hand cursor so it does not linger over other gadgets.
  /// </summary>
  public override void OnMouseLeave(float _mousex, float _mousey, eMouseButtons _buttons)
  {
    if (cursorId != -1)
    {
      SolbeTec.IDE.WindowManager.RemoveCursor(cursorId);
      cursorId = -1;
    }
  }

  public override void OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
  {
    // && binds tighter than ||, so this fires for Ctrl plus left button, or for Click2 on its own.
    if ((buttons & eMouseButtons.Ctrl) != eMouseButtons.None && (buttons & eMouseButtons.Left) != eMouseButtons.None || (buttons & eMouseButtons.Click2) != eMouseButtons.None)
    {
      Panel.XyToLineColumn(mousex, mousey, out int lineNum, out int charNum);
      GoToDefinition(lineNum, charNum, false);
    }
  }

  public override void OnMouseMove(float mousex, float mousey, eMouseButtons buttons)
  {
    if ((buttons & eMouseButtons.Ctrl) != eMouseButtons.None)
    {
      // The raw mouse position is converted to gadget-relative coordinates before being mapped to
      // a line and column.
      Panel.Layout.ConvertRelativePositionToGadgetOrigin((int)mousex, (int)mousey, out mousex, out mousey);
      Panel.XyToLineColumn(mousex, mousey, out int lineNum, out int charNum);

      // Only tokens whose scope starts with "comment.url" get the hand cursor; the early return
      // keeps an existing cursor instead of pushing another.
      if (Document.Lines.GetWordAtPosition(lineNum, charNum, false, out _, out _, out TmToken tok) && tok != null && tok.StartsWith("comment.url"))
      {
        if (cursorId == -1)
        {
          cursorId = SolbeTec.IDE.WindowManager.PushCursor(MouseCursor.Hand);
        }
        return;
      }
    }

    // Any other move, such as Ctrl released or the pointer off a URL token, removes the hand
    // cursor.
    if (cursorId != -1)
    {
      SolbeTec.IDE.WindowManager.RemoveCursor(cursorId);
      cursorId = -1;
    }
  }

  /// <summary>
  /// Adds nothing unless there is a word at the cursor; each entry also depends on the matching
  /// client capability, and sortOrder keeps go-to, preview and find-usages in that order.
  /// </summary>
  public override void OnBuildContextMenu(List<ContextMenuItem> entries)
  {
    if (!Document.Lines.GetWordAtPosition(Cursor.Line, Cursor.Character, true, out string word, out _, out _))
    {
      return;
    }

    if (Document.Client != null && Document.Client.HasCapability("RequestDefinition"))
    {
      entries.Add(new ContextMenuItem("TextEditor_GoToDeclaration", new ButtonClick(() => { GoToDefinition(Cursor.Line, Cursor.Character, false); }), "GoToDefinitionHotkey", sortOrder: 0));
      entries.Add(new ContextMenuItem("TextEditor_PreviewDeclaration", new ButtonClick(() => { GoToDefinition(Cursor.Line, Cursor.Character, true); }), "PreviewDefinitionHotkey", sortOrder: 1));
    }

    if (Document.Client != null && Document.Client.HasCapability("WorkspaceSymbols"))
    {
      entries.Add(new ContextMenuItem("TextEditor_FindUsages", new ButtonClick(FindUsages), "FindUsagesHotkey", sortOrder: 2));
    }
  }

  /// <summary>
  /// Runs without being awaited by its callers; a failed symbol request is logged to the console
  /// and ends the search with no output.
  /// </summary>
  private async void FindUsages()
  {
    if (Document.Client == null || !Document.Client.HasCapability("WorkspaceSymbols"))
    {
      return;
    }

    if (!Document.Lines.GetWordAtPosition(Cursor.Line, Cursor.Character, true, out string word, out _, out _))
    {
      return;
    }

    Uri sourceFile = new Uri(Document.SourceFile, UriKind.Absolute);
    string query = $"{sourceFile}@{Cursor.Line}:{Cursor.Column}";

    IEnumerable<WorkspaceSymbol> result;

    try
    {
      // Because of ConfigureAwait(false), the rest of the method may continue off the calling
      // context; the output is handed to WindowManager.OnPostLayout instead of being written
      // directly.
      result = await Document.Client.AsyncRequestWorkspaceSymbols(query).ConfigureAwait(false);
    }
    catch (Exception ex)
    {
      StudioConsole.WriteLine("ERROR FindUsages - " + ex.Message);
      return;
    }

    // Sorting by name and then start line groups symbols that share a name and lists each group in
    // file order.
    result = result.OrderBy(x => x.Name).ThenBy(x => x.Location.Location.Range.Start.Line);

    List<Result> parsedResults = new List<Result>();

    foreach (WorkspaceSymbol x in result)
    {
      // Symbols whose file does not resolve to a project asset are skipped and never reach the
      // output.
      ResourceBase asset = LanguageManager.ResolveAssetFromPath(x.Location.Location.Uri.GetFileSystemPath());
      if (asset == null)
      {
        continue;
      }

      // Stays UNKNOWN if none of the checks below match. lineNum is one less than the reported
      // start line; the context read below depends on that offset.
      Result parsedResult = new Result
      {
        type = ResultType.UNKNOWN,
        lineNum = x.Location.Location.Range.Start.Line - 1,
        charNum = x.Location.Location.Range.Start.Character
      };

      // The asset's parent is tested first (script, object event, timeline moment), then the asset
      // itself (room, instance, script). The first match wins.
      if (asset.parent is GMScript)
      {
        parsedResult.type = ResultType.SCRIPT;
        parsedResult.resource = (GMScript)asset.parent;
        parsedResult.name = parsedResult.resource.name;
        parsedResult.script = ((GMScript)parsedResult.resource).GetFullScriptPath();
      }
      else if (asset.parent is GMObject)
      {
        parsedResult.type = ResultType.OBJECT;
        parsedResult.resource = (GMObject)asset.parent;
        parsedResult.subresource = (GMEvent)asset;
        string shortName = EventNames.GetShortName((GMEvent)asset, out string category, out string subcategory);
        // The translated short name is used as a format string whose {0} takes the subcategory, or
        // an empty string. A translated category is put in front only when one exists.
        string eventName = string.Format((string.IsNullOrEmpty(category) ? "" : Language.GetString(category) + " ") + Language.GetString(shortName), subcategory ?? string.Empty);
        parsedResult.name = parsedResult.resource.name + "-" + eventName;
        parsedResult.script = ((GMEvent)parsedResult.subresource).GetFullCodePath();
      }
      else if (asset.parent is GMTimeline)
      {
        parsedResult.type = ResultType.TIMELINE;
        parsedResult.resource = (GMTimeline)asset.parent;
        parsedResult.subresource = (GMEvent)asset;
        // For example, moment 30 of a timeline is named as the timeline name followed by
        // "-moment(30)".
        parsedResult.name = parsedResult.resource.name + "-moment(" + ((GMEvent)asset).eventNum + ")";
        parsedResult.script = ((GMEvent)parsedResult.subresource).GetFullCodePath();
      }
      else if (asset is GMRoom)
      {
        parsedResult.type = ResultType.ROOM;
        parsedResult.resource = (GMRoom)asset;
        parsedResult.name = parsedResult.resource.name;
        parsedResult.script = ((GMRoom)parsedResult.resource).GetFullCreationCodePath("${project_dir}");
      }
      else if (asset is GMRInstance)
      {
        // Instances take their room as resource and leave name unset.
        parsedResult.type = ResultType.INSTANCE;
        parsedResult.resource = (GMRoom)asset.parent;
        parsedResult.subresource = (GMRInstance)asset;
        parsedResult.script = ((GMRInstance)parsedResult.subresource).GetFullCreationCodePath("${project_dir}");
      }
      else if (asset is GMScript) // Not strictly necessary, but if a language server defines scripts as children of a resource, then this is correct
      {
        parsedResult.type = ResultType.SCRIPT;
        parsedResult.resource = (GMScript)asset;
        parsedResult.name = parsedResult.resource.name;
        parsedResult.script = ((GMScript)parsedResult.resource).GetFullScriptPath();
      }

      // Results with no script path keep an empty context but are still listed.
      string filename = parsedResult.script;
      if (!string.IsNullOrEmpty(filename))
      {
        try
        {
          // Macros such as ${project_dir} in creation-code paths are expanded before the file is
          // opened.
          filename = MacroExpansion.Expand(filename);

          await using FileStream stream = System.IO.File.OpenRead(filename);
          using StreamReader reader = new StreamReader(stream);

          string line = null;
          // Example: a reported start line of 5 gives lineNum 4, so the counter starts at 5 and
          // the loop reads five lines, leaving the fifth line of the file in line. It stops early
          // at end of file.
          int lineNum = parsedResult.lineNum + 1;
          while (lineNum-- > 0 && (line = await reader.ReadLineAsync()) != null) {;}
          // A file shorter than the target leaves line null, so "..." is shown; any exception
          // while reading leaves context unset and the result is still added.
          parsedResult.context = line ?? "...";
        }
        catch
        {
        }
      }

      parsedResults.Add(parsedResult);
    }

    // Runs once after the next layout pass: it clears the search output, writes a header naming
    // the word, then the results and the completion string, and opens the search output panel.
    WindowManager.OnPostLayout.DoOnce(delegate
                                           {
                                             StudioConsole.Clear(eOutputStream.SearchAndReplace);
                                             StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), Language.GetString("TextEditor_SearchOutput_FindAllReferences", word));
                                             StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), parsedResults);
                                             StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), "SearchReplace_Complete");
                                             Command.execute("open_search_output_panel");
                                           });
  }

  /// <summary>
  /// Without a client or definition capability, the only action is to open help, and only for the
  /// non-preview call that asked for it.
  /// </summary>
  private async void GoToDefinition(int line, int character, bool showAsInlinePreview, bool _showHelpHome = false)
  {
    if (Document.Client == null || !Document.Client.HasCapability("RequestDefinition"))
    {
      if (!showAsInlinePreview && _showHelpHome)
      {
        WindowManager.OnPreProcess.DoOnce(delegate
                                               {
                                                 Command.execute("show_help");
                                               });
      }
      return;
    }

    // If the position is on a URL token, the token's character span is cut from the line text and
    // opened in the browser, with no definition request.
    if (Document.Lines.GetWordAtPosition(line, character, false, out _, out _, out TmToken token))
    {
      if (token != null && token.StartsWith("comment.url"))
      {
        SolbeTec.IDE.OpenBrowser(Document.Lines[line].Text.Substring(token.StartIndex, token.EndIndex - token.StartIndex), false);
        return;
      }
    }

    try
    {
      // A null link means the server found nothing; it gets the same help fallback as a missing
      // client.
      DocumentDefinitionLink link = await Document.RequestDefinitionLink(line, character);
      if (link == null)
      {
        if (!showAsInlinePreview && _showHelpHome)
        {
          WindowManager.OnPreProcess.DoOnce(delegate
                                                 {
                                                   Command.execute("show_help");
                                                 });
        }
        return;
      }

      // Opening is deferred to the next pre-process pass rather than run from the await
      // continuation.
      WindowManager.OnPreProcess.DoOnce(
        delegate
        {
          Open(link.SourceFile, link.Line, link.StartColumn, link.EndColumn, showAsInlinePreview, _showHelpHome);
        }
      );
    }
    catch (Exception ex)
    {
      StudioConsole.WriteLine("ERROR GoToDefinition - " + ex.Message);
    }
  }

  /// <summary>
  /// Closes the current preview, then routes sourceFile by prefix: help links, web links, and
  /// otherwise a project asset opened as a preview or in an editor.
  /// </summary>
  private void Open(string sourceFile, int line, int startColumn, int endColumn, bool asPreview, bool _showHelpHome = false)
  {
    if (asPreview && preview != null)
    {
      preview.Close();
      preview = null;
    }

    if (sourceFile.StartsWith("help:"))
    {
      if (asPreview)
      {
        OmniSharp.Extensions.LanguageServer.Protocol.Models.MarkedStringsOrMarkupContent mrkuCtx = Document.RequestHover(Cursor.Line, Cursor.Character, CancellationToken.None).Result?.Contents;

        string doc;
        if (mrkuCtx?.MarkupContent != null)
        {
          doc = mrkuCtx.MarkupContent.Value;
        }
        else if (mrkuCtx?.MarkedStrings != null)
        {
          // Each marked string becomes a fenced code block tagged with its language, and the
          // blocks are joined with newlines.
          doc = string.Join(Environment.NewLine, mrkuCtx.MarkedStrings.Select(x => $"```{x.Language}\r\n{x.Value}\r\n```\r\n"));
        }
        else
        {
          doc = null;
        }

        // Empty or whitespace-only hover content opens no preview.
        if (!string.IsNullOrWhiteSpace(doc))
        {
          ScrollPanel sp = new ScrollPanel
          {
            ScrollPanelFlags = eScrollPanelFlags.ScrollHorizontal
          };

          MarkdownPanel md = new MarkdownPanel();
          md.MarkdownContent = doc;
          sp.AddChildGadget(md);

          preview = InlineDocumentPreviewWindow.TryCreateNew(sp);

          if (preview != null)
          {
            preview.OnDestroyed.DoEveryTime(delegate
                                            {
                                              preview = null;
                                            });

            preview.AttachToTextEditorPanel(Panel);
          }
        }
      }
      else
      {
        string path = null;

        if (sourceFile.StartsWith("help://"))
        {
          path = sourceFile.Substring("help://".Length);
        }
        else if (sourceFile.StartsWith("help:"))
        {
          path = sourceFile.Substring("help:".Length);
        }

        if (!string.IsNullOrEmpty(path))
        {
          Command.execute("show_function_help", path, _showHelpHome);
        }
      }
      return;
    }
    else if (sourceFile.StartsWith("http://") || sourceFile.StartsWith("https://"))
    {
      SolbeTec.IDE.OpenBrowser(sourceFile, false);
      return;
    }

    // Paths that resolve to no asset end the call with nothing opened.
    ResourceBase asset = LanguageManager.ResolveAssetFromPath(sourceFile);

    if (asset == null)
    {
      return;
    }

    if (asPreview)
    {
      preview = InlineDocumentPreviewWindow.TryCreateNew(asset, line, startColumn, endColumn);

      if (preview != null)
      {
        preview.OnDestroyed.DoEveryTime(delegate
                                        {
                                          preview = null;
                                        });

        preview.AttachToTextEditorPanel(Panel);
      }
      return;
    }

    // The current position is pushed before jumping so history can return here; the target
    // position is pushed too after the cursor is placed.
    Cursor.PushHistory();

    DocumentWorkspace docView = DocumentWorkspaceManager.OpenExistingOrNew(asset);

    if (docView != null)
    {
      TextEditorPanel view = docView.GetPanelForAsset<TextEditorPanel>(asset);

      if (view != null)
      {
        SolbeTec.IDE.WindowManager.SetFocus(view);

        view.Cursor.Set(line, startColumn, eCursorMode.Line);

        // A selection is made only for a non-empty column range; an empty range only places the
        // cursor.
        if (startColumn != endColumn)
          view.Selection.Set(line, startColumn, line, endColumn);

        view.Cursor.PushHistory();

        // Scrolling the target line to the top of the view and refocusing wait for the next
        // pre-process pass.
        WindowManager.OnPreProcess.DoOnce(
          delegate
          {
            view.Cursor.ScrollToCursor(eCursorMoveType.ViewTop);
            SolbeTec.IDE.WindowManager.SetFocus(view);
          }
        );
      }
      else
      {
        SolbeTec.IDE.WindowManager.SetFocus(docView);
      }
    }
    else
    {
      // When no workspace opens, the asset type's default editor command, if any, is run with a
      // placeholder result whose line and column are -1.
      Result r = new Result
      {
        subresource = null,
        script = "",
        lineNum = -1,
        charNum = -1,
        matched = "",
        DnDHash = null
      };

      string editorCommand = SolbeTec.Resources.IDEAssetData.GetData(asset.GetType().Name)?.defaultEditorCommand;
      if (!string.IsNullOrEmpty(editorCommand))
      {
        List<ResourceBase> res = new List<ResourceBase> { asset };
        Command.execute(editorCommand, res, r);
      }
    }
  }

  /// <summary>
  /// Grid with one column and two rows: a 16-pixel header holding a caption and close button, and a
  /// star-sized content row holding the preview gadget with a one-pixel divider-coloured margin.
  /// </summary>
  private sealed class InlineDocumentPreviewWindow : Grid
  {
    private static readonly Colour DefaultColor = new Colour(62, 184, 230, 255);

    private TextEditorPanel attachedPanel;
    private TextBufferLine attachedLine;

    private InlineDocumentPreviewWindow(GUIBase preview, string caption, string iconPath) : base(1, 2)
    {
      Left = GUIMeasurement.NativePixels(0);
      Width = GUIMeasurement.Percentage(100f);

      GridResizeMode = eGridResizeMode.Free;
      GridColumnLayout[0] = new GridLayout(100f, eGridLayoutMode.Star);
      GridRowLayout[0] = new GridLayout(16, eGridLayoutMode.Pixels);
      GridRowLayout[1] = new GridLayout(1f, eGridLayoutMode.Star);

      Colour colDivider = TextEditorPanel.Theme.TmTheme.GutterDocumentDivider ?? DefaultColor;

      preview.ContentColour = TextEditorPanel.Theme.TmTheme.Background;
      preview.Left = GUIMeasurement.DpiPixels(1f);
      preview.Top = GUIMeasurement.DpiPixels(1f);
      preview.Bottom = GUIMeasurement.DpiPixels(1f);
      preview.Right = GUIMeasurement.DpiPixels(1f);
      preview.Margin = new[] { GUIMeasurement.DpiPixels(1f), GUIMeasurement.DpiPixels(1f), GUIMeasurement.DpiPixels(1f), GUIMeasurement.DpiPixels(1f) };
      preview.MarginColour = colDivider;

      this[0, 0].AddChildGadget(new HeaderGadget(this, caption, iconPath));
      this[0, 1].AddChildGadget(preview);

      // The same Escape handler is also registered on the host panel in AttachToTextEditorPanel,
      // so Escape closes the preview from either place.
      OnKeyDown.DoEveryTime(InlineDocumentPreviewWindow_OnKeyDown);
    }

    private bool InlineDocumentPreviewWindow_OnKeyDown(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
    {
      if (key == Key.Escape)
      {
        Close();

        return true;
      }

      return false;
    }

    public void AttachToTextEditorPanel(TextEditorPanel host)
    {
      if (host == null)
        throw new ArgumentNullException(nameof(host));

      if (attachedPanel != null)
        return;

      int lineHeight = (int)(host.LineHeight * 10);

      Left = new GUIMeasurement(host.Window.ScrollPanel.HorizontalScrollValue, eGUIMeasurementMode.Pixels);
      Top = new GUIMeasurement(((host.Cursor.Line + 1) * host.LineHeight), eGUIMeasurementMode.Pixels);
      Height = new GUIMeasurement(lineHeight, eGUIMeasurementMode.Pixels);
      Width = new GUIMeasurement(host.Window.ScrollPanel.HorizontalPageSize, eGUIMeasurementMode.Pixels);
      host.Document.Lines[host.Cursor.Line].VerticalOffset = lineHeight;

      host.AddChildGadget(this);
      host.InvalidateScrollAreaMetrics();

      attachedPanel = host;
      // The line object is stored so Close can clear its offset even after the cursor has moved.
      attachedLine = attachedPanel.Document.Lines[attachedPanel.Cursor.Line];

      // Both handlers are removed again in Close, which keeps the host free of stale subscriptions
      // after the preview is gone.
      host.Window.ScrollPanel.OnScroll.DoEveryTime(Host_ScrollPanel_OnScroll);
      host.OnKeyDown.DoEveryTime(InlineDocumentPreviewWindow_OnKeyDown);
    }

    /// <summary>
    /// Horizontal scrolling moves Left to the scroll value so the preview stays at the visible left
    /// edge; vertical scrolling changes nothing here.
    /// </summary>
    private void Host_ScrollPanel_OnScroll(eGUIDirection scrollDirection, float value)
    {
      if (scrollDirection == eGUIDirection.Horizontal)
      {
        Left = new GUIMeasurement(value, eGUIMeasurementMode.Pixels);
      }
    }

    /// <summary>
    /// Reverses AttachToTextEditorPanel: it unsubscribes, clears the line offset, removes the
    /// gadget and refreshes scroll metrics. A window that was never attached returns without being
    /// destroyed.
    /// </summary>
    public void Close()
    {
      if (attachedPanel == null)
        return;

      attachedPanel.Window.ScrollPanel.OnScroll.Remove(Host_ScrollPanel_OnScroll);
      attachedPanel.OnKeyDown.Remove(InlineDocumentPreviewWindow_OnKeyDown);

      attachedLine.VerticalOffset = 0;
      attachedPanel.RemoveGadget(this);
      attachedPanel.InvalidateScrollAreaMetrics();

      Destroy();
    }

    /// <summary>
    /// Returns null when the asset hierarchy cannot be resolved. The caption comes from the root's
    /// DocumentLink for the child if there is one, otherwise from the child's path with no icon.
    /// </summary>
    public static InlineDocumentPreviewWindow TryCreateNew(ResourceBase asset, int line, int startColumn, int endColumn)
    {
      if (!DocumentWorkspaceManager.TryResolveAssetHierarchy(asset, out ResourceBase child, out ResourceBase root))
      {
        return null;
      }

      string label;
      string iconPath;
      if (root is IProvideText idProvideText && idProvideText.DocumentLinks.FirstOrDefault(x => x.Resource == child) is DocumentLink dl)
      {
        label = Language.GetString(dl.Name, dl.NameArguments);
        iconPath = dl.IconPath;
      }
      else
      {
        label = child.GetPath();
        iconPath = null;
      }

      DocumentPreviewWindow window = new DocumentPreviewWindow(root, child);
      InlineDocumentPreviewWindow preview = new InlineDocumentPreviewWindow(window, label, iconPath);
      TextEditorPanel view = window.GetPanelForAsset<TextEditorPanel>(child);

      // Cursor and selection are set only after the next layout, and scrolling and focus wait one
      // further pre-process pass, so the new view exists first.
      WindowManager.OnPostLayout.DoOnce(
        delegate
        {
          if (view != null)
          {
            view.Cursor.Set(line, startColumn, eCursorMode.Line);

            if (startColumn != endColumn)
              view.Selection.Set(line, startColumn, line, endColumn);

            WindowManager.OnPreProcess.DoOnce(
              delegate
              {
                view.Cursor.ScrollToCursor(eCursorMoveType.ViewTop);
                SolbeTec.IDE.WindowManager.SetFocus(view);
              }
            );
          }
        }
      );

      return preview;
    }

    /// <summary>
    /// Wraps an arbitrary gadget, such as the hover markdown panel, with the caption "Manual" and
    /// no icon.
    /// </summary>
    public static InlineDocumentPreviewWindow TryCreateNew(GUIBase panel)
    {
      return new InlineDocumentPreviewWindow(panel, "Manual", null);
    }

    private sealed class HeaderGadget : StackPanel
    {
      private readonly InlineDocumentPreviewWindow window;

      public HeaderGadget(InlineDocumentPreviewWindow window, string name, string iconPath)
      {
        this.window = window ?? throw new ArgumentNullException(nameof(window));

        Colour colGutter = TextEditorPanel.Theme.TmTheme.GutterBackground ?? DefaultColor;

        // Right-to-left stacking puts the close button, added first, at the far right with the
        // caption to its left.
        StackOrder = eStackOrder.RightToLeft;
        Right = GUIMeasurement.NativePixels(0f);
        Width = GUIMeasurement.DpiPixels(100f);
        ContentColour = colGutter;

        Button close = new Button(eButtonFlags.None, "tab_close_button");
        close.StyleName = ("tab_close_" + close.StyleName);
        close.StyleName = "tab_item_close_button";
        close.OnButtonClick.DoEveryTime(window.Close);
        AddChildGadget(close);

        AddChildGadget(new IconLabel()
        {
          Caption = name,
          FontImagePath = iconPath,
          MarginRight = GUIMeasurement.DpiPixels(10f)
        });
      }
    }
  }
}

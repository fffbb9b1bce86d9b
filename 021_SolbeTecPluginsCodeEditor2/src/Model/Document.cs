namespace SolbeTec.Plugins.CodeEditor2.Model;

using GMLParserLibrary;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using WindowManager = SolbeTec.GUI.WindowManager;
using DocumentLink = SolbeTec.Resources.DocumentLink;
using System.Linq;
using Buffer;
using FileAPI;
using GUI;
using Resources;
using TextMate;
using Core.Utils;
using Core.Utils.Preferences;

/// <summary>
/// Holds one open source file: its text buffer, folds, the language-server session and the latest
/// tokens, code actions and symbols. Whoever keeps ReferenceCount decides when Destroy is called;
/// the constructor starts it at 1.
/// </summary>
public sealed class Document
{
    public delegate void DelDocumentInvalidated(Document doc, int startLine, int endLine, int stage);
    public ref WeakEventStruct<Buffer.TextBuffer.DocumentChangedEvent> OnDocumentChanged => ref this.Lines.OnDocumentChange;

    public WeakEventStruct<DelDocumentInvalidated> OnDocumentInvalidated = new WeakEventStruct<DelDocumentInvalidated>();
    public WeakEventStruct<Action> OnSymbolsInvalidated = new WeakEventStruct<Action>();

    private IReadOnlyList<SymbolInformationOrDocumentSymbol> symbols;
    private CancellationTokenSource cancellationTokenSource;
    private int changeToken;
    private int? pendingStartLine;
    private int? pendingEndLine;

    public int ReferenceCount { get; set; }

    public DocumentLink Link { get; init; }
    public string SourceFile { get; private set; }

    public TextBuffer Lines { get; }
    public Folding Folding { get; }

    internal LspClient? Client { get; private set; }
    private TextMateGrammar Grammar { get; set; }
    public string GrammarScope => Grammar.ScopeName;

    public IReadOnlyList<DocumentCodeAction> CodeActions { get; private set; }

    public IReadOnlyList<SymbolInformationOrDocumentSymbol>? Symbols
    {
        get { return this.symbols; }
        private set
        {
            if (this.symbols == value) {
                return;
            }

            this.symbols = value;
            this.OnSymbolsInvalidated.Throw();
        }
    }
    
    public bool AllowCodeFolding => Client != null;

    private Document(DocumentLink documentLink)
    {
        this.Link = documentLink ?? throw new ArgumentNullException(nameof(documentLink));

        this.SourceFile = LanguageManager.ResolveFullPathFromProjectRelativePath(documentLink.Path);

        this.Lines = new TextBuffer(this, TextEditorPanel.Options.UndoStackSize);

        this.Folding = new Folding(this);

        ReferenceCount = 1;

        this.LoadFromDisk();

        this.SetGrammar(TextMateGrammarManager.GetAllViaFileExtension(this.SourceFile).FirstOrDefault(TextMateGrammarManager.Empty));

        this.OnDocumentChanged.DoEveryTime(Document_OnChange);
        this.Lines.OnEditComplete.DoEveryTime(Document_OnEditComplete);
        TextEditorPanel.Options.OnChange.DoEveryTime(Options_OnChange);
        LanguageManager.OnWorkProgressComplete.DoEveryTime(Refresh);
    }

    // ============= PUBLIC API ==============
    public static Document? FromFile(DocumentLink documentLink)
    {
        if (documentLink == null) { return null; }

        return new Document(documentLink);
    }

    public void Destroy()
    {
        this.Client?.CloseDocument(this.SourceFile);

        TextEditorPanel.Options.OnChange.Remove(Options_OnChange);
        LanguageManager.OnWorkProgressComplete.Remove(Refresh);
        this.OnDocumentChanged.ClearListeners();
    }

    public void RenameSourceFile(string newSourceFilepath, TextMateGrammar newGrammar)
    {
        // The buffer text is captured before the server copy is closed, so the new path is opened
        // with any unsaved edits.
        string fileContentoverride = this.Lines.ToString();

        this.Client?.CloseDocument(this.SourceFile);

        // An existing file at the target path is removed first so the copy can take its place.
        if (FileIO.CheckFileExists(newSourceFilepath)) {
            FileIO.DeleteFile(newSourceFilepath);
        }

        // The old file is deleted only if the copy succeeded, so a failed copy leaves the source
        // on disk.
        if (FileIO.CheckFileExists(this.SourceFile) && FileIO.CopyFile(SourceFile, newSourceFilepath)) {
            FileIO.DeleteFile(this.SourceFile);
        }

        this.SourceFile = newSourceFilepath;

        this.Client = LanguageManager.GetLspClientForTmScope(newGrammar.ScopeName);
        this.Client?.OpenDocument(this.SourceFile, fileContentoverride, newGrammar.ScopeName);
    }

    // ============
    // FILE OP
    // ============
    public void LoadFromDisk()
    {
        string? content = null;

        // Code for a drag-and-drop action lives on the resource itself rather than in a file on
        // disk.
        if (this.Link.Resource is GMDnDAction action) {
            content = action.Code;
        } else {
            //load content from the disk
            var readTask = FileSystem.ReadText(SourceFile, (a, _) => { content = (string)a; }, null);
            readTask.wait();

            // A missing or unreadable file loads as an empty document.
            if (content == null) {
                content = "";
            }
        }
        
        this.Lines.SetText(content, true);
    }

    public void SetGrammar(TextMateGrammar grammar)
    {
        if (grammar == null) {
            throw new ArgumentNullException(nameof(grammar));
        }

        // The text is captured from the buffer so the newly chosen server receives the current,
        // possibly unsaved, contents.
        var fileContentoverride = this.Lines.ToString();

        this.Client?.CloseDocument(this.SourceFile);

        this.Client = LanguageManager.GetLspClientForTmScope(grammar.ScopeName);
        this.Client?.OpenDocument(this.SourceFile, fileContentoverride, grammar.ScopeName);

        this.Grammar = grammar;
        // Arguments of -1 select a full-document change, then retokenize every line under the new
        // grammar.
        this.Document_OnChange(this, -1, -1, -1, -1, fileContentoverride);
        this.Document_OnEditComplete(this, 0, this.Lines.Count);
    }

    public void Refresh()
    {
        this.Document_OnChange(this, -1, -1, -1, -1, Lines.ToString());
        this.Document_OnEditComplete(this, 0, this.Lines.Count);
    }

    private void Options_OnChange(List<string> settings)
    {
        Refresh();
    }

    private async Task RefreshFoldingRegions(CancellationToken cancelToken)
    {
        if (!this.AllowCodeFolding) { return; }

        try {
            var foldingRanges = await this.Client.AsyncRequestFoldingRange(SourceFile, cancelToken);
            if (foldingRanges == null) { return; }

            var newFolds = foldingRanges.ToList();

            // execute folding refresh on the next cycle, it doesn't matter if it's delayed by a frame
            WindowManager.OnPreProcess.DoOnce((_) =>
            {
                this.Folding.Refresh(newFolds);
            });
        } catch (Exception e) {
            Log.WriteLine(eLog.Default, "EXCEPTION RefreshFoldingRegions - " + e.Message);
        }
    }
    
    private async Task RefreshCodeActions(CancellationToken cancelToken)
    {
        if (this.Client == null) {
            this.CodeActions = null;
            return;
        }

        try {
            var result = await this.Client.AsyncRequestCodeActions(SourceFile, 0, Lines.Count, cancelToken);
            // A null result keeps the previous code actions rather than clearing them.
            if (result == null) { return; }

            this.CodeActions = result.ToList();
        } catch {
            this.CodeActions = null;
        }
    }

    private async Task RefreshDocumentSymbols(CancellationToken cancelToken)
    {
        if (this.Client == null) { 
            this.Symbols = null;
            return;
        }

        try {
            var result = await this.Client.AsyncRequestDocumentSymbols(SourceFile, cancelToken).ConfigureAwait(false);
            if (result == null) { return; }

            this.Symbols = result.ToList();
        } catch {
            this.Symbols = null;
        }
    }

    public async Task FormatCode()
    {
        // Formatting is skipped unless the server advertises the formatting capability.
        if (this.Client == null || !this.Client.HasCapability("DocumentFormatting")) { 
            return;
        }

        try {
            var result = await this.Client.AsyncRequestDocumentFormatting(SourceFile).ConfigureAwait(true);
            if (result == null) { return; }

            // Each edit deletes its range and then inserts the new text at the range start,
            // applied from the end of the document backwards so earlier positions stay valid.
            foreach (var edit in LspClient.EndToStart(result)) {
                this.Lines.Delete(edit.Range.Start.Line, edit.Range.Start.Character, edit.Range.End.Line, edit.Range.End.Character);
                this.Lines.Insert2(edit.Range.Start.Line, edit.Range.Start.Character, edit.NewText);
            }
        }
        catch (Exception e) {
            StudioConsole.WriteLine("Format Document Error - " + e.Message);
        }
    }
    
    public async Task<Hover> RequestHover(int line, int column, CancellationToken cancellationToken)
    {
        if (this.Client == null) { return null; }

        return await this.Client.AsyncRequestHover(SourceFile, line, column, cancellationToken);
    }
    
    public async Task<DocumentDefinitionLink> RequestDefinitionLink(int line, int column)
    {
        if (this.Client == null) { return null; }

        return await this.Client.AsyncRequestDefinition(SourceFile, line, column);
    }

    // ============
    // INTERNAL FUNCTIONS
    // ============
    private static IReadOnlyList<TmTokenLine> CombineTextMateAndSemanticTokens(
        IReadOnlyList<TmTokenLine> tmTokens,
        IReadOnlyList<TmTokenLine> smTokens,
        int tmTokensOffset)
    {
        if (tmTokens == null) { throw new ArgumentNullException(nameof(tmTokens)); }

        // With nothing to overlay, the input list itself is returned and the offset is ignored;
        // the caller then writes lines from tmTokens[0].
        if (smTokens == null || smTokens.Count == 0 || tmTokens.Count - tmTokensOffset <= 0) {
            return tmTokens;
        }

        // Tokens are copied so that the caller's lists and the tokens stored on lines are never
        // changed in place.
        var finalts = new List<TmTokenLine>(tmTokens.Count);

        //copy the textmate tokens because we're going to modify them
        for (int l = tmTokensOffset; l < tmTokens.Count; l++) {
            finalts.Add(new TmTokenLine(tmTokens[l]));
        }

        //overwrite colors with semantic tokens
        for (int l = 0; l < smTokens.Count && l < finalts.Count; l++) {
            var smToks = smTokens[l];
            // A null entry means the server gave no tokens for that line.
            if (smToks == null) { continue; }//smTokens can be a sparse array

            var tmToks = finalts[l];
            for (int i = 0; i < smToks.Count; i++) {
                var smTok = smToks[i];

                for (int j = 0; j < tmToks.Count; j++) {
                    var tmTok = tmToks[j];
                    
                    //don't overwrite comments
                    if (tmTok.StartsWith("comment")) { continue; }
                    
                    // Only the four overlap shapes below are handled; a semantic token that
                    // crosses a grammar-token boundary in any other way is dropped.
                    if (smTok.StartIndex == tmTok.StartIndex && smTok.EndIndex == tmTok.EndIndex) {
                        //textmate token is the same size and start as the semantic one, write semantic
                        tmToks.RemoveAt(j);
                        tmToks.Insert(j, smTok with {});
                    } else if (smTok.StartIndex == tmTok.StartIndex && smTok.EndIndex < tmTok.EndIndex) {
                        //textmate token is wider and starts at the same place, 
                        //write semantic then change textmate start past the semantic
                        tmTok.StartIndex = smTok.EndIndex + 1;
                        
                        tmToks.Insert(j, smTok with {});

                        // Skips the inserted token so the next comparison is against the shortened
                        // grammar token.
                        j++;//if we don't skip over the new token it will break
                    } else if (smTok.StartIndex > tmTok.StartIndex && smTok.EndIndex == tmTok.EndIndex) {
                        //textmate token is wider and ends at the same place,
                        //change textmate end to be before semantic start,
                        //then write semantic
                        tmTok.EndIndex = smTok.StartIndex - 1;
                        tmToks.Insert(j + 1, smTok with {});

                        j++;//if we don't skip over the new token it will break
                    } else if (smTok.StartIndex > tmTok.StartIndex && smTok.EndIndex < tmTok.EndIndex) {
                        //textmate token is much wider and surrounds semantic token
                        //change textmate token to be before semantic token,
                        //insert a new token for after semantic token
                        //then insert new token for the semantic
                        var newTmTok = tmTok with { StartIndex = smTok.EndIndex + 1 };

                        tmTok.EndIndex = smTok.StartIndex - 1;

                        tmToks.Insert(j + 1, newTmTok);
                        // Both inserts go at j + 1, so the semantic token ends up before newTmTok,
                        // keeping left-to-right order.
                        tmToks.Insert(j + 1, smTok with {});

                        j += 2;//if we don't skip over the new tokens it will break
                    }
                }
            }
        }

        return finalts;
    }

    void Document_OnChange(Document doc, int startLine, int startColumn, int endLine, int endColumn, string text)
    {
        if (this.Client != null) {
            switch (this.Client.ServerSyncKind) {
                case LspDocumentSyncKind.Full:
                    this.Client.ChangeDocument(SourceFile, -1, -1, -1, -1, this.Lines.ToString());
                    break;
                case LspDocumentSyncKind.Incremental:
                    this.Client.ChangeDocument(SourceFile, startLine, startColumn, endLine, endColumn, text);
                    break;
            }
        }
        
        this.Folding.Document_OnEditComplete(this, startLine, endLine, text);
        
        IDE.BookmarkManager?.UpdateDocument2(Link.Resource, startLine, endLine, text);
        
        // For a deletion (empty text) the shift is the negative width of the removed span on the
        // line, e.g. columns 8..5 give -3. For an insertion it is the full inserted length,
        // newlines included.
        var change = (text == "") ? (startColumn - endColumn) : text.Length;
        
        // update the position of existing tokens to make the glitchy transition from existing tokens to new tokens 
        // buttery smooth.
        for (int l = Math.Max(startLine, 0); l <= endLine; l++) {
            var toks = Lines[l].SmTokens;
            if (toks == null) { continue; }
            
            for (int i = 0; i < toks.Count; i++) {
                var tok = toks[i];
                int aa = tok.StartIndex;
                int bb = tok.EndIndex;
                int cc = startColumn;
                int dd = endColumn;
                
                // Each branch compares the token span [aa,bb] with the change span [cc,dd]. The
                // first branch that matches wins, so the order of these tests matters.
                if (aa >= cc && bb >= dd && aa >= dd && bb >= cc) {
                    // token is entirely after the change area, change position by the change amount
                    tok.StartIndex += change;
                    tok.EndIndex += change;
                } else if (aa >= cc && bb >= dd && aa <= dd && bb >= cc) {
                    // token start is after the start of the change area, but end is after the change area
                    tok.StartIndex += cc - aa;
                    tok.EndIndex += cc - aa;
                    tok.EndIndex += aa - dd;
                } else if (aa <= cc && bb >= dd && aa <= dd && bb >= cc) {
                    // token start is before the change area, but token end is after the change area
                    tok.EndIndex += change;
                } else if (aa <= cc && bb <= dd && aa <= dd && bb >= cc) {
                    // token start is before the change area, and the token end is during the change area somewhere
                    tok.EndIndex += bb - cc;
                } else if (aa > cc || bb > dd || aa > dd || bb > cc) {
                    // token is entirely inside the change area, 
                    // decide how to position based on if the change deletes
                    if (aa >= cc && bb <= dd && aa <= dd && bb >= cc) {
                        // token is inside change area entirely, and deleted
                        // change the StartIndex and the EndIndex to -1, to hide this token.
                        tok.StartIndex = -1;
                        tok.EndIndex = -1;
                    }
                }
            }
        }
    }

    private async void Document_OnEditComplete(Document doc, int startLine, int endLine)
    {
        // Each edit bumps changeToken so that every earlier run of this async method sees a
        // different value at its next check and returns; unchecked lets it wrap past int.MaxValue,
        // since only equality is compared.
        unchecked { changeToken++; }

        int token = changeToken;
        // Cancelling the previous source stops any language-server request still in flight for an
        // older edit before a fresh source is made for this one.
        cancellationTokenSource?.Cancel();
        cancellationTokenSource = new CancellationTokenSource();

        var cancelToken = cancellationTokenSource.Token;

        // The pending range is kept until semantic tokens have been applied, so an edit that
        // cancels an earlier run still re-tokenizes the earlier run's lines. For example, pending
        // 10..12 and a new edit at 3..4 gives 3..12.
        if (this.pendingStartLine != null) {
            startLine = Math.Min(startLine, this.pendingStartLine.Value);
            endLine = Math.Max(endLine, this.pendingStartLine.Value);
        }

        if (this.pendingEndLine != null) {
            endLine = Math.Max(endLine, this.pendingEndLine.Value);
            startLine = Math.Min(startLine, this.pendingEndLine.Value);
        }

        this.pendingStartLine = startLine;
        this.pendingEndLine = endLine;

        var fromLine = startLine;
        var lineCount = endLine - startLine;

        int rangeStartLine = fromLine;
        // Lines whose tokens carry a trailing scope (such as an open block comment) continue into
        // their neighbours, so the range grows outward until it reaches a line that closes its
        // scope.
        while (rangeStartLine - 1 >= 0 && Lines[rangeStartLine - 1].FullTokens is { HasTrailingScope: true }) {
            rangeStartLine--;
        }
        int rangeEndLine = fromLine + lineCount;
        while (rangeEndLine + 1 < Lines.Count && Lines[rangeEndLine + 1].FullTokens is { HasTrailingScope: true }) {
            rangeEndLine++;
        }
        // Tokenizing runs from rangeStartLine to the end of the buffer, since an edit can change the
        // grammar state of every later line (an opened block comment); the end is the line count.
        rangeEndLine = Lines.Count;
        
        fromLine = rangeStartLine;
        lineCount = rangeEndLine - rangeStartLine;
        
        var tmTokensLines = new List<TmTokenLine>(lineCount);
        int totalTokenizedLines = 0;
        
        int lineIdx = fromLine;
        while (lineCount > 0 && lineIdx < Lines.Count) {
            // A newer edit has started; this run's tokens are stale, so stop without touching the
            // lines.
            if (token != this.changeToken) { return; }

            // Try to finish tokenizing the document if possible.
            int linesTokenized = Grammar.Tokenizer.TokenizeLineBuffer(tmTokensLines, Lines, lineIdx, lineCount);
            
            // If the tokenizer makes no progress the loop would otherwise spin forever.
            if (linesTokenized == 0) {
                break;
            }
            
            // Semantic tokens are taken from the lines as they are now. Document_OnChange has
            // already shifted these tokens, so the old colours stay roughly in place until the
            // server replies.
            var smTokens = new TmTokenLine[lineCount];
            for (int i = 0; i < lineCount; i++) {
                smTokens[i] = Lines[lineIdx + i].SmTokens;
            }
            
            // tmTokensLines keeps growing across passes, so the offset skips the lines that
            // earlier passes already wrote.
            var finalTokens = Document.CombineTextMateAndSemanticTokens(tmTokensLines, smTokens, totalTokenizedLines);
            
            // assign the tokens the text editor will use
            for (int i = 0; i < finalTokens.Count; i++) {
                var line = Lines[lineIdx + i];
                line.FullTokens = finalTokens[i];
            }

            // Stage 0 means grammar colours only; stage 1 follows with semantic tokens, and stage
            // 2 follows once folds, actions and symbols are refreshed.
            this.OnDocumentInvalidated.Throw(this, lineIdx, lineIdx + lineCount, 0);

            totalTokenizedLines += linesTokenized;
            lineCount -= linesTokenized;
            lineIdx += linesTokenized;
            
            if (lineCount > 0) {
                // Yields between chunks so a long file is coloured over several frames instead of
                // blocking the UI.
                await Task.Yield(); // doesn't matter if we're delayed by a frame
            }
        }
        
        // From here on, lineCount is the number of lines actually tokenized, which may be fewer
        // than requested if the loop broke early.
        lineCount = totalTokenizedLines;

        try {
            if (this.Client == null) { return; }

            if (token != this.changeToken) { return; }
            
            // wait for a little while so we don't spam the language server and make the UI feel much more
            // snappy by preventing word-highlights and stuff from getting out of sync as a result of keeping
            // several semantic tokens requests from overlapping each other.
            await Task.Delay(80);

            if (token != this.changeToken) { return; }
            
            await Task.Yield();  // doesn't matter if we're delayed by a frame

            IReadOnlyList<TmTokenLine> semanticTokens;
            // A range that covers the whole buffer is sent as a full request instead of a range
            // request.
            if (fromLine == 0 && lineCount == Lines.Count) {
                // query all tokens instead of tokens after a range
                semanticTokens = await Client.AsyncRequestTokensFull(SourceFile, cancelToken).ConfigureAwait(true);
            } else {
                semanticTokens = await Client.AsyncRequestTokensRange(SourceFile, fromLine, fromLine + lineCount, cancelToken).ConfigureAwait(true);
            }

            if (token != this.changeToken) { return; }

            if (semanticTokens != null) {
                // we need to be able to combine the new semantic tokens with the old semantic tokens
                for (int i = 0; i < lineCount && i < semanticTokens.Count; i++) {
                    // Stores the raw semantic tokens on each line so the next edit can shift and
                    // reuse them.
                    Lines[fromLine + i].SmTokens = semanticTokens[i];
                }
                
                var finalTokens = CombineTextMateAndSemanticTokens(tmTokensLines, semanticTokens, 0);
                
                // assign the tokens the text editor will use
                for (int i = 0; i < finalTokens.Count; i++) {
                    var line = Lines[fromLine + i];
                    line.FullTokens = finalTokens[i];
                }

                this.OnDocumentInvalidated.Throw(this, fromLine, fromLine+lineCount, 1);
            }

            // The pending range is cleared only after semantic tokens are in, so any earlier point
            // where this run returns leaves the range for the next run to merge.
            this.pendingStartLine = null;
            this.pendingEndLine = null;
                
            if (token != this.changeToken) { return; }

            await RefreshFoldingRegions(cancelToken).ConfigureAwait(false);
            
            if (token != this.changeToken) { return; }
            await RefreshCodeActions(cancelToken).ConfigureAwait(false);
            
            if (token != this.changeToken) { return; }
            await RefreshDocumentSymbols(cancelToken).ConfigureAwait(false);

            // ping listener when all analysis is complete
            this.OnDocumentInvalidated.Throw(this, fromLine, fromLine + lineCount, 2);
        } catch (TaskCanceledException) {
            // no-op
        } catch (Exception e) {
            Log.WriteLine(eLog.Critical, "Document_OnChange EXCEPTION\n" + e.Message + "\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// A document opened while its language server was starting is opened on the server once it is up: it gets the
    /// server's client, or (when it got the client before the server answered, and so was never sent) is sent again.
    /// </summary>
    internal void AttachLanguageClient()
    {
        if (Client == null)
            SetGrammar(Grammar);
        else
            ReopenDocumentOnServer();
    }

    internal void ReopenDocumentOnServer()
    {
        // The file is closed on the server under its old path, then reopened under the path
        // resolved again from the link, sending the current buffer text.
        Client?.CloseDocument(this.SourceFile);
        this.SourceFile = LanguageManager.ResolveFullPathFromProjectRelativePath(this.Link.Path);
        Client?.OpenDocument(this.SourceFile, Lines.ToString(), Grammar.ScopeName);
    }
}

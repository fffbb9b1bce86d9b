/*
 * Exercises each LSP request and notification the server handles against the Demo project
 * LspServer writes, mostly on the fixed texts ScrA and ScrB, whose line and character positions
 * the tests hard-code. Answers are read as raw JSON: a request waits for the server's reply, and
 * pushed diagnostics are taken with WaitFor. Where the project loads in the background, a test
 * retries with Eventually instead of asking once.
 */
using Newtonsoft.Json.Linq;

namespace BrivaVel.Tests;

/// <summary>Each job of the language server, asked over LSP from a client on the process's stdin/stdout.</summary>
public class LanguageServerTests
{
    /// <summary>
    /// Gives null when the hover result or its contents are missing, instead of throwing.
    /// </summary>
    private static string Text(JToken hover) => (string)hover?["contents"]?["value"];

    [Fact]
    public void Initialize_AnswersWithEveryHandlersCapability()
    {
        using var server = new LspServer();

        JToken capabilities = server.Initialize["result"]["capabilities"];
        // Only the presence of these providers is checked, not their option values.
        foreach (string provider in new[] { "hoverProvider", "definitionProvider", "renameProvider", "documentSymbolProvider", "workspaceSymbolProvider", "monikerProvider" })
            Assert.NotNull(capabilities[provider]);
        Assert.True((bool)capabilities["semanticTokensProvider"]["full"]["delta"]);
        // The command list is compared in order, so the server must register the commands in
        // exactly this order.
        Assert.Equal(["HACK_DidRenameFile", "DuplicateInto", "ResolveQuickFix", "InsertJsDoc", "ReanalyzeProject", "UpdateResourceProperty", "NotifyPrefabChanged"],
            capabilities["executeCommandProvider"]["commands"].Values<string>());
        // Only the first didCreate filter is checked.
        Assert.Equal("**/*.gml", (string)capabilities["workspace"]["fileOperations"]["didCreate"]["filters"][0]["pattern"]["glob"]);
    }

    [Fact]
    public void ConfigurationChange_ThatNeedsARebuild_AnalysesTheProjectAgain()
    {
        using var server = new LspServer();
        string a = server.Script("scr_a");
        // Waits for the publish that follows the initial analysis; WaitFor consumes that message,
        // so the next assert needs a new one.
        Assert.NotNull(server.Diagnostics(a));

        // The test expects Feather.UseStrictTypes to make the server analyse the project and
        // publish again.
        server.Notify("workspace/didChangeConfiguration", new { settings = new { Feather = new { UseStrictTypes = true } } });

        Assert.NotNull(server.Diagnostics(a));
    }

    [Fact]
    public void WorkspaceFolders_OneWithNoProjectLeavesTheNextToLoad()
    {
        using var server = new LspServer();
        string empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "brivavel_empty_" + Guid.NewGuid().ToString("N"))).FullName;
        // The project folder as it was named at initialize; removing it and adding it back must
        // reload it.
        var project = new { uri = server.Uri(""), name = "Demo" };
        Assert.NotNull(server.Diagnostics(server.Script("scr_a")));

        server.Notify("workspace/didChangeWorkspaceFolders", new { @event = new { added = Array.Empty<object>(), removed = new[] { project } } });
        // The empty folder, which has no .yyp, comes before the project in the same event, so the
        // test checks that it does not stop the project after it from loading.
        server.Notify("workspace/didChangeWorkspaceFolders", new { @event = new { added = new object[] { new { uri = new Uri(empty).AbsoluteUri, name = "empty" }, project }, removed = Array.Empty<object>() } });

        // the project is loaded and analysed again
        Assert.NotNull(server.Diagnostics(server.Script("scr_a")));
        Assert.StartsWith("```feather\nfunction add_numbers", Text(server.Hover(server.Script("scr_b"), 1, 14)));
        // A non-recursive delete is enough, as nothing was written into the folder.
        Directory.Delete(empty);
    }

    [Fact]
    public void OpenChangeClose_TheOpenBufferIsParsedAndAClosedOneIgnoresChanges()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");

        server.Open(b, "function use_it() {\n    var count = 1;\n    return count;\n}\n");
        Assert.StartsWith("```feather\ncount:", Text(server.Hover(b, 2, 12)));
        // Range ends are exclusive: 11 to 16 replaces the five letters of count in the return
        // line, then 8 to 13 replaces those in the declaration; the two edits are on different
        // lines, so neither shifts the other's positions.
        server.Change(b, new { range = new { start = new { line = 2, character = 11 }, end = new { line = 2, character = 16 } }, text = "total" });
        server.Change(b, new { range = new { start = new { line = 1, character = 8 }, end = new { line = 1, character = 13 } }, text = "total" });
        Assert.StartsWith("```feather\ntotal:", Text(server.Hover(b, 2, 12)));

        server.Notify("textDocument/didClose", new { textDocument = new { uri = b } });
        // A full-text change with no range, sent after the close; the hover must still show total,
        // so the closed buffer keeps its last edited text instead of taking this one.
        server.Change(b, new { text = "function use_it() {\n    var other = 1;\n    return other;\n}\n" });
        Assert.StartsWith("```feather\ntotal:", Text(server.Hover(b, 2, 12)));
    }

    [Fact]
    public void Hover_OverAFunctionShowsItsSignatureAndDocs_OverAVariableItsName()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");

        // scr_b is never opened here, so the hovers answer from the text on disk.
        string function = Text(server.Hover(b, 1, 14));
        // The parameter types come from the {Real} tags in ScrA's doc comment, the description
        // from @description, and each @param line becomes a table row.
        Assert.StartsWith("```feather\nfunction add_numbers(x: Real, y: Real)", function);
        Assert.Contains("Adds two numbers", function);
        Assert.Contains("|`y`|second|", function);
        Assert.StartsWith("```feather\nr:", Text(server.Hover(b, 2, 11)));
    }

    [Fact]
    public void HoverAndDefinition_OfAnAssetNameShowAndFindTheAsset()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");
        server.Open(b, "function use_it() {\n    return instance_create_depth(0, 0, 0, obj_player);\n}\n");

        Assert.StartsWith("```feather\nobj_player: Asset.GMObject", Text(LspServer.Eventually(() => server.Hover(b, 1, 45), h => h != null)));
        JToken link = server.Request("textDocument/definition", new { textDocument = new { uri = b }, position = new { line = 1, character = 45 } })["result"][0];
        // An asset's definition points to its .yy, not to code.
        Assert.EndsWith("objects/obj_player/obj_player.yy", (string)link["targetUri"]);
    }

    [Fact]
    public void Definition_OfACallFindsTheDeclarationInTheOtherScript()
    {
        using var server = new LspServer();

        JToken link = server.Request("textDocument/definition", new { textDocument = new { uri = server.Script("scr_b") }, position = new { line = 1, character = 14 } })["result"][0];

        Assert.Equal(server.Script("scr_a"), (string)link["targetUri"]);
        Assert.Equal(new JObject { ["start"] = new JObject { ["line"] = 3, ["character"] = 9 }, ["end"] = new JObject { ["line"] = 3, ["character"] = 20 } }, link["targetRange"]);
    }

    [Fact]
    public void Rename_OfAFunctionEditsBothScripts()
    {
        using var server = new LspServer();

        JToken edit = server.Request("textDocument/rename", new { textDocument = new { uri = server.Script("scr_b") }, position = new { line = 1, character = 14 }, newName = "sum_numbers" })["result"];

        // Each document change replaces the whole text in one edit, so its newText is compared
        // with the full renamed script.
        var texts = edit["documentChanges"].ToDictionary(c => (string)c["textDocument"]["uri"], c => (string)c["edits"][0]["newText"]);
        Assert.Equal(LspServer.ScrA.Replace("add_numbers", "sum_numbers"), texts[server.Script("scr_a")]);
        Assert.Equal(LspServer.ScrB.Replace("add_numbers", "sum_numbers"), texts[server.Script("scr_b")]);
    }

    [Fact]
    public void DocumentSymbols_ListTheScriptsFunctionMacroAndEnumInLineOrder()
    {
        using var server = new LspServer();

        JToken symbols = server.Request("textDocument/documentSymbol", new { textDocument = new { uri = server.Script("scr_a") } })["result"];

        Assert.Equal(["add_numbers@3", "MAX_HP@8", "Colour@9"], symbols.Select(s => $"{s["name"]}@{s["range"]["start"]["line"]}"));
    }

    /// <summary>
    /// The kinds are LSP SymbolKind values (13 Variable, 14 Constant, 10 Enum, 12 Function); each
    /// query, whether a prefix or a whole name, must match exactly one symbol, and that symbol must
    /// be in scr_a.
    /// </summary>
    [Theory]
    [InlineData("g_", "g_score", 13)]
    [InlineData("MAX", "MAX_HP", 14)]
    [InlineData("Col", "Colour", 10)]
    [InlineData("add", "add_numbers", 12)]
    [InlineData("g_score", "g_score", 13)]
    [InlineData("Colour", "Colour", 10)]
    [InlineData("add_numbers", "add_numbers", 12)]
    public void WorkspaceSymbols_FindGlobalsMacrosEnumsAndScriptFunctionsByPrefixOrWholeName(string query, string name, int kind)
    {
        using var server = new LspServer();

        JToken symbol = Assert.Single(server.Request("workspace/symbol", new { query })["result"]);

        Assert.Equal((name, kind, server.Script("scr_a")), ((string)symbol["name"], (int)symbol["kind"], (string)symbol["location"]["uri"]));
    }

    [Fact]
    public void WorkspaceSymbols_AtALocationFindAllReferences()
    {
        using var server = new LspServer();

        // A query of the form uri@line:character asks for the references of the token there
        // instead of searching by name; zero-based 1:14 is inside add_numbers in scr_b. The
        // expected results are the declaration at zero-based 3:9, given as 4:10, and the call at
        // 1:12, given as 2:13.
        JToken references = server.Request("workspace/symbol", new { query = server.Script("scr_b") + "@1:14" })["result"];

        // in the scripts' code files, at the tokens' own one-based positions
        Assert.Equal([server.Script("scr_a") + " 4:10", server.Script("scr_b") + " 2:13"], references.Select(r => $"{r["location"]["uri"]} {r["location"]["range"]["start"]["line"]}:{r["location"]["range"]["start"]["character"]}"));
    }

    [Fact]
    public void SemanticTokens_FullThenDeltaFollowTheEdits()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");
        server.Open(b, LspServer.ScrB);

        // Traced on ScrB: use_it at 0:9, length 6; r at 1:8; add_numbers four characters further
        // on the same line (12); then r at the start of the next line's tokens, given as character
        // 11 because the line changed. Only these first four tokens are compared.
        JToken full = server.Request("textDocument/semanticTokens/full", new { textDocument = new { uri = b } })["result"];
        // line, column, length, type (legend index: 0 function, 1 variable), modifiers; relative to the token before
        Assert.Equal([0, 9, 6, 0, 0, 1, 8, 1, 1, 0, 0, 4, 11, 0, 0, 1, 11, 1, 1, 0], full["data"].Values<int>().Where((_, i) => i < 20));
        // Inserting " + r" at 2:12 turns the return line into "return r + r;", which adds one
        // variable token four characters after the r at 11.
        server.Change(b, new { range = new { start = new { line = 2, character = 12 }, end = new { line = 2, character = 12 } }, text = " + r" });
        JToken delta = server.Request("textDocument/semanticTokens/full/delta", new { textDocument = new { uri = b }, previousResultId = full["resultId"] })["result"];

        Assert.NotEqual((string)full["resultId"], (string)delta["resultId"]);
        // The server may answer the delta request with whole data or with edits; either way, the
        // last five numbers must be the new token.
        Assert.Equal([0, 4, 1, 1, 0], (delta["data"] ?? delta["edits"][0]["data"]).Values<int>().TakeLast(5));
    }

    [Theory]
    // it starts after the last token of a line with tokens on the next lines
    [InlineData(0, 20, 2, 40, new[] { 1, 8, 1, 1, 0, 0, 4, 11, 0, 0, 1, 11, 1, 1, 0 })]
    // it starts after a token of its first line, before the next one
    [InlineData(1, 10, 2, 40, new[] { 1, 12, 11, 0, 0, 1, 11, 1, 1, 0 })]
    // it starts inside a token, which is cut to the part inside
    [InlineData(1, 14, 3, 0, new[] { 1, 14, 9, 0, 0, 1, 11, 1, 1, 0 })]
    public void SemanticTokens_OfARange_AreTheTokensInsideIt(int startLine, int startCharacter, int endLine, int endCharacter, int[] expected)
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");
        server.Open(b, LspServer.ScrB);

        // the project loads in the background; until then the server finds no resource for the file and answers no tokens
        JToken tokens = LspServer.Eventually(() => server.Request("textDocument/semanticTokens/range", new { textDocument = new { uri = b },
            range = new { start = new { line = startLine, character = startCharacter }, end = new { line = endLine, character = endCharacter } } })["result"], t => t["data"].Any());

        Assert.Equal(expected, tokens["data"].Values<int>());
    }

    [Fact]
    public void SemanticTokens_OfARangeEndingInAStatementThatGoesOn_StopAtTheRangesLastLine()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");
        server.Open(b, "function use_it() {\n    var r = add_numbers(1,\n        r) * 3;\n    return r;\n}\n");

        JToken tokens = server.Request("textDocument/semanticTokens/range", new { textDocument = new { uri = b },
            range = new { start = new { line = 1, character = 0 }, end = new { line = 1, character = 40 } } })["result"];

        Assert.Equal([1, 8, 1, 1, 0, 0, 4, 11, 0, 0], tokens["data"].Values<int>());
    }

    [Fact]
    public void ObjectEventCode_IsAnalysedLikeAScript()
    {
        using var server = new LspServer();
        string create = server.Uri("objects/obj_player/Create_0.gml");

        // The object's Create_0.gml is hovered by URI without being opened; its hp at 0:0 must
        // resolve like a script variable.
        Assert.StartsWith("```feather\nhp:", Text(server.Hover(create, 0, 0)));
        server.Open(create, "hp = 100 *;\n");

        // Only a publish for that file with at least one diagnostic is taken; earlier empty ones
        // are skipped.
        Assert.Equal("GM1100", (string)Assert.Single(server.WaitFor("textDocument/publishDiagnostics", p => (string)p["uri"] == create && p["diagnostics"].Any())["diagnostics"])["code"]);
    }

    [Fact]
    public void Diagnostics_AreSentForASyntaxErrorAndClearedWhenItIsFixed()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");
        server.Open(b, LspServer.ScrB);

        server.Change(b, new { range = new { start = new { line = 1, character = 33 }, end = new { line = 1, character = 33 } }, text = " *" });
        JToken error = Assert.Single(server.WaitFor("textDocument/publishDiagnostics", p => (string)p["uri"] == b && p["diagnostics"].Any())["diagnostics"]);
        // Severity 1 is the LSP Error level.
        Assert.Equal(("GM1100", 1, 1, 35, "Expected an expression but found ';'"),
            ((string)error["code"], (int)error["severity"], (int)error["range"]["start"]["line"], (int)error["range"]["start"]["character"], (string)error["message"]));
        // Deleting characters 33 to 35 removes the insertion and restores ScrB, so the next
        // publish must be empty.
        server.Change(b, new { range = new { start = new { line = 1, character = 33 }, end = new { line = 1, character = 35 } }, text = "" });

        Assert.Empty(server.Diagnostics(b));
    }
}

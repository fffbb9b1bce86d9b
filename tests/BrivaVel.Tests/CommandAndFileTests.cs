/*
 * Drives the server's workspace/executeCommand commands and its file-operation notifications
 * through LspServer, each test on a fresh copy of the Demo project in its own temp folder. The
 * effect of a command is seen in one of two ways: as a client request the server sends back
 * (workspace/applyEdit, semantic tokens refresh), picked up with WaitFor, or by asking again with
 * Eventually until background analysis catches up. Tests that build a second project in the temp
 * folder delete it themselves at the end.
 */
using Newtonsoft.Json.Linq;

namespace BrivaVel.Tests;

/// <summary>The commands of ExecuteCommandHandler, and files created and deleted, over LSP.</summary>
public class CommandAndFileTests
{
    [Fact]
    public void ReanalyzeProject_ParsesTheScriptsOnDiskAgain()
    {
        using var server = new LspServer();
        File.WriteAllText(Path.Combine(server.Dir, "scripts/scr_a/scr_a.gml"), "x = 1;\nfunction fresh_fn() {}\n");

        server.Command("ReanalyzeProject");

        // Analysis after the command runs in the background, so symbols are asked for again until
        // exactly one is listed, which the old three-symbol list never satisfies.
        Assert.Equal(["fresh_fn@1"], LspServer.Eventually(() => server.Symbols(server.Script("scr_a")), s => s.Length == 1));
    }

    [Fact]
    public void InsertJsDoc_SendsTheOpenDocumentWithAHeaderForTheFunctionOnThatLine()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");
        server.Open(b, "x = 0;\nfunction scale(value, factor) {\n    return value * factor;\n}\n");

        server.Command("InsertJsDoc", b, 1, 10);

        // The edit's newText is the whole document with the header put just above the function
        // line, one @param {Any} per parameter in order, built from the open buffer rather than
        // from the file on disk.
        JToken edit = server.WaitFor("workspace/applyEdit")["edit"]["changes"][b][0];
        Assert.Equal("x = 0;\n/// @function scale(value, factor)\n/// @param {Any} value\n/// @param {Any} factor\n/// @returns {Any}\nfunction scale(value, factor) {\n    return value * factor;\n}\n", (string)edit["newText"]);
    }

    [Fact]
    public void InsertJsDoc_OnADocumentNotOpen_SendsTheEditAndLeavesTheFileAsItWas()
    {
        using var server = new LspServer();
        string a = server.Script("scr_a");

        server.Command("InsertJsDoc", a, 3, 10);

        JToken edit = server.WaitFor("workspace/applyEdit")["edit"]["changes"][a][0];
        // The new header goes directly above the function, below the existing @description and
        // @param lines, which are kept.
        Assert.Equal(LspServer.ScrA.Replace("function add_numbers", "/// @function add_numbers(x, y)\n/// @param {Any} x\n/// @param {Any} y\n/// @returns {Any}\nfunction add_numbers"), (string)edit["newText"]);
        // The test client answers applyEdit without applying it, so the unchanged file shows the
        // server did not write it either.
        Assert.Equal(LspServer.ScrA, File.ReadAllText(Path.Combine(server.Dir, "scripts/scr_a/scr_a.gml")));
    }

    [Fact]
    public void UpdateResourceProperty_SetsThePropertyAndParsesTheResourceAgain()
    {
        using var server = new LspServer();

        // The arguments are the resource's .yy URI, the property and its new value; a null error
        // means the command was accepted.
        Assert.Null(server.Command("UpdateResourceProperty", server.Uri("scripts/scr_a/scr_a.yy"), "name", "scr_sum")["error"]);

        // the context is parsed again and its diagnostics go to the resource's new code file
        Assert.NotNull(server.WaitFor("textDocument/publishDiagnostics", p => (string)p["uri"] == server.Script("scr_sum")));
    }

    [Fact]
    public void DidRenameFile_RenamesTheResource()
    {
        using var server = new LspServer();

        // This command takes file system paths, not URIs, for the old and the new .yy.
        server.Command("HACK_DidRenameFile", Path.Combine(server.Dir, "scripts/scr_a/scr_a.yy"), Path.Combine(server.Dir, "scripts/scr_sum/scr_sum.yy"));
        // The rename alone is not asserted; the reanalysis makes the server publish diagnostics,
        // which the test expects under the renamed script's code file.
        server.Command("ReanalyzeProject");

        Assert.NotNull(server.WaitFor("textDocument/publishDiagnostics", p => (string)p["uri"] == server.Script("scr_sum")));
    }

    [Fact]
    public void ResolveQuickFix_WithAnIdNoContextHolds_ChangesNothing()
    {
        using var server = new LspServer();

        // A fresh GUID matches no quick fix, yet the command must still answer without an error.
        Assert.Null(server.Command("ResolveQuickFix", server.Script("scr_a"), Guid.NewGuid().ToString())["error"]);

        // No edit may arrive within one second; WaitFor gives null once its timeout passes.
        Assert.Null(server.WaitFor("workspace/applyEdit", timeout: 1000));
    }

    [Theory]
    [InlineData("com.pkg-1.0.0", true)]
    [InlineData("com.missing-1.0.0", false)]
    public void NotifyPrefabChanged_LinksTheLibrarysPackageAndRefreshesTheTokens(string package, bool found)
    {
        // The library holds one subfolder per package, named for the package, with a project of
        // the same name inside; only com.pkg-1.0.0 is written, so com.missing-1.0.0 finds nothing.
        string library = Path.Combine(Path.GetTempPath(), "brivavel_lib_" + Guid.NewGuid().ToString("N"));
        LspServer.WriteProject(Directory.CreateDirectory(Path.Combine(library, "com.pkg-1.0.0")).FullName, "com.pkg-1.0.0", ("scr_prefab", "function prefab_fn() {}\n"));
        // The library path reaches the server through initializationOptions.PrefabLibraryPath.
        using var server = new LspServer(library);
        string b = server.Script("scr_b");
        server.Open(b, "function use_it() {\n    return prefab_fn();\n}\n");

        server.Command("NotifyPrefabChanged", package);

        // For the missing package this waits the whole 10 seconds and expects no refresh request.
        Assert.Equal(found, server.WaitFor("workspace/semanticTokens/refresh", timeout: 10000) != null);
        // the library's script functions are known
        JToken hover = LspServer.Eventually(() => server.Hover(b, 1, 14), h => h.Type != JTokenType.Null || !found);
        Assert.Equal(found, hover.ToString().Contains("function prefab_fn("));
        // Runs only when every assert passed; the library is outside the server's Dir, so Dispose
        // does not remove it.
        Directory.Delete(library, true);
    }

    [Fact]
    public void DuplicateInto_CopiesAScriptOfAnotherProjectIntoTheWorkspaceProject()
    {
        // A second project, Pkg, in its own temp folder; its .yyp path is what the command is
        // given.
        string other = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "brivavel_pkg_" + Guid.NewGuid().ToString("N"))).FullName;
        LspServer.WriteProject(other, "Pkg", ("scr_pkg", "function pkg_fn() {}\n"));
        using var server = new LspServer();
        string copy = server.Script("scr_pkg");
        server.Open(copy, "function pkg_fn() {}\n");
        // Before the copy scr_pkg is not a resource of Demo, so a file opened at its path yields
        // no symbols.
        Assert.Empty(server.Symbols(copy));

        // One duplicated item: the source project's .yyp, the resource's .yy path relative to that
        // project, its name, and an empty TargetFolderPath.
        var item = new { OriginalResource = new { PackageIdAndVersionLink = Path.Combine(other, "Pkg.yyp"), ResourceRelPath = "scripts/scr_pkg/scr_pkg.yy", ResourceName = "scr_pkg" }, TargetFolderPath = "" };
        // The first argument lists the items to copy; the second is passed empty.
        Assert.Null(server.Command("DuplicateInto", new[] { item }, Array.Empty<object>())["error"]);
        server.Open(copy, "function pkg_fn() {}\n");

        Assert.Equal(["pkg_fn@0"], server.Symbols(copy));
        Directory.Delete(other, true);
    }

    [Fact]
    public void FilesCreatedAndDeleted_AddAndRemoveTheirScripts()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");
        server.Open(b, "function use_it() {\n    return add_numbers(1, 2) + third_fn(3);\n}\n");
        // scr_c is written to disk only and Demo.yyp never lists it, so only the didCreateFiles
        // notice can make it part of the project.
        LspServer.WriteScript(server.Dir, "scr_c", "function third_fn(q) {\n    return q;\n}\n");

        // The notice carries the .gml URI; symbols are asked for straight after, without retrying.
        server.Notify("workspace/didCreateFiles", new { files = new[] { new { uri = server.Script("scr_c") } } });
        Assert.Equal(["third_fn@0"], server.Symbols(server.Script("scr_c")));
        Assert.StartsWith("```feather\nfunction third_fn(q", (string)LspServer.Eventually(() => server.Hover(b, 1, 37), h => h != null)?["contents"]["value"]);

        Assert.StartsWith("```feather\nfunction add_numbers", (string)server.Hover(b, 1, 14)["contents"]["value"]);
        // The deletion is given as scr_a's .yy URI, not its .gml, and it must remove the whole
        // script, so add_numbers stops resolving.
        server.Notify("workspace/didDeleteFiles", new { files = new[] { new { uri = server.Uri("scripts/scr_a/scr_a.yy") } } });
        JToken after = LspServer.Eventually(() => server.Hover(b, 1, 14), h => !h.ToString().Contains("function add_numbers"));
        // Once add_numbers is gone, the hover over it answers a JSON null.
        Assert.Equal(JTokenType.Null, after.Type);
    }
}

/*
 * Tests the visual editor's blocks through DnDManager and DnDNode, using a small library written
 * as JSON with Set, If, Call and Code actions. Blocks are saved as GML interleaved with "///"
 * lines that carry their data, and LoadFromString rebuilds the nodes from that text. The document
 * test drives DocumentRef's holder count and its update and close events. The undo test loads and
 * saves a project as the IDE does, then records an undoable action on a script. DnDManager's
 * libraries are shared by every instance, so the constructor loads the test library only when its
 * Set action is not found yet.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SolbeTec.Core.Utils;
using SolbeTec.DnD;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Resources;

namespace SolbeTec.Tests;

/// <summary>
/// The visual editor's blocks (013 SolbeTec.DnD), through the library loader, DnDNode and DnDManager: the GML a
/// script of blocks makes, the document it is kept in and read back from, the open document's updates, and an
/// editor's change recorded in the project's undo history.
/// </summary>
public class DnDDocumentTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, which Dispose deletes.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "solbetec_dnd_" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Each action's code names its arguments in braces and gets them filled from the block's
    /// values. Call's VARIABLE_INPUTS lets its args argument repeat, as the repeated-argument test
    /// shows.
    /// </summary>
    private const string Library = """
        {"name": "TestLib", "sections": [{"name": "Flow", "actions": [
          {"name": "Set", "code": "{var} = {value};", "args": [{"name": "var", "default": "x"}, {"name": "value", "default": "0"}]},
          {"name": "If", "code": "if ({expr})", "args": [{"name": "expr", "default": "true"}], "type": "If, Condition"},
          {"name": "Call", "code": "{func}({args});", "args": [{"name": "func", "default": "show_debug_message"}, {"name": "args", "default": ""}], "properties": "VARIABLE_INPUTS"},
          {"name": "Code", "code": "{code}", "args": [{"name": "code", "type": "code"}]}
        ]}]}
        """;

    public DnDDocumentTests()
    {
        Directory.CreateDirectory(m_dir);
        // Only the first instance in a process writes and loads the library file; later ones reuse
        // the actions already registered.
        if (DnDManager.FindAction("TestLib.Flow.Set") == null)
        {
            File.WriteAllText(Path.Combine(m_dir, "lib.json"), Library);
            DnDManager.LoadLibraries(Path.Combine(m_dir, "lib.json"));
        }
    }

    public void Dispose() => Directory.Delete(m_dir, true);

    /// <summary>
    /// Arguments are set only when given; otherwise the node stays as CreateNew made it.
    /// </summary>
    private static DnDNode New(string _action, params string[] _args)
    {
        Assert.True(DnDNode.CreateNew("TestLib.Flow." + _action, null, out var node));
        if (_args.Length > 0)
            node.SetArguments(_args);
        return node;
    }

    [Fact]
    public void Blocks_MakeTheirGml_AndReadBackFromTheDocument()
    {
        var set = New("Set", "hp", "100");
        var iff = New("If", "hp <= 0");
        var inner = New("Set", "alive", "false");
        iff.AddChildNode(inner, 0);
        var off = New("Set", "score", "1");
        off.DisableOutput = true;
        off.Comment = "not \"yet\"\nlater";
        var other = New("Set", "hit", "true");
        other.ApplyTo.Expression = "other";

        // The expected code traces each block. Set gives "hp = 100;" and If wraps its child in
        // braces with a tab. DisableOutput turns the line into "// score = 1;", and ApplyTo
        // "other" wraps its block in with (other).
        string text = DnDManager.SaveToString(new[] { set, iff, off, other });
        // Lines starting with "///" hold the block data, so dropping them leaves the plain GML.
        string code = string.Join("\n", text.Split('\n').Where(l => !l.TrimStart().StartsWith("///")));
        Assert.Equal("hp = 100;\nif (hp <= 0)\n{\n\talive = false;\n}\n// score = 1;\nwith (other)\n{\n\thit = true;\n}", code);

        var read = DnDManager.LoadFromString(text, null);
        Assert.Equal(new[] { "TestLib.Flow.Set", "TestLib.Flow.If", "TestLib.Flow.Set", "TestLib.Flow.Set" }, read.Select(n => n.QualifiedName));
        Assert.Equal(new[] { "hp", "100" }, read[0].GetArguments());
        // The child keeps its UniqueHash through the round trip, which ties it to the node that
        // was saved.
        Assert.Equal(inner.UniqueHash, read[1].GetChildNode(0).UniqueHash);
        Assert.True(read[2].DisableOutput);
        // The quotes and newline in the comment survive the round trip unchanged.
        Assert.Equal("not \"yet\"\nlater", read[2].Comment);
        Assert.Equal("other", read[3].ApplyTo.Expression);
        // Saving the nodes read back gives exactly the same text.
        Assert.Equal(text, DnDManager.SaveToString(read));
    }

    [Fact]
    public void RepeatedArgument_IsAddedAndRemoved_InTheCode()
    {
        var call = New("Call", "show_debug_message", "a");
        // The two added fields are named args1 and args2, giving three inputs joined with ", ".
        call.AddInputField();
        call.AddInputField();
        call.SetArgument("args1", "b");
        call.SetArgument("args2", "c");
        Assert.Equal(3, call.VariableInputCount);
        Assert.Equal("show_debug_message(a, b, c);", call.GetCode());

        // Removing input 1 drops "b", and the remaining a and c must survive a save and load.
        call.RemoveInputField(1);
        Assert.Equal("show_debug_message(a, c);", call.GetCode());

        var read = DnDManager.LoadFromString(DnDManager.SaveToString(new[] { call }), null).Single();
        Assert.Equal("show_debug_message(a, c);", read.GetCode());
    }

    [Fact]
    public void PlainGml_HoldsNoBlocks_AndUnknownActionsAreLeftOut()
    {
        // Without "///" block lines no blocks are read, even though "// @DnDAction" appears.
        Assert.Empty(DnDManager.LoadFromString("x = 1;\n// @DnDAction : TestLib.Flow.Set", null));
        Assert.Equal("TestLib.Flow.Code", DnDManager.GetFallbackAction(eDnDMode.NORMAL));
        // The block whose action is not loaded is dropped along with its code, so only the Set
        // block remains.
        var read = DnDManager.LoadFromString("/// @DnDAction : Nowhere.None.Thing\n/// @DnDHash : 1\nfoo();\n/// @DnDAction : TestLib.Flow.Set\n/// @DnDHash : 2\n/// @DnDArgument : \"var\" \"y\"\ny = 0;", null);
        Assert.Equal("y = 0;", read.Single().GetCode());
    }

    [Fact]
    public void OpenDocument_TellsItsListenersOfChanges_AndClosesWithItsLastHolder()
    {
        string file = Path.Combine(m_dir, "scr.gml");
        // Both Create calls on the same file hold one document, so closing it takes two
        // RemoveThisReference calls.
        var doc = DocumentRef.Create(file, null, null);
        DocumentRef.Create(file, null, null);
        int updates = 0, closed = 0;
        Action<string> onUpdate = _ => updates++;
        Action<DocumentRef> onClose = _ => closed++;
        doc.DocumentUpdated.DoEveryTime(onUpdate);
        doc.DocumentClosed.DoEveryTime(onClose);

        DnDManager.SaveDocumentAsync(new[] { New("Set", "a", "1") }, doc, null, eDnDConversionFlags.None);
        // The save fires the one counted update and marks the document modified. Updating with the
        // content it already holds returns false and fires nothing more.
        Assert.False(doc.Update(doc.DocumentContent));
        Assert.Equal(1, updates);
        Assert.True(doc.Modified);

        doc.RemoveThisReference();
        // After the first removal the document is still open, and after the second it is gone and
        // the close event has fired once.
        Assert.Same(doc, DocumentRef.Get(file));
        doc.RemoveThisReference();
        Assert.Null(DocumentRef.Get(file));
        Assert.Equal(1, closed);
    }

    [Fact]
    public void EditorChange_IsUndoneAndRedone_InTheProjectsHistory()
    {
        // The static file, message, resource and license setup is done before any project is
        // created here.
        FileIO.SetDefaultFileFunctions();
        MessageIO.SetDefaultMessageFunctions();
        ResourceInfo.FindAllResources();
        GMProject.LicenseModules = new AllOptionsList();
        string yyp = Path.Combine(m_dir, "Demo.yyp");
        var proj = new GMProject { name = "Demo" };
        ProjectInfo.AddProject(proj);
        ProjectInfo.AddProjectPath(proj, yyp);
        var script = new GMScript { name = "scr_blocks" };
        Assert.True(proj.AddResource(script) && proj.AddResourceToStorage(script));
        Save(proj);
        ProjectInfo.CloseProject(proj);
        // Loaded and saved as the IDE does, which makes its resources active (undo applies to active ones).
        bool done = false;
        // done is set by both the loaded and the failed callback, so the wait ends either way, but
        // proj is replaced only on success.
        Assert.True(ProjectInfo.LoadProject(yyp, false, r => { proj = r as GMProject; done = true; }, (_, _) => { }, _ => done = true));
        SpinWait.SpinUntil(() => done, 60000);
        Save(proj);
        // The script is looked up again because the earlier instance belongs to the closed
        // project.
        script = proj.FindResourceByName("scr_blocks") as GMScript;
        ProjectInfo.SetProjectAsCurrent(proj);
        proj.ProjectUndo.IsActive = true;
        try
        {
            string state = "new";
            // Setting the script as context ties the recorded action to it, which CanUndo, Undo
            // and Redo then name. Undo runs the first delegate, and Redo the second.
            UndoManager.SetContext(script);
            UndoManager.UndoableAction("DnD Document Updated", () => state = "old", () => state = "new", this);

            Assert.True(proj.ProjectUndo.CanUndo(script));
            proj.ProjectUndo.Undo(script);
            Assert.Equal("old", state);
            proj.ProjectUndo.Redo(script);
            Assert.Equal("new", state);
        }
        finally
        {
            // The context is cleared and the project closed even when an assertion fails, because
            // this static state would outlast the test.
            UndoManager.ClearContext(script);
            ProjectInfo.CloseProject(proj);
        }
    }

    private static void Save(GMProject _proj)
    {
        // ok stays null until a callback runs. A timeout therefore leaves it null, and Assert.True
        // fails just as it does on false.
        bool? ok = null;
        // A load or save calls back before it marks itself stopped; a save asked for meanwhile would fail at once.
        SpinWait.SpinUntil(() => !_proj.isSaving, 60000);
        _proj.FullSave(_ => ok = true, (_, _) => { }, _ => ok = false);
        SpinWait.SpinUntil(() => ok.HasValue, 60000);
        Assert.True(ok);
    }
}

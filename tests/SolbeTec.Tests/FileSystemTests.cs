/*
 * Runs the file system's static requests against a local backend on an AsyncQueue of 2. The
 * constructor initialises the backend for each test, and Dispose calls Quit before deleting the
 * temporary folder. Each request's wait() returns its FileError. The success callback receives the
 * read result, and the error callback receives the error. The same requests are also driven with
 * macro-expanded paths, and a SourceControlAction is checked to report completion.
 */
using System;
using System.IO;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;

namespace SolbeTec.Tests;

/// <summary>The file system's requests, run through its queue: results and errors reach the callbacks.</summary>
public class FileSystemTests : IDisposable
{
    private readonly string m_dir = Directory.CreateTempSubdirectory("solbetec_fs_").FullName;

    public FileSystemTests() => FileSystem.Initialise(new FileSystem_Local(new AsyncQueue(2)));

    public void Dispose()
    {
        FileSystem.Quit();
        Directory.Delete(m_dir, true);
    }

    [Fact]
    public void WrittenText_IsReadBack_AndAMissingFileIsReported()
    {
        string file = Path.Combine(m_dir, "notes.txt");
        Assert.Equal(FileError.OK, FileSystem.WriteText(file, "hello", null, null).wait());

        object text = null;
        Assert.Equal(FileError.OK, FileSystem.ReadText(file, (_r, _) => text = _r, null).wait());
        Assert.Equal("hello", text);

        FileError reported = FileError.OK;
        // With no success callback given, a missing file comes back as FileNotFound both from
        // wait() and through the error callback.
        Assert.Equal(FileError.FileNotFound, FileSystem.ReadText(Path.Combine(m_dir, "none.txt"), null, (_e, _, _) => reported = _e).wait());
        Assert.Equal(FileError.FileNotFound, reported);
    }

    [Fact]
    public void APathNamingAnEnvironmentVariable_ReadsTheFileThere()
    {
        Assert.Equal(FileError.OK, FileSystem.WriteText(Path.Combine(m_dir, "notes.txt"), "hello", null, null).wait());
        // The variable is set before MacroExpansion.Initialise runs. The "${%...%}" part of the
        // path then expands to the temporary folder.
        Environment.SetEnvironmentVariable("SOLBETEC_FS_DIR", m_dir);
        MacroExpansion.Initialise();

        object text = null;
        Assert.Equal(FileError.OK, FileSystem.ReadText("${%SOLBETEC_FS_DIR%}/notes.txt", (_r, _) => text = _r, null).wait());
        Assert.Equal("hello", text);
    }

    /// <summary>
    /// Each case spells the same "é" with a different escape: unicode, hex and octal. The ifeq
    /// macro returns the quoted text with the escape turned into the character, matching the file
    /// written under its literal name.
    /// </summary>
    [Theory]
    [InlineData("\\u00e9")]
    [InlineData("\\xe9")]
    [InlineData("\\351")]
    public void APathWhoseMacroGivesAnEscapedCharacter_ReadsTheFileThere(string _escape)
    {
        Assert.Equal(FileError.OK, FileSystem.WriteText(Path.Combine(m_dir, "caf\u00e9.txt"), "hello", null, null).wait());
        MacroExpansion.Initialise();

        object text = null;
        Assert.Equal(FileError.OK, FileSystem.ReadText(m_dir + "/${ifeq(a,a,\"caf" + _escape + ".txt\")}", (_r, _) => text = _r, null).wait());
        Assert.Equal("hello", text);
    }

    /// <summary>
    /// MoveFile is given true as its third argument and a source that does not exist. End must
    /// still raise OnCompleted rather than OnError.
    /// </summary>
    [Fact]
    public void AMoveOfAMissingFile_CheckedFirst_StillEndsTheAction()
    {
        bool? succeeded = null;
        var action = new SourceControlAction("move");
        action.OnCompleted.DoEveryTime(delegate { succeeded = true; });
        action.OnError.DoEveryTime(delegate { succeeded = false; });
        action.MoveFile(Path.Combine(m_dir, "none.txt"), Path.Combine(m_dir, "moved.txt"), true);
        action.End();

        Assert.True(succeeded);
    }
}

using System;
using System.IO;
using Core.CoreOS.FileAPI;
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
        Assert.Equal(FileError.FileNotFound, FileSystem.ReadText(Path.Combine(m_dir, "none.txt"), null, (_e, _, _) => reported = _e).wait());
        Assert.Equal(FileError.FileNotFound, reported);
    }
}

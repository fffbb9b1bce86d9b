/*
 * Tests the MelbeNo helpers on small trees under a fresh temporary root per test. The helpers
 * covered are hashing a folder tree with and without a filter and a content mapper, copying a tree
 * through a filter, making temporary replicas, asserting a folder's contents, running a console
 * process, and removing one line from a file. Make writes its files under root/src and returns
 * that folder; Dispose deletes the whole root.
 */
using System.Security.Cryptography;
using System.Text;
using MelbeNo;

namespace MelbeNo.Tests;

public class MelbeNoTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("melbeno").FullName;

    public void Dispose() => Directory.Delete(root, true);

    string Make(params (string path, string content)[] files)
    {
        var dir = Path.Combine(root, "src");
        foreach (var (path, content) in files)
        {
            var full = Path.Combine(dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            File.WriteAllText(full, content);
        }
        return dir;
    }

    /// <summary>
    /// Lower-case hex SHA-1 of the UTF-8 bytes, the form the hasher reports.
    /// </summary>
    static string Sha(string s) => Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(s)));

    [Fact]
    public void Hashes_a_tree_with_and_without_the_CR_dropping_mapper()
    {
        var dir = Make(("b/two.txt", "hi\n"), ("a/one.txt", "hi\r\n"), ("a/DontInclude.txt", "x"),
            ("a/empty.txt", ""), (".DS_Store", "junk"));

        var direct = FolderTreeHasher.CalculateFolderTreeHash(dir);
        // With no filter, the report leaves out the empty file and .DS_Store but keeps
        // DontInclude.txt, and it lists files by relative '/' path in sorted order.
        Assert.Equal(new[]
        {
            $"{Sha("x")} | a/DontInclude.txt | Direct",
            $"{Sha("hi\r\n")} | a/one.txt | Direct",
            $"{Sha("hi\n")} | b/two.txt | Direct",
        }, direct.TestFrameworkReport());
        // The overall hash is the SHA-1 of the file hashes' hex strings, joined in report order.
        Assert.Equal(Sha(Sha("x") + Sha("hi\r\n") + Sha("hi\n")), direct.OverallTreeHash);

        // The filter drops DontInclude.txt and the mapper strips CR, so one.txt hashes like
        // two.txt.
        var mapped = FolderTreeHasher.CalculateFolderTreeHash(dir,
            (full, rel) => !rel.Contains("DontInclude"),
            (rel, data) => (FileHasher.CRRemover(data), "CR dropped"));
        Assert.Equal(new[] { $"{Sha("hi\n")} | a/one.txt | CR dropped", $"{Sha("hi\n")} | b/two.txt | CR dropped" },
            mapped.TestFrameworkReport());
        // HashUtf8TextFile drops the CR as the mapper does; HashBinaryFile on the next line hashes
        // the raw bytes.
        Assert.Equal(Sha("hi\n"), FileHasher.HashUtf8TextFile(Path.Combine(dir, "a/one.txt")));
        Assert.Equal(Sha("hi\r\n"), FileHasher.HashBinaryFile(Path.Combine(dir, "a/one.txt")));

        // A folder that does not exist gives the text "null" as its overall hash.
        Assert.Equal("null", FolderTreeHasher.CalculateFolderTreeHash(Path.Combine(root, "none")).OverallTreeHash);
    }

    [Fact]
    public void Copies_a_tree_through_a_filter_and_replicas_omit_git()
    {
        var dir = Make(("keep/a.txt", "a"), ("keep/a.tmp", "t"), ("skip/b.txt", "b"), ("top.txt", "c"),
            (".git/objects/ab/cd", "o"), (".gitignore", "bin/"));

        var copy = Path.Combine(root, "copy");
        // The filter takes out the skip folder, and with it skip/b.txt, and every .tmp file. .git
        // and .gitignore are copied, since the filter does not name them.
        FolderTreeCopier.CopyTree(dir, copy, true,
            (kind, path) => Path.GetFileName(path) != "skip" && !path.EndsWith(".tmp"));
        FolderTreeAssertion.AssertFolderTree(copy,
            new[] { "keep", "keep/a.txt", "top.txt", ".gitignore", ".git", ".git/objects", ".git/objects/ab", ".git/objects/ab/cd" });

        string location;
        // OmitGit leaves out both .git and .gitignore but keeps the .tmp file and the skip folder.
        // Leaving the using block deletes the replica, as checked below.
        using (var replica = FilesetReplicator.MakeTemporaryReplicaOf(dir, FilesetReplicatorFilters.OmitGit))
        {
            location = replica.Location;
            FolderTreeAssertion.AssertFolderTree(location,
                new[] { "keep", "keep/a.txt", "keep/a.tmp", "skip", "skip/b.txt", "top.txt" });
        }
        Assert.False(Directory.Exists(location));
    }

    [Fact]
    public void Folder_assertion_names_missing_and_extra_paths()
    {
        var dir = Make(("sub/extra.txt", "x"));

        var e = Assert.Throws<InvalidOperationException>(() =>
            FolderTreeAssertion.AssertFolderTree(dir, new[] { "sub", "sub/wanted.txt" }));

        // sub exists and is expected, so only the missing file and the extra file are named.
        Assert.Contains("Missing paths:\nsub/wanted.txt\n", e.Message);
        Assert.Contains("Extra paths:\nsub/extra.txt\n", e.Message);
    }

    [Fact]
    public void Runs_a_process_with_stdin_and_checks_its_output_and_exit_code()
    {
        // The script goes in on stdin. The line sh writes to stderr is not returned, and exit code
        // 3 is what the call expects.
        var stdout = ConsoleAppAutomator.AutomateAndAssertExitCode("sh", "", root, "echo hello\necho $((2+3)) >&2\necho bye\nexit 3\n", 3);
        Assert.Equal(new[] { "hello", "bye" }, stdout);

        // On a wrong exit code, the exception message carries the process's stdout.
        var e = Assert.ThrowsAny<Exception>(() => ConsoleAppAutomator.AutomateAndAssertExitCode("sh", "-c \"echo out; exit 1\"", root, "", 0));
        Assert.Contains("Process exit code 1 seen where 0 expected.", e.Message);
        Assert.Contains("\nout\n", e.Message);
    }

    /// <summary>
    /// "b" matches one line, which is removed. "z" matches none and "a" matches both a and aa; both
    /// of those cases throw and leave the file as it was.
    /// </summary>
    [Theory]
    [InlineData("b", "a\nc\naa\n")]
    [InlineData("z", null)]
    [InlineData("a", null)]
    public void Removes_the_sole_matching_line(string prefix, string? expected)
    {
        var file = Path.Combine(root, "f.txt");
        File.WriteAllText(file, "a\nb\nc\naa\n");

        if (expected == null)
            Assert.Throws<InvalidOperationException>(() => FileLineEditor.RemoveSoleLineFromFile(file, l => l.StartsWith(prefix)));
        else
            FileLineEditor.RemoveSoleLineFromFile(file, l => l.StartsWith(prefix));

        // CRs are removed before comparing, so a rewrite that uses CRLF line ends still matches.
        Assert.Equal(expected ?? "a\nb\nc\naa\n", File.ReadAllText(file).Replace("\r", ""));
    }
}

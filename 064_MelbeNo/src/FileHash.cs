/*
 * Holds one file's hash with its path and a note on how the hash was derived, and the debugger
 * shows it as a single "hash : path" line.
 */
using System.Diagnostics;

namespace MelbeNo;

[DebuggerDisplay("{DebugBrowserSummary,nq}")]
public class FileHash
{
    public readonly string FilePath;
    public readonly string Hash;
    public readonly string HashMethodologyExplanation;

    public FileHash(string filePath, string hash, string hashMethodologyExplanation)
    {
        FilePath = filePath;
        Hash = hash;
        HashMethodologyExplanation = hashMethodologyExplanation;
    }

    /// <summary>
    /// RootHidden keeps this helper from showing as a member of its own in the debugger's view of
    /// the object.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    internal string DebugBrowserSummary => $"{Hash} : {FilePath}";
}

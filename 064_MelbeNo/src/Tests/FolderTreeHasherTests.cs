namespace Tests;

using System.Linq;
using Xunit;
using System.IO;
using MelbeNo;

public class FolderTreeHasherTests
{

    /// <summary>
    /// Expected hashes depend on the exact bytes of the fixture files under Tests/HashTestTree.
    /// </summary>
    [Fact]
    public void CalculateFolderTreeHash_function_hashes_folder_tree_ok()
    {
        static bool stringDoesntContainDontInclude(string fullFilePath, string unixStyleRelFilePath)
        {
            return ! fullFilePath.Contains("DontInclude");
        }
        static (byte[] fileContent, string methodologyExplanation) custonRemoval0x0D(string unixStyleRelPath, byte[] originalFileContent)
        {
            var fileContent = originalFileContent.Where(fileByte => fileByte != 0x0D).ToArray();
            var methodologyExplanation = "Test framework removing 0x0D";
            return (fileContent, methodologyExplanation);
        }

        // The relative folder path resolves against the test run's working directory.
        var result = FolderTreeHasher.CalculateFolderTreeHash(Path.Combine("Tests", "HashTestTree"), 
            includeDecision: stringDoesntContainDontInclude,  // Exclude files with "DontInclude" in the path for testing purposes
            mapContent: custonRemoval0x0D);

        var stdoutLines = result.TestFrameworkReport().ToArray();
        // Four lines means files whose full path contains "DontInclude" were excluded, and results
        // are in ordinal path order.
        Assert.Equal(4, stdoutLines.Length);  // Individual file hashes only.  Overalll tree hash not included int this report (but presented in the API)
        Assert.Equal("d7423df1a214772b63ffefe8c5a5d541d426c1e1 | Set1/Set1File1.txt | Test framework removing 0x0D", stdoutLines[0]); // Custom file content mapping applied in test case : 0x0D removed
        Assert.Equal("1a0013c171768b6d34291d08fd3295c904b53ac8 | Set1/Set1File2.txt | Test framework removing 0x0D", stdoutLines[1]);  //Ibid
        Assert.Equal("42f399a051f2ce85a1f273a669306ab622fad810 | Set2/Set2File1.txt | Test framework removing 0x0D", stdoutLines[2]);  //Ibid
        Assert.Equal("e80942bf16cbde00029106687b446cf87dc8a384 | Set2/Set2File2.txt | Test framework removing 0x0D", stdoutLines[3]);  //Ibid
    }
}

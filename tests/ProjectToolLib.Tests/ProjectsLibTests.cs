/*
 * Checks ProjectsLib.ProjectVersion against one small file per case. The extension picks the
 * format: .project.gmx gives 9, .gm81 gives 8, and .yyp is matched whatever its case. A .yyp's
 * resourceVersion gives the number, string or numeric, for example "1.4" gives 14, or 21 with the
 * $GMProject marker. Versions out of range, non-numeric, missing or malformed JSON, and unknown
 * extensions all give FAILED.
 */
using ProjectToolLib;

namespace ProjectToolLib.Tests;

public class ProjectsLibTests
{
    [Theory]
    [InlineData("game.project.gmx", "<project/>", 9)]
    [InlineData("game.gm81", "", 8)]
    [InlineData("game.yyp", "{\"$GMProject\":\"\",\"resourceVersion\":\"1.4\"}", 21)]
    [InlineData("game.YYP", "{\"resourceVersion\":\"1.4\"}", 14)]
    [InlineData("game.yyp", "{\"resourceVersion\":1.0}", 10)]
    [InlineData("game.yyp", "{\"resourceVersion\":\"2.0\"}", ProjectsLib.ProjectVersionNumbers.FAILED)]
    [InlineData("game.yyp", "{\"resourceVersion\":\"0.9\"}", ProjectsLib.ProjectVersionNumbers.FAILED)]
    [InlineData("game.yyp", "{\"resourceVersion\":\"one\"}", ProjectsLib.ProjectVersionNumbers.FAILED)]
    [InlineData("game.yyp", "{\"name\":\"game\"}", ProjectsLib.ProjectVersionNumbers.FAILED)]
    [InlineData("game.yyp", "null", ProjectsLib.ProjectVersionNumbers.FAILED)]
    [InlineData("game.yyp", "{\"resourceVersion\":", ProjectsLib.ProjectVersionNumbers.FAILED)]
    [InlineData("game.txt", "{\"resourceVersion\":\"1.4\"}", ProjectsLib.ProjectVersionNumbers.FAILED)]
    public void ProjectVersion_identifies_the_project_file_format(string fileName, string content, int expected)
    {
        // Each case gets its own temp folder, deleted in finally even when the assertion fails.
        var dir = Directory.CreateTempSubdirectory();
        try
        {
            var path = Path.Combine(dir.FullName, fileName);
            File.WriteAllText(path, content);
            Assert.Equal(expected, ProjectsLib.ProjectVersion(path));
        }
        finally { dir.Delete(true); }
    }
}

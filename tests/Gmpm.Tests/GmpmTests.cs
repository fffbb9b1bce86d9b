/*
 * Drives the gmpm package manager through its private Main, reached by reflection, and through its
 * public statics against the registry that RegistryFixture runs for the whole class. Each test
 * writes its files under its own temporary folder, which Dispose deletes. The tests cover
 * publishing, installing, uninstalling and unpublishing, parsing package lists, and substituting
 * {NAME} placeholders. They also check the installed layouts that the uninstall and dependency
 * lookups read: a manifest per package beside the files it names. Program keeps credentials and
 * leftover arguments in statics, so a test that sets them either resets them or relies on them.
 */
using System.Diagnostics;
using System.Reflection;
using gmpm;

namespace Gmpm.Tests;

public class GmpmTests(RegistryFixture registry) : IClassFixture<RegistryFixture>, IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh folder.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("gmpm-test").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Main returns a Task&lt;int&gt;, so the reflected result is cast back and awaited by the
    /// caller.
    /// </summary>
    static Task<int> Main(params string[] args) =>
        (Task<int>)typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [args])!;

    string Write(string relative, string text)
    {
        string path = Path.Combine(dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public async Task PublishInstallUninstallUnpublish()
    {
        // A package made here, published through a package list: {NAME...} come from a leftover argument.
        Write("template.json", """{ "name": "@gmtest/{NAME_LOWER}", "version": "1.0.0", "gm": { "destination": "packages/{NAME_LOWER}" } }""");
        Write("src/hello.txt", "hi");
        Write("src/sub/a.gml", "show_debug_message(1);");
        // One list line holds the package file, then its source root, and nothing else, so no
        // params.
        string list = Write("list.txt", $"# packages\n{dir}/template.json {dir}/src\n");
        string reg = "--reg=" + registry.Url;
        using var http = new HttpClient();

        // The leftover --name=Hello fills {NAME_LOWER} as hello, so the package is @gmtest/hello,
        // placed under packages/hello.
        Assert.Equal(0, await Main("-p", list, reg, "--username=tester", "--password=secret1", "--name=Hello"));
        // The scope's slash is sent escaped as %2f, so the registry reads the scoped name as one
        // path segment.
        Assert.Contains("\"1.0.0\"", await http.GetStringAsync(registry.Url + "@gmtest%2fhello"));
        Assert.False(File.Exists(Path.Combine(dir, "src", "package.json")));

        string project = Write("proj/package.json", """{ "name": "proj", "version": "1.0.0", "dependencies": { "@gmtest/hello": "^1.0.0" } }""");
        string output = Path.Combine(dir, "out");
        Assert.Equal(0, await Main("-i", project, reg, "--of=" + output));
        Assert.Equal("hi", File.ReadAllText(Path.Combine(output, "packages", "hello", "hello.txt")));
        // The manifest is named scope-name-version and lists each installed file relative to the
        // output folder. Its lines are sorted first, since the test does not rely on their order.
        Assert.Equal(
            ["packages/hello/@gmtest.hello.package.json", "packages/hello/hello.txt", "packages/hello/sub/a.gml"],
            File.ReadAllLines(Path.Combine(output, "@gmtest-hello-1.0.0.manifest")).Order());
        Assert.False(Directory.Exists(Path.Combine(dir, "proj", "node_modules", "@gmtest", "hello")));
        Assert.Equal("1.0.0", Program.GetInstalledPackageVersions(output, ["@gmtest/hello"])["@gmtest/hello"]);

        Assert.Equal(0, await Main("-u", "@gmtest/hello", "--of=" + output));
        // Uninstalling removes every file that the manifest names, and the manifest itself,
        // leaving the output folder empty.
        Assert.Empty(Directory.GetFileSystemEntries(output));

        Assert.Equal(0, await Main("-up", list, reg, "--uv=1.0.0", "-f", "--name=Hello"));
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await http.GetAsync(registry.Url + "@gmtest%2fhello")).StatusCode);
    }

    [Fact]
    public async Task InstallOfUnknownPackageFails()
    {
        string project = Write("proj/package.json", """{ "name": "proj", "version": "1.0.0", "dependencies": { "@gmtest/nosuch": "^1.0.0" } }""");
        string output = Path.Combine(dir, "out");
        Assert.NotEqual(0, await Main("-i", project, "--reg=" + registry.Url, "--of=" + output));
        // GetFileSystemEntries throws on a missing folder, so this also requires the output folder
        // to exist, just empty.
        Assert.Empty(Directory.GetFileSystemEntries(output));
        Assert.False(Directory.Exists(Path.Combine(dir, "proj", "node_modules")));
    }

    [Fact]
    public async Task InstallWithCredentialsTheRegistryRejectsFails()
    {
        string project = Write("proj/package.json", """{ "name": "proj", "version": "1.0.0" }""");
        string reg = "--reg=" + registry.Url, output = "--of=" + Path.Combine(dir, "out");
        // The registry accepts user "rejected" with one password and refuses another, so only the
        // password differs between these two runs.
        Assert.Equal(0, await Main("-i", project, reg, "--username=rejected", "--password=right1", output));
        Assert.NotEqual(0, await Main("-i", project, reg, "--username=rejected", "--password=wrong1", output));
        // The credentials stay in Program's statics, so they are cleared here to keep them out of
        // later tests.
        Program.UserName = Program.Password = "";
    }

    [Fact]
    public void WithoutInputFileHelpIsPrintedAndExitCodeIsZero()
    {
        // This runs as its own dotnet process, so the exit code checked is the real process exit
        // code.
        var psi = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "gmpm.dll")]) { RedirectStandardOutput = true };
        using var p = Process.Start(psi)!;
        string text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        Assert.Contains("Usage is:", text);
        Assert.Contains("--unpublish-version=", text);
    }

    /// <summary>
    /// The expected value is file|root|params joined by commas. For example, "a.json src
    /// -packagename test flag" keeps "-packagename test" as one param, and comment and blank lines
    /// yield no entry.
    /// </summary>
    [Theory]
    [InlineData("# comment\n\na.json src\n", "a.json|src|")]
    [InlineData("a.json src -packagename test flag\n", "a.json|src|-packagename test,flag")]
    [InlineData("a.json _ name=x -mode=dev\n", "a.json|_|name=x,-mode=dev")]
    public void PackageListIsParsed(string text, string expected)
    {
        var entry = Assert.Single(Program.ParsePackageList(Write("list.txt", text)));
        Assert.Equal(expected, $"{entry.packageFile}|{entry.sourceRoot}|{string.Join(",", entry.packageParams)}");
    }

    [Fact]
    public void PackageListEntryNeedsASourceRoot() =>
        Assert.Throws<Exception>(() => Program.ParsePackageList(Write("list.txt", "a.json\n")));

    [Fact]
    public void ParamsAndLeftoverArgumentsAreSubstituted()
    {
        // The leftover arguments are seeded directly. "--build-mode=Dev" defines BUILD_MODE, and
        // "plain" has no '=', so it defines nothing.
        typeof(Program).GetProperty("AdditionalArgs", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, new List<string> { "--build-mode=Dev", "plain" });
        string file = Write("package.json", "{PACKAGE_NAME} {PACKAGE_NAME_LOWER} {BUILD_MODE} {BUILD_MODE_LOWER} {PLAIN}");
        Program.RewritePackageFileWithParams(file, ["package-name=Foo"]);
        // An unknown placeholder such as {PLAIN} stays as written. Each *_LOWER form is the
        // lowercased value.
        Assert.Equal("Foo foo Dev dev {PLAIN}", File.ReadAllText(file));
    }

    [Fact]
    public void ScopedPackageIsFoundAndUninstalledWithItsScopedDependencies()
    {
        // An installed layout as the install job writes it; top depends on a scoped and an unscoped package.
        Write("out/t/@s.top.package.json", """{ "name": "@s/top", "version": "1.2.0", "dependencies": { "@s/dep": "^2.0.0", "lodash": "^4.0.0" } }""");
        Write("out/@s-top-1.2.0.manifest", "t/@s.top.package.json");
        Write("out/d/@s.dep.package.json", """{ "name": "@s/dep", "version": "2.1.0" }""");
        Write("out/d/x.gml", "");
        Write("out/@s-dep-2.1.0.manifest", "d/@s.dep.package.json\nd/x.gml");
        Write("out/keep.txt", "");
        string output = Path.Combine(dir, "out");
        Program.InitWithNPM();

        // Only @s/dep is listed. Lodash has no manifest in this layout, so it does not appear.
        Assert.Equal(new Dictionary<string, List<string>> { ["@s/top@1.2.0"] = ["@s/dep@2.1.0"] },
            Program.GetInstalledPackageDependencies(output, ["@s/top"]));
        Assert.Equal(0, Program.RunUninstallProcess("@s/top", output, true));
        // The file keep.txt survives because no manifest names it.
        Assert.Equal([Path.Combine(output, "keep.txt")], Directory.GetFileSystemEntries(output));
    }

    [Fact]
    public void DependenciesOfPackagesThatDependOnEachOtherAreListed()
    {
        // An installed layout of two packages that depend on each other, as npm installs them.
        Write("out/a/@s.a.package.json", """{ "name": "@s/a", "version": "1.0.0", "dependencies": { "@s/b": "^1.0.0" } }""");
        Write("out/@s-a-1.0.0.manifest", "a/@s.a.package.json");
        Write("out/b/@s.b.package.json", """{ "name": "@s/b", "version": "1.0.0", "dependencies": { "@s/a": "^1.0.0" } }""");
        Write("out/@s-b-1.0.0.manifest", "b/@s.b.package.json");
        Program.InitWithNPM();

        // The walk stops when it reaches @s/a again, so a's list holds b and then a, each once.
        Assert.Equal(new Dictionary<string, List<string>> { ["@s/a@1.0.0"] = ["@s/b@1.0.0", "@s/a@1.0.0"] },
            Program.GetInstalledPackageDependencies(Path.Combine(dir, "out"), ["@s/a"]));
    }
}

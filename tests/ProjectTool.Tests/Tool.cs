using System.Diagnostics;

// The format classes and the model keep their state in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectTool.Tests;

/// <summary>Runs ProjectTool from its start (Program.Main in a process of its own) and makes small projects.</summary>
static class Tool
{
    public static (int code, string output) Run(params string[] args) => RunWithInput("", args);

    public static (int code, string output) RunWithInput(string stdin, params string[] args)
    {
        var psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, UseShellExecute = false,
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ProjectTool.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        p.StandardInput.Write(stdin);
        p.StandardInput.Close();
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(120_000), "ProjectTool did not finish: " + output);
        return (p.ExitCode, output + err.Result);
    }

    /// <summary>A VERSIONED project made by PROJECT NEW, with a script resource added to it as a user would.</summary>
    public static string NewProject(string _dir, string _name = "Demo")
    {
        string yyp = Path.Combine(_dir, _name + ".yyp");
        var (code, output) = Run("PROJECT", "NEW", "NAME=" + _name, "DESTINATION=" + yyp);
        Assert.True(code == 0, output);
        File.WriteAllText(yyp, File.ReadAllText(yyp).Replace("\"resources\": [],",
            "\"resources\": [\n    {\"id\":{\"name\":\"scr_hello\",\"path\":\"scripts/scr_hello/scr_hello.yy\",},},\n  ],"));
        AddScript(_dir, _name, "scr_hello");
        return yyp;
    }

    public static void AddScript(string _dir, string _project, string _script)
    {
        string folder = Directory.CreateDirectory(Path.Combine(_dir, "scripts", _script)).FullName;
        File.WriteAllText(Path.Combine(folder, _script + ".yy"), $$"""
            {"$GMScript":"","%Name":"{{_script}}","isCompatibility":false,"isDnD":false,"name":"{{_script}}",
             "parent":{"name":"{{_project}}","path":"{{_project}}.yyp",},"resourceType":"GMScript","resourceVersion":"2.0",}
            """);
        File.WriteAllText(Path.Combine(folder, _script + ".gml"), $"function {_script}() {{ return 42; }}\n");
    }
}

/// <summary>A fresh folder per test.</summary>
public abstract class TempDirTest : IDisposable
{
    protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pt_" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>A path inside the test's folder.</summary>
    protected string P(params string[] _parts) => Path.Combine([Dir, .. _parts]);

    public void Dispose() => Directory.Delete(Dir, true);
}

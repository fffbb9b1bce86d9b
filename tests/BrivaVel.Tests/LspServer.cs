/*
 * Runs the built BrivaVel.dll as a child process on a fresh project in a temp folder and speaks
 * LSP to it over stdin and stdout. The constructor writes the project files, starts the process
 * and a reader thread, then sends initialize and initialized; Dispose sends shutdown and exit and
 * deletes the folder. The reader thread completes each Request's task by id and queues for WaitFor
 * everything the server sends on its own, answering server requests with a null result. Test
 * parallelization is off for the assembly, so the servers run one at a time.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using Newtonsoft.Json.Linq;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivaVel.Tests;

/// <summary>
/// A project written as the 013 model saves it (Demo.yyp, scripts/NAME/NAME.yy) with two scripts and an object,
/// and the built server started on it as a process, spoken to in JSON-RPC with Content-Length frames.
/// </summary>
public sealed class LspServer : IDisposable
{
    public const string ScrA = "/// @description Adds two numbers\n/// @param {Real} x first\n/// @param {Real} y second\nfunction add_numbers(x, y) {\n    var total = x + y; // sum\n    return total;\n}\nglobalvar g_score;\n#macro MAX_HP 100\nenum Colour { red, green }\n";
    public const string ScrB = "function use_it() {\n    var r = add_numbers(1, 2) * 3;\n    return r;\n}\n";

    /// <summary>
    /// Unique per instance; nothing creates it directly: it comes into being when WriteScript
    /// creates the scripts folder under it.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "brivavel_" + Guid.NewGuid().ToString("N"));
    private readonly Process process;
    private readonly Stream input;
    /// <summary>
    /// Requests waiting for their answer, keyed by JSON-RPC id; the reader thread completes them
    /// and removes them.
    /// </summary>
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> pending = new();
    /// <summary>
    /// Every message the server sent on its own, in arrival order; WaitFor takes messages from it
    /// and discards those it does not match.
    /// </summary>
    private readonly BlockingCollection<JObject> received = new();
    private int nextId;

    public LspServer(string prefabLibrary = null)
    {
        WriteProject(Dir, "Demo", ("scr_a", ScrA), ("scr_b", ScrB));
        AddObject("obj_player");
        // The files are written before the process starts, so the project exists when initialize
        // names it.
        process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "BrivaVel.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        });
        // The empty handler together with BeginErrorReadLine keeps stderr drained, so a full
        // stderr pipe cannot stall the server.
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        input = process.StandardInput.BaseStream;
        // Started before the first Request, since only this thread completes initialize's answer;
        // it runs in the background so it does not keep the test run alive.
        new Thread(Read) { IsBackground = true }.Start();
        // The token type legend sent to the server: index 0 is function and 1 is variable, the
        // numbers the semantic token tests expect.
        string[] types = ["function", "variable", "parameter", "keyword", "string", "number", "constant", "global", "enum", "enumMember", "macro", "property"];
        var capabilities = JObject.FromObject(new
        {
            textDocument = new { hover = new { }, definition = new { }, rename = new { }, documentSymbol = new { }, synchronization = new { },
                semanticTokens = new { requests = new { full = new { delta = true } }, tokenTypes = types, tokenModifiers = new[] { "declaration", "static", "global", "unset" }, formats = new[] { "relative" } } },
            workspace = new { symbol = new { }, executeCommand = new { }, applyEdit = true, workspaceFolders = true, fileOperations = new { didCreate = true, didDelete = true } },
        });
        // The root and the single workspace folder are both Dir; PrefabLibraryPath is null unless
        // a library is given.
        Initialize = Request("initialize", new { processId = (int?)null, rootUri = Uri(""), capabilities, workspaceFolders = new[] { new { uri = Uri(""), name = "Demo" } },
            initializationOptions = new { PrefabLibraryPath = prefabLibrary } });
        Notify("initialized", new { });
    }

    /// <summary>
    /// The whole initialize response, result.capabilities included.
    /// </summary>
    public JObject Initialize { get; }

    /// <summary>Writes a project's .yyp and its scripts' .yy as the model writes them, and their .gml.</summary>
    public static void WriteProject(string dir, string name, params (string Name, string Code)[] scripts)
    {
        // Scripts come first because WriteScript creates the folders, dir included, that the .yyp
        // is then written into; with no scripts, dir must already exist.
        foreach (var (script, code) in scripts) WriteScript(dir, script, code);
        // One resources entry per script, with the trailing commas the model's files have.
        string resources = string.Concat(scripts.Select(s => $"    {{\"id\":{{\"link\":null,\"name\":\"{s.Name}\",\"path\":\"scripts/{s.Name}/{s.Name}.yy\",}},}},\n"));
        File.WriteAllText(Path.Combine(dir, name + ".yyp"), $"{{\n  \"$GMProject\": \"\",\n  \"%Name\": \"{name}\",\n  \"AudioGroups\": [],\n  \"configs\": {{\n    \"children\": [],\n    \"name\": \"Default\",\n  }},\n  \"defaultScriptType\": 0,\n  \"Folders\": [],\n  \"IncludedFiles\": [],\n  \"isEcma\": false,\n  \"LibraryEmitters\": [],\n  \"MetaData\": {{}},\n  \"name\": \"{name}\",\n  \"resources\": [\n{resources}  ],\n  \"resourceType\": \"GMProject\",\n  \"resourceVersion\": \"2.0\",\n  \"RoomOrderNodes\": [],\n  \"templateType\": null,\n  \"TextureGroups\": [],\n}}");
    }

    public static void WriteScript(string dir, string name, string code)
    {
        string folder = Directory.CreateDirectory(Path.Combine(dir, "scripts", name)).FullName;
        File.WriteAllText(Path.Combine(folder, name + ".yy"), $"{{\n  \"$GMScript\": \"\",\n  \"%Name\": \"{name}\",\n  \"isCompatibility\": false,\n  \"isDnD\": false,\n  \"name\": \"{name}\",\n  \"parent\": {{\n    \"link\": null,\n    \"name\": \"Demo\",\n    \"path\": \"Demo.yyp\",\n  }},\n  \"resourceType\": \"GMScript\",\n  \"resourceVersion\": \"2.0\",\n}}");
        File.WriteAllText(Path.Combine(folder, name + ".gml"), code);
    }

    /// <summary>Adds an object with a Create event to the Demo project, as the model writes it.</summary>
    private void AddObject(string name)
    {
        string yyp = Path.Combine(Dir, "Demo.yyp");
        // Splices the object into resources by matching the exact closing text WriteProject
        // writes, so it only works after WriteProject and only with that format.
        File.WriteAllText(yyp, File.ReadAllText(yyp).Replace("  ],\n  \"resourceType\"", $"    {{\"id\":{{\"name\":\"{name}\",\"path\":\"objects/{name}/{name}.yy\",}},}},\n  ],\n  \"resourceType\""));
        string folder = Directory.CreateDirectory(Path.Combine(Dir, "objects", name)).FullName;
        // The single event entry pairs with the Create_0.gml written below.
        File.WriteAllText(Path.Combine(folder, name + ".yy"), $"{{\n  \"$GMObject\": \"\",\n  \"%Name\": \"{name}\",\n  \"eventList\": [\n    {{\"$GMEvent\":\"\",\"%Name\":\"\",\"collisionObjectId\":null,\"eventNum\":0,\"eventType\":0,\"isDnD\":false,\"name\":\"\",\"resourceType\":\"GMEvent\",\"resourceVersion\":\"2.0\",}},\n  ],\n  \"name\": \"{name}\",\n  \"parent\": {{\"name\": \"Demo\", \"path\": \"Demo.yyp\",}},\n  \"parentObjectId\": null,\n  \"resourceType\": \"GMObject\",\n  \"resourceVersion\": \"2.0\",\n  \"spriteId\": null,\n}}");
        File.WriteAllText(Path.Combine(folder, "Create_0.gml"), "hp = 100;\n");
    }

    /// <summary>
    /// The absolute file URI of a path under Dir; an empty path gives Dir itself, which is what
    /// rootUri uses.
    /// </summary>
    public string Uri(string relative) => new Uri(Path.Combine(Dir, relative)).AbsoluteUri;
    public string Script(string name) => Uri($"scripts/{name}/{name}.gml");

    public JObject Request(string method, object parameters)
    {
        // The increment is atomic, since requests may come from more than one thread; ids start at
        // 1.
        int id = Interlocked.Increment(ref nextId);
        // Registered before sending, so an answer that comes back at once still finds its waiter.
        var answer = pending[id] = new TaskCompletionSource<JObject>();
        // A null parameters object sends params as null, which shutdown relies on.
        Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method, ["params"] = parameters == null ? null : JToken.FromObject(parameters) });
        // Waits up to 30 seconds, then fails the test naming the method.
        Assert.True(answer.Task.Wait(30000), method + " got no answer");
        return answer.Task.Result;
    }

    public void Notify(string method, object parameters) => Send(new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = JToken.FromObject(parameters) });

    public JToken Hover(string uri, int line, int character) => Request("textDocument/hover", new { textDocument = new { uri }, position = new { line, character } })["result"];

    public void Open(string uri, string text) => Notify("textDocument/didOpen", new { textDocument = new { uri, languageId = "gml", version = 1, text } });

    /// <summary>
    /// Always sends version 2, however many changes came before, with a single content change that
    /// is either ranged or full text.
    /// </summary>
    public void Change(string uri, object change) => Notify("textDocument/didChange", new { textDocument = new { uri, version = 2 }, contentChanges = new[] { change } });

    /// <summary>
    /// Returns the whole response, so callers can check error as well as result.
    /// </summary>
    public JToken Command(string command, params object[] arguments) => Request("workspace/executeCommand", new { command, arguments });

    /// <summary>The next message the server sent by itself (notification or request) that matches.</summary>
    public JObject WaitFor(string method, Func<JObject, bool> match = null, int timeout = 30000)
    {
        // One deadline covers the whole wait: each TryTake gets only the time left, and messages
        // for other methods or that fail the match are consumed on the way. E.g. calling
        // Diagnostics twice for one URI needs two separate publishes.
        var until = DateTime.UtcNow.AddMilliseconds(timeout);
        while (received.TryTake(out JObject message, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
            if ((string)message["method"] == method && (match == null || match((JObject)message["params"])))
                return (JObject)message["params"];
        // Null when the deadline passes without a match.
        return null;
    }

    /// <summary>Diagnostics the server pushes for a document, the next time it does.</summary>
    public JArray Diagnostics(string uri) => (JArray)WaitFor("textDocument/publishDiagnostics", p => (string)p["uri"] == uri)?["diagnostics"];

    /// <summary>The names (and start lines) of a document's symbols.</summary>
    public string[] Symbols(string uri) => Request("textDocument/documentSymbol", new { textDocument = new { uri } })["result"].Select(s => $"{s["name"]}@{s["range"]["start"]["line"]}").ToArray();

    /// <summary>Asks again (background work) until the answer is the expected one, or gives the last answer.</summary>
    public static T Eventually<T>(Func<T> ask, Func<T, bool> done)
    {
        T answer = ask();
        // The first retry is immediate and each later one follows a 100 ms sleep, up to 151 asks
        // over about 15 seconds; after that the last answer is returned, whether done or not.
        for (int i = 0; i < 150 && !done(answer); i++, Thread.Sleep(100)) answer = ask();
        return answer;
    }

    private void Send(JObject message)
    {
        // Content-Length counts the bytes of the UTF-8 body, not its characters.
        byte[] body = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
        // Both the test thread and the reader thread send, so each frame is written whole under
        // this lock.
        lock (input)
        {
            input.Write(Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n"));
            input.Write(body);
            input.Flush();
        }
    }

    private void Read()
    {
        Stream output = process.StandardOutput.BaseStream;
        // The loop ends only through the caught exceptions, when the server's output closes or the
        // process is disposed.
        try
        {
            while (true)
            {
                int length = 0;
                // Header lines are read up to the empty one; 15 is the length of
                // "Content-Length:", so what follows is the number.
                for (string header; (header = ReadLine(output)) != "";)
                    if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header[15..].Trim());
                byte[] body = new byte[length];
                // Read may return fewer bytes than asked, so it loops until the body is full; a
                // zero means the stream ended.
                for (int read = 0; read < length;) read += output.Read(body, read, length - read) is > 0 and var n ? n : throw new EndOfStreamException();
                JObject message = JObject.Parse(Encoding.UTF8.GetString(body));
                // A message with no method is a response and is matched to its request by id; a
                // response with an unknown id is dropped.
                if (message["method"] == null)
                {
                    if (pending.TryRemove((int)message["id"], out var answer)) answer.SetResult(message);
                    continue;
                }
                // the server's own requests (applyEdit, semantic tokens refresh...) are accepted
                if (message["id"] != null)
                    Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = message["id"], ["result"] = null });
                // Notifications and answered requests both go into the queue for WaitFor.
                received.Add(message);
            }
        }
        catch (Exception e) when (e is EndOfStreamException or IOException or ObjectDisposedException) { }
    }

    private static string ReadLine(Stream stream)
    {
        var line = new StringBuilder();
        // Reads byte by byte, taking each byte as a character, which suits the ASCII header lines;
        // '\r' is dropped, so both "\r\n" and "\n" endings work.
        for (int c; (c = stream.ReadByte()) != '\n';)
        {
            if (c == -1) throw new EndOfStreamException();
            if (c != '\r') line.Append((char)c);
        }
        return line.ToString();
    }

    public void Dispose()
    {
        // Shutdown, then exit, in the order the protocol requires; any failure, including a dead
        // server making Request assert, is ignored so that cleanup goes on.
        try { Request("shutdown", null); Notify("exit", new { }); process.WaitForExit(5000); } catch { }
        // Kills the process only if it did not exit within the 5 seconds.
        if (!process.HasExited) process.Kill();
        Directory.Delete(Dir, true);
    }
}

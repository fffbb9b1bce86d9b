/*
 * Checks the GML lexer and parser only through what the server sends back: each test opens scr_b
 * with its own text and reads the diagnostics, document symbols or hover. Each syntax error is
 * written as code, zero-based line:character and message, with errors joined by "; ", so an empty
 * string means no diagnostics.
 */
using Newtonsoft.Json.Linq;

namespace BrivaVel.Tests;

/// <summary>The lexer and parser rules the server's answers rest on, seen through those answers.</summary>
public class GmlRulesTests
{
    /// <summary>
    /// E.g. in "x = 1 +* 2;" the '*' is at character 7. For the unclosed block the error sits at
    /// 2:0, the end of the text after the last newline, while the message names the opening line
    /// one-based.
    /// </summary>
    [Theory]
    [InlineData("x = 1 +* 2;", "GM1100 0:7 Expected an expression but found '*'")]
    [InlineData("x = (1 + 2;", "GM1100 0:10 Expected ')' but found ';'")]
    [InlineData("var s = \"abc", "GM1001 0:8 Unterminated string")]
    [InlineData("x = 1;\n/* open", "GM1000 1:0 Unterminated comment")]
    [InlineData("function f() {\n    return 1;\n", "GM1100 2:0 Expected '}' to close the block opened at line 1")]
    [InlineData("if (a == b) { x += 1 } else y = a >> 2 ?? b;\nz = !a && b || c ^^ d;\nw = a != b ? -a : ~b;", "")]
    [InlineData("s = @\"multi\nline\" + $\"t {a} u\" + \"esc \\\" quote\"; // tail \"", "")]
    public void SyntaxErrors_AreReportedAtTheirPosition(string code, string expected)
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");

        server.Open(b, code);

        // Retries stop at the first publish that has errors, or at any publish when none are
        // expected; a null from a publish that never came also ends them.
        JArray diagnostics = LspServer.Eventually(() => server.Diagnostics(b), d => d is null || d.Count > 0 || expected == "");
        Assert.Equal(expected, string.Join("; ", diagnostics.Select(d => $"{d["code"]} {d["range"]["start"]["line"]}:{d["range"]["start"]["character"]} {d["message"]}")));
    }

    [Fact]
    public void FunctionsInCommentsAndStrings_AreNotDeclared()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");

        server.Open(b, "// function fake1() {}\ns = \"function fake2() {}\";\n/* function fake3() {} */\nfunction real() {}\n");

        Assert.Equal(["real@3"], server.Symbols(b));
    }

    [Fact]
    public void NestedFunctions_AreScopedToTheirOuterFunction()
    {
        using var server = new LspServer();
        string b = server.Script("scr_b");

        server.Open(b, "function Player(n) constructor {\n    hp = n;\n    static hit = function(d) { hp -= d; };\n    function heal(h) { return h; }\n}\nfunction outer() {\n    function inner(p) { return p; }\n    return inner(1);\n}\n");

        // Members of the constructor follow it with a tab before their name, while inner, declared
        // in outer, is not listed at all; hovering at 7:12, inside inner(1), must still resolve it
        // within outer.
        Assert.Equal(["Player@0", "\thp@1", "\thit@2", "\theal@3", "outer@5"], server.Symbols(b));
        Assert.StartsWith("```feather\nfunction inner(p", (string)server.Hover(b, 7, 12)["contents"]["value"]);
    }
}

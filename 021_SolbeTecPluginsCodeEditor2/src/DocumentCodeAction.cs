/*
 * Wraps one language-server code action so the editor can list it at a document position and apply
 * it later. FromCodeAction builds an instance from a CommandOrCodeAction, taking its position from
 * the first edit aimed at the current document or, failing that, from its first diagnostic. Apply
 * resolves the action through the LspClient, applies its workspace edit, runs its command, and
 * optionally stores a lint severity preference. An instance applies itself at most once.
 */
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.CodeEditor2;

public sealed class DocumentCodeAction
{
    private readonly LspClient client;
    /// <summary>
    /// Set only at the end of Apply, so if any step throws, a later call runs the whole sequence
    /// again.
    /// </summary>
    private bool hasApplied = false;

    public string Title { get; init; }
    /// <summary>Primarily "refactor*" or "quickfix".</summary>
    public string Kind { get; init; }
    public bool IsPreferred { get; init; }
    public int Line { get; init; }
    public int CharacterStart { get; init; }
    /// <summary>
    /// Taken from the range end's character even when the range ends on a later line than Line.
    /// </summary>
    public int CharacterEnd { get; init; }
    public string Group { get; init; }

    // Feels off to have this on DocumentCodeAction rather than in LspClient, but ehhhhhhhh
    public string Configure { get; init; }

    internal CodeAction CodeAction { get; set; }
    internal OmniSharp.Extensions.LanguageServer.Protocol.Models.Command Command => CodeAction?.Command;
    internal WorkspaceEdit Edit => CodeAction?.Edit;

    /// <summary>
    /// Instances are only built through FromCodeAction; a null client throws ArgumentNullException.
    /// </summary>
    private DocumentCodeAction(LspClient client)
    {
        this.client = client ?? throw new ArgumentNullException(nameof(client));
    }

    public async Task Apply()
    {
        if (hasApplied)
        {
            return;
        }

        // Edit and Command read CodeAction on every access, so they are read only after the
        // resolve step has finished.
        await client.ResolveCodeAction(this, CancellationToken.None);

        client.ApplyWorkspaceEdit(this.Edit);
        await client.ExecuteCommand(this.Command);

        if (!string.IsNullOrEmpty(Configure))
        {
            // Configure holds "name/severity". For example, "X/Warn" sets "cloud.Feather
            // Settings.Message Severity.X" to LintType.Warn, and any unrecognised severity word
            // maps to Ignore.
            var split = Configure.Split('/');
            var key = "cloud.Feather Settings.Message Severity." + split[0];

            // The Set call is bracketed by UpdateBegin and UpdateEnd, and the preferences are
            // saved only after UpdateEnd.
            PreferencesManager.UpdateBegin();
            PreferencesManager.Set(key, split[1] switch
            {
                "Ignore" => LintType.Ignore,
                "Warn" => LintType.Warn,
                "Error" => LintType.Error,
                "Suggestion" => LintType.Suggestion,
                _ => LintType.Ignore
            });
            PreferencesManager.UpdateEnd();
            PreferencesManager.Save("${user_directory}", true);
        }

        hasApplied = true;
    }

    /// <summary>
    /// Returns null for a plain command with no CodeAction, and for an action whose edits don't
    /// touch remoteUri and that has no diagnostics.
    /// </summary>
    internal static DocumentCodeAction FromCodeAction(CommandOrCodeAction x, LspClient client, DocumentUri remoteUri)
    {
        var ca = x?.CodeAction;
        if (ca == null)
        {
            return null;
        }

        int line, charStart, charEnd;
        // Only the first text edit for this document's URI supplies the position; edits to other
        // files are ignored here.
        if (ca.Edit?.Changes != null && ca.Edit.Changes.TryGetValue(remoteUri, out var changes) &&
            changes.FirstOrDefault() is { } change)
        {
            line = change.Range.Start.Line;
            charStart = change.Range.Start.Character;
            charEnd = change.Range.End.Character;
        }
        else if (ca.Diagnostics?.FirstOrDefault() is { } diag)
        {
            line = diag.Range.Start.Line;
            charStart = diag.Range.Start.Character;
            charEnd = diag.Range.End.Character;
        }
        else return null;

        // Group falls back to "10_Default" and Configure to null when the action's data lacks
        // those keys.
        return new DocumentCodeAction(client)
        {
            Title = ca.Title,
            IsPreferred = ca.IsPreferred,
            Kind = (string)ca.Kind,
            Line = line,
            CharacterStart = charStart,
            CharacterEnd = charEnd,
            Group = ca.Data?["Group"]?.Value<string>() ?? "10_Default",
            Configure = ca.Data?["Configure"]?.Value<string>(),
            CodeAction = ca
        };
    }
}

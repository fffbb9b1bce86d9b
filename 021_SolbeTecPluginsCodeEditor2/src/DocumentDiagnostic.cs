using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.Utility;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2;

/// <summary>
/// Represents a diagnostic issue associated with a specific asset in the GameMaker IDE.
/// </summary>
public sealed class DocumentDiagnostic
{
    /// <summary>
    /// Null when the path resolves to no asset; the display name then falls back to the localized
    /// unknown-asset string.
    /// </summary>
    public ResourceBase SourceAsset { get; }
    public DocumentDiagnosticSeverity Severity { get; }
    public int StartLine { get; private set; }
    public int StartColumn { get; }
    public int EndLine { get; private set; }
    public int EndColumn { get; }
    public string Code { get; }
    public string Message { get; }
    public string AssetName { get; }

    internal Diagnostic LspDiagnostic { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentDiagnostic"/> class with the specified diagnostic and
    /// source file.
    /// </summary>
    /// <param name="x">The source <see cref="Diagnostic"/> object containing information about the diagnostic message, severity, and
    /// range.</param>
    /// <param name="sourceFile">The path to the source file associated with the diagnostic.</param>
    internal DocumentDiagnostic(Diagnostic x, string sourceFile)
    {
        var sourceAsset = LanguageManager.ResolveAssetFromPath(sourceFile);

        this.LspDiagnostic = x;
        this.SourceAsset = sourceAsset;
        this.AssetName = GetResourceBaseName(sourceAsset);
        // LSP Information severity has no case here, so it maps to None along with an absent
        // severity.
        this.Severity = x.Severity switch
        {
            DiagnosticSeverity.Error => DocumentDiagnosticSeverity.Error,
            DiagnosticSeverity.Warning => DocumentDiagnosticSeverity.Warn,
            DiagnosticSeverity.Hint => DocumentDiagnosticSeverity.Suggestion,
            _ => DocumentDiagnosticSeverity.None,
        };
        this.StartLine = x.Range.Start.Line;
        this.StartColumn = x.Range.Start.Character;
        this.EndLine = x.Range.End.Line;
        this.EndColumn = x.Range.End.Character;
        this.Code = x.Code?.String;
        this.Message = x.Message;
    }

    /// <summary>
    /// Columns and SourceAsset are left out of the hash, so diagnostics differing only in those
    /// collide; Equals is not overridden, so equality stays by reference.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Severity, StartLine, EndLine, Code, Message);

    /// <summary>
    /// Opens the source file containing the specified diagnostic and navigates to the start of the issue.
    /// </summary>
    /// <remarks>
    /// If the file containing the diagnostic cannot be opened, or if the location cannot be determined, no
    /// action is taken.
    /// </remarks>
    public void GoToInDocument()
    {
        var asset = SourceAsset;
        // A DnD action has no panel of its own; the document is opened for its parent and the
        // action's code gadget is located inside the grid.
        var dnd = asset as GMDnDAction;
        if (dnd != null)
        {
            asset = dnd.parent;
        }
        var docs = DocumentWorkspaceManager.OpenExistingOrNew(asset, null);
        if (docs == null) return;

        var panel = docs.GetPanelForAsset<GUIBase>(asset);

        TextEditorPanel tep;

        if (panel is TextEditorPanel tep2)
        {
            tep = tep2;
        }
        else if (panel is IDnDWorkspaceGrid w)
        {
            if (dnd != null)
            {
                // Only DnD workspaces that contain the action's DnDCodeInput2 gadget yield an
                // editor; any other panel type leaves tep null and nothing is done.
                var (node, gadget) = w.FindDndGadget<DnDCodeInput2>(dnd.UniqueHash);
                if (node != null && gadget != null)
                {
                    w.PanToNode(node, false);
                    tep = gadget.Tep2;
                }
                else
                {
                    tep = null;
                }
            }
            else
            {
                tep = null;
            }
        }
        else
        {
            tep = null;
        }

        if (tep != null)
        {
            SolbeTec.IDE.WindowManager.SetFocus(tep, true);

            // Deferred to the next pre-process pass so the newly focused editor has laid out
            // before the cursor and selection are set.
            SolbeTec.GUI.WindowManager.OnPreProcess.DoOnce(_ =>
            {
                // Moving to the end of the line first and then back to StartColumn presumably
                // makes the final position reveal the whole line rather than only the start; the
                // exact effect depends on Cursor.Set.
                tep.Cursor.Set(StartLine, int.MaxValue, eCursorMode.Line);
                tep.Cursor.Set(StartLine, StartColumn, eCursorMode.Line);
                tep.Selection.Set(StartLine, StartColumn, EndLine, EndColumn);
                tep.Cursor.PushHistory();
            });
        }
    }

    /// <summary>
    /// Generates a formatted string containing the name of the specified resource and its associated identifier, if
    /// available.
    /// </summary>
    /// <remarks>
    /// The returned string may include additional context depending on the resource type, such as event
    /// names or owner resource names. If the resource is null, a localized fallback string is returned.
    /// </remarks>
    /// <param name="resource">The resource for which to generate the name string. Can be null.</param>
    /// <returns>A string representing the resource's name, including related identifiers or context when applicable. If the
    /// resource is null, returns a localized string indicating an unknown asset.</returns>
    private static string GetResourceBaseName(ResourceBase resource)
    {
        if (resource == null)
        {
            return Core.Utils.Language.GetString("DiagnosticWindow_UnknownAsset");
        }

        string resourceName;
        string dndUniqueHash;

        if (resource is GMDnDAction dnd)
        {
            resource = dnd.parent;
            dndUniqueHash = dnd.UniqueHash;
        }
        else
        {
            dndUniqueHash = null;
        }

        // Moment code is named as owner name plus moment, so the grandparent supplies the owner
        // name.
        if (resource.parent is GMMoment gmMoment)
        {
            resourceName = gmMoment.parent.name;
            resourceName += " : ";
            resourceName += gmMoment.moment.ToString();
        }
        else if (resource is GMEvent gmEvent)
        {
            resourceName = resource.parent.name;
            resourceName += " : ";

            var shortName = EventNames.GetShortName(gmEvent, out var prefix, out var suffix);
            var format = ((!string.IsNullOrEmpty(prefix) ? $"{Core.Utils.Language.GetString(prefix)} " : "") + Core.Utils.Language.GetString(shortName));
            // The localized short name acts as a format string, with the suffix filling {0}; a
            // null suffix becomes empty.
            var shortName2 = string.Format(format, suffix ?? string.Empty);
            resourceName += shortName2;
        }
        else if (resource is GMRInstance gmrInstance)
        {
            resourceName = gmrInstance.OwnerResource.name;
            resourceName += " : ";
            resourceName += gmrInstance.name;
        }
        else
        {
            resourceName = resource.name;
        }

        if (dndUniqueHash != null)
        {
            resourceName = $"{resourceName} : {dndUniqueHash}";
        }

        // Resources with an empty name fall back to the unknown-asset label instead of showing a
        // blank entry.
        if (string.IsNullOrEmpty(resourceName))
        {
            resourceName = Core.Utils.Language.GetString("DiagnosticWindow_UnknownAsset");
        }

        return resourceName;
    }

    /// <summary>
    /// Shifts the range after an edit that inserted or removed lineDelta lines at startLine. If the
    /// edit is at or above the start, the whole range moves; if it is inside the range, only the
    /// end moves; if it is below, nothing changes. Example: range 5..8 with edit at line 6 and +2
    /// gives 5..10.
    /// </summary>
    public void AdjustRange(int startLine, int lineDelta)
    {
        if (startLine <= StartLine)
        {
            StartLine += lineDelta;
            EndLine += lineDelta;
        }
        else if (startLine <= EndLine)
        {
            EndLine += lineDelta;
        }
    }
}

/*
 * Turns a rewrite stage's rewritten file texts into one WorkspaceEdit, diffing each against its
 * handler's current contents and merging every diff's Changes and DocumentChanges.
 */
using System.Collections.Generic;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace BrivaVel.Services;

public static class WorkspaceEditUtility
{
    public static WorkspaceEdit ToWorkspaceEdit(this Feather.Logic.RewriteStage stage)
    {
        // When Status is false an empty edit is returned and no diffs run.
        if (!stage.Status)
        {
            return new WorkspaceEdit();
        }

        var documentChanges = new List<WorkspaceEditDocumentChange>();
        var allChanges = new Dictionary<DocumentUri, IEnumerable<TextEdit>>();

        foreach (var change in stage.Changes)
        {
            var handler = DalroMex.Feather.DocumentHandler.ResolveFor(change.Item1);
            var original = handler.GetContents();
            var modified = change.Item2;

            // Argument order is path, new text, then old text.
            var workspaceEdit = BrivaVel.Utility.TextDiff.GenerateWorkspaceEdit(
                handler.Path,
                modified,
                original
            );

            if (workspaceEdit.Changes != null)
            {
                foreach (var kvp in workspaceEdit.Changes)
                {
                    // Assigning by key lets a later change for the same URI replace earlier edits
                    // instead of merging them.
                    allChanges[kvp.Key] = kvp.Value;
                }
            }

            if (workspaceEdit.DocumentChanges != null)
            {
                // Document changes are appended in stage order, duplicates included.
                documentChanges.AddRange(workspaceEdit.DocumentChanges);
            }
        }

        return new WorkspaceEdit
        {
            Changes = allChanges,
            DocumentChanges = documentChanges
        };
    }
}

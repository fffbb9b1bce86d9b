/*
 * Builds an LSP workspace edit that replaces a document's entire text with new content in a single
 * text edit, instead of computing a diff.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Progress;
using OmniSharp.Extensions.LanguageServer.Server;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace BrivaVel.Utility;

internal static class TextDiff {
    public static WorkspaceEdit GenerateWorkspaceEdit(string path, string newContent, string oldContent) {
        // The identifier carries no version, so the edit is not bound to a specific document
        // version.
        return new WorkspaceEdit {
            DocumentChanges = new Container<WorkspaceEditDocumentChange>(
                new TextDocumentEdit() {
                    TextDocument = new OptionalVersionedTextDocumentIdentifier() {
                        Uri = path
                    },
                    Edits = new TextEditContainer(new TextEdit[] {
                        new() {
                            // The range runs from (0,0) to int.MaxValue for both line and
                            // character, past any real end, so this one edit spans the whole
                            // existing text.
                            NewText = newContent,
                            Range = new Range(0, 0, int.MaxValue, int.MaxValue)
                        }
                    })
                }
            )
        };
    }
}

using DalroMex.Feather;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Resources;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace BrivaVel.Services;

/// <summary>
/// The text of a document the client has open. While it is open, Feather reads the resource's text
/// from here (ActiveDocumentHandler) instead of from disk.
/// </summary>
public sealed class DocumentBuffer
{
    public ResourceBase Resource { get; }
    public string Content { get; private set; }
    /// <summary>The document's file path.</summary>
    public string Path { get; }

    /// <summary>Raised when Feather rewrote the text (quick fix, JSDoc header): the client must be told.</summary>
    public static event Action<DocumentBuffer> Rewritten;

    public DocumentBuffer(ResourceBase resource, string content)
    {
        Resource = resource;
        Content = content ?? "";
        Path = InactiveDocumentHandler.TryCreate(resource)?.Path;
        ActiveDocumentHandler.OpenBuffer(resource, Path, () => Content, text =>
        {
            Content = text;
            Rewritten?.Invoke(this);
        });
    }

    /// <summary>Applies one change: the whole text when range is null, else the text replacing the range (zero-based lines and UTF-16 columns).</summary>
    public void UpdateContent(string text, Range range)
    {
        if (range is null)
        {
            Content = text;
            return;
        }
        int start = OffsetOf(range.Start), end = OffsetOf(range.End);
        Content = Content[..start] + text + Content[Math.Max(start, end)..];
    }

    private int OffsetOf(Position position)
    {
        int offset = 0;
        for (int line = 0; line < position.Line; line++)
        {
            int next = Content.IndexOf('\n', offset);
            if (next == -1) return Content.Length;
            offset = next + 1;
        }
        int lineEnd = Content.IndexOf('\n', offset);
        return Math.Min(offset + position.Character, lineEnd == -1 ? Content.Length : lineEnd);
    }
}

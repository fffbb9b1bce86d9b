using System;
using SolbeTec.Core.Utils;

namespace SolbeTec.Utils
{
    /// <summary>The IDE's documents: OnDocumentPathUpdated is raised when a document's file moves (old path, new path).</summary>
    public static class DocumentHelper
    {
        public static WeakEvent<Action<string, string>> OnDocumentPathUpdated { get; } = new WeakEvent<Action<string, string>>();
    }
}

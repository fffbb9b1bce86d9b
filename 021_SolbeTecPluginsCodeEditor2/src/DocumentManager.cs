/*
 * Keeps a single shared Document per resource in a thread-safe dictionary and counts how many
 * holders each one has. OpenExistingOrNew either raises the count of the stored document, or loads
 * a new one from its link, stores it and raises OnDocumentOpened. Close lowers the count, and only
 * when it drops below zero does it raise OnDocumentClosed, destroy the document and drop it. A
 * document whose count has reached zero stays loaded until the next project save, when the save
 * handler closes it for good.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2;

public static class DocumentManager
{
    public delegate void DocumentAddedEvent(Document _doc);

    public delegate void DocumentCloseEvent(Document _doc);

    public static WeakEventStruct<DocumentAddedEvent> OnDocumentOpened = new();
    public static WeakEventStruct<DocumentCloseEvent> OnDocumentClosed = new();
    private static readonly ConcurrentDictionary<ResourceBase, Document> documents = new();

    static DocumentManager()
    {
        // Runs on first use of the class, so from then on every project save sweeps out documents
        // nobody holds.
        IDE.OnProjectSaved.DoEveryTime(IDE_OnProjectSaved);
    }

    public static Document OpenExistingOrNew(DocumentLink link)
    {
        var document = FindDocument(link.Resource);

        if (document is not null)
        {
            // Reopening reuses the loaded document and raises no opened event.
            document.ReferenceCount++;

            return document;
        }

        document = Document.FromFile(link);

        // A failed load leaves the dictionary unchanged and hands null back to the caller.
        if (document is null)
        {
            return null;
        }

        documents.TryAdd(link.Resource, document);
        OnDocumentOpened.Throw(document);

        return document;
    }

    public static void Close(ResourceBase resource)
    {
        if (resource is null || !documents.TryGetValue(resource, out var document))
        {
            return;
        }

        // A document stays open while the count is still zero or above after the decrement, so a
        // first open (count 1) needs two Closes to go, and each extra open adds one more.
        if (--document.ReferenceCount >= 0)
        {
            return;
        }

        OnDocumentClosed.Throw(document);
        document.Destroy();

        documents.TryRemove(resource, out _);
    }

    public static void CloseAll()
    {
        // The keys are copied first because Close removes entries while the loop runs.
        var list = documents.Keys.ToList();

        foreach (var resource in list)
        {
            // Each goes, however many holders it still counts (a document is held once when first opened).
            documents[resource].ReferenceCount = 0;
            Close(resource);
        }
    }

    public static Document FindDocument(ResourceBase resource)
    {
        if (resource is not null && documents.TryGetValue(resource, out var document))
        {
            return document;
        }

        return null;
    }

    public static Document FindDocument(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return null;
        }

        // The input is turned into a full path first, then compared as an exact string with each
        // document's SourceFile in a linear scan.
        fileName = LanguageManager.ResolveFullPathFromProjectRelativePath(fileName);

        return documents.Values.FirstOrDefault(x => x.SourceFile == fileName);
    }

    public static ICollection<Document> GetOpenDocuments()
    {
        return documents.Values;
    }

    private static void IDE_OnProjectSaved(bool _arg1, Exception _arg2)
    {
        // Copied because Close removes entries from the dictionary being walked.
        var dict = new Dictionary<ResourceBase, Document>(documents);

        foreach (var doc in dict)
        {
            // A document left at 0, such as one opened once and closed once, is closed here: Close
            // takes it to -1 and removes it.
            if (doc.Value.ReferenceCount <= 0)
            {
                Close(doc.Key);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.Drivers;

/// <summary>
/// Tracks moniker identifiers of open documents for the purpose of detecting changes.
/// </summary>
public static class MonikerCache
{
    public delegate void MonikerChangedDel( ResourceBase doc, string result );

    public static WeakEventStruct<MonikerChangedDel> OnMonikerChanged = new();

    private static bool isInitialized;

    private static readonly Dictionary<ResourceBase, string> cache = new();


    /// <summary>
    /// Initialize the moniker cache.
    /// </summary>
    public static void Initialize()
    {
        // Subscriptions are made only once; the flag is reset when the project closes so a later
        // call subscribes again.
        if ( isInitialized )
        {
            return;
        }

        // Documents already open before initialization never raise OnDocumentOpened, so they are
        // hooked here.
        foreach ( Document openDoc in DocumentManager.GetOpenDocuments() )
        {
            openDoc.OnDocumentInvalidated.DoEveryTime( Document_OnDocumentInvalidated );
        }

        DocumentManager.OnDocumentOpened.DoEveryTime( DocumentManager_OnDocumentOpened );
        DocumentManager.OnDocumentClosed.DoEveryTime( DocumentManager_OnDocumentClosed );

        IDE.OnProjectLoaded.DoEveryTime( Project_OnProjectLoaded );
        // Not awaited; the refresh runs in the background and Initialize returns before the cache
        // is filled.
        RefreshGlobalMonikers();
        // Set after the refresh starts, so a failed refresh still leaves the cache marked as
        // initialized.
        isInitialized = true;
    }


    /// <summary>
    /// Gets called when the project is loaded.
    /// </summary>
    /// <param name="_obj">The message describing the project that was loaded.</param>
    private static void Project_OnProjectLoaded( IDE.ProjectLoadedMessage _obj )
    {
        // Each project load adds this handler to the new project's resource-removed event.
        ProjectInfo.Current.OnResourceRemoved += Project_OnResourceRemoved;
        IDE.OnProjectClosed.DoEveryTime( IDE_OnProjectClosed );
    }


    /// <summary>
    /// Gets called when a resource is removed on the project.
    /// </summary>
    /// <param name="res">The resource that was removed.</param>
    private static void Project_OnResourceRemoved( ResourceBase res )
    {
        // Drops the entry so a removed resource no longer resolves to a stale identifier.
        lock ( cache )
        {
            cache.Remove( res );
        }
    }


    /// <summary>
    /// Gets called when the active project is closed.
    /// </summary>
    private static void IDE_OnProjectClosed()
    {
        // Clearing here and resetting the flag lets the next Initialize rebuild the cache for the
        // next project.
        lock ( cache )
        {
            cache.Clear();
        }
        isInitialized = false;
    }


    /// <summary>
    /// Attempt to resolve the moniker identifier for the provided document.
    /// </summary>
    /// <param name="key">The key for which to get the value for.</param>
    /// <param name="value">The identifier that has been found.</param>
    /// <returns>True if we were able to get an identifier.</returns>
    public static bool TryGetValue( ResourceBase key, out string value )
    {
        lock ( cache )
        {
            return cache.TryGetValue( key, out value );
        }
    }


    /// <summary>
    /// Attempt to retrieve the project-level monikers.
    /// </summary>
    private static async Task RefreshGlobalMonikers()
    {
        try
        {
            // Project-wide monikers are requested from the client registered for the "source.gml"
            // scope.
            LspClient client = LanguageManager.GetLspClientForTmScope( "source.gml" );
            IEnumerable<OmniSharp.Extensions.LanguageServer.Protocol.Models.Moniker> symbols = await client.AsyncRequestMonikers( "project", -1, -1 ).ConfigureAwait( false );

            if ( symbols == null )
            {
                return;
            }

            foreach ( OmniSharp.Extensions.LanguageServer.Protocol.Models.Moniker symbol in symbols )
            {
                // An identifier is expected as "path$value"; an identifier with no '$' makes
                // split[1] throw, which the catch below swallows and which ends the whole refresh.
                string[] split = symbol.Identifier.Split( '$' );
                string uri = split[0];
                string result = split[1];
                ResourceBase res = LanguageManager.ResolveAssetFromPath( uri );

                // Paths that do not resolve to a project asset are skipped rather than cached.
                if ( res != null )
                {
                    lock ( cache )
                    {
                        cache[res] = result;
                    }
                }
            }

            // Listeners are notified after the next layout pass; a null document and result mean
            // "everything may have changed".
            WindowManager.OnPostLayout.DoOnce(
                delegate
                {
                    OnMonikerChanged.Throw( null, null );
                    return;
                } );
        }
        catch
        {
            //ignored
        }
    }


    /// <summary>
    /// Gets called when a document is opened so that we can track changes.
    /// </summary>
    /// <param name="doc">The document that has been opened.</param>
    private static void DocumentManager_OnDocumentOpened( Document doc )
    {
        doc.OnDocumentInvalidated.DoEveryTime( Document_OnDocumentInvalidated );
    }


    /// <summary>
    /// Gets called when a document is closed so that we can clean up.
    /// </summary>
    /// <param name="doc">The document that has been closed.</param>
    private static void DocumentManager_OnDocumentClosed( Document doc )
    {
        doc.OnDocumentInvalidated.Remove( Document_OnDocumentInvalidated );
    }


    /// <summary>
    /// Gets called when a document is invalidated so that we can update the cache key.
    /// </summary>
    /// <param name="_startline">The start line of the invalidation.</param>
    /// <param name="_endline">The end line of the invalidation.</param>
    /// <param name="_stage">The stage of the invalidation.</param>
    private static async void Document_OnDocumentInvalidated( Document doc, int _startline, int _endline, int _stage )
    {
        // Only stage 2 invalidations trigger a moniker request; other stages are ignored.
        if ( _stage != 2 )
        {
            return;
        }

        try
        {
            IEnumerable<OmniSharp.Extensions.LanguageServer.Protocol.Models.Moniker> symbols = await doc.Client.AsyncRequestMonikers( doc.SourceFile, -1, -1 ).ConfigureAwait( false );
            // Only the first moniker returned for the document is kept.
            OmniSharp.Extensions.LanguageServer.Protocol.Models.Moniker symbol = symbols?.FirstOrDefault();
            string result = symbol?.Identifier;
            // A null identifier is stored as well, so TryGetValue can succeed and still return
            // null.
            lock ( cache )
            {
                cache[doc.Link.Resource] = result;
            }

            WindowManager.OnPostLayout.DoOnce(
                delegate
                {
                    // The document and value are captured now, so listeners see the result of this
                    // request even if a later one has already run.
                    OnMonikerChanged.Throw( doc.Link.Resource, result );
                    return;
                } );
        }
        catch
        {
            //ignored
        }
    }
}

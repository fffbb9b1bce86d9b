/*
 * Registers a plugin command that creates a module, which tracks every tileset in the open project
 * and builds a generated tile texture from the first frame of its sprite. A tileset is rebuilt
 * when it is added, when a relevant property changes or when its source image reloads. When a
 * project finishes loading, each tileset goes through OnResourceAdded. UpdateTileSet loads the
 * image, marks the tileset queued and blocks saving, and then either starts a
 * GenerateTileSetOperation at once or lets ImageChanged start it once the image loads. The request
 * runs on a background task. Tick dispatches completed requests, and TileSetProcessed writes the
 * result back and re-runs any update that arrived meanwhile. Saving stays blocked while any
 * tileset is queued or processing.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Threading.Tasks;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.TilesetGeneration 
{
    /// <summary>
    /// Plugin entry point that hands the host the single command needed to bring up the tileset
    /// generation module.
    /// </summary>
    public sealed class EntryPoint : IPlugin
    {

        /// <summary>
        /// The Friendly Name of the Plugin.
        /// Used to Monitor the PluginTimer class.
        /// </summary>
        public string Name => "TilesetGeneration";

        /// <summary>
        /// Message To Plugin at the point of construction to
        /// ask for the required FeatureFlag.
        /// </summary>
        public string FeatureFlag => "";

        /// <summary>
        /// Called to register the Commands in the Plugin.
        /// </summary>
        /// <param name="pluginCommands">Out: List of plugin Commands that need registering</param>
        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // The out list must be assigned before returning, even if nothing were added.
            pluginCommands = new List<PluginFunction>();
            
            // One command, bound to the ide_loaded event, with the type of TileSetGenerationModule
            // to create.
            pluginCommands.Add(
                new PluginFunction("open_tile_set_generation", "ide_loaded", "Start the tile set generation monitor", "create", typeof(TileSetGenerationModule))
            );
        }

        /// <summary>
        /// Called when a plugin is unloaded.
        /// e.g. If a new project is loaded in the IDE so all plugins are being removed.
        /// </summary>
        public void Unload()
        {

        }
    }


    /// <summary>
    /// Keeps per-tileset bookkeeping across five collections, and must be given Initialise before
    /// Tick runs, since Tick uses the async queue created there.
    /// </summary>
    [Module("Tileset Generation", "Generates tilesets")]
    public class TileSetGenerationModule : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Runs GenerateTileSetOperation requests; completed ones are dispatched from Tick on the
        /// calling thread.
        /// </summary>
        private IAsyncQueue m_asyncQueue;
        /// <summary>
        /// Each registered tileset mapped to the source image it was last generated from; the value
        /// is null from registration until UpdateTileSet loads an image for it.
        /// </summary>
        private Dictionary<GMTileSet, ImageRef> m_alltilesets;
        /// <summary>
        /// Images that currently carry an ImageChanged subscription, so each image is subscribed
        /// once however many tilesets share it.
        /// </summary>
        private List<ImageRef> m_allimages;

        /// <summary>
        /// Tilesets whose request has been handed to the async queue and whose result has not yet
        /// come back through TileSetProcessed.
        /// </summary>
        private List<GMTileSet> m_processingtilesets;
        /// <summary>
        /// Tilesets marked for generation whose task has not been spawned yet, usually because
        /// their image was not loaded.
        /// </summary>
        private List<GMTileSet> m_queuedtilesets;
        /// <summary>
        /// Tilesets that asked for an update while queued or processing; the update is re-run once
        /// the current result arrives.
        /// </summary>
        private List<GMTileSet> m_awaitingtilesets;

        /// <summary>
        /// True between project load begin and complete; UpdateTileSet does nothing while it is
        /// set.
        /// </summary>
        bool m_loading;
        /// <summary>
        /// Tracks whether save_blocked has been sent without a matching save_unblocked, so each
        /// command is issued once per blocked period.
        /// </summary>
        bool m_blockingsave;

        private GMProject m_project;

        #region ModuleFunctions
        
        public ModulePackage Package { get; private set; }

        /// <summary>
        /// Runs every IDE tick: results are delivered first, then change requests collected since
        /// the last tick are turned into forced regenerations.
        /// </summary>
        [PluginFunction("tileset_tick", "ide_tick", "Tick the module...", "command")]
        public void Tick()
        {
            // Completed requests call back into TileSetProcessed from here, so all bookkeeping
            // updates happen on this thread rather than on the task's thread.
            m_asyncQueue.DispatchCompletedRequests(-1);

            // Changes are batched in a set, so ten property edits to one tileset in a single tick
            // cause one regeneration.
            if ( m_regenerateTilesets.Any() )
            {
                foreach( GMTileSet gmTileset in m_regenerateTilesets )
                {
                    UpdateTileSet(gmTileset, true);
                }
                // Cleared after the loop rather than per item, because the foreach over a HashSet
                // cannot tolerate removal while enumerating.
                m_regenerateTilesets.Clear();
            }
        }
        /// <summary>
        /// Creates all collections before subscribing to project events, because the load handlers
        /// touch them as soon as they fire.
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            Package = _ide;

            m_asyncQueue = new AsyncQueue(1);

            m_alltilesets = new Dictionary<GMTileSet, ImageRef>();
            m_allimages = new List<ImageRef>();
            m_processingtilesets = new List<GMTileSet>();
            m_queuedtilesets = new List<GMTileSet>();
            m_awaitingtilesets = new List<GMTileSet>();

            IDE.OnProjectLoadBegun.DoEveryTime(OnLoadProjectBegin);
            IDE.OnProjectLoaded.DoEveryTime(OnLoadProjectComplete);

            m_blockingsave = false;
        }

        /// <summary>
        /// Tilesets marked by TileSetChanged and consumed by Tick; it may hold one null if a
        /// non-tileset sender raised a change, which UpdateTileSet ignores.
        /// </summary>
        private HashSet<GMTileSet> m_regenerateTilesets = new HashSet<GMTileSet>();

        /// <summary>
        /// Only tilesets not yet registered are accepted; registration and the first generation are
        /// deferred to the next post-input point instead of running inside the add notification.
        /// </summary>
        private void OnResourceAdded(ResourceBase _resourceId)
        {
            GMTileSet tileset = _resourceId as GMTileSet;

            if (tileset != null && !m_alltilesets.ContainsKey(tileset))
            {
                WindowManager.OnPostInput.DoOnce(delegate
                {
                    // Registered with no image yet; the first UpdateTileSet call fills in the
                    // image and its callback.
                    m_alltilesets.Add(tileset, null);
                    tileset.StartWatchingForChange(TileSetChanged);

                    tileset.OnDeleted += new DeleteEventCallback(TileSetDeleted);

                    // A failure here is logged and leaves the tileset registered and watched, so a
                    // later change can still regenerate it.
                    try
                    {
                        UpdateTileSet(tileset, false);
                    }
                    catch (Exception exception)
                    {
                        Core.Utils.Log.WriteLine(Core.Utils.eLog.Error, "Exception when updating TileSet image: {0}", exception);
                    }
                });
            }
        }

        /// <summary>
        /// Shape of the result handed back from a finished generation: tile count, output size in
        /// pixels and the packed pixel data.
        /// </summary>
        public delegate void GenerationComplete(GMTileSet _tileset, int _tileCount, int _width, int _height, uint[] _data);
        
        /// <summary>
        /// Result handler, reached through the request's ResultOperation when Tick dispatches
        /// completed requests.
        /// </summary>
        private void TileSetProcessed(GMTileSet _tileset, int _tileCount, int _width, int _height, uint[] _data)
        { 
            _tileset.adapter<GMTileSetAdapter>().UpdateGeneratedTileMap(_width, _height, _data, _tileCount);
            
            // Removed before the awaiting check, because UpdateTileSet would otherwise see the
            // tileset as processing and only mark it awaiting again.
            m_processingtilesets.Remove(_tileset);
            if (m_awaitingtilesets.Remove(_tileset))
            {
                // The re-run queues the tileset again, so the UnBlockSave call below finds a
                // non-empty queue and keeps saving blocked.
                UpdateTileSet(_tileset, true); //Regenerate that last update because the image flushed us :(
            }

            UnBlockSave();
        }
        /// <summary>
        /// Drops every trace of a deleted tileset and detaches its callbacks.
        /// </summary>
        private void TileSetDeleted(object _sender)
        {
            GMTileSet tileset = _sender as GMTileSet;
            if (tileset != null && m_alltilesets.ContainsKey(tileset))
            {
                // The image is read before the entry is removed, and the entry is removed before
                // RemoveImageRefCallback, so that check no longer counts this tileset as a user of
                // the image.
                ImageRef image = m_alltilesets[tileset];
                m_alltilesets.Remove(tileset);
                m_regenerateTilesets.Remove(tileset);
                m_awaitingtilesets.Remove(tileset);
                RemoveTileSetCallbacks(tileset);
                RemoveImageRefCallback(image);
            }
        }

        /// <summary>
        /// A new delegate instance can be used for removal because delegates compare equal when
        /// target and method match.
        /// </summary>
        private void RemoveTileSetCallbacks(GMTileSet _tileset)
        {
            _tileset.StopWatchingForChange(TileSetChanged);
            _tileset.OnDeleted -= new DeleteEventCallback(TileSetDeleted);
        }
        /// <summary>
        /// Subscribes an image's load result only on its first use.
        /// </summary>
        private void AddImageRefCallback(ImageRef _image)
        {
            if (!m_allimages.Contains(_image))
            {
                m_allimages.Add(_image);
                _image.OnLoadResult.DoEveryTime(ImageChanged);
            }
        }

        /// <summary>
        /// Unsubscribes only when no registered tileset still maps to this image; callers must
        /// update m_alltilesets first or the image is kept.
        /// </summary>
        private void RemoveImageRefCallback(ImageRef _image)
        {
            if (m_allimages.Contains(_image) && !m_alltilesets.Any(_tileset => _tileset.Value == _image))
            {
                m_allimages.Remove(_image);
                _image.OnLoadResult.Remove(ImageChanged);
            }
        }

        /// <summary>
        /// Reacts to an image load result for every tileset currently mapped to that image.
        /// </summary>
        private void ImageChanged(ImageRef _sender, bool _success, bool _manualupdate, Core.Utils.irect _dirtyRect)
        {
            foreach (var _tileset in m_alltilesets.Where((_tileset) => _tileset.Value == _sender))
            {
                if (_success)
                {
                    bool isqueued0 = m_queuedtilesets.Contains(_tileset.Key); //we can bypass assets marked dirty because we are a queued tileset and we had our initial loads queued for us already.

                    // A successful load with neither flag set does nothing, so unrelated reloads
                    // of an untouched image do not regenerate.
                    if (isqueued0 || _manualupdate) //manual update
                    {
                        // A tileset already in flight is not started twice; it is marked to re-run
                        // when its current result arrives.
                        if (!m_processingtilesets.Contains(_tileset.Key))
                        {
                            if (!isqueued0)
                                _sender.IncRefCount(); //This ref is decremented when the task is executed in UpdateTileSet. We need this for tasks that are queued by reactive image updates.
                            SpawnTask(_sender, _tileset.Key);
                        }
                        else
                        {
                            if (!m_awaitingtilesets.Contains(_tileset.Key))
                            {
                                m_awaitingtilesets.Add(_tileset.Key);
                            }
                        }
                    }
                }
                else
                {
                    // On a failed load, the tileset stops counting as pending, so a failed image
                    // cannot keep saving blocked forever.
                    m_processingtilesets.Remove(_tileset.Key);
                    m_queuedtilesets.Remove(_tileset.Key);
                    UnBlockSave();
                }
            }


        }

        /// <summary>
        /// Filters property change notices so that only edits affecting the source pixels or layout
        /// cause a regeneration.
        /// </summary>
        private void TileSetChanged(object _sender, string _property)
        {
            // Serialisation state, generated output fields, auto-tile and macro data, and anything
            // animation related are ignored, so they never trigger generation.
            if (_property == "isSerialising" || 
                _property == "isDeserialising" || 
                _property == "generated_map" || 
                _property == "macroPageTiles" || 
                _property == "autoTileSets" || 
                _property == "tile_count" ||
                _property.Contains("animation")  ||
                _property == "out_columns")
            {
                return;
            }

            // Sprite sub-properties are ignored unless they concern frames; for example
            // "spriteId.frames" passes and "spriteId.name" does not.
            if ( _property.Contains("spriteId.") && !_property.Contains("frames") )
            {
                return;
            }

            m_regenerateTilesets.Add(_sender as GMTileSet);
        }

        /// <summary>
        /// Starts generation for one tileset if needed. _recreate forces it; otherwise it runs only
        /// when the generated file is missing. The tileset must already be a key in m_alltilesets,
        /// since the indexer read below throws otherwise.
        /// </summary>
        private void UpdateTileSet(GMTileSet _tileset, bool _recreate)
        {
            if (!m_loading && _tileset != null)
            {
                // Requests that arrive while work is pending are folded into one awaiting flag, so
                // three changes during a run cause one re-run.
                if (m_queuedtilesets.Contains(_tileset) || m_processingtilesets.Contains(_tileset))
                {
                    if (!m_awaitingtilesets.Contains(_tileset))
                    {
                        m_awaitingtilesets.Add(_tileset);
                    }
                    return;
                }

                // Tilesets whose adapter does not use a generated map are left alone.
                if (_tileset.adapter<GMTileSetAdapter>().UseGeneratedTileMap())
                {
                    ImageRef newimageroot = Core.Utils.ImageManager.Load(_tileset.spriteId.frames[0].GetFullCompositePath(), false);
                    ImageRef oldimageroot = m_alltilesets[_tileset];

                    if (oldimageroot != newimageroot)
                    {
                        // The map is updated before removing the old callback, so
                        // RemoveImageRefCallback sees this tileset has moved off the old image.
                        m_alltilesets[_tileset] = newimageroot;
                        if (oldimageroot != null)
                        {
                            RemoveImageRefCallback(oldimageroot);
                        }
                        AddImageRefCallback(newimageroot);
                    }

                    // Any result other than NoError from the existence check, not only a missing
                    // file, causes regeneration.
                    if (_recreate || FileSystem.FileExists(_tileset.adapter<GMTileSetAdapter>().GeneratedTileMap()).wait() != global::Core.CoreOS.FileAPI.FileError.NoError)
                    {
                        m_queuedtilesets.Add(_tileset);
                        // This reference is the one released by the task after it stores its
                        // result, or by SpawnTask when the project is closing.
                        newimageroot.IncRefCount();
                        BlockSave();

                        // An image still loading is left in the queue; ImageChanged spawns the
                        // task when its successful load result arrives.
                        if ( newimageroot.IsLoaded )
                        {
                            SpawnTask(newimageroot, _tileset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a tileset from queued to processing and hands a request to the async queue. The
        /// caller must already hold a reference on _image.
        /// </summary>
        private void SpawnTask(ImageRef _image, GMTileSet _resource)
        { 
            // Blocks first so a reactive spawn from ImageChanged, which skipped UpdateTileSet,
            // still blocks saving.
            BlockSave();
            m_queuedtilesets.Remove(_resource);


            if ( !IDE.ProjectClosing )
            {
                m_processingtilesets.Add(_resource);

                IAsyncRequest asyncrequest = new GenerateTileSetOperation(_image, _resource, TileSetProcessed);
                m_asyncQueue.QueueRequest(asyncrequest);
            }
            else
            {
                _image.DecRefCount();
                UnBlockSave();
            }

        }

        /// <summary>
        /// Sends save_blocked only on the first transition into the blocked state.
        /// </summary>
        private void BlockSave()
        {
            if (!m_blockingsave)
            {
                Command.execute("save_blocked");
                m_blockingsave = true;
            }
        }

        /// <summary>
        /// Unblocks only when no tileset is queued or processing, so concurrent generations share
        /// one block.
        /// </summary>
        private void UnBlockSave()
        {
            if (m_blockingsave && m_processingtilesets.Count == 0 && m_queuedtilesets.Count == 0)
            {
                m_blockingsave = false;
                Command.execute("save_unblocked");
            }
        }


        /// <summary>
        /// Detaches from every tileset, image and the old project, and empties all tracking lists.
        /// Setting m_loading makes later UpdateTileSet calls no-ops until loading completes.
        /// </summary>
        public void OnLoadProjectBegin(string projectPath)
        {
            foreach( KeyValuePair<GMTileSet, ImageRef> i in m_alltilesets)
            {
                RemoveTileSetCallbacks(i.Key);
            }

            m_alltilesets.Clear();

            foreach (ImageRef i in m_allimages)
            {
                i.OnLoadResult.Remove(ImageChanged);
            }

            m_allimages.Clear();

            m_awaitingtilesets.Clear();
            m_processingtilesets.Clear();
            m_queuedtilesets.Clear();

            if (m_project != null)
            {
                m_project.OnResourceAdded -= OnResourceAdded;
                m_project = null;
            }

            m_loading = true;
        }
        /// <summary>
        /// If no project is current, m_loading stays set and nothing is tracked.
        /// </summary>
        private void OnLoadProjectComplete(IDE.ProjectLoadedMessage projectLoadedMessage)
        {
            if (ProjectManager.Current == null)
                return;

            m_project = ProjectManager.Current;
            m_project.OnResourceAdded += OnResourceAdded;
            // Cleared before the existing tilesets are registered, so their deferred UpdateTileSet
            // calls actually run.
            m_loading = false;

            List <GMTileSet> resourceIdList = ResourcesHelper.RetrieveResourceListByType<GMTileSet>();
            // Existing tilesets follow the same path as newly added ones, including the deferral
            // to post-input.
            foreach (GMTileSet gmTileset in resourceIdList)
            {
                OnResourceAdded(gmTileset);
            }
        }
        public void OnConfigSelected(string _new, string _old)
        {

        }


        /// <summary>
        /// Async request that builds the generated tile texture from the source image on a
        /// background task and stores the result for ResultOperation.
        /// </summary>
        class GenerateTileSetOperation : IAsyncRequest
        {
            private ImageRef m_sourceImage;
            private GMTileSet m_resource;
            private GenerationComplete m_callback;

            /// <summary>
            /// These four fields are written by Execute and read by ResultOperation; if Execute
            /// returns early they keep their defaults of zero and null.
            /// </summary>
            private int m_tileCount;
            private int m_width;
            private int m_height;
            private uint[] m_data;
            public int Priority { get; set; }

            public GenerateTileSetOperation(ImageRef _image, GMTileSet _resource, GenerationComplete _callback)
            {
                m_sourceImage = _image;
                m_resource = _resource;
                m_callback = _callback;
            }

            /// <summary>
            /// Lays tiles out in a grid of cells, each a tile plus its border on every side; cell 0
            /// gets a checker pattern instead of source pixels.
            /// </summary>
            public Task Execute()
            {
                Task t = Task.Run(delegate
                {
                    int tileWidth = m_resource.tileWidth;
                    int tileHeight = m_resource.tileHeight;

                    int tileBorderHorizontal = m_resource.out_tilehborder;
                    int tileBorderVertical = m_resource.out_tilevborder;

                    int textureWidth = m_sourceImage.width;
                    int textureHeight = m_sourceImage.height;

                    int tileOffsetX = m_resource.tilexoff;
                    int tileOffsetY = m_resource.tileyoff;

                    // Cell size in the output; for example a 16 pixel tile with a 2 pixel border
                    // gives a 20 pixel cell.
                    int globalTileWidth = tileWidth + tileBorderHorizontal * 2;
                    int globalTileHeight = tileHeight + tileBorderVertical * 2;

                    // Step between tiles in the source image, which includes the separation but
                    // not the output border.
                    int tileBufferH = tileWidth + m_resource.tilehsep;
                    int tileBufferV = tileHeight + m_resource.tilevsep;
           

                    int columns;
                    int rows;
                    int maxTiles;
                    m_resource.adapter<GMTileSetAdapter>().RetrieveOutputTextureLayout(textureWidth, textureHeight, out columns, out rows, out maxTiles);

                    int width = columns * globalTileWidth;
                    int height = rows * globalTileHeight;
                    int textureMaxSize = Utils.TextureHelper.GetTextureMaxSize();

                    // With a 4096 maximum, 20 pixel cells and 300 columns, width is 6000, so
                    // columns become floor(4096 / 20) = 204 and width 4080; maxTiles shrinks to
                    // fit the smaller grid.
                    if (width > textureMaxSize) //We have to try and fit this somehow into this, so reduce borders and wrap excessive columns
                    {
                        globalTileWidth = Math.Min(textureMaxSize, globalTileWidth);
                        tileWidth = Math.Min(textureMaxSize, tileWidth);

                        // The border cannot exceed half the space the clamped cell leaves around
                        // the clamped tile.
                        tileBorderHorizontal = Math.Min(tileBorderHorizontal, (int)Math.Floor((globalTileWidth - tileWidth) * 0.5f));

                        columns = Math.Max(1, (int)Math.Floor(textureMaxSize / (float)globalTileWidth));
                        width = columns * globalTileWidth;

                        maxTiles = Math.Min(maxTiles, rows * columns);
                    }

                    // Same fitting as for width, applied to rows and height.
                    if (height > textureMaxSize) //We have to try and fit this somehow into this, so reduce borders and wrap excessive columns
                    {
                        globalTileHeight = Math.Min(textureMaxSize, globalTileHeight);
                        tileHeight = Math.Min(textureMaxSize, tileHeight);

                        tileBorderVertical = Math.Min(tileBorderVertical, (int)Math.Floor((globalTileHeight - tileHeight) * 0.5f));

                        rows = Math.Max(1, (int)Math.Floor(textureMaxSize / (float)globalTileHeight));
                        height = rows * globalTileHeight;

                        maxTiles = Math.Min(maxTiles, rows * columns);
                    }

                    uint[] dataarray = new uint[width * height];
                    uint[] rawtexelData = m_sourceImage.Raw;

                    // The source must hold at least width times height texels; otherwise the task
                    // ends with no result data stored.
                    if (rawtexelData.Length < (textureWidth * textureHeight))
                        return;

                    const uint col0 = 0xFF000000;
                    const uint col1 = 0xFFFFFFFF;

                    // Checker squares are a quarter of the smaller tile side, at least 1 pixel; a
                    // 16 by 16 tile gives colorDivision 4 and modifier 0.25.
                    int colorDivision = (int)Math.Ceiling(Math.Max(1, Math.Min(tileWidth, tileHeight) / 4.0f));
                    float colorModifier = 1.0f / colorDivision ;

                    // Start of the tile's pixels inside cell 0, past its top and left border.
                    int databaseblock = tileBorderVertical * width + tileBorderHorizontal;

                    for (int ty = 0; ty < tileHeight; ++ty)
                    {
                        // Row parity of the checker; with modifier 0.25, rows 0 to 3 give 0 and
                        // rows 4 to 7 give 1.
                        int xmodifier = (int)((ty * colorModifier) % 2);
                        for (int tx = 0; tx < tileWidth; ++tx)
                        {
                            // Column parity plus row parity chooses the colour, so adjacent 4 by 4
                            // squares alternate.
                            uint color = (int)((tx * colorModifier) % 2 + xmodifier) % 2 == 0 ? col0 : col1;
                            dataarray[databaseblock + ty * width + tx] = color;
                        }
                    }

                    // Copying is skipped entirely if the first tile at the offset would not fit
                    // inside the source.
                    if ((tileOffsetX + tileWidth <= textureWidth) && (tileOffsetY + tileHeight <= textureHeight))
                    {
                        // Reading starts at the second source tile and writing at the second cell,
                        // because cell 0 holds the checker pattern.
                        int offsetx = tileOffsetX + tileBufferH;
                        int writex = globalTileWidth;

                        int offsety = tileOffsetY;
                        int writey = 0;

                        // Each pass copies one tile and its borders; a maxTiles of 1 or less
                        // leaves only the checker cell.
                        for (int xindex = 1; xindex < maxTiles; xindex++)
                        {
                            // Source wrap: when the next tile would run past the image's right
                            // edge, reading moves down one source row of tiles.
                            if (offsetx + tileWidth > textureWidth) //end of the column, reset and move the the next row
                            {
                                offsetx = tileOffsetX;
                                offsety += tileBufferV;
                            }

                            // Output wrap: a full output row moves writing down one cell height.
                            if (writex >= width) //End of the texture line, reset and move to the next line
                            {
                                writex = 0;
                                writey += globalTileHeight;
                            }

                            //Border writes
                            int endwritey = writey + tileHeight + tileBorderVertical;
                            // Origins of the four corner border blocks of the current cell; with a
                            // 16 pixel tile and 2 pixel border, the right blocks start 18 pixels
                            // into the cell.
                            int endwritex = writex + tileWidth + tileBorderHorizontal;
                            int bufferreadybase = offsety * textureWidth;
                            int lastbufferreadybase = (offsety + tileHeight - 1) * textureWidth;
                            int lastoffsetx = offsetx + tileWidth - 1;

                            int[] tilebordertlo = { writey * width + writex, writey * width + endwritex, endwritey * width + writex, endwritey * width + endwritex };
                            // The four corner texels of the source tile, in the same top-left,
                            // top-right, bottom-left, bottom-right order as tilebordertlo.
                            uint[] texelborder = { rawtexelData[bufferreadybase + offsetx], rawtexelData[bufferreadybase + lastoffsetx], rawtexelData[lastbufferreadybase + offsetx], rawtexelData[lastbufferreadybase + lastoffsetx] };

                            // Each corner border block is filled with its nearest source corner
                            // texel.
                            for (int by = 0; by < tileBorderVertical; by++)
                            {
                                for (int bx = 0; bx < tileBorderHorizontal; bx++)
                                {
                                    int borderOffset = by * width + bx;
                                    for (int b = 0; b < 4; ++b)
                                    {
                                        dataarray[tilebordertlo[b] + borderOffset] = texelborder[b];
                                    }
                                }
                            }

                            // The top and bottom borders repeat the tile's first and last source
                            // rows.
                            for (int by = 0; by < tileBorderVertical; by++)
                            {
                                for (int bx = 0; bx < tileWidth; bx++)
                                {
                                    int borderOffset = by * width + bx;
                                    dataarray[tilebordertlo[0] + tileBorderHorizontal + borderOffset] = rawtexelData[bufferreadybase + offsetx + bx];
                                    dataarray[tilebordertlo[2] + tileBorderHorizontal + borderOffset] = rawtexelData[lastbufferreadybase + offsetx + bx];
                                }
                            }

                            // The left and right borders repeat the tile's first and last source
                            // columns, row by row.
                            for (int by = 0; by < tileHeight; by++)
                            {
                                for (int bx = 0; bx < tileBorderHorizontal; bx++)
                                {
                                    int borderOffset = by * width + bx;
                                    dataarray[tilebordertlo[0] + tileBorderVertical * width + borderOffset] = rawtexelData[bufferreadybase + by * textureWidth + offsetx];
                                    dataarray[tilebordertlo[1] + tileBorderVertical * width + borderOffset] = rawtexelData[bufferreadybase + by * textureWidth + lastoffsetx];
                                }
                            }

                            // The tile body is copied row by row into the cell, inset by the
                            // border on both axes.
                            int tileWriteLocation = (writey + tileBorderVertical) * width + writex + tileBorderHorizontal;
                            int tileReadLocation = offsety * textureWidth + offsetx;
                            for (int y = 0; y < tileHeight; y++)
                            {
                                for (int x = 0; x < tileWidth; x++)
                                {
                                    dataarray[tileWriteLocation + y * width + x] = rawtexelData[tileReadLocation + y * textureWidth + x];
                                }
                            }

                            offsetx += tileBufferH;
                            writex += globalTileWidth;
                        }
                    }

                    // Results are stored before the reference is released below.
                    m_data = dataarray;
                    m_width = width;
                    m_height = height;
                    m_tileCount = maxTiles;

                    m_sourceImage.DecRefCount(); //This should fly about as we only ever call this when UpdateTileSet is called. If the task is running, it has to have a lock on the ref count.
                });

                t.ConfigureAwait(false);

                return t;
            }

            /// <summary>
            /// Passes the stored result to the callback given at construction.
            /// </summary>
            public void ResultOperation()
            {
                m_callback.Invoke(m_resource, m_tileCount, m_width, m_height, m_data);
            }

            /// <summary>
            /// Orders by Priority; a null other sorts first. Priority is never set here, so all
            /// requests compare equal.
            /// </summary>
            public int CompareTo(IAsyncRequest other)
            {
                if (other == null)
                    return 1;
                else
                    return Priority.CompareTo(other.Priority);
            }

            #region Dispose methods (copied)
            /// <summary>
            /// Only records disposal; the request holds no resources of its own to release.
            /// </summary>
            private bool disposed = false;

            public void Dispose()
            {
                Dispose(disposing: true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                }
            }

            ~GenerateTileSetOperation()
            {
                Dispose();
            }

            #endregion
        }

        #endregion

        #region Dispose methods (copied)
        /// <summary>
        /// Guards against disposing the async queue twice.
        /// </summary>
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The async queue is disposed only on an explicit Dispose, never from the finalizer, where
        /// it may already be finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    m_asyncQueue.Dispose();
                }

                disposed = true;
            }
        }

        ~TileSetGenerationModule()
        {
            Dispose(false);
        }

        #endregion
    }
}

/*
 * Keeps a small PNG icon for each sprite resource in a per-project cache folder, built from the
 * composite image of the sprite's first frame. On project load the folder is wiped and recreated,
 * resource and property change handlers are hooked, and all sprites (including assets exported by
 * directly needed prefabs) are scanned in the background. Each scan result becomes a deferred
 * action that Tick runs at a pace set by the image load queue. Builds go through a shared
 * AsyncQueue of GenerateIconOp requests; a sprite already being built is marked pending and
 * rebuilt once its op completes. Static dictionaries track per-sprite icon info and in-flight
 * builds, and project close unhooks and clears them.
 */
using CorePlugins.Attributes;
using Core.CoreOS.FileAPI;
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.Resources;
using SolbeTec.MVCFormat;
using FileSystem = SolbeTec.FileAPI.FileSystem;
using IconLoadedEventHandler = SolbeTec.Core.Utils.ImageLoadedHandler;
using SolbeTec.KeyboardShortcuts;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace SolbeTec.Plugins.IconCache
{
	[Module("Icon Cache", "Generates and updates all icons in the resource tree")]
	public class IconCacheModule : IProvideIDE, IDisposable, IShortcutContext
	{
		/// <summary>
		/// Filled from FileExists callbacks on other threads and drained by Tick from the end, so
		/// both sides take the lock on the list itself.
		/// </summary>
		List<Action> m_initialScanResults = new List<Action>();
		/// <summary>
		/// Sprites with a GenerateIconOp in flight: the op adds itself in its constructor and
		/// removes itself at the start of ResultOperation.
		/// </summary>
		private static ConcurrentDictionary<GMSprite, GenerateIconOp> ms_currentBuildRequests = new ConcurrentDictionary<GMSprite, GenerateIconOp>();
		/// <summary>
		/// Sprites that asked for a build while one was in flight; being a set, repeated requests
		/// collapse into a single RefreshIcon after the current op finishes.
		/// </summary>
		private static HashSet<GMSprite> ms_pendingBuildRequests = new HashSet<GMSprite>();
		private static AsyncQueue ms_asyncQueue;
		/// <summary>
		/// Source images whose icons the IDE asked for; LoadIconFromQueue holds a reference on one
		/// of them at a time.
		/// </summary>
		ConcurrentQueue<ImageRef> imagesToLoad = new ConcurrentQueue<ImageRef>();
		private ImageRef currentLoadingImage = null;
		private GMProject m_project;

		private static string ms_localCacheDir = string.Empty;
		private static string ms_projectCacheDir = string.Empty;
		private static string ms_cacheDir = string.Empty;

		/// <summary>
		/// Per-sprite link between the first frame's source image and the cached icon image.
		/// ImageId holds the frame name so a new first frame can be detected, and
		/// SourceLoadCallback is kept so it can be detached from OnLoad later.
		/// </summary>
		private class IconInfo
		{
			public string ImageId;
			public ImageRef SourceImage;
			public ImageLoadedHandler SourceLoadCallback;
			public ImageRef IconImage;
		}

		private static Dictionary<GMSprite, IconInfo> ms_resourceImages = new Dictionary<GMSprite, IconInfo>();
		/// <summary>
		/// A key present means regeneration is suspended for that sprite; the value is the latest
		/// source image that asked for a build meanwhile, or null if none did.
		/// </summary>
		private ConcurrentDictionary<GMSprite, ImageRef> m_suppressed = new ConcurrentDictionary<GMSprite, ImageRef>();

		public ModulePackage Package { get; private set; }

		[PluginFunction("iconcache_tick", "ide_tick", "Tick the module...", "command", null)]
		public void Tick()
		{
			if (ProjectInfo.Current == null)
			{
				return;
			}
			ms_asyncQueue.DispatchCompletedRequests(-1);
			if (m_initialScanResults.Any())
			{
				var imageloadingcount = ImageFileUtils.LoadQueueCount;
				// At most one deferred action runs per tick, and only while the image load queue
				// is empty: a LoadQueueCount of 0 gives 1, while 1 or more gives 0 or less and the
				// loop is skipped.
				int UpdateNow = 1 - imageloadingcount;
				UpdateNow = Math.Min(m_initialScanResults.Count, UpdateNow);
				while (UpdateNow > 0 && m_initialScanResults.Any())
				{
					UpdateNow--;
					Action action;
					// The action is taken under the lock but run outside it, so its work does not
					// hold up callbacks adding new entries.
					lock (m_initialScanResults)
					{
						action = m_initialScanResults.Last();
						m_initialScanResults.RemoveAt(m_initialScanResults.Count - 1);
					}
					action();
				}
			}
			// Runs on every tick, whether or not scan results are pending.
			LoadIconFromQueue();
		}

		public void Initialise( ModulePackage _ide )
		{
			Package = _ide;

			ms_asyncQueue = new AsyncQueue(1);

			IDE.OnProjectLoaded.DoEveryTime(projectLoadedMessage =>
			{
				if (ProjectManager.Current == null)
				{
					return;
				}

				ms_localCacheDir = MacroExpansion.Expand("${ide_cache_directory}");
				ms_projectCacheDir = MacroExpansion.Expand("${project_cache_directory_name}");
				ms_cacheDir = FileAPIPath.Combine(ms_localCacheDir, ms_projectCacheDir, "Icons");
				
				// With the folder wiped, every FileExists check in the scan fails, so each
				// sprite's icon is rebuilt from its current frames.
				FileIO.DeleteFolder(ms_cacheDir);
				FileIO.CreateFolder(ms_cacheDir);
				
				m_project = ProjectManager.Current;
				m_project.OnResourceAdded += ResourceAdded;
				m_project.OnResourceRemoved += ResourceRemoved;
				m_project.ForcedPrefabProjectReferences.StartWatchingForChange(Project_Prefabs_OnChanged);

				m_project.StartWatchingForChange( ProjectOnChanged_frames, "frames" );
				m_project.StartWatchingForChange( ProjectOnChanged_name, "name" );
				Task.Run(() => // do this in background so it doesnt block the project load completion(also, it'll speed the whole thing up)
				{
					// ResourceAdded only starts a FileExists check here; the real work is queued
					// into m_initialScanResults and run later by Tick, so running it in parallel
					// adds no contention beyond that list's lock.
					Parallel.ForEach(
						m_project.GetResources(ContainerSorting.None, true).Concat(m_project.PrefabsDirectlyNeeded().OfType<GMProject>().SelectMany(x => x.mPrefabMetadata.Exports.Select(y => y.Asset))).OfType<GMSprite>(),
						(spriteId, _) => ResourceAdded(spriteId)
						);
				});
			} );

			IDE.OnProjectClosed.DoEveryTime( () =>
			{
				if( m_project == null )
					return;

				ms_asyncQueue.Clear();
				ms_pendingBuildRequests.Clear();
				m_initialScanResults.Clear();
				m_suppressed.Clear();

				// Each in-flight op took a reference on its source image in its constructor; that
				// reference is released here because the op entries are dropped.
				foreach( KeyValuePair<GMSprite, GenerateIconOp> kv in ms_currentBuildRequests )
				{
					kv.Value.SourceImageRef.DecRefCount();
				}

				ms_currentBuildRequests.Clear();

				// Detaching the load callbacks stops source images of the closed project from
				// triggering further builds.
				foreach( KeyValuePair<GMSprite, IconInfo> kv in ms_resourceImages )
				{
					kv.Value.SourceImage.OnLoad.Remove(kv.Value.SourceLoadCallback);
				}

				m_initialScanResults.Clear();
				ms_resourceImages.Clear();

				m_project.OnResourceAdded -= ResourceAdded;
				m_project.OnResourceRemoved -= ResourceRemoved;

				m_project.ForcedPrefabProjectReferences.StopWatchingForChange(Project_Prefabs_OnChanged);
				m_project.StopWatchingForChange(ProjectOnChanged_frames, "frames");
				m_project.StopWatchingForChange(ProjectOnChanged_name, "name");

				m_project = null;
				imagesToLoad = new ConcurrentQueue<ImageRef>();
			} );
		}

		/// <summary>
		/// Re-runs ResourceAdded for every export of the directly needed prefabs; ResourceAdded
		/// ignores anything that is not a sprite.
		/// </summary>
		private void Project_Prefabs_OnChanged(object sender, string property)
		{
			var prefabs = m_project.PrefabsDirectlyNeeded();
			foreach (var resource in prefabs.OfType<GMProject>().SelectMany(x => x.mPrefabMetadata.Exports.Select(y => y.Asset)))
			{
				ResourceAdded(resource);
			}
		}

		/// <summary>
		/// The name is lowercased, so a sprite named "spr_Player" maps to "spr_player.png" inside
		/// the current cache folder.
		/// </summary>
		private static string CacheFile(string _name )
		{
			return FileAPIPath.Combine(ms_cacheDir, string.Format("{0}.png", _name.ToLower()));
		}

		/// <summary>
		/// Queues a build only when none is in flight for the sprite; otherwise the sprite is
		/// recorded as pending and rebuilt from its current source once the running op completes.
		/// </summary>
		private static void BuildIcon( GMSprite _spr, string _cacheFile, ImageRef _sourceImage, IconCacheModule cache)
		{
			if( ms_currentBuildRequests.ContainsKey( _spr ) == false )
			{
				ms_asyncQueue.QueueRequest( new GenerateIconOp( _sourceImage, _cacheFile, _spr, cache));
			}
			else
			{
				ms_pendingBuildRequests.Add( _spr );
			}
		}

		[PluginFunction("suppress_icon_regen", "", "suppress/resume icon regeneration for given sprite", "command", null)]
		public void SuppressIconRegen(GMSprite _sprite, bool _suppress)
		{
			if (_sprite == null)
			{
				return;
			}

			if (_suppress)
			{
				m_suppressed.TryAdd(_sprite, null);
			}
			else
			{
				// On resume a build happens only if a request arrived while the sprite was
				// suppressed.
				if (m_suppressed.TryRemove(_sprite, out ImageRef image))
				{
					if (image != null)
						IconCache_UpdateImageRef( image, _sprite, this );
				}
			}
		}

		/// <summary>
		/// Entry point for builds triggered by a source image load; while suppressed, the image is
		/// only remembered so SuppressIconRegen can build it on resume.
		/// </summary>
		private static void IconCache_UpdateImageRef( ImageRef _image, GMSprite _resource, IconCacheModule cache )
		{
			// check suppressed
			if (cache.m_suppressed.ContainsKey(_resource))
			{
				cache.m_suppressed[_resource] = _image;
				return;
			}

			ImageRef image = _image;
			BuildIcon( _resource, CacheFile( _resource.name ), image, cache);
		}

		/// <summary>
		/// Returns null for a sprite with no frames. The first time a sprite is seen, this creates
		/// its IconInfo, loads the cached icon file, attaches a callback so each load of the
		/// frame-0 composite triggers a build, and hooks the adapter's icon request to queue that
		/// composite. Later calls only swap the callback when a different ImageRef comes back.
		/// </summary>
		private static IconInfo UpdateResourceImageRef( GMSprite _resource, IconCacheModule cacheInstance )
		{
			if (_resource.frames.Any() == false)
			{
				return null;
			}

			string compositePath = _resource.frames[ 0 ].adapter<GMSpriteFrameAdapter>().GetCompositePath();

			ImageRef sourceImage = ImageManager.Load( compositePath, false );
			//IconImage - not initialised at this stage! - its the loading of the cachefile that kicks it off

			IconLoadedEventHandler onFrame0Load = ( _image ) =>
			{
				IconCache_UpdateImageRef( sourceImage, _resource, cacheInstance );
			};

			IconInfo iconInfo;
			lock( ms_resourceImages )
			{
				if (ms_resourceImages.TryGetValue(_resource, out iconInfo))
				{
					// Reference comparison: if the same ImageRef is returned, the existing
					// registration is kept.
					if (iconInfo.SourceImage != sourceImage)
					{
						iconInfo.SourceImage.OnLoad.Remove(iconInfo.SourceLoadCallback);
						sourceImage.OnLoad.DoEveryTime(onFrame0Load);
						iconInfo.SourceImage = sourceImage;
						iconInfo.SourceLoadCallback = onFrame0Load;
						iconInfo.ImageId = _resource.frames[ 0 ].name;
					} // else already up to date
				}
				else
				{
					ImageRef iconImage = ImageManager.Load(CacheFile(_resource.name), false);
					ms_resourceImages[_resource] = new IconInfo { ImageId = _resource.frames[ 0 ].name, SourceImage = sourceImage, SourceLoadCallback = onFrame0Load, IconImage = iconImage };
					sourceImage.OnLoad.DoEveryTime(onFrame0Load);
					iconInfo = ms_resourceImages[_resource];
					// A weak reference keeps the handler from holding a removed IconInfo alive,
					// and the identity check makes handlers left over from a removed or re-created
					// entry do nothing.
					var registered = new WeakReference<IconInfo>(iconInfo);
					_resource.adapter<IDEResourceAdapter>().OnIconRequested.DoEveryTime(() =>
					{
						if (registered.TryGetTarget(out var info) && ms_resourceImages.TryGetValue(_resource, out var current) && current == info)
						{
							EnqueueForLoading(current.SourceImage, cacheInstance);
						}
					});
				}
			}
			  
			return iconInfo;
		}

		private static void EnqueueForLoading(ImageRef sourceImage, IconCacheModule cacheInstance)
		{
			cacheInstance.imagesToLoad.Enqueue(sourceImage);
		}

		private void LoadIconFromQueue()
		{
			// One requested image is held at a time. The next is dequeued only once the current
			// one has finished loading, and the reference on the previous one is released first.
			// One that did not load while no image is still being read has failed, so the queue
			// moves past it.
			if (currentLoadingImage != null && currentLoadingImage.LoadingProcessSuccessful == false && ImageFileUtils.LoadQueueCount > 0)
			{
				return;
			}
			
			currentLoadingImage?.DecRefCount();
			imagesToLoad.TryDequeue(out var image);
			currentLoadingImage = image;
			currentLoadingImage?.IncRefCount();
		}

		[PluginFunction("refresh_cached_icon", "", "Updated the resources icon in the cache", "command", null)]
		public static void RefreshIcon(GMSprite _spr, IconCacheModule cacheInstance )
		{
			if( ProjectInfo.Current == null )
			{
				return;
			}

			if( ResourceState.Destroyed == _spr.project.State )
			{
				return;
			}

			string name = _spr.name;
			IconInfo iconInfo = UpdateResourceImageRef( _spr, cacheInstance );
			if( iconInfo == null )
			{
				return;
			}

			ImageRef image = iconInfo.SourceImage;
			if (image.IsLoaded)
			{
				BuildIcon( _spr, CacheFile( name ), image, cacheInstance);
			}
		}

		#region IDELink Functions

		/// <summary>
		/// Edits that leave frame 0's name unchanged cause no rebuild; an unknown sprite is always
		/// refreshed once it has at least one frame.
		/// </summary>
		void ProjectOnChanged_frames( object _sender, string _propertyname )
		{
			GMSprite spr = _sender as GMSprite;
			if( spr != null )
			{
				if( spr.frames?.Count > 0 )
				{
					if( ms_resourceImages.TryGetValue( spr, out var iconInfo ) )
					{
						if( iconInfo.ImageId != spr.frames[ 0 ].name )
						{
							RefreshIcon( spr, this );
						}
					}
					else
					{
						RefreshIcon( spr, this );
					}
				}
			}
		}

		/// <summary>
		/// Moves the cached icon to the file for the new name instead of regenerating it; any
		/// exception is logged and the sprite keeps its previous icon path.
		/// </summary>
		void ProjectOnChanged_name( object _sender, string _propertyname )
		{
			GMSprite spr = _sender as GMSprite;

			if( spr != null && ms_resourceImages.TryGetValue( spr, out var iconInfo ) )
			{
				string _oldFile = iconInfo.IconImage?.filename;
				string _newFile = FileSystem.PlatformSafePath( CacheFile( spr.name ) );
				if( _oldFile != null && _oldFile != _newFile )
				{
					try
					{
						// Any file already at the target path is removed first so the move does
						// not collide with it.
						FileIO.DeleteFile( _newFile );
						FileIO.MoveFile( _oldFile, _newFile );
						ImageManager.Rename( _oldFile, _newFile );
						spr.adapter<IDEResourceAdapter>().iconFile = _newFile;
					}
					catch( Exception e )
					{
						Console.WriteLine( "IconCache rename exception: {0}", e.Message );
					}
				}
			}
		}

		public void ResourceAdded(ResourceBase _resource)
		{
			GMSprite spr = _resource as GMSprite;
			if (spr != null)
			{
				LoadOrBuildIcon(spr);
			}
		}

		/// <summary>
		/// Sprites with frames qualify, and so do sprites with no frames whose type is neither
		/// Bitmap nor Sprite3D. The existence check is asynchronous; its result becomes a deferred
		/// action that either reuses the cached file or asks for a new icon.
		/// </summary>
		private void LoadOrBuildIcon(GMSprite _spr)
		{
			if (_spr != null)
			{
				if (_spr.frames.Count > 0 || (_spr.type != eGMSpriteType.Bitmap && _spr.type != eGMSpriteType.Sprite3D))
				{
					string icon_file = FileSystem.PlatformSafePath(CacheFile(_spr.name));
					FileSystem.FileExists(icon_file, (_res, _ud) =>
					{
						lock (m_initialScanResults)
						{
							m_initialScanResults.Add(() =>
							{
								if ((FileError)_res == FileError.OK)
								{
									UpdateResourceImageRef(_spr, this);
									_spr.adapter<IDEResourceAdapter>().iconFile = icon_file;
								}
								else
								{
									bool update = true;
									if (_spr.type == eGMSpriteType.Combined || _spr.type == eGMSpriteType.Sprite || _spr.type == eGMSpriteType.Sprite3D)
									{
										// For these types the preview generator is asked first,
										// and the icon is refreshed here only when
										// GeneratePreview(false) returns false.
										update = !_spr.adapter<GMSpriteAdapter>().GeneratePreview(false);
									}

									if (update)
									{
										RefreshIcon(_spr, this);
									}
								}

							});
						}
					}, null);
				}
			}

		}

		public void ResourceRemoved(ResourceBase _id)
		{
			GMSprite spr = _id as GMSprite;
			if (spr != null)
			{
				RemoveIcon(spr);
			}
		}

		[PluginFunction("remove_cached_icon", "", "Remove the resources icon from the cache", "command", null)]
		public void RemoveIcon( GMSprite _resource )
		{
			GMSprite spr = _resource;
			if ( spr != null )
			{
				IDEResourceAdapter adapter = spr.adapter<IDEResourceAdapter>();
				if( string.IsNullOrEmpty( adapter.iconFile ) == false )
				{
					FileSystem.DeleteFile( adapter.iconFile ).wait();
				}
				RemoveIconInfo( spr );
			}
		}

		/// <summary>
		/// Only the OnLoad callback is detached; the icon request handler stays attached but finds
		/// no entry and does nothing.
		/// </summary>
		private void RemoveIconInfo(GMSprite _sprite)
		{
			if (ms_resourceImages.TryGetValue(_sprite, out var iconInfo))
			{
				iconInfo.SourceImage.OnLoad.Remove(iconInfo.SourceLoadCallback);
				ms_resourceImages.Remove(_sprite);
			}
		}
		#endregion // IDELink Functions

		[PluginFunction("project_relocated", "", "be notified when a project has been relocation", "command", null)]
		public void ProjectRelocated()
		{
			// Did the project relocation involve relocation of the cache area?
			// get the new
			string newProjCache = MacroExpansion.Expand("${project_cache_directory_name}");

			// nothing to do if new and old are the same
			if (newProjCache.Equals(ms_projectCacheDir, StringComparison.OrdinalIgnoreCase))
				return;

			string ideCache = MacroExpansion.Expand("${ide_cache_directory}");

			// copy any old files to the new folder
			string newCache = FileAPIPath.Combine(ideCache, newProjCache, "Icons");
			FileIO.CreateFolder(newCache);
				
			string oldCache = FileAPIPath.Combine(ideCache, ms_projectCacheDir, "Icons");
			if (FileIO.CheckFolderExists(oldCache))
			{
				var files = FileIO.GetFileNamesFromFolder(oldCache);
					
				foreach (string src in files)
				{
					string file = System.IO.Path.Combine(newCache, FileIO.GetFileName(src));
					FileIO.CopyFile(src, file);
				}
			}

			// iconinfo's have the wrong filenames. so regenerate
			var _resources = m_project?.GetResources(_resources => _resources.Where(_resId => _resId is GMSprite), true);
			if (_resources != null)
			{
				foreach (ResourceBase _resource in _resources)
				{
					RemoveIconInfo(_resource as GMSprite);
					GMSprite spr = _resource as GMSprite;
					LoadOrBuildIcon(spr); 
					 
					// Unlike the project scan, a preview is always regenerated for these types
					// (GeneratePreview is called with true).
					if (spr.type == eGMSpriteType.Combined || spr.type == eGMSpriteType.Sprite || spr.type == eGMSpriteType.Sprite3D)
					{
						spr.adapter<GMSpriteAdapter>().GeneratePreview(true);
					}
				}
			}

			// Cache paths switch to the new folder only after the sprites have been scanned again.
			ms_projectCacheDir = newProjCache;
			ms_cacheDir = FileAPIPath.Combine(ms_localCacheDir, ms_projectCacheDir, "Icons");
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// The queue is static, so disposing any instance disposes the queue shared by all of them.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (! disposed)
			{
				if (disposing)
				{
					ms_asyncQueue.Dispose();
				}

				disposed = true;
			}
		}
		
		bool disposed;
				
		~IconCacheModule()
		{
			Dispose(false);
		}


		public delegate void GenerateIconOpCompleteCallback( uint[] _pixels, int _width, int _height );

		/// <summary>
		/// One icon build. Execute scales the source on a background thread and writes the PNG, and
		/// ResultOperation applies the pixels and the icon path to the sprite.
		/// </summary>
		class GenerateIconOp : IAsyncRequest, IDisposable
		{
			public const int kThumbnailSize = 32;
			private GMSprite m_resource;
			private readonly IconCacheModule cache;
			private string m_cacheFilename;
			public ImageRef SourceImageRef { get; private set; }

			uint[] m_iconPixels;
			int m_iconWidth;
			int m_iconHeight;

			bool disposed;

			public int Priority { get; set; }

			/// <summary>
			/// A null image or resource returns early, leaving the op unregistered and
			/// SourceImageRef null.
			/// </summary>
			public GenerateIconOp( ImageRef _image, string _cacheFilename, GMSprite _resource, IconCacheModule cache)
			{
				if (_image == null)
				{
					return;
				}

				if (_resource == null)
				{
					return;
				}
				
				// Registration here is what makes BuildIcon route later requests for this sprite
				// to the pending set.
				ms_currentBuildRequests.TryAdd(_resource, this);
				SourceImageRef = _image;
				_image.IncRefCount();

				m_cacheFilename = _cacheFilename;
				m_resource = _resource;
				this.cache = cache;
				Priority = 1;
			}

			public void ResultOperation()
			{
				IconCacheModule.ms_currentBuildRequests.TryRemove(m_resource, out var _);

				// The result is applied only if the sprite's IconInfo still points at the same
				// source image; otherwise it is dropped, although Execute has already written the
				// file.
				if (m_resource != null &&
				    IconCacheModule.ms_resourceImages.TryGetValue(m_resource, out var iconInfo) &&
				    iconInfo.SourceImage == SourceImageRef)
				{
					// The in-memory icon is patched only when it has already been loaded.
					if (iconInfo.IconImage.IsLoaded)
					{
						iconInfo.IconImage.UpdateData(m_iconWidth, m_iconHeight, m_iconPixels);
					}

					m_resource.adapter<IDEResourceAdapter>().iconFile = m_cacheFilename;
				}

				m_iconPixels = null;

				SourceImageRef.DecRefCount();

				// A request that arrived during this build is served now, through RefreshIcon,
				// from the sprite's current first frame.
				if (m_resource != null && IconCacheModule.ms_pendingBuildRequests.Contains(m_resource))
				{
					IconCacheModule.ms_pendingBuildRequests.Remove(m_resource);
					IconCacheModule.RefreshIcon(m_resource, cache);
				}
			}

			/// <summary>
			/// A null other sorts below; every op is created with Priority 1, so ops compare equal
			/// unless Priority is changed.
			/// </summary>
			public int CompareTo( IAsyncRequest other )
			{
				if( other == null )
				{
					return 1;
				}
				return Priority.CompareTo( other.Priority );
			}

			public Task Execute()
			{
				return Task.Run(() =>
				{
					// background thread
					if (!SourceImageRef.IsLoaded)
					{
						Console.WriteLine("ImageRef not loaded: {0} - {1}", m_resource.name, SourceImageRef.filename);
						return;
					}

					//produce the icon
					ImageFile image = new ImageFile(SourceImageRef.width, SourceImageRef.height, SourceImageRef.Raw);

					ImageFile icon = null;

					// Images no larger than the thumbnail in either dimension are used at their
					// own size.
					if (SourceImageRef.width <= kThumbnailSize && SourceImageRef.height <= kThumbnailSize)
					{
						icon = image;
					}
					else
					{
						float w, h;
						// For example, 100x50 gives aspect 2 and a 32x16 icon, 50x100 gives 16x32,
						// and 1000x10 gives 32x0.32, which is raised to 32x1.
						float aspect = (float)SourceImageRef.width / SourceImageRef.height;
						if (aspect > 1)
						{
							w = kThumbnailSize;
							h = w / aspect;
						}
						else
						{
							h = kThumbnailSize;
							w = h * aspect;
						}
						if (w < 1)
						{
							w = 1;
						}
						if (h < 1)
						{
							h = 1;
						}

						// The int cast truncates: 96x34 gives aspect about 2.82, so h is about
						// 11.3 and the icon is 32x11.
						icon = image.GetResizedImage((int)w, (int)h);
						if (icon == null)
						{
							return;
						}
					}

					// Kept for ResultOperation on the dispatching thread; if resizing fails, the
					// early return leaves them unset.
					m_iconWidth = icon.Width;
					m_iconHeight = icon.Height;
					m_iconPixels = icon.GetPixelsUint();

					//save it to the cache folder
					bool waitOnCallback;

					try
					{
						waitOnCallback = true;

						// The write is issued only from the directory success callback; either
						// failure path logs and clears the flag, so the wait below ends.
						FileSystem.CreateDirectory( ms_cacheDir,
							(_dirresult, _dirdata) =>
							{
								FileSystem.WriteBinary( m_cacheFilename, icon.GetBinaryFile(),
									(_result, _userData) =>
									{
										waitOnCallback = false;
									},
									(_result, _message, _userData) =>
									{
										if (_result != FileError.OK)
										{
											Log.WriteLine( eLog.Default,
												"IconCache: FileSystem.WriteBinary Failed: {0}: {1}", _result.ToString(),
												_message );
										}

										waitOnCallback = false;
									},
									eFileMode.Create
									);
							}, (_result, _message, _userData) =>
							{
								Log.WriteLine( eLog.Default,
									"IconCache: FileSystem.CreateDirectory Failed: {0}: {1}", _result.ToString(),
									_message );
								waitOnCallback = false;
							} );
						// block until the file op has completed, because the asyncqueue issimething wrong
						while (waitOnCallback)
						{
							System.Threading.Thread.Sleep(100);
						}
					}
					catch (Exception ex) //temporarily for us to get information about the crashes
					{
						Log.WriteLine(eLog.Error, ex.ToString());
					}
				});
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			
			/// <summary>
			/// Only records disposal; the op holds no other resources to release here.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (! disposed)
				{
					disposed = true;
				}
			}
			
			~GenerateIconOp()
			{
				// Goes through the public Dispose, which also suppresses finalization.
				Dispose();
			}
		}
	}
}

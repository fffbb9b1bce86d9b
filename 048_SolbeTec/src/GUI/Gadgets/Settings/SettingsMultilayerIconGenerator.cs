/*
 * Settings gadget for platform images: it turns one chosen source picture per namespace into the
 * image preferences whose full names contain that namespace, and previews the results. Initialise
 * reads the preference parameters into ImageGenerationComponent entries and loads the layout. Once
 * the layout exists, it wires the generate button, file inputs, mask list and preview grid.
 * Clicking generate makes each component that has a file load it and queue resize requests on its
 * own PlatformImageProcessor, while options refreshing is paused. The registered ide_tick command
 * drives Tick, which resumes refreshing when nothing is still processing. Each
 * MultiLayerImagePreview stacks the images of preferences sharing a name, with optional mask
 * overlays.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SolbeTec.Core.Debug;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Layout;
using SolbeTec.Plugins;
using SolbeTec.Plugins.PlatformImages;
using SolbeTec.Plugins.SettingsEditor;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings
{
	[SettingsGadgetAttribute(Core.Utils.Preferences.ePrefType.PlatformImages, typeof(SettingsMultilayerIconGenerator))]
	class SettingsMultilayerIconGenerator : Grid, ISettingsGadget
	{
		#region Input
		private SolbeTec.GUI.Gadgets.Button m_generateButton;
		private string m_generateButtonId;

		private string m_layoutID;

		/// <summary>
		/// One entry per file-input/namespace pair read from the preference parameters, in
		/// parameter order.
		/// </summary>
		private List<ImageGenerationComponent> m_imageGenerationData;

		private MessageDialog m_warning;
		#endregion
		#region WidgetDisplay
		private SolbeTec.GUI.Gadgets.Grid m_previewGrid;
		/// <summary>
		/// Keyed by preference name, so preferences with the same name from different licensed
		/// options share one preview and become its layers.
		/// </summary>
		private Dictionary<string, MultiLayerImagePreview> m_previewWidgets;
		/// <summary>
		/// Number of previews placed so far; it decides the row and column of the next one.
		/// </summary>
		private int m_previewGridCellCount;
		#endregion
		#region Toggle Button
		private SolbeTec.GUI.Gadgets.Label m_previewToggleLabel;
		private SolbeTec.GUI.Gadgets.Image m_previewToggleArrow;
		private bool m_previewToggleOn;
		#endregion
		#region Preview Mask
		private SolbeTec.GUI.Gadgets.ComboBox m_previewMaskList;
		/// <summary>
		/// Style names of every mask except the empty "none" tag; the same list is handed to each
		/// new preview.
		/// </summary>
		private List<string> m_maskStyles;
		#endregion

		public ref SolbeTec.Core.Utils.WeakEventStruct<SolbeTec.GUI.InputValueChanged> OnValueChanged { get { return ref m_backing_OnValueChanged; } }
		public ref SolbeTec.Core.Utils.WeakEventStruct<SolbeTec.GUI.InputValueChanged> OnForceSave { get { return ref m_backing_OnForceSave; } }
		private SolbeTec.Core.Utils.WeakEventStruct<SolbeTec.GUI.InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
		private SolbeTec.Core.Utils.WeakEventStruct<SolbeTec.GUI.InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

		/// <summary>
		/// Each instance holds the id of the tick command it registered.
		/// Destroy removes whatever id is stored here.
		/// </summary>
		long tick_id = 0;

		public SettingsMultilayerIconGenerator() : base()
		{
			m_imageGenerationData = new List<ImageGenerationComponent>();

			m_previewWidgets = new Dictionary<string, MultiLayerImagePreview>();
			m_previewGridCellCount = 0;

			m_previewToggleOn = false;

			m_maskStyles = new List<string>();
		}

		/// <summary>
		/// Preferences must be read before AddLayout, because they supply m_layoutID. The
		/// LayoutCreated callback is registered before base.LayoutCreated() runs, so
		/// InitialiseLayout sees the finished layout.
		/// </summary>
		public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
		{
			// Register tick callback
			tick_id = SolbeTec.Plugins.Command.add(Tick, "ide_tick", "Tick the Multilayer Icon Generator Widget", "Tick the Multilayer Icon Generator Widget");

			// Setup Property Data
			InitialisePreferences(_pref);

			// Render
			OnRender.DoEveryTime(base.RenderContent);
			base.OnLayoutCreated.DoOnce(LayoutCreatedCallback);

			AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID(m_layoutID)), null);

			base.LayoutCreated();
		}

		private void InitialisePreferences(Preference _pref)
		{
			object[] contents = _pref.Attributes.parameters;

			// The parameters must be layout id, style name, button id, then whole pairs. So the
			// count is odd and at least 5, meaning at least one pair; otherwise nothing is set.
			if(contents == null || contents.Length < 5 || contents.Length % 2 != 1)
			{
				return;
			}

			m_layoutID = contents[0] as string;
			this.StyleName = contents[1] as string;

			m_generateButtonId = contents[2] as string;

			// Pairs start at index 3. With 7 parameters, pairs (3,4) and (5,6) give two
			// components.
			for(int i = 3; i < contents.Length; i += 2)
			{
				ImageGenerationComponent imageData = new ImageGenerationComponent();
				imageData.FileInputId = contents[i] as string;
				imageData.PropertyNamespace = contents[i + 1] as string;
				imageData.SourceFileName = string.Empty;
				m_imageGenerationData.Add(imageData);
			}
		}

		private void InitialiseLayout()
		{
			//================ [Generator] ================
			m_generateButton = base.FindGadget<SolbeTec.GUI.Gadgets.Button>(m_generateButtonId);
			m_generateButton.OnButtonClick.DoEveryTime(OnGenerateButtonClicked);

			foreach(ImageGenerationComponent imageData in m_imageGenerationData)
			{
				// The FileInput setter also subscribes to the gadget's value changes, so the
				// chosen path reaches SourceFileName.
				imageData.FileInput = base.FindGadget<FileInputGadget>(imageData.FileInputId);
				InitialiseImageData(imageData);
			}

			// Masks come first because m_maskStyles must be filled before previews are built from
			// it.
			InitialisePreviewMasks();
			InitialisePreviewLayout();
		}

		private void InitialisePreviewLayout()
		{
			m_previewGrid = base.FindGadget<SolbeTec.GUI.Gadgets.Grid>("preview_grid", true);
			// Height of one row in the grid's own mode. For example, a 200-pixel grid with 2 rows
			// gives 100 per row, which is also the height of each preview.
			GUIMeasurement rowLayout = new GUIMeasurement(m_previewGrid.Height.ToPixels(m_previewGrid) / m_previewGrid.NumRows, m_previewGrid.Height.mode);

			ipoint gridLocation = base.GadgetGridLocation(m_previewGrid);

			IList<GMOptionsBase> options = ProjectInfo.Current.adapter<GMProjectAdapter>().GetLicensedOptions();

			foreach(ImageGenerationComponent data in m_imageGenerationData)
			{
				foreach(GMOptionsBase option in options)
				{
					List<KeyValuePair<object, List<Preference>>> gameOptions = option.adapter<GMOptionsAdapter>().GetGameOptions();

					if(gameOptions.Count == 0)
					{
						continue;
					}

					//Assume that there is only one configuration
					KeyValuePair<object, List<Preference>> gameOption = gameOptions[0];

					foreach(Preference pref in gameOption.Value)
					{
						if(!pref.Attributes.full_name.Contains(data.PropertyNamespace))
						{
							continue;
						}

						// A name already seen only gains another layer below; a new name creates a
						// widget in the next free cell.
						MultiLayerImagePreview widget = m_previewWidgets.ContainsKey(pref.Attributes.name) ? m_previewWidgets[pref.Attributes.name] : null;

						if(widget == null)
						{
							widget = new MultiLayerImagePreview(pref.Attributes.name, pref.Attributes.localised_description, rowLayout.value, m_maskStyles);
							m_previewWidgets.Add(pref.Attributes.name, widget);

							// Cells fill left to right. With 3 columns and 2 rows, the seventh
							// preview (count 6) lands on row 2, which does not exist yet.
							int rowIndex = m_previewGridCellCount / m_previewGrid.NumColumns;
							if(rowIndex >= m_previewGrid.NumRows)
							{
								// Growing the grid adds a row, sets the grid height to one row
								// height times the new row count, and enlarges this gadget by one
								// row. It then pins this gadget's grid row to the new absolute
								// height so the extra row is shown.
								m_previewGrid.InsertRow(rowIndex, new GridLayout(rowLayout));

								m_previewGrid.Height = new GUIMeasurement(rowLayout.ToPixels(this) * (rowIndex + 1), rowLayout.mode);

								base.Height = GUIMeasurement.NativePixels(base.Height.value + rowLayout.ToPixels(this));

								base.GridRowLayout[gridLocation.y] = new GridLayout(m_previewGrid.Height.ToPixels(this), eGridLayoutMode.eGLM_Absolute);
							}

							m_previewGrid.AddChildGadget(widget, rowIndex, m_previewGridCellCount % m_previewGrid.NumColumns);
							m_previewGridCellCount++;
						}

						widget.AddProperty(gameOption.Key as GMOptionsAdapter, pref.Attributes.GetMethod, pref.Attributes.full_name, m_previewGrid.RowSpacing.ToPixels(this));
					}
				}
			}
		}

		private void InitialisePreviewMasks()
		{
			m_previewMaskList = base.FindGadget<ComboBox>("mask_list", true);
			m_previewMaskList.RemoveAllItems();

			m_previewMaskList.OnValueChanged.DoEveryTime(OnMaskPreviewValueChanged);

			// Each item's caption is a localisation key and its Tag is a mask style name. The
			// "none" item's empty tag is not added to m_maskStyles, so choosing it leaves every
			// mask hidden.
			AddItemToMaskList("preferences_android_genadaptive_mask_none", "");
			AddItemToMaskList("preferences_android_genadaptive_mask_square", "android_adaptive_mask_square");
			AddItemToMaskList("preferences_android_genadaptive_mask_circle", "android_adaptive_mask_circle");
			AddItemToMaskList("preferences_android_genadaptive_mask_roundedsquare", "android_adaptive_mask_roundedsquare");
			AddItemToMaskList("preferences_android_genadaptive_mask_squircle", "android_adaptive_mask_squircle");
            AddItemToMaskList("preferences_android_genadaptive_mask_teardrop", "android_adaptive_mask_teardrop");

        }

		private void AddItemToMaskList(string _localisedCaption, string _tag)
		{
			Label maskListItem = new Label();
			maskListItem.LocalisationCaption = _localisedCaption;
			maskListItem.Tag = _tag;
			m_previewMaskList.AddItem(maskListItem);
			if(!string.IsNullOrEmpty(_tag))
			{
				m_maskStyles.Add(_tag);
			}
		}

		/// <summary>
		/// The combo box value is passed straight on as a mask name, which each preview matches
		/// against its mask style keys.
		/// </summary>
		private void OnMaskPreviewValueChanged(string _value)
		{
			foreach(MultiLayerImagePreview widget in m_previewWidgets.Values)
			{
				widget.UpdateMask(_value);
			}
		}

		#region Input UI
		private void LayoutCreatedCallback()
		{
			InitialiseLayout();
		}

		private void InitialiseImageData(ImageGenerationComponent _imgData)
		{
			_imgData.FileInput.SetFilterType("FileFilters_ImageFiles", ImageFile.GetExtensionFilter());

			//Attach OSDND event to the important widgets that are used whilst drag and dragging (so we always receive an event)
			_imgData.FileInput.TextBox.OnOSDnd.DoEveryTime((_type, _mx, _my, _files) => OnFileInputOSDNDEvent(_imgData.FileInput, _type, _mx, _my, _files));
			_imgData.FileInput.BrowseButton.OnOSDnd.DoEveryTime((_type, _mx, _my, _files) => OnFileInputOSDNDEvent(_imgData.FileInput, _type, _mx, _my, _files));
		}

		private void OnFileInputOSDNDEvent(FileInputGadget _fileInput, global::Core.CoreOS.System.eOSDndEventType _type, float _mousex, float _mousey, IReadOnlyList<string> _filenames)
		{
			// Only drop events carrying at least one file are handled; other drag events are
			// ignored.
			if((_type == global::Core.CoreOS.System.eOSDndEventType.drop) && (_filenames != null) && (_filenames.Count > 0))
			{
				string[] extensions = ImageFile.GetExtensionFilter().Split(new char[] { ';' });

				// Remove the asteriascs from the extensions
				for(int i = 0; i < extensions.Length; ++i)
				{
					// Turns filter entries such as "*.png" into ".png" for the EndsWith test,
					// which is case-sensitive.
					extensions[i] = extensions[i].Replace("*", "");
				}

				// Find the first file that is a valid image type
				foreach(string filechoice in _filenames)
				{
					foreach(string extension in extensions)
					{
						// The first dropped file matching any extension wins, and later files are
						// ignored.
						if(filechoice.EndsWith(extension))
						{
							_fileInput.UpdateValue(filechoice);
							return;
						}
					}
				}
			}
		}

		#endregion
		#region Input Logic
		private void OnGenerateButtonClicked()
		{
			bool bAnyValidImages = false;

			foreach(ImageGenerationComponent imageData in m_imageGenerationData)
			{
				// Uses |= instead of || so that every component tries to load, even after one has
				// already succeeded.
				bAnyValidImages |= imageData.TryLoadImage();
			}

			if(!bAnyValidImages)
			{
				// Closes an open warning first, so repeated clicks leave at most one warning
				// dialog.
				if((m_warning != null) && !m_warning.Destroyed)
				{
					m_warning.Close(eWindowCloseReason.eWCR_NoReason);
				}

				m_warning = MessageDialog.ShowWarning("PlatformImage_NoFileSelectedTitle", "PlatformImage_NoFileSelectedMessage");
				return;
			}

			// Refreshing stays paused until Tick sees no component still Processing.
			GameOptionsDialog.PauseRefreshing = true;
		}
		#endregion
		#region Result

		private void ApplySettings()
		{
		}

		public object GetSettings()
		{
			// Always reports true, and UpdateValue does no work, because results are written by
			// the image processors.
			return true;
		}

		public void UpdateValue(Preference _pref)
		{
			ApplySettings();
		}
		#endregion
		#region Tick
		public void Tick()
		{
			// Destroy sets the list to null, so ticks arriving after destruction do nothing.
			if(m_imageGenerationData == null)
			{
				return;
			}

			// An Idle component is ignored. The refresh runs once no component is Processing
			// and at least one has Finished.
			bool bProcessFinished = true;
			bool bAnyFinished = false;

			foreach(ImageGenerationComponent data in m_imageGenerationData)
			{
				if(data != null)
				{
					// Each component's processor dispatches completed requests before its status
					// is read in this pass.
					data.Tick();

					if(data.Status == ImageGenerationComponent.ProgressStatus.Processing)
					{
						bProcessFinished = false;
					}
					else if(data.Status == ImageGenerationComponent.ProgressStatus.Finished)
					{
						bAnyFinished = true;
					}
				}
			}

			if(bProcessFinished && bAnyFinished)
			{
				GameOptionsDialog.PauseRefreshing = false;

				Command.execute("refresh_all_options");
			}
		}
		#endregion

		public override void Destroy()
		{
			base.Destroy();

			if(m_imageGenerationData != null)
			{
				m_imageGenerationData.Clear();
				m_imageGenerationData = null;
			}

			// Removes the ide_tick command registered in Initialise, using the id stored then.
			Command.remove(tick_id);
		}

		#region Image Generation Component
		class ImageGenerationComponent
		{
			public enum ProgressStatus
			{
				Idle,
				Processing,
				Finished
			}

			/// <summary>
			/// Starts as Idle (the enum default). TryLoadImage sets Processing, and
			/// PostCompleteGenerationStrategy sets Finished.
			/// </summary>
			public ProgressStatus Status;

			private FileInputGadget m_fileInput;
			public FileInputGadget FileInput
			{
				get { return m_fileInput; }
				set
				{
					m_fileInput = value;
					m_fileInput.OnValueChanged.DoEveryTime(OnFileInputPathSet);
				}
			}

			public string FileInputId { get; set; }

			private ImageRef m_imageRef;
			public ImageRef ImageRef
			{
				get { return m_imageRef; }
			}

			public string PropertyNamespace { get; set; }

			public string SourceFileName { get; set; }

			public bool IsActive
			{
				// A component takes part in generation only after a path has been chosen.
				get { return !string.IsNullOrEmpty(SourceFileName); }
			}

			public bool IsLoading
			{
				get { return (m_imageRef != null) && !m_imageRef.IsLoaded; }
			}

			public bool IsLoaded
			{
				get { return (m_imageRef != null) && m_imageRef.IsLoaded; }
			}

			PlatformImageProcessor imageProcessor = new PlatformImageProcessor();
			
			public ImageGenerationComponent()
			{
				// The processor is set up here with its progress and completion callbacks, before
				// any request is queued.
				imageProcessor.InitializeAsyncQueue();
				imageProcessor.OnPostProgressStrategy = OnPostProgress;
				imageProcessor.OnPostCompleteGenerationStrategy = PostCompleteGenerationStrategy;
			}

			/// <summary>
			/// Finalizer: disposes the processor and drops any image reference still held when
			/// generation never completed.
			/// </summary>
			~ImageGenerationComponent()
			{
				imageProcessor.Dispose();
				if(m_imageRef != null)
				{
					m_imageRef.DecRefCount();
					m_imageRef = null;
				}
			}

			private void OnFileInputPathSet(string _filePath)
			{
				SourceFileName = _filePath;
			}

			/// <summary>
			/// Returns false without side effects if no file is chosen. Otherwise it either
			/// processes an already loaded image at once or defers processing to a one-shot load
			/// callback. In both cases it takes a reference count that
			/// PostCompleteGenerationStrategy releases.
			/// </summary>
			public bool TryLoadImage()
			{
				if(!IsActive)
				{
					return false;
				}

				m_imageRef = ImageManager.Load(SourceFileName, false);

				if(m_imageRef.IsLoaded)
				{
					m_imageRef.IncRefCount();
					OnImageRefLoaded();
				}
				else
				{
					m_imageRef.OnLoadResult.DoOnce(
						(_sender, _bSuccess, _bManualUpdate, _dirtyRect) =>
						{
							// A failed load calls CompleteGeneration on the processor instead of
							// queuing requests.
							if(_bSuccess && IsLoaded)
							{
								OnImageRefLoaded();
							}
							else
							{
								//Error path, where the image was not able to load
								imageProcessor.CompleteGeneration();
							}
						});

					m_imageRef.IncRefCount();
				}

				// Input stays blocked and the progress bar open until
				// PostCompleteGenerationStrategy unblocks and completes them.
				SolbeTec.IDE.BlockInput();
				SolbeTec.IDE.UpdateProgressBar("Process", 0.0f, true);
				Status = ProgressStatus.Processing;
				return true;
			}

			private void OnImageRefLoaded()
			{
				Colour regularMaskColour = new Colour(0x00000000);

				ImageFile src = null;

				try
				{
					if(m_imageRef != null)
					{
						// Wraps the loaded raw pixels in an ImageFile; a parse failure logs the
						// exception and calls CompleteGeneration.
						src = new ImageFile(m_imageRef.width, m_imageRef.height, m_imageRef.Raw);
					}
				}
				catch(Exception e)
				{
					Log.WriteLine((eLog)(-1), e.ToString());
					//Error path, where the image was not able to parse into a ImageFile container
					imageProcessor.CompleteGeneration();
					return;
				}

				var options = ProjectInfo.Current.adapter<GMProjectAdapter>().GetLicensedOptions();
				TextureRef src_texture = TextureManager.CreateUncached(m_imageRef);

				// Requests are grouped first by target size (x, y), then by image format.
				Dictionary<SolbeTec.Core.Utils.ipoint, Dictionary<ImageFormat, List<OptionInfo>>> imageProperties = new Dictionary<ipoint, Dictionary<ImageFormat, List<OptionInfo>>>();

				foreach(var option in options)
				{
					var gameOptions = option.adapter<GMOptionsAdapter>().GetGameOptions();

					if(gameOptions.Count == 0)
					{
						continue;
					}

					//Assume that there is only one configuration
					var gameOption = gameOptions[0];

					foreach(var pref in gameOption.Value)
					{
						var attribute = pref.Attributes;

						if(attribute != null)
						{
							// Only image-type preferences with a setter and a full name containing
							// this component's namespace become targets.
							if(attribute.GadgetType == Core.Utils.Preferences.ePrefType.Image)
							{
								if(attribute.SetMethod != null && attribute.full_name.Contains(PropertyNamespace))
								{
									//Properties of the req itself
									int x = -1;
									int y = -1;

									//Properties of the texture holding the image in the game
									string pathRoot = "";
									string defaultFilePath = "";
									bool bApplyMask = false;

									// Reads the target size, output path root, default file path
									// and mask flag from the preference attribute.
									ImageProcessorHelpers.ProcessOptionParams(attribute, out x, out y, out pathRoot, out defaultFilePath, out bApplyMask);

									// Preferences without a path root are skipped. Internal
									// developers get a warning naming the preference.
									if(!string.IsNullOrEmpty(pathRoot))
									{
										ImageProcessorHelpers.ProcessOption(gameOptions[0].Key as ResourceAdapter, pref, pathRoot, x, y, src.Width, src.Height, bApplyMask, imageProperties);
									}
									else
									{
										if(IDE.CurrentUser.InternalDeveloper)
										{
											IDE.FatalErrorWarning("PlatformImageGeneratorModule - default location not set for " + pref.name);
										}
									}
								}
							}
						}
					}
				}

				int fileDimX = src.Width;
				int fileDimY = src.Height;

				//iOS No longer requires a 1024x1024 image, thus we just want to generate from the source image
				imageProcessor.ProcessRequests(imageProperties, src, src_texture, fileDimX, fileDimY, eImageGenerationType.CropToFit, regularMaskColour);

				if(src_texture != null)
				{
					// The uncached texture is disposed right after the requests are handed to the
					// processor.
					src_texture.Dispose();
				}

				// Loading is done, so the bar moves to 0.2; OnPostProgress then reports the
				// processor's relative progress.
				IDE.UpdateProgressBar("Process", 0.2f, true);
			}

			/// <summary>
			/// This will occur when the all requests have been fulfilled
			/// </summary>
			private void PostCompleteGenerationStrategy()
			{
				IDE.UnblockInput();
				IDE.CompleteProgressBar("Process");
				Status = ProgressStatus.Finished;
				// Saves the project once all of this component's requests are fulfilled, then
				// releases the image reference taken in TryLoadImage.
				IDE.SaveProjectIncremental();

				if(m_imageRef != null)
				{
					m_imageRef.DecRefCount();
					m_imageRef = null;
				}
			}

			private void OnPostProgress()
			{
				IDE.UpdateProgressBar("Process", imageProcessor.RelativeProgress, true);
			}

			public void Tick()
			{
				imageProcessor.DispatchCompletedRequests();
			}
		}
		#endregion
		#region Multilayer Image Preview
		/// <summary>
		/// Scroll panel showing a label, one image per property layer at priority 0, and mask
		/// overlays at priority 2, all sized to fit below the label.
		/// </summary>
		class MultiLayerImagePreview : ScrollPanel
		{
			struct PropertyData
			{
				public GMOptionsAdapter Options;
				public MethodInfo Getter;
				public string FullName;
				public Image ImageObject;
			}

			/// <summary>
			/// One entry per AddProperty call, each pairing an options adapter and getter with the
			/// image showing its current value.
			/// </summary>
			private List<PropertyData> m_properties;
			private string m_propertyName;
			private string m_labelString;

			private Label m_label;
			private Dictionary<string, Image> m_maskImages;

			public MultiLayerImagePreview(string propertyName, string label, float maxHeight, List<string> maskStyles)
			{
				m_propertyName = propertyName;
				m_labelString = label;

				m_properties = new List<PropertyData>();

				base.ScrollPanelFlags = eScrollPanelFlags.None;
				base.Height = GUIMeasurement.DpiPixels(maxHeight);

				InitialiseWidget(maskStyles);
			}

			private void InitialiseWidget(List<string> maskStyles)
			{
				m_label = new Label();
				AddChildGadget(m_label, -1);

				m_label.LocalisationCaption = m_labelString;
				m_label.StyleName = "settings_multilayer_icon_preview_label";

				const int MASK_PRIORITY = 2;
				m_maskImages = new Dictionary<string, Image>();

				foreach(var maskStyle in maskStyles)
				{
					Image maskImage = new Image();
					// Masks are added at priority 2, above the property images at priority 0.
					AddChildGadget(maskImage, MASK_PRIORITY);

					maskImage.StyleName = maskStyle;

					// This should stop it from being rendered by ImagePreview
					maskImage.RequestDisabled = true;

					// Loads the mask graphic from the path its style gives the gadget, and shows
					// frame 0.
					ImageRef imageRef = new SolbeTec.Core.Utils.ImageRef(maskImage.ImagePath);
					imageRef.Load(imageRef.filename);

					maskImage.SetFrame(imageRef, 0, null);
					maskImage.FrameIndex = 0;

					ResizeImageInContainer(maskImage);

					m_maskImages.Add(maskStyle, maskImage);
				}

				// Set to none by default
				UpdateMask("");
			}

			public void OnModelPropertyChanged(object _sender, string _propertyName)
			{
				GMOptionsBase _options = _sender as GMOptionsBase;

				foreach(var option in m_properties)
				{
					// Every entry whose adapter matches the sender is refreshed, whichever
					// property name was reported.
					if(option.Options == _options.adapter<GMOptionsAdapter>())
					{
						//Update the widget that just changed
						if(option.ImageObject != null && !option.ImageObject.Destroyed)
						{
							option.ImageObject.ImagePath = GetPropertyValue(option);
						}
					}
				}
			}

			public void AddProperty(GMOptionsAdapter _optionsAdapter, MethodInfo _getter, string _fullName, float _verticalSpacing)
			{
				PropertyData newProperty = new PropertyData()
				{
					Options = _optionsAdapter,
					Getter = _getter,
					FullName = _fullName,
				};

				newProperty.ImageObject = new SolbeTec.GUI.Gadgets.Image();
				newProperty.ImageObject.ImagePath = GetPropertyValue(newProperty);

				ResizeImageInContainer(newProperty.ImageObject);

				AddChildGadget(newProperty.ImageObject, 0);
				// Watches the property by its getter name without the "get_" prefix: for example,
				// "get_icon" becomes "icon".
				_optionsAdapter.StartWatchingForChange(OnModelPropertyChanged, _getter.Name.Replace("get_", ""));

				m_properties.Add(newProperty);
			}

			private string GetPropertyValue(PropertyData _data)
			{
				// Invokes the getter by reflection on the options adapter; a non-string result
				// becomes null.
				return _data.Getter.Invoke(_data.Options, null) as string;
			}

			private void ResizeImageInContainer(Image _img)
			{
				_img.ImageFlags = (Gadgets.eImageFlags.Loop | Gadgets.eImageFlags.Preserve_Aspect | Gadgets.eImageFlags.Keep_Aspect);

				_img.Left = GUIMeasurement.NativePixels(0);

				const float yOffset = 6;
				// Places the image 6 pixels below the label. For example, with a 120-pixel panel
				// and a 20-pixel label, the image is 94 high and as wide as the panel.
				_img.Top = new GUIMeasurement(m_label.Height.ToPixels(m_label) + yOffset, m_label.Height.mode);

				_img.Width = Width;
				_img.MaxWidth = _img.Width;

				_img.Height = GUIMeasurement.DpiPixels(Height.value - m_label.Height.ToPixels(m_label) - yOffset);
				_img.MaxHeight = _img.Height;
			}

			public void UpdateMask(string _maskName)
			{
				// Hides every mask, then shows only the one named; an unknown or empty name leaves
				// all masks hidden.
				foreach(Image maskImage in m_maskImages.Values)
				{
					maskImage.RequestDisabled = true;
				}

				if(m_maskImages.ContainsKey(_maskName))
				{
					m_maskImages[_maskName].RequestDisabled = false;
				}
			}
		}
		#endregion
	}
}

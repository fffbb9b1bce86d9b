/*
 * Lets the user pick one source image and one source icon, then writes every platform image that
 * the licensed project options ask for. A single window is shared through the static
 * ms_rootWindow, so a second instance only focuses it and deactivates itself. On Generate, each
 * qualifying image-path option is sorted into buckets keyed by target size and then by format, and
 * each bucket set is handed to PlatformImageProcessor. That processor reports progress and
 * completion through the two strategy delegates and is pumped by Tick. ImageGenerationOperation is
 * one queued request: Execute encodes its image once per format on a worker task, and
 * ResultOperation hands the bytes and the option lists to its callback.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec;
using SolbeTec.Resources;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;

using SolbeTec.Plugins.PlatformImages;

using Core.CoreOS.System;
using CorePlugins.Attributes;
using System.Threading.Tasks;
using System.Linq;

namespace SolbeTec.Plugins.PlatformImages;

#region Image Generation
/// <summary>
/// Module holding the generator's window, its gadgets and the loaded source data; input stays
/// blocked between a Generate click and the completion strategy.
/// </summary>
[Module("Platform Image Generator", "Deals with generating all the various platform images from one source image")]
public class PlatformImageGeneratorModule : IProvideIDE, IDisposable, IShortcutContext
{
	/// <summary>
	/// Owns the async queue and the request counters; its m_totalCount drives Generating, and its
	/// callbacks are assigned in InitializeDependencies.
	/// </summary>
	private PlatformImageProcessor imageProcessor = new();

	//-------------------------------------------------------------------------
	#region Properties and Variables
	private bool m_disposed;
	private ModulePackage m_ide;
	/// <summary>
	/// Static, so every module instance sees the same window; Initialise uses it to decide whether
	/// to build a new window or focus the existing one.
	/// </summary>
	private static Window ms_rootWindow;
	private Image m_imagepreview;
	private ColourSelectButton m_imagecolour;
	private ComboBox m_imageGenerationType;
	private Image m_iconpreview;
	private ColourSelectButton m_iconcolour;
	private ComboBox m_iconGenerationType;
	/// <summary>
	/// Built from the loaded file's pixels; generation needs both the ImageFile and this ref to be
	/// non-null.
	/// </summary>
	private ImageRef m_imageRef;
	private ImageRef m_iconRef;
	/// <summary>
	/// At most one warning dialog is tracked; a new warning destroys the previous one first.
	/// </summary>
	private MessageDialog m_warning;
	private ImageFile m_imageData;
	private ImageFile m_iconData;

	public ModulePackage Package => m_ide;
	/// <summary>
	/// True while the processor still has requests counted, which stops a second Generate click
	/// from starting an overlapping run.
	/// </summary>
	private bool Generating => imageProcessor.m_totalCount > 0;
	
	#endregion
	#region Initialise
	//-------------------------------------------------------------------------
	public void Initialise(ModulePackage _ide)
	{
		// Set Up Dependencies
		InitializeDependencies();

		// Must be set before CreateWindow, which reads m_ide.WindowManager.
		m_ide = _ide;
		if (ms_rootWindow == null)
		{
			// If the layout can't be built, Shutdown deactivates the module; the async queue is
			// initialised after either outcome.
			if (!CreateWindow())
				Shutdown();
			imageProcessor.InitializeAsyncQueue();
		}
		else
		{
			// The window already exists from another instance, so focus it and deactivate this
			// instance rather than open a duplicate.
			_ide.WindowManager.SetFocus(ms_rootWindow, true, false, false);
			PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
		}
	}

	//-------------------------------------------------------------------------
	private void InitializeDependencies()
	{
		// Strategies are wired before any window exists, so the processor can always report back
		// to this module.
		imageProcessor.OnPostProgressStrategy = PostProgressStrategy;
		imageProcessor.OnPostCompleteGenerationStrategy = PostCompleteGenerationStrategy;
	}

	//-------------------------------------------------------------------------
	private bool CreateWindow()
	{
		// The first element of the layout must be a Window; anything else makes CreateWindow
		// return false.
		var layout = m_ide.WindowManager.CreateLayout("PlatformImageGeneration");
		if (layout != null && layout.Count > 0)
		{
			ms_rootWindow = layout[0] as Window;
			if (ms_rootWindow != null)
			{
				// Both handlers null ms_rootWindow and call Shutdown; Shutdown removes them before
				// closing, so they don't fire twice.
				ms_rootWindow.OnCloseBegin.DoEveryTime(ImageGeneration_OnWindowCloseBegin);
				ms_rootWindow.OnDestroyed.DoEveryTime(ImageGeneration_OnWindowDestroyed);

				//-------- grab the gadgets
				var generate = ms_rootWindow.FindGadget<SolbeTec.GUI.Gadgets.Button>("generate_button");
				// Gadgets may be absent from the layout; InitialiseGadgets null-checks what it is
				// given.
				var imagepicker = ms_rootWindow.FindGadget<FileInputGadget>("image_file_path");
				var iconpicker = ms_rootWindow.FindGadget<FileInputGadget>("icon_file_path");

				// find the image preview
				m_imagepreview = ms_rootWindow.FindGadget<Image>("image_preview");
				m_imagecolour = ms_rootWindow.FindGadget<ColourSelectButton>("border_colour");
				m_imageGenerationType = ms_rootWindow.FindGadget<ComboBox>("image_options");

				// find the icon preview
				m_iconpreview = ms_rootWindow.FindGadget<Image>("icon_preview");
				m_iconcolour = ms_rootWindow.FindGadget<ColourSelectButton>("icon_border_colour");
				m_iconGenerationType = ms_rootWindow.FindGadget<ComboBox>("icon_options");

				//-------- set the callbacks
				if (generate != null)
					generate.OnButtonClick.DoEveryTime(ImageGeneration_GenerateImages);

				// The image and icon pairs get identical wiring; the preview passed in later tells
				// ImageGeneration_SetImagePath which fields to fill.
				InitialiseGadgets(imagepicker, m_imagepreview, m_imageGenerationType);
				InitialiseGadgets(iconpicker, m_iconpreview, m_iconGenerationType);

				m_ide.WindowManager.AddWindow(ms_rootWindow, false, false);
				m_ide.WindowManager.SetFocus(ms_rootWindow, true, false, false);
				return true;
			}
		}
		return false;
	}

	//-------------------------------------------------------------------------
	private void InitialiseGadgets(FileInputGadget _fileinput, Image _preview, ComboBox _generationType)
    {
		if (_fileinput != null)
		{
			_fileinput.SetFilterType("FileFilters_ImageFiles", ImageFile.GetExtensionFilter());
			// The lambda captures the preview and the picker, so one handler serves both the image
			// row and the icon row.
			_fileinput.OnValueChanged.DoEveryTime((string _filepath) => ImageGeneration_SetImagePath(_preview, _filepath, _fileinput));
			_fileinput.TextBox.OnOSDnd.DoEveryTime((_type, _mx, _my, _files) => ImageGeneration_OnOSDNDEvent(_fileinput, _type, _mx, _my, _files));
			_fileinput.BrowseButton.OnOSDnd.DoEveryTime((_type, _mx, _my, _files) => ImageGeneration_OnOSDNDEvent(_fileinput, _type, _mx, _my, _files));

			if (_preview != null)
			{
				// A left click on the preview opens the picker's browse dialog.
				_preview.OnMouseDown.DoEveryTime((_mx, _my, _buttons) =>
				{
					if ((_buttons & eMouseButtons.Left) != 0)
						_fileinput.Browse();
				});
				_preview.OnOSDnd.DoEveryTime((_type, _mx, _my, _files) => ImageGeneration_OnOSDNDEvent(_fileinput, _type, _mx, _my, _files));
			}
		}

		if (_generationType != null)
		{
			// Items come from the enum names and default to KeepAspectRatio;
			// ImageGeneration_ImageLoaded turns the chosen text back into the enum with
			// Enum.Parse, so item text must match an enum name.
			_generationType.SelectionListBox.AddEnumList(typeof(eImageGenerationType));
			_generationType.ValueFromString(eImageGenerationType.KeepAspectRatio.ToString());
		}
	}

	//-------------------------------------------------------------------------
	private void ImageGeneration_OnWindowCloseBegin()
    {
		// Clearing the field before Shutdown makes Shutdown skip removing handlers and closing the
		// already-closing window, leaving only the warning cleanup and deactivation.
		if (ms_rootWindow != null)
		{
			ms_rootWindow = null;
			Shutdown();
		}
    }

	//-------------------------------------------------------------------------
	private void ImageGeneration_OnOSDNDEvent(FileInputGadget _fileInput, eOSDndEventType _type, float _mousex, float _mousey, IReadOnlyList<string> _filenames)
	{
		// accept any incoming image files
		if (_type == eOSDndEventType.FilesDropped)
		{
			if (_filenames != null && _filenames.Count > 0)
			{
				// The filter is split on ';' and the asterisks are stripped, so an entry such as
				// "*.png" becomes ".png" for a suffix test.
				var extensionFilter = ImageFile.GetExtensionFilter().Split(';');

				// remove the wildcards
				for (var i = 0; i < extensionFilter.Length; i++)
					extensionFilter[i] = extensionFilter[i].Replace("*", "");

				foreach (var filename in _filenames)
				{
					foreach (string extension in extensionFilter)
					{
						// EndsWith with a plain string is case-sensitive, so "PIC.PNG" does not
						// match ".png".
						if (filename.EndsWith(extension))
						{
							_fileInput.UpdateValue(filename);
							// The first dropped file with a known extension wins, and any later
							// files are ignored.
							return;
						}
					}
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	private void ImageGeneration_OnWindowDestroyed(GUIBase _sender)
	{
		// Only this module's own root window triggers shutdown.
		if (_sender == ms_rootWindow)
		{
			ms_rootWindow = null;
			Shutdown();
		}
	}

	//-------------------------------------------------------------------------
	private void ImageGeneration_SetImagePath(Image _image, string _filepath, FileInputGadget _fileInputGadget)
	{
		if (_image != null)
		{
			if (!string.IsNullOrEmpty(_filepath))
			{
				// A null result means the file couldn't be read as an image.
				ImageFile result = ImageFile.FromFilename(_filepath);

				if (result == null)
				{
					(m_warning as GUIStyle)?.Destroy(); 
					// The previous warning is destroyed first so only one warning dialog is open.
					m_warning = MessageDialog.ShowWarning(
								"TelvoTia_UnknownFileFormat",
								"TelvoTia_UnknownFileFormat_Detail",
								new[] { _filepath },
								delayed: true
								);

					if(m_warning != null)
						m_warning.OnDestroyed.DoEveryTime((GUIBase _g) =>
						{
							if (_g == m_warning)
								m_warning = null;
						});

					// The rejected path is cleared from the picker; execution continues, so the
					// preview and the stored data become null below.
					_fileInputGadget.UpdateValue(null);
				}

				// check we got one!
				ImageRef imgref = null;
				if (result != null)
					imgref = new ImageRef(result.Width, result.Height, result.GetPixelsUint(idx: 0), canUnlock: true);
				// A null ref clears the preview when loading failed.
				_image.SetFrame(imgref, 0);

				// tas needed for later generation
				if (_image == m_imagepreview)
				{
					// Data and ref are replaced together, so a failed load leaves both null and
					// the image is treated as missing.
					m_imageData = result;
					m_imageRef = imgref;
				}
				else if (_image == m_iconpreview)
				{
					m_iconData = result;
					m_iconRef = imgref;
				}
			}
		}
	}
	#endregion
	#region Image Generation
	//-------------------------------------------------------------------------
	private void ImageGeneration_GenerateImages()
	{
		// Needs the image preview gadget and no run already in progress.
		if (m_imagepreview != null && !Generating)
		{
			bool hasImage = m_imageData != null && m_imageRef != null;
			bool hasIcon = m_iconData != null && m_iconRef != null;
			if (hasImage || hasIcon)
			{
				// Input stays blocked until PostCompleteGenerationStrategy unblocks it.
				IDE.BlockInput();
				m_ide.WindowManager.UpdateProgressBar("Process", 0.0f, true);

				// Runs on this thread; it only queues the work, and the encoding finishes later
				// through the processor.
				ImageGeneration_ImageLoaded();
			}
			else
			{
				(m_warning as GUIStyle)?.Destroy();
				m_warning = MessageDialog.ShowWarning(
					"PlatformImage_NoFileSelectedTitle",
					"PlatformImage_NoFileSelectedMessage",
					delayed: true
					);

				if (m_warning != null)
					m_warning.OnDestroyed.DoEveryTime((GUIBase _g) =>
					{
						if (_g == m_warning)
							m_warning = null;
					});
			}
		}
	}

	//-------------------------------------------------------------------------
	private void ImageGeneration_ImageLoaded()
	{
		// Make a local copy as they don't check the image again
		ImageFile imageData = m_imageData;
		// Local copies keep this run's sources fixed even if the user picks a new file while
		// requests are pending.
		ImageFile iconData = m_iconData;

		// Time to get the options
		var optionslist = ProjectInfo.Current.adapter<GMProjectAdapter>().GetLicensedOptions();

		// Black is used when the colour gadget is missing.
		Colour backgroundcolour = (m_imagecolour != null) ? m_imagecolour.SelectedColour : Colour.Black;
		Colour iconbackgroundcolour = (m_iconcolour != null) ? m_iconcolour.SelectedColour : Colour.Black;
		eImageGenerationType imageGenerationType = (eImageGenerationType)Enum.Parse(typeof(eImageGenerationType), m_imageGenerationType.ValueToString());
		eImageGenerationType iconGenerationType = (eImageGenerationType)Enum.Parse(typeof(eImageGenerationType), m_iconGenerationType.ValueToString());	

		// Uncached textures for the processor; they are disposed once both ProcessRequests calls
		// return.
		TextureRef inputImageRef = m_imageRef != null ? TextureManager.CreateUncached(m_imageRef, RendererTextureFlags.None) : null;
		TextureRef inputIconRef	 = m_iconRef != null ? TextureManager.CreateUncached(m_iconRef, RendererTextureFlags.None) : null;

		bool validImage = imageData != null;
		bool validIcon = iconData != null;

		// A missing source gives 0 by 0; options needing it are skipped below.
		int imageW = validImage ? imageData.Width : 0;
		int imageH = validImage ? imageData.Height : 0;
		int iconW = validIcon ? iconData.Width : 0;
		int iconH = validIcon ? iconData.Height : 0;

		// Process the options
		Dictionary<ipoint, Dictionary<ImageFormat, List<OptionInfo>>> locationData = new();
		Dictionary<ipoint, Dictionary<ImageFormat, List<OptionInfo>>> iconLocationData = new();
		// Only the first game-options group of each licensed platform is scanned, and its key is
		// the adapter that all its setters are invoked on.
		foreach (GMOptionsBase platform in optionslist)
		{	
			var gameoptions = platform.adapter<GMOptionsAdapter>().GetGameOptions();
			if (gameoptions.Count > 0)
			{
				var adapter = gameoptions[0].Key;
				foreach (Preference option in gameoptions[0].Value)
				{
					Prefs attributes = option.Attributes;
					if (attributes.full_name == "game.iOS.Images.background_colour" ||
						attributes.full_name == "game.Android.Images.background_colour" ||
						attributes.full_name == "game.Amazon Fire.Images.background_colour")
					{
						// The chosen border colour is written into the iOS, Android and Amazon
						// Fire settings, so the project records the colour used.
						attributes.SetMethod.Invoke(adapter, new object[] { backgroundcolour });
					}
					else if (attributes.full_name == "game.iOS.Images.launchscreen_fill" ||
						attributes.full_name == "game.Android.Images.launchscreen_fill" ||
						attributes.full_name == "game.Amazon Fire.Images.launchscreen_fill")
					{
						// The launch-screen fill setting stores the image generation type as its
						// integer value.
						attributes.SetMethod.Invoke(adapter, new object[] { (int)imageGenerationType });
					}

					if (ShouldProcessOption(attributes))
					{
						int width, height;
						string location, imageType;
						bool noAlpha;
						ImageProcessorHelpers.ProcessOptionParams(attributes, out width, out height, out location, out imageType, out noAlpha);
						// An empty location means parameter 2 was missing or not a string;
						// internal developers get a warning, and the option is skipped.
						if(string.IsNullOrEmpty(location))
                        {
							if(IDE.CurrentUser.InternalDeveloper)
								IDE.FatalErrorWarning("PlatformImageGeneratorModule - default location not set for " + option.name);
							continue;
						}

						// Parameter 5 equal to "icon" in any case routes the option to the icon
						// source and bucket; any other type uses the main image, and the option is
						// only queued if that source loaded.
						bool processIcon = imageType.ToLower() == "icon";
						if (processIcon && validIcon || !processIcon && validImage)
						{
							int imageSourceWidth = processIcon ? iconW : imageW;
							int imageSourceHeight = processIcon ? iconH : imageH;
							var locationDataForSize = processIcon ? iconLocationData : locationData;
							// For example, an .ico target with no size and a 512 by 512 icon
							// source lands in the 256 by 256 ICO bucket of iconLocationData.
							ImageProcessorHelpers.ProcessOption(adapter as ResourceAdapter, option, location, width, height, imageSourceWidth, imageSourceHeight, noAlpha, locationDataForSize);
						}
					}
				}
			}
		}

		// Process Requests
		imageProcessor.ProcessRequests(locationData, imageData, inputImageRef, imageW, imageH, imageGenerationType, backgroundcolour);
		// The icon buckets are processed separately, with the icon's own source, generation type
		// and background colour.
		imageProcessor.ProcessRequests(iconLocationData, iconData, inputIconRef, iconW, iconH, iconGenerationType, iconbackgroundcolour);

		// This was a temporary binding made on the GpuContext, so it needs clearing
		inputImageRef?.Dispose();
		// Disposed only after both ProcessRequests calls have used the textures.
		inputIconRef?.Dispose();

		// Progress the bar by 20%: Image Load Progress
		m_ide.WindowManager.UpdateProgressBar("Process", 0.2f, true);
	}

	//-------------------------------------------------------------------------
	private bool ShouldProcessOption(Prefs _optionAttributes)
    {
		// Only image-path options with a setter can receive a generated file.
		if(_optionAttributes != null && _optionAttributes.SetMethod != null && (_optionAttributes.GadgetType == ePrefType.image_path))
		{
			// If its marked as being in a project module and that environment is disabled, avoid it
			if(_optionAttributes.parameters == null || _optionAttributes.parameters.Count() < 8 || (bool)_optionAttributes.parameters[7] == true)
			{
				ExclusionInfo exclusionInfo = _optionAttributes.Exclusion;
				// An option with no exclusion is always allowed; otherwise the current user must
				// have that feature on that platform.
				return exclusionInfo == null || IDE.CurrentUser.IsFeatureAllowed(exclusionInfo.Feature, exclusionInfo.Platform);
			}
		}
		return false;
    }

	//-------------------------------------------------------------------------
	private void PostCompleteGenerationStrategy()
	{
		// Pairs with the BlockInput in ImageGeneration_GenerateImages.
		IDE.UnblockInput();

		// resave the project, it should be ok to just do this as the images have been saved to file already
		IDE.SaveProjectIncremental();

		// Complete the progression (but not fill the bar, we're using it for the bulk of the progression)
		m_ide.WindowManager.CompleteProgressBar("Process");
	}

	//-------------------------------------------------------------------------
	private void PostProgressStrategy()
    {
		// Map the progress from 0.2f to 1.0f as the rest of the progress hit 0.2
		m_ide.WindowManager.UpdateProgressBar("Process", imageProcessor.RelativeProgress, true);
	}
	#endregion
	#region Functions and Exposed Stuff
	//-------------------------------------------------------------------------
	[PluginFunction("image_generation_tick", "ide_tick", "Tick the project image generation module", "command")]
	public void Tick()
	{
		// Completed requests are dispatched on the IDE tick, so their callbacks run from here
		// rather than on worker tasks.
		imageProcessor.DispatchCompletedRequests();
	}

	//-------------------------------------------------------------------------
	[PluginFunction("close_image_generation", "close_project_layout", "Close the project image generation  ", "function")]
	public void close_device_editor()
	{
		Shutdown();
	}

	//-------------------------------------------------------------------------
	// internal function to shut-down the window
	private void Shutdown()
	{
		if (ms_rootWindow != null)
		{
			// Handlers are removed before Close so the close and destroy events don't call back
			// into Shutdown.
			ms_rootWindow.OnCloseBegin.Remove(ImageGeneration_OnWindowCloseBegin);
			ms_rootWindow.OnDestroyed.Remove(ImageGeneration_OnWindowDestroyed);
			ms_rootWindow.Close(eWindowCloseReason.UserAction);
			ms_rootWindow = null;
		}

		(m_warning as GUIStyle)?.Destroy();
		m_warning = null;

		// mark the plugin as deactivated in the global manager to ensure that it can be deactivated once again
		PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
	}
	#endregion
	#region IDisposable
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Only a true call releases the processor; the finalizer passes false and leaves it alone.
	/// </summary>
	protected virtual void Dispose(bool _disposing)
	{
		if (!m_disposed)
		{
			if (_disposing)
			{
				imageProcessor.Dispose();
			}
			m_disposed = true;
		}
	}

	~PlatformImageGeneratorModule()
	{
		Dispose(false);
	}
	#endregion
}

//-----------------------------------------------------------------------------
// operation storrage class (as compatible with our nice new friendly async loader in the sky)
public class ImageGenerationOperation : IAsyncRequest, IComparable<IAsyncRequest>, IDisposable
{
	/// <summary>
	/// Static, so the lock is shared by every operation and encodes from different operations run
	/// one at a time.
	/// </summary>
	private static object SyncObject = new object();
	private GenerationComplete m_callback;
    /// <summary>
    /// Maps each format to the options wanting it; one encode per format serves every option in its
    /// list.
    /// </summary>
    private Dictionary<ImageFormat, List<OptionInfo>> m_saveRequests;
	private ImageFile m_outputImage;
	private Dictionary<ImageFormat, byte[]> m_data;

	public int Priority { get; set; }

	//-------------------------------------------------------------------------
	public ImageGenerationOperation(Dictionary<ImageFormat, List<OptionInfo>> _formats, ImageFile _image, GenerationComplete _callback)
	{
		m_saveRequests = _formats;
		m_outputImage = _image;
		m_callback = _callback;

		m_data = new Dictionary<ImageFormat, byte[]>();
	}

	//-------------------------------------------------------------------------
	public Task Execute()
	{
		// Work runs on the thread pool; each format's bytes are produced once and stored under
		// that format.
		var task = Task.Run(() =>
		{
			Log.WriteLine(eLog.Verbose, "---------------------------------------- w={0}, h={1}", m_outputImage.Width, m_outputImage.Height);
			foreach (KeyValuePair<ImageFormat, List<OptionInfo>> saveGroup in m_saveRequests)
			{
				Log.WriteLine(eLog.Verbose, "Converting Image to {2} w={0}, h={1}", m_outputImage.Width, m_outputImage.Height, m_outputImage.Format);
				foreach(OptionInfo optionInfo in saveGroup.Value)
					Log.WriteLine(eLog.Verbose, "being written to - {0}", optionInfo.Location);

				// The encode call is inside the lock along with the dictionary write, so it runs
				// with the shared lock held.
				lock (SyncObject)
					m_data[saveGroup.Key] = m_outputImage.GetBinaryFile(saveGroup.Key);
			}
			Log.WriteLine(eLog.Verbose, "######################################## w={0}, h={1}", m_outputImage.Width, m_outputImage.Height);
		});
		task.ConfigureAwait(false);
		
		return task;
	}

	//-------------------------------------------------------------------------
	public void ResultOperation()
	{
		// The callback receives the encoded bytes keyed by format, together with the options they
		// must be written to.
		m_callback(m_data, m_saveRequests);
	}

	//-------------------------------------------------------------------------
	public int CompareTo(IAsyncRequest _other)
	{
		if (_other is null)
			return 1;

		// A null request sorts before this one; otherwise requests are ordered by Priority.
		return Priority.CompareTo(_other.Priority);
	}

	#region "IDisposable" Support 
	private bool disposed = false;

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Only the flag is set; the operation holds no resources that it releases here.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposed)
		{
			disposed = true;
		}
	}

	~ImageGenerationOperation()
	{
		Dispose();
	}
	#endregion
}
#endregion

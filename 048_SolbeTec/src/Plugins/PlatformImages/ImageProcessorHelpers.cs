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


namespace SolbeTec.Plugins.PlatformImages;

public static class ImageProcessorHelpers
{
	//-------------------------------------------------------------------------
	public static void ProcessOptionParams(Prefs _optionAttributes, out int _width, out int _height, out string _location, out string _imageType, out bool _noAlpha)
	{
		_width = -1;
		_height = -1;
		_location = "";
		_imageType = "";
		_noAlpha = false;

		// A null parameter array counts as zero, so every output keeps its default of -1, -1,
		// empty, empty and false.
		var numParms = _optionAttributes.parameters?.Length ?? 0;
		if (numParms > 1)
		{
			if (_optionAttributes.parameters[0] is int)
				_width = (int)_optionAttributes.parameters[0];
			if (_optionAttributes.parameters[1] is int)
				_height = (int)_optionAttributes.parameters[1];
			if ((numParms > 2) && _optionAttributes.parameters[2] is string)
				_location = (string)_optionAttributes.parameters[2];
			if ((numParms > 4) && _optionAttributes.parameters[4] is bool)
				_noAlpha = !(bool)_optionAttributes.parameters[4];
			if ((numParms > 5) && _optionAttributes.parameters[5] is string)
				_imageType = (string)_optionAttributes.parameters[5];
			// Special case for overlay type, which doesn't use width and height  X.20 - Old boot image height
			if ((numParms > 9) && _optionAttributes.parameters[8] is int && _optionAttributes.parameters[9] is int)
			{
				_width = (int)_optionAttributes.parameters[8];
				_height = (int)_optionAttributes.parameters[9];
			}
		}
	}

	//-------------------------------------------------------------------------
	public static void ProcessOption(ResourceAdapter _adapter, Preference _option, string _location, int _width, int _height, int _sourceWidth, int _sourceHeight, bool _noAlpha, 
		Dictionary<ipoint, Dictionary<ImageFormat, List<OptionInfo>>> _locationdata)
	{
		ImageFormat imageTas = ImageFormat.Unknown;
		string extension = FileAPIPath.GetExtension(_location).ToLower();
		switch (extension)
		{
			case(".bmp"):
				imageTas = ImageFormat.BMP;
				break;
			case (".ico"):
				imageTas = ImageFormat.ICO;
				// A negative size means none was given, so the icon size comes from the source,
				// capped at 256.
				if(_width < 0 || _height < 0)
                {
					// icons with weird aspect ratios support everything dots per inch below 48. Maybe an icon tool could automate this!
					// icons with square sizes only support 256 and lower
					if(_sourceWidth== _sourceHeight && _sourceWidth > 256)
					{
						_width = 256;
						_height = 256;
					}
					else
					{
						// A 300x200 source gives a 256x256 icon and a 100x40 source gives a
						// 100x100 icon.
						int maxDimension = Math.Max(_sourceWidth, _sourceHeight);
						maxDimension = Math.Min(256, maxDimension);
						_width = maxDimension;
						_height = maxDimension;
					}
				}
				break;
			case (".png"):
				imageTas = _noAlpha ? ImageFormat.NoAlphaPNG : ImageFormat.PNG;
				break;
		}
		// only consider adding a save request for the image when we know that we have the right thing
		if (imageTas != ImageFormat.Unknown)
		{
			if (_option.name.Contains("shareoverlay_image"))
			{
				// The logic for determining height in relation to width is not scientific, 
				// but it was evidence-based, created through several iterations 
				// and informal testing
				int aspectRatio = (int)Math.Round((float)_sourceWidth / _sourceHeight, 0, MidpointRounding.AwayFromZero);
				if (aspectRatio <= 1)
				{
					if (_sourceWidth > 96)
					{
						_width = 128;
						_height = 128;
					}
					else
					{
						_width = 64;
						_height = 64;
					}
				}
				else if (aspectRatio <= 3)
				{
					_width = 256;
					_height = 128;
				}
				else
				{
					_width = 256;
					_height = 64;
				}
			}

			// need to make sure we use the original gamemaker argument (pre-projectlayout) on the save so it gets renamed
			string temppath = _location;
			_location = (_adapter.Resource as GMOptionsBase).GetConfigFilePath(temppath);

			// This means use the image width by default rather than forcing a size change
			if (_width < 0 || _height < 0 || (_sourceHeight == _height && _sourceWidth == _width))
			{
				_width = -1;
				_height = -1;
			}

			// Get the locations for this size
			var location = new ipoint(_width, _height);
			// Requests are grouped by size and then by format, so each size is rendered once and
			// encoded once for each format.
			Dictionary<ImageFormat, List<OptionInfo>> imageFormatData;
			if (!_locationdata.TryGetValue(location, out imageFormatData))
			{
				imageFormatData = new Dictionary<ImageFormat, List<OptionInfo>>();
				_locationdata[location] = imageFormatData;
			}
			List<OptionInfo> fileLocations;
			if (!imageFormatData.TryGetValue(imageTas, out fileLocations))
			{
				fileLocations = new List<OptionInfo>();
				imageFormatData[imageTas] = fileLocations;
			}
			OptionInfo optionInfo = new OptionInfo
			{
				Adapter = _adapter,
				Property = _option.Attributes.SetMethod,
				Location = _location,
				LocationForResource = temppath
			};
			fileLocations.Add(optionInfo);
		}
	}
}

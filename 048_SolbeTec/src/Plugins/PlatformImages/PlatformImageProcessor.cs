using System;
using System.Collections.Generic;
using System.IO;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.Graphics;

namespace SolbeTec.Plugins.PlatformImages;

/// <summary>Hands the encoded files of one size (by format) back with the options they are for.</summary>
public delegate void GenerationComplete(Dictionary<ImageFormat, byte[]> _data, Dictionary<ImageFormat, List<OptionInfo>> _saveRequests);

/// <summary>
/// Makes the platform images from a source image (written from its callers): each size the options ask for is fitted
/// from the source (eImageGenerationType) on the background colour and encoded in the background
/// (ImageGenerationOperation); on the IDE's tick the files are written, the options set to them and the progress told.
/// </summary>
public class PlatformImageProcessor : IDisposable
{
	private IAsyncQueue m_asyncQueue;
	/// <summary>The sizes queued and not yet written.</summary>
	public int m_totalCount;
	/// <summary>The sizes of this generation.</summary>
	private int m_requestCount;
	/// <summary>A generation was asked for and has not been completed yet.</summary>
	private bool m_generating;

	public Action OnPostProgressStrategy { get; set; }
	public Action OnPostCompleteGenerationStrategy { get; set; }

	/// <summary>The progress after the sources were read (0.2) up to every file written (1.0).</summary>
	public float RelativeProgress => m_requestCount == 0 ? 1.0f : 0.2f + 0.8f * (m_requestCount - m_totalCount) / m_requestCount;

	public void InitializeAsyncQueue()
	{
		m_asyncQueue ??= new AsyncQueue(1);
	}

	/// <summary>Queues the image of each size of _locationData, made from _image (_texture is the GPU's copy of it: nothing is drawn here).</summary>
	public void ProcessRequests(Dictionary<ipoint, Dictionary<ImageFormat, List<OptionInfo>>> _locationData, ImageFile _image, TextureRef _texture,
		int _width, int _height, eImageGenerationType _type, Colour _background)
	{
		m_generating = true;
		if (_image == null)
			return;
		foreach (var (size, formats) in _locationData)
		{
			// A size of -1 keeps the source's.
			ImageFile output = size.x < 0 || size.y < 0 ? _image : Fit(_image, size.x, size.y, _type, _background ?? Colour.Black);
			m_totalCount++;
			m_requestCount++;
			m_asyncQueue.QueueRequest(new ImageGenerationOperation(formats, output, RequestComplete));
		}
	}

	public void DispatchCompletedRequests()
	{
		m_asyncQueue?.DispatchCompletedRequests();
		// A generation whose options asked for no image is complete at once.
		if (m_generating && m_totalCount == 0)
			Complete();
	}

	private void RequestComplete(Dictionary<ImageFormat, byte[]> _data, Dictionary<ImageFormat, List<OptionInfo>> _saveRequests)
	{
		foreach (var (format, options) in _saveRequests)
		{
			if (!_data.TryGetValue(format, out byte[] bytes))
				continue;
			foreach (OptionInfo option in options)
			{
				string path = MacroExpansion.Expand(option.Location);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, bytes);
				option.Property.Invoke(option.Adapter, new object[] { option.Location });
				Log.WriteLine(eLog.Verbose, "Written {0}", path);
			}
		}
		m_totalCount--;
		OnPostProgressStrategy?.Invoke();
		if (m_totalCount == 0)
			Complete();
	}

	private void Complete()
	{
		m_generating = false;
		m_requestCount = 0;
		OnPostCompleteGenerationStrategy?.Invoke();
	}

	/// <summary>The source fitted to the size as the type says, on the background colour.</summary>
	private static ImageFile Fit(ImageFile _image, int _width, int _height, eImageGenerationType _type, Colour _background)
	{
		if (_type == eImageGenerationType.Stretch)
			return _image.GetResizedImage(_width, _height);
		float scaleX = (float)_width / _image.Width, scaleY = (float)_height / _image.Height;
		float scale = _type == eImageGenerationType.CropToFit ? Math.Max(scaleX, scaleY) : Math.Min(scaleX, scaleY);
		int scaledWidth = Math.Max(1, (int)Math.Round(_image.Width * scale)), scaledHeight = Math.Max(1, (int)Math.Round(_image.Height * scale));
		ImageFile scaled = _image.GetResizedImage(scaledWidth, scaledHeight);

		var result = new ImageFile(_width, _height);
		byte[] pixels = result.Pixels;
		// The colour holds red in its low byte, the image blue first.
		uint colour = _background.Value;
		for (int i = 0; i < pixels.Length; i += 4)
		{
			pixels[i] = (byte)(colour >> 16);
			pixels[i + 1] = (byte)(colour >> 8);
			pixels[i + 2] = (byte)colour;
			pixels[i + 3] = (byte)(colour >> 24);
		}
		// Centred: a negative offset cuts the scaled image, a positive one leaves a border.
		int offsetX = (_width - scaledWidth) / 2, offsetY = (_height - scaledHeight) / 2;
		int fromX = Math.Max(0, -offsetX), toX = Math.Min(scaledWidth, _width - offsetX);
		for (int y = Math.Max(0, -offsetY); y < Math.Min(scaledHeight, _height - offsetY); y++)
			Buffer.BlockCopy(scaled.Pixels, (y * scaledWidth + fromX) * 4, pixels, ((y + offsetY) * _width + fromX + offsetX) * 4, (toX - fromX) * 4);
		return result;
	}

	public void Dispose()
	{
		m_asyncQueue?.Dispose();
	}
}

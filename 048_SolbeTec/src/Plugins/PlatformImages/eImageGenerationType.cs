namespace SolbeTec.Plugins.PlatformImages;

/// <summary>How a source image is fitted to an option's size (the order of the options' fill types: KeepAspectRatio 0,
/// CropToFit 1, Stretch 2).</summary>
public enum eImageGenerationType
{
	/// <summary>Scaled to fit inside, the rest filled with the background colour.</summary>
	KeepAspectRatio,
	/// <summary>Scaled to cover, the overhang cut off evenly on both sides.</summary>
	CropToFit,
	/// <summary>Scaled to the size in each direction.</summary>
	Stretch,
}

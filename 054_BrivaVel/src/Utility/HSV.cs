namespace BrivaVel.Utility;

/// <summary>A colour as hue (degrees), saturation and value (0 to 1).</summary>
public readonly record struct HSV(float Hue, float Saturation, float Value);

using System;
using System.Collections.Generic;

// Enums and small value types of the model (values follow the .yy files, which store them as numbers).
namespace SolbeTec.Resources
{
    /// <summary>Checks a proposed name for a resource (the name validator of its metadata).</summary>
    public delegate bool ValidateResourceName(ResourceBase _resource, string _newName, bool _broadcast);

    public enum eDefaultScriptType
    {
        GML = 0,
        GMLVisual = 1,
        UndefinedType = 2,
    }

    /// <summary>The platforms a texture or audio group targets, stored as one 64-bit flag value.</summary>
    [Flags]
    public enum eTargetPlatforms : long
    {
        None = 0,
        Windows = 1L << 0,
        Mac = 1L << 1,
        iOS = 1L << 2,
        Android = 1L << 3,
        Ubuntu = 1L << 4,
        Windows8 = 1L << 5,
        Windows10 = 1L << 6,
        HTML5 = 1L << 7,
        tvOS = 1L << 8,
        PS4 = 1L << 9,
        PS5 = 1L << 10,
        XboxSeriesXS = 1L << 11,
        Switch = 1L << 12,
        Switch2 = 1L << 13,
        OperaGX = 1L << 14,
        Reddit = 1L << 15,
        // A platform built with the YYC compiler.
        WindowsYYCSelected = 1L << 32,
        MacYYCSelected = 1L << 33,
        iOSYYCSelected = 1L << 34,
        AndroidYYCSelected = 1L << 35,
        UbuntuYYCSelected = 1L << 36,
        tvOSYYCSelected = 1L << 40,
        PS4YYCSelected = 1L << 41,
        PS5YYCSelected = 1L << 42,
        XboxSeriesXSYYCSelected = 1L << 43,
        SwitchYYCSelected = 1L << 44,
        Switch2YYCSelected = 1L << 45,
        RedditYYCSelected = 1L << 47,
        CurrentTarget = 1L << 62,
        AllPlatforms = -1L,
    }

    public enum eExtensionOptionType
    {
        Boolean = 0,
        Number = 1,
        String = 2,
        // The extension editor's further kinds (045): a file or folder path, a section heading, a pick from a list.
        File = 3,
        Folder = 4,
        Label = 5,
        List = 6,
    }

    public enum eSequenceTimeUnits
    {
        Time = 0,
        Frames = 1,
    }

    public enum eGMConversionMode
    {
        Automatic = 0,
        Manual = 1,
    }

    public enum eApplyKerning
    {
        Off = 0,
        On = 1,
    }

    public enum ePSysDrawOrder
    {
        OldToNew = 0,
        NewToOld = 1,
    }

    public enum ePSysEmitMode
    {
        Stream = 0,
        Burst = 1,
    }

    public enum ePSysDistribution
    {
        Linear = 0,
        Gaussian = 1,
        InvGaussian = 2,
    }

    public enum ePSysEmitterShape
    {
        Rectangle = 0,
        Ellipse = 1,
        Diamond = 2,
        Line = 3,
    }

    /// <summary>The built-in particle textures; None means the emitter uses a sprite.</summary>
    public enum ePSysTexture
    {
        None = -1,
        Pixel = 0,
        Disk,
        Square,
        Line,
        Star,
        Circle,
        Ring,
        Sphere,
        Flare,
        Spark,
        Explosion,
        Cloud,
        Smoke,
        Snow,
    }

    /// <summary>Keys of the localised strings the model's inspector attributes name.</summary>
    public static class GMD_Strings
    {
        public const string CanvasItem_Scale = "CanvasItem_Scale";
        public const string GraphicProperties_AnimationSpeed = "GraphicProperties_AnimationSpeed";
        public const string GraphicProperties_FrameIndex = "GraphicProperties_FrameIndex";
        public const string Inspector_AssetRefFW = "Inspector_AssetRefFW";
        public const string Inspector_Category_Properties = "Inspector_Category_Properties";
        public const string Inspector_Category_View = "Inspector_Category_View";
        public const string Inspector_Category_Viewport = "Inspector_Category_Viewport";
        public const string Inspector_Field_X = "Inspector_Field_X";
        public const string Inspector_Field_Y = "Inspector_Field_Y";
        public const string Inspector_Offset = "Inspector_Offset";
        public const string InstanceProperties_Rotation = "InstanceProperties_Rotation";
        public const string RoomProperties_Colour = "RoomProperties_Colour";
    }

    /// <summary>One point of a path.</summary>
    public class PathPoint
    {
        public PathPoint() { }
        public PathPoint(float _x, float _y, float _speed) { x = _x; y = _y; speed = _speed; }
        public float x { get; set; }
        public float y { get; set; }
        public float speed { get; set; } = 100.0f;
    }

    /// <summary>One rendered glyph of a font.</summary>
    public class Glyph
    {
        public int character { get; set; }
        public int h { get; set; }
        public int offset { get; set; }
        public int shift { get; set; }
        public int w { get; set; }
        public int x { get; set; }
        public int y { get; set; }
    }

    /// <summary>The spacing change between two characters of a font.</summary>
    public class KerningPair
    {
        public int amount { get; set; }
        public int first { get; set; }
        public int second { get; set; }
    }

    /// <summary>A range of characters a font renders.</summary>
    public class FontRange
    {
        public FontRange() { }
        public FontRange(int _lower, int _upper) { lower = _lower; upper = _upper; }
        public int lower { get; set; }
        public int upper { get; set; }
    }
}

namespace SolbeTec.Resources
{
    /// <summary>A fill style of a vector sprite's style group (GMShapeAdapter makes them from SVG paint).</summary>
    public class FillStyleData
    {
    }

    /// <summary>One colour, RRGGBBAA (alpha in the low byte).</summary>
    public class SolidFillStyleData : FillStyleData
    {
        public uint rgba { get; set; }
    }

    public enum eGradientUnits
    {
        eGradientUnits_userSpaceOnUse,
        eGradientUnits_objectBoundingBox,
    }

    /// <summary>A colour of a gradient at an offset (0..1) along it; rgba as SolidFillStyleData's.</summary>
    public class GradientStopData
    {
        public float offset { get; set; }
        public uint rgba { get; set; }
    }

    /// <summary>
    /// A gradient fill: its stops in offset order, the space its coordinates are in, and the
    /// gradient's own transform (SVG gradientTransform).
    /// </summary>
    public class GradientFillStyleData : FillStyleData
    {
        public List<GradientStopData> GradientStops { get; set; } = new List<GradientStopData>();
        public eGradientUnits GradientUnits { get; set; }
        public Matrix3d GradientMatrix { get; set; } = Matrix3d.Identity;
    }

    /// <summary>
    /// From (x1, y1) to (x2, y2); a value marked _ispercent is a percentage (50 for 50%) of the
    /// bounding box or view.
    /// </summary>
    public class LinearGradientFillStyleData : GradientFillStyleData
    {
        public float x1 { get; set; }
        public float y1 { get; set; }
        public float x2 { get; set; }
        public float y2 { get; set; }
        public bool x1_ispercent { get; set; }
        public bool y1_ispercent { get; set; }
        public bool x2_ispercent { get; set; }
        public bool y2_ispercent { get; set; }
    }

    /// <summary>The circle (cx, cy, r) and the focal circle (fx, fy, fr); percentages as the linear one's.</summary>
    public class RadialGradientFillStyleData : GradientFillStyleData
    {
        public float cx { get; set; }
        public float cy { get; set; }
        public float r { get; set; }
        public float fx { get; set; }
        public float fy { get; set; }
        public float fr { get; set; }
        public bool cx_ispercent { get; set; }
        public bool cy_ispercent { get; set; }
        public bool r_ispercent { get; set; }
        public bool fx_ispercent { get; set; }
        public bool fy_ispercent { get; set; }
        public bool fr_ispercent { get; set; }
    }

    /// <summary>A line style of a vector sprite's style group.</summary>
    public class LineStyleData
    {
        public float width { get; set; }
        public uint colour { get; set; }
    }
}

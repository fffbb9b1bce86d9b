using System;

namespace SolbeTec.MVC
{
    /// <summary>
    /// This enumeration represents resource types.
    /// </summary>
    [Flags]
    public enum eResource
    {
        /// <summary>
        /// Selections cannot be made with common resources.
        /// </summary>
        Mixed = ~0,

        /// <summary>
        /// Represents a potential unknown resource type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Represents a tile set.
        /// </summary>
        TileSet = 1 << 0,

        /// <summary>
        /// Represents a sprite.
        /// </summary>
        Sprite = 1 << 1,

        /// <summary>
        /// Represents a sound.
        /// </summary>
        Sound = 1 << 2,

        /// <summary>
        /// Represents a path.
        /// </summary>
        Path = 1 << 3,

        /// <summary>
        /// Represents a script.
        /// </summary>
        Script = 1 << 4,

        /// <summary>
        /// Represents a shader.
        /// </summary>
        Shader = 1 << 5,

        /// <summary>
        /// Represents a font.
        /// </summary>
        Font = 1 << 6,

        /// <summary>
        /// Represents a timeline.
        /// </summary>
        TimeLine = 1 << 7,

        /// <summary>
        /// Represents an object.
        /// </summary>
        Object = 1 << 8,

        /// <summary>
        /// Represents a room.
        /// </summary>
        Room = 1 << 9,

        /// <summary>
        /// Represents a data file.
        /// </summary>
        DataFile = 1 << 10,

        /// <summary>
        /// Represents an extension.
        /// </summary>
        Extension = 1 << 11,

        /// <summary>
        /// Represents a folder of macros.
        /// </summary>
        Macros = 1 << 12,

        /// <summary>
        /// Represents a project note.
        /// </summary>
        Notes = 1 << 13,

        /// <summary>
        /// Represents a config.
        /// </summary>
        Config = 1 << 14,

        /// <summary>
        /// Represents global asset options.
        /// </summary>
        Options = 1 << 15,

        /// <summary>
        /// Represents a folder.
        /// </summary>
        Folder = 1 << 16,

        /// <summary>
        /// Represents a sequence, a GMS2.3 feature.
        /// </summary>
        Sequence = 1 << 18,

        /// <summary>
        /// Represents one curve in your animcurve resource. 
        /// </summary>
        AnimationCurve = 1 << 19,

        /// <summary>
        /// Represents one sound emitter in your sounds pressource. 
        /// </summary>
        AudioEmitter = 1 << 20,

        /// <summary>
        /// Represents one particle system in your particle systems resource. 
        /// </summary>
        ParticleSystem = 1 << 21
    }
}

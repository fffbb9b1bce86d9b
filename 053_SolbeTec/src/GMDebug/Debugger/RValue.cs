/*
 * Describes one debugger variable value as plain fields (a kind word, a real, a string, an array
 * id, a tag and an object kind) and defines the bit constants that YYCore's kind and reference
 * enums are built from. The top four bits of a 32-bit word hold the JSON map and list marks, the
 * next four bits each name a reference category, and each REFID adds a small offset to one
 * category bit.
 */
using System;
using System.Diagnostics;

namespace SolbeTec.GMDebug.Debugger;

// A struct storing all the info for a reference counted variable.
struct RValue
{
    //! Storage constants
    public const uint JSON_KIND_MASK = 0xF0000000;
    /// <summary>
    /// MAP and LIST are single bits inside JSON_KIND_MASK, so they can be set alongside kind bits
    /// without overlapping them.
    /// </summary>
    public const uint JSON_KIND_MAP = 0x80000000;
    public const uint JSON_KIND_LIST = 0x40000000;
    /// <summary>
    /// The four categories are single bits just below the JSON mask, and every REFID offset below
    /// stays under 0x01000000, so ANDing a REFID with its category bit always gives a non-zero
    /// result.
    /// </summary>
    public const uint REFCAT_RESOURCE = 0x01000000;  // Anything that adds or removes resources from the game
    public const uint REFCAT_DATA_STRUCTURE = 0x02000000;
    public const uint REFCAT_INSTANCE = 0x04000000;
    public const uint REFCAT_GENERAL = 0x08000000;


    // Specific REFIDs
    public const uint REFID_INSTANCE = REFCAT_INSTANCE + 1;
    public const uint REFID_DBG = REFCAT_INSTANCE + 2;

    /// <summary>
    /// Offsets in the instance category, like those in the data structure category, are powers of
    /// two, so each kind has its own bit.
    /// </summary>
    public const uint REFID_PART_SYSTEM = REFCAT_INSTANCE + 4;
    public const uint REFID_PART_EMITTER = REFCAT_INSTANCE + 8;
    public const uint REFID_PART_TYPE = REFCAT_INSTANCE + 16;

    public const uint REFID_DS_LIST = REFCAT_DATA_STRUCTURE + 1;
    public const uint REFID_DS_MAP = REFCAT_DATA_STRUCTURE + 2;
    public const uint REFID_DS_GRID = REFCAT_DATA_STRUCTURE + 4;
    public const uint REFID_DS_QUEUE = REFCAT_DATA_STRUCTURE + 8;
    public const uint REFID_DS_STACK = REFCAT_DATA_STRUCTURE + 16;
    public const uint REFID_DS_PRIORITY = REFCAT_DATA_STRUCTURE + 32;
    
    /// <summary>
    /// General-category offsets count up by one, so these kinds share bits and must be compared
    /// whole rather than tested bit by bit.
    /// </summary>
    public const uint REFID_BUFFER = REFCAT_GENERAL + 1;
    public const uint REFID_VERTEX_BUFFER = REFCAT_GENERAL + 2;
    public const uint REFID_VERTEX_FORMAT = REFCAT_GENERAL + 3;
    public const uint REFID_SURFACE = REFCAT_GENERAL + 4;
    public const uint REFID_TIME_SOURCE = REFCAT_GENERAL + 5;
    public const uint REFID_LAYER = REFCAT_GENERAL + 6;
    public const uint REFID_FLEXPANEL = REFCAT_GENERAL + 7;

    /// <summary>
    /// With offset 0 this value equals REFCAT_RESOURCE itself.
    /// </summary>
    public const uint REFID_OBJECT = REFCAT_RESOURCE + 0;
    public const uint REFID_SPRITE = REFCAT_RESOURCE + 1;
    public const uint REFID_SOUND = REFCAT_RESOURCE + 2;
    public const uint REFID_ROOM = REFCAT_RESOURCE + 3;
    public const uint REFID_PATH = REFCAT_RESOURCE + 4;
    public const uint REFID_SCRIPT = REFCAT_RESOURCE + 5;
    public const uint REFID_FONT = REFCAT_RESOURCE + 6;
    public const uint REFID_TIMELINE = REFCAT_RESOURCE + 7;
    /// <summary>
    /// Declared out of order but numbered 13, after TILEMAP's 12.
    /// </summary>
    public const uint REFID_TILESET = REFCAT_RESOURCE + 13;
    public const uint REFID_SHADER = REFCAT_RESOURCE + 8;
    public const uint REFID_SEQUENCE = REFCAT_RESOURCE + 9;
    public const uint REFID_ANIMCURVE = REFCAT_RESOURCE + 10;
    public const uint REFID_PARTICLESYSTEM = REFCAT_RESOURCE + 11;
    public const uint REFID_TILEMAP = REFCAT_RESOURCE + 12;

    public uint kind;
    public double val;    		// Real value
    public String str;		// String value
    public ulong arrayID;     // The id of the array this data represents
    public uint Tag;
    public int objKind;
    
    //! Debugger defines for binary
    private enum eAssetType
    {
        /// <summary>
        /// Each resource REFID offset, 0 for Object through 13 for Tileset, equals the value of the
        /// matching member here; Instance, 14, has no resource REFID.
        /// </summary>
        eAT_None = -1,
        eAT_Object,
        eAT_Sprite,
        eAT_Sound,
        eAT_Room,
        eAT_Path,
        eAT_Script,
        eAT_Font,
        eAT_Timeline,
        eAT_Shader,
        eAT_Sequence,
        eAT_AnimCurve,
        eAT_ParticleSystem,
        eAT_Tilemap,
        eAT_Tileset,
        eAT_Instance
    }
}

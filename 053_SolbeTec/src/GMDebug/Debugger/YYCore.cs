/*
 * Declares the enums that label debugger data: how far a variable's scope is, what kind a value
 * is, which category and kind a reference has, object kinds, profiler tags, tag types, profiler
 * filter and view modes, and data structure types. The kind and reference enums take their numbers
 * from RValue's constants, so kinds, flags and categories can be split out of one 32-bit word with
 * masks.
 */
using System;
using System.Diagnostics;
using SolbeTec.GMDebug.Debugger.Types;
using System.Runtime.ExceptionServices;

namespace SolbeTec.GMDebug.Debugger
{
    /// <summary>
    /// Scopes run 0 to 3 from Local outward, with Unknown as -1 below them.
    /// </summary>
    public enum eScopeDistance
    {
        Unknown = -1,
        Local,
        Instance,
        Global,
        EngineCode
    }

    // Variable types (should match the types in YYVars.h)
    public enum eVariableKind : uint
    {
        /// <summary>
        /// Each number from 0 to 21 is used exactly once, but declaration order differs from
        /// numeric order, so keep the explicit numbers when moving lines.
        /// </summary>
        Real = 0,
        String = 1,
        Array = 2,
        Object = 6,
        Int64 = 10,
        Int32 = 7,
        Undefined = 5,
        Pointer = 3,
        Vec3 = 4,
        Vec4 = 8,
        Matrix = 9,
        Accessor = 11,
        Null = 12,
        Bool = 13,
        Iterator = 14,
        Ref = 15,
        ArrayNode = 16,
        GridNode = 17,
        InstanceNode = 18,
        InstanceID = 19,
        DSGroupNode = 20,
        Invalid = 21,

        // The kind word's top four bits are flags: the low bits (eBF_KIND) give the kind, and a
        // value read from JSON marks itself as a map or a list.
        eBF_KIND = 0x0FFFFFFF,
        eBF_VIEWMAP = RValue.JSON_KIND_MAP,
        eBF_VIEWLIST = RValue.JSON_KIND_LIST
    }

    /// <summary>
    /// The upper word of a Ref value: a category mask (eRefMask_*) and the kind within it,
    /// numbered as RValue's REFID constants.
    /// </summary>
    internal enum eRefKind : uint
    {
        /// <summary>
        /// A reference word ANDed with one of these masks tells its category; eRef_Buffer is
        /// 0x08000001, which is non-zero under eRefMask_VMSys.
        /// </summary>
        eRefMask_Resource = RValue.REFCAT_RESOURCE,
        eRefMask_DS = RValue.REFCAT_DATA_STRUCTURE,
        eRefMask_Obj = RValue.REFCAT_INSTANCE,
        eRefMask_VMSys = RValue.REFCAT_GENERAL,

        /// <summary>
        /// This comes from the instance category, unlike eRef_Instance below, which comes from the
        /// resource category.
        /// </summary>
        eRef_InstanceScope = RValue.REFID_INSTANCE,

        /// <summary>
        /// REFID_OBJECT has offset 0, so this has the same value as eRefMask_Resource and a switch
        /// over this enum cannot give the two separate cases.
        /// </summary>
        eRef_Instance = RValue.REFID_OBJECT,
        eRef_Sprite = RValue.REFID_SPRITE,
        eRef_Sound = RValue.REFID_SOUND,
        eRef_Room = RValue.REFID_ROOM,
        eRef_NewPath = RValue.REFID_PATH,
        eRef_Script = RValue.REFID_SCRIPT,
        eRef_Font = RValue.REFID_FONT,
        eRef_Timeline = RValue.REFID_TIMELINE,
        eRef_Tileset = RValue.REFID_TILESET,
        eRef_Shader = RValue.REFID_SHADER,
        eRef_Sequence = RValue.REFID_SEQUENCE,
        eRef_AnimCurve = RValue.REFID_ANIMCURVE,
        eRef_ParticleSystem = RValue.REFID_PARTICLESYSTEM,
        eRef_Tilemap = RValue.REFID_TILEMAP,

        eRef_Buffer = RValue.REFID_BUFFER,
        eRef_VertexBuffer = RValue.REFID_VERTEX_BUFFER,
        eRef_VertexFormat = RValue.REFID_VERTEX_FORMAT,
        eRef_Surface = RValue.REFID_SURFACE,
        eRef_TimeSource = RValue.REFID_TIME_SOURCE,
        eRef_Layer = RValue.REFID_LAYER,
        eRef_Flexpanel = RValue.REFID_FLEXPANEL
    }

    public enum eObjKind
    {
        OBJECT_KIND_YYOBJECTBASE = 0,
        OBJECT_KIND_CINSTANCE = 1,
        OBJECT_KIND_ACCESSOR = 2,
        OBJECT_KIND_SCRIPTREF = 3
    }

    // Profiling
    internal enum eProfileTag
    {
        ePRF_HandleCollision,
        ePRF_Collision_Instance,
        ePRF_Compute_BoundingBox,
	    ePRF_PreciseCollision,
	    ePRF_HandleStep,
	    ePRF_HandleInstanceMovement,
	    ePRF_PhysicsWorldUpdate,
	    ePRF_UpdateActiveLists,
	    ePRF_HandleAlarm,
	    ePRF_HandleMouse,
	    ePRF_HandleOther,
	    ePRF_ParticleSystem_UpdateAll,
	    ePRF_DrawRoom,
	    ePRF_DrawTheRoom,
	    ePRF_GraphicsFlush,
	    ePRF_SpriteDraw,
	    ePRF_SpriteDrawSimple,
	    ePRF_SoundTick,
	    ePRF_ProcessMessages,
	    ePRF_Mainloop_Process,
	    ePRF_RoomSpeedSync,
	    ePRF_DoAStep,
	    ePRF_RoundTrip,
	    ePRF_ProfileCode,
	    ePRF_TickDebugger,
        ePRF_Start_Frame,
        ePRF_End_Frame,
	    /// <summary>
	    /// Numbering starts at 0, so this equals the number of tags above it, 27; new tags belong
	    /// before it.
	    /// </summary>
	    ePRF_TagCount
    };

    public enum eTagNameType
    {
	    /// <summary>
	    /// Each type has its own bit, so types can be combined; 0b011 means user and game events.
	    /// </summary>
	    eTagUserEvent      = 0b001,
	    eTagGameEvent      = 0b010,
	    eTagGraphicsEvent  = 0b100
    };

    public enum eProfileFilterType
    {
        eGML,
        eEngine,
        eCombined
    };

    public enum eProfileViewType
    {
        eTree,
        eBottomUp
    };
}


namespace SolbeTec.GMDebug.Debugger.Types
{
    /// <summary>
    /// The numbering here, list 0 to grid 5, differs from RValue's REFID_DS offsets, so the two do
    /// not share numbers.
    /// </summary>
    public enum eDSType
    {
        eNone = -1,
        eDS_List = 0,
        eDS_Map = 1,
        eDS_Stack = 2,
        eDS_Queue = 3,
        eDS_Priority = 4,
        eDS_Grid = 5,
        eDS_NumTypes = 6
    }
}

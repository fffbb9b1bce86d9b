using System;
using System.Diagnostics;
using SolbeTec.GMDebug.Debugger.Types;
using System.Runtime.ExceptionServices;

namespace SolbeTec.GMDebug.Debugger
{
    public enum eScopeDistance
    {
        Unknown = -1,
        Local,
        Instance,
        Global
    }

    // Variable types (should match the types in YYVars.h)
    public enum eVariableKind
    {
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
        Invalid = 21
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
	    ePRF_TagCount
    };

    /// <summary>
    /// Single bits, so types can be combined as a mask.
    /// </summary>
    public enum eTagNameType
    {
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
    /// eDS_NumTypes counts the real types and must follow the last of them.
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

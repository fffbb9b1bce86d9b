/*
 * Defines the data a debugger front end reads about a running game. ScriptLocation names a point
 * in game code, such as a breakpoint or the current stop position, and decides per script type
 * whether two locations match. TargetState holds a snapshot of the target: connection, memory,
 * frame rate, variables, call stack, profiler, texture and watch data. Its setters are internal,
 * so only this assembly fills it. GetStats copies the performance figures into a TargetStats
 * value, and StructureCounts answers counts per data-structure type.
 */
using System;
using System.Collections.Generic;

namespace SolbeTec.GMDebug
{
	public class ScriptLocation
	{
		public eScriptType Type = eScriptType.Script;
		public String Name;
		public String DisplayName;
		public int Line;
		public int EventId;
		public int SubEventId = -1;
		public String InstanceName;
		public int MomentIndex;
		public String CollisionObjName;
		public Resources.ResourceBase Resource  = null;
		public Resources.ResourceBase Subresource = null;
		public Resources.GMProject PrefabProject = null;
		internal ulong VMAddress = 0;
		public string ScriptName;
		/// <summary>
		/// Only when the line's VMAddress is not the all-ones value ~0U does this store an absolute
		/// address, the line's VMMinAddress plus the script's BaseAddress, and return true. For
		/// example, a base of 0x1000 and a minimum of 0x20 give 0x1020. Otherwise VMAddress is left
		/// as it was and false is returned.
		/// </summary>
		internal bool SetVMAddress(Debugger.Types.yyScripts _script, Debugger.Types.yyLine _line)
		{
			if(_line.VMAddress != ~0U)
			{
				VMAddress = _line.VMMinAddress + _script.BaseAddress;
				return true;
			}
			return false;
		}
		public string BreakCondition {get;set;}

		public ScriptLocation(Resources.ResourceBase _resource, int _line)
		{
			Name = _resource.name;
			Line = _line;
			Resource = _resource;
			// PrefabProject stays null for resources of the user's own project and is set only for
			// resources from another project.
			if (_resource.project != Resources.ProjectInfo.UserProject)
				PrefabProject = _resource.project;
		}
		/// <summary>
		/// Name is not set here, so IsEqual never matches a location built this way. Line defaults
		/// to -1.
		/// </summary>
		public ScriptLocation(Resources.ResourceBase _owner, Resources.ResourceBase _subresource, int _line = -1)
		{
			Resource = _owner;
			Subresource = _subresource;
			Line = _line;
		}
		/// <summary>
		/// Copies every identifying field from the runtime script record. Resource and Subresource
		/// stay null.
		/// </summary>
		internal ScriptLocation(Debugger.Types.yyScripts _script, int _line)
		{
			Type = _script.Type;
			Line = _line;
			Name = _script.ResourceName;
			DisplayName = _script.DisplayName;
			EventId = _script.EventId;
			SubEventId = _script.SubEventId;
			MomentIndex = _script.MomentIndex;
			InstanceName = _script.InstanceName;
			CollisionObjName = _script.CollisionObjectName;
			ScriptName = _script.Name;
			PrefabProject = _script.PrefabProject;
		}
        public override bool Equals(Object _obj)
        {
            var other = _obj as ScriptLocation;
            return other != null && IsEqual(other);
        }
        /// <summary>
        /// A match needs a non-null, equal Name, the same Type and the same Line. After that the
        /// type decides. Script and RoomCreation match on those alone. TimelineAction compares
        /// MomentIndex, and both instance-creation types compare InstanceName. Object needs the
        /// same EventId plus the rule below. Any other type, or an Object that fails its checks,
        /// falls through to false.
        /// </summary>
        internal bool IsEqual(ScriptLocation _bp)
		{
			if (Name != null && Name.Equals(_bp.Name) && Type == _bp.Type && (Line == _bp.Line))
			{
				switch (Type)
				{
					case eScriptType.Script:
					{
						return true;
					}
					case eScriptType.Object:
					{
						if (EventId == _bp.EventId)
						{
							// Collision events are told apart by the other object's name, and both
							// names must be non-null. SubEventId is ignored for them.
							if (EventId == YYEvents_EventTypes.ev_collision)
							{
								if (CollisionObjName != null && _bp.CollisionObjName != null && CollisionObjName.Equals(_bp.CollisionObjName))
									return true;
							}
							else if (SubEventId == _bp.SubEventId)
								return true;
						}
					}
					break;
					case eScriptType.TimelineAction:
					{
						return MomentIndex == _bp.MomentIndex;
					}
					case eScriptType.RoomCreation:
					{
						return true;
					}
					case eScriptType.InstanceCreation:
					{
						return this.InstanceName == _bp.InstanceName;
					}
                    case eScriptType.UIInstanceCreation:
                    {
                        return this.InstanceName == _bp.InstanceName;
                    }
                }
			}
			return false;
		}
	}

	public class TargetState
	{
		public ScriptLocation ScriptPosition {get; internal set;}
		public Networking.eConnectionState ConnectionState {get; internal set;}
		public bool Connected { get { return ConnectionState == SolbeTec.GMDebug.Networking.eConnectionState.Connected; } }
		public bool Running {get; internal set;}

		public UInt32 MemUsed {get; internal set;}
		public UInt64 MemFree {get; internal set;}
		public Int32 SampledFps {get; internal set;}
		public List<float> FpsPerTick {get; internal set;}
		public Int32 Fps {get; internal set;}
		public Debugger.DebugTag[] TagNames {get; internal set;}

		public String DebugOutput { get; internal set; }

		public Boolean DataStructuresUpdated {get; internal set;}
		public Boolean jsInstancesUpdated { get; internal set; }
		public Boolean TextureDataUpdated { get; internal set; }
        public Boolean WatchesUpdated { get; internal set; }
		public Boolean ProfileDataUpdated { get; internal set; }

		public List<Debugger.VarModel> Locals { get; internal set; }
		public Int32 OtherID { get; internal set; }
		/// <summary>
		/// Looked up again on every read from OtherID, so it reflects the manager's current data
		/// rather than a stored copy.
		/// </summary>
		public Debugger.VarModel Other { get { return DebuggerManager.GetInstance(OtherID); } }
		public List<Debugger.VarModel> Globals {get; internal set;}
		public ProfileStats ProfileStats { get; internal set; }
		public Boolean ProfileRecording {get; internal set;}
		public List<Debugger.ProfileNode> ProfileData {get; internal set;}
		public List<Debugger.VarModel> AllInstances { get; internal set; }
		public List<Debugger.VarModel> SelfInstance { get; internal set; }
		public String SelectedInstanceName {get; internal set;}
		public UInt32 SelectedInstanceID {get; internal set;}
		public List<Debugger.VarModel> SelectedInstance { get; internal set; }
		public List<Debugger.StackFrame> Callstack { get; internal set; }
		public Int32 StackPos { get; internal set; }
		public StructureCounts StructureCounts { get; internal set; }
		public List<Debugger.RenderStateModel> RenderStates {get; internal set;}

		public string CodeErrorString {get; internal set;}
		public List<Debugger.Types.yyTexture> TextureData {get; internal set;}
		public Boolean LoadingTextures {get; internal set;}

		public List<Debugger.WatchEntry> Watches { get; internal set; }

		/// <summary>
		/// The list and array are copied by reference, so the returned stats share FpsPerTick and
		/// TagNames with this state. Negative frame rates come back as 0 through TargetStats'
		/// setters.
		/// </summary>
		public TargetStats GetStats()
		{
			return new TargetStats()
			{
				MemUsed = MemUsed,
				MemFree = MemFree,
				Fps = Fps,
				SampledFps = SampledFps,
				FpsPerTick = FpsPerTick,
				TagNames = TagNames
			};
		}
	};

	public class StructureCounts
	{
		public StructureCounts(UInt32[] _structureCounts)
		{
			// Cloning keeps later changes to the caller's array from altering these counts.
			m_structureCounts = (UInt32[])_structureCounts.Clone();
		}
		public UInt32 GetStructureCount(Debugger.Types.eDSType _structureType)
		{
			int index = (int)_structureType;
			// The enum value is used as an array index. A type outside the received array, for
			// example index 7 with only 5 counts, reports 0 instead of throwing.
			if(index >= 0 && index < m_structureCounts.Length)
			{
				return m_structureCounts[index];
			}
			return 0;
		}
		UInt32[] m_structureCounts;
	}

	public struct TargetStats
	{
		public UInt32 MemUsed {get; internal set;}
		public UInt64 MemFree {get; internal set;}
		/// <summary>
		/// Negative readings are clamped, so -1 is stored as 0. SampledFps below does the same.
		/// </summary>
		public Int32 Fps { get { return m_fps; } internal set { m_fps = Math.Max(0,value); } }
		public Int32 SampledFps { get { return m_sampledFps; } internal set { m_sampledFps = Math.Max(0,value); } }

		Int32 m_sampledFps;
		Int32 m_fps;

		public List<float> FpsPerTick{get; set;}
		public Debugger.DebugTag[] TagNames {get; set;}
	};

	public class ProfileStats
	{
		public float FrameTimeTotal { get; internal set; }
		public uint FrameCount { get; internal set; }
		public float StepTimeTotal { get; internal set; }
	}
}

/*
 * Turns one game instance read from a debugger DataBuffer into Variable lists. The constructors
 * that take a buffer call Update once. With built-ins on, Update reads a fixed block of built-in
 * values, plus extra fields gated by GameLayout.VersionCode, and stores them in BuiltInVars. It
 * then puts a placeholder InstanceNode entry at the front of Variables, reads the user variables
 * after it, and looks up the object name. With built-ins off, it reads only name/value pairs into
 * Variables and drops one spelling of the colour arrays. GetInstanceVars later picks between the
 * two lists.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.GMDebug.Graphics;
using SolbeTec.GMDebug.Loading; //GameLayout
using SolbeTec.GMDebug.Utils;

namespace SolbeTec.GMDebug.Debugger.Types;

internal class yyInstance
{
    /// <summary>
    /// Selects which wire layout Update parses, so it must hold its final value before Update runs.
    /// </summary>
    public bool m_includeBuiltins = true;
    /// <summary>
    /// Starts at 1 in the constructors that take a parser; the parameterless constructor leaves it
    /// 0.
    /// </summary>
    public int Ref;
    /// <summary>
    /// Starts at -1; nothing in this class changes it.
    /// </summary>
    public int TimeStamp = -1;
    /// <summary>
    /// Read first in the built-ins layout and copied into the placeholder node's arrayID; the other
    /// layout leaves it 0.
    /// </summary>
    public uint ID;
    /// <summary>
    /// Resolved from object_index through GameLayout; null when the lookup fails or when built-ins
    /// were not read.
    /// </summary>
    public string objectName;

    /// <summary>
    /// Used only as the starting capacity of BuiltInVars; the list still grows to hold however many
    /// built-ins Update adds.
    /// </summary>
    private const int kNumBuiltInVars = 66;
    /// <summary>
    /// Name of the placeholder entry in Variables; GetInstanceVars matches that entry by its
    /// InstanceNode kind, not by this name.
    /// </summary>
    public const string kBuiltInNodeName = "Built-In Vars";

    /// <summary>
    /// Filled only when built-ins are included.
    /// </summary>
    private List<Variable> BuiltInVars;
    /// <summary>
    /// In built-ins mode the placeholder node comes first, then the user variables.
    /// </summary>
    private List<Variable> Variables;

    /// <summary>
    /// Supplies the instance overload that returns a variable's name along with its value; other
    /// reads here use the static ResponseParser overload.
    /// </summary>
    private ResponseParser m_responseParser;

    /// <summary>
    /// Leaves both lists null and parses nothing, so GetVariables returns null.
    /// </summary>
    public yyInstance()
    {
    }

    /// <summary>
    /// Creates empty lists without reading anything; the buffer constructors chain here before they
    /// parse.
    /// </summary>
    public yyInstance(ResponseParser _responseParser)
    {
        m_responseParser = _responseParser;
        Ref = 1; //To track if it's still in the game space
        Variables = new List<Variable>();
        BuiltInVars = new List<Variable>(kNumBuiltInVars);
    }

    /// <summary>
    /// Parses at once using the default layout, with built-ins included.
    /// </summary>
    public yyInstance(DataBuffer _Buff, ResponseParser _responseParser)
        : this(_responseParser)
    {
        Update(_Buff);
    }

    /// <summary>
    /// The chained constructor runs first, so the flag is set before Update reads the buffer.
    /// </summary>
    public yyInstance(DataBuffer _Buff, bool includeBuiltIns, ResponseParser _responseParser)
        : this(_responseParser)
    {
        m_includeBuiltins = includeBuiltIns;
        Update(_Buff);
    }

    /// <summary>
    /// Returns the live list, not a copy; in built-ins mode its first entry is the placeholder
    /// node.
    /// </summary>
    public List<Variable> GetVariables()
    {
        return Variables;
    }

    /// <summary>
    /// Stores the number as a Real variable.
    /// </summary>
    private void AddBIVar(string _name, float _val)
    {
        Variable v = new Variable(_name);
        BuiltInVars.Add(v);
        v.type = eVariableKind.Real;
        v.value = _val;
    }

    /// <summary>
    /// Booleans are also stored as Real: true becomes 1.0f and false becomes 0.0f.
    /// </summary>
    private void AddBIVar(string _name, bool _val)
    {
        Variable v = new Variable(_name);
        BuiltInVars.Add(v);
        v.type = eVariableKind.Real;
        v.value = (_val == true) ? 1.0f : 0.0f;
    }

    /// <summary>
    /// Kind and value come from the RValue through SetValue.
    /// </summary>
    private void AddBIVar(string _name, RValue _rval)
    {
        Variable v = new Variable(_name);
        BuiltInVars.Add(v);
        v.SetValue(_rval);
    }

    /// <summary>
    /// Every read happens before any variable is added, so the order shown to the user can differ
    /// from the order on the wire.
    /// </summary>
    private void Update(DataBuffer _Buff)
    {
        // Only an alias for this.
        yyInstance inst = this;
		if (m_includeBuiltins)
		{
			// Fields are read one by one in the order the buffer holds them; adding, dropping or
			// reordering a read shifts every later value.
			ID = _Buff.ReadU32();
			uint obj_idx = _Buff.ReadU32();
			float x = _Buff.ReadSingle();
			float y = _Buff.ReadSingle();
			float dir = _Buff.ReadSingle();
			float friction = _Buff.ReadSingle();
			float grav = _Buff.ReadSingle();
			float gravdir = _Buff.ReadSingle();
			float hspeed = _Buff.ReadSingle();
			float vspeed = _Buff.ReadSingle();
			float speed = _Buff.ReadSingle();
			float xprevious = _Buff.ReadSingle();
			float yprevious = _Buff.ReadSingle();
			int sprite_index = _Buff.ReadS32();
			float image_alpha = _Buff.ReadSingle();
			float image_angle = _Buff.ReadSingle();
			uint image_blend = _Buff.ReadU32();
			float image_index = _Buff.ReadSingle();
			int image_number = _Buff.ReadS32();
			float image_speed = _Buff.ReadSingle();
			float image_xscale = _Buff.ReadSingle();
			float image_yscale = _Buff.ReadSingle();
			int alarm0 = _Buff.ReadS32();
			int alarm1 = _Buff.ReadS32();
			int alarm2 = _Buff.ReadS32();
			int alarm3 = _Buff.ReadS32();
			int alarm4 = _Buff.ReadS32();
			int alarm5 = _Buff.ReadS32();
			int alarm6 = _Buff.ReadS32();
			int alarm7 = _Buff.ReadS32();
			int alarm8 = _Buff.ReadS32();
			int alarm9 = _Buff.ReadS32();
			int alarm10 = _Buff.ReadS32();
			int alarm11 = _Buff.ReadS32();
			int path_index = _Buff.ReadS32();
			float path_position = _Buff.ReadSingle();
			float path_positionprevious = _Buff.ReadSingle();
			float path_endaction = _Buff.ReadSingle();
			float path_scale = _Buff.ReadSingle();
			float path_speed = _Buff.ReadSingle();
			float path_orientation = _Buff.ReadSingle();
			float xstart = _Buff.ReadSingle();
			float ystart = _Buff.ReadSingle();
			bool isPersist = _Buff.ReadBool();
			float depth = _Buff.ReadSingle();
			bool isVis = _Buff.ReadBool();
			int mask_index = _Buff.ReadS32();
			bool isSld = _Buff.ReadBool();
			float bb_top = _Buff.ReadSingle();
			float bb_bot = _Buff.ReadSingle();
			float bb_lft = _Buff.ReadSingle();
			float bb_rgt = _Buff.ReadSingle();
			float sprite_width = _Buff.ReadSingle();
			float sprite_height = _Buff.ReadSingle();
			float sprite_xoffset = _Buff.ReadSingle();
			float sprite_yoffset = _Buff.ReadSingle();
			bool PH_act = _Buff.ReadBool();
			bool PH_fix = _Buff.ReadBool();
			float ph_aVel = _Buff.ReadSingle();
			float ph_lVelX = _Buff.ReadSingle();
			float ph_lVelY = _Buff.ReadSingle();
			float ph_sPeedX = _Buff.ReadSingle();
			float ph_sPeedY = _Buff.ReadSingle();
			float ph_posX = _Buff.ReadSingle();
			float ph_posY = _Buff.ReadSingle();
			float ph_rot = _Buff.ReadSingle();
			bool ph_bul = _Buff.ReadBool();
			float ph_comX = _Buff.ReadSingle();
			float ph_comY = _Buff.ReadSingle();
			bool ph_dynamic = _Buff.ReadBool();
			bool ph_kinematic = _Buff.ReadBool();
			float ph_inert = _Buff.ReadSingle();
			float ph_mass = _Buff.ReadSingle();
			bool ph_sleep = _Buff.ReadBool();
			int tl_index = _Buff.ReadS32();
			bool tl_running = _Buff.ReadBool();
			float tl_speed = _Buff.ReadSingle();
			float tl_position = _Buff.ReadSingle();
			bool tl_loop = _Buff.ReadBool();

			// Only one layer read happens: a version at or above the RVAL threshold skips the
			// float read entirely, and older versions read neither, leaving layer at 0.
			float layer = 0;
			RValue layer_rv = new RValue();
			if (GameLayout.VersionCode >= GameLayout.VC_LAYER_BUILTIN_RVAL)
			{
				layer_rv = ResponseParser.ReadRValueFromBuffer(_Buff);
			}
			else if (GameLayout.VersionCode >= GameLayout.VC_LAYER_BUILTIN)
			{
				layer = _Buff.ReadSingle();
			}
			
			// Read only when the version supports it; otherwise it keeps its default and is never
			// added.
			RValue sequence_instance = new RValue();
			if (GameLayout.VersionCode >= GameLayout.VC_SEQINST_BUILTIN)
			{
				sequence_instance = ResponseParser.ReadRValueFromBuffer(_Buff);
			}

			// These two fields are read together under one version test, and are otherwise left
			// false and 0.
			bool on_ui_layer = false;
			uint collision_space = 0;
			if (GameLayout.VersionCode >= GameLayout.VC_INST_BUILTIN2)
			{
				on_ui_layer = _Buff.ReadBool();
				collision_space = _Buff.ReadU32();
			}
			
			// The display order differs from the read order; for example, xstart and ystart are
			// read after the path fields but listed right after speed.
			inst.AddBIVar("id", ID);
			inst.AddBIVar("object_index", obj_idx);
			inst.AddBIVar("x", x);
			inst.AddBIVar("y", y);
			inst.AddBIVar("direction", dir);
			inst.AddBIVar("friction", friction);
			inst.AddBIVar("gravity", grav);
			inst.AddBIVar("gravity_direction", gravdir);
			inst.AddBIVar("hspeed", hspeed);
			inst.AddBIVar("vspeed", vspeed);
			inst.AddBIVar("speed", speed);
			inst.AddBIVar("xstart", xstart);
			inst.AddBIVar("ystart", ystart);
			inst.AddBIVar("xprevious", xprevious);
			inst.AddBIVar("yprevious", yprevious);
			inst.AddBIVar("bbox_top", bb_top);
			inst.AddBIVar("bbox_bottom", bb_bot);
			inst.AddBIVar("bbox_left", bb_lft);
			inst.AddBIVar("bbox_right", bb_rgt);
			inst.AddBIVar("sprite_index", sprite_index);
			inst.AddBIVar("mask_index", mask_index);
			inst.AddBIVar("image_alpha", image_alpha);
			inst.AddBIVar("image_angle", image_angle);
			inst.AddBIVar("image_blend", image_blend);
			inst.AddBIVar("image_index", image_index);
			inst.AddBIVar("image_number", image_number);
			inst.AddBIVar("image_speed", image_speed);
			inst.AddBIVar("image_xscale", image_xscale);
			inst.AddBIVar("image_yscale", image_yscale);
			inst.AddBIVar("sprite_width", sprite_width);
			inst.AddBIVar("sprite_height", sprite_height);
			inst.AddBIVar("sprite_xoffset", sprite_xoffset);
			inst.AddBIVar("sprite_yoffset", sprite_yoffset);
			inst.AddBIVar("depth", depth);
			// Repeats the exact version tests used for reading, so a layer entry exists only when
			// a layer value was read.
			if (GameLayout.VersionCode >= GameLayout.VC_LAYER_BUILTIN_RVAL)
			{
				inst.AddBIVar("layer", layer_rv);
			}
			else if (GameLayout.VersionCode >= GameLayout.VC_LAYER_BUILTIN)
			{
				inst.AddBIVar("layer", layer);
			}
			inst.AddBIVar("persistent", isPersist);
			inst.AddBIVar("solid", isSld);
			inst.AddBIVar("visible", isVis);
			inst.AddBIVar("alarm[0]", alarm0);
			inst.AddBIVar("alarm[1]", alarm1);
			inst.AddBIVar("alarm[2]", alarm2);
			inst.AddBIVar("alarm[3]", alarm3);
			inst.AddBIVar("alarm[4]", alarm4);
			inst.AddBIVar("alarm[5]", alarm5);
			inst.AddBIVar("alarm[6]", alarm6);
			inst.AddBIVar("alarm[7]", alarm7);
			inst.AddBIVar("alarm[8]", alarm8);
			inst.AddBIVar("alarm[9]", alarm9);
			inst.AddBIVar("alarm[10]", alarm10);
			inst.AddBIVar("alarm[11]", alarm11);
			inst.AddBIVar("path_index", path_index);
			inst.AddBIVar("path_position", path_position);
			inst.AddBIVar("path_positionprevious", path_positionprevious);
			inst.AddBIVar("path_endaction", path_endaction);
			inst.AddBIVar("path_scale", path_scale);
			inst.AddBIVar("path_speed", path_speed);
			inst.AddBIVar("path_orientation", path_orientation);
			inst.AddBIVar("phy_active", PH_act);
			inst.AddBIVar("phy_fixed_rotation", PH_fix);
			inst.AddBIVar("phy_angular_velocity", ph_aVel);
			inst.AddBIVar("phy_linear_velocity_x", ph_lVelX);
			inst.AddBIVar("phy_linear_velocity_y", ph_lVelY);
			inst.AddBIVar("phy_speed_x", ph_sPeedX);
			inst.AddBIVar("phy_speed_y", ph_sPeedY);
			inst.AddBIVar("phy_position_x", ph_posX);
			inst.AddBIVar("phy_position_y", ph_posY);
			inst.AddBIVar("phy_rotation", ph_rot);
			inst.AddBIVar("phy_bullet", ph_bul);
			inst.AddBIVar("phy_com_x", ph_comX);
			inst.AddBIVar("phy_com_y", ph_comY);
			inst.AddBIVar("phy_dynamic", ph_dynamic);
			inst.AddBIVar("phy_kinematic", ph_kinematic);
			inst.AddBIVar("phy_inertia", ph_inert);
			inst.AddBIVar("phy_mass", ph_mass);
			inst.AddBIVar("phy_sleeping", ph_sleep);
			inst.AddBIVar("timeline_index", tl_index);
			inst.AddBIVar("timeline_running", tl_running);
			inst.AddBIVar("timeline_speed", tl_speed);
			inst.AddBIVar("timeline_position", tl_position);
			inst.AddBIVar("timeline_loop", tl_loop);
			
			if (GameLayout.VersionCode >= GameLayout.VC_SEQINST_BUILTIN)
			{
				inst.AddBIVar("sequence_instance", sequence_instance);
			}
			
			if (GameLayout.VersionCode >= GameLayout.VC_INST_BUILTIN2)
			{
				inst.AddBIVar("on_ui_layer", on_ui_layer);
				inst.AddBIVar("collision_space", collision_space);
			}
			
			{
				// The placeholder carries the instance ID in arrayID; when it is selected,
				// GetInstanceVars returns BuiltInVars instead of Variables.
				Variable var = new Variable(kBuiltInNodeName);
				var.userCode = false;
				var.stringvalue = "";
				var.type = eVariableKind.InstanceNode;
				var.arrayID = ID;
				inst.Variables.Add(var);
			}
			
			// The user-variable count comes directly after the built-in block and its optional
			// fields.
			uint count = _Buff.ReadU32();

			/* Read the user variables */
			for (int i = 0; i < count; i++)
			{
				string str_;
				// In this layout the parser returns the name together with the value, whereas the
				// other layout reads the name as a separate string first.
				RValue val_ = m_responseParser.ReadRValueFromBuffer(_Buff, out str_);
				Variable var_ = new Variable(str_);
				inst.Variables.Add(var_);
				var_.SetValue(val_);
			}
			
			// The object index arrives unsigned and is cast to int for the lookup.
			yyObject obj = GameLayout.Instance.GetObjectFromID((int)obj_idx);
			if (obj != null)
				objectName = obj.Name;
			else
				objectName = null;
		}
		else
		{
			//no BI's - so get a full "real" var list from the game - one is required...
			//parse the next parts and add them as real variables to the instance
			uint count_var = _Buff.ReadU32();

			// Each entry is a name string followed by its value.
			for (int i = 0; i < count_var; i++)
			{
				
				string str_ = _Buff.ReadString();
				RValue val_ = ResponseParser.ReadRValueFromBuffer(_Buff);

				Variable var_ = new Variable(str_);
				Variables.Add(var_);
				var_.SetValue(val_);
			}

			//if both spellings of colouradd and colourmultiply are present, remove the pair that doesn't match the preferred spelling
			Variable var_ca;
			// Removal happens only when all four arrays are present: with USSpelling the British
			// pair is removed, otherwise the US pair. If, say, three of the four are present, all
			// of them stay.
			if ((var_ca = Variables.FirstOrDefault(_v => _v.type == eVariableKind.Array && _v.Name == "colouradd")) != null)
			{
				Variable var_ca0;
				if ((var_ca0 = Variables.FirstOrDefault(_v => _v.type == eVariableKind.Array && _v.Name == "coloradd")) != null)
				{
					Variable var_ca2;
					if ((var_ca2 = Variables.FirstOrDefault(_v => _v.type == eVariableKind.Array && _v.Name == "colourmultiply")) != null)
					{
						Variable var_ca3;
						if ((var_ca3 = Variables.FirstOrDefault(_v => _v.type == eVariableKind.Array && _v.Name == "colormultiply")) != null)
						{
							if (DebuggerManager.USSpelling)
							{
								Variables.Remove(var_ca);
								Variables.Remove(var_ca2);
							}
							else
							{
								Variables.Remove(var_ca0);
								Variables.Remove(var_ca3);
							}
						}
					}
				}
			}
		}
    }

    /// <summary>
    /// Selecting the placeholder node returns the built-ins, and any other variable returns the
    /// full Variables list.
    /// </summary>
    public List<Variable> GetInstanceVars(VarModel _varModel)
    {
        if (_varModel.var.type == eVariableKind.InstanceNode)
            return BuiltInVars;

        return Variables;
    }
}

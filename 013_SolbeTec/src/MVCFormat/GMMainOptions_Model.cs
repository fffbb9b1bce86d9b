/*
 * Holds the main project options: identifiers, game speed, colours, author and add-on strings,
 * plus a graphics and an audio options sub-model that it owns. Each serialised property reads
 * through GetConfigProperty with its backing field as the fallback, and writes through
 * SetConfigProperty followed by a change event. Copy and OverwriteWithModel move field values in
 * from another instance, and the many Sub-MVC overrides pass registration, dirty state, config
 * deltas and teardown down to the two child models. Finalise repairs missing defaults and defers
 * some fixes until the project has loaded.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.Core.Utils;
using eTargetPlatforms = SolbeTec.Resources.eTargetPlatforms;

#pragma warning disable 108 // Disable "CS0108 member hides inherited member; missing new keyword"
#pragma warning disable 114 // Disable "CS0114 member hides inherited member; missing override keyword"

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Serialisable model class; only members marked DataMember take part in the data contract, so
    /// option_dndproject and the controller and view accessors are never serialised.
    /// </summary>
    [DataContract]
    public class GMMainOptions_Model : GMOptionsBase_Model
    {
        /// <summary>
        /// Backing fields are the fallback values handed to GetConfigProperty and the values that
        /// Copy and OverwriteWithModel compare and assign directly, bypassing the config-aware
        /// getters.
        /// </summary>
        string m_option_gameguid = "";
        string m_option_gameid = "";
        /// <summary>
        /// Default of 60 matches the value Finalise assigns when a fresh project gets its first
        /// guid with a zero speed.
        /// </summary>
        int m_option_game_speed = 60;
        bool m_option_dndproject = false;
        bool m_option_mips_for_3d_textures = false;
        /// <summary>
        /// Colour defaults here are the same strings Finalise uses to rebuild a null colour.
        /// </summary>
        Colour m_option_draw_colour = new Colour("#ffffffff");
        Colour m_option_window_colour = new Colour("#000000ff");
        /// <summary>
        /// Kept as the string "0"; Finalise puts this back whenever the id is null, empty or
        /// whitespace.
        /// </summary>
        string m_option_steam_app_id = "0";
        bool m_option_sci_usesci = false;
        string m_option_author = "";
        string m_option_lastchanged = "";
        string m_addon_amazon_apis = "";
        string m_addon_google_play_services = "";
        /// <summary>
        /// Child models owned by this one; they start null and are only null-checked by the Sub-MVC
        /// methods below, while Finalise's deferred block indexes into them directly.
        /// </summary>
        GMGraphicsOptions_Model m_graphics_options;
        GMAudioOptions_Model m_audio_options;
        bool m_option_spine_licence = false;

        /// <summary>
        /// Parsed again on every read; stamped into m_mvcversion by the two non-cloning
        /// constructors.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.1"); } }

        /// <summary>
        /// Lazily builds the controller on first access via CreateController; the 'as' cast yields
        /// null if the stored controller is not a GMMainOptions_Controller.
        /// </summary>
        public new GMMainOptions_Controller controller
        {
            get
            {
                if (m_controller == null)
                {
                    CreateController();
                }
                return m_controller as GMMainOptions_Controller;
            }
        }
        /// <summary>
        /// Same lazy pattern as controller, using CreateView and an 'as' cast to
        /// GMMainOptions_View.
        /// </summary>
        public new GMMainOptions_View view
        {
            get
            {
                if (m_view == null)
                {
                    CreateView();
                }
                return m_view as GMMainOptions_View;
            }
        }

        /// <summary>
        /// Reports the options base type as the parent type, while parent simply returns this
        /// instance.
        /// </summary>
        public Type parentType { get { return typeof(GMOptionsBase_Model); } }
        public GMOptionsBase_Model parent { get { return this; } }

        /// <summary>
        /// Not backed by a field or config: both get and set go straight to the project
        /// controller's IsDnDProject flag, so the value lives on the project rather than on this
        /// model.
        /// </summary>
        public bool option_dndproject
        {
            get { return (SolbeTec.MVC.ResourceManager.ProjectController.IsDnDProject); }
            set
            {
                // Same guard as the other setters: nothing changes and no event fires while the
                // model is locked or deleted, or when ComparePropertyValue returns true for the
                // new and current values.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_dndproject))
                {
                    SolbeTec.MVC.ResourceManager.ProjectController.IsDnDProject = value;
                    Throw_OnChange("option_dndproject");
                }
            }
        }
        /// <summary>
        /// Every serialised property below follows one pattern: the getter casts whatever
        /// GetConfigProperty returns for its name, and the setter writes through SetConfigProperty
        /// and then raises Throw_OnChange with the same name string.
        /// </summary>
        [DataMember]
        public string option_gameguid
        {
            get { return (string)GetConfigProperty("option_gameguid", m_option_gameguid); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_gameguid))
                {
                    // SetConfigProperty receives the backing field by ref, so it can write the
                    // field itself as well as any config entry.
                    this.SetConfigProperty("option_gameguid", value, ref m_option_gameguid);
                    // The event name must match the property name exactly, because listeners
                    // receive only this string.
                    Throw_OnChange("option_gameguid");
                }
            }
        }
        [DataMember]
        public string option_gameid
        {
            get { return (string)GetConfigProperty("option_gameid", m_option_gameid); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_gameid))
                {
                    this.SetConfigProperty("option_gameid", value, ref m_option_gameid);
                    Throw_OnChange("option_gameid");
                }
            }
        }
        /// <summary>
        /// Getter casts to int, so whatever GetConfigProperty returns for this name must be a boxed
        /// int.
        /// </summary>
        [DataMember]
        public int option_game_speed
        {
            get { return (int)GetConfigProperty("option_game_speed", m_option_game_speed); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_game_speed))
                {
                    this.SetConfigProperty("option_game_speed", value, ref m_option_game_speed);
                    Throw_OnChange("option_game_speed");
                }
            }
        }
        [DataMember]
        public bool option_mips_for_3d_textures
        {
            get { return (bool)GetConfigProperty("option_mips_for_3d_textures", m_option_mips_for_3d_textures); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mips_for_3d_textures))
                {
                    this.SetConfigProperty("option_mips_for_3d_textures", value, ref m_option_mips_for_3d_textures);
                    Throw_OnChange("option_mips_for_3d_textures");
                }
            }
        }
        [DataMember]
        public Colour option_draw_colour
        {
            get { return (Colour)GetConfigProperty("option_draw_colour", m_option_draw_colour); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_draw_colour))
                {
                    this.SetConfigProperty("option_draw_colour", value, ref m_option_draw_colour);
                    Throw_OnChange("option_draw_colour");
                }
            }
        }
        [DataMember]
        public Colour option_window_colour
        {
            get { return (Colour)GetConfigProperty("option_window_colour", m_option_window_colour); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_window_colour))
                {
                    this.SetConfigProperty("option_window_colour", value, ref m_option_window_colour);
                    Throw_OnChange("option_window_colour");
                }
            }
        }
        [DataMember]
        public string option_steam_app_id
        {
            get { return (string)GetConfigProperty("option_steam_app_id", m_option_steam_app_id); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_steam_app_id))
                {
                    this.SetConfigProperty("option_steam_app_id", value, ref m_option_steam_app_id);
                    Throw_OnChange("option_steam_app_id");
                }
            }
        }
        [DataMember]
        public bool option_sci_usesci
        {
            get { return (bool)GetConfigProperty("option_sci_usesci", m_option_sci_usesci); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_sci_usesci))
                {
                    this.SetConfigProperty("option_sci_usesci", value, ref m_option_sci_usesci);
                    Throw_OnChange("option_sci_usesci");
                }
            }
        }
        [DataMember]
        public string option_author
        {
            get { return (string)GetConfigProperty("option_author", m_option_author); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_author))
                {
                    this.SetConfigProperty("option_author", value, ref m_option_author);
                    Throw_OnChange("option_author");
                }
            }
        }
        [DataMember]
        public string option_lastchanged
        {
            get { return (string)GetConfigProperty("option_lastchanged", m_option_lastchanged); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_lastchanged))
                {
                    this.SetConfigProperty("option_lastchanged", value, ref m_option_lastchanged);
                    Throw_OnChange("option_lastchanged");
                }
            }
        }
        [DataMember]
        public string addon_amazon_apis
        {
            get { return (string)GetConfigProperty("addon_amazon_apis", m_addon_amazon_apis); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, addon_amazon_apis))
                {
                    this.SetConfigProperty("addon_amazon_apis", value, ref m_addon_amazon_apis);
                    Throw_OnChange("addon_amazon_apis");
                }
            }
        }
        [DataMember]
        public string addon_google_play_services
        {
            get { return (string)GetConfigProperty("addon_google_play_services", m_addon_google_play_services); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, addon_google_play_services))
                {
                    this.SetConfigProperty("addon_google_play_services", value, ref m_addon_google_play_services);
                    Throw_OnChange("addon_google_play_services");
                }
            }
        }
        /// <summary>
        /// Sub-model properties use the same guard; assigning a new instance replaces the reference
        /// without deleting or disposing the old child.
        /// </summary>
        [DataMember]
        public GMGraphicsOptions_Model graphics_options
        {
            get { return (GMGraphicsOptions_Model)GetConfigProperty("graphics_options", m_graphics_options); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, graphics_options))
                {
                    this.SetConfigProperty("graphics_options", value, ref m_graphics_options);
                    Throw_OnChange("graphics_options");
                }
            }
        }
        [DataMember]
        public GMAudioOptions_Model audio_options
        {
            get { return (GMAudioOptions_Model)GetConfigProperty("audio_options", m_audio_options); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, audio_options))
                {
                    this.SetConfigProperty("audio_options", value, ref m_audio_options);
                    Throw_OnChange("audio_options");
                }
            }
        }
        [DataMember]
        public bool option_spine_licence
        {
            get { return (bool)GetConfigProperty("option_spine_licence", m_option_spine_licence); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_spine_licence))
                {
                    this.SetConfigProperty("option_spine_licence", value, ref m_option_spine_licence);
                    Throw_OnChange("option_spine_licence");
                }
            }
        }

        /// <summary>
        /// Constructor for a new model owned by a ModelManager; sets the model name and stamps the
        /// latest MVC version.
        /// </summary>
        public GMMainOptions_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMMainOptions";
            m_mvcversion = LatestMVCVersion;
        }
        /// <summary>
        /// Parameterless constructor, as used for deserialisation, with the same name and version
        /// stamping as the managed constructor.
        /// </summary>
        public GMMainOptions_Model() : base()
        {
            m_modelName = "GMMainOptions";
            m_mvcversion = LatestMVCVersion;
        }
        /// <summary>
        /// Cloning constructor; it sets only the model name and leaves m_mvcversion to whatever the
        /// base clone constructor provides.
        /// </summary>
        public GMMainOptions_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager, GMMainOptions_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMMainOptions";
        }
        /// <summary>
        /// Pulls each field from another model after the base copy, firing one change event per
        /// field that actually differed when _sendEvents is true; if _copyModel is not a
        /// GMMainOptions_Model, only the base copy happens.
        /// </summary>
        public override void Copy(SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            // A plain type test; a null or unrelated model gives null here and skips the field
            // copy entirely.
            GMMainOptions_Model inst = _copyModel is GMMainOptions_Model ? (GMMainOptions_Model)_copyModel : null;
            if (inst != null)
            {
                // Fields are compared with != rather than through the property getters, so a value
                // held only in a config layer is neither seen nor copied here.
                if (this.m_option_gameguid != inst.m_option_gameguid)
                {
                    this.m_option_gameguid = inst.m_option_gameguid;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_gameguid");
                    }
                }
                // Strings compare by value with !=, so copying an equal string raises no event.
                if (this.m_option_gameid != inst.m_option_gameid)
                {
                    this.m_option_gameid = inst.m_option_gameid;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_gameid");
                    }
                }
                if (this.m_option_game_speed != inst.m_option_game_speed)
                {
                    this.m_option_game_speed = inst.m_option_game_speed;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_game_speed");
                    }
                }
                if (this.m_option_mips_for_3d_textures != inst.m_option_mips_for_3d_textures)
                {
                    this.m_option_mips_for_3d_textures = inst.m_option_mips_for_3d_textures;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_mips_for_3d_textures");
                    }
                }
                if (this.m_option_draw_colour != inst.m_option_draw_colour)
                {
                    this.m_option_draw_colour = inst.m_option_draw_colour;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_draw_colour");
                    }
                }
                if (this.m_option_window_colour != inst.m_option_window_colour)
                {
                    this.m_option_window_colour = inst.m_option_window_colour;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_window_colour");
                    }
                }
                if (this.m_option_steam_app_id != inst.m_option_steam_app_id)
                {
                    this.m_option_steam_app_id = inst.m_option_steam_app_id;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_steam_app_id");
                    }
                }
                if (this.m_option_sci_usesci != inst.m_option_sci_usesci)
                {
                    this.m_option_sci_usesci = inst.m_option_sci_usesci;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_sci_usesci");
                    }
                }
                if (this.m_option_author != inst.m_option_author)
                {
                    this.m_option_author = inst.m_option_author;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_author");
                    }
                }
                if (this.m_option_lastchanged != inst.m_option_lastchanged)
                {
                    this.m_option_lastchanged = inst.m_option_lastchanged;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_lastchanged");
                    }
                }
                if (this.m_addon_amazon_apis != inst.m_addon_amazon_apis)
                {
                    this.m_addon_amazon_apis = inst.m_addon_amazon_apis;
                    if (_sendEvents)
                    {
                        Throw_OnChange("addon_amazon_apis");
                    }
                }
                if (this.m_addon_google_play_services != inst.m_addon_google_play_services)
                {
                    this.m_addon_google_play_services = inst.m_addon_google_play_services;
                    if (_sendEvents)
                    {
                        Throw_OnChange("addon_google_play_services");
                    }
                }
                // Child models are copied by cloning the source's child rather than sharing it, so
                // later edits to either model do not reach the other; a null source child makes
                // this one null too.
                if (this.m_graphics_options != inst.m_graphics_options)
                {
                    this.m_graphics_options = inst.m_graphics_options != null ? inst.m_graphics_options.Clone() : null;
                    if (_sendEvents)
                    {
                        Throw_OnChange("graphics_options");
                    }
                }
                if (this.m_audio_options != inst.m_audio_options)
                {
                    this.m_audio_options = inst.m_audio_options != null ? inst.m_audio_options.Clone() : null;
                    if (_sendEvents)
                    {
                        Throw_OnChange("audio_options");
                    }
                }
                if (this.m_option_spine_licence != inst.m_option_spine_licence)
                {
                    this.m_option_spine_licence = inst.m_option_spine_licence;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_spine_licence");
                    }
                }
            }
        }
        /// <summary>
        /// Like Copy, but it never raises events; instead, each field that differed is recorded in
        /// _changeList so the caller can report the changes afterwards.
        /// </summary>
        internal override void OverwriteWithModel(SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
            // The 'as' cast gives null for any other model type, in which case only the base
            // overwrite runs.
            GMMainOptions_Model  inst = _copyModel as GMMainOptions_Model ;
            if (inst != null)
            {
                if (this.m_option_gameguid != inst.m_option_gameguid)
                {
                    this.m_option_gameguid = inst.m_option_gameguid;
                    _changeList.Add(new ModelPropertyChange(this,"option_gameguid"));
                }
                if (this.m_option_gameid != inst.m_option_gameid)
                {
                    this.m_option_gameid = inst.m_option_gameid;
                    _changeList.Add(new ModelPropertyChange(this,"option_gameid"));
                }
                if (this.m_option_game_speed != inst.m_option_game_speed)
                {
                    this.m_option_game_speed = inst.m_option_game_speed;
                    _changeList.Add(new ModelPropertyChange(this,"option_game_speed"));
                }
                if (this.m_option_mips_for_3d_textures != inst.m_option_mips_for_3d_textures)
                {
                    this.m_option_mips_for_3d_textures = inst.m_option_mips_for_3d_textures;
                    _changeList.Add(new ModelPropertyChange(this,"option_mips_for_3d_textures"));
                }
                if (this.m_option_draw_colour != inst.m_option_draw_colour)
                {
                    this.m_option_draw_colour = inst.m_option_draw_colour;
                    _changeList.Add(new ModelPropertyChange(this,"option_draw_colour"));
                }
                if (this.m_option_window_colour != inst.m_option_window_colour)
                {
                    this.m_option_window_colour = inst.m_option_window_colour;
                    _changeList.Add(new ModelPropertyChange(this,"option_window_colour"));
                }
                if (this.m_option_steam_app_id != inst.m_option_steam_app_id)
                {
                    this.m_option_steam_app_id = inst.m_option_steam_app_id;
                    _changeList.Add(new ModelPropertyChange(this,"option_steam_app_id"));
                }
                if (this.m_option_sci_usesci != inst.m_option_sci_usesci)
                {
                    this.m_option_sci_usesci = inst.m_option_sci_usesci;
                    _changeList.Add(new ModelPropertyChange(this,"option_sci_usesci"));
                }
                if (this.m_option_author != inst.m_option_author)
                {
                    this.m_option_author = inst.m_option_author;
                    _changeList.Add(new ModelPropertyChange(this,"option_author"));
                }
                if (this.m_option_lastchanged != inst.m_option_lastchanged)
                {
                    this.m_option_lastchanged = inst.m_option_lastchanged;
                    _changeList.Add(new ModelPropertyChange(this,"option_lastchanged"));
                }
                if (this.m_addon_amazon_apis != inst.m_addon_amazon_apis)
                {
                    this.m_addon_amazon_apis = inst.m_addon_amazon_apis;
                    _changeList.Add(new ModelPropertyChange(this,"addon_amazon_apis"));
                }
                if (this.m_addon_google_play_services != inst.m_addon_google_play_services)
                {
                    this.m_addon_google_play_services = inst.m_addon_google_play_services;
                    _changeList.Add(new ModelPropertyChange(this,"addon_google_play_services"));
                }
                // Unlike Copy, the child model reference itself is assigned here, so both models
                // end up sharing the same graphics options instance.
                if (this.m_graphics_options != inst.m_graphics_options)
                {
                    this.m_graphics_options = inst.m_graphics_options;
                    _changeList.Add(new ModelPropertyChange(this,"graphics_options"));
                }
                // Audio options are shared by reference in the same way as graphics options.
                if (this.m_audio_options != inst.m_audio_options)
                {
                    this.m_audio_options = inst.m_audio_options;
                    _changeList.Add(new ModelPropertyChange(this,"audio_options"));
                }
                if (this.m_option_spine_licence != inst.m_option_spine_licence)
                {
                    this.m_option_spine_licence = inst.m_option_spine_licence;
                    _changeList.Add(new ModelPropertyChange(this,"option_spine_licence"));
                }
            }
        }
        /// <summary>
        /// Returns the base list followed by each non-null child and then that child's own
        /// descendants, a depth-first order; for example, a graphics child with sub-models G1 and
        /// G2 and an audio child with none yields base entries, graphics, G1, G2, audio.
        /// </summary>
        public override List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
        {
            List<SolbeTec.MVC.ModelBase> results = base.AllSubMVCModels();
            // Graphics_Options
            if (m_graphics_options != null)
            {
                results.Add(m_graphics_options);
                results.AddRange(m_graphics_options.AllSubMVCModels());
            }
            // Audio_Options
            if (m_audio_options != null)
            {
                results.Add(m_audio_options);
                results.AddRange(m_audio_options.AllSubMVCModels());
            }
            return (results);
        }
        /// <summary>
        /// CreateAccess is given the concrete controller type, which the controller property later
        /// casts back to.
        /// </summary>
        protected override void CreateController()
        {
            this.m_controller = CreateAccess(typeof(GMMainOptions_Controller));
        }
        protected override void CreateView()
        {
            this.m_view = CreateAccess(typeof(GMMainOptions_View));
        }
        /// <summary>
        /// Deletes both children before the base runs its own deletion steps, so owned sub-models
        /// go first.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            // Graphics_Options
            if (m_graphics_options != null)
            {
                m_graphics_options.Delete();
            }
            // Audio_Options
            if (m_audio_options != null)
            {
                m_audio_options.Delete();
            }
            base.DeleteMVCObjectReferences();
        }
        /// <summary>
        /// Destroys the children first, then lets the base destroy its references, the same order
        /// as deletion.
        /// </summary>
        internal override void DestroyMVCObjectReferences()
        {
            // Graphics_Options
            if (m_graphics_options != null)
            {
                m_graphics_options.Destroy();
            }
            // Audio_Options
            if (m_audio_options != null)
            {
                m_audio_options.Destroy();
            }
            base.DestroyMVCObjectReferences();
        }
        /// <summary>
        /// Disposal follows the same children-first order as delete and destroy.
        /// </summary>
        internal override void DisposeMVCObjectReferences()
        {
            // Graphics_Options
            if (m_graphics_options != null)
            {
                m_graphics_options.Dispose();
            }
            // Audio_Options
            if (m_audio_options != null)
            {
                m_audio_options.Dispose();
            }
            base.DisposeMVCObjectReferences();
        }

        /// <summary>
        /// No collection fields of its own, so pushing and popping a config only forwards to the
        /// base.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);
        }
        internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();
        }

        /// <summary>
        /// Replays a reflected method call on each non-null child, reading them through the
        /// config-aware properties rather than the fields; _params is passed unchanged to both.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
            if (this.graphics_options != null)
            {
                _method.Invoke(this.graphics_options, _params);
            }
            if (this.audio_options != null)
            {
                _method.Invoke(this.audio_options, _params);
            }
        }

        /// <summary>
        /// Lets each child add its own deltas into the shared dictionary, keyed first by config
        /// name and then by Guid, so one dictionary gathers the deltas of the whole tree.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (this.graphics_options != null)
            {
                this.graphics_options.AbsorbConfigDeltas(_configDeltas);
            }
            if (this.audio_options != null)
            {
                this.audio_options.AbsorbConfigDeltas(_configDeltas);
            }
        }
        /// <summary>
        /// Short-circuits: a dirty graphics child returns true without checking audio or the base;
        /// only when neither child is dirty does the base decide.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            if ((m_graphics_options != null) && m_graphics_options.CheckDirty())
            {
                return (true);
            }
            if ((m_audio_options != null) && m_audio_options.CheckDirty())
            {
                return (true);
            }
            return (base.CheckSubMVCDirty());
        }
        /// <summary>
        /// Pushes the same dirty flag to both children before the base, so setting false here
        /// clears the whole subtree.
        /// </summary>
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_graphics_options != null)
            {
                m_graphics_options.SetDirty(_dirty);
            }
            if (m_audio_options != null)
            {
                m_audio_options.SetDirty(_dirty);
            }
            base.SetSubMVCDirty(_dirty);
        }
        /// <summary>
        /// Registers each child with the ModelManager and then recurses into its own sub-models
        /// before the base registers its own, so a full tree is registered top-down.
        /// </summary>
        public override void RegisterSubMVCModels()
        {
            // Graphics_Options
            if (m_graphics_options != null)
            {
                ModelManager.RegisterObject(m_graphics_options);
                m_graphics_options.RegisterSubMVCModels();
            }
            // Audio_Options
            if (m_audio_options != null)
            {
                ModelManager.RegisterObject(m_audio_options);
                m_audio_options.RegisterSubMVCModels();
            }
            base.RegisterSubMVCModels();
        }
        /// <summary>
        /// Mirrors RegisterSubMVCModels but calls ReregisterObject, keeping the same
        /// child-then-descendants order.
        /// </summary>
        internal override void ReregisterSubMVCModels()
        {
            // Graphics_Options
            if (m_graphics_options != null)
            {
                ModelManager.ReregisterObject(m_graphics_options);
                m_graphics_options.ReregisterSubMVCModels();
            }
            // Audio_Options
            if (m_audio_options != null)
            {
                ModelManager.ReregisterObject(m_audio_options);
                m_audio_options.ReregisterSubMVCModels();
            }
            base.ReregisterSubMVCModels();
        }
        /// <summary>
        /// Clears the named config's deltas on each non-null child, then on the base.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (this.graphics_options != null)
            {
                this.graphics_options.ClearConfigDelta(_config);
            }
            if (this.audio_options != null)
            {
                this.audio_options.ClearConfigDelta(_config);
            }
            base.ClearSubMVCConfigDeltas(_config);
        }
        /// <summary>
        /// Repairs missing values after loading; every assignment goes through a property setter,
        /// so it only takes effect on an unlocked, undeleted model and raises change events.
        /// </summary>
        public override void Finalise()
        {
            // A null colour, such as one absent from loaded data, is replaced with the same
            // default the field starts with.
            if (null == option_draw_colour)
            {
                option_draw_colour = new Colour("#ffffffff");
            }
            if (null == option_window_colour)
            {
                option_window_colour = new Colour("#000000ff");
            }
            // Add-on strings are normalised from null to empty so later string handling need not
            // null-check them.
            if (this.addon_amazon_apis == null)
            {
                this.addon_amazon_apis = "";
            }
            if (this.addon_google_play_services == null)
            {
                this.addon_google_play_services = "";
            }
            
            // This block is handed to SolbeTec.IDE.OnProjectLoaded.DoOnce rather than run inline,
            // so it does not run during this Finalise call itself.
            SolbeTec.IDE.OnProjectLoaded.DoOnce(_ =>
            {
                // An empty guid marks the project as needing an identity: a new guid is generated,
                // and a zero speed becomes 60; for example, empty guid and speed 0 gives a new
                // guid and speed 60, so the check below then sees 60 and leaves it.
                if (string.IsNullOrEmpty(option_gameguid))
                {
                    option_gameguid = System.Guid.NewGuid().ToString();
                    if (0 == option_game_speed)
                    {
                        option_game_speed = 60;
                    }
                }
                // Reached with a zero speed only when a guid already existed; for example, a
                // stored guid with speed 0 ends with speed 30, not 60.
                if (0 == option_game_speed)
                {
                    option_game_speed = 30;
                }
                // Indexes the first texture group without null or length checks, so
                // graphics_options must be set and hold at least one group by the time this runs;
                // that first group is forced to target every platform.
                if (graphics_options.textureGroups[0].targets != eTargetPlatforms.AllPlatforms)
                {
                    graphics_options.textureGroups[0].targets = eTargetPlatforms.AllPlatforms;
                }

                // Same rule for audio: the first audio group must exist and is forced to target
                // every platform.
                if (audio_options.audioGroups[0].targets != eTargetPlatforms.AllPlatforms)
                {
                    audio_options.audioGroups[0].targets = eTargetPlatforms.AllPlatforms;
                }
            });

            // A blank, empty or null Steam app id is reset to "0", the field's default.
            if (string.IsNullOrWhiteSpace(option_steam_app_id))
            {
                option_steam_app_id = "0";
            }
            option_dndproject = SolbeTec.MVC.ResourceManager.ProjectController.IsDnDProject;
            // Children are finalised after this model's own repairs and before the base, and only
            // when present.
            if (m_graphics_options != null)
            {
                m_graphics_options.Finalise();
            }
            if (m_audio_options != null)
            {
                m_audio_options.Finalise();
            }
            base.Finalise();
        }

        /// <summary>
        /// Hides the base Clone to return the concrete type; the cast assumes base.Clone produces a
        /// GMMainOptions_Model.
        /// </summary>
        public new GMMainOptions_Model Clone()
        {
            return ((GMMainOptions_Model)base.Clone());
        }

        /// <summary>
        /// Nested data contract holding a set of boolean flags and one path string that the outer
        /// model has no properties for.
        /// </summary>
        [DataContract]
        internal class OriginalFormat
        {
            [DataMember]
            internal bool option_shortcircuit
            {
                get;
                set;
            }
            [DataMember]
            internal bool option_use_fast_collision
            {
                get;
                set;
            }
            [DataMember]
            internal bool option_displayerrors
            {
                get;
                set;
            }
            [DataMember]
            internal bool option_writeerrors
            {
                get;
                set;
            }
            [DataMember]
            internal bool option_aborterrors
            {
                get;
                set;
            }
            [DataMember]
            internal bool option_variableerrors
            {
                get;
                set;
            }
            [DataMember]
            internal bool option_argumenterrors
            {
                get;
                set;
            }
            [DataMember]
            internal string option_steam_sdk_path
            {
                get;
                set;
            }
        }
    }
}
#pragma warning restore 108 // Restore "CS0108 member hides inherited member; missing new keyword"
#pragma warning restore 114 // Restore "CS0114 member hides inherited member; missing override keyword"

/*
 * Holds the tvOS options of a project as serializable properties (display and bundle names, build
 * version, output folder, team id, icon, top-shelf and splash image paths, splash time, scaling,
 * texture page size and cursor flag). Each getter reads through GetConfigProperty with its key and
 * backing field. Each setter ignores writes while the model is locked or deleted or the value is
 * unchanged, then stores through SetConfigProperty and raises Throw_OnChange. Copy and
 * OverwriteWithModel move backing fields from another model of the same type, either raising
 * change events or recording ModelPropertyChange entries. Finalise and FixDeprecatedValues put
 * default paths back into six image options when they are blank or the file is reported missing,
 * and call the base version last.
 */
using Core;
using System;
using System.Reflection;
using System.Reflection.Emit;
using SolbeTec;
using SolbeTec.MVC;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using Core.CoreOS.FileAPI;
using SolbeTec.Resources;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace SolbeTec.MVCFormat
{
    #region Model
    /// <summary>
    /// Every option below carries DataMember so that it is part of the data contract. The
    /// controller and view are built on first use by the properties that expose them.
    /// </summary>
    [DataContract()]
    public class GMtvOSOptions_Model : GMOptionsBase_Model
    {
        /// <summary>
        /// A new MVCVersion is parsed from the literal on every read. Only the two non-clone
        /// constructors copy it into m_mvcversion.
        /// </summary>
        internal static MVCVersion LatestMVCVersion
        {
            get
            {
                // Any change to this literal alters the version stamped on every newly constructed
                // model of this type.
                return MVCVersion.Parse( "1.0" );
            }
        }
        /// <summary>
        /// The controller is created lazily: the first read calls CreateController, which stores
        /// the result of CreateAccess in m_controller. Later reads reuse that object.
        /// </summary>
        public GMtvOSOptions_Controller controller
        {
            get
            {
                if ( m_controller == null )
                {
                    CreateController();
                }
                // The as cast gives null instead of throwing if m_controller holds an object of
                // another type.
                return m_controller as GMtvOSOptions_Controller;
            }
        }

        /// <summary>
        /// Works like controller: CreateView fills m_view on the first read, and the as cast yields
        /// null for an object of another type.
        /// </summary>
        public GMtvOSOptions_View view
        {
            get
            {
                if ( m_view == null )
                {
                    CreateView();
                }
                return m_view as GMtvOSOptions_View;
            }
        }

        /// <summary>
        /// Always reports the base options model type, whatever the runtime type of this instance.
        /// </summary>
        public Type parentType
        {
            get
            {
                return typeof( GMOptionsBase_Model );
            }
        }
        /// <summary>
        /// Returns this same instance typed as the base model, not a separate parent object, so
        /// changes made through it are changes to this model.
        /// </summary>
        public GMOptionsBase_Model parent
        {
            get
            {
                return ( this );
            }
        }

        /// <summary>
        /// Backing field, and the default for a model built in code. As with every option below,
        /// the getter passes GetConfigProperty the key string and this field, then casts the
        /// returned object. The key text must therefore match the property name exactly, and the
        /// stored value must have the property's type or the cast throws.
        /// </summary>
        private string m_option_tvos_display_name = "Made in GameMaker Studio 2";
        [DataMember()]
        public string option_tvos_display_name
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_display_name", m_option_tvos_display_name )    ; }
            set
            {
                // Writes are dropped without any signal while m_locked or m_deleted is set. The
                // equality test compares against the getter's result rather than the raw field, so
                // a value equal to the current one causes no store and no change event.
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_display_name ) )
                {
                    // The field is passed by ref so SetConfigProperty can update it along with the
                    // config keyed by the string. The change event follows the store, so handlers
                    // that read the property see the new value.
                    SetConfigProperty < string > ( "option_tvos_display_name", value, ref m_option_tvos_display_name ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_display_name" );
                }                    
            }
        }

        /// <summary>
        /// Default bundle identifier. No format check is made here, so the setter stores any
        /// string, including null.
        /// </summary>
        private string m_option_tvos_bundle_name = "com.company.game";
        [DataMember()]
        public string option_tvos_bundle_name
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_bundle_name", m_option_tvos_bundle_name )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_bundle_name ) )
                {
                    SetConfigProperty < string > ( "option_tvos_bundle_name", value, ref m_option_tvos_bundle_name ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_bundle_name" );
                }                    
            }
        }

        /// <summary>
        /// Each model starts with its own freshly constructed BuildVersion. The getter casts the
        /// config result back to BuildVersion, so a stored value of another type throws on read.
        /// </summary>
        private BuildVersion m_option_tvos_version = new BuildVersion();
        [DataMember()]
        public BuildVersion option_tvos_version
        {
            get
            {    return ( BuildVersion )GetConfigProperty ( "option_tvos_version", m_option_tvos_version )    ; }
            set
            {
                // For this type, ComparePropertyValue decides whether the new version counts as a
                // change. Only when it reports a difference is the value stored and
                // option_tvos_version raised.
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_version ) )
                {
                    SetConfigProperty < BuildVersion > ( "option_tvos_version", value, ref m_option_tvos_version ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_version" );
                }                    
            }
        }

        /// <summary>
        /// Default output folder. It is kept as plain text, and nothing in this class expands or
        /// checks the path.
        /// </summary>
        private string m_option_tvos_output_dir = "~/GameMakerStudio2/tvOS";
        [DataMember()]
        public string option_tvos_output_dir
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_output_dir", m_option_tvos_output_dir )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_output_dir ) )
                {
                    SetConfigProperty < string > ( "option_tvos_output_dir", value, ref m_option_tvos_output_dir ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_output_dir" );
                }                    
            }
        }

        /// <summary>
        /// Starts empty, and Finalise does not refill it, so an empty team id stays empty unless
        /// someone sets it.
        /// </summary>
        private string m_option_tvos_team_id = "";
        [DataMember()]
        public string option_tvos_team_id
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_team_id", m_option_tvos_team_id )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_team_id ) )
                {
                    SetConfigProperty < string > ( "option_tvos_team_id", value, ref m_option_tvos_team_id ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_team_id" );
                }                    
            }
        }

        /// <summary>
        /// The image defaults start with the ${base_options_dir} token and use backslash
        /// separators. The literals for 400_2x, topshelf, topshelf_2x, topshelf_wide,
        /// topshelf_wide_2x and splashscreen_2x are repeated in Finalise and FixDeprecatedValues,
        /// so a changed default must be changed in all three places. This 400 icon has no such
        /// repeat.
        /// </summary>
        private string m_option_tvos_icon_400 = "${base_options_dir}\\tvos\\icons\\400.png";
        [DataMember()]
        public string option_tvos_icon_400
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_icon_400", m_option_tvos_icon_400 )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_icon_400 ) )
                {
                    SetConfigProperty < string > ( "option_tvos_icon_400", value, ref m_option_tvos_icon_400 ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_icon_400" );
                }                    
            }
        }

        /// <summary>
        /// Finalise refills this path when it is blank, and FixDeprecatedValues resets it when
        /// FileExists reports FileNotFound.
        /// </summary>
        private string m_option_tvos_icon_400_2x = "${base_options_dir}\\tvos\\icons\\400_2x.png";
        [DataMember()]
        public string option_tvos_icon_400_2x
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_icon_400_2x", m_option_tvos_icon_400_2x )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_icon_400_2x ) )
                {
                    SetConfigProperty < string > ( "option_tvos_icon_400_2x", value, ref m_option_tvos_icon_400_2x ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_icon_400_2x" );
                }                    
            }
        }

        /// <summary>
        /// Neither Finalise nor FixDeprecatedValues restores this path, so a blank value or a
        /// missing file is left as it is.
        /// </summary>
        private string m_option_tvos_icon_1280 = "${base_options_dir}\\tvos\\icons\\1280.png";
        [DataMember()]
        public string option_tvos_icon_1280
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_icon_1280", m_option_tvos_icon_1280 )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_icon_1280 ) )
                {
                    SetConfigProperty < string > ( "option_tvos_icon_1280", value, ref m_option_tvos_icon_1280 ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_icon_1280" );
                }                    
            }
        }

        /// <summary>
        /// One of the four top-shelf images. All four are refilled by Finalise when blank and reset
        /// by FixDeprecatedValues when missing.
        /// </summary>
        private string m_option_tvos_topshelf = "${base_options_dir}\\tvos\\topshelf\\topshelf.png";
        [DataMember()]
        public string option_tvos_topshelf
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_topshelf", m_option_tvos_topshelf )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_topshelf ) )
                {
                    SetConfigProperty < string > ( "option_tvos_topshelf", value, ref m_option_tvos_topshelf ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_topshelf" );
                }                    
            }
        }

        private string m_option_tvos_topshelf_2x = "${base_options_dir}\\tvos\\topshelf\\topshelf_2x.png";
        [DataMember()]
        public string option_tvos_topshelf_2x
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_topshelf_2x", m_option_tvos_topshelf_2x )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_topshelf_2x ) )
                {
                    SetConfigProperty < string > ( "option_tvos_topshelf_2x", value, ref m_option_tvos_topshelf_2x ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_topshelf_2x" );
                }                    
            }
        }

        private string m_option_tvos_topshelf_wide = "${base_options_dir}\\tvos\\topshelf\\topshelf_wide.png";
        [DataMember()]
        public string option_tvos_topshelf_wide
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_topshelf_wide", m_option_tvos_topshelf_wide )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_topshelf_wide ) )
                {
                    SetConfigProperty < string > ( "option_tvos_topshelf_wide", value, ref m_option_tvos_topshelf_wide ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_topshelf_wide" );
                }                    
            }
        }

        private string m_option_tvos_topshelf_wide_2x = "${base_options_dir}\\tvos\\topshelf\\topshelf_wide_2x.png";
        [DataMember()]
        public string option_tvos_topshelf_wide_2x
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_topshelf_wide_2x", m_option_tvos_topshelf_wide_2x )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_topshelf_wide_2x ) )
                {
                    SetConfigProperty < string > ( "option_tvos_topshelf_wide_2x", value, ref m_option_tvos_topshelf_wide_2x ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_topshelf_wide_2x" );
                }                    
            }
        }

        /// <summary>
        /// Like the 400 and 1280 icons, the 1x splash path is not among those Finalise and
        /// FixDeprecatedValues restore. Only its 2x partner below is.
        /// </summary>
        private string m_option_tvos_splashscreen = "${base_options_dir}\\tvos\\splash\\splash.png";
        [DataMember()]
        public string option_tvos_splashscreen
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_splashscreen", m_option_tvos_splashscreen )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_splashscreen ) )
                {
                    SetConfigProperty < string > ( "option_tvos_splashscreen", value, ref m_option_tvos_splashscreen ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_splashscreen" );
                }                    
            }
        }

        /// <summary>
        /// Refilled when blank and reset when missing. It is also the last of the six checks in
        /// Finalise, so it decides the final value of wasAdded whenever it is blank.
        /// </summary>
        private string m_option_tvos_splashscreen_2x = "${base_options_dir}\\tvos\\splash\\splash_2x.png";
        [DataMember()]
        public string option_tvos_splashscreen_2x
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_splashscreen_2x", m_option_tvos_splashscreen_2x )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_splashscreen_2x ) )
                {
                    SetConfigProperty < string > ( "option_tvos_splashscreen_2x", value, ref m_option_tvos_splashscreen_2x ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_splashscreen_2x" );
                }                    
            }
        }

        /// <summary>
        /// No initializer, so the default is 0. The getter unboxes with an int cast, which throws
        /// if the config holds the value boxed as any other numeric type, for example a long.
        /// </summary>
        private int m_option_tvos_splash_time;
        [DataMember()]
        public int option_tvos_splash_time
        {
            get
            {    return ( int )GetConfigProperty ( "option_tvos_splash_time", m_option_tvos_splash_time )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_splash_time ) )
                {
                    SetConfigProperty < int > ( "option_tvos_splash_time", value, ref m_option_tvos_splash_time ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_splash_time" );
                }                    
            }
        }

        /// <summary>
        /// Starts true, unlike the other flag here. The bool cast in the getter needs the stored
        /// value to be a boxed bool.
        /// </summary>
        private bool m_option_tvos_interpolate_pixels = true;
        [DataMember()]
        public bool option_tvos_interpolate_pixels
        {
            get
            {    return ( bool )GetConfigProperty ( "option_tvos_interpolate_pixels", m_option_tvos_interpolate_pixels )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_interpolate_pixels ) )
                {
                    SetConfigProperty < bool > ( "option_tvos_interpolate_pixels", value, ref m_option_tvos_interpolate_pixels ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_interpolate_pixels" );
                }                    
            }
        }

        /// <summary>
        /// Defaults to 0. This class puts no range on it, so negative or large values pass through
        /// the setter unchanged.
        /// </summary>
        private int m_option_tvos_scale;
        [DataMember()]
        public int option_tvos_scale
        {
            get
            {    return ( int )GetConfigProperty ( "option_tvos_scale", m_option_tvos_scale )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_scale ) )
                {
                    SetConfigProperty < int > ( "option_tvos_scale", value, ref m_option_tvos_scale ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_scale" );
                }                    
            }
        }

        /// <summary>
        /// Kept as text such as the default 2048x2048. Nothing here parses or validates the size,
        /// so any string the setter receives is stored.
        /// </summary>
        private string m_option_tvos_texture_page = "2048x2048";
        [DataMember()]
        public string option_tvos_texture_page
        {
            get
            {    return ( string )GetConfigProperty ( "option_tvos_texture_page", m_option_tvos_texture_page )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_texture_page ) )
                {
                    SetConfigProperty < string > ( "option_tvos_texture_page", value, ref m_option_tvos_texture_page ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_texture_page" );
                }                    
            }
        }

        /// <summary>
        /// No initializer, so the cursor flag starts false.
        /// </summary>
        private bool m_option_tvos_display_cursor;
        [DataMember()]
        public bool option_tvos_display_cursor
        {
            get
            {    return ( bool )GetConfigProperty ( "option_tvos_display_cursor", m_option_tvos_display_cursor )    ; }
            set
            {
                if ( !m_locked && !m_deleted && !ComparePropertyValue ( value, option_tvos_display_cursor ) )
                {
                    SetConfigProperty < bool > ( "option_tvos_display_cursor", value, ref m_option_tvos_display_cursor ) ;
                    // we have an onChange function, so call it
                    Throw_OnChange( "option_tvos_display_cursor" );
                }                    
            }
        }

        /// <summary>
        /// Sets the model name and stamps the current MVC version after the base constructor has
        /// run. The option fields already hold their initializer defaults at that point.
        /// </summary>
        public GMtvOSOptions_Model() : base(  )
        {
            m_modelName = "GMtvOSOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Same stamping as the parameterless constructor, for a model created with an id under a
        /// ModelManager.
        /// </summary>
        public GMtvOSOptions_Model ( Guid _id, ModelManager _pModelManager ) : base( _id, _pModelManager )
        {
            m_modelName = "GMtvOSOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Passes the source model to the base constructor. It sets the name but not m_mvcversion,
        /// so the version is whatever the base constructor leaves, not LatestMVCVersion.
        /// </summary>
        public GMtvOSOptions_Model ( Guid _id, ModelManager _pModelManager, GMtvOSOptions_Model _cloneModel ) : base( _id, _pModelManager, _cloneModel )
        {
            m_modelName = "GMtvOSOptions";
        }

        /// <summary>
        /// Runs the base copy first. If _copyModel is not of this type, the as cast gives null and
        /// only the base part is copied.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            GMtvOSOptions_Model modelToCopy = _copyModel as GMtvOSOptions_Model;
            if (modelToCopy != null)
            {
                
                // Each option is copied by assigning the backing field directly, which bypasses
                // the setter's lock and deleted checks and SetConfigProperty. An option whose
                // value already matches is skipped and raises nothing.
                if (m_option_tvos_display_name != modelToCopy.m_option_tvos_display_name)
                {
                    m_option_tvos_display_name = modelToCopy.m_option_tvos_display_name;
                    // With _sendEvents false the fields still change, but no handler hears of it.
                    // For example, copying a model whose display name differs updates the field
                    // without raising option_tvos_display_name.
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_display_name");
                    }
                }
                
                if (m_option_tvos_bundle_name != modelToCopy.m_option_tvos_bundle_name)
                {
                    m_option_tvos_bundle_name = modelToCopy.m_option_tvos_bundle_name;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_bundle_name");
                    }
                }
                
                // The != here is whatever comparison BuildVersion defines. An event fires only
                // when that comparison reports the two values as different.
                if (m_option_tvos_version != modelToCopy.m_option_tvos_version)
                {
                    m_option_tvos_version = modelToCopy.m_option_tvos_version;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_version");
                    }
                }
                
                if (m_option_tvos_output_dir != modelToCopy.m_option_tvos_output_dir)
                {
                    m_option_tvos_output_dir = modelToCopy.m_option_tvos_output_dir;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_output_dir");
                    }
                }
                
                if (m_option_tvos_team_id != modelToCopy.m_option_tvos_team_id)
                {
                    m_option_tvos_team_id = modelToCopy.m_option_tvos_team_id;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_team_id");
                    }
                }
                
                if (m_option_tvos_icon_400 != modelToCopy.m_option_tvos_icon_400)
                {
                    m_option_tvos_icon_400 = modelToCopy.m_option_tvos_icon_400;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_icon_400");
                    }
                }
                
                if (m_option_tvos_icon_400_2x != modelToCopy.m_option_tvos_icon_400_2x)
                {
                    m_option_tvos_icon_400_2x = modelToCopy.m_option_tvos_icon_400_2x;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_icon_400_2x");
                    }
                }
                
                if (m_option_tvos_icon_1280 != modelToCopy.m_option_tvos_icon_1280)
                {
                    m_option_tvos_icon_1280 = modelToCopy.m_option_tvos_icon_1280;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_icon_1280");
                    }
                }
                
                if (m_option_tvos_topshelf != modelToCopy.m_option_tvos_topshelf)
                {
                    m_option_tvos_topshelf = modelToCopy.m_option_tvos_topshelf;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_topshelf");
                    }
                }
                
                if (m_option_tvos_topshelf_2x != modelToCopy.m_option_tvos_topshelf_2x)
                {
                    m_option_tvos_topshelf_2x = modelToCopy.m_option_tvos_topshelf_2x;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_topshelf_2x");
                    }
                }
                
                if (m_option_tvos_topshelf_wide != modelToCopy.m_option_tvos_topshelf_wide)
                {
                    m_option_tvos_topshelf_wide = modelToCopy.m_option_tvos_topshelf_wide;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_topshelf_wide");
                    }
                }
                
                if (m_option_tvos_topshelf_wide_2x != modelToCopy.m_option_tvos_topshelf_wide_2x)
                {
                    m_option_tvos_topshelf_wide_2x = modelToCopy.m_option_tvos_topshelf_wide_2x;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_topshelf_wide_2x");
                    }
                }
                
                if (m_option_tvos_splashscreen != modelToCopy.m_option_tvos_splashscreen)
                {
                    m_option_tvos_splashscreen = modelToCopy.m_option_tvos_splashscreen;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_splashscreen");
                    }
                }
                
                if (m_option_tvos_splashscreen_2x != modelToCopy.m_option_tvos_splashscreen_2x)
                {
                    m_option_tvos_splashscreen_2x = modelToCopy.m_option_tvos_splashscreen_2x;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_splashscreen_2x");
                    }
                }
                
                // Value types such as this int and the bools below compare by value. Going from 0
                // to 0 raises nothing, going from 0 to 2 raises once.
                if (m_option_tvos_splash_time != modelToCopy.m_option_tvos_splash_time)
                {
                    m_option_tvos_splash_time = modelToCopy.m_option_tvos_splash_time;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_splash_time");
                    }
                }
                
                if (m_option_tvos_interpolate_pixels != modelToCopy.m_option_tvos_interpolate_pixels)
                {
                    m_option_tvos_interpolate_pixels = modelToCopy.m_option_tvos_interpolate_pixels;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_interpolate_pixels");
                    }
                }
                
                if (m_option_tvos_scale != modelToCopy.m_option_tvos_scale)
                {
                    m_option_tvos_scale = modelToCopy.m_option_tvos_scale;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_scale");
                    }
                }
                
                if (m_option_tvos_texture_page != modelToCopy.m_option_tvos_texture_page)
                {
                    m_option_tvos_texture_page = modelToCopy.m_option_tvos_texture_page;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_texture_page");
                    }
                }
                
                // Last option. Events fire in declaration order, one per changed field, after the
                // base class has finished its own copy.
                if (m_option_tvos_display_cursor != modelToCopy.m_option_tvos_display_cursor)
                {
                    m_option_tvos_display_cursor = modelToCopy.m_option_tvos_display_cursor;
                    if (_sendEvents)
                    {
                        Throw_OnChange("option_tvos_display_cursor");
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors Copy but never raises events. Each changed option is added to the caller's
        /// _changeList instead, so the caller decides when to publish them. If _changeList is null,
        /// the first differing option throws on Add.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList );
            GMtvOSOptions_Model modelToCopy = _copyModel as GMtvOSOptions_Model;
            if (modelToCopy != null)
            {
                
                if (m_option_tvos_display_name != modelToCopy.m_option_tvos_display_name)
                {
                    m_option_tvos_display_name = modelToCopy.m_option_tvos_display_name;
                    // The change entry is recorded after the field is written, so anything that
                    // later processes the list reads the new value from this model.
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_display_name" ) );
                }
                
                if (m_option_tvos_bundle_name != modelToCopy.m_option_tvos_bundle_name)
                {
                    m_option_tvos_bundle_name = modelToCopy.m_option_tvos_bundle_name;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_bundle_name" ) );
                }
                
                // As in Copy, whether the version counts as changed depends on the != that
                // BuildVersion defines.
                if (m_option_tvos_version != modelToCopy.m_option_tvos_version)
                {
                    m_option_tvos_version = modelToCopy.m_option_tvos_version;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_version" ) );
                }
                
                if (m_option_tvos_output_dir != modelToCopy.m_option_tvos_output_dir)
                {
                    m_option_tvos_output_dir = modelToCopy.m_option_tvos_output_dir;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_output_dir" ) );
                }
                
                if (m_option_tvos_team_id != modelToCopy.m_option_tvos_team_id)
                {
                    m_option_tvos_team_id = modelToCopy.m_option_tvos_team_id;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_team_id" ) );
                }
                
                if (m_option_tvos_icon_400 != modelToCopy.m_option_tvos_icon_400)
                {
                    m_option_tvos_icon_400 = modelToCopy.m_option_tvos_icon_400;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_icon_400" ) );
                }
                
                if (m_option_tvos_icon_400_2x != modelToCopy.m_option_tvos_icon_400_2x)
                {
                    m_option_tvos_icon_400_2x = modelToCopy.m_option_tvos_icon_400_2x;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_icon_400_2x" ) );
                }
                
                if (m_option_tvos_icon_1280 != modelToCopy.m_option_tvos_icon_1280)
                {
                    m_option_tvos_icon_1280 = modelToCopy.m_option_tvos_icon_1280;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_icon_1280" ) );
                }
                
                if (m_option_tvos_topshelf != modelToCopy.m_option_tvos_topshelf)
                {
                    m_option_tvos_topshelf = modelToCopy.m_option_tvos_topshelf;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_topshelf" ) );
                }
                
                if (m_option_tvos_topshelf_2x != modelToCopy.m_option_tvos_topshelf_2x)
                {
                    m_option_tvos_topshelf_2x = modelToCopy.m_option_tvos_topshelf_2x;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_topshelf_2x" ) );
                }
                
                if (m_option_tvos_topshelf_wide != modelToCopy.m_option_tvos_topshelf_wide)
                {
                    m_option_tvos_topshelf_wide = modelToCopy.m_option_tvos_topshelf_wide;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_topshelf_wide" ) );
                }
                
                if (m_option_tvos_topshelf_wide_2x != modelToCopy.m_option_tvos_topshelf_wide_2x)
                {
                    m_option_tvos_topshelf_wide_2x = modelToCopy.m_option_tvos_topshelf_wide_2x;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_topshelf_wide_2x" ) );
                }
                
                if (m_option_tvos_splashscreen != modelToCopy.m_option_tvos_splashscreen)
                {
                    m_option_tvos_splashscreen = modelToCopy.m_option_tvos_splashscreen;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_splashscreen" ) );
                }
                
                if (m_option_tvos_splashscreen_2x != modelToCopy.m_option_tvos_splashscreen_2x)
                {
                    m_option_tvos_splashscreen_2x = modelToCopy.m_option_tvos_splashscreen_2x;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_splashscreen_2x" ) );
                }
                
                // Numeric and bool options are compared by value. A changed splash time, such as 0
                // to 3, adds exactly one entry.
                if (m_option_tvos_splash_time != modelToCopy.m_option_tvos_splash_time)
                {
                    m_option_tvos_splash_time = modelToCopy.m_option_tvos_splash_time;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_splash_time" ) );
                }
                
                if (m_option_tvos_interpolate_pixels != modelToCopy.m_option_tvos_interpolate_pixels)
                {
                    m_option_tvos_interpolate_pixels = modelToCopy.m_option_tvos_interpolate_pixels;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_interpolate_pixels" ) );
                }
                
                if (m_option_tvos_scale != modelToCopy.m_option_tvos_scale)
                {
                    m_option_tvos_scale = modelToCopy.m_option_tvos_scale;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_scale" ) );
                }
                
                if (m_option_tvos_texture_page != modelToCopy.m_option_tvos_texture_page)
                {
                    m_option_tvos_texture_page = modelToCopy.m_option_tvos_texture_page;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_texture_page" ) );
                }
                
                // Entries are appended in declaration order after those the base class added, so
                // the list ends with the tvOS options.
                if (m_option_tvos_display_cursor != modelToCopy.m_option_tvos_display_cursor)
                {
                    m_option_tvos_display_cursor = modelToCopy.m_option_tvos_display_cursor;
                    _changeList.Add( new ModelPropertyChange( this, "option_tvos_display_cursor" ) );
                }
            }
        }

        /// <summary>
        /// This model owns no sub-models, so the list from the base class is returned unchanged.
        /// </summary>
        public override List< ModelBase > AllSubMVCModels()
        {
            var l = base.AllSubMVCModels ( );
            return l;
        }

        /// <summary>
        /// Called only when m_controller is null, by the controller property. It replaces whatever
        /// m_controller held.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess( typeof ( GMtvOSOptions_Controller ) );
        }

        /// <summary>
        /// Called by the view property when m_view is null. The object from CreateAccess is stored
        /// as the view.
        /// </summary>
        protected override void CreateView()
        {
            m_view = CreateAccess( typeof ( GMtvOSOptions_View ) );
        }

        /// <summary>
        /// No references of its own to release, so only the base cleanup runs. The same holds for
        /// the destroy and dispose overrides below.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            base.DeleteMVCObjectReferences();
        }

        internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();
        }

        internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }

        /// <summary>
        /// This model keeps no collections, so pushing and popping configs only affects state
        /// handled by the base class.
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
        /// Left empty because there are no sub-models or collections to apply a config function to.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
   
        }

        /// <summary>
        /// Adds nothing to _configDeltas, since this model has no sub-models whose deltas would
        /// need collecting.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {

        }
        
        /// <summary>
        /// Fills six image options with their defaults when they are null, empty or whitespace.
        /// Assignment goes through the setters, so a locked or deleted model keeps its blanks, and
        /// each fill raises its change event. The base Finalise runs after the fills.
        /// </summary>
        public override void Finalise()
        {
            bool wasAdded = false;
            if(string.IsNullOrWhiteSpace(option_tvos_icon_400_2x ))
            {
                // Each blank check overwrites wasAdded, so its final value comes from the last
                // blank option in this order. For example, a null topshelf followed by an empty
                // topshelf_wide leaves it false.
                wasAdded = (option_tvos_icon_400_2x == null);
                option_tvos_icon_400_2x = "${base_options_dir}\\tvos\\icons\\400_2x.png";
            }
            if(string.IsNullOrWhiteSpace(option_tvos_topshelf ))
            {
                wasAdded = (option_tvos_topshelf == null);
                option_tvos_topshelf = "${base_options_dir}\\tvos\\topshelf\\topshelf.png";
            }
            if(string.IsNullOrWhiteSpace(option_tvos_topshelf_2x ))
            {
                wasAdded = (option_tvos_topshelf_2x == null);
                option_tvos_topshelf_2x = "${base_options_dir}\\tvos\\topshelf\\topshelf_2x.png";
            }
            if(string.IsNullOrWhiteSpace(option_tvos_topshelf_wide ))
            {
                wasAdded = (option_tvos_topshelf_wide == null);
                option_tvos_topshelf_wide = "${base_options_dir}\\tvos\\topshelf\\topshelf_wide.png";
            }
            if(string.IsNullOrWhiteSpace(option_tvos_topshelf_wide_2x ))
            {
                wasAdded = (option_tvos_topshelf_wide_2x == null);
                option_tvos_topshelf_wide_2x = "${base_options_dir}\\tvos\\topshelf\\topshelf_wide_2x.png";
            }
            if(string.IsNullOrWhiteSpace(option_tvos_splashscreen_2x ))
            {
                wasAdded = (option_tvos_splashscreen_2x == null);
                option_tvos_splashscreen_2x = "${base_options_dir}\\tvos\\splash\\splash_2x.png";
            }
            if(wasAdded)
            {
                // The dirty mark is deferred through DoOnce until the project has loaded, so the
                // defaults filled here for null options are later treated as unsaved changes.
                IDE.OnProjectLoaded.DoOnce(_ => {
                    SetDirty(true, false);
                } ) ;
            }
                
            base.Finalise();
        }
    
            /// <summary>
            /// For each of the same six image options, FileExists is waited on synchronously,
            /// blocking until it answers. Only a FileNotFound result resets the path to its
            /// default. Any other result leaves the path untouched.
            /// </summary>
            public override void FixDeprecatedValues()
            {
                // The check uses the value the getter returns, which is the path text as stored,
                // token included. Resetting goes through the setter, so lock and deleted rules
                // apply and a change event fires.
                if ( FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists( option_tvos_icon_400_2x ).wait()  )
                {
                   option_tvos_icon_400_2x = "${base_options_dir}\\tvos\\icons\\400_2x.png";
                }
                
                if ( FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists( option_tvos_topshelf ).wait()  )
                {
                   option_tvos_topshelf = "${base_options_dir}\\tvos\\topshelf\\topshelf.png";
                }
                
                if ( FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists( option_tvos_topshelf_2x ).wait()  )
                {
                   option_tvos_topshelf_2x = "${base_options_dir}\\tvos\\topshelf\\topshelf_2x.png";
                }
                
                if ( FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists( option_tvos_topshelf_wide ).wait()  )
                {
                   option_tvos_topshelf_wide = "${base_options_dir}\\tvos\\topshelf\\topshelf_wide.png";
                }
                
                if ( FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists( option_tvos_topshelf_wide_2x ).wait()  )
                {
                   option_tvos_topshelf_wide_2x = "${base_options_dir}\\tvos\\topshelf\\topshelf_wide_2x.png";
                }
                
                if ( FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists( option_tvos_splashscreen_2x ).wait()  )
                {
                   option_tvos_splashscreen_2x = "${base_options_dir}\\tvos\\splash\\splash_2x.png";
                }
                
                // The base repair runs last, after these six paths may already have been reset and
                // their change events raised.
                base.FixDeprecatedValues();
            }            
        

        
        /// <summary>
        /// Hides the base Clone with new rather than overriding it, so a caller holding a
        /// base-typed reference gets the base method. The cast throws InvalidCastException if the
        /// base returns some other model type.
        /// </summary>
        public new GMtvOSOptions_Model Clone()
        {
            return (GMtvOSOptions_Model)base.Clone();
        }
    }
    #endregion Model
}

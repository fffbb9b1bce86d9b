/*
 * Holds a project's Linux export settings as a serializable model that is paired with a controller
 * and a view. Each option has a private backing field with a default value. Its property getter
 * passes the option's name and that field to GetConfigProperty and casts the result. Its setter
 * writes through SetConfigProperty and raises a change event, but only when the model is neither
 * locked nor deleted and the value actually differs. Copy and OverwriteWithModel move another
 * instance's backing fields into this one, reporting through events or a caller's change list
 * respectively. Finalise and FixDeprecatedValues restore the default icon and splash paths before
 * deferring to the base class.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Reflection;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.Resources;

namespace SolbeTec
{
	namespace MVCFormat
	{
		[DataContract]
		public class GMLinuxOptions_Model : GMOptionsBase_Model
		{
			/// <summary>
			/// Parsed anew from the literal on every read. Both non-copying constructors stamp it
			/// into m_mvcversion.
			/// </summary>
			internal static SolbeTec.MVC.MVCVersion LatestMVCVersion { get { return SolbeTec.MVC.MVCVersion.Parse("1.0"); } }
			/// <summary>
			/// Backing fields and their defaults. To add an option, add a field here, a property
			/// with the same name minus the m_ prefix, and matching blocks in Copy and
			/// OverwriteWithModel; otherwise the new value is silently skipped when models are
			/// copied.
			/// </summary>
			private string m_option_linux_display_name = "Created with GameMaker Studio 2";
			private SolbeTec.Core.Utils.BuildVersion m_option_linux_version = new SolbeTec.Core.Utils.BuildVersion();
			private string m_option_linux_maintainer_email = "";
			private string m_option_linux_homepage = "http://www.engine-maker.example";
			private string m_option_linux_short_desc = "";
			private string m_option_linux_long_desc = "";
			/// <summary>
			/// The ${base_options_dir} placeholder is kept as literal text. The same default path
			/// is repeated in Finalise and FixDeprecatedValues, so changing it means editing all
			/// three places.
			/// </summary>
			private string m_option_linux_splash_screen = "${base_options_dir}\\linux\\splash\\splash.png";
			private bool m_option_linux_display_splash = false;
			/// <summary>
			/// Default icon path. Like the splash path, it is restored by Finalise when blank and
			/// by FixDeprecatedValues when the file is not found.
			/// </summary>
			private string m_option_linux_icon = "${base_options_dir}\\linux\\icons\\64.png";
			private bool m_option_linux_start_fullscreen = false;
			private bool m_option_linux_allow_fullscreen = false;
			private bool m_option_linux_interpolate_pixels = true;
			private bool m_option_linux_display_cursor = true;
			private bool m_option_linux_sync = false;
			private bool m_option_linux_resize_window = false;
			private int m_option_linux_scale = 0;
			/// <summary>
			/// The texture page size is stored as width x height text rather than as two numbers.
			/// </summary>
			private string m_option_linux_texture_page = "2048x2048";
			private bool m_option_linux_enable_steam = false;
			private bool m_option_linux_disable_sandbox = false;

			/// <summary>
			/// Lazily builds the controller through CreateController on first access and then
			/// reuses the stored m_controller. The as-cast yields null instead of throwing if the
			/// stored object is of another type.
			/// </summary>
			public GMLinuxOptions_Controller controller 
			{
				get 
				{
					if (m_controller == null)
					{
						CreateController();
					}
					return m_controller as GMLinuxOptions_Controller;
				}
			}

			/// <summary>
			/// Lazily builds the view on first access in the same way as the controller, with the
			/// same null result on a type mismatch.
			/// </summary>
			public GMLinuxOptions_View view
			{
				get 
				{
					if (m_view == null)
					{
						CreateView();
					}
					return m_view as GMLinuxOptions_View;
				}
			}
			
			//-----------------------------------------------------------------------------             
			// Parent class properties and methods
			
			public Type parentType => typeof(GMOptionsBase_Model);
			/// <summary>
			/// Returns this same instance upcast to the base options model; parentType names that
			/// base type.
			/// </summary>
			public GMOptionsBase_Model parent => this;

			#region Properties

			/// <summary>
			/// Every option property follows this pattern. The getter sends the option name plus
			/// the backing field to GetConfigProperty. The setter compares the new value against
			/// the getter's current result, not the raw field, so assigning the current value
			/// raises no event.
			/// </summary>
			[DataMember]
			public string option_linux_display_name
			{
				get
				{
					// A (string) cast on a returned object of any other type throws
					// InvalidCastException; a null passes through.
					return (string)GetConfigProperty("option_linux_display_name", m_option_linux_display_name);
				}
				set
				{
					// Locked or deleted models ignore the write without error, and the
					// short-circuit means no comparison is done in that case.
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_display_name))
					{
						// The field is passed by ref so SetConfigProperty can update it. The event
						// is raised only after that call returns, so handlers see the new value.
						SetConfigProperty("option_linux_display_name", value, ref m_option_linux_display_name);
						Throw_OnChange("option_linux_display_name");
					}
				}
				
			}

			/// <summary>
			/// This property is typed as BuildVersion, so the getter's cast requires
			/// GetConfigProperty to hand back that type.
			/// </summary>
			[DataMember]
			public SolbeTec.Core.Utils.BuildVersion option_linux_version
			{
				get
				{
					return (SolbeTec.Core.Utils.BuildVersion)GetConfigProperty("option_linux_version", m_option_linux_version);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_version))
					{
						SetConfigProperty("option_linux_version", value, ref m_option_linux_version);
						Throw_OnChange("option_linux_version");
					}
				}
				
			}

			[DataMember]
			public string option_linux_maintainer_email
			{
				get
				{
					return (string)GetConfigProperty("option_linux_maintainer_email", m_option_linux_maintainer_email);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_maintainer_email))
					{
						SetConfigProperty("option_linux_maintainer_email", value, ref m_option_linux_maintainer_email);
						Throw_OnChange("option_linux_maintainer_email");
					}
				}
				
			}

			[DataMember]
			public string option_linux_homepage
			{
				get
				{
					return (string)GetConfigProperty("option_linux_homepage", m_option_linux_homepage);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_homepage))
					{
						SetConfigProperty("option_linux_homepage", value, ref m_option_linux_homepage);
						Throw_OnChange("option_linux_homepage");
					}
				}
				
			}

			[DataMember]
			public string option_linux_short_desc
			{
				get
				{
					return (string)GetConfigProperty("option_linux_short_desc", m_option_linux_short_desc);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_short_desc))
					{
						SetConfigProperty("option_linux_short_desc", value, ref m_option_linux_short_desc);
						Throw_OnChange("option_linux_short_desc");
					}
				}
				
			}

			[DataMember]
			public string option_linux_long_desc
			{
				get
				{
					return (string)GetConfigProperty("option_linux_long_desc", m_option_linux_long_desc);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_long_desc))
					{
						SetConfigProperty("option_linux_long_desc", value, ref m_option_linux_long_desc);
						Throw_OnChange("option_linux_long_desc");
					}
				}
				
			}

			[DataMember]
			public string option_linux_splash_screen
			{
				get
				{
					return (string)GetConfigProperty("option_linux_splash_screen", m_option_linux_splash_screen);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_splash_screen))
					{
						SetConfigProperty("option_linux_splash_screen", value, ref m_option_linux_splash_screen);
						Throw_OnChange("option_linux_splash_screen");
					}
				}
				
			}

			[DataMember]
			public bool option_linux_display_splash
			{
				get
				{
					// The (bool) cast unboxes the returned object, so it must be a boxed bool;
					// null or another type throws at this point. The int and bool properties below
					// share this rule.
					return (bool)GetConfigProperty("option_linux_display_splash", m_option_linux_display_splash);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_display_splash))
					{
						SetConfigProperty("option_linux_display_splash", value, ref m_option_linux_display_splash);
						Throw_OnChange("option_linux_display_splash");
					}
				}
				
			}

			[DataMember]
			public string option_linux_icon
			{
				get
				{
					return (string)GetConfigProperty("option_linux_icon", m_option_linux_icon);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_icon))
					{
						SetConfigProperty("option_linux_icon", value, ref m_option_linux_icon);
						Throw_OnChange("option_linux_icon");
					}
				}
				
			}

			[DataMember]
			public bool option_linux_start_fullscreen
			{
				get
				{
					return (bool)GetConfigProperty("option_linux_start_fullscreen", m_option_linux_start_fullscreen);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_start_fullscreen))
					{
						SetConfigProperty("option_linux_start_fullscreen", value, ref m_option_linux_start_fullscreen);
						Throw_OnChange("option_linux_start_fullscreen");
					}
				}
				
			}

			[DataMember]
			public bool option_linux_allow_fullscreen
			{
				get
				{
					return (bool)GetConfigProperty("option_linux_allow_fullscreen", m_option_linux_allow_fullscreen);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_allow_fullscreen))
					{
						SetConfigProperty("option_linux_allow_fullscreen", value, ref m_option_linux_allow_fullscreen);
						Throw_OnChange("option_linux_allow_fullscreen");
					}
				}
				
			}

			[DataMember]
			public bool option_linux_interpolate_pixels
			{
				get
				{
					return (bool)GetConfigProperty("option_linux_interpolate_pixels", m_option_linux_interpolate_pixels);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_interpolate_pixels))
					{
						SetConfigProperty("option_linux_interpolate_pixels", value, ref m_option_linux_interpolate_pixels);
						Throw_OnChange("option_linux_interpolate_pixels");
					}
				}
				
			}

			[DataMember]
			public bool option_linux_display_cursor
			{
				get
				{
					return (bool)GetConfigProperty("option_linux_display_cursor", m_option_linux_display_cursor);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_display_cursor))
					{
						SetConfigProperty("option_linux_display_cursor", value, ref m_option_linux_display_cursor);
						Throw_OnChange("option_linux_display_cursor");
					}
				}
				
			}

			[DataMember]
			public bool option_linux_sync
			{
				get
				{
					return (bool)GetConfigProperty("option_linux_sync", m_option_linux_sync);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_sync))
					{
						SetConfigProperty("option_linux_sync", value, ref m_option_linux_sync);
						Throw_OnChange("option_linux_sync");
					}
				}
				
			}

			[DataMember]
			public bool option_linux_resize_window
			{
				get
				{
					return (bool)GetConfigProperty("option_linux_resize_window", m_option_linux_resize_window);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_resize_window))
					{
						SetConfigProperty("option_linux_resize_window", value, ref m_option_linux_resize_window);
						Throw_OnChange("option_linux_resize_window");
					}
				}
				
			}

			/// <summary>
			/// An int option read and written by the same guarded pattern. The setter only rejects
			/// unchanged values and does no range check.
			/// </summary>
			[DataMember]
			public int option_linux_scale
			{
				get
				{
					return (int)GetConfigProperty("option_linux_scale", m_option_linux_scale);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_scale))
					{
						SetConfigProperty("option_linux_scale", value, ref m_option_linux_scale);
						Throw_OnChange("option_linux_scale");
					}
				}
				
			}

			[DataMember]
			public string option_linux_texture_page
			{
				get
				{
					return (string)GetConfigProperty("option_linux_texture_page", m_option_linux_texture_page);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_texture_page))
					{
						SetConfigProperty("option_linux_texture_page", value, ref m_option_linux_texture_page);
						Throw_OnChange("option_linux_texture_page");
					}
				}
				
			}

			[DataMember]
			public bool option_linux_enable_steam
			{
				get
				{
					return (bool)GetConfigProperty("option_linux_enable_steam", m_option_linux_enable_steam);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_enable_steam))
					{
						SetConfigProperty("option_linux_enable_steam", value, ref m_option_linux_enable_steam);
						Throw_OnChange("option_linux_enable_steam");
					}
				}
				
			}

			[DataMember]
			public bool option_linux_disable_sandbox
			{
				get
				{
					return (bool)GetConfigProperty("option_linux_disable_sandbox", m_option_linux_disable_sandbox);
				}
				set
				{
					if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_linux_disable_sandbox))
					{
						SetConfigProperty("option_linux_disable_sandbox", value, ref m_option_linux_disable_sandbox);
						Throw_OnChange("option_linux_disable_sandbox");
					}
				}
				
			}
			#endregion
			#region Constructor
			/// <summary>
			/// The parameterless constructor sets the model name and version; the id and model
			/// manager are left to the base defaults.
			/// </summary>
			public GMLinuxOptions_Model()
			{
	 			m_modelName = "GMLinuxOptions";
				m_mvcversion = LatestMVCVersion;
			}

			/// <summary>
			/// Hands the id and manager to the base constructor, then sets the name and the latest
			/// version exactly as the parameterless form does.
			/// </summary>
			public GMLinuxOptions_Model(System.Guid _id, SolbeTec.MVC.ModelManager _pModelManager)
				: base(_id, _pModelManager)
			{
				m_modelName = "GMLinuxOptions";
				m_mvcversion = LatestMVCVersion;
			}
			#endregion
			
			#region CopyModel
			/// <summary>
			/// Passes the source model to the base constructor. This form sets only the name, so
			/// m_mvcversion keeps whatever the base constructor leaves in it.
			/// </summary>
			public GMLinuxOptions_Model(System.Guid _id, SolbeTec.MVC.ModelManager _pModelManager, GMLinuxOptions_Model _cloneModel)
				: base(_id, _pModelManager, _cloneModel)
			{
				m_modelName = "GMLinuxOptions";
			}
			#endregion

			#region Methods

			/// <summary>
			/// Copies the base options first, then the Linux fields. Fields are read and written
			/// directly, bypassing GetConfigProperty and the lock and deleted guard. A field is
			/// assigned only when it differs, and an event is raised only then and only if
			/// _sendEvents is true. For example, if only sync differs, one event named
			/// option_linux_sync is raised.
			/// </summary>
			public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
			{
				base.Copy(_copyModel, _sendEvents);
				
				// A source that is not a Linux options model fails this as-cast, so only the base
				// part is copied and no exception is thrown.
				GMLinuxOptions_Model copyModel = _copyModel as GMLinuxOptions_Model;
				if (copyModel != null)
				{
					// String != in C# compares contents, so equal text in two different string
					// objects counts as unchanged.
					if (m_option_linux_display_name != copyModel.m_option_linux_display_name)
					{
						m_option_linux_display_name = copyModel.m_option_linux_display_name;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_display_name");
						}
					}
					
					// For the version, != uses whatever equality BuildVersion defines for that
					// operator.
					if (m_option_linux_version != copyModel.m_option_linux_version)
					{
						m_option_linux_version = copyModel.m_option_linux_version;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_version");
						}
					}
					
					if (m_option_linux_maintainer_email != copyModel.m_option_linux_maintainer_email)
					{
						m_option_linux_maintainer_email = copyModel.m_option_linux_maintainer_email;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_maintainer_email");
						}
					}
					
					if (m_option_linux_homepage != copyModel.m_option_linux_homepage)
					{
						m_option_linux_homepage = copyModel.m_option_linux_homepage;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_homepage");
						}
					}
					
					if (m_option_linux_short_desc != copyModel.m_option_linux_short_desc)
					{
						m_option_linux_short_desc = copyModel.m_option_linux_short_desc;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_short_desc");
						}
					}
					
					if (m_option_linux_long_desc != copyModel.m_option_linux_long_desc)
					{
						m_option_linux_long_desc = copyModel.m_option_linux_long_desc;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_long_desc");
						}
					}
					
					if (m_option_linux_splash_screen != copyModel.m_option_linux_splash_screen)
					{
						m_option_linux_splash_screen = copyModel.m_option_linux_splash_screen;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_splash_screen");
						}
					}
					
					// From here on the bool and int fields compare by value.
					if (m_option_linux_display_splash != copyModel.m_option_linux_display_splash)
					{
						m_option_linux_display_splash = copyModel.m_option_linux_display_splash;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_display_splash");
						}
					}
					
					if (m_option_linux_icon != copyModel.m_option_linux_icon)
					{
						m_option_linux_icon = copyModel.m_option_linux_icon;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_icon");
						}
					}
					
					if (m_option_linux_start_fullscreen != copyModel.m_option_linux_start_fullscreen)
					{
						m_option_linux_start_fullscreen = copyModel.m_option_linux_start_fullscreen;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_start_fullscreen");
						}
					}
					
					if (m_option_linux_allow_fullscreen != copyModel.m_option_linux_allow_fullscreen)
					{
						m_option_linux_allow_fullscreen = copyModel.m_option_linux_allow_fullscreen;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_allow_fullscreen");
						}
					}
					
					if (m_option_linux_interpolate_pixels != copyModel.m_option_linux_interpolate_pixels)
					{
						m_option_linux_interpolate_pixels = copyModel.m_option_linux_interpolate_pixels;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_interpolate_pixels");
						}
					}
					
					if (m_option_linux_display_cursor != copyModel.m_option_linux_display_cursor)
					{
						m_option_linux_display_cursor = copyModel.m_option_linux_display_cursor;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_display_cursor");
						}
					}
					
					if (m_option_linux_sync != copyModel.m_option_linux_sync)
					{
						m_option_linux_sync = copyModel.m_option_linux_sync;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_sync");
						}
					}
					
					if (m_option_linux_resize_window != copyModel.m_option_linux_resize_window)
					{
						m_option_linux_resize_window = copyModel.m_option_linux_resize_window;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_resize_window");
						}
					}
					
					if (m_option_linux_scale != copyModel.m_option_linux_scale)
					{
						m_option_linux_scale = copyModel.m_option_linux_scale;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_scale");
						}
					}
					
					if (m_option_linux_texture_page != copyModel.m_option_linux_texture_page)
					{
						m_option_linux_texture_page = copyModel.m_option_linux_texture_page;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_texture_page");
						}
					}
					
					if (m_option_linux_enable_steam != copyModel.m_option_linux_enable_steam)
					{
						m_option_linux_enable_steam = copyModel.m_option_linux_enable_steam;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_enable_steam");
						}
					}
					
					if (m_option_linux_disable_sandbox != copyModel.m_option_linux_disable_sandbox)
					{
						m_option_linux_disable_sandbox = copyModel.m_option_linux_disable_sandbox;
						if (_sendEvents)
						{
							Throw_OnChange("option_linux_disable_sandbox");
						}
					}
					
				}
			}
			#endregion
			
			#region OverwriteWithModel
			/// <summary>
			/// Same field-by-field overwrite as Copy, but it raises no events. Instead it appends
			/// one ModelPropertyChange per changed field to _changeList, so the caller decides when
			/// to notify. Base changes are appended first, then Linux ones in declaration order.
			/// For example, if the display name and scale differ, two entries follow the base ones,
			/// display name first.
			/// </summary>
			internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
			{
				base.OverwriteWithModel(_copyModel, _changeList);
				
				// A non-Linux source leaves the list holding only the base class's entries.
				GMLinuxOptions_Model copyModel = _copyModel as GMLinuxOptions_Model;
				if (copyModel != null)
				{
					if (m_option_linux_display_name != copyModel.m_option_linux_display_name)
					{
						m_option_linux_display_name = copyModel.m_option_linux_display_name;
						// _changeList must not be null whenever at least one field differs, since
						// Add is called on it.
						_changeList.Add(new ModelPropertyChange(this, "option_linux_display_name"));
					}
					
					if (m_option_linux_version != copyModel.m_option_linux_version)
					{
						m_option_linux_version = copyModel.m_option_linux_version;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_version"));
					}
					
					if (m_option_linux_maintainer_email != copyModel.m_option_linux_maintainer_email)
					{
						m_option_linux_maintainer_email = copyModel.m_option_linux_maintainer_email;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_maintainer_email"));
					}
					
					if (m_option_linux_homepage != copyModel.m_option_linux_homepage)
					{
						m_option_linux_homepage = copyModel.m_option_linux_homepage;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_homepage"));
					}
					
					if (m_option_linux_short_desc != copyModel.m_option_linux_short_desc)
					{
						m_option_linux_short_desc = copyModel.m_option_linux_short_desc;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_short_desc"));
					}
					
					if (m_option_linux_long_desc != copyModel.m_option_linux_long_desc)
					{
						m_option_linux_long_desc = copyModel.m_option_linux_long_desc;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_long_desc"));
					}
					
					if (m_option_linux_splash_screen != copyModel.m_option_linux_splash_screen)
					{
						m_option_linux_splash_screen = copyModel.m_option_linux_splash_screen;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_splash_screen"));
					}
					
					if (m_option_linux_display_splash != copyModel.m_option_linux_display_splash)
					{
						m_option_linux_display_splash = copyModel.m_option_linux_display_splash;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_display_splash"));
					}
					
					if (m_option_linux_icon != copyModel.m_option_linux_icon)
					{
						m_option_linux_icon = copyModel.m_option_linux_icon;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_icon"));
					}
					
					if (m_option_linux_start_fullscreen != copyModel.m_option_linux_start_fullscreen)
					{
						m_option_linux_start_fullscreen = copyModel.m_option_linux_start_fullscreen;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_start_fullscreen"));
					}
					
					if (m_option_linux_allow_fullscreen != copyModel.m_option_linux_allow_fullscreen)
					{
						m_option_linux_allow_fullscreen = copyModel.m_option_linux_allow_fullscreen;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_allow_fullscreen"));
					}
					
					if (m_option_linux_interpolate_pixels != copyModel.m_option_linux_interpolate_pixels)
					{
						m_option_linux_interpolate_pixels = copyModel.m_option_linux_interpolate_pixels;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_interpolate_pixels"));
					}
					
					if (m_option_linux_display_cursor != copyModel.m_option_linux_display_cursor)
					{
						m_option_linux_display_cursor = copyModel.m_option_linux_display_cursor;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_display_cursor"));
					}
					
					if (m_option_linux_sync != copyModel.m_option_linux_sync)
					{
						m_option_linux_sync = copyModel.m_option_linux_sync;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_sync"));
					}
					
					if (m_option_linux_resize_window != copyModel.m_option_linux_resize_window)
					{
						m_option_linux_resize_window = copyModel.m_option_linux_resize_window;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_resize_window"));
					}
					
					if (m_option_linux_scale != copyModel.m_option_linux_scale)
					{
						m_option_linux_scale = copyModel.m_option_linux_scale;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_scale"));
					}
					
					if (m_option_linux_texture_page != copyModel.m_option_linux_texture_page)
					{
						m_option_linux_texture_page = copyModel.m_option_linux_texture_page;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_texture_page"));
					}
					
					if (m_option_linux_enable_steam != copyModel.m_option_linux_enable_steam)
					{
						m_option_linux_enable_steam = copyModel.m_option_linux_enable_steam;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_enable_steam"));
					}
					
					if (m_option_linux_disable_sandbox != copyModel.m_option_linux_disable_sandbox)
					{
						m_option_linux_disable_sandbox = copyModel.m_option_linux_disable_sandbox;
						_changeList.Add(new ModelPropertyChange(this, "option_linux_disable_sandbox"));
					}
					
				}
			}
			#endregion

			#region MVCFunctions

			/// <summary>
			/// This model owns no child models, so it only returns the base list.
			/// </summary>
			public override List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
			{
				return base.AllSubMVCModels();
			}

			/// <summary>
			/// CreateAccess builds the controller from its type. The controller property then casts
			/// the stored result back to the Linux controller type.
			/// </summary>
			protected override void CreateController()
			{
				m_controller = CreateAccess(typeof(GMLinuxOptions_Controller));
			}

			/// <summary>
			/// The view is created the same way and read back through the view property.
			/// </summary>
			protected override void CreateView()
			{
				m_view = CreateAccess(typeof(GMLinuxOptions_View));
			}

			/// <summary>
			/// Every Linux option is a string, bool, int or BuildVersion rather than an MVC object,
			/// so these three reference-cleanup overrides have nothing of their own to release and
			/// defer to the base.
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
			/// No option here is a collection, so pushing and popping a named config only forwards
			/// to the base.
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
			/// Takes no action for this model when the base dispatches a config function.
			/// </summary>
			protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
			{
			}

			/// <summary>
			/// Adds no deltas of its own, matching the empty list of sub-models above.
			/// </summary>
			protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<System.Guid, ConfigDelta>> _configDeltas)
			{
			}

			/// <summary>
			/// Writes go through the property setters, so they obey the lock and deleted guard and
			/// raise change events. Null, empty or whitespace-only paths are reset; for example, "
			/// " becomes the default icon path. The base Finalise runs only after both checks.
			/// </summary>
			public override void Finalise()
			{
				if (string.IsNullOrWhiteSpace(option_linux_icon))
				{
					option_linux_icon = "${base_options_dir}\\linux\\icons\\64.png";
				}
				if (string.IsNullOrWhiteSpace(option_linux_splash_screen))
				{
					option_linux_splash_screen = "${base_options_dir}\\linux\\splash\\splash.png";
				}
				base.Finalise();
			}

			/// <summary>
			/// Resets the icon or splash path when a file check reports FileNotFound for it. Any
			/// other result, including other errors, leaves the path unchanged. The checks run
			/// before the base method.
			/// </summary>
			public override void FixDeprecatedValues()
			{
				// wait() blocks until the file check completes, so this method returns only after
				// both checks are done.
				if( global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists( option_linux_icon, null, null ).wait() )
				{
					option_linux_icon = "${base_options_dir}\\linux\\icons\\64.png";
				}
				if( global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileAPI.FileSystem.FileExists( option_linux_splash_screen, null, null ).wait() )
				{
					option_linux_splash_screen = "${base_options_dir}\\linux\\splash\\splash.png";
				}
				
				
				base.FixDeprecatedValues();
			}

			/// <summary>
			/// The new keyword hides rather than overrides the base Clone, so a call through a
			/// base-typed reference runs the base version. The as-cast yields null if the base
			/// clone is not a Linux model.
			/// </summary>
			public new GMLinuxOptions_Model Clone()
			{
				return base.Clone() as GMLinuxOptions_Model;
			}


			#endregion
		}
	}
}

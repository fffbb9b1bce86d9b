using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Core;
using Newtonsoft.Json;
using SolbeTec.MVC;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	#region GMRoomSettings_Model

	/// <summary>
	/// Model of GMRoomSettings.
	/// </summary>
	[DataContract]
	public class GMRoomSettings_Model : SolbeTec.MVC.ModelBase
	{
		/// <summary>
		/// Gets the latest MVC schema version.
		/// </summary>
		static internal MVCVersion LatestMVCVersion
		{ 
			// Parsed anew on every read; all constructors that create fresh models stamp this
			// version.
			get
			{
				return MVCVersion.Parse("1.0");
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public GMRoomSettings_Model() : base()
		{
			m_modelName = "GMRoomSettings";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>
		/// Construct a new GMRoomSettings_Model with an ID and a ModelManager
		/// </summary>
		/// <param name="_id">The ID we're assigning to the model</param>
		/// <param name="_pModelManager">The ModelManager we should be using</param>
		public GMRoomSettings_Model( System.Guid _id, ModelManager _pModelManager ) : base( _id, _pModelManager )
		{
			m_modelName = "GMRoomSettings";
			m_mvcversion = LatestMVCVersion;
		}
		
		/// <summary>
		/// Construct a new GMRoomSettings_Model
		/// </summary>
		/// <param name="_id">The ID we're giving this new model</param>
		/// <param name="_pModelManager">The ModelManager that will look after this model once it's constructed</param>
		/// <param name="_cloneModel">The GMRoomSettings_Model we're cloning to create the new model</param>
		public GMRoomSettings_Model( System.Guid _id, ModelManager _pModelManager, GMRoomSettings_Model _cloneModel ) : base( _id, _pModelManager, _cloneModel )
		{
			// The cloning constructor leaves the version to the base copy rather than stamping the
			// latest one.
			m_modelName = "GMRoomSettings";
		}

		/// <summary>
		/// GMRoomSettings_Model Copy code
		/// </summary>
		/// <param name="_copyModel">The ModelBase we're copying.</param>
		/// <param name="_sendEvents">Whether we're sending events or not</param>
		public override void Copy( ModelBase _copyModel, bool _sendEvents = true)
		{
			// Copy base first
			base.Copy( _copyModel, _sendEvents );

			GMRoomSettings_Model _castModel = _copyModel as GMRoomSettings_Model;
            if ( _castModel != null )
			{
                // Each field is compared first so a change event is raised only for values that
                // really differ, and only when _sendEvents is true.
                if ( m_inheritRoomSettings != _castModel.m_inheritRoomSettings )
				{
					m_inheritRoomSettings = _castModel.m_inheritRoomSettings;
					if ( _sendEvents )
					{
						Throw_OnChange( "inheritRoomSettings" );
					}
				}
				if ( m_Width != _castModel.m_Width )
				{
					m_Width = _castModel.m_Width;
					if ( _sendEvents )
					{
						Throw_OnChange( "Width" );
					}
				}
				if ( m_Height != _castModel.m_Height )
				{
					m_Height = _castModel.m_Height;
					if ( _sendEvents )
					{
						Throw_OnChange( "Height" );
					}
				}
				if ( m_persistent != _castModel.m_persistent )
				{
					m_persistent = _castModel.m_persistent;
					if ( _sendEvents )
					{
						Throw_OnChange( "persistent" );
					}
				}
			}
		}

		/// <summary>
		/// GMRoomSettings_Model CopyParent code
		/// </summary>
		/// <param name="_sendEvents">Whether we're sending events or not</param>
		public override void CopyParent( bool _sendEvents = true )
		{
			// Copy base first
			base.CopyParent( _sendEvents );
            // Copies from the parent only while inheriting; the raw fields are written directly so
            // the property setters, which would switch inheritance off, are bypassed.
            if ( parentSettings != null && inheritRoomSettings )
			{
				if ( m_Width != parentSettings.Width )
				{
					m_Width = parentSettings.Width;
					if ( _sendEvents )
					{
						Throw_OnChange( "Width" );
					}
				}
				if ( m_Height != parentSettings.Height )
				{
					m_Height = parentSettings.Height;
					if ( _sendEvents )
					{
						Throw_OnChange( "Height" );
					}
				}
				if ( m_persistent != parentSettings.persistent )
				{
					m_persistent = parentSettings.persistent;
					if ( _sendEvents )
					{
						Throw_OnChange( "persistent" );
					}
				}
			}
		}
		
		/// <summary>
		/// Overwrite ModelBase MVC with the cached one's.
		/// </summary>
		/// <param name="_copyModel">Model to copy</param>
		/// <param name="_changeList">The change list, to update</param>
		internal override void OverwriteWithModel( SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList )
		{
			// Records each differing field in _changeList instead of raising events, so the caller
			// decides when to notify.
			base.OverwriteWithModel( _copyModel, _changeList );
			GMRoomSettings_Model _castModel = _copyModel as GMRoomSettings_Model;
			if ( _castModel != null )
			{
				if ( m_inheritRoomSettings != _castModel.m_inheritRoomSettings )
				{
                    m_inheritRoomSettings = _castModel.m_inheritRoomSettings;
					_changeList.Add( new ModelPropertyChange( this, "inheritRoomSettings" ) );
				}
				if ( m_Width != _castModel.m_Width )
				{
                    m_Width = _castModel.m_Width;
					_changeList.Add( new ModelPropertyChange( this, "Width" ) );
				}
				if ( m_Height != _castModel.m_Height )
				{
                    m_Height = _castModel.m_Height;
					_changeList.Add( new ModelPropertyChange( this, "Height" ) );
				}
				if ( m_persistent != _castModel.m_persistent )
				{
                    m_persistent = _castModel.m_persistent;
					_changeList.Add( new ModelPropertyChange( this, "persistent" ) );
				}
			}

		}

		/// <summary>
		/// Get all the MVC models that are inside this ModelBase.
		/// </summary>
		/// <returns>Returns all sub models.</returns>
		public override List<ModelBase> AllSubMVCModels()
		{
			return base.AllSubMVCModels();
		}

		/// <summary>
		/// GMRoomSettings_Model Clone code
		/// </summary>
		/// <returns>Returns a clone of the GMRoomSettings_Model.</returns>
        public new GMRoomSettings_Model Clone()
		{
            return ( GMRoomSettings_Model )base.Clone();
		}

        protected override void CreateController()
		{
            m_controller = CreateAccess( typeof( GMRoomSettings_Controller ) );
		}

		protected override void CreateView()
		{
            m_view = CreateAccess( typeof( GMRoomSettings_View ) );
		}

		internal override void DeleteMVCObjectReferences()
		{
		}

		internal override void DestroyMVCObjectReferences()
		{
		}

		internal override void DisposeMVCObjectReferences()
		{
		}

		internal override void PushConfig_Collections( string _configName )
		{
			base.PushConfig_Collections( _configName );
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		/// <summary>
		/// Call a function on all ModelBase MVC objects of the specified config
		/// </summary>
		/// <param name="_method">Method.</param>
		/// <param name="_params">Parameters for the method.</param>
		protected override void MVCConfigsFunction( System.Reflection.MethodBase _method, object[] _params )
		{
		}

		/// <summary>
		/// Add all deltas from our submodels, and our submodels submodels, etc.
		/// </summary>
		/// <param name="_configDeltas">Deltas Dictionary</param>
		protected override void AddSubMVCDeltas( Dictionary< string, Dictionary< Guid, ConfigDelta > > _configDeltas )
		{
		}

        /// <summary>
        /// Defaults: a new settings object inherits and is 1024 by 768, not persistent.
        /// </summary>
        private bool m_inheritRoomSettings = true;
        private int m_Width = 1024;
        private int m_Height = 768;
        private bool m_persistent;
		#region controller/view accessors

		/// <summary>
		/// Get the controller for this model
		/// </summary>
		public GMRoomSettings_Controller controller
		{
			get 
			{
                // The controller is created lazily on first access and then reused.
                if ( m_controller == null )
				{
					CreateController();
				}
                return m_controller as GMRoomSettings_Controller;
			}
		}

		/// <summary>
		/// Get the view for this model
		/// </summary>
		public GMRoomSettings_View view
		{
			get
			{
				if ( m_view == null )
				{
					CreateView();
				}
                return m_view as GMRoomSettings_View;
			}
		}
		
		#endregion

        #region accessors

        public System.Type parentType
        {
            get { return typeof( SolbeTec.MVC.ModelBase ); }
        }

        public SolbeTec.MVC.ModelBase parent
        {
            get { return this; }
        }
        
        private GMRoomSettings_View m_parentSettings;
        public GMRoomSettings_View parentSettings
        {
            get { return m_parentSettings; }
            set
            {
                // Ignored while locked, deleted, or when the value equals the current one.
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, parentSettings ) )
                {
                    // On losing the parent, the inherited values are first copied into the local
                    // fields and inheritance is switched off, so the room keeps the sizes it
                    // showed instead of falling back to older local values.
                    if ( value == null && parentSettings != null )
                    {
                        if ( inheritRoomSettings ) { CopyParent( true ); }
                        inheritRoomSettings = false;
                    }
                    
                    m_parentSettings?.OnChange.Remove( parentSettingsChanged );
                    m_parentSettings?.OnDelete.Remove( parentSettingsDeleted );
                    m_parentSettings = value;
                    m_parentSettings?.OnChange.DoEveryTime( parentSettingsChanged );
                    m_parentSettings?.OnDelete.DoEveryTime( parentSettingsDeleted );
                    Dirty = true;
                    Throw_OnChange( "parentSettings" );
                    
                    // With a new parent and inheritance on, local fields are refreshed from it.
                    if ( inheritRoomSettings ) { CopyParent( true ); }
                }
            }
        }

        void parentSettingsChanged( object _sender, string _property )
        {
            if ( !m_deleted )
            {
                // Forwards a parent change as this model's own change only while inheriting; the
                // prefixed event is raised always.
                if ( inheritRoomSettings )
                {
                    Throw_OnChange( _property );
                    Dirty = true;
                }
                Throw_OnChange( "parentSettings." + _property );
            }
        }

        void parentSettingsDeleted( object _sender )
        {
            parentSettings = null;
        }
        
        #endregion
        #region properties
        
        /// <summary>
        /// Gets or sets the Value of the property inheritRoomSettings
        /// </summary>
        [DataMember]
        public bool inheritRoomSettings
        {
			get
			{
                // Without a parent this always reads false, whatever the stored flag says.
                if ( parentSettings == null ) { return false; }
                return ( bool ) GetConfigProperty( "inheritRoomSettings", m_inheritRoomSettings );
			}
			set
			{
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, this.inheritRoomSettings ) )
				{
                    // Order matters: when clearing, the parent's values are copied before the flag
                    // drops so the visible values do not jump; when setting, the copy runs after
                    // the flag is on, because CopyParent copies only while inheriting.
                    bool clearing = this.inheritRoomSettings && ( value == false );
                    bool setting = ( this.inheritRoomSettings == false ) && ( value == true );
                    if ( clearing ) { CopyParent( true ); }
					SetConfigProperty< bool >( "inheritRoomSettings", value, ref m_inheritRoomSettings );
					Throw_OnChange( "inheritRoomSettings" );
                    if ( setting ) { CopyParent( true ); }
				}
			}
        }

        /// <summary>
        /// Gets or sets the Width property
        /// </summary>
        [DataMember]
		public int Width
        {
			get
			{
                // While inheriting, the parent's value wins over the local field.
                if ( inheritRoomSettings && parentSettings != null ) { return parentSettings.Width; }
                return ( int ) GetConfigProperty( "Width", m_Width );
			}
			set
			{
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, this.Width ) )
				{
                    // Writing a value yourself breaks inheritance first; this also copies the
                    // parent's values, so the other fields keep what they showed.
                    if ( inheritRoomSettings ) { inheritRoomSettings = false; }
					SetConfigProperty< int >( "Width", value, ref m_Width );
					Throw_OnChange( "Width" );
				}
			}
        }

        /// <summary>
        /// Gets or sets the Height property
        /// </summary>
        [DataMember]
		public int Height
        {
			get
			{
                if ( inheritRoomSettings && parentSettings != null ) { return parentSettings.Height; }
                return ( int ) GetConfigProperty( "Height", m_Height );
			}
			set
			{
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, this.Height ) )
				{
                    if ( inheritRoomSettings ) { inheritRoomSettings = false; }
					SetConfigProperty< int >( "Height", value, ref m_Height );
					Throw_OnChange( "Height" );
				}
			}
        }

        /// <summary>
        /// Gets or sets the Value of the property persistent
        /// </summary>
        [DataMember]
        public bool persistent
        {
			get
			{
                if ( inheritRoomSettings && parentSettings != null ) { return parentSettings.persistent; }
                return ( bool ) GetConfigProperty( "persistent", m_persistent );
			}
			set
			{
                if ( !m_locked && !m_deleted && !ComparePropertyValue( value, this.persistent ) )
				{
                    if ( inheritRoomSettings ) { inheritRoomSettings = false; }
					SetConfigProperty< bool >( "persistent", value, ref m_persistent );
					Throw_OnChange( "persistent" );
				}
			}
        }
        #endregion
	}
	#endregion
}

/*
 * Holds the stored settings of an included file resource: original name, existence and size,
 * export options, a copy mask, tags, and the file name and path. Each public property reads
 * through GetConfigProperty and writes through SetConfigProperty. A write happens only while the
 * model is neither locked nor deleted and only if the value differs, after which Throw_OnChange
 * names the property. Copy and OverwriteWithModel move the same thirteen backing fields from
 * another model directly: Copy can raise change events, while OverwriteWithModel collects
 * ModelPropertyChange entries for its caller. The controller and view are built lazily on first
 * access, and resourceName joins filePath with the inherited name.
 */
using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMIncludedFile_Model : SolbeTec.MVCFormat.GMResource_Model
	{
		#region class members
		
		/// <summary>
		/// Backing fields for the data-contract properties below. The string fields start as empty
		/// strings rather than null.
		/// </summary>
		string m_origName = "";
		bool m_exists;
		int m_size;
		int m_exportAction;
		string m_exportDir = "";
		bool m_overwrite;
		bool m_freeData;
		bool m_removeEnd;
		bool m_store;
		/// <summary>
		/// Unlike the other numeric fields, which start at zero, CopyToMask starts at -1, which has
		/// all 64 bits set in two's complement.
		/// </summary>
		Int64 m_CopyToMask = -1;
		string m_tags = "";
		string m_fileName = "";
		string m_filePath = "";
		#endregion class
		
		
		#region MVC Management

		/// <summary>
		/// The literal is parsed again on every read. Both non-clone constructors stamp this
		/// version on new models.
		/// </summary>
		internal static MVCVersion LatestMVCVersion
		{
			get { return MVCVersion.Parse( "1.0"); }
		}

		public GMIncludedFile_Controller controller
		{
			// Builds the controller on first access through CreateController, then returns the
			// cached instance cast to the concrete controller type.
			get { if( m_controller == null) { CreateController();} return m_controller as GMIncludedFile_Controller;}
		}
		
		public GMIncludedFile_View view
		{
			// Same lazy pattern as controller, using CreateView.
			get { if( m_view == null) { CreateView();} return m_view as GMIncludedFile_View;}
		}

		public Type parentType
		{
			get { return typeof(GMResource_Model); }
		}

		/// <summary>
		/// Returns this same instance, typed as its base model, matching parentType.
		/// </summary>
		public GMResource_Model parent
		{
			get { return this; }
		}
		
		/// <summary>
		/// The base constructor runs first, and then the model name and current version are set.
		/// </summary>
		public GMIncludedFile_Model()
			: base()
		{
			m_modelName = "GMIncludedFile";
			m_mvcversion = LatestMVCVersion;
			
		}
		public GMIncludedFile_Model( Guid _id, ModelManager _pModelManager )
			: base( _id, _pModelManager )
		{
			m_modelName = "GMIncludedFile";
			m_mvcversion = LatestMVCVersion;
			
		}
		/// <summary>
		/// Clone constructor: it passes the source model to the base and sets only m_modelName.
		/// Unlike the other two constructors, it does not assign m_mvcversion here.
		/// </summary>
		public GMIncludedFile_Model( Guid _id, ModelManager _pModelManager, GMIncludedFile_Model _cloneModel )
			: base(_id, _pModelManager, _cloneModel )
		{
			m_modelName = "GMIncludedFile";
			
		}

		/// <summary>
		/// Copies the base state first, then each field that differs. It writes backing fields
		/// directly, so the locked and deleted checks in the setters do not apply. A null or
		/// differently typed _copyModel makes the cast yield null, so only the base part is copied.
		/// With _sendEvents false, fields still change but no events fire.
		/// </summary>
		public override void Copy( ModelBase _copyModel, bool _sendEvents=true )
		{
			base.Copy( _copyModel, _sendEvents );
			GMIncludedFile_Model copyModel = _copyModel as GMIncludedFile_Model;
			if (copyModel != null)
			{
				// Compares the backing fields rather than the getters, which go through
				// GetConfigProperty. Only a differing field is written and reported, so copying an
				// identical model raises no events.
				if( m_origName != copyModel.m_origName )
				{
					m_origName = copyModel.m_origName;
					if( _sendEvents ) { Throw_OnChange("origName"); }
				}
		
				if( m_exists != copyModel.m_exists )
				{
					m_exists = copyModel.m_exists;
					if( _sendEvents ) { Throw_OnChange("exists"); }
				}
		
				if( m_size != copyModel.m_size )
				{
					m_size = copyModel.m_size;
					if( _sendEvents ) { Throw_OnChange("size"); }
				}
		
				if( m_exportAction != copyModel.m_exportAction )
				{
					m_exportAction = copyModel.m_exportAction;
					if( _sendEvents ) { Throw_OnChange("exportAction"); }
				}
		
				if( m_exportDir != copyModel.m_exportDir )
				{
					m_exportDir = copyModel.m_exportDir;
					if( _sendEvents ) { Throw_OnChange("exportDir"); }
				}
		
				if( m_overwrite != copyModel.m_overwrite )
				{
					m_overwrite = copyModel.m_overwrite;
					if( _sendEvents ) { Throw_OnChange("overwrite"); }
				}
		
				if( m_freeData != copyModel.m_freeData )
				{
					m_freeData = copyModel.m_freeData;
					if( _sendEvents ) { Throw_OnChange("freeData"); }
				}
		
				if( m_removeEnd != copyModel.m_removeEnd )
				{
					m_removeEnd = copyModel.m_removeEnd;
					if( _sendEvents ) { Throw_OnChange("removeEnd"); }
				}
		
				if( m_store != copyModel.m_store )
				{
					m_store = copyModel.m_store;
					if( _sendEvents ) { Throw_OnChange("store"); }
				}
		
				if( m_CopyToMask != copyModel.m_CopyToMask )
				{
					m_CopyToMask = copyModel.m_CopyToMask;
					if( _sendEvents ) { Throw_OnChange("CopyToMask"); }
				}
		
				if( m_tags != copyModel.m_tags )
				{
					m_tags = copyModel.m_tags;
					if( _sendEvents ) { Throw_OnChange("tags"); }
				}
		
				if( m_fileName != copyModel.m_fileName )
				{
					m_fileName = copyModel.m_fileName;
					if( _sendEvents ) { Throw_OnChange("fileName"); }
				}
		
				if( m_filePath != copyModel.m_filePath )
				{
					m_filePath = copyModel.m_filePath;
					if( _sendEvents ) { Throw_OnChange("filePath"); }
				}
		
			}
		}

		
		[DataMember]
		public string origName
		{
			// The backing field is passed to GetConfigProperty and the result is cast back. The
			// cast type must match the field type, or the read throws InvalidCastException.
			get { return (string)GetConfigProperty( "origName", m_origName ); }
			set
			{
				// Writes on a locked or deleted model are ignored silently. The comparison uses
				// the getter, so it checks against the value a reader would see, and an equal
				// value raises no event. SetConfigProperty takes the field by ref, which lets it
				// assign the backing field.
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, origName ) )
					{
						SetConfigProperty<string>( "origName", value, ref m_origName );
						Throw_OnChange("origName");
					}
				}
			}
		}
		
		[DataMember]
		public bool exists
		{
			get { return (bool)GetConfigProperty( "exists", m_exists ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, exists ) )
					{
						SetConfigProperty<bool>( "exists", value, ref m_exists );
						Throw_OnChange("exists");
					}
				}
			}
		}
		
		[DataMember]
		public int size
		{
			get { return (int)GetConfigProperty( "size", m_size ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, size ) )
					{
						SetConfigProperty<int>( "size", value, ref m_size );
						Throw_OnChange("size");
					}
				}
			}
		}
		
		[DataMember]
		public int exportAction
		{
			get { return (int)GetConfigProperty( "exportAction", m_exportAction ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, exportAction ) )
					{
						SetConfigProperty<int>( "exportAction", value, ref m_exportAction );
						Throw_OnChange("exportAction");
					}
				}
			}
		}
		
		[DataMember]
		public string exportDir
		{
			get { return (string)GetConfigProperty( "exportDir", m_exportDir ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, exportDir ) )
					{
						SetConfigProperty<string>( "exportDir", value, ref m_exportDir );
						Throw_OnChange("exportDir");
					}
				}
			}
		}
		
		[DataMember]
		public bool overwrite
		{
			get { return (bool)GetConfigProperty( "overwrite", m_overwrite ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, overwrite ) )
					{
						SetConfigProperty<bool>( "overwrite", value, ref m_overwrite );
						Throw_OnChange("overwrite");
					}
				}
			}
		}
		
		[DataMember]
		public bool freeData
		{
			get { return (bool)GetConfigProperty( "freeData", m_freeData ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, freeData ) )
					{
						SetConfigProperty<bool>( "freeData", value, ref m_freeData );
						Throw_OnChange("freeData");
					}
				}
			}
		}
		
		[DataMember]
		public bool removeEnd
		{
			get { return (bool)GetConfigProperty( "removeEnd", m_removeEnd ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, removeEnd ) )
					{
						SetConfigProperty<bool>( "removeEnd", value, ref m_removeEnd );
						Throw_OnChange("removeEnd");
					}
				}
			}
		}
		
		[DataMember]
		public bool store
		{
			get { return (bool)GetConfigProperty( "store", m_store ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, store ) )
					{
						SetConfigProperty<bool>( "store", value, ref m_store );
						Throw_OnChange("store");
					}
				}
			}
		}
		
		/// <summary>
		/// The only property in this model with the Configurable attribute. Apart from that it
		/// follows the same guarded get and set pattern as the others.
		/// </summary>
		[DataMember]
		[Configurable("CopyToMask")]
		public Int64 CopyToMask
		{
			get { return (Int64)GetConfigProperty( "CopyToMask", m_CopyToMask ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, CopyToMask ) )
					{
						SetConfigProperty<Int64>( "CopyToMask", value, ref m_CopyToMask );
						Throw_OnChange("CopyToMask");
					}
				}
			}
		}
		
		[DataMember]
		public string tags
		{
			get { return (string)GetConfigProperty( "tags", m_tags ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, tags ) )
					{
						SetConfigProperty<string>( "tags", value, ref m_tags );
						Throw_OnChange("tags");
					}
				}
			}
		}
		
		/// <summary>
		/// This setter does no filename validation. The LocalisedValidFilename check applies only
		/// to writes that go through the controller.
		/// </summary>
		[DataMember]
		public string fileName
		{
			get { return (string)GetConfigProperty( "fileName", m_fileName ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, fileName ) )
					{
						SetConfigProperty<string>( "fileName", value, ref m_fileName );
						Throw_OnChange("fileName");
					}
				}
			}
		}
		
		[DataMember]
		public string filePath
		{
			get { return (string)GetConfigProperty( "filePath", m_filePath ); }
			set
			{
				if( !m_locked && !m_deleted )
				{
					if( !ComparePropertyValue( value, filePath ) )
					{
						SetConfigProperty<string>( "filePath", value, ref m_filePath );
						Throw_OnChange("filePath");
					}
				}
			}
		}
		
		#endregion MVC
		
		
		/// <summary>
		/// Does the same field-by-field transfer as Copy, but appends one ModelPropertyChange per
		/// changed field to _changeList instead of raising events. For example, if only size and
		/// tags differ, two entries are appended after whatever the base call adds. _changeList
		/// must be non-null whenever a field differs.
		/// </summary>
		internal override void OverwriteWithModel( ModelBase _copyModel, List<ModelPropertyChange> _changeList )
		{
			base.OverwriteWithModel( _copyModel, _changeList );
			
			GMIncludedFile_Model copyModel = _copyModel as GMIncludedFile_Model;
			if (copyModel != null)
			{
				if( m_origName != copyModel.m_origName )
				{
					m_origName = copyModel.m_origName;
					_changeList.Add( new ModelPropertyChange( this, "origName" ) );
				}
		
				if( m_exists != copyModel.m_exists )
				{
					m_exists = copyModel.m_exists;
					_changeList.Add( new ModelPropertyChange( this, "exists" ) );
				}
		
				if( m_size != copyModel.m_size )
				{
					m_size = copyModel.m_size;
					_changeList.Add( new ModelPropertyChange( this, "size" ) );
				}
		
				if( m_exportAction != copyModel.m_exportAction )
				{
					m_exportAction = copyModel.m_exportAction;
					_changeList.Add( new ModelPropertyChange( this, "exportAction" ) );
				}
		
				if( m_exportDir != copyModel.m_exportDir )
				{
					m_exportDir = copyModel.m_exportDir;
					_changeList.Add( new ModelPropertyChange( this, "exportDir" ) );
				}
		
				if( m_overwrite != copyModel.m_overwrite )
				{
					m_overwrite = copyModel.m_overwrite;
					_changeList.Add( new ModelPropertyChange( this, "overwrite" ) );
				}
		
				if( m_freeData != copyModel.m_freeData )
				{
					m_freeData = copyModel.m_freeData;
					_changeList.Add( new ModelPropertyChange( this, "freeData" ) );
				}
		
				if( m_removeEnd != copyModel.m_removeEnd )
				{
					m_removeEnd = copyModel.m_removeEnd;
					_changeList.Add( new ModelPropertyChange( this, "removeEnd" ) );
				}
		
				if( m_store != copyModel.m_store )
				{
					m_store = copyModel.m_store;
					_changeList.Add( new ModelPropertyChange( this, "store" ) );
				}
		
				if( m_CopyToMask != copyModel.m_CopyToMask )
				{
					m_CopyToMask = copyModel.m_CopyToMask;
					_changeList.Add( new ModelPropertyChange( this, "CopyToMask" ) );
				}
		
				if( m_tags != copyModel.m_tags )
				{
					m_tags = copyModel.m_tags;
					_changeList.Add( new ModelPropertyChange( this, "tags" ) );
				}
		
				if( m_fileName != copyModel.m_fileName )
				{
					m_fileName = copyModel.m_fileName;
					_changeList.Add( new ModelPropertyChange( this, "fileName" ) );
				}
		
				if( m_filePath != copyModel.m_filePath )
				{
					m_filePath = copyModel.m_filePath;
					_changeList.Add( new ModelPropertyChange( this, "filePath" ) );
				}
		
			}
		}
		/// <summary>
		/// Adds nothing to the base list, as this model declares no sub-models of its own.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			var ret = base.AllSubMVCModels();
			
			return ret;
		}
		
		#region GENERATED CODE
		
		/// <summary>
		/// Stores what CreateAccess returns for the concrete controller type. The controller getter
		/// calls this when m_controller is null.
		/// </summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMIncludedFile_Controller));
		}
		/// <summary>
		/// Counterpart for the view, called from the view getter when m_view is null.
		/// </summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMIncludedFile_View));
		}
		#endregion GENERATED CODE

		#region CHILD MVC

		/// <summary>
		/// These three overrides only forward to the base, since this model holds no child model
		/// references of its own.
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
		

		#endregion CHILD MVC

		#region CONFIGURATION MVC

		/// <summary>
		/// Only forwards to the base, because this model has no collection properties to push or
		/// pop.
		/// </summary>
		internal override void PushConfig_Collections( string _configName )
		{
			base.PushConfig_Collections(_configName);
			
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
			
		}

		/// <summary>
		/// Left empty, since there are no sub-model configurations to act on here.
		/// </summary>
		protected override void MVCConfigsFunction( MethodBase _method, object[] _params )
		{
		}
		
		/// <summary>
		/// Left empty, since there are no sub-models whose deltas need adding.
		/// </summary>
		protected override void AddSubMVCDeltas( Dictionary<string, Dictionary<Guid, ConfigDelta> > _configDeltas )
		{
		}

		#endregion CONFIGURATION MVC
		
		#region CLONING

		
		/// <summary>
		/// Typed wrapper over the base Clone. The cast throws if the base returns another type.
		/// </summary>
		public new GMIncludedFile_Model Clone()
		{
			return (GMIncludedFile_Model)base.Clone();
		}

		#endregion CLONING
		
		
		#region PROPERTIES
		
		#endregion PROPERTIES
		
		#region METHODS

		/// <summary>
		/// Joins filePath with the inherited name property, not fileName. For example, filePath
		/// "datafiles" and name "a.txt" are passed to FileAPIPath.Combine in that order.
		/// </summary>
		override public string resourceName()
		{
			return FileAPIPath.Combine(filePath, name);
		}

		/// <summary>
		/// Changes only the inherited name. resourceName follows the new value, while fileName and
		/// filePath stay as they were.
		/// </summary>
		public void setIncludeFileName(string _name)
		{
			name = _name;
		}

		#endregion METHODS
	}
}

/*
 * Models one layer of a sprite image, with its sprite id, name, visibility, lock, blend mode and
 * opacity as data-contract members read and written through the config-property helpers.
 * Visibility and lock each have a stored flag and a hierarchical one. The hierarchical value is
 * computed on every read by finding the layer's parent folders in the owning sprite's layer list.
 * Changing a stored flag raises hierarchy events that a folder's override spreads to its
 * descendants. Copy raises an event for each changed field, while OverwriteWithModel records the
 * same changes in a list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using HtmlAgilityPack;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	[KnownType( "SerializationTypes" )]
	public class GMImageLayer_Model : ModelBase
	{
		/// <summary>
		/// A fresh layer is named "default", visible, unlocked and at opacity 100.
		/// </summary>
		private Guid m_SpriteId;
		private string m_name = "default";
		private bool m_visible = true;
		private bool m_isLocked;
		private float m_opacity = 100;
		private eLayerBlendType m_blendMode;

		internal static MVCVersion LatestMVCVersion
		{
			get { return MVCVersion.Parse( "1.0" ); }
		}

		public GMImageLayer_Controller controller
		{
			get
			{
				if( m_controller == null )
				{
					CreateController();
				}
				return m_controller as GMImageLayer_Controller;

			}
		}

		public GMImageLayer_View view
		{
			get
			{
				if( m_view == null )
				{
					CreateView();
				}
				return m_view as GMImageLayer_View;

			}
		}

		public Type parentType
		{
			get { return typeof( ModelBase ); }
		}

		public ModelBase parent
		{
			get { return this; }
		}

		[DataMember]
		public Guid SpriteId
		{
			get { return ( Guid )GetConfigProperty( "SpriteId", m_SpriteId ); }
			// Like the other stored properties, the setter does nothing while the model is locked
			// or deleted, or when the value equals the current one, so that case raises no event.
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue( value, SpriteId ) )
				{
					SetConfigProperty( "SpriteId", value, ref m_SpriteId );
					Throw_OnChange( "SpriteId" );
				}
			}
		}

		[DataMember]
		public string name
		{
			get { return ( string )GetConfigProperty( "name", m_name ); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue( value, name ) )
				{
					SetConfigProperty( "name", value, ref m_name );
					Throw_OnChange( "name" );
				}
			}
		}

		[DataMember]
		public bool visible
		{
			get { return ( bool )GetConfigProperty( "visible", m_visible ); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue( value, visible ) )
				{
					SetConfigProperty( "visible", value, ref m_visible );
					Throw_OnChange( "visible" );
					// The virtual call reaches every layer beneath this one when the layer is a
					// folder.
					ThrowLayerHierarchyEvents( "hierarchyVisible" );
				}
			}
		}
		public bool hierarchyVisible
		{
			get { return IsHierarchicallyVisible(); }
			// The guard compares against the computed value, not visible. For a visible layer in a
			// hidden folder, assigning false is dropped by the guard and assigning true changes
			// nothing, so visible stays true either way.
			set { if( !m_locked && !m_deleted && !ComparePropertyValue( value, hierarchyVisible ) ) visible = value; }
		}

		[DataMember]
		public bool isLocked
		{
			get { return ( bool )GetConfigProperty( "isLocked", m_isLocked ); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue( value, isLocked ) )
				{
					SetConfigProperty( "isLocked", value, ref m_isLocked );
					Throw_OnChange( "isLocked" );
					ThrowLayerHierarchyEvents( "hierarchyLocked" );
				}
			}
		}

		public bool hierarchyLocked
		{
			get { return IsHierarchicallyLocked(); }
			// Same pattern, writing through to isLocked.
			set { if( !m_locked && !m_deleted && !ComparePropertyValue( value, hierarchyLocked ) ) isLocked = value; }
		}

		[DataMember]
		public eLayerBlendType blendMode
		{
			get { return ( eLayerBlendType )GetConfigProperty( "blendMode", m_blendMode ); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue( value, blendMode ) )
				{
					SetConfigProperty( "blendMode", value, ref m_blendMode );
					Throw_OnChange( "blendMode" );
				}
			}
		}

		[DataMember]
		public float opacity
		{
			get { return ( float )GetConfigProperty( "opacity", m_opacity ); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue( value, opacity ) )
				{
					SetConfigProperty( "opacity", value, ref m_opacity );
					Throw_OnChange( "opacity" );
				}
			}
		}

		public GMImageLayer_Model()
		{
			m_modelName = "GMImageLayer";
			m_mvcversion = LatestMVCVersion;
		}

		public GMImageLayer_Model( Guid _id, ModelManager _pModelManager )
			: base( _id, _pModelManager )
		{
			m_modelName = "GMImageLayer";
			m_mvcversion = LatestMVCVersion;
		}

		public GMImageLayer_Model( Guid _id, ModelManager _pModelManager, GMImageLayer_Model _cloneModel )
			: base( _id, _pModelManager, _cloneModel )
		{
			m_modelName = "GMImageLayer";
		}

		/// <summary>
		/// Copies raw fields and skips the setters' lock and deleted checks. A changed visibility
		/// or lock flag also raises its hierarchy event, but only on this layer, not on any
		/// children.
		/// </summary>
		public override void Copy( ModelBase _copyModel, bool _sendEvents = true )
		{
			base.Copy( _copyModel, _sendEvents );
			GMImageLayer_Model newModel = _copyModel as GMImageLayer_Model;
			if( newModel != null )
			{
				if( m_SpriteId != newModel.m_SpriteId )
				{
					m_SpriteId = newModel.m_SpriteId;
					if( _sendEvents )
					{
						Throw_OnChange( "SpriteId" );
					}
				}
				if( m_name != newModel.m_name )
				{
					m_name = newModel.m_name;
					if( _sendEvents )
					{
						Throw_OnChange( "name" );
					}
				}
				if( m_visible != newModel.m_visible )
				{
					m_visible = newModel.m_visible;
					if( _sendEvents )
					{
						Throw_OnChange( "visible" );
						Throw_OnChange( "hierarchyVisible" );
					}
				}
				if( m_isLocked != newModel.m_isLocked )
				{
					m_isLocked = newModel.m_isLocked;
					if( _sendEvents )
					{
						Throw_OnChange( "isLocked" );
						Throw_OnChange( "hierarchyLocked" );
					}
				}
				if( m_blendMode != newModel.m_blendMode )
				{
					m_blendMode = newModel.m_blendMode;
					if( _sendEvents )
					{
						Throw_OnChange( "blendMode" );
					}
				}
				if( m_opacity != newModel.m_opacity )
				{
					m_opacity = newModel.m_opacity;
					if( _sendEvents )
					{
						Throw_OnChange( "opacity" );
					}
				}
			}
		}

		/// <summary>
		/// Uses the same field comparisons as Copy, but records each change, hierarchy entries
		/// included, in _changeList instead of raising events.
		/// </summary>
		internal override void OverwriteWithModel( ModelBase _copyModel, List<ModelPropertyChange> _changeList )
		{
			base.OverwriteWithModel( _copyModel, _changeList );
			GMImageLayer_Model newModel = _copyModel as GMImageLayer_Model;
			if( newModel != null )
			{
				if( m_SpriteId != newModel.m_SpriteId )
				{
					m_SpriteId = newModel.m_SpriteId;
					_changeList.Add( new ModelPropertyChange( this, "SpriteId" ) );
				}
				if( m_name != newModel.m_name )
				{
					m_name = newModel.m_name;
					_changeList.Add( new ModelPropertyChange( this, "name" ) );
				}
				if( m_visible != newModel.m_visible )
				{
					m_visible = newModel.m_visible;
					_changeList.Add( new ModelPropertyChange( this, "visible" ) );
					_changeList.Add( new ModelPropertyChange( this, "hierarchyVisible" ) );
				}
				if( m_isLocked != newModel.m_isLocked )
				{
					m_isLocked = newModel.m_isLocked;
					_changeList.Add( new ModelPropertyChange( this, "isLocked" ) );
					_changeList.Add( new ModelPropertyChange( this, "hierarchyLocked" ) );
				}
				if( m_blendMode != newModel.m_blendMode )
				{
					m_blendMode = newModel.m_blendMode;
					_changeList.Add( new ModelPropertyChange( this, "blendMode" ) );
				}
				if( m_opacity != newModel.m_opacity )
				{
					m_opacity = newModel.m_opacity;
					_changeList.Add( new ModelPropertyChange( this, "opacity" ) );
				}
			}
		}

		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> subModels = base.AllSubMVCModels();
			return subModels;
		}

		protected override void CreateController()
		{
			m_controller = CreateAccess( typeof( GMImageLayer_Controller ) );
		}

		protected override void CreateView()
		{
			m_view = CreateAccess( typeof( GMImageLayer_View ) );
		}

		/// <summary>
		/// A plain layer owns no child models, so these hooks have nothing to walk.
		/// </summary>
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

		protected override void MVCConfigsFunction( System.Reflection.MethodBase _method, object[] _params )
		{
		}

		protected override void AddSubMVCDeltas( Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas )
		{
		}

		public GMImageLayer_Model Clone()
		{
			return (GMImageLayer_Model)base.Clone();
		}

		/// <summary>
		/// Named by the KnownType attribute, so the data contract serializer accepts folder models
		/// wherever a GMImageLayer_Model is declared, such as in a folder's layers list.
		/// </summary>
		public static IEnumerable<Type> SerializationTypes()
		{
			return new List<Type> { typeof( GMImageFolderLayer_Model ) };
		}

		/// <summary>
		/// Searches the list from GetFlatLayerListModel(true) of the sprite named by SpriteId; the
		/// folders come back innermost first.
		/// </summary>
		public List<GMImageLayer_Model> GetParentFolders()
		{
			GMSprite_Model sprite = IDE.ms_ModelManager.FindObject<GMSprite_Model>( SpriteId );
			List<GMImageLayer_Model> parents = new List<GMImageLayer_Model>();
			GetParentFolders( sprite.GetFlatLayerListModel( true ), parents, this );
			return parents;
		}

		/// <summary>
		/// Returns true once _layer is found by id at this level or below. A folder is added only
		/// after the search inside it succeeds, so folders are added as the recursion unwinds. For
		/// L in folder B in folder A, the search goes down through A and B, finds L, then adds B
		/// and then A, giving [B, A].
		/// </summary>
		public bool GetParentFolders( List<GMImageLayer_Model> _layerList, List<GMImageLayer_Model> _parents, GMImageLayer_Model _layer )
		{
			foreach( GMImageLayer_Model layer in _layerList )
			{
				if( _layer.id == layer.id )
					return true;

				GMImageFolderLayer_Model folder = layer as GMImageFolderLayer_Model;
				if( folder != null && folder.layers != null )
				{
					bool looped = GetParentFolders( folder.layers, _parents, _layer );
					if( looped )
					{
						_parents.Add( folder );
						return true;
					}
				}
			}
			return false;
		}

		public virtual void ThrowLayerHierarchyEvents( string _event )
		{
			Throw_OnChange( _event );
		}

		/// <summary>
		/// False if the layer or any parent folder is hidden; the loop starts at the outermost
		/// folder.
		/// </summary>
		public bool IsHierarchicallyVisible()
		{
			if( visible == false )
				return false;

			List<GMImageLayer_Model> parents = GetParentFolders();
			for( int i = parents.Count - 1; i >= 0; i-- )
			{
				GMImageLayer_Model p = parents[i];
				if( p.visible == false )
					return false;
			}
			return true;
		}

		/// <summary>
		/// True if the layer or any parent folder is locked.
		/// </summary>
		public bool IsHierarchicallyLocked()
		{
			if( isLocked == true )
				return true;

			List<GMImageLayer_Model> parents = GetParentFolders();
			for( int i = parents.Count - 1; i >= 0; i-- )
			{
				GMImageLayer_Model p = parents[i];
				if( p.isLocked == true )
					return true;
			}
			return false;
		}
	}
}

/*
 * Models a folder layer in a sprite's layer tree: it holds an ordered list of child layer models,
 * which may themselves be folders, and passes lifecycle, registration, dirty-flag and config-delta
 * work on to its non-null children before calling the base. Changing the list raises hierarchy
 * events on the children, because their visibility and lock state depend on the folders above
 * them. Tree queries flatten the children depth-first. Adding layers goes through the owning
 * sprite found by SpriteId, with this folder's controller as the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using HtmlAgilityPack;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMImageFolderLayer_Model : GMImageLayer_Model 
	{
		private List<GMImageLayer_Model> m_layers;


		internal static MVCVersion LatestMVCVersion
		{
			get { return MVCVersion.Parse( "1.0" ); }
		}

		public GMImageFolderLayer_Controller controller
		{
			get
			{
				if( m_controller == null )
				{
					CreateController();
				}
				return m_controller as GMImageFolderLayer_Controller;

			}
		}

		public GMImageFolderLayer_View view
		{
			get
			{
				if( m_view == null )
				{
					CreateView();
				}
				return m_view as GMImageFolderLayer_View;

			}
		}

		public Type parentType
		{
			get { return typeof( GMImageLayer_Model ); }
		}

		public GMImageLayer_Model parent
		{
			get { return this; }
		}

		[DataMember]
		public List<GMImageLayer_Model> layers
		{
			get { return (List<GMImageLayer_Model>)GetConfigProperty( "layers", m_layers ); }
			// Ignored while the model is locked or deleted. There is no equality check, so
			// assigning a list always fires the child events. Each incoming child gets
			// hierarchyLocked and hierarchyVisible raised; a null list is stored and raises
			// nothing.
			set
			{
				if( !m_locked && !m_deleted )
				{
					SetConfigProperty( "layers", value, ref m_layers );
					if( value != null )
					{
						foreach( GMImageLayer_Model m in value )
						{
							m.ThrowLayerHierarchyEvents( "hierarchyLocked" );
							m.ThrowLayerHierarchyEvents( "hierarchyVisible" );
						}
					}
				}
			}
		}

		public GMImageFolderLayer_Model()
		{
			m_modelName = "GMImageFolderLayer";
			m_mvcversion = LatestMVCVersion;
		}

		public GMImageFolderLayer_Model( Guid _id, ModelManager _pModelManager )
			: base( _id, _pModelManager )
		{
			m_modelName = "GMImageFolderLayer";
			m_mvcversion = LatestMVCVersion;
		}

		public GMImageFolderLayer_Model( Guid _id, ModelManager _pModelManager, GMImageFolderLayer_Model _cloneModel )
			: base( _id, _pModelManager, _cloneModel )
		{
			m_modelName = "GMImageFolderLayer";
		}

		/// <summary>
		/// Builds a new list from the source's raw field, then replaces each entry with what its
		/// Clone returns, so the two folders don't hold the same child objects; a null source list
		/// stays null. One layers event is raised when _sendEvents is true.
		/// </summary>
		public override void Copy( ModelBase _copyModel, bool _sendEvents = true )
		{
			base.Copy( _copyModel, _sendEvents );
			GMImageFolderLayer_Model newModel = _copyModel as GMImageFolderLayer_Model;
			if( newModel != null )
			{
				m_layers = newModel.m_layers == null ? null : new List<GMImageLayer_Model>( newModel.m_layers );
				if( m_layers != null )
				{
					List<GMImageLayer_Model> tempList = new List<GMImageLayer_Model>( m_layers );
					for( int i = 0; i < tempList.Count; i++ )
					{
						m_layers[i] = m_layers[i].Clone();
					}
				}

				if( _sendEvents )
				{
					Throw_OnChange( "layers" );
				}
			}
		}

		/// <summary>
		/// Merges children by id. A child whose id already exists here is overwritten in place, so
		/// it keeps its identity; an unmatched child is taken as the source's own object. The order
		/// follows the source, and children the source lacks are dropped. With current [A, B] and
		/// source [B', C] the result is [B overwritten by B', C]. A layers change is recorded even
		/// if nothing differed.
		/// </summary>
		internal override void OverwriteWithModel( ModelBase _copyModel, List<ModelPropertyChange> _changeList )
		{
			base.OverwriteWithModel( _copyModel, _changeList );
			GMImageFolderLayer_Model newModel = _copyModel as GMImageFolderLayer_Model;
			if( newModel != null )
			{
				//layers
				if( newModel.m_layers == null )
				{
					m_layers = null;
				}
				else
				{
					List<GMImageLayer_Model> temp = new List<GMImageLayer_Model>( newModel.m_layers.Count );
					foreach( var newModel2 in newModel.m_layers )
					{
						// A null current list can't match anything, so every source child is taken
						// as is.
						var overwriteModel = m_layers != null ? m_layers.Find( _model => _model.id == newModel2.id ) : null;
						if( overwriteModel != null )
						{
							overwriteModel.OverwriteWithModel( newModel2, _changeList );
							temp.Add( overwriteModel );
						}
						else
						{
							temp.Add( newModel2 );
						}
					}
					m_layers = temp;
				}
				
				_changeList.Add( new ModelPropertyChange( this, "layers" ) );
			}
		}

		/// <summary>
		/// Depth-first: each non-null child is followed at once by its own sub-models, after the
		/// base list. Children [L1, F2 holding L3] add L1, F2, L3.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> subModels = base.AllSubMVCModels();
			if( m_layers != null )
			{
				foreach( var l in m_layers )
				{
					if( l != null )
					{
						subModels.Add( l );
						subModels.AddRange( l.AllSubMVCModels() );
					}
				}
			}
			return subModels;
		}

		protected override void CreateController()
		{
			m_controller = CreateAccess( typeof( GMImageFolderLayer_Controller ) );
		}

		protected override void CreateView()
		{
			m_view = CreateAccess( typeof( GMImageFolderLayer_View ) );
		}

		internal override void DeleteMVCObjectReferences()
		{
			if( m_layers != null )
			{
				foreach( var l in m_layers )
				{
					if( l != null )
					{
						l.Delete();
					}
				}
			}
			base.DeleteMVCObjectReferences();
		}

		/// <summary>
		/// Walks a copy so that changes to m_layers while a child is destroyed can't disturb the
		/// loop.
		/// </summary>
		internal override void DestroyMVCObjectReferences()
		{
			if( m_layers != null )
			{
				var tempList = new List<GMImageLayer_Model>( m_layers );
				foreach( var l in tempList )
				{
					if( l != null )
					{
						l.Destroy();
					}
				}
			}
			base.DestroyMVCObjectReferences();
		}

		internal override void DisposeMVCObjectReferences()
		{
			if( m_layers != null )
			{
				var tempList = new List<GMImageLayer_Model>( m_layers );
				foreach( var l in tempList )
				{
					if( l != null )
					{
						l.Dispose();
					}
				}
			}
			base.DisposeMVCObjectReferences();
		}

		protected override List<string> CollectionsWithDeltaChanges( string _configName )
		{
			List<string> collectionsWithChanges = new List<string>();
			if( ListHasDeltaChanges( layers, _configName ) ) collectionsWithChanges.Add( "layers" );
			return collectionsWithChanges;
		}

		internal override void PushConfig_Collections( string _configName )
		{
			ConfigDelta delta;
			if( ConfigDeltas.TryGetValue( _configName, out delta ) )
			{
				delta.RestoreListChanges( layers, "layers" );
			}
			base.PushConfig_Collections( _configName );
		}

		internal override void PopConfig_Collections()
		{
			if( ConfigStack.Count == 0 ) return; // root default set of properties
			// Popping and pushing straight back reads the top delta without removing it.
			var delta = ConfigStack.Pop();
			delta.EnumerateListChanges( layers, "layers" );
			ConfigStack.Push( delta );
			base.PopConfig_Collections();
		}

		protected override void MVCConfigsFunction( System.Reflection.MethodBase _method, object[] _params )
		{
			if( layers != null )
			{
				foreach( var m in layers )
				{
					if( m != null )
					{
						_method.Invoke( m, _params );
					}
				}
			}
		}

		protected override void AddSubMVCDeltas( Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas )
		{
			if( layers != null )
			{
				foreach( var l in layers )
				{
					if( l != null )
					{
						l.AbsorbConfigDeltas( _configDeltas );
					}
				}
			}
		}

		/// <summary>
		/// Returns true at the first dirty child; the base is asked only if none is dirty.
		/// </summary>
		protected override bool CheckSubMVCDirty()
		{
			if( m_layers != null )
			{
				foreach( var l in m_layers )
				{
					if( l != null && l.CheckDirty() ) return true;
				}
			}
			return base.CheckSubMVCDirty();
		}

		protected override void SetSubMVCDirty( bool _dirty )
		{
			if( m_layers != null )
			{
				foreach( var l in m_layers )
				{
					if( l != null ) l.SetDirty( _dirty, true );
				}
			}
			base.SetSubMVCDirty( _dirty );
		}

		/// <summary>
		/// Each child is registered and then registers its own subtree before the base runs.
		/// </summary>
		public override void RegisterSubMVCModels()
		{
			if( m_layers != null )
			{
				foreach( var l in m_layers )
				{
					if( l != null )
					{
						ModelManager.RegisterObject( l );
						l.RegisterSubMVCModels();
					}
				}
			}
			base.RegisterSubMVCModels();
		}

		internal override void ReregisterSubMVCModels()
		{
			if( m_layers != null )
			{
				foreach( var l in m_layers )
				{
					if( l != null )
					{
						ModelManager.ReregisterObject( l );
						l.ReregisterSubMVCModels();
					}
				}
			}
			base.ReregisterSubMVCModels();
		}

		protected override void ClearSubMVCConfigDeltas( string _config )
		{
			if( layers != null )
			{
				foreach( var l in layers )
				{
					if( l != null )
					{
						l.ClearConfigDelta( _config );
					}
				}
			}
			base.ClearSubMVCConfigDeltas( _config );
		}

		public override void Finalise()
		{
			if( m_layers != null )
			{
				foreach( var m in m_layers )
				{
					if( m != null ) m.Finalise();
				}
			}
			base.Finalise();
		}

		public GMImageFolderLayer_Model Clone()
		{
			return (GMImageFolderLayer_Model)base.Clone();
		}

		/// <summary>
		/// A folder is listed before its contents only when _includeFolders is true. An empty or
		/// null list returns null rather than an empty list, so an empty subfolder adds nothing.
		/// For [L1, F2 holding L3], true gives L1, F2, L3 and false gives L1, L3.
		/// </summary>
		public List<GMImageLayer_Model> GetLayersRecursive( bool _includeFolders )
		{
			if( layers == null || !layers.Any() )
			{
				return null;
			}
		
			var layersList = new List<GMImageLayer_Model>();
			foreach( var l in layers )
			{
				var f = l as GMImageFolderLayer_Model;
				if( f != null )
				{
					if( _includeFolders )
						layersList.Add( f );
			
					var childLayers = f.GetLayersRecursive( _includeFolders );
					if( childLayers != null )
					{
						foreach( var c in childLayers )
						{
							layersList.Add( c );
						}
					}
				}
				else
				{
					layersList.Add( l );
				}
			}
		
			return layersList;
		}

		/// <summary>
		/// Raises the event on this folder and then recursively on every descendant.
		/// </summary>
		public override void ThrowLayerHierarchyEvents( string _event )
		{
			Throw_OnChange( _event );
			if( layers != null )
			{
				foreach( GMImageLayer_Model l in layers )
				{
					l.ThrowLayerHierarchyEvents( _event );
				}
			}
		}

		/// <summary>
		/// Relies on SpriteId naming a sprite the model manager knows; the sprite adds the layer
		/// under this folder's controller.
		/// </summary>
		public GMImageLayer_Controller AddLayer()
		{
			return IDE.ms_ModelManager.FindObject<GMSprite_Model>( SpriteId ).AddLayer( controller );
		}

		public GMImageFolderLayer_Controller AddLayerFolder()
		{
			return IDE.ms_ModelManager.FindObject<GMSprite_Model>( SpriteId ).AddLayerFolder( controller );
		}

		/// <summary>
		/// Includes nested folders; returns null, not an empty list, when the folder has no layers.
		/// </summary>
		public List<GMImageLayer_Controller> GetChildLayers()
		{
			var list = GetLayersRecursive( true );
			if( list == null )
				return null;

			return list.Select<GMImageLayer_Model, GMImageLayer_Controller>( _model => _model.controller ).ToList();
		}
	}
}

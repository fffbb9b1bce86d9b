/*
 * Holds one auto-tile set of a tile set: a name, a list of uint tiles and a closed-edge flag, with
 * a controller and view built on first use. Each public property reads through GetConfigProperty
 * and writes through SetConfigProperty followed by a change event. Writes are dropped while the
 * model is locked or deleted. Copy and OverwriteWithModel take field values from another model of
 * the same type: the first raises change events, the second records them in a change list. The
 * tile count decides which auto-tile type GetAutoTileType reports.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Reflection;

using SolbeTec.MVC;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMAutoTileSet_Model : ModelBase
	{
		/// <summary>
		/// Owner tile set model, looked up from a view's id in the id-taking constructor; stays
		/// null when no view is given.
		/// </summary>
		public GMTileSet_Model m_ownerTileSet;

		private string m_name = "autotile_";
		private List< uint > m_tiles = new List< uint > ();
		private bool m_closed_edge;

		internal static MVC.MVCVersion LatestMVCVersion
		{
			get
			{
				return MVC.MVCVersion.Parse("1.0");
			}
		}

		public GMAutoTileSet_Controller controller
		{
			get
			{
				// The controller is created on first access and kept in m_controller, so later
				// reads return the same instance.
				if ( m_controller == null )
				{
					CreateController();
				}
				return m_controller as GMAutoTileSet_Controller;
			}
		}

		public GMAutoTileSet_View view
		{
			get
			{
				if ( m_view == null )
				{
					CreateView();
				}
				return m_view as GMAutoTileSet_View;
			}
		}

		public System.Type parentType { get { return typeof ( ModelBase ); } }
		public ModelBase parent { get { return this; } }

		[DataMember]
		public string name
		{
			get
			{
				return ( string ) GetConfigProperty( "name", m_name );
			}
			set
			{
				// The equality check skips assignments that would not change the value, so no
				// change event fires for them.
				if ( !m_locked && !m_deleted && !ComparePropertyValue( value, name ) )
				{
					this.SetConfigProperty<string>( "name", value, ref m_name );
					Throw_OnChange( "name" );
				}
			}
		}

		[DataMember]
		public List< uint > tiles
		{
			get
			{
				return ( List< uint > ) GetConfigProperty( "tiles", m_tiles );
			}
			set
			{
				// Unlike name and closed_edge there is no equality check here, so every assignment
				// made while unlocked and not deleted stores the value and raises a "tiles"
				// change.
				if ( !m_locked && !m_deleted )
				{
					this.SetConfigProperty<List< uint >>( "tiles", value, ref m_tiles );
					Throw_OnChange( "tiles" );
				}
			}
		}

		[DataMember]
		public bool closed_edge
		{
			get
			{
				return ( bool ) GetConfigProperty( "closed_edge", m_closed_edge );
			}
			set
			{
				if ( !m_locked && !m_deleted && !ComparePropertyValue( value, closed_edge ) )
				{
					this.SetConfigProperty<bool>( "closed_edge", value, ref m_closed_edge );
					Throw_OnChange( "closed_edge" );
				}
			}
		}

		public GMAutoTileSet_Model( GMTileSet_View _ownertileset )
		{
			m_modelName = "GMAutoTileSet";
			m_mvcversion = LatestMVCVersion;
		}

		public GMAutoTileSet_Model( System.Guid _id, ModelManager _pModelManager, GMTileSet_View _ownertileset )
			: base ( _id, _pModelManager )
		{
			m_modelName = "GMAutoTileSet";
			m_mvcversion = LatestMVCVersion;
			// A null view leaves the owner null; otherwise the owner model is found in
			// ModelManager by the view's id.
			m_ownerTileSet = _ownertileset != null ? ModelManager.FindObject<GMTileSet_Model>(_ownertileset.id) : null;
		}

		public GMAutoTileSet_Model( System.Guid _id, ModelManager _pModelManager, GMAutoTileSet_Model _cloneModel )
			: base ( _id, _pModelManager, _cloneModel ) 
		{
			m_modelName = "GMAutoTileSet";
		}

		public override void Copy ( ModelBase _copyModel, bool _sendEvents = true )
		{
			base.Copy ( _copyModel, _sendEvents );

			GMAutoTileSet_Model _copy = _copyModel as GMAutoTileSet_Model;
			if ( _copy != null )
			{
				// Name and closed_edge raise an event only when the value actually differs.
				if ( m_name != _copy.m_name)
				{
					m_name = _copy.m_name;
					if ( _sendEvents )
					{
						Throw_OnChange("name");
					}
				}

				// The list is copied element by element so the two models never share one list,
				// and a null source stays null. The tiles event fires whenever events are on, even
				// if the contents already match.
				m_tiles = _copy.m_tiles != null ? new List<uint>(_copy.m_tiles) : null;
				if ( _sendEvents )
				{
					Throw_OnChange("tiles");
				}

				if ( m_closed_edge != _copy.m_closed_edge)
				{
					m_closed_edge = _copy.m_closed_edge;
					if ( _sendEvents )
					{
						Throw_OnChange("closed_edge");
					}
				}
			}
		}

		internal override void OverwriteWithModel ( ModelBase _copyModel, List<ModelPropertyChange> _changeList )
		{
			base.OverwriteWithModel ( _copyModel, _changeList );

			GMAutoTileSet_Model _copy = _copyModel as GMAutoTileSet_Model;
			if ( _copy != null )
			{
				if ( m_name != _copy.m_name )
				{
					m_name = _copy.m_name;
					_changeList.Add( new ModelPropertyChange( this, "name" ));
				}

				// As in Copy, tiles is always recorded as changed, while name and closed_edge are
				// recorded only when they differ.
				m_tiles = _copy.m_tiles != null ? new List<uint>(_copy.m_tiles) : null;
				_changeList.Add( new ModelPropertyChange( this, "tiles" ));

				if ( m_closed_edge != _copy.m_closed_edge )
				{
					m_closed_edge = _copy.m_closed_edge;
					_changeList.Add( new ModelPropertyChange( this, "closed_edge" ));
				}
			}
		}


		public override List<ModelBase> AllSubMVCModels()
		{
			var all = base.AllSubMVCModels();
			return all;
		}

		protected override void CreateController()
		{
			m_controller = CreateAccess( typeof( GMAutoTileSet_Controller ) );
		}

		protected override void CreateView()
		{
			m_view = CreateAccess( typeof( GMAutoTileSet_View ) );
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

		public GMTileSet_View ownerTileSet => m_ownerTileSet?.view;

		internal override void PushConfig_Collections (string _configName)
		{
			ConfigDelta delta;
			if (ConfigDeltas.TryGetValue(_configName, out delta))
			{
				// List changes saved under this config name are applied to tiles before the base
				// class pushes the config.
				delta.RestoreListChanges(tiles, "tiles");
			}
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections ()
		{
			// With an empty stack nothing is recorded and the base pop is skipped as well.
			if ( ConfigStack.Count == 0 )
				return;

			// The top entry is popped and pushed back only so it can be read. The list changes of
			// tiles are enumerated into it, and the stack keeps its shape for the base pop.
			var end = ConfigStack.Pop();
			end.EnumerateListChanges( tiles, "tiles" );
			ConfigStack.Push( end );

			base.PopConfig_Collections ();
		}

		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas ( Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		public new GMAutoTileSet_Model Clone ()
		{
			return ( GMAutoTileSet_Model ) base.Clone ();
		}

		public eAutoTileType GetAutoTileType()
		{
			eAutoTileType type = eAutoTileType.None;
			// Only exact counts map to a type: 16 tiles give Transition, 47 give Full, and any
			// other count, such as 0 or 20, stays None.
			switch( tiles.Count )
			{
				case 16:
					type = eAutoTileType.Transition;
					break;
				case 47:
					type = eAutoTileType.Full;
					break;
			}
			return type;
		}
	}
}

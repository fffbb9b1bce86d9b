/*
 * Holds one tile animation of a tile set: a name and a list of uint frames, with a controller and
 * view built on first use. Properties read through GetConfigProperty and write through
 * SetConfigProperty plus a change event, and writes are ignored while the model is locked or
 * deleted. Setting frames also asks the owning tile set's tile_animation to regenerate its frame
 * data, which keeps the owner in step with the list. Copy and OverwriteWithModel take name and
 * frames from another model of this type. The config push and pop hooks carry changes to the frame
 * list.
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
	public class GMTileAnimation_Model : ModelBase
	{
		/// <summary>
		/// Owner tile set model; when it is set, each accepted frames assignment triggers
		/// regeneration on it.
		/// </summary>
		public GMTileSet_Model m_ownerTileSet;

		private string m_name = "animation_";
		private List< uint > m_frames = new List< uint > ();

		internal static MVC.MVCVersion LatestMVCVersion
		{
			get
			{
				return MVC.MVCVersion.Parse("1.0");
			}
		}

		public GMTileAnimation_Controller controller
		{
			get
			{
				if ( m_controller == null )
				{
					CreateController();
				}
				return m_controller as GMTileAnimation_Controller;
			}
		}

		public GMTileAnimation_View view
		{
			get
			{
				if ( m_view == null )
				{
					CreateView();
				}
				return m_view as GMTileAnimation_View;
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
				if ( !m_locked && !m_deleted && !ComparePropertyValue( value, name ) )
				{
					this.SetConfigProperty<string>( "name", value, ref m_name );
					Throw_OnChange( "name" );
				}
			}
		}

		[DataMember]
		public List< uint > frames
		{
			get
			{
				return ( List< uint > ) GetConfigProperty( "frames", m_frames );
			}
			set
			{
				// There is no equality check, so each accepted assignment raises a change event
				// and, with an owner, a regeneration.
				if ( !m_locked && !m_deleted )
				{
					this.SetConfigProperty<List< uint >>( "frames", value, ref m_frames );
					Throw_OnChange( "frames" );
					// Regeneration runs after the change event and only when an owner is known. A
					// model built without a view has no owner and skips it.
					if ( m_ownerTileSet != null )
					{
						m_ownerTileSet.tile_animation.RegenerateFrameData( m_ownerTileSet );
					}
				}
			}
		}

		public GMTileSet_View ownerTileSet => m_ownerTileSet?.view;

		public GMTileAnimation_Model( GMTileSet_View _ownertileset )
		{
			m_modelName = "GMTileAnimation";
			m_mvcversion = LatestMVCVersion;
		}

		public GMTileAnimation_Model( System.Guid _id, ModelManager _pModelManager, GMTileSet_View _ownertileset )
			: base ( _id, _pModelManager )
		{
			m_modelName = "GMTileAnimation";
			m_mvcversion = LatestMVCVersion;
			// A null view leaves the owner null; otherwise the owner model is found in
			// ModelManager by the view's id.
			m_ownerTileSet = _ownertileset != null ? ModelManager.FindObject<GMTileSet_Model>(_ownertileset.id) : null;
		}

		public GMTileAnimation_Model( System.Guid _id, ModelManager _pModelManager, GMTileAnimation_Model _cloneModel )
			: base ( _id, _pModelManager, _cloneModel ) 
		{
			m_modelName = "GMTileAnimation";
		}

		public override void Copy ( ModelBase _copyModel, bool _sendEvents = true )
		{
			base.Copy ( _copyModel, _sendEvents );

			GMTileAnimation_Model _copy = _copyModel as GMTileAnimation_Model;
			if ( _copy != null )
			{
				if ( m_name != _copy.m_name)
				{
					m_name = _copy.m_name;
					if ( _sendEvents )
					{
						Throw_OnChange("name");
					}
				}

				// The list is copied so the models do not share it. The field is assigned
				// directly, so the frames setter, and with it the owner's frame regeneration, does
				// not run here.
				m_frames = _copy.m_frames != null ? new List<uint>(_copy.m_frames) : null;
				if ( _sendEvents )
				{
					Throw_OnChange("frames");
				}
			}
		}

		internal override void OverwriteWithModel ( ModelBase _copyModel, List<ModelPropertyChange> _changeList )
		{
			base.OverwriteWithModel ( _copyModel, _changeList );

			GMTileAnimation_Model _copy = _copyModel as GMTileAnimation_Model;
			if ( _copy != null )
			{
				if ( m_name != _copy.m_name )
				{
					m_name = _copy.m_name;
					_changeList.Add( new ModelPropertyChange( this, "name" ));
				}

				// As in Copy, frames is always recorded as changed, while name is recorded only
				// when it differs.
				m_frames = _copy.m_frames != null ? new List<uint>(_copy.m_frames) : null;
				_changeList.Add( new ModelPropertyChange( this, "frames" ));
			}
		}


		public override List<ModelBase> AllSubMVCModels()
		{
			var all = base.AllSubMVCModels();
			return all;
		}

		protected override void CreateController()
		{
			m_controller = CreateAccess( typeof( GMTileAnimation_Controller ) );
		}

		protected override void CreateView()
		{
			m_view = CreateAccess( typeof( GMTileAnimation_View ) );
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

		internal override void PushConfig_Collections (string _configName)
		{
			ConfigDelta delta;
			if (ConfigDeltas.TryGetValue(_configName, out delta))
			{
				// List changes saved under this config name are applied to frames before the base
				// push.
				delta.RestoreListChanges(frames, "frames");
			}
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections ()
		{
			if ( ConfigStack.Count == 0 )
				return;

			var end = ConfigStack.Pop();
			// Pop and push back only to read the top entry and enumerate the frame list changes
			// into it before the base pop.
			end.EnumerateListChanges( frames, "frames" );
			ConfigStack.Push( end );

			base.PopConfig_Collections ();
		}

		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas ( Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		public new GMTileAnimation_Model Clone ()
		{
			return ( GMTileAnimation_Model ) base.Clone ();
		}


		public int GetFrameCount()
		{
			// Counts the stored m_frames list directly rather than reading frames through
			// GetConfigProperty.
			return m_frames.Count;
		}
	}
}

/*
 * A view wraps the ModelBase given to its constructor, like the controller does, but exposes a
 * narrower, mostly read-only surface. That surface covers identity, lock and deletion state, the
 * dirty check, deletion, config deltas for saving and cloning. The view reports the eView level
 * and owns its own six weak event holders. Cloning goes through the model's Clone and returns the
 * clone's view.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVC
{
	public abstract class ViewBase : IModelAccess, ICloneable
	{
		public WeakEvent<DeleteEventCallback> OnDestroy
		{
			get
			{
				return m_OnDestroy;
			}
		}

		public WeakEvent<DeleteEventCallback> OnDispose
		{
			get
			{
				return m_OnDispose;
			}
		}

		public WeakEvent<DeleteEventCallback> OnDelete
		{
			get
			{
				return m_OnDelete;
			}
		}

		public WeakEvent<RestoreEventCallback> OnRestore
		{
			get
			{
				return m_OnRestore;
			}
		}

		public WeakEvent<ChangedEventCallback> OnChange
		{
			get
			{
				return m_OnChange;
			}
		}

		public WeakEvent<ReplacedEventCallback> OnReplaced
		{
			get
			{
				return m_OnReplaced;
			}
		}

		public void RegisterSubMVCModels()
		{
			m_pObject.RegisterSubMVCModels();
		}

		public void Finalise()
		{
			m_pObject.Finalise();
		}

		internal virtual Type ModelType => typeof(ModelBase);

		public Guid id => m_pObject.id;

		public string modelName => m_pObject.modelName;

		/// <summary>
		/// Read-only here: a view can see the lock state but cannot change it.
		/// </summary>
		public bool locked => m_pObject.locked;

		public bool deleted => m_pObject.deleted;

		public bool IsDirty()
		{
			return m_pObject.CheckDirty();
		}

		public eMVCLevel MVCLevel => eMVCLevel.eView;

		private WeakEvent<DeleteEventCallback> m_OnDestroy = new WeakEvent<DeleteEventCallback>();

		private WeakEvent<DeleteEventCallback> m_OnDispose = new WeakEvent<DeleteEventCallback>();

		private WeakEvent<DeleteEventCallback> m_OnDelete = new WeakEvent<DeleteEventCallback>();

		private WeakEvent<RestoreEventCallback> m_OnRestore = new WeakEvent<RestoreEventCallback>();

		private WeakEvent<ChangedEventCallback> m_OnChange = new WeakEvent<ChangedEventCallback>();

		private WeakEvent<ReplacedEventCallback> m_OnReplaced = new WeakEvent<ReplacedEventCallback>();

		/// <summary>
		/// The wrapped model, which is not null-checked; every member except the event accessors
		/// and MVCLevel dereferences it.
		/// </summary>
		protected ModelBase m_pObject;

		public ViewBase(ModelBase _model)
		{
			m_pObject = _model;
		}

		public void Delete()
		{
			m_pObject.Delete();
		}

		public virtual Dictionary<string, Dictionary<Guid, ConfigDelta>> GetConfigDeltasForSave()
		{
			return m_pObject.GetConfigDeltasForSave();
		}

		/// <summary>
		/// The cast assumes the cloned model's view is a ViewBase; any other type throws
		/// InvalidCastException.
		/// </summary>
		public ViewBase Clone()
		{
			return (ViewBase)m_pObject.Clone().view;
		}

		/// <summary>
		/// The ICloneable route returns the same typed clone.
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone();
		}

		internal virtual bool SupportsConfigs()
		{
			return m_pObject.SupportsConfigs();
		}
	}
}

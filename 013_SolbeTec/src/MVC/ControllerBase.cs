/*
 * A controller wraps the ModelBase given to its constructor and forwards nearly every operation to
 * it: deletion, dirty tracking, config push, pop and stash, copying, validation and restore. It
 * also passes the model's identity and state through. Each controller owns its own six weak event
 * holders for destroy, dispose, delete, restore, change and replace callbacks. Clone goes through
 * the model's Clone and hands back the clone's controller. Overwrite gathers property changes into
 * a list without announcing them, and ThrowChangeEvents can replay that list later, so a batch of
 * changes is applied before any change notification is raised.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVC
{
	public abstract class ControllerBase : IModelAccess, ICloneable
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
		/// Writable here, unlike the view's read-only locked, so lock changes go through the
		/// controller layer.
		/// </summary>
		public bool locked
		{
			get
			{
				return m_pObject.locked;
			}
			set
			{
				m_pObject.locked = value;
			}
		}

		public bool deleted => m_pObject.deleted;

		/// <summary>
		/// Constant, so this wrapper always reports the controller layer no matter which model it
		/// holds.
		/// </summary>
		public eMVCLevel MVCLevel => eMVCLevel.eController;

		public IModelAccess view => m_pObject.view;

		private WeakEvent<DeleteEventCallback> m_OnDestroy = new WeakEvent<DeleteEventCallback>();

		private WeakEvent<DeleteEventCallback> m_OnDispose = new WeakEvent<DeleteEventCallback>();

		private WeakEvent<DeleteEventCallback> m_OnDelete = new WeakEvent<DeleteEventCallback>();

		private WeakEvent<RestoreEventCallback> m_OnRestore = new WeakEvent<RestoreEventCallback>();

		private WeakEvent<ChangedEventCallback> m_OnChange = new WeakEvent<ChangedEventCallback>();

		private WeakEvent<ReplacedEventCallback> m_OnReplaced = new WeakEvent<ReplacedEventCallback>();

		/// <summary>
		/// The wrapped model, which is not null-checked by the constructor; every member except the
		/// event accessors and MVCLevel dereferences it, so a null model fails on first use.
		/// </summary>
		protected ModelBase m_pObject;

		public ControllerBase(ModelBase _model)
		{
			m_pObject = _model;
		}

		public void Delete()
		{
			m_pObject.Delete();
		}

		/// <summary>
		/// By default this marks only this model dirty; pass _setsubmvc as true to forward that
		/// request for sub-models as well.
		/// </summary>
		public void SetDirty(bool _dirty = true, bool _setsubmvc = false)
		{
			m_pObject.SetDirty(_dirty, _setsubmvc);
		}

		public bool IsDirty()
		{
			return m_pObject.CheckDirty();
		}

		/// <summary>
		/// The cast assumes the cloned model's controller is a ControllerBase; any other type
		/// throws InvalidCastException.
		/// </summary>
		public ControllerBase Clone()
		{
			return (ControllerBase)m_pObject.Clone().controller;
		}

		public ConfigDelta PushConfig(string _configName)
		{
			return m_pObject.PushConfig(_configName, true);
		}

		public bool PopConfig()
		{
			return m_pObject.PopConfig(true);
		}

		public virtual Dictionary<string, Dictionary<Guid, ConfigDelta> > GetConfigDeltasForSave()
		{
			return m_pObject.GetConfigDeltasForSave();
		}

		public bool SetConfigDelta(ConfigDelta _delta)
		{
			return m_pObject.SetConfigDelta(_delta);
		}

		public bool StashConfigs()
		{
			return m_pObject.StashConfigs();
		}

		public bool RestoreConfigStash(bool _throwChanges)
		{
			return m_pObject.RestoreConfigStash(_throwChanges);
		}

		public virtual bool OnDeserialize()
		{
			return m_pObject.OnDeserialize();
		}

		/// <summary>
		/// The ICloneable route returns the same typed clone, so both ways of cloning behave alike.
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// This reads the protected model of another controller directly, so _copy must not be
		/// null.
		/// </summary>
		public void Copy(ControllerBase _copy, bool _sendevents = true)
		{
			m_pObject.Copy(_copy.m_pObject, _sendevents);
		}

		/// <summary>
		/// Starts with an empty list that the model's Overwrite fills, and returns it without
		/// raising anything; hand it to ThrowChangeEvents once the caller is ready to announce the
		/// changes.
		/// </summary>
		public List<ModelPropertyChange> Overwrite(ControllerBase _copy)
		{
			List<ModelPropertyChange> list = new List<ModelPropertyChange>();
			m_pObject.Overwrite(_copy.m_pObject, list);
			return list;
		}

		/// <summary>
		/// Raises Throw_OnChange on each entry's own model in list order, so changes recorded on
		/// different models notify each of them; an empty list does nothing and duplicate entries
		/// fire twice.
		/// </summary>
		public static void ThrowChangeEvents(List<ModelPropertyChange> _changeList)
		{
			foreach (ModelPropertyChange change in _changeList)
			{
				change.Model.Throw_OnChange(change.PropertyName);
			}
		}

		internal virtual bool Validate()
		{
			return m_pObject.Validate();
		}

		internal virtual bool SupportsConfigs()
		{
			return m_pObject.SupportsConfigs();
		}

		/// <summary>
		/// Always passes null to the model's Restore; overrides can supply their own restore
		/// behaviour.
		/// </summary>
		public virtual void Restore()
		{
			m_pObject.Restore(null);
		}
	}
}

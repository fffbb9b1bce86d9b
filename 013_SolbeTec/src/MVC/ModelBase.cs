/*
 * Defines the abstract base for every model object. It owns the model's identity and lock state,
 * its serialized MVC version, and its lazily created controller and view. It also runs a per-model
 * stack of named config deltas that can override configurable property values. Each id assignment
 * records the model in a static weak-reference registry, which FindModel reads. Config operations
 * first forward to the abstract MVCConfigsFunction, passing the reflected method looked up in
 * ConfigMethods, and then update the local ConfigDeltas dictionary and ConfigStack. Initialise
 * must fill ConfigMethods before any of those operations run. Delete, Restore, Dispose and Destroy
 * form the model's lifecycle, and a Dirty flag that also covers sub-models tracks unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.MVC
{
    #region Model Base Class
    [DataContract]
    public abstract class ModelBase : MVCExtensionData, ICloneable
    {
        private Guid m_guid = Guid.Empty;
        [DataMember]
        public Guid id
        {
            get => m_id;
            internal set => m_id = value;
        }
        /// <summary>
        /// Assigning an equal Guid does nothing and raises no change. Otherwise, once the model is
        /// loaded, the old Guid's registry entry is removed first. The new Guid is added only if it
        /// is not already registered, so an earlier registration under the same Guid is kept.
        /// </summary>
        protected Guid m_id
        {
            get => m_guid;
            set
            {
                if (!value.Equals(m_guid))
                {
                    // While m_loaded is false, as during the cloning constructor, the previous
                    // Guid stays registered.
                    if (m_loaded && RegisteredModels.ContainsKey(m_guid))
                        RegisteredModels.Remove(m_guid);

                    m_guid = value;

                    if (!RegisteredModels.ContainsKey(m_guid))
                        RegisteredModels.Add(m_guid, new WeakReference<ModelBase>(this));

                    Throw_OnChange("id");
                }
            }
        }

        protected MVCVersion m_mvcversion = new MVCVersion(1, 0);
        /// <summary>
        /// Falls back to version 1.0 whenever the field has been set to null.
        /// </summary>
        public MVCVersion mvcVersion
        {
            get => m_mvcversion ?? new MVCVersion(1, 0);
            internal set => m_mvcversion = value;
        }
        /// <summary>
        /// Serialized under the member name "mvc" as the version's string form and parsed back with
        /// MVCVersion.Parse on load.
        /// </summary>
        [DataMember(Name = "mvc")]
        private string serializableVersion
        {
            get => mvcVersion.ToString();
            set => m_mvcversion = MVCVersion.Parse(value);
        }

        [DataMember]
        public string modelName
        {
            get => m_modelName;
            set => m_modelName = value;
        }
        protected string m_modelName;
        public bool locked
        {
            get => m_locked;
            set
            {
                m_locked = value;
                Throw_OnChange("locked");
            }
        }
        protected bool m_locked;

        /// <summary>
        /// Set only by Delete and cleared by Restore, so it is read-only from outside.
        /// </summary>
        public bool deleted { get => m_deleted; }
        protected bool m_deleted;
        protected bool m_disposed;
        protected bool m_serializing;
        protected bool m_loaded;
        public eMVCLevel MVCLevel { get => eMVCLevel.eModel; }

        public WeakEvent<DeleteEventCallback> OnDestroy = new WeakEvent<DeleteEventCallback>();
        public WeakEvent<DeleteEventCallback> OnDispose = new WeakEvent<DeleteEventCallback>();
        public WeakEvent<DeleteEventCallback> OnDelete = new WeakEvent<DeleteEventCallback>();
        public WeakEvent<RestoreEventCallback> OnRestore = new WeakEvent<RestoreEventCallback>();
        public WeakEvent<ChangedEventCallback> OnChange = new WeakEvent<ChangedEventCallback>();
        public WeakEvent<ReplacedEventCallback> OnReplaced = new WeakEvent<ReplacedEventCallback>();

        protected ModelManager m_pModelManager;
        internal ModelManager ModelManager
        {
            get => m_pModelManager;
            set => m_pModelManager = value;
        }
        protected IModelAccess m_controller;
        internal abstract void DestroyMVCObjectReferences();
        internal abstract void DisposeMVCObjectReferences();
        internal abstract void DeleteMVCObjectReferences();
        protected abstract void CreateController();
        protected abstract void MVCConfigsFunction(MethodBase _method, object[] _params);
        protected abstract void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas);

        /// <summary>
        /// Built on first access through CreateController, so subclasses decide the concrete type.
        /// Dispose resets it to null, so a later access builds a new one.
        /// </summary>
        public IModelAccess controller { 
            get
            {
                if(m_controller == null)
                    CreateController();
                return m_controller;
            }
        }

        protected IModelAccess m_view;
        protected abstract void CreateView();
        public IModelAccess view {
            get
            {
                if (m_view == null)
                    CreateView();
                return m_view;
            }
        }

        /// <summary>
        /// Every delta this model knows of, keyed by config name, whether or not it is currently on
        /// ConfigStack.
        /// </summary>
        internal Dictionary<string, ConfigDelta> ConfigDeltas {
            get;
            private set;
        }

        /// <summary>
        /// The active deltas. The top entry has the highest priority when GetConfigProperty
        /// resolves a value, and SetConfigProperty writes into it.
        /// </summary>
        internal Stack<ConfigDelta> ConfigStack;
        private Stack<ConfigDelta> ConfigStackStash;
        /// <summary>
        /// Shared by all models. Initialise fills it from ConfigFunction attributes, and the config
        /// functions look up their own entry by token.
        /// </summary>
        private static Dictionary<string, MethodBase> ConfigMethods = new Dictionary<string, MethodBase>();

        public ModelBase()
        {
            // Marks the model as loaded, so later id changes unregister the old Guid.
            Init();
            m_loaded = true;
        }

        public ModelBase(Guid _id, ModelManager _pModelManager)
            : this()
        {
            // Because m_loaded is already true here, the m_id setter drops any registry entry
            // under Guid.Empty before it registers the new id.
            m_id = _id;
            m_pModelManager = _pModelManager;
        }

        public ModelBase(Guid _id, ModelManager _pModelManager, ModelBase _cloneModel)
            : this(_id, _pModelManager)
        {
            // Cleared before Copy runs, so the copy is treated as not yet loaded.
            m_loaded = false;
            Copy(_cloneModel, false);
        }

        #region Serialization
        [OnSerializing]
        public void OnSerializing(StreamingContext _context)
        {
            // While this flag is set, a serialization pass is in progress for this instance.
            m_serializing = true;
        }
        [OnSerialized]
        public void OnSerialized(StreamingContext _context)
        {
            m_serializing = false;
        }
        /// <summary>
        /// DataContractSerializer does not run constructors, so Init must create the config stack
        /// and dictionary here, before members are filled. The virtual overload then lets
        /// subclasses react.
        /// </summary>
        [OnDeserializing]
        public void OnDeserialize(StreamingContext _context)
        {
            Init();
            OnDeserialize();
        }
        protected void Init()
        {
            ConfigStack = new Stack<ConfigDelta>();
            ConfigDeltas = new Dictionary<string, ConfigDelta>();
        }
        public virtual bool OnDeserialize()
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Runs its body only once, guarded by m_deleted. Every active config is popped without
        /// events, and the object is released from the manager. The subclass then drops its
        /// references, and the additional references held by deltas are released for every
        /// available config. Only then is the model marked deleted and the delete event raised.
        /// </summary>
        public virtual void Delete()
        {
            if (!m_deleted)
            {
                while (ConfigStack.Count != 0)
                    PopConfig(false);

                m_pModelManager.ReleaseObject(id);
                DeleteMVCObjectReferences();

                foreach (var config in ResourceManager.GetAllAvailableConfigs())
                    ReleaseConfigDelta(config);

                m_deleted = true;
                Throw_OnDelete();
            }
        }

        /// <summary>
        /// Runs only once, guarded by m_disposed. The dispose event is raised before references are
        /// dropped, so listeners still see a live model. The controller and view are then cleared.
        /// </summary>
        internal void Dispose()
        {
            if (!m_disposed)
            {
                Throw_OnDispose();
                DisposeMVCObjectReferences();
                m_controller = null;
                m_view = null;
                m_disposed = true;
            }
        }

        /// <summary>
        /// Requires a prior Delete, otherwise it throws NotSupportedException. Dispose runs before
        /// the destroy event and the final reference teardown.
        /// </summary>
        internal void Destroy()
        {
            if (!m_deleted)
                throw new NotSupportedException("Cannot destroy an object that has not already been deleted");
            Dispose();
            Throw_OnDestroy();
            DestroyMVCObjectReferences();
        }

        /// <summary>
        /// Does nothing unless the model is deleted. It registers the model with the manager again,
        /// restores each sub-model, and restores delta references for every config. Configs popped
        /// by Delete are not pushed again.
        /// </summary>
        internal void Restore(object _userData = null)
        {
            if (m_deleted)
            {
                m_pModelManager.RegisterObject(this);
                foreach (var subModel in AllSubMVCModels())
                    subModel.Restore(null);

                foreach (var config in ResourceManager.GetAllAvailableConfigs())
                    RestoreConfigDelta(config);

                m_deleted = false;
                Throw_OnRestore(_userData);
            }
        }

        /// <summary>
        /// Marks only this model dirty, not its sub-models, and does so only when the stored
        /// version differs from the latest registered for the runtime type.
        /// </summary>
        internal void UpdateMVCVersion()
        {
            var latest = ResourceManager.GetLatestModelVersion(GetType());
            if (mvcVersion != latest)
            {
                mvcVersion = latest;
                SetDirty(true, false);
            }
        }

        #region Copying
        /// <summary>
        /// Returns null for a deleted model. Otherwise the manager creates a new object under this
        /// model's name, with this instance passed as the source.
        /// </summary>
        public virtual ModelBase Clone()
        {
            if (!m_deleted)
                return m_pModelManager.CreateObject<ModelBase>(m_modelName, this);
            else
                return null;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
        /// <summary>
        /// Copies the lock flag and MVC version. A "locked" change event is raised only when the
        /// value actually changes and _sendEvents is true.
        /// </summary>
        public virtual void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            if (m_locked != _copyModel.locked)
            {
                m_locked = _copyModel.locked;
                if (_sendEvents)
                    Throw_OnChange("locked");
            }
            m_mvcversion = _copyModel.m_mvcversion;
        }

        /// <summary>
        /// Sub-models are listed before and after the overwrite and matched by id. For example, if
        /// the old list holds ids A and B and the new one holds B and C, only A is deleted.
        /// ReregisterSubMVCModels then refreshes the local lookups.
        /// </summary>
        public void Overwrite(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            var oldSubMVCs = AllSubMVCModels();
            OverwriteWithModel(_copyModel, _changeList);

            var newSubMVCs = AllSubMVCModels();
            foreach (var domainModel in oldSubMVCs)
            {
                if (newSubMVCs.FirstOrDefault(m => m.id.Equals(domainModel.id)) == null)
                    domainModel.Delete();
            }

            ReregisterSubMVCModels();
        }

        /// <summary>
        /// Instead of raising events, it records each changed property in _changeList, so the
        /// caller decides when to notify.
        /// </summary>
        internal virtual void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            if (m_locked != _copyModel.locked)
            {
                m_locked = _copyModel.locked;
                _changeList.Add(new ModelPropertyChange(this, "locked"));
            }
        }

        public virtual List<ModelBase> AllSubMVCModels()
        {
            return new List<ModelBase>();
        }

        #endregion

        #region Throw Events

        public void Throw_OnDestroy()
        {
        }

        public void Throw_OnDispose()
        {
        }

        public void Throw_OnDelete()
        {
        }

        internal void Throw_OnRestore(object _userData)
        {
        }

        internal void Throw_OnChange(string _property)
        {
        }

        internal void Throw_OnReplaced(object _replacement)
        {
        }
        #endregion

        /// <summary>
        /// Tries a public constructor that takes this model. If none exists, MissingMethodException
        /// is swallowed and a non-public instance constructor with the same argument is used
        /// instead.
        /// </summary>
        protected IModelAccess CreateAccess(Type _accessType)
        {
            IModelAccess pAccess = null;
            try
            {
                pAccess = (IModelAccess)Activator.CreateInstance(_accessType, new object[] { this });
            }
            catch (MissingMethodException)
            {
            }
            if(pAccess == null)
                pAccess = (IModelAccess)Activator.CreateInstance(_accessType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);

            return pAccess;
        }

        #region Config

        #region Static MVC Configs functions

        internal virtual void PushConfig_Collections(string _configName) { }

        internal virtual void PopConfig_Collections() { }

        protected virtual List<string> CollectionsWithDeltaChanges(string _configName)
        {
            return new List<string>();
        }

        protected virtual bool CheckSubMVCDirty()
        {
            return false;
        }

        protected virtual void SetSubMVCDirty(bool _dirty) { }

        /// <summary>
        /// Reuses the stored delta for _configName, or creates and stores one, then pushes it onto
        /// the stack. When events are on, each changed property is reported, then each collection
        /// with delta changes that was not already reported, so no name fires twice.
        /// </summary>
        [ConfigFunction("PushConfig")]
        internal ConfigDelta PushConfig(string _configName, bool _throwChanges = true)
        {
            MVCConfigsFunction(ConfigMethods["PushConfig"], new object[] { _configName, _throwChanges });
            PushConfig_Collections(_configName);

            ConfigDelta delta;
            if (!ConfigDeltas.TryGetValue(_configName, out delta))
            {
                delta = new ConfigDelta(_configName, GetType());
                ConfigDeltas.Add(_configName, delta);
            }

            ConfigStack.Push(delta);

            if (_throwChanges)
            {
                var propNames = delta.GetPropertiesChanged();
                foreach (var propName in propNames)
                    Throw_OnChange(propName);
                foreach (var l in CollectionsWithDeltaChanges(_configName).Where(l => !propNames.Contains(l)))
                    Throw_OnChange(l);
            }
            return delta;
        }

        /// <summary>
        /// The collection changes are read before popping, because they belong to the config that
        /// is about to leave the stack. An empty stack pops nothing but still returns true. The
        /// properties reported are those of the removed delta, since their effective values may now
        /// change.
        /// </summary>
        [ConfigFunction("PopConfig")]
        internal bool PopConfig(bool _throwChanges = true)
        {
            var oldCollectionChanges = ConfigStack.Count == 0 ? new List<string>() : CollectionsWithDeltaChanges(ConfigStack.Peek().ConfigName);
            MVCConfigsFunction(ConfigMethods["PopConfig"], new object[] { _throwChanges });
            PopConfig_Collections();

            if (ConfigStack.Count != 0)
            {
                var delta = ConfigStack.Peek();
                var propNames = delta.GetPropertiesChanged();
                ConfigStack.Pop();
                if (_throwChanges)
                {
                    foreach (var propName in propNames)
                        Throw_OnChange(propName);
                    foreach (var l in oldCollectionChanges.Where(l => !propNames.Contains(l)))
                        Throw_OnChange(l);
                }
            }
            return true;
        }
        #endregion

        #region MVC Only Configs functions
        /// <summary>
        /// Returns false for a null list and skips null entries. A first pass looks for any model
        /// whose own delta for the config has changed properties. Only if none does, a second pass
        /// checks the models' collections.
        /// </summary>
        protected bool ListHasDeltaChanges<T>(IList<T> _list, string _configName) where T : ModelBase
        {
            if (_list == null)
                return false;

            foreach(var model in _list)
            {
                ConfigDelta c;
                if (model != null && model.ConfigDeltas.TryGetValue(_configName, out c))
                    if (c.GetPropertiesChanged().Count > 0)
                        return true;
            }

            foreach (var model in _list)
                if (model != null && model.CollectionsWithDeltaChanges(_configName).Count > 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Does nothing when this model has no delta for the config.
        /// </summary>
        [ConfigFunction("ReleaseConfigDelta")]
        internal void ReleaseConfigDelta(string _configName)
        {
            ConfigDelta delta;
            if (ConfigDeltas.TryGetValue(_configName, out delta))
                delta.ReleaseAdditionalMVCObjectReferences();
        }

        [ConfigFunction("RestoreConfigDelta")]
        internal void RestoreConfigDelta(string _configName)
        {
            ConfigDelta delta;
            if (ConfigDeltas.TryGetValue(_configName, out delta))
                delta.RestoreAdditionalMVCObjectReferences();
        }

        /// <summary>
        /// Empties only the top delta's property overrides. With an empty stack there is nothing to
        /// clear.
        /// </summary>
        [ConfigFunction("RevertDeltaChanges")]
        internal void RevertDeltaChanges()
        {
            MVCConfigsFunction(ConfigMethods["RevertDeltaChanges"], null);
            if (ConfigStack.Count != 0)
            {
                IDictionary<string, object> dictionary = ConfigStack.Peek().DeltaProps;
                dictionary.Clear();
            }
        }

        /// <summary>
        /// Removes the stored delta for the name, but leaves an entry on ConfigStack that refers to
        /// it in place.
        /// </summary>
        [ConfigFunction("DeleteConfig")]
        internal void DeleteConfig(string _configName)
        {
            MVCConfigsFunction(ConfigMethods["DeleteConfig"], new object[] { _configName });
            if (ConfigDeltas.ContainsKey(_configName))
                ConfigDeltas.Remove(_configName);
        }

        /// <summary>
        /// The delta object keeps its identity, so any stack entry that refers to it sees the new
        /// name too.
        /// </summary>
        [ConfigFunction("RenameConfig")]
        internal void RenameConfig(string _sourceName, string _destName)
        {
            MVCConfigsFunction(ConfigMethods["RenameConfig"], new object[] { _sourceName, _destName });
            ConfigDelta delta;
            if (ConfigDeltas.TryGetValue(_sourceName, out delta))
            {
                delta.ConfigName = _destName;
                ConfigDeltas.Remove(_sourceName);
                ConfigDeltas.Add(_destName, delta);
            }
        }

        /// <summary>
        /// Removes one override from the top delta only, so a lower config's value for the same
        /// property can show through.
        /// </summary>
        public void RevertDeltaChange(string _propertyName)
        {
            if (ConfigStack.Count != 0)
            {
                IDictionary<string, object> dictionary = ConfigStack.Peek().DeltaProps;
                dictionary.Remove(_propertyName);
            }
        }

        /// <summary>
        /// Takes this object's monitor and keeps it until RestoreConfigStash runs on the same
        /// thread, so the two calls must always be paired. Building a stack from a stack reverses
        /// it. For the stack [A bottom, B top], enumeration yields B then A, so the stash holds A
        /// on top.
        /// </summary>
        internal bool StashConfigs()
        {
            Monitor.Enter(this);
            ConfigStackStash = new Stack<ConfigDelta>(ConfigStack);
            while (ConfigStack.Count > 0)
                PopConfig(false);
            return true;
        }


        /// <summary>
        /// Pops whatever is active, then pushes the stashed configs by name. The stash enumerates A
        /// then B, so pushing in that order restores B on top, as before StashConfigs. It releases
        /// the monitor taken by StashConfigs.
        /// </summary>
        internal bool RestoreConfigStash(bool _throwChanges = false)
        {
            while (ConfigStack.Count != 0)
                PopConfig(_throwChanges);
            foreach (var delta in ConfigStackStash)
                PushConfig(delta.ConfigName, _throwChanges);

            ConfigStackStash = null;
            Monitor.Exit(this);
            return true;
        }

        [ConfigFunction("CheckConfig")]
        internal void CheckConfig(string _config)
        {
            MVCConfigsFunction(ConfigMethods["CheckConfig"], new object[] { _config });
        }

        [ConfigFunction("MergeConfigs")]
        internal void MergeConfigs(string _destConfig, string _sourceConfig)
        {
            // The destination delta is created only when the source has active properties. The
            // model is marked dirty only when Merge reports a change.
            MVCConfigsFunction(ConfigMethods["MergeConfigs"], new object[] { _destConfig, _sourceConfig });
            ConfigDelta sourceDelta;
            if (ConfigDeltas.TryGetValue(_sourceConfig, out sourceDelta))
            {
                ConfigDelta destDelta;
                ConfigDeltas.TryGetValue(_destConfig, out destDelta);
                if (destDelta == null && sourceDelta.ActiveProperties().Count > 0)
                {
                    destDelta = new ConfigDelta(_destConfig);
                    ConfigDeltas.Add(_destConfig, destDelta);
                }
                if (destDelta != null && destDelta.Merge(sourceDelta, this))
                    SetDirty(true, false);
            }

            // When the destination config is active, the stack is rebuilt bottom to top, and each
            // entry named after the source is popped right after being pushed. This removes the
            // source from the stack and keeps every other entry in order.
            if(ConfigStack.FirstOrDefault(c => c.ConfigName.Equals(_destConfig)) != null)
            {
                var updatedConfigs = new List<ConfigDelta>(ConfigStack.Reverse());
                ConfigStack.Clear();
                foreach (var config in updatedConfigs)
                {
                    ConfigStack.Push(config);
                    if (config.ConfigName == _sourceConfig)
                        ConfigStack.Pop();
                }
            }
        }
        #endregion

        #region MVC Only additional Configs
        private static Dictionary<Type, HashSet<string>> ConfigProperties = new Dictionary<Type, HashSet<string>>();
        /// <summary>
        /// Collects the Configurable attribute's PropertyName, not the CLR property name, from
        /// public instance properties, inherited ones included. It caches the result per type, an
        /// empty set too, so reflection runs once per type.
        /// </summary>
        protected static HashSet<string> ConfigurableProperties(Type _type)
        {
            HashSet<string> configPropertyNames;
            if (!ConfigProperties.TryGetValue(_type, out configPropertyNames))
            {
                configPropertyNames = new HashSet<string>();
                ConfigProperties.Add(_type, configPropertyNames);
                foreach (var property in _type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy).Where(p => p.GetCustomAttribute(typeof(Configurable)) != null))
                {
                    var configurableAttr = property.GetCustomAttribute(typeof(Configurable)) as Configurable;
                    configPropertyNames.Add(configurableAttr.PropertyName);
                }
            }
            return configPropertyNames;
        }

        /// <summary>
        /// Are configs supported at all?
        /// </summary>
        internal virtual bool SupportsConfigs()
        {
            return ConfigurableProperties(GetType()).Count > 0;
        }

        /// <summary>
        /// Can the Property actually be configured on this type?
        /// </summary>
        protected virtual bool IsPropConfigurable(string _name)
        {
            if (ConfigurableProperties(GetType()).Contains(_name))
                return true;
            return false;
        }

        /// <summary>
        /// Walks the stack from top to bottom and returns the first override found. For example,
        /// with base delta x=1 and top delta x=2, it returns 2. With no override anywhere, it
        /// returns _actualPropValue.
        /// </summary>
        protected object GetConfigProperty(string _name, object _actualPropValue)
        {
            foreach(var delta in ConfigStack)
            {
                var propDictionary = delta.DeltaProps as IDictionary<string, object>;
                if (propDictionary.ContainsKey(_name))
                    return propDictionary[_name];
            }
            return _actualPropValue;
        }

        /// <summary>
        /// Always marks the model dirty. The value goes into the top delta only when a config is
        /// active and the name is configurable. Otherwise it is written into the backing field
        /// through the ref parameter.
        /// </summary>
        protected void SetConfigProperty<T>(string _name, T _value, ref T _actualProp)
        {
            Dirty = true;
            if (ConfigStack.Count != 0 && IsPropConfigurable(_name))
                ConfigStack.Peek().SetProperty(_name, _value);
            else
                _actualProp = _value;
        }
        #endregion

        /// <summary>
        /// Compare config values for any differences in propertys
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool ComparePropertyValue(object _a, object _b)
        {
            // The reference check catches identical objects and the case where both are null. Two
            // separately boxed values such as 5 and 5 fail == but pass Equals.
            if (_a == _b)
                return true;
            else if (_a == null || _b == null)
                return false;
            else
                return _a.Equals(_b);
        }

        #region Config Deltas
        /// <summary>
        /// Every known config name gets an entry, even when its inner map stays empty. A copy of
        /// this model's delta is added under its own id only when it has changes. Sub-models then
        /// add their deltas, and each collected delta enumerates its list changes using the Guid it
        /// is stored under.
        /// </summary>
        internal Dictionary<string, Dictionary<Guid, ConfigDelta>> GetConfigDeltasForSave()
        {
            var deltaDictionary = new Dictionary<string, Dictionary<Guid, ConfigDelta>>();
            foreach (var delta in ConfigDeltas)
            {
                var delta_val = delta.Value;
                var deltaList = new Dictionary<Guid, ConfigDelta>();

                if (delta.Value.HasDeltaChanges())
                    deltaList.Add(id, new ConfigDelta(delta_val));

                deltaDictionary.Add(delta_val.ConfigName, deltaList);
            }

            AddSubMVCDeltas(deltaDictionary);

            foreach (var group in deltaDictionary)
            {
                foreach (var config in group.Value)
                    config.Value.EnumerateAllListChanges(config.Key);
            }

            return deltaDictionary;
        }
        /// <summary>
        /// Merges this model's save data into the caller's dictionary and creates a map for any
        /// config name that is missing. Only deltas with changes are copied. A Guid already present
        /// under the same config makes Dictionary.Add throw.
        /// </summary>
        internal void AbsorbConfigDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            var deltaDictionary = GetConfigDeltasForSave();
            foreach (var delta in deltaDictionary)
            {
                var configName = delta.Key;
                Dictionary<Guid, ConfigDelta> configMap = null;
                if (!_configDeltas.TryGetValue(configName, out configMap))
                {
                    configMap = new Dictionary<Guid, ConfigDelta>();
                    _configDeltas.Add(configName, configMap);
                }
                foreach (var config in delta.Value)
                {
                    if(config.Value.HasDeltaChanges())
                        configMap.Add(config.Key, new ConfigDelta(config.Value));
                }
            }
        }

        /// <summary>
        /// Replaces the active delta config on this config, it may need to undo most of the stack and reapply it
        /// </summary>
        public virtual bool SetConfigDelta(ConfigDelta _delta)
        {
            // An existing delta with the same name is replaced in the dictionary and at its own
            // position on the stack. ToList runs top first, and Reverse gives bottom first, so the
            // rebuilt stack keeps its original order.
            ConfigDelta existingConfig;
            if (ConfigDeltas.TryGetValue(_delta.ConfigName, out existingConfig))
            {
                ConfigDeltas.Remove(_delta.ConfigName);
                var updatedStack = ConfigStack.ToList().Select(c => (c == existingConfig) ? _delta : c).ToList();
                ConfigStack = new Stack<ConfigDelta>(updatedStack.Reverse<ConfigDelta>());
            }

            ClearSubMVCConfigDeltas(_delta.ConfigName);
            ConfigDeltas.Add(_delta.ConfigName, _delta);

            var propNames = _delta.GetPropertiesChanged();
            // Properties changed in the old delta but not in the new one are also reported,
            // because their effective values may revert.
            if (existingConfig != null)
                propNames.AddRange(existingConfig.GetPropertiesChanged().Except(propNames));

            foreach (var propName in propNames)
                Throw_OnChange(propName);

            return true;
        }

        /// <summary>
        /// The changed property names are captured before ClearDelta, because afterwards the delta
        /// no longer lists them for the change events.
        /// </summary>
        public void ClearConfigDelta(string _config)
        {
            ClearSubMVCConfigDeltas(_config);
            ConfigDelta delta;
            if(ConfigDeltas.TryGetValue(_config, out delta))
            {
                var propNames = delta.GetPropertiesChanged();
                delta.ClearDelta();

                foreach (var propName in propNames)
                    Throw_OnChange(propName);
            }
        }
        protected virtual void ClearSubMVCConfigDeltas(string _config) { }

        #endregion

        /// <summary>
        /// Call after user load/import where we provide the file ID to use and user, not internal deserialize
        /// </summary>
        public virtual void RegisterSubMVCModels() { }

        /// <summary>
        /// After undo/redo events, we need to update the local dictionaries from the model manager, as they might not be the same object
        /// </summary>
        internal virtual void ReregisterSubMVCModels() { }

        /// <summary>
        /// Clears Dirty before FixDeprecatedValues, so any changes that routine makes through
        /// SetConfigProperty or SetDirty still count as unsaved. It then marks the model as loaded.
        /// </summary>
        public virtual void Finalise()
        {
            Dirty = false;
            FixDeprecatedValues();
            m_loaded = true;
        }

        public virtual void PostImport()
        {
            UpdateMVCVersion();
        }

        public virtual void FixDeprecatedValues() { }

        internal static Dictionary<Guid, WeakReference<ModelBase>> RegisteredModels = new Dictionary<Guid, WeakReference<ModelBase>>();
        /// <summary>
        /// Scans ModelBase's instance methods for ConfigFunction attributes and keys each method by
        /// its NameToken. It must run before any config function indexes ConfigMethods, otherwise
        /// the lookup throws KeyNotFoundException. A repeated token makes Add throw.
        /// </summary>
        internal static void Initialise()
        {
            ConfigMethods.Clear();
            foreach (var method in typeof(ModelBase).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var configAttr = method.GetCustomAttribute(typeof(ConfigFunction)) as ConfigFunction;
                if(configAttr != null)
                    ConfigMethods.Add(configAttr.NameToken, method);
            }
        }

        /// <summary>
        /// Returns null when the id is unknown. When the weak reference's target has already been
        /// collected, the stale entry is removed and null is returned.
        /// </summary>
        internal static ModelBase FindModel(Guid _id)
        {
            WeakReference<ModelBase> pReferenceModel;
            if (RegisteredModels.TryGetValue(_id, out pReferenceModel))
            {
                ModelBase pModel;
                if (pReferenceModel.TryGetTarget(out pModel))
                {
                    return pModel;
                }
                else
                {
                    RegisteredModels.Remove(_id);
                }
            }

            return null;
        }

        internal static void ClearRegisteredModels()
        {
            RegisteredModels.Clear();
        }

        internal virtual bool Validate()
        {
            return true;
        }

        public virtual void CopyParent(bool _sendEvents = true) { }

        /// <summary>
        /// By default it only marks this model. Sub-models are marked too only when _setsubmvc is
        /// true.
        /// </summary>
        internal void SetDirty(bool _flag = true, bool _setsubmvc = false)
        {
            Dirty = _flag;
            if(_setsubmvc)
                SetSubMVCDirty(_flag);
        }
        protected bool Dirty
        {
            get;
            set;
        }
        /// <summary>
        /// Reports this model's own flag first, and asks the sub-models only when that flag is
        /// clear.
        /// </summary>
        public bool CheckDirty()
        {
            if (Dirty)
                return true;

            return CheckSubMVCDirty();
        }
        #endregion
    }

    #endregion
}

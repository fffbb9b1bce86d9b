/*
 * Holds an on-disk description of one resource: its path, type name and three string lists for
 * configs, plus a live, unserialized reference to the resource model itself. Property setters do
 * nothing while the model is locked or deleted; otherwise they store the value, set Dirty and
 * raise a change event. Copy and OverwriteWithModel take the serialized fields from another
 * instance. Delete, destroy, dispose, register, finalise and config operations are passed on to
 * the wrapped resource model when one is set. OnDeserialize and FixDeprecatedValues repair data
 * loaded in older or incomplete layouts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using Newtonsoft.Json.Linq;
using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
    [DataContract()]
    public class GMResourceInfo_Model : ModelBase
    {
        /// <summary>
        /// Parsed anew on each read. It is stamped onto new models by the first two constructors,
        /// but the clone constructor does not set it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }
        /// <summary>
        /// The controller is created lazily on first access through CreateController and reused
        /// after that; view below works the same way.
        /// </summary>
        public new GMResourceInfo_Controller controller { get { if(m_controller == null) CreateController(); return m_controller as GMResourceInfo_Controller; } }
        public new GMResourceInfo_View view { get { if(m_view == null) CreateView(); return m_view as GMResourceInfo_View; } }
        
        // structure-links
        public Type parentType { get { return typeof(ModelBase); } }
        /// <summary>
        /// parent returns this same object typed as ModelBase, and parentType names that base type.
        /// </summary>
        public ModelBase parent { get { return this; } }

        // not serialized
        private ModelBase m_resource;

        // serialized
        private string m_resourcePath = "";
        private string m_resourceType = "";
        /// <summary>
        /// New models start with a single "default" creation config. OnDeserialize restores this
        /// same default when the loaded list is null.
        /// </summary>
        private List<string> m_resourceCreationConfigs = new List<string>() { "default" };
        private List<string> m_configDeltas = new List<string>();
        private List<string> m_configDeltaFiles = new List<string>();

      /// <summary>
      /// resource has no DataMember attribute, so it is never written out; after loading it has to
      /// be assigned again before the forwarding methods below do anything.
      /// </summary>
      public ModelBase resource
      {
        get { return m_resource; }
        // ComparePropertyValue skips the write when the value is unchanged, so reassigning the
        // same resource neither marks Dirty nor raises an event.
        set { if ((m_locked == false) && (m_deleted == false) && !ComparePropertyValue(value, resource)) { m_resource = value; Dirty = true; Throw_OnChange("resource"); } }
      }

        [DataMember()]
        public string resourcePath
        {
            get { return m_resourcePath; }
            // Backslashes are turned into the platform separator, so "sprites\\a\\a.yy" is stored
            // as "sprites/a/a.yy" on a '/' system. The equality check runs before this change, so
            // a backslash form of the stored path still counts as a change.
            set { if(m_locked == false && m_deleted == false && !ComparePropertyValue(value, resourcePath)) { m_resourcePath = value.Replace('\\',Path.DirectorySeparatorChar); Dirty = true; Throw_OnChange("resourcePath"); } }
        }

        [DataMember()]
        public string resourceType
        {
            get { return m_resourceType; }
            set { if((m_locked == false) && (m_deleted == false) && !ComparePropertyValue(value, resourceType)) { m_resourceType = value; Dirty = true; Throw_OnChange("resourceType"); } }
        }

        [DataMember()]
        public List<string> resourceCreationConfigs
        {
            get { return m_resourceCreationConfigs; }
            // The list setters have no equality check: any assignment while unlocked replaces the
            // reference, sets Dirty and raises an event, even for the same list.
            set { if((m_locked == false) && (m_deleted == false)) { m_resourceCreationConfigs = value; Dirty = true; Throw_OnChange("resourceCreationConfigs"); } }
        }

        [DataMember()]
        public List<string> configDeltas
        {
            get { return m_configDeltas; }
            set { if((m_locked == false) && (m_deleted == false)) { m_configDeltas = value; Dirty = true; Throw_OnChange("configDeltas"); } }
        }

        [DataMember()]
        public List<string> configDeltaFiles
        {
            get { return m_configDeltaFiles; }
            set { if ((m_locked == false) && (m_deleted == false)) { m_configDeltaFiles = value; Dirty = true; Throw_OnChange("configDeltaFiles"); } }
        }

        /// <summary>
        /// Sets only the model name and version. No id or ModelManager is supplied here.
        /// </summary>
        public GMResourceInfo_Model()
        {
            m_modelName = "GMResourceInfo";
            m_mvcversion = LatestMVCVersion;
        }

        public GMResourceInfo_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMResourceInfo";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// The clone constructor resets only the model name and leaves the version to the base
        /// clone path.
        /// </summary>
        public GMResourceInfo_Model(Guid _id, ModelManager _pModelManager, GMResourceInfo_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMResourceInfo";
        }



        /// <summary>
        /// Uses the candidates properties to overwrite existing serializable ones
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // Base fields are copied first. The strings raise an event only when they differ, but
            // the three lists are always replaced with fresh copies (or null) and always announce
            // a change when events are on. m_resource is not copied, and Dirty is not set here.
            base.Copy(_copyModel, _sendEvents);
            GMResourceInfo_Model copyModel = _copyModel as GMResourceInfo_Model;

            if(copyModel != null)
            {
                if(m_resourcePath != copyModel.m_resourcePath) { m_resourcePath = copyModel.m_resourcePath; if(_sendEvents) Throw_OnChange("resourcePath"); }
                if(m_resourceType != copyModel.m_resourceType) { m_resourceType = copyModel.m_resourceType; if(_sendEvents) Throw_OnChange("resourceType"); }
                m_resourceCreationConfigs = copyModel.m_resourceCreationConfigs != null ? new List<string>(copyModel.m_resourceCreationConfigs) : null; if(_sendEvents) Throw_OnChange("resourceCreationConfigs");
                m_configDeltas = copyModel.m_configDeltas != null ? new List<string>(copyModel.m_configDeltas) : null; if(_sendEvents) Throw_OnChange("configDeltas");
                m_configDeltaFiles = copyModel.m_configDeltaFiles != null ? new List<string>(copyModel.m_configDeltaFiles) : null; if(_sendEvents) Throw_OnChange("configDeltaFiles");
            }
        }

        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            // Mirrors Copy but records changes in _changeList instead of raising events. As in
            // Copy, the three list properties are added every time, even when their contents are
            // equal.
            base.OverwriteWithModel(_copyModel, _changeList);
            GMResourceInfo_Model copyModel = _copyModel as GMResourceInfo_Model;

            if(copyModel != null)
            {
                // apply all changes to whole model, filling up change list
                if(m_resourcePath != copyModel.m_resourcePath) { m_resourcePath = copyModel.m_resourcePath; _changeList.Add(new ModelPropertyChange(this, "resourcePath")); }
                if(m_resourceType != copyModel.m_resourceType) { m_resourceType = copyModel.m_resourceType; _changeList.Add(new ModelPropertyChange(this, "resourceType")); }
        
                m_resourceCreationConfigs = copyModel.m_resourceCreationConfigs != null ? new List<string>(copyModel.m_resourceCreationConfigs) : null; _changeList.Add(new ModelPropertyChange(this, "resourceCreationConfigs"));                
                m_configDeltas = copyModel.m_configDeltas != null ? new List<string>(copyModel.m_configDeltas) : null; _changeList.Add(new ModelPropertyChange(this, "configDeltas"));                
                m_configDeltaFiles = copyModel.m_configDeltaFiles != null ? new List<string>(copyModel.m_configDeltaFiles) : null; _changeList.Add(new ModelPropertyChange(this, "configDeltaFiles"));
            }
		}

      /// <summary>
      /// Adds the wrapped resource and then everything under it, so the list runs depth-first: base
      /// sub-models, the resource, then the resource's own sub-models.
      /// </summary>
      public override List<ModelBase> AllSubMVCModels()
      {
         List<ModelBase> list = base.AllSubMVCModels();

         if (m_resource != null)
         {
            list.Add(m_resource);
            list.AddRange( m_resource.AllSubMVCModels() );
         }

         return list;
      }

        protected override void CreateController()
        {
            // The controller is built through CreateAccess from its type; CreateView does the same
            // for the view.
            m_controller = CreateAccess(typeof(GMResourceInfo_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMResourceInfo_View));
        }

        /// <summary>
        /// Delete, Destroy and Dispose each act only on the wrapped resource, and do nothing when
        /// none is attached.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
          if( m_resource != null )
            m_resource.Delete();
        }
        
        internal override void DestroyMVCObjectReferences()
        {
          if( m_resource != null ) 
            m_resource.Destroy();
        }

        internal override void DisposeMVCObjectReferences()
        {
          if( m_resource != null )
            m_resource.Dispose();
        }
        
        /// <summary>
        /// Any stored delta for this config name is first applied to the three lists, and only then
        /// does the base push run, so the lists already hold that config's values at that point.
        /// </summary>
        internal override void PushConfig_Collections( string _configName )
        {
            ConfigDelta lastconfig;
            if (ConfigDeltas.TryGetValue(_configName, out lastconfig))
            {
                lastconfig.RestoreListChanges(resourceCreationConfigs, "resourceCreationConfigs");
                lastconfig.RestoreListChanges(configDeltas, "configDeltas");
                lastconfig.RestoreListChanges(configDeltaFiles, "configDeltaFiles");
            }
            base.PushConfig_Collections(_configName);
        }

        /// <summary>
        /// With an empty stack, this returns before the base pop runs. Otherwise the delta is
        /// popped only to record the current list changes into it, then pushed back so that the
        /// base pop finds it on top.
        /// </summary>
        internal override void PopConfig_Collections()
        {
          if( ConfigStack.Count == 0 ) return;

          ConfigDelta delta = ConfigStack.Pop();
         
          delta.EnumerateListChanges(resourceCreationConfigs, "resourceCreationConfigs");
          delta.EnumerateListChanges(configDeltas, "configDeltas");
          delta.EnumerateListChanges(configDeltaFiles, "configDeltaFiles");
         
          ConfigStack.Push( delta );
          
          base.PopConfig_Collections();
        }

        /// <summary>
        /// Replays a config operation on the wrapped resource by reflection with the same
        /// arguments. Any exception thrown inside arrives wrapped in TargetInvocationException, and
        /// nothing happens when no resource is set.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
      {
         if (resource != null)
         {
            _method.Invoke(resource, _params);
         }
      }

        /// <summary>
        /// Lets the wrapped resource add its own config deltas into the shared dictionary keyed by
        /// config name and model id.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (resource != null)
            {
                resource.AbsorbConfigDeltas(_configDeltas);
            }
        }

        /// <summary>
        /// Only the base dirty check runs here; the wrapped resource is not consulted.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            return base.CheckSubMVCDirty();
        }

        protected override void SetSubMVCDirty( bool _dirty )
        {
            base.SetSubMVCDirty(_dirty);
        }
		
		/// <summary>
		/// The resource is registered with the ModelManager before its own sub-models and before
		/// the base registration, so parents are known before children.
		/// </summary>
		public override void RegisterSubMVCModels()
        {
            if (m_resource != null)
            {
                ModelManager.RegisterObject(m_resource);
                m_resource.RegisterSubMVCModels();
            }

            base.RegisterSubMVCModels();
        }


        /// <summary>
        /// Follows the same order as RegisterSubMVCModels, using ReregisterObject instead.
        /// </summary>
        internal override void ReregisterSubMVCModels()
        {
            if (m_resource != null)
            {
                ModelManager.ReregisterObject(m_resource);
                m_resource.ReregisterSubMVCModels();
            }

            base.ReregisterSubMVCModels();
        }

        /// <summary>
        /// Clears the named config delta on the wrapped resource first, then on this model through
        /// the base call.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (resource != null)
            {
                resource.ClearConfigDelta(_config);
            }

            base.ClearSubMVCConfigDeltas(_config);
        }

        /// <summary>
        /// Holds the older single-string field so FixDeprecatedValues can read it from extension
        /// data.
        /// </summary>
        [DataContract]
        internal class OriginalFormat
        {
            // Used for Deserialising old resource creation config
            [DataMember()]
            internal string resourceCreationConfig { get; set; }
        }

		/// <summary>
		/// The resource is finalised before the base, so its state is settled before this model's
		/// own finalisation.
		/// </summary>
		public override void Finalise()
		{
            if (m_resource != null)
                m_resource.Finalise();
		    base.Finalise();
		}

        /// <summary>
        /// When the legacy "resourceCreationConfig" key is present, its single value becomes a
        /// one-item list. Because this goes through the property setter, it is ignored while the
        /// model is locked or deleted and otherwise marks the model Dirty.
        /// </summary>
        public override void FixDeprecatedValues()
        {
            if (HasExtensionData("resourceCreationConfig"))
            {
                var oldFormat = ParseExtensionData(typeof(OriginalFormat), GetType()) as OriginalFormat;
                resourceCreationConfigs = new List<string> { oldFormat.resourceCreationConfig };
            }
            base.FixDeprecatedValues();
        }

        /// <summary>
        /// A typed wrapper over the base Clone; the 'as' cast yields null for any other type.
        /// </summary>
        public new GMResourceInfo_Model Clone()
        {
          return base.Clone() as GMResourceInfo_Model;
        }

        /// <summary>
        /// Each repair goes through its setter, so filling a missing list also sets Dirty and
        /// raises a change event unless the model is locked or deleted.
        /// </summary>
        public override bool OnDeserialize()
        {
            // null checks are here in case the resource is being created from a template that isn't updated yet
            if (resourceCreationConfigs == null)
                resourceCreationConfigs = new List<string> { "default" };
            
            if (configDeltas == null)
                configDeltas = new List<string>();

            if (configDeltaFiles == null)
                configDeltaFiles = new List<string>();

            if (String.IsNullOrWhiteSpace(modelName))
                modelName = "GMResourceInfo";

            return base.OnDeserialize();
        }
    }

}

namespace SolbeTec.MVCFormat
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Text.Json;
    using System.Reflection;
    using System.Threading.Channels;
    using System.Collections.Generic;
    using SolbeTec.Core.Utils;
    using System.ComponentModel.DataAnnotations;
    using SolbeTec.MVC;
    using SolbeTec.Inspector;
    using SolbeTec.Core.Utils.Preferences;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using SolbeTec.Resources;

    /// <summary>
    /// DataContract means only members marked DataMember, here name, are serialised by this class.
    /// </summary>
    [DataContract]
    public class GMNotes_Model : GMResource_Model
    {
        /// <summary>
        /// The MVC latest version for this MVC.
        /// </summary>
        internal static MVCVersion LatestMVCVersion
        {
            get
            {
                // Each model built by the plain constructors is stamped with this version.
                return MVCVersion.Parse("1.0");
            }
        }
        
        #region Properties
        
        /// <summary>
        /// Controller access for this class.
        /// </summary>
        public GMNotes_Controller controller
        {
            get
            {
                // The controller is created lazily on first access and kept after that.
                if (m_controller == null) CreateController();
                return m_controller as GMNotes_Controller;
            }
        }
        
        /// <summary>
        /// View access for this class.
        /// </summary>
        public GMNotes_View view
        {
            get
            {
                // The view is created lazily on first access, like the controller.
                if (m_view == null) CreateView();
                return m_view as GMNotes_View;
            }
        }
        
        /// <summary>
        /// Type to access the parent class
        /// </summary>
        public System.Type parentType
        {
            get { return typeof(GMResource_Model); }
        }
        
        public GMResource_Model parent
        {
            get { return this; }
        }
        #endregion
        #region name
        private string m_name = "";
        [DataMember]
        public override string name
        {
            get
            {
                // The stored value goes through the config property lookup, so the active config
                // can give a value other than m_name.
                return (string)GetConfigProperty("name", m_name);
            }
            set
            {
                // Writes are dropped when the model is locked or deleted, or when the value equals
                // the current one; the last check stops change events for no-op writes.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, name))
                {
                    SetConfigProperty<string>("name", value, ref m_name);
                    // Sent only after the value is stored, so listeners read the new name.
                    Throw_OnChange("name");
                }
            }
        }
        #endregion
        
        public GMNotes_Model()
        {
            m_modelName = "GMNotes";
            m_mvcversion = LatestMVCVersion;
        }
        
        public GMNotes_Model(Guid _id, ModelManager _pModelManager)
            : base(_id, _pModelManager)
        {
            m_modelName = "GMNotes";
            m_mvcversion = LatestMVCVersion;
        }
        
        /// <summary>
        /// The clone constructor does not set m_mvcversion; the version comes from the base clone
        /// handling.
        /// </summary>
        public GMNotes_Model(Guid _id, ModelManager _pModelManager, GMNotes_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMNotes";
        }
        
        /// <summary>
        /// Copies the data from a model of the same type into this model.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // Base data is copied first, then this type's fields.
            base.Copy(_copyModel, _sendEvents);
            
            GMNotes_Model _copyModelCast = _copyModel as GMNotes_Model;
            
            // A model of another type copies only the base data.
            if (_copyModelCast != null)
            {
                if (m_name != _copyModelCast.m_name)
                {
                    m_name = _copyModelCast.m_name;
                    // With _sendEvents false the name changes with no notice sent.
                    if (_sendEvents) Throw_OnChange("name");
                }
            }
            
        }
        
        /// <summary>
        /// Performs an overwite with the model but does not send events.  Stores changes to the properties
        /// in the change list so that the changes can be propagated by the caller after the lists are 
        /// correctly updated.  Useful for synchronising lists of objects.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
            
            GMNotes_Model _copyModelCast = _copyModel as GMNotes_Model;
            
            if (_copyModelCast != null)
            {
                if (m_name != _copyModelCast.m_name)
                {
                    m_name = _copyModelCast.m_name;
                    // Changes are recorded, not sent, so the caller can send them once its lists
                    // are consistent.
                    _changeList.Add(new ModelPropertyChange(this, "name"));
                }
            }
            
        }
        
        /// <summary>
        /// Notes add no sub-models of their own.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            return base.AllSubMVCModels();
        }
        
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMNotes_Controller));
        }
        
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMNotes_View));
        }
        
        internal override void DeleteMVCObjectReferences()
        {
            base.DeleteMVCObjectReferences();
        }
        
        internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();
        }
        
        /// <summary>
        /// Frees the MVC's contents.  Should be used if MVC is about to be discarded.
        /// Behaviour of held MVC object for this one (and for shared ones) is undocumented
        /// after this, but can be used to prevent further UI updates if any subsequent calls made.
        /// </summary>
        internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }
        
        internal override void PushConfig_Collections(string _configName) { base.PushConfig_Collections(_configName); }
        
        internal override void PopConfig_Collections() { base.PopConfig_Collections(); }
        
        /// <summary>
        /// Empty, as this model has no config functions to apply to sub-models.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
        }
        
        /// <summary>
        /// Registers all sub-MVC delta entries.
        /// </summary>
        protected override void AddSubMVCDeltas(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
        }
        
        #region Clone
        /// <summary>
        /// Typed wrapper over the base clone; the cast fails if the base returns another type.
        /// </summary>
        public new GMNotes_Model Clone()
        {
            return (GMNotes_Model)base.Clone();
        }
        #endregion
    }
}

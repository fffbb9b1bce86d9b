/*
 * Provides the base data for a named resource. Its one serialized field, name, is read and written
 * through the config-property helpers, so the value seen can depend on the active config, with
 * m_name as the stored fallback. The controller and view are created lazily on first access. The
 * sub-model, delete and config hooks are overridden with empty bodies or plain base calls, because
 * this model owns no child models.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Resources;
using SolbeTec.MVC;
using SolbeTec.Core;

namespace SolbeTec.MVCFormat
{
    [DataContract()]
    public class GMResource_Model : ModelBase
    {
        /// <summary>
        /// Parsed on each read; the first two constructors stamp it, and the clone constructor does
        /// not.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        public new GMResource_Controller controller { get { if(m_controller == null) CreateController(); return m_controller as GMResource_Controller; } }
        public new GMResource_View view { get { if(m_view == null) CreateView(); return m_view as GMResource_View; } }

        // structure-links

      public Type parentType { get { return typeof(ModelBase); } }
      public ModelBase parent { get { return this; } }
        
        // local-values
        private string m_name = "";
        
		[DataMember()]
        public virtual string name
        {
            // GetConfigProperty is given m_name as the default, so m_name is returned unless the
            // active config supplies something else.
            get { return (string)GetConfigProperty("name", m_name); }
            // The compare uses the config-resolved name. SetConfigProperty receives m_name by
            // reference and decides where the value goes; unlike the resource-info setters, Dirty
            // is not set here directly.
            set { if((m_locked == false) && (m_deleted == false) && !ComparePropertyValue(value, name)) { SetConfigProperty("name", value, ref m_name); Throw_OnChange("name"); } }
        }

        public GMResource_Model()
        {
            m_modelName = "GMResource";
            m_mvcversion = LatestMVCVersion;
        }
        
        public GMResource_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMResource";
            m_mvcversion = LatestMVCVersion;

        }

        public GMResource_Model(Guid _id, ModelManager _pModelManager, GMResource_Model _cloneModel)	: base(_id,_pModelManager,_cloneModel)
        {
            m_modelName = "GMResource";
        }

        /// <summary>
        /// Uses the candidates properties to overwrite existing serializable ones
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // Copies m_name directly, bypassing the config helpers, and raises the event only when
            // the stored strings differ.
            base.Copy(_copyModel, _sendEvents);
            GMResource_Model copyModel = _copyModel as GMResource_Model;

            if(copyModel != null)
            {
                if(m_name != copyModel.m_name) { m_name = copyModel.m_name; if(_sendEvents) Throw_OnChange("name"); }
            }
        }
        
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {        
            // Like Copy, this compares and writes the raw m_name and records one change entry only
            // when it differs.
            base.OverwriteWithModel(_copyModel, _changeList);
            GMResource_Model copyModel = _copyModel as GMResource_Model;

            if(copyModel != null)
            {
                // apply all changes to whole model, filling up change list
                if(m_name != copyModel.m_name) { m_name = copyModel.m_name; _changeList.Add(new ModelPropertyChange(this,"name")); }
            }        
        }
        
        /// <summary>
        /// Adds nothing of its own, since this model owns no sub-models.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
          return base.AllSubMVCModels();
        }
        
        protected override void CreateController()
        {      
            m_controller = CreateAccess(typeof(GMResource_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMResource_View));
        }

        /// <summary>
        /// The delete, destroy and dispose hooks are empty because there are no child models to
        /// release.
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

        internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);
        }

        internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();
        }

        /// <summary>
        /// No child resource exists, so config calls are not forwarded anywhere.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
        }

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
        }

        public new GMResource_Model Clone()
        {
          return base.Clone() as GMResource_Model;
        }

        /// <summary>
        /// The directory comes from MVC.ResourceManager, given this model.
        /// </summary>
        public string resourceDirectory()
        {
            return MVC.ResourceManager.GetDestDirectory(this);
        }
        
        /// <summary>
        /// Returns the config-resolved name, so with a config override the result can differ from
        /// m_name.
        /// </summary>
        public virtual string resourceName()
        {
          return name;
        }
    }

}

/*
 * Model for component tracks. It names itself "GMComponentTrack", stamps version 1.0 on new
 * instances, and builds its controller and view lazily through CreateAccess on first access. Most
 * overrides only pass through to GMBaseTrack_Model, while the two config hooks have empty bodies.
 * Its KnownType hook tells the data-contract serializer that group and clip mask track models may
 * appear where this type is expected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    [DataContract, KnownType("SerializationTypes")]
    public class GMComponentTrack_Model : GMBaseTrack_Model
    {
        /// <summary>
        /// Parsed again on each read. Derived models declare their own LatestMVCVersion, which
        /// hides this one.
        /// </summary>
        internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");

        #region Getters

        public GMComponentTrack_Controller controller
        {
            // Created on first read. CreateController is virtual, so on a derived model it builds
            // the derived controller, which still casts to this type.
            get { if (m_controller == null) { CreateController(); } return m_controller as GMComponentTrack_Controller; }
        }
        public GMComponentTrack_View view
        {
            get { if (m_view == null) { CreateView(); } return m_view as GMComponentTrack_View; }
        }
        public Type parentType { get => typeof(GMBaseTrack_Model); }
        /// <summary>
        /// Returns this same object typed as the base model, so callers reach members through the
        /// base type.
        /// </summary>
        public GMBaseTrack_Model parent { get => this; }
        #endregion

        #region Constructors

        public GMComponentTrack_Model()
        {
            m_modelName = "GMComponentTrack";
            m_mvcversion = LatestMVCVersion;

        }

        /// <summary>
        /// Runs the base constructor first, then overwrites the model name and version.
        /// </summary>
        public GMComponentTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMComponentTrack";
            m_mvcversion = LatestMVCVersion;

        }

        /// <summary>
        /// Clone constructor: sets only the model name and does not assign m_mvcversion here.
        /// </summary>
        public GMComponentTrack_Model(Guid _id, ModelManager _pModelManager, GMComponentTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMComponentTrack";
        }
        #endregion

        #region Copy / Clone

        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
        }

        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
        }

        public GMComponentTrack_Model Clone()
        {
            return (GMComponentTrack_Model)base.Clone();
        }

        public override List<ModelBase> AllSubMVCModels()
        {
            return base.AllSubMVCModels();
        }

        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMComponentTrack_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMComponentTrack_View));
        }
        #endregion

        #region Destroy / Delete / Dispose

        internal override void DeleteMVCObjectReferences()
        {
            base.DeleteMVCObjectReferences();

        }
        internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();

        }
        internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }
        #endregion

        #region Config Management

        internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);

        }
        internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();

        }
        /// <summary>
        /// Empty override, so neither the base logic nor any other work runs for this type.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
        }
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Called by the data-contract serializer through the KnownType attribute. It returns a
        /// fresh list on each call.
        /// </summary>
        public static IEnumerable<Type> SerializationTypes()
        {
            return new List<Type>
            {
                typeof(GMGroupTrack_Model),
                typeof(GMClipMaskTrack_Model),
            };
        }
        #endregion
    }
}

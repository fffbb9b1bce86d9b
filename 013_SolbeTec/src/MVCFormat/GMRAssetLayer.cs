/*
 * Defines the model, controller and view for a room layer that owns a list of item models, and
 * keeps that list in step with the model framework's lifecycle steps. The model stores the items
 * in m_assets, and most overrides hand a framework step (delete, destroy, dispose, dirty tracking,
 * registration, config deltas, finalise) to each non-null item and then call the base. Writes to
 * assets go through the config property helpers, may break inheritance from a parent layer, and
 * point every new item's ownerLayer at this layer's view. The controller and view expose the list
 * as a fresh list of item controllers or item views built on each read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;

using SolbeTec.MVC;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
    //
    // MODEL
    //
    [DataContract]
    public class GMRAssetLayer_Model : GMRLayer_Model
    {
        /// <summary>
        /// Parsed again on every read; the two new-model constructors stamp it into m_mvcversion,
        /// while the clone constructor leaves that field as the base sets it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        /// <summary>
        /// Created lazily on first access and cached in m_controller, so repeated reads return the
        /// same controller object.
        /// </summary>
        public GMRAssetLayer_Controller controller
        {
            get
            {
                if (m_controller == null) CreateController();
                return m_controller as GMRAssetLayer_Controller;
            }
        }

        /// <summary>
        /// Lazily creates and caches the view the same way, so the item ownerLayer assignments
        /// below always receive this one view object.
        /// </summary>
        public GMRAssetLayer_View view
        {
            get
            {
                if (m_view == null) CreateView();
                return m_view as GMRAssetLayer_View;
            }
        }

        /// <summary>
        /// parent returns this typed as GMRLayer_Model, which lets members here reach the base
        /// members they hide.
        /// </summary>
        public Type parentType { get { return typeof(GMRLayer_Model); } }
        public new GMRLayer_Model parent { get { return this; } }

        #region Parent Layer

        public new GMRAssetLayer_View parentLayer
        {
            // Because parent is typed as GMRLayer_Model, parent.parentLayer binds to the base
            // property this one hides; reading or writing parentLayer here directly would call
            // this property again and never return. The getter yields null when the parent layer
            // is not an asset layer view.
            get { return parent.parentLayer as GMRAssetLayer_View; }

            set
            {
                // A write is ignored when the model is locked or deleted, or when
                // ComparePropertyValue finds it equal to the current value, so assigning the same
                // parent twice reaches the base setter only once.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentLayer))
                {
                    parent.parentLayer = value;
                }
            }
        }

        #endregion

        #region Configs

        [DataMember]
        public List<GMRItem_Model> assets
        {
            // Reads through GetConfigProperty, handing it the field; methods below differ in which
            // they use, some this getter and some m_assets directly.
            get { return (List<GMRItem_Model>)GetConfigProperty("assets", m_assets); }

            set
            {
                if (!m_locked && !m_deleted)
                {
                    // Runs before SetConfigProperty, so ShouldBreakAssetInheritance sees the new
                    // list while the old one is still stored; once inheritance is switched off
                    // here, this setter never turns it back on.
                    if (inheritLayerSettings && GMRoomHelper.ShouldBreakAssetInheritance(this, value))
                    {
                        inheritLayerSettings = false;
                    }

                    SetConfigProperty<List<GMRItem_Model>>("assets", value, ref m_assets);
                    Throw_OnChange("assets");

                    // Every item in the new list, including one taken from another layer, is given
                    // this layer's view as its owner.
                    if (value != null)
                        foreach(var asset in value)
                            asset.ownerLayer = view;
                }
            }
        }
        /// <summary>
        /// Starts as an empty list, but the setter, Copy and OverwriteWithModel can all set it to
        /// null, which is why the methods below test for null first.
        /// </summary>
        private List<GMRItem_Model> m_assets = new List<GMRItem_Model>();

        #endregion

        public GMRAssetLayer_Model(GMRoom_View _ownerRoom)
            : base(_ownerRoom)
        {
            m_modelName = "GMRAssetLayer";
            m_mvcversion = LatestMVCVersion;
        }

        public GMRAssetLayer_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom)
            : base(_id, _pModelManager, _ownerRoom)
        {
            m_modelName = "GMRAssetLayer";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Clone constructor: only the model name is set here; the asset list is filled by whatever
        /// copy path the base runs.
        /// </summary>
        public GMRAssetLayer_Model(Guid _id, ModelManager _pModelManager, GMRAssetLayer_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMRAssetLayer";
        }

        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            GMRAssetLayer_Model Target = _copyModel as GMRAssetLayer_Model;
            if (Target != null)
            {
                // Copies the list and then replaces each entry with item.Clone(); with a source
                // holding three items, this layer ends up with three new item models, so the two
                // layers never share an item and later edits to one do not reach the other.
                m_assets = Target.m_assets != null ? new List<GMRItem_Model>(Target.m_assets) : null;
                if (m_assets != null)
                {
                    List<GMRItem_Model> tempAssets = new List<GMRItem_Model>(m_assets);
                    for (int i = 0; i < tempAssets.Count; ++i)
                    {
                        m_assets[i] = m_assets[i].Clone();
                    }
                }
                // The change event fires only when _sendEvents is true; a null or non-asset-layer
                // source raises nothing beyond what base.Copy does.
                if (_sendEvents)
                {
                    Throw_OnChange("assets");
                }
            }
        }

        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            GMRAssetLayer_Model Target = _copyModel as GMRAssetLayer_Model;
            if (Target != null)
            {
                // assets
                if (Target.m_assets == null)
                {
                    m_assets = null;
                }
                else
                {
                    // Rebuilds the list in the target's order, reusing this layer's item objects
                    // where the ids match. Example: current [A, B] and target [B2, C], where B2
                    // has B's id, give [B overwritten from B2, C]; A is dropped, and C is the
                    // target's own object adopted as is.
                    List<GMRItem_Model> newList = new List<GMRItem_Model>(Target.m_assets.Count);
                    foreach (GMRItem_Model newModel in Target.m_assets)
                    {
                        // When m_assets is null there is nothing to reuse, so every item is
                        // adopted as it is.
                        GMRItem_Model existing = m_assets != null ? m_assets.Find((GMRItem_Model _model) => { return _model.id == newModel.id; }) : null;

                        if (existing != null)
                        {
                            existing.OverwriteWithModel(newModel, _changeList);
                            newList.Add(existing);
                        }
                        else
                        {
                            newList.Add(newModel);
                        }
                    }

                    m_assets = newList;
                }

                // A change for assets is recorded whenever the source is an asset layer, even when
                // the ids and order are unchanged.
                _changeList.Add(new ModelPropertyChange(this, "assets"));
            }
        }

        public override List<ModelBase> AllSubMVCModels()
        {
            // Appends depth first after the base models: each item comes directly before all of
            // its own sub-models.
            List<ModelBase> models = base.AllSubMVCModels();

            if (m_assets != null)
            {
                foreach (GMRItem_Model child in m_assets)
                {
                    if (child != null)
                    {
                        models.Add(child);
                        models.AddRange(child.AllSubMVCModels());
                    }
                }
            }

            return models;
        }

        protected override void CreateController()
        {
            // CreateAccess builds the controller from its type; the controller getter caches the
            // result.
            m_controller = CreateAccess(typeof(GMRAssetLayer_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMRAssetLayer_View));
        }

        internal override void DeleteMVCObjectReferences()
        {
            // Items are deleted before the base runs its own clean-up, so the layer still holds
            // its list while each item is deleted.
            if (m_assets != null)
            {
                foreach (GMRItem_Model item in m_assets)
                {
                    if (item != null) item.Delete();
                }
            }

            base.DeleteMVCObjectReferences();
        }

        internal override void DestroyMVCObjectReferences()
        {
            if (m_assets != null)
            {
                // Loops over a copy, so if Destroy removes the item from m_assets the enumeration
                // is not invalidated; the same holds for Dispose below.
                foreach (GMRItem_Model item in new List<GMRItem_Model>(m_assets))
                {
                    if (item != null) item.Destroy();
                }
            }

            base.DestroyMVCObjectReferences();
        }

        internal override void DisposeMVCObjectReferences()
        {
            if (m_assets != null)
            {
                foreach (GMRItem_Model item in new List<GMRItem_Model>(m_assets))
                {
                    if (item != null) item.Dispose();
                }
            }

            base.DisposeMVCObjectReferences();
        }

        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            // Reports only the assets list and does not ask the base, so collections declared in
            // base classes are not added here.
            List<string> list = new List<string>();

            if (ListHasDeltaChanges(assets, _configName)) list.Add("assets");

            return list;
        }

        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta delta;

            // When no delta is stored for _configName, the list is left as is and only the base
            // runs.
            if (ConfigDeltas.TryGetValue(_configName, out delta))
            {
                delta.RestoreListChanges(assets, "assets");
            }

            base.PushConfig_Collections(_configName);
        }

        internal override void PopConfig_Collections()
        {
            // With an empty config stack the method returns at once, and the base version is
            // skipped as well.
            if (ConfigStack.Count == 0)
            {
                return;
            }

            // Pops the top delta only to read it and then pushes it back, so the stack is left as
            // it was before the base version runs.
            ConfigDelta delta = ConfigStack.Pop();

            delta.EnumerateListChanges(assets, "assets");

            ConfigStack.Push(delta);

            base.PopConfig_Collections();
        }

        /// <summary>
        /// Invokes the given method by reflection on each non-null item from the assets getter,
        /// passing the same argument array to every call.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
            if (assets != null)
                foreach (GMRItem_Model item in assets)
                    if (item != null) _method.Invoke(item, _params);
        }

        /// <summary>
        /// Lets each item merge its own deltas into the shared dictionary; the base version is not
        /// called here.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (assets != null)
            {
                foreach (GMRItem_Model item in assets)
                {
                    if (item != null) item.AbsorbConfigDeltas(_configDeltas);
                }
            }
        }

        protected override bool CheckSubMVCDirty()
        {
            if (m_assets != null)
            {
                // Stops at the first dirty item and returns true without asking the base; only
                // when no item is dirty does the base decide.
                foreach (GMRItem_Model item in m_assets) if ((item != null) && (item.CheckDirty())) return true;
            }

            return base.CheckSubMVCDirty();
        }

        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_assets != null)
            {
                // Pushes the same dirty flag down to every non-null item before the base applies
                // it.
                foreach (GMRItem_Model item in m_assets) if ((item != null)) item.SetDirty(_dirty);
            }

            base.SetSubMVCDirty(_dirty);
        }

        #region Registration

        public override void RegisterSubMVCModels()
        {
            if (m_assets != null)
            {
                foreach (GMRItem_Model item in m_assets)
                {
                    if (item != null)
                    {
                        // Registers each item before its own sub-models, so the registration order
                        // follows the tree from the top down.
                        ModelManager.RegisterObject(item);
                        item.RegisterSubMVCModels();
                    }
                }
            }

            base.RegisterSubMVCModels();
        }

        internal override void ReregisterSubMVCModels()
        {
            if (m_assets != null)
            {
                foreach (GMRItem_Model item in m_assets)
                {
                    if (item != null)
                    {
                        // Same top-down order as RegisterSubMVCModels, but through
                        // ReregisterObject.
                        ModelManager.ReregisterObject(item);
                        item.ReregisterSubMVCModels();
                    }
                }
            }

            base.ReregisterSubMVCModels();
        }

        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            // Clears the named config's delta on each item from the assets getter before the base
            // clears its own.
            if (assets != null)
            {
                foreach (GMRItem_Model item in assets)
                    if (item != null) item.ClearConfigDelta(_config);
            }

            base.ClearSubMVCConfigDeltas(_config);
        }

        #endregion

        #region Updates

        public override void Finalise()
        {
            // Re-points every item's owner first, so each item's Finalise call below already sees
            // this layer's view as its owner.
            if (assets != null)
                foreach (var asset in assets)
                    asset.ownerLayer = view;

            if (m_assets != null)
            {
                foreach (GMRItem_Model item in m_assets)
                {
                    if (item != null) item.Finalise();
                }
            }

            // Derived
            base.Finalise();
        }

        #endregion

        #region Clone

        /// <summary>
        /// Returns the base clone cast to this model type, or null if that cast fails.
        /// </summary>
        public new GMRAssetLayer_Model Clone()
        {
            return base.Clone() as GMRAssetLayer_Model;
        }

        #endregion

        #region Update Inheritance

        public override void ParentLayerChanged(object _sender, string _property)
        {
            // While settings are inherited, a change to the parent's assets is handled here by
            // recomputing the inherited items, and that event does not reach the base; every other
            // case goes to the base.
            if (inheritLayerSettings && _property == "assets")
            {
                GMRoomHelper.UpdateAssetInheritance(this);
            }
            else
            {
                base.ParentLayerChanged(_sender, _property);
            }
        }

        public override void OnUpdateParentLayer()
        {
            // Recomputes the inherited assets whenever the parent layer is updated, and does not
            // call the base version.
            GMRoomHelper.UpdateAssetInheritance(this);
        }

        #endregion
    }

    /// <summary>
    /// Editable front end of the asset layer; every write is checked against the model's locked
    /// flag before it reaches the model.
    /// </summary>
    [Inspectable("GMRAssetLayer", IsLocalised = false)]
    public class GMRAssetLayer_Controller : GMRLayer_Controller
    {
        private GMRAssetLayer_Model objectModel
        {
            get { return m_pObject as GMRAssetLayer_Model; }
        }

        internal override Type ModelType
        {
            get { return typeof(GMRAssetLayer_Model); }
        }

        public GMRAssetLayer_View view
        {
            get { return m_pObject.view as GMRAssetLayer_View; }
        }

        public Type parentType { get { return typeof(GMRLayer_Controller); } }
        public new GMRLayer_Controller parent { get { return this; } }

        #region Parent Layer
        [Inspectable("parentLayer", "Inspector_Tooltip_parentLayer", IsLocalised = false)]
        public new GMRAssetLayer_View parentLayer
        {
            get { return objectModel.parentLayer; }
            // Goes through the model setter, so the locked, deleted and unchanged-value checks
            // there still apply after the locked check here.
            set { if (!objectModel.locked) objectModel.parentLayer = value; }
        }
        #endregion

        #region Parameters
        /// <summary>
        /// These attributes feed the Validation.Validate call in the setter below, which looks up
        /// this property by name through reflection.
        /// </summary>
        [LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
        [Inspectable("assets", "Inspector_Tooltip_assets", IsLocalised = false)]
        public List<GMRItem_Controller> assets
        {
            get
            {
                if (objectModel.assets == null)
                {
                    return null;
                }
                else
                {
                    // Builds a new list on every read, skipping null models, so adding to or
                    // removing from the returned list changes nothing; the caller must assign a
                    // list back through the setter.
                    List<GMRItem_Controller> temp = new List<GMRItem_Controller>();
                    foreach (var model in objectModel.assets)
                    {
                        if (model != null) temp.Add(model.controller);
                    }
                    return temp;
                }
            }
            
            set
            {
                // The value is stored only when the model is unlocked and Validate accepts it;
                // otherwise the write is dropped without an exception.
                if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("assets"), m_pObject))
                {
                    if (value == null)
                    {
                        objectModel.assets = null;
                    }
                    else
                    {
                        List<GMRItem_Model> temp = new List<GMRItem_Model>();
                        foreach (var controller in value)
                        {
                            // Each controller is mapped back to its model by id through the
                            // ModelManager. Example: two controllers produce a two-item model
                            // list, which the model setter then stores, checking inheritance and
                            // setting each item's ownerLayer.
                            temp.Add(m_pObject.ModelManager.FindObject<GMRItem_Model>(controller.id));
                        }
                        objectModel.assets = temp;
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Passes the model to the base constructor; the controller keeps no list of its own.
        /// </summary>
        public GMRAssetLayer_Controller(GMRAssetLayer_Model _model)
            : base(_model)
        {
        }

        #region Clone

        /// <summary>
        /// Returns the base clone cast to this controller type, or null if that cast fails.
        /// </summary>
        public new GMRAssetLayer_Controller Clone()
        {
            return base.Clone() as GMRAssetLayer_Controller;
        }

        #endregion
    }

    /// <summary>
    /// Read-only counterpart of the controller, with the same parent and list shapes but no
    /// setters.
    /// </summary>
    public class GMRAssetLayer_View : GMRLayer_View
    {
        private GMRAssetLayer_Model objectModel { get { return m_pObject as GMRAssetLayer_Model; } }

        internal override Type ModelType { get { return typeof(GMRAssetLayer_Model); } }

        public Type parentType { get { return typeof(GMRLayer_View); } }
        public new GMRLayer_View parent { get { return this; } }

        #region Parent Layer
        /// <summary>
        /// Returns the model's parentLayer, which is null when the parent is not an asset layer
        /// view.
        /// </summary>
        public new GMRAssetLayer_View parentLayer { get { return objectModel.parentLayer; } }
        #endregion

        public List<GMRItem_View> assets
        {
            get
            {
                if (objectModel.assets == null)
                {
                    return null;
                }
                else
                {
                    // Like the controller getter, it builds a fresh list of item views on each
                    // read and skips null models, so two reads return two different list objects.
                    List<GMRItem_View> temp = new List<GMRItem_View>();
                    foreach (var model in objectModel.assets)
                    {
                        if (model != null) temp.Add(model.view);
                    }
                    return temp;
                }
            }
        }

        /// <summary>
        /// Passes the model to the base constructor; the view keeps no copy of the list.
        /// </summary>
        public GMRAssetLayer_View(GMRAssetLayer_Model _model)
            : base(_model)
        {
        }

        #region Clone

        /// <summary>
        /// Returns the base clone cast to this view type, or null if that cast fails.
        /// </summary>
        public new GMRAssetLayer_View Clone()
        {
            return base.Clone() as GMRAssetLayer_View;
        }
        #endregion
    }
}

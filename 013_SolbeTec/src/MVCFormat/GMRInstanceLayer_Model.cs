/*
 * Holds the data for a room layer that carries a list of object instances and keeps that list in
 * step with the rest of the model tree. Assigning instances may switch off inheritance from a
 * parent layer. It also refreshes the owning room's instance creation order, raises a change event
 * and points each instance back at this layer's view. The copy, overwrite, delete, destroy,
 * dispose, registration, dirty-tracking and config-delta methods extend the base behaviour by also
 * visiting the non-null instances in the list. Controller and view objects are created on first
 * access, and instance changes on a parent layer go to a helper that recomputes inherited
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.FileAPI;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMRInstanceLayer_Model : GMRLayer_Model
    {

        #region Private Members

        /// <summary>
        /// Version stamped by the two constructors that build a new layer; the clone constructor
        /// does not set it here and leaves it to the base constructor.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        #endregion // Private Members
    
        #region Construction

        /// <summary>
        /// Created on first read through CreateController, then cast; the cast yields null if the
        /// stored object is not a GMRInstanceLayer_Controller.
        /// </summary>
        public GMRInstanceLayer_Controller controller
        {
            get 
            { 
                if (m_controller == null)
                    CreateController();
                return m_controller as GMRInstanceLayer_Controller; 
            }
        }
        /// <summary>
        /// Same lazy pattern as controller, built through CreateView on first read.
        /// </summary>
        public GMRInstanceLayer_View view
        {
            get 
            { 
                if (m_view == null)
                    CreateView();
                return m_view as GMRInstanceLayer_View; 
            }
        }
        public Type parentType { get { return typeof(GMRLayer_Model); } }
        /// <summary>
        /// Typed as GMRLayer_Model, so members reached through parent bind to the base class's
        /// versions rather than to same-named members declared here.
        /// </summary>
        public GMRLayer_Model parent { get { return this; } }
        /// <summary>
        /// Hides the base parentLayer with a view-typed one. The getter reads the base value
        /// through parent and casts it, giving null for any other view type.
        /// </summary>
        public GMRInstanceLayer_View parentLayer
        {
                get { return parent.parentLayer as GMRInstanceLayer_View; }
                // Assigning the layer that is already set does nothing, and on a locked or deleted
                // model the assignment is dropped silently.
                set 
                {
                        // Check if a read-only members and setter is not equal to getter
                        if(!m_locked && !m_deleted && !ComparePropertyValue(value, parentLayer))
                            parent.parentLayer = value; 
                }
        }
        #endregion // Construction

        #region Properties

        // MVC Config and Model Properties
        [DataMember]
        public List<GMRInstance_Model> instances
        {
            // Goes through GetConfigProperty with the property name and the backing list rather
            // than returning m_instances directly, then casts the result to the list type.
            get { return (List<GMRInstance_Model>)GetConfigProperty("instances", m_instances); }
            // On a locked or deleted model the assignment is dropped. Otherwise the steps run in
            // this order: inheritance may be switched off, the list is stored, the room's creation
            // order is refreshed, the change event fires, and only then is each instance given its
            // owner layer.
            set
            {
                            if(!m_locked && !m_deleted)
                            {
                                // going to avoid possible infinite loop, by being careful
                                if (inheritLayerSettings && GMRoomHelper.ShouldBreakInstancesInheritance(this, value))
                                {
                                    // Done before SetConfigProperty, so inheritLayerSettings is
                                    // already false when the new list is stored and the change
                                    // event fires.
                                    inheritLayerSettings = false;
                                }
                                SetConfigProperty("instances", value, ref m_instances);
                                GMRoomHelper.UpdateInstanceCreationOrder(m_ownerRoom);
                                Throw_OnChange("instances");
                                // Reads value directly rather than the stored list, so value must
                                // be non-null for this loop to run.
                                foreach(var instance in value)
                                {
                                    instance.ownerLayer = view;
                                }
                            }
            }
        }
        
        // These variables are the internal version of the properties they represent, do not use them!
        // Use the properties!        
        private List<GMRInstance_Model> m_instances = new List<GMRInstance_Model>();
        
        #endregion // Properties
    
        /// <summary>
        /// Builds a new layer for the given room, naming the model and stamping the latest version.
        /// </summary>
        public GMRInstanceLayer_Model(GMRoom_View _ownerRoom) : base(_ownerRoom)
        {
                // Set up model names
                m_modelName = "GMRInstanceLayer";
                
                // Set up the MVC version info
                m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Same setup as the room-only constructor, with the given id and model manager passed to
        /// the base.
        /// </summary>
        public GMRInstanceLayer_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom) : 
                        base(_id, _pModelManager, _ownerRoom)
        {
                // Set up model names
                m_modelName = "GMRInstanceLayer";

                // Set up the MVC version info
                m_mvcversion = LatestMVCVersion;

        }

        /// <summary>
        /// Clone constructor: the base receives the source model, and only the model name is set
        /// here.
        /// </summary>
        public GMRInstanceLayer_Model(Guid _id, ModelManager _pModelManager, GMRInstanceLayer_Model _cloneModel) :
                base(_id, _pModelManager, _cloneModel)
        {
                // Set up model names
                m_modelName = "GMRInstanceLayer";
        }

        /// <summary>
        /// Copies base state, then gives this layer its own copies of the source's instances. A
        /// null source list gives a null list here. The change event fires only when _sendEvents is
        /// true. A source that is not a GMRInstanceLayer_Model copies base state only.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            GMRInstanceLayer_Model copyModel = _copyModel as GMRInstanceLayer_Model;
            if (copyModel != null)
            {
                // Copy collection types - need to make sure submodels of lists are handled as well as the list itself
                m_instances = copyModel.m_instances != null ? new List<GMRInstance_Model>(copyModel.m_instances) : null;
                if (m_instances != null)
                {
                    // tmpList only supplies the loop count. Each slot of the shallow copy is
                    // overwritten in place with a Clone, so a source [A, B] ends here as
                    // [A.Clone(), B.Clone()], and edits to this copy do not reach the source's
                    // instances.
                    var tmpList = new List<GMRInstance_Model>(m_instances);
                    for(int i = 0; i < tmpList.Count; i++)
                    {
                        m_instances[i] = m_instances[i].Clone();
                    }
                }
                if (_sendEvents)
                {
                    Throw_OnChange("instances");
                }
            }
        }

        /// <summary>
        /// Merges the source's instances into this list by id instead of replacing every object.
        /// For a source [A', C], where this list holds A with A'.id, A is updated in place from A'
        /// and kept, while C is taken as the source's own object. Any current instance absent from
        /// the source is dropped, and the result follows the source order.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            GMRInstanceLayer_Model copyModel = _copyModel as GMRInstanceLayer_Model;
            if(copyModel != null)
            {
                // Copy collection types - need to make sure submodels of lists are handled as well as the list itself
                if (copyModel.m_instances == null)
                {
                    m_instances = null;
                }
                else
                {
                    List<GMRInstance_Model> tmpList = new List<GMRInstance_Model>(copyModel.m_instances.Count);
                    foreach(var newModel in copyModel.m_instances)
                    {
                        // A null current list matches nothing, so every source instance is taken.
                        var originalModel = m_instances?.Find(c => c.id == newModel.id);
                        if (originalModel != null)
                        {
                            originalModel.OverwriteWithModel(newModel, _changeList);
                            tmpList.Add(originalModel);
                        }
                        else
                        {
                            tmpList.Add(newModel);
                        }
                    }
                    m_instances = tmpList;
                }
                // Recorded whenever the source is the right type, even when no instance actually
                // differed.
                _changeList.Add(new ModelPropertyChange(this, "instances"));
            }
        }
        /// <summary>
        /// Returns the base sub-models plus each non-null instance followed by that instance's own
        /// sub-models, depth-first in list order.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> submodels = base.AllSubMVCModels();
            //handle submodels of lists
            if (m_instances != null)
            {
                foreach (var item in m_instances)
                {
                    if (item != null)
                    {
                        submodels.Add(item);
                        submodels.AddRange(item.AllSubMVCModels());
                    }
                }
            }
            return submodels;
        }
        /// <summary>
        /// Called by the controller property when none exists yet.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMRInstanceLayer_Controller));
        }

        /// <summary>
        /// Called by the view property when none exists yet.
        /// </summary>
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMRInstanceLayer_View));
        }

        /// <summary>
        /// Deletes each non-null instance first, then runs the base cleanup.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            // handles submodels of lists
            if (m_instances != null)
            {
                foreach (var item in m_instances)
                {
                    if (item != null)
                    {
                        item.Delete();
                    }
                }
            }
            
            base.DeleteMVCObjectReferences();
        }

        internal override void DestroyMVCObjectReferences()
        {
            //handle submodels of lists
            if (m_instances != null)
            {
                // Loops over a copy of the list, so Destroy calls that change m_instances cannot
                // break the enumeration.
                foreach (var item in new List<GMRInstance_Model>(m_instances))
                {
                    if (item != null)
                    {
                        item.Destroy();
                    }
                }
            }
            
            base.DestroyMVCObjectReferences();
        }
        
        internal override void DisposeMVCObjectReferences()
        {
            //handle submodels of lists
            if (m_instances != null)
            {
                // Loops over a snapshot for the same reason as the destroy path, then disposes the
                // base references last.
                foreach (var item in new List<GMRInstance_Model>(m_instances))
                {
                    if (item != null)
                    {
                        item.Dispose();
                    }
                }
            }
            
            base.DisposeMVCObjectReferences();
        }

        /// <summary>
        /// "instances" is the only collection this level can report; the result is empty when that
        /// list has no delta changes for the named config.
        /// </summary>
        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            List<string> collections = new List<string>();

            if (ListHasDeltaChanges(instances, _configName))
            {
                collections.Add("instances");
            }
            return collections;
        }

        /// <summary>
        /// When a delta exists for the config, its list changes are restored onto the instances
        /// before the base pushes the rest. With no delta, only the base step runs.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta delta;
            if(ConfigDeltas.TryGetValue(_configName, out delta))
            {
                // restore the sub model stuff first so that deltas that require both work as expected
                delta.RestoreListChanges(instances, "instances");
            }
            base.PushConfig_Collections(_configName);
        }

        /// <summary>
        /// An empty stack returns at once, without calling the base.
        /// </summary>
        internal override void PopConfig_Collections()
        {
            // make sure the stack isn't empty
            if (ConfigStack.Count == 0)
                return;

            // Pops and pushes the same delta straight back, which reads the top entry and leaves
            // the stack as it was.
            ConfigDelta delta = ConfigStack.Pop();
            delta.EnumerateListChanges(instances, "instances");
            ConfigStack.Push(delta);

            // Leave the sub-model changes until last so the other deltas are undone before them
            base.PopConfig_Collections();
        }

        /// <summary>
        /// Invokes the reflected method on each non-null instance with the same arguments. The
        /// method must be callable on a GMRInstance_Model, or Invoke throws.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
            if (instances != null)
            {
                foreach (var item in instances)
                {
                    if (item != null)
                    {
                        _method.Invoke(item, _params);
                    }
                }
            }
        }

        /// <summary>
        /// Each non-null instance adds its own deltas into the shared dictionary passed in.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (instances != null)
            {
                foreach (var item in instances)
                {
                    if (item != null)
                    {
                        item.AbsorbConfigDeltas(_configDeltas);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at the first dirty instance; the base check runs only when no instance is
        /// dirty.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            if (m_instances != null)
            {
                foreach (var item in m_instances)
                {
                    if (item != null && item.CheckDirty())
                        return true;
                }
            }
            
            return base.CheckSubMVCDirty();
        }

        /// <summary>
        /// Passes the flag to each non-null instance, with true as the second argument, before the
        /// base sub-models.
        /// </summary>
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_instances != null)
            {
                foreach (var item in m_instances)
                {
                    if (item != null)
                        item.SetDirty(_dirty, true);
                }
            }

            base.SetSubMVCDirty(_dirty);
        }

        /// <summary>
        /// Registers each instance with the model manager before recursing into its own sub-models,
        /// then runs the base registration.
        /// </summary>
        public override void RegisterSubMVCModels()
        {
            if (m_instances != null)
            {
                foreach (var item in m_instances)
                {
                    if (item != null)
                    {
                        ModelManager.RegisterObject(item);
                        item.RegisterSubMVCModels();
                    }
                }
            }
            
            base.RegisterSubMVCModels();
        }

        /// <summary>
        /// Mirrors RegisterSubMVCModels, using ReregisterObject on each instance.
        /// </summary>
        internal override void ReregisterSubMVCModels()
        {
            if (m_instances != null)
            {
                foreach (var item in m_instances)
                {
                    if (item != null)
                    {
                        ModelManager.ReregisterObject(item);
                        item.ReregisterSubMVCModels();
                    }
                }
            }
            
            base.ReregisterSubMVCModels();
        }

        /// <summary>
        /// Clears the named config's delta on each non-null instance before the base clears its
        /// own.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            //cleanup deltas of list contents
            if (instances != null)
            {
                foreach (var item in instances)
                {
                    if (item != null)
                    {
                        item.ClearConfigDelta(_config);
                    }
                }
            }
            
            base.ClearSubMVCConfigDeltas(_config);
        }

        /// <summary>
        /// Owner layers are set on every instance before any of them is finalised, so each Finalise
        /// call already sees its layer; the base runs last.
        /// </summary>
        public override void Finalise()
        {
            foreach (var item in instances)
            {
                //update instance owner layer
                item.ownerLayer = view;
            }
            
            // Finalise child MVC components
            if (m_instances != null)
            {
                foreach (GMRInstance_Model importedModel in m_instances)
                {
                    if (importedModel != null)
                    {
                        importedModel.Finalise();
                    }
                }
            }

            base.Finalise();
        }

        #region MVC Class Specific Functions

        /// <summary>
        /// Typed wrapper over the base Clone; the cast throws if the base returns another type.
        /// </summary>
        public GMRInstanceLayer_Model Clone()
        {
            return (GMRInstanceLayer_Model) base.Clone();
        }
        #endregion // MVC Class Specific Functions
        
        /// <summary>
        /// A parent change to "instances" recomputes inherited instances, but only while
        /// inheritLayerSettings is on. Every other case, including instance changes with
        /// inheritance off, goes to the base handler.
        /// </summary>
        public override void ParentLayerChanged(object _sender, string _property)
        {
            if (inheritLayerSettings && _property == "instances")
            {
                GMRoomHelper.UpdateInstanceInheritance(this);
            }
            else
            {
                base.ParentLayerChanged(_sender, _property);
            }
        }

        /// <summary>
        /// Recomputes inherited instances whenever the parent layer is updated, without checking
        /// inheritLayerSettings here.
        /// </summary>
        public override void OnUpdateParentLayer()
        {
            GMRoomHelper.UpdateInstanceInheritance(this);
        }
        
    }
}

/*
 * Holds the data of one animation curve channel: a description, a curve function, an iteration
 * count and a list of curve point models. Scalar properties use config-aware get and set helpers
 * and raise change events. The points list is treated as owned by this model, so copying, merging,
 * registration, dirty tracking, config deltas, deletion and finalisation are each passed on to
 * every non-null point. Controller and view wrappers are created lazily on first access, and new
 * points are created through the static IDE model manager.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Core;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMAnimCurveChannel_Model : ModelBase
    {
        /// <summary>
        /// Parsed again on each access; the plain constructor and the id constructor stamp new
        /// models with it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        private string m_description = "AnimCurveChannelDesc_Default";
        #region controller Propreties
        /// <summary>
        /// Created lazily on first access through CreateController, then reused from m_controller;
        /// the view property works the same way through CreateView.
        /// </summary>
        new public GMAnimCurveChannel_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMAnimCurveChannel_Controller; } }
        #endregion
        #region view Propreties
        new public GMAnimCurveChannel_View view { get { if (m_view == null) { CreateView(); } return m_view as GMAnimCurveChannel_View; } }
        #endregion

        public Type parentType { get { return typeof(ModelBase); } }
        public ModelBase parent { get { return this; } }
        [DataMember]
        public string description
        {
            // Reads through GetConfigProperty with the backing field passed as the default. The
            // function, iterations and points getters read the same way.
            get { return (string)GetConfigProperty("description", this.m_description); }
            set
            {
                // Writes are dropped while the model is locked or deleted. A value that
                // ComparePropertyValue finds equal to the current one raises no change event;
                // function and iterations follow the same rule.
                if (!this.m_locked && !this.m_deleted)
                {
                    if (!this.ComparePropertyValue(value, this.description))
                    {
                        this.SetConfigProperty("description", value, ref this.m_description);
                        this.Throw_OnChange("description");
                    }
                }
            }
        }
        private eAnimCurveType m_function;
        [DataMember]
        public eAnimCurveType function
        {
            get { return (eAnimCurveType)GetConfigProperty("function", this.m_function); }
            set
            {
                if (!this.m_locked && !this.m_deleted)
                {
                    if (!this.ComparePropertyValue(value, this.function))
                    {
                        this.SetConfigProperty("function", value, ref this.m_function);
                        this.Throw_OnChange("function");
                    }
                }
            }
        }
        /// <summary>
        /// A value of 32 iterations is the default until something else sets it.
        /// </summary>
        private ushort m_iterations = 32;
        [DataMember]
        public ushort iterations
        {
            get { return (ushort)GetConfigProperty("iterations", this.m_iterations); }
            set
            {
                if (!this.m_locked && !this.m_deleted)
                {
                    if (!this.ComparePropertyValue(value, this.iterations))
                    {
                        this.SetConfigProperty("iterations", value, ref this.m_iterations);
                        this.Throw_OnChange("iterations");
                    }
                }
            }
        }
        private List<GMCurvePoint_Model> m_points;
        [DataMember]
        public List<GMCurvePoint_Model> points
        {
            get { return (List<GMCurvePoint_Model>)GetConfigProperty("points", this.m_points); }
            set
            {
                // Unlike the scalar setters, there is no equality check here. Assigning the same
                // list still calls SetConfigProperty and raises a points change.
                if (!this.m_locked && !this.m_deleted)
                {
                    this.SetConfigProperty("points", value, ref this.m_points);
                    this.Throw_OnChange("points");
                }
            }
        }

        /// <summary>
        /// The parameterless constructor and the id constructor both set the model name and the
        /// latest MVC version.
        /// </summary>
        public GMAnimCurveChannel_Model()
            : base()
        {
            this.m_modelName = "GMAnimCurveChannel";
            this.m_mvcversion = LatestMVCVersion;
        }

        public GMAnimCurveChannel_Model(Guid _id, ModelManager _pModelManager)
            : base(_id, _pModelManager)
        {
            this.m_modelName = "GMAnimCurveChannel";
            this.m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// The cloning constructor sets only the model name here.
        /// </summary>
        public GMAnimCurveChannel_Model(Guid _id, ModelManager _pModelManager, GMAnimCurveChannel_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            this.m_modelName = "GMAnimCurveChannel";
        }

        /// <summary>
        /// Copies each scalar field only when it differs, and raises its change event only if
        /// _sendEvents is true.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            if (_copyModel is GMAnimCurveChannel_Model copyModel)
            {
                if (this.m_description != copyModel.m_description)
                {
                    this.m_description = copyModel.m_description;
                    if (_sendEvents)
                    {
                        this.Throw_OnChange("description");
                    }
                }
                if (this.m_function != copyModel.m_function)
                {
                    this.m_function = copyModel.m_function;
                    if (_sendEvents)
                    {
                        this.Throw_OnChange("function");
                    }
                }
                if (this.m_iterations != copyModel.m_iterations)
                {
                    this.m_iterations = copyModel.m_iterations;
                    if (_sendEvents)
                    {
                        this.Throw_OnChange("iterations");
                    }
                }
                // The points list is copied, then each entry is replaced with its Clone(), so this
                // model ends up with its own point models instead of sharing the source's. The
                // points event fires whenever _sendEvents is true, even if nothing changed.
                // Example: source [P1, P2] gives [clone of P1, clone of P2].
                this.m_points = copyModel.m_points == null ? null : new List<GMCurvePoint_Model>(copyModel.m_points);
                {
                    if (this.m_points != null)
                    {
                        List<GMCurvePoint_Model> cloneList = new List<GMCurvePoint_Model>(this.m_points);
                        for (int i = 0; i < cloneList.Count; ++i)
                        {
                            this.m_points[i] = this.m_points[i].Clone();
                        }
                    }
                    if (_sendEvents)
                    {
                        this.Throw_OnChange("points");
                    }
                }
            }
        }

        /// <summary>
        /// Merges another model into this one, recording each change in _changeList instead of
        /// raising events. Scalar fields are compared directly.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
            if (_copyModel is GMAnimCurveChannel_Model copyModel)
            {
                if (this.m_description != copyModel.m_description)
                {
                    this.m_description = copyModel.m_description;
                    _changeList.Add(new ModelPropertyChange(this, "description"));
                }
                if (this.m_function != copyModel.m_function)
                {
                    this.m_function = copyModel.m_function;
                    _changeList.Add(new ModelPropertyChange(this, "function"));
                }
                if (this.m_iterations != copyModel.m_iterations)
                {
                    this.m_iterations = copyModel.m_iterations;
                    _changeList.Add(new ModelPropertyChange(this, "iterations"));
                }
                if (copyModel.m_points == null)
                {
                    this.m_points = null;
                }
                else
                {
                    // Point lists are merged by id. A point model already held here is kept and
                    // overwritten recursively with the incoming one, an unmatched incoming model
                    // is adopted as it is, and points missing from the incoming list are dropped.
                    // Example: this holds A and B, the copy holds B' and C, and the result is B
                    // (overwritten from B') then C, following the incoming order.
                    List<GMCurvePoint_Model> newlist = new List<GMCurvePoint_Model>(copyModel.m_points.Count);

                    foreach (GMCurvePoint_Model newModel in copyModel.m_points)
                    {
                        // m_points may be null here, in which case every incoming point counts as
                        // new.
                        GMCurvePoint_Model oldModel = this.m_points?.Find(delegate (GMCurvePoint_Model _model)
                        {
                            return _model.id == newModel.id;
                        });
                        if (oldModel != null)
                        {
                            oldModel.OverwriteWithModel(newModel, _changeList);
                            newlist.Add(oldModel);
                        }
                        else
                        {
                            newlist.Add(newModel);
                        }
                    }

                    this.m_points = newlist;
                }
                // A points change is recorded every time, including when the incoming list is null
                // or unchanged.
                _changeList.Add(new ModelPropertyChange(this, "points"));
            }
        }

        /// <summary>
        /// Returns a list of all MVC model dependencies of this MVC Model.
        /// </summary>
        /// <returns>the list of all MVC model dependencies of this MVC Model.</returns>
        public override List<ModelBase> AllSubMVCModels()
        {
            // Walks depth-first, so each point is followed at once by its own sub-models. Example:
            // the base entries come first, then P1, P1's sub-models, P2, and P2's sub-models.
            List<ModelBase> modelDependencyList = base.AllSubMVCModels();
            if (this.m_points != null)
            {
                foreach (GMCurvePoint_Model modelField in this.m_points)
                {
                    if (modelField != null)
                    {
                        modelDependencyList.Add(modelField);
                        modelDependencyList.AddRange(modelField.AllSubMVCModels());
                    }
                }
            }
            return modelDependencyList;
        }

        protected override void CreateController()
        {
            // The controller and view properties call these when their fields are null, and
            // CreateAccess builds the wrapper of the given type.
            this.m_controller = this.CreateAccess(typeof(GMAnimCurveChannel_Controller));
        }

        protected override void CreateView()
        {
            this.m_view = this.CreateAccess(typeof(GMAnimCurveChannel_View));
        }

        internal override void DeleteMVCObjectReferences()
        {
            #region points
            if (this.m_points != null)
            {
                foreach (GMCurvePoint_Model modelField in this.m_points)
                {
                    if (modelField != null)
                    {
                        // Deleting this model deletes each point it holds.
                        modelField.Delete();
                    }
                }
            }
            #endregion
        }

        internal override void DestroyMVCObjectReferences()
        {
            #region points
            if (this.m_points != null)
            {
                // Iterates over a copy of the list, so the loop is not broken if a point's Destroy
                // changes m_points; Dispose below does the same.
                foreach (GMCurvePoint_Model modelField in new List<GMCurvePoint_Model>(this.m_points))
                {
                    if (modelField != null)
                    {
                        modelField.Destroy();
                    }
                }
            }
            #endregion
        }

        internal override void DisposeMVCObjectReferences()
        {
            #region points
            if (this.m_points != null)
            {
                foreach (GMCurvePoint_Model modelField in new List<GMCurvePoint_Model>(this.m_points))
                {
                    if (modelField != null)
                    {
                        modelField.Dispose();
                    }
                }
            }
            #endregion
        }

        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            // Returns a list holding "points" when the points list has delta changes for the given
            // config, otherwise an empty list.
            List<string> list = new List<string>();
            #region points
            if (this.ListHasDeltaChanges(this.points, _configName))
            {
                list.Add("points");
            }
            #endregion
            return list;
        }

        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta currentDelta;
            // Points are restored from the named config's delta, if one exists, before the base
            // class pushes its own collections.
            if (this.ConfigDeltas.TryGetValue(_configName, out currentDelta))
            {
                #region points
                currentDelta.RestoreListChanges(this.points, "points");
                #endregion
            }
            base.PushConfig_Collections(_configName);
        }

        internal override void PopConfig_Collections()
        {
            // An empty config stack returns at once, and the base method is not called either.
            if (this.ConfigStack.Count == 0)
            {
                return;
            }
            // The top delta is popped only to record the current points into it and is then pushed
            // back, so the stack keeps its size.
            ConfigDelta currentDelta = this.ConfigStack.Pop();
            #region points
            currentDelta.EnumerateListChanges(this.points, "points");
            #endregion
            this.ConfigStack.Push(currentDelta);
            base.PopConfig_Collections();
        }

        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
            #region points
            // The config-related methods walk the points property, which goes through
            // GetConfigProperty. Registration, dirty and lifecycle methods walk the m_points field
            // instead.
            if (this.points != null)
            {
                foreach (GMCurvePoint_Model m in this.points)
                {
                    if (m != null)
                    {
                        // Invokes the given reflected method with the same arguments on each
                        // non-null point, fanning the operation out to the children. No base call
                        // is made here.
                        _method.Invoke(m, _params);
                    }
                }
            }
            #endregion
        }

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            #region points
            if (this.points != null)
            {
                foreach (GMCurvePoint_Model m in this.points)
                {
                    if (m != null)
                    {
                        // Each point adds its own deltas into the shared nested dictionary.
                        m.AbsorbConfigDeltas(_configDeltas);
                    }
                }
            }
            #endregion
        }
        protected override bool CheckSubMVCDirty()
        {
            #region points
            // Returns true at the first dirty point; the base check runs only when no point is
            // dirty.
            if (this.m_points != null)
            {
                foreach (GMCurvePoint_Model modelField in this.m_points)
                {
                    if (modelField != null && modelField.CheckDirty())
                    {
                        return true;
                    }
                }
            }
            #endregion
            return base.CheckSubMVCDirty();
        }

        protected override void SetSubMVCDirty(bool _dirty)
        {
            #region points
            if (this.m_points != null)
            {
                foreach (GMCurvePoint_Model modelField in this.m_points)
                {
                    if (modelField != null)
                    {
                        // Passes true as the second argument to every point before the base class
                        // updates this model.
                        modelField.SetDirty(_dirty, true);
                    }
                }
            }
            #endregion
            base.SetSubMVCDirty(_dirty);
        }

        public override void RegisterSubMVCModels()
        {
            #region points
            if (this.m_points != null)
            {
                foreach (GMCurvePoint_Model modelField in this.m_points)
                {
                    if (modelField != null)
                    {
                        // Each point is registered with this model's ModelManager before its own
                        // sub-models, and the base registration runs last. ReregisterSubMVCModels
                        // follows the same order.
                        this.ModelManager.RegisterObject(modelField);
                        modelField.RegisterSubMVCModels();
                    }
                }
            }
            #endregion
            base.RegisterSubMVCModels();
        }
        internal override void ReregisterSubMVCModels()
        {
            #region points
            if (this.m_points != null)
            {
                foreach (GMCurvePoint_Model modelField in this.m_points)
                {
                    if (modelField != null)
                    {
                        this.ModelManager.ReregisterObject(modelField);
                        modelField.ReregisterSubMVCModels();
                    }
                }
            }
            #endregion
            base.ReregisterSubMVCModels();
        }
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            #region points
            if (this.points != null)
            {
                foreach (GMCurvePoint_Model m in this.points)
                {
                    if (m != null)
                    {
                        // Clears the named config's delta on each point, then on the base.
                        m.ClearConfigDelta(_config);
                    }
                }
            }
            #endregion
            base.ClearSubMVCConfigDeltas(_config);
        }
        public override void Finalise()
        {
            #region points
            if (this.m_points != null)
            {
                foreach (GMCurvePoint_Model m in this.m_points)
                {
                    if (m != null)
                    {
                        // Points are finalised before this model.
                        m.Finalise();
                    }
                }
            }
            #endregion
            base.Finalise();
        }

        #region Access Functions

        public new GMAnimCurveChannel_Model Clone()
        {
            return (GMAnimCurveChannel_Model)base.Clone();
        }

        public void setSingleValue(float _value)
        {
            // Goes through the controller, so a locked model leaves points unchanged, and the
            // controller resolves the new point by id through this model's ModelManager. Example:
            // setSingleValue(5) leaves exactly one point, with x = 0 and value = 5.
            this.controller.points = new List<GMCurvePoint_Controller>() { this.createPoint(0f, _value) };
        }

        public GMCurvePoint_Controller createPoint(float _x, float _value)
        {
            // Creates the point through the static IDE.ms_ModelManager, not this model's
            // ModelManager, and does not add it to points.
            GMCurvePoint_Model point = IDE.ms_ModelManager.CreateObject<GMCurvePoint_Model>("GMCurvePoint", Array.Empty<object>());
            point.x = _x;
            point.value = _value;
            return point.controller;
        }

        #endregion Access Functions
    }
}

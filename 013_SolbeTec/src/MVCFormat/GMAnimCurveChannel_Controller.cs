/*
 * Exposes an animation curve channel model to editing code and the inspector. Each property reads
 * straight from the underlying GMAnimCurveChannel_Model, and writes are passed on only while the
 * model reports it is not locked. Curve points cross this boundary as GMCurvePoint_Controller
 * objects, which are mapped to and from point models by id. The access functions forward to the
 * model, which builds the points.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    [InspectableAttribute("GMAnimCurveChannel", null, 922, IsLocalised = false)]
    public class GMAnimCurveChannel_Controller : ControllerBase
    {
        /// <summary>
        /// Casts the shared m_pObject on every access, so this is null if the wrapped object is
        /// another model type.
        /// </summary>
        private GMAnimCurveChannel_Model objectModel { get { return m_pObject as GMAnimCurveChannel_Model; } }
        internal override Type ModelType { get { return typeof(GMAnimCurveChannel_Model); } }
        new public GMAnimCurveChannel_View view { get { return m_pObject.view as GMAnimCurveChannel_View; } }

        public Type parentType { get { return typeof(ControllerBase); } }
        public ControllerBase parent { get { return this; } }
        [InspectableAttribute("description", "Inspector_Tooltip_description", 951, IsLocalised = false)]
        public string description
        {
            get { return this.objectModel.description; }
            set
            {
                // A locked model silently ignores the write, and no exception is raised here; the
                // other setters behave the same way.
                if (!this.objectModel.locked)
                {
                    this.objectModel.description = value;
                }
            }
        }
        [InspectableAttribute("function", "Inspector_Tooltip_function", 961, IsLocalised = false)]
        public eAnimCurveType function
        {
            get { return this.objectModel.function; }
            set
            {
                if (!this.objectModel.locked)
                {
                    this.objectModel.function = value;
                }
            }
        }
        [InspectableAttribute("iterations", "Inspector_Tooltip_iterations", 971, IsLocalised = false)]
        public ushort iterations
        {
            get { return this.objectModel.iterations; }
            set
            {
                if (!this.objectModel.locked)
                {
                    this.objectModel.iterations = value;
                }
            }
        }
        [InspectableAttribute("points", "Inspector_Tooltip_points", 981, IsLocalised = false)]
        public List<GMCurvePoint_Controller> points
        {
            get
            {
                if (this.objectModel.points == null)
                {
                    return null;
                }
                // A new list is built on every read, and null entries are skipped. Adding to or
                // removing from the returned list therefore does not change the model; assign the
                // edited list back instead.
                List<GMCurvePoint_Controller> controllerList = new List<GMCurvePoint_Controller>();
                foreach (GMCurvePoint_Model modelField in this.objectModel.points)
                {
                    if (modelField != null)
                    {
                        controllerList.Add(modelField.controller);
                    }
                }
                return controllerList;
            }
            set
            {
                if (!this.objectModel.locked)
                {
                    if (value == null)
                    {
                        this.objectModel.points = null;
                    }
                    else
                    {
                        List<GMCurvePoint_Model> modelList = new List<GMCurvePoint_Model>();
                        foreach (GMCurvePoint_Controller access in value)
                        {
                            // Each controller is resolved back to its model by id through this
                            // object's ModelManager. The model list keeps the order of the given
                            // controllers.
                            modelList.Add(this.m_pObject.ModelManager.FindObject<GMCurvePoint_Model>(access.id));
                        }
                        this.objectModel.points = modelList;
                    }
                }
            }
        }
        public GMAnimCurveChannel_Controller(GMAnimCurveChannel_Model _model) : base(_model)
        {
        }

        #region Access Functions

        new public GMAnimCurveChannel_Controller Clone()
        {
            return (GMAnimCurveChannel_Controller)base.Clone();
        }

        /// <summary>
        /// Replaces all points with a single point at x = 0; the model method describes the
        /// details.
        /// </summary>
        public void setSingleValue(float _value)
        {
            this.objectModel.setSingleValue(_value);
        }

        /// <summary>
        /// Returns a new point controller without adding it to points.
        /// </summary>
        public GMCurvePoint_Controller createPoint(float _x, float _value)
        {
            return this.objectModel.createPoint(_x, _value);
        }

        #endregion Access Functions
    }
}

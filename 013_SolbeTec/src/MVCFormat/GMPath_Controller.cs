/*
 * Exposes a GMPath_Model to the inspector as editable properties. Each get forwards to the model,
 * and each set forwards to it only while the model is unlocked. Point lists are translated in both
 * directions: reads map each child model to its controller, and writes map each controller back to
 * the model registered under its id through the model's ModelManager. The view comes from the same
 * wrapped object, so the controller and the view read the same model state.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using SolbeTec.Inspector;
using SolbeTec.MVC;
namespace SolbeTec.MVCFormat
{
    [Inspectable("GMPath", null, 845, IsLocalised = false)]
    public class GMPath_Controller : GMResource_Controller
    {
        /// <summary>
        /// Casts the wrapped object to the path model. It is null if m_pObject is some other type,
        /// and then every property below throws when it dereferences it.
        /// </summary>
        private GMPath_Model objectModel
        {
            get { return m_pObject as GMPath_Model; }
        }
        internal override Type ModelType
        {
            get { return typeof(GMPath_Model); }
        }
        public GMPath_View view
        {
            get { return m_pObject.view as GMPath_View; }
        }
        /// <summary>
        /// parentType names the base controller type, and parent returns this same instance typed
        /// as that base.
        /// </summary>
        public Type parentType
        {
            get { return typeof(GMResource_Controller); }
        }
        public GMResource_Controller parent
        {
            get { return this; }
        }
        /// <summary>
        /// Writes are dropped silently when the model is locked. The model setter checks the lock
        /// again and also ignores deleted models and unchanged values.
        /// </summary>
        [Inspectable("kind", "Inspector_Tooltip_kind", 874, IsLocalised = false)]
        public int kind
        {
            get { return objectModel.kind; }
            set { if (!objectModel.locked)
                objectModel.kind = value; }
        }
        [Inspectable("closed", "Inspector_Tooltip_closed", 884, IsLocalised = false)]
        public bool closed
        {
            get { return objectModel.closed; }
            set { if (!objectModel.locked)
                objectModel.closed = value; }
        }
        [Inspectable("precision", "Inspector_Tooltip_precision", 894, IsLocalised = false)]
        public int precision
        {
            get { return objectModel.precision; }
            set { if (!objectModel.locked)
                objectModel.precision = value; }
        }
        [Inspectable("hsnap", "Inspector_Tooltip_hsnap", 904, IsLocalised = false)]
        public int hsnap
        {
            get { return objectModel.hsnap; }
            set { if (!objectModel.locked)
                objectModel.hsnap = value; }
        }
        [Inspectable("vsnap", "Inspector_Tooltip_vsnap", 914, IsLocalised = false)]
        public int vsnap
        {
            get { return objectModel.vsnap; }
            set { if (!objectModel.locked)
                objectModel.vsnap = value; }
        }
        /// <summary>
        /// Every read builds a new list, so adding or removing entries in the returned list changes
        /// nothing until the whole list is assigned back through the setter.
        /// </summary>
        [Inspectable("points", "Inspector_Tooltip_points", 924, IsLocalised = false)]
        public List<GMPathPoint_Controller> points
        {
            get
            {
                // A null model list stays null rather than becoming empty. Null entries are
                // skipped, so the result can be shorter than the model list.
                if (objectModel.points == null) return null;
                List<GMPathPoint_Controller> list = new List<GMPathPoint_Controller>();
                foreach (GMPathPoint_Model childModel in objectModel.points)
                    if (childModel != null) list.Add(childModel.controller);
                return list;
            }
            set
            {
                if (!objectModel.locked)
                {
                    // Assigning null replaces the model list with null rather than clearing it.
                    if (value == null) objectModel.points = null;
                    else
                    {
                        List<GMPathPoint_Model> list = new List<GMPathPoint_Model>();
                        // Each controller is resolved to a model by its id, one entry per
                        // controller, so the stored list keeps the order and length of value.
                        foreach (GMPathPoint_Controller childController in value)
                            list.Add(m_pObject.ModelManager.FindObject<GMPathPoint_Model>(childController.id));
                        objectModel.points = list;
                    }
                }
            }
        }
        public GMPath_Controller(GMPath_Model _model)
            : base(_model)
        {
        }
        /// <summary>
        /// Casts the base clone to this controller type.
        /// </summary>
        public GMPath_Controller Clone()
        {
            return (GMPath_Controller)base.Clone();
        }
        /// <summary>
        /// Forwards to the model, which raises a points change without altering the list, so
        /// listeners re-read points even though no list was assigned.
        /// </summary>
        public void RefreshPoints()
        {
            objectModel.RefreshPoints();
        }
    }
}
